/*
 * Keeps one shared registry of layers for the scene. It records which node controllers belong to
 * which layer id, plus LayerModel entries for a built-in "default" layer, for auto layers fetched
 * by ruleset from the REST API, and for custom layers stored as assets. Node code calls
 * AddToLayer, RemoveFromLayer and InitLayers to keep each node's own id list in step with the
 * shared LayerDictionary. UI code reads LayerModels and drives show, lock, descriptor and
 * selection state one whole bucket at a time. RefreshLayers rebuilds the models in a fixed order,
 * and an "MEClosing" message wipes all state so that the next Instance access builds a fresh,
 * empty registry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FendaTo.Framework;
using Newtonsoft.Json.Linq;
using DraraVel;
using DraraVel.Context;
using DraraVel.Eventing;
using RestIntegration;
using RestService;
using MessageWrapper = RestService.SimpleWebResult;
using UnityEngine;

namespace Layers
{
    /// <summary>
    /// Singleton holding layer state. The asset store inherited from DynamicAsset&lt;LayerModel&gt;
    /// (CreateAsset, GetAssets, AddAsset, DeleteAsset) holds the custom layers, while auto layers
    /// are kept in the AutoLayers list instead.
    /// </summary>
    public class Layer : DynamicAsset<LayerModel>
    {
        /// <summary>
        /// Backing field for Instance; Destroy sets it to null so that the next access constructs a
        /// new Layer.
        /// </summary>
        private static Layer LocalInstance;
        /// <summary>
        /// Id of the ruleset whose auto layers were last fetched; ClearInstance resets it to an
        /// empty string.
        /// </summary>
        private string activeRulesetId;
        /// <summary>
        /// Tri-state result of the model state queries; the static Get*State methods treat only on
        /// as true, so off and mixed both read as false.
        /// </summary>
        public enum SyncState
        {
            on,
            off,
            mixed
        }

        /// <summary>
        /// CustomLayer has the same value as Custom, so either spelling passes the t !=
        /// LayerType.Custom checks identically.
        /// </summary>
        public enum LayerType
        {
            Auto,
            Custom,
            All,
            CustomLayer = Custom
        }
        /// <summary>
        /// Layer and ManuLayer share AutoLayer's value, so comparisons cannot tell the three apart;
        /// the default model and every auto layer model use AutoLayer.
        /// </summary>
        public enum ItemType
        {
            AutoLayer,
            CustomLayer,
            Item,
            Layer = AutoLayer,
            ManuLayer = AutoLayer
        }

        public GameObject LayerPrefab;
        public GameObject LayerItemPrefab;
        /// <summary>
        /// Private listener registry; the constructor subscribes it to "MEClosing" and Destroy
        /// unsubscribes it.
        /// </summary>
        protected ODD_Messenger Messenger = new ODD_Messenger();
        /// <summary>
        /// Filled by LoadAutoLayers from the REST ruleset; each entry caches its mapped asset type
        /// ids and the node controllers of those types.
        /// </summary>
        private List<AutoLayerModel> AutoLayers = new List<AutoLayerModel>();
        /// <summary>
        /// Holds at most the one ruleset id found by LoadAutoLayers, and only its first entry is
        /// used.
        /// </summary>
        private List<string> activeLayerRulesets = new List<string>();
        /// <summary>
        /// Replaced wholesale by LoadCustomLayers with the result of GetAllCustomLayers.
        /// </summary>
        private List<LayerModel> CustomLayers = new List<LayerModel>();
        /// <summary>
        /// Keyed by layer id: "default", each auto layer's Guid string and each custom layer id.
        /// LoadLayerItemModels rebuilds it from scratch.
        /// </summary>
        private Dictionary<string, LayerModel> LayerModels = new Dictionary<string, LayerModel>();

        /// <summary>
        /// Membership buckets mapping a layer id to the node controllers in it; the show, lock,
        /// descriptor and select methods act on these lists, not on LayerModels.
        /// </summary>
        protected Dictionary<string, List<BaseNodeController>> LayerDictionary =
            new Dictionary<string, List<BaseNodeController>>();

        /// <summary>
        /// Ids of layers registered through CreateLayer or AddLayer; DeleteLayer removes them.
        /// </summary>
        public List<string> LayerList = new List<string>();
        /// <summary>
        /// Set by PruneInvalidLayers and never reset in this class, ClearInstance included.
        /// </summary>
        private static bool LayersPruned = false;
        /// <summary>
        /// Private, so the Instance getter is the only way to obtain a Layer.
        /// </summary>
        private Layer()
        {
            Messenger.AddMessageListener(OnMEClosing, "MEClosing");
        }

        /// <summary>
        /// Any "MEClosing" message tears the singleton down through ClearInstance, whatever the
        /// filter or arguments.
        /// </summary>
        void OnMEClosing(string eventFilter, object[] p)
        {
            ClearInstance();
        }

        /// <summary>
        /// Called last by ClearInstance, after the collections have already been emptied.
        /// </summary>
        private void Destroy()
        {
            RemoveAllAssets();
            // A destroyed layer stops listening: left listening, it would make a new layer at every later close.
            Messenger.RemoveMessageListener(OnMEClosing, "MEClosing");
            Layer.LocalInstance = null;
        }

        /// <summary>
        /// Lazily creates the singleton, so reading it after a teardown builds a new, empty Layer
        /// that listens for "MEClosing" again.
        /// </summary>
        public static Layer Instance 
        {
            get
            {
                if (Layer.LocalInstance == null)
                {
                    Layer.LocalInstance = new Layer();
                }
                
                return Layer.LocalInstance;
            }
        }

        /// <summary>
        /// False while RefreshLayers runs and after ClearInstance; it becomes true only when a full
        /// RefreshLayers has finished.
        /// </summary>
        public bool LayerLoadComplete { get; private set; }

        /// <summary>
        /// Static, so it survives ClearInstance. When false, AddToLayer detaches the node from its
        /// current buckets before adding it to the new one.
        /// </summary>
        public static bool AllowMultipleLayers { get; set; } = false;

        /// <summary>
        /// A copy of every LayerDictionary key, which can include "default" and auto layer ids as
        /// well as custom ones.
        /// </summary>
        public IReadOnlyList<string> BaseCustomLayers =>
            new List<string>(LayerDictionary.Keys);
        
        /// <summary>
        /// Handles a node that appears after auto layers were loaded. It matches the node's
        /// AssetTypeId against each auto layer's cached asset types, then registers the node in the
        /// bucket of every id in layerIDs.
        /// </summary>
        public static void InitLayers(BaseNodeController node, List<string> layerIDs)
        { 
            if (Instance == null)
            {
                return;
            }
            // Go through all layers and ensure all nodes are added for quick reference by layer ID
            foreach (var layer in Layer.Instance.AutoLayers)
            {
                foreach (var type in layer.assetTypes)
                {
                    if (node.NodeSyncComponent.Node.AssetTypeId == type)
                    {
                        // Checked because LoadAutoLayers may already have mapped this node if it
                        // existed at load time.
                        if (!layer.MappedAssets.Contains(node))
                        {
                            layer.MappedAssets.Add(node);
                        }

                        // Passes the Guid string of the layer id, the same form
                        // LoadLayerItemModels uses as the model key.
                        node.AddToLayer(layer.id.ToString(), LayerType.Auto);
                    }
                }
            }

            foreach (var layerID in layerIDs)
            {
                AddToLayerDictionary(node, layerID);
            }
        }

        /// <summary>
        /// Only the shared buckets change; the caller's LayerIDs list is left as it is, and ids
        /// with no bucket are skipped. The t argument is not read.
        /// </summary>
        public static void ClearFromLayers(BaseNodeController node, List<string> LayerIDs, LayerType t = LayerType.Custom)
        {
            if (Instance == null)
            {
                return;
            }
            foreach (var layer in LayerIDs)
            { 
                if (Layer.Instance.LayerDictionary.ContainsKey(layer))
                {
                    Layer.Instance.LayerDictionary[layer].Remove(node);
                }
            }
        }
        
        /// <summary>
        /// Creates the bucket on first use. Duplicates are skipped, and a key mapped to a null list
        /// gets no node.
        /// </summary>
        private static void AddToLayerDictionary(BaseNodeController node, string layer)
        {
            if (Instance == null)
            {
                return;
            }
            if (Layer.Instance.LayerDictionary.ContainsKey(layer))
            {
                if (Layer.Instance.LayerDictionary[layer] != null && !Layer.Instance.LayerDictionary[layer].Contains(node))
                {
                    Layer.Instance.LayerDictionary[layer].Add(node);
                }
            }
            else
            {
                List<BaseNodeController> list = new List<BaseNodeController>() {node};
                Layer.Instance.LayerDictionary[layer] = list;
            }
        }
        
        /// <summary>
        /// Updates the node's id list in place and returns that same list. Example, a custom add of
        /// "A" to ["default"]: the node leaves the default bucket, the list grows to
        /// ["default","A"], then "default" is dropped, giving ["A"] with the node in bucket "A".
        /// </summary>
        public static List<string> AddToLayer(BaseNodeController node, List<string> CurrentLayerIDs, string layer, LayerType t  = LayerType.Custom)
        {
            if (Instance == null)
            {
                return null;
            }

            if (string.IsNullOrEmpty(layer))
            {
                return CurrentLayerIDs;
            }

            // For an auto or All assignment the id is always recorded on node.AutoLayer, but
            // membership is added only when the node has no layers yet or still has "default".
            // Example: ["B"] with auto layer X sets AutoLayer to X and returns ["B"] unchanged.
            if (t != LayerType.Custom)
            {
                node.AutoLayer = layer;
                if (CurrentLayerIDs.Count > 0 && !CurrentLayerIDs.Contains("default"))
                {
                    return CurrentLayerIDs;
                }
            }

            // Only the buckets are cleared here; the ids stay in CurrentLayerIDs, and only
            // "default" is dropped by the steps below.
            if (!AllowMultipleLayers)
                // remove the node from all other layers before adding this node
                ClearFromLayers(node, CurrentLayerIDs, t);
            
            if (!CurrentLayerIDs.Contains(layer))
            {
                CurrentLayerIDs.Add(layer);
            }
            
            // "default" is a placeholder that holds only while the node has no other layer.
            if (CurrentLayerIDs.Count > 1 && CurrentLayerIDs.Contains("default"))
            {
                CurrentLayerIDs.Remove("default");
                if (Instance.LayerDictionary.ContainsKey("default"))
                {
                    Instance.LayerDictionary["default"].Remove(node);
                }
            }
            AddToLayerDictionary(node, layer);
            return CurrentLayerIDs;
        }

        /// <summary>
        /// Mutates LayerIDs in place and returns it, and an empty list is returned untouched.
        /// Example: removing "A" from ["A"] on a node whose AutoLayer is empty gives ["default"]
        /// and the node joins bucket "default"; with AutoLayer X the result is [X].
        /// </summary>
        public static List<string> RemoveFromLayer(BaseNodeController node, List<string> LayerIDs, string layer, LayerType t = LayerType.Custom)
        {
            if (Instance == null)
            {
                return LayerIDs;
            }

            if (string.IsNullOrEmpty(layer))
            {
                return LayerIDs;
            }
            
            if (LayerIDs.Count > 0)
            {
                if (LayerIDs.Contains(layer))
                {
                    LayerIDs.Remove(layer);
                }
                if (Instance.LayerDictionary.ContainsKey(layer))
                {
                    Instance.LayerDictionary[layer].Remove(node);
                }

                // Keeps every node in at least one layer, falling back to its auto layer before
                // "default".
                if (LayerIDs.Count == 0)
                {
                    string LayerName = !string.IsNullOrEmpty(node.AutoLayer) ? node.AutoLayer : "default";
                    LayerIDs.Add(LayerName);
                    AddToLayerDictionary(node, LayerName);
                }
            }

            return LayerIDs;
        }


        /// <summary>
        /// Reads the LayerModel state, not the node objects. An unknown id gives a blank
        /// LayerModel, so the answer then comes from that blank model.
        /// </summary>
        public static bool IsLayerHidden(string layer)
        {
            return !GetLayerShowState(layer);
        }

        /// <summary>
        /// Returns the requested state even when ShowLayer finds no bucket for the id and changes
        /// nothing.
        /// </summary>
        public static bool ToggleShowLayer(string layer)
        {
            bool show = !GetLayerShowState(layer);
            ShowLayer(layer, show);
            return show;
        }

        /// <summary>
        /// Works on every registered node regardless of buckets, deselecting each one before
        /// setting its GameObject active or inactive; null entries are skipped.
        /// </summary>
        public static void ShowAllLayers(bool show = true)
        {
            foreach (var node in BaseNodeController.BaseNodes)
            {
                if (node != null)
                {
                    node.SelectNode(false);
                    node.gameObject.SetActive(show);
                }
            }
        }

        public static void ShowLayers(List<string> layers, bool show = true)
        {
            foreach (var layer in layers)
            {
                ShowLayer(layer, show);
            }
        }
        
        /// <summary>
        /// "*" means every node in BaseNodeController.BaseNodes, and an id with no bucket is
        /// ignored. The bucket list itself is passed on, not a copy. LockLayer,
        /// ShowLayerDescriptors and SelectLayer use the same lookup.
        /// </summary>
        public static void ShowLayer(string layer, bool show = true)
        {
            if (Instance == null)
            {
                return;
            }
            List<BaseNodeController> nodes = null;
            if (layer == "*")
            {
                nodes = BaseNodeController.BaseNodes;
            }
            else if (Layer.Instance.LayerDictionary.ContainsKey(layer))
            {
                nodes = Layer.Instance.LayerDictionary[layer];
            }
            else
            {
                return;
            }
            BaseNodeController.ShowNodes(nodes, show);
        }

        public static void LockLayer(string layer, bool lockValue = true)
        {
            if (Instance == null)
            {
                return;
            }
            List<BaseNodeController> nodes = null;
            if (layer == "*")
            {
                nodes = BaseNodeController.BaseNodes;
            }
            else if (Layer.Instance.LayerDictionary.ContainsKey(layer))
            {
                nodes = Layer.Instance.LayerDictionary[layer];
            }
            else
            {
                return;
            }
            BaseNodeController.LockNodes(nodes, lockValue);
        }
        
        public static void ShowLayerDescriptors(string layer, bool show = true)
        {
            if (Instance == null)
            {
                return;
            }
            List<BaseNodeController> nodes = null;
            if (layer == "*")
            {
                nodes = BaseNodeController.BaseNodes;
            }
            else if (Layer.Instance.LayerDictionary.ContainsKey(layer))
            {
                nodes = Layer.Instance.LayerDictionary[layer];
            }
            else
            {
                return;
            }
            BaseNodeController.ShowDescriptors(nodes, show);
        }

        public static void SelectLayer(string layer, bool select = true)
        {
            if (Instance == null)
            {
                return;
            }
            List<BaseNodeController> nodes = null;
            if (layer == "*")
            {
                nodes = BaseNodeController.BaseNodes;
            }
            else if (Layer.Instance.LayerDictionary.ContainsKey(layer))
            {
                nodes = Layer.Instance.LayerDictionary[layer];
            }
            else
            {
                return;
            }
            BaseNodeController.SelectNodes(nodes, select);
        }

        /// <summary>
        /// Creates a custom layer asset and rebuilds the models so it appears at once. The parent
        /// id is written both on the model and as the node's "ParentLayer" property, which
        /// GetAllCustomLayers reads when it rebuilds layers from nodes.
        /// </summary>
        public static LayerModel CreateLayer(string assetName, string parentLayerId = "")
        {
            if (Instance == null)
            {
                return null;
            }

            LayerModel model = CreateAsset(assetName, "Layer", false);
            model.itemType = ItemType.CustomLayer;
            
            if (!string.IsNullOrEmpty(parentLayerId))
            {
                model.parentLayerId = parentLayerId;
                model.node.SetObjectProperty("ParentLayer", parentLayerId, true);
            }

            Instance.LayerList.Add(model.id);
            // Must run before ListAllLayers, because otherwise LayerModels would not yet contain
            // the new id.
            LocalRefreshLayers();
            if (Layers.Instance != null)
            {
                Layers.Instance.ListAllLayers();
            }
            return model;
        }

        /// <summary>
        /// Hands the changed model to ReplaceAsset. LayerModels holds copies made at the last
        /// rebuild, so it shows the change only after LocalRefreshLayers or RefreshLayers.
        /// </summary>
        public static void UpdateCustomLayer(LayerModel model)
        {
            ReplaceAsset(model);
        }
        
        /// <summary>
        /// Order matters here: RemoveLayer needs the bucket to find and detach member nodes before
        /// the asset is deleted, and "LayerDeleted" goes out last with the controller.
        /// </summary>
        private static void DeleteLayer(BaseNodeController layerController)
        {
            if (Instance == null)
            {
                return;
            }
            RemoveLayer(layerController);
            Instance.LayerList.Remove(layerController.UniqueId);
            DeleteAsset(new LayerModel{name = layerController.BaseName, id = layerController.UniqueId, AssetType = "Layer", node = layerController});
            BasicContext.SendMessageImmediate("LayerDeleted", layerController);
        }

        /// <summary>
        /// Removes a layer from dictionary and elements from list.
        /// </summary>
        public static void DeleteLayer(LayerModel layer)
        {
            // Children are deleted before their parent, recursively, so a whole subtree goes.
            for (int i = 0; i < layer.SubLayerItems.Count; i++)
            {
                DeleteLayer(layer.SubLayerItems[i]);
            }
            DeleteLayer(layer.node);
        }
        
        public static void ClearLayer(LayerModel layer)
        {
            ClearLayer(layer.node);
        }

        public static void ClearLayer(BaseNodeController layerController)
        {
            ClearLayer(layerController.UniqueId);
        }
        
        /// <summary>
        /// Iterates a copy from GetNodesByLayer, so the loop stays valid even if RemoveFromLayer
        /// changes the bucket. For "default" the copy holds only nodes with no AutoLayer.
        /// </summary>
        public static void ClearLayer(string layerName)
        {
            var nodes = GetNodesByLayer(layerName);
            for (int i = 0; i < nodes.Count; i++)
            {
                nodes[i].RemoveFromLayer(layerName);
            }
        }
        
        /// <summary>
        /// The progress popup stays up for the whole refresh, and "LayerLoadComplete" is sent only
        /// after RefreshLayers has set the flag.
        /// </summary>
        public static async Task InitializeLayers()
        {
            BasicContext.SendMessageImmediate("ShowPopup", "ProgressBar");
            await RefreshLayers();
            BasicContext.SendMessage("LayerLoadComplete");
            BasicContext.SendMessageImmediate("HidePopup", "ProgressBar");
        }

        /// <summary>
        /// Empties every collection, then Destroy removes assets, unsubscribes and drops the
        /// instance. AllowMultipleLayers and LayersPruned are static and are not reset.
        /// </summary>
        public static void ClearInstance()
        {
            if (Instance == null)
            {
                return;
            }
            Instance.LayerLoadComplete = false;
            Layer.Instance.AutoLayers.Clear();
            Layer.Instance.activeLayerRulesets.Clear();
            Layer.Instance.activeRulesetId = "";
            Layer.Instance.CustomLayers.Clear();
            Layer.Instance.LayerModels.Clear();
            Layer.Instance.LayerDictionary.Clear();
            Layer.Instance.LayerList.Clear();
            Layer.Instance.Destroy();
        }

        public static async Task RefreshLayers()
        {
            // This function MUST wait for all tasks to be completed before setting the LayerLoadComplete to true otherwise,
            // it will mess up all the layers shown at startup.
            Instance.LayerLoadComplete = false;
            await LoadAutoLayers();   // make sure we await here since the next function requires all auto layers to be loaded.
            // Each later step reads the previous step's output. Models are built from AutoLayers
            // and CustomLayers, the hierarchy links those models, pruning drops buckets that have
            // no model, and mapped assets are linked only for the buckets that remain.
            LoadCustomLayers();
            LoadLayerItemModels();
            LinkLayerHierarchy();
            PruneInvalidLayers();
            LinkMappedAssets();
            Instance.LayerLoadComplete = true;
        }

        /// <summary>
        /// Rebuilds the models from the cached AutoLayers without a network call and skips pruning.
        /// It leaves LayerLoadComplete as it is.
        /// </summary>
        public static void LocalRefreshLayers()
        {
            LoadCustomLayers();
            LoadLayerItemModels();
            LinkLayerHierarchy();
            LinkMappedAssets();
        }
        
        /// <summary>
        /// Takes the ruleset from the current project node, falling back to the current floor's
        /// project. With neither, both lists end empty and nothing is fetched or unmapped.
        /// </summary>
        private static async Task<List<AutoLayerModel>> LoadAutoLayers()
        {
            if (Instance == null)
            {
                return null;
            }
            Instance.activeLayerRulesets.Clear();
            Instance.AutoLayers.Clear();
            string rulesetId = UserData.CurrentProjectNode?.layerRulesetId;
            if (string.IsNullOrEmpty(rulesetId))
            {
                rulesetId = UserData.CurrentFloorNode?.project?.layerRulesetId;
            }
            if (!string.IsNullOrEmpty(rulesetId))
            {
                Instance.activeLayerRulesets.Add(rulesetId);   
            }

            if (Instance.activeLayerRulesets.Count > 0)
            {
                // Clear out all AutoLayer associations since we are about to reload
                BaseNodeController.RemoveAllAutoLayers();
                Instance.activeRulesetId = (Instance.activeLayerRulesets[0] as string);
                MessageWrapper MW = await CAPI.GetLayerByRulesetId(Instance.activeRulesetId);
                JArray layers = JArray.Parse(MW.Message);
                foreach (var layer in layers)
                {
                    RestLayerModel autoLayer = layer.ToObject<RestLayerModel>();
                    if (autoLayer != null)
                    {
                        // If the id is not a valid Guid, TryParse leaves Guid.Empty, and the model
                        // is stored under that value.
                        Guid.TryParse(autoLayer.id, out Guid id);
                        // create auto layer model
                        AutoLayerModel autoLayerItem = new AutoLayerModel
                        {
                            id = id,
                            name = autoLayer.name,
                            nodeTypeId = autoLayer.nodeTypeId,
                            parentLayerId = autoLayer.parentLayerId
                        };
                        Instance.AutoLayers.Add(autoLayerItem);
                        // get the layer asset mappings so we can have quick reference to assets we need to update when they arrive
                        MessageWrapper MWMappingResult = await CAPI.GetLayerAssetMappingsByLayerId(autoLayer.id);
                        JArray jaMappings = JArray.Parse(MWMappingResult.Message);
                        foreach (var mapping in jaMappings)
                        {
                            LayerAssetMapping layerAsset = mapping.ToObject<LayerAssetMapping>();
                            if (layerAsset != null)
                            {
                                // cache the asset type Ids while we are here.
                                autoLayerItem.assetTypes.Add(layerAsset.assetTypeId);
                                // cache the node controllers of the nodes for quick reference later when they show 
                                List<BaseNodeController> existingNodes = BaseNodeController.GetAssetsByType(layerAsset.assetTypeId);
                                // Nodes already present when the mapping arrives are joined here;
                                // nodes that appear later are joined by InitLayers.
                                foreach(BaseNodeController existingNode in existingNodes)
                                {
                                    autoLayerItem.MappedAssets.Add(existingNode);
                                    existingNode.AddToLayer(autoLayer.id, LayerType.Auto);
                                }
                            }
                        }
                    }
                }
            }
            return Instance.AutoLayers;
        }

        private static List<LayerModel> LoadCustomLayers()
        {
            if (Instance == null)
            {
                return null;
            }
            Instance.CustomLayers.Clear();
            Instance.CustomLayers = Layer.GetAllCustomLayers();
            return Instance.CustomLayers;
        }
        
        /// <summary>
        /// Old models lose their SubLayerItems before the dictionary is dropped, and fresh models
        /// are then built. Later writes win, so a custom layer whose id equals an auto layer id
        /// replaces that auto model.
        /// </summary>
        private static Dictionary<string, LayerModel> LoadLayerItemModels()
        {
            if (Instance == null)
            {
                return null;
            }
            foreach (LayerModel layer in Instance.LayerModels.Values)
            {
                layer.SubLayerItems.Clear();   
            }
            Instance.LayerModels.Clear();
            
            // The built-in "No Layer" model, with no node, like the auto layers.
            Instance.LayerModels["default"] = new LayerModel
            {
                id = "default",
                name = "No Layer",
                parentLayerId = null,
                itemType = ItemType.AutoLayer,
                node = null
            };
            
            foreach (AutoLayerModel autoLayer in Instance.AutoLayers)
            {
                // Auto models keep node null; SetLayerProperty relies on that to store their
                // properties on the floor controller.
                Instance.LayerModels[autoLayer.id.ToString()] = new LayerModel
                {
                    id = autoLayer.id.ToString(),
                    name = autoLayer.name,
                    parentLayerId = autoLayer.parentLayerId,
                    itemType = ItemType.AutoLayer,
                    node = null
                };
            }
            foreach (LayerModel layer in Instance.CustomLayers)
            {
                // Custom models are new copies that share the original node controller.
                Instance.LayerModels[layer.id] = new LayerModel
                {
                    id = layer.id,
                    name = layer.name,
                    parentLayerId = layer.parentLayerId,
                    itemType = ItemType.CustomLayer,
                    node = layer.node
                };
            }
            return Instance.LayerModels;
        }

        /// <summary>
        /// Compares every model with every other, so n models cost n×n checks; for example, 40
        /// models make 1600 comparisons. A model whose parentLayerId matches no id is added to no
        /// SubLayerItems.
        /// </summary>
        private static void LinkLayerHierarchy()
        {
            if (Instance == null)
            {
                return;
            }
            foreach (LayerModel layer in Instance.LayerModels.Values)
            {
                foreach (LayerModel subLayer in Instance.LayerModels.Values)
                {
                    if (subLayer.parentLayerId == layer.id)
                    {
                        layer.SubLayerItems.Add(subLayer);
                    }
                }
            }
        }

        /// <summary>
        /// Relates the Layer model to the actual node.
        /// This links to the custom layers.
        /// </summary>
        private static void LinkMappedAssets()
        {
            if (Instance == null)
            {
                return;
            }
            // The Item entries come from the current buckets through GetNodesByLayer, so for
            // "default" only nodes without an AutoLayer are listed.
            foreach (LayerModel model in Instance.LayerModels.Values)
            {
                foreach (BaseNodeController node in GetNodesByLayer(model.id))
                {
                    model.MappedAssets.Add(new LayerModel
                    {
                        name = node.BaseName,
                        id = node.UniqueId,
                        itemType = ItemType.Item,
                        node = node,
                    });
                }
            }
        }

        /// <summary>
        /// A null model compares unequal to on, so it reads as false.
        /// </summary>
        public static bool GetLayerShowState(string layerId)
        {
           return GetLayerModelByID(layerId)?.GetLayerShowState(false) == SyncState.on;
        }
        
        public static bool GetLayerLockState(string layerId)
        {
            return GetLayerModelByID(layerId)?.GetLayerLockState(false) == SyncState.on;
        }
        
        public static bool GetLayerDescriptorState(string layerId)
        {
            return GetLayerModelByID(layerId)?.GetLayerDescriptorState(false) == SyncState.on;
        }

        /// <summary>
        /// An unknown id yields a new blank LayerModel that is not stored, so a missing key never
        /// gives null.
        /// </summary>
        public static LayerModel GetLayerModelByID(string id)
        {
            if (Instance == null)
            {
                return null;
            }
            LayerModel model = new LayerModel();
            if (Instance.LayerModels.ContainsKey(id))
            {
                model = Instance.LayerModels[id];
            }
            return model;
        }

        /// <summary>
        /// Returns a snapshot, so adding to it does not change LayerModels.
        /// </summary>
        public static IReadOnlyList<LayerModel> LayerModelList
        {
            get
            {
                if (Instance == null)
                {
                    return null;
                }
                return new List<LayerModel>(Instance.LayerModels.Values);
            }
            
        }
        
        /// <summary>
        /// Returns a copy, so callers can iterate while nodes change membership; an unknown id
        /// gives an empty list. The t argument is not read.
        /// </summary>
        public static IReadOnlyList<BaseNodeController> GetNodesByLayer(string layer, LayerType t = LayerType.Custom)
        {
            if (Instance == null)
            {
                return null;
            }
            if (layer == "default")
            {
                return Layer.GetDefaultLayerItems();
            }
            IReadOnlyList<BaseNodeController> nodes = new List<BaseNodeController>();
            if (Instance.LayerDictionary.ContainsKey(layer))
            {
                List<BaseNodeController> realNodes = Instance.LayerDictionary[layer];
                BaseNodeController[] nodesCopy = new BaseNodeController[realNodes.Count];
                realNodes.CopyTo(nodesCopy);
                nodes = new List<BaseNodeController>(nodesCopy);
            }
            return nodes;
        }

        /// <summary>
        /// Leaves out nodes whose AutoLayer is set, even though they stay in the default bucket.
        /// </summary>
        public static IReadOnlyList<BaseNodeController> GetDefaultLayerItems()
        {
            if (Instance == null)
            {
                return null;
            }
            List<BaseNodeController> nodes = new List<BaseNodeController>();
            IReadOnlyList<BaseNodeController> nodesReturn = new List<BaseNodeController>();
            if (Layer.Instance.LayerDictionary.ContainsKey("default"))
            {
                foreach (var node in Layer.Instance.LayerDictionary["default"])
                {
                    if (string.IsNullOrEmpty(node.AutoLayer))
                    {
                        nodes.Add(node);
                    }
                }
                nodesReturn = nodes;
            }

            return nodesReturn;
        }
        
        /// <summary>
        /// Idempotent: registers the id and an empty bucket only if each is missing.
        /// </summary>
        public static void AddLayer(string layerId)
        {
            if (Instance == null)
            {
                return;
            }
            if (!Instance.LayerList.Contains(layerId))
            {
                Instance.LayerList.Add(layerId);   
            }
            
            if(!Instance.LayerDictionary.ContainsKey(layerId))
            {
                List<BaseNodeController> list = new List<BaseNodeController>();
                Instance.LayerDictionary[layerId] = list;
            }
        }

        /// <summary>
        /// Drops every bucket whose id has no LayerModel; "default" always has a model, so its
        /// bucket survives. Keys are copied first because RemoveLayer deletes from the dictionary,
        /// which would break the enumeration.
        /// </summary>
        public static void PruneInvalidLayers()
        {
            if (Instance == null)
            {
                return;
            }
            LayersPruned = true;
            List<string> layersToDelete = new List<string>();
            foreach (string key in Instance.LayerDictionary.Keys)
            {
                if (!Instance.LayerModels.ContainsKey(key))
                {
                    layersToDelete.Add(key);
                }
            }

            foreach (string key in layersToDelete)
            {
                RemoveLayer(key);
            }
            
        }

        /// <summary>
        /// Removes every bucket, "default" included, and detaches each member node through
        /// ClearLayer. Keys are collected first for the same reason as in PruneInvalidLayers. The t
        /// argument is not read.
        /// </summary>
        public static void RemoveAllLayers(LayerType t = LayerType.Custom)
        {
            if (Instance == null)
            {
                return;
            }

            List<string> layersToDelete = new List<string>();
            foreach (string key in Instance.LayerDictionary.Keys)
            {
                layersToDelete.Add(key);
            }

            foreach (string key in layersToDelete)
            {
                RemoveLayer(key);
            }
        }
        
        public static void RemoveLayer(BaseNodeController layerController, LayerType t = LayerType.Custom)
        {
            RemoveLayer(layerController.UniqueId, t);
        }
        
        /// <summary>
        /// ClearLayer must run first, while the bucket still exists, because it finds the members
        /// through that bucket.
        /// </summary>
        public static void RemoveLayer(string layerName, LayerType t = LayerType.Custom)
        {
            if (Instance == null)
            {
                return;
            }
            ClearLayer(layerName);
            if (Instance.LayerDictionary.ContainsKey(layerName))
            {
                Instance.LayerDictionary[layerName].Clear();
                Instance.LayerDictionary.Remove(layerName);
            }
        }

        /// <summary>
        /// Drops all buckets at once without calling RemoveFromLayer or notifying any node.
        /// </summary>
        public static void ClearLayersFromDictionary()
        {
            Instance.LayerDictionary.Clear();
        }

        /// <summary>
        /// Uses the asset store when it has entries. Only when the store is empty are custom layers
        /// rebuilt from scene nodes whose ObjectType is "Layer", taking each parent from the
        /// "ParentLayer" property, and the store is then read back.
        /// </summary>
        public static List<LayerModel> GetAllCustomLayers()
        {
            List<LayerModel> layers = GetAssets();
            if (layers.Count == 0)
            {
                foreach (BaseNodeController node in BaseNodeController.BaseNodes)
                {
                    // get any parentLayer node property
                    string parentLayer = node.GetObjectProperty<string>("ParentLayer");
                    if (node.ObjectType == "Layer")
                    {
                        // check if we're still in 'setup' mode. set the node property accordingly.
                        if (node.PropertiesAccessable)
                        {
                            node.PropertiesAccessable = false;
                        }
                        AddAsset(new LayerModel
                        {
                            name = node.BaseName,
                            id = node.UniqueId,
                            AssetType = "Layer",
                            parentLayerId = parentLayer,
                            node = node,
                            itemType = ItemType.CustomLayer
                        });
                    }
                }

                layers = GetAssets();
            }
            return layers;
        }

        /// <summary>
        /// Custom layers store the value on their own node. Auto layers have no node, so the value
        /// goes to the floor controller under a combined key; for example, id "L1" and property "P"
        /// give "L1-P".
        /// </summary>
        public static void SetLayerProperty(LayerModel layer, string property, object value)
        {
            if (layer.node != null)
            {
                layer.node.SetObjectProperty(property, value);
            }
            else // more processing neccesary because this is an auto layer
            {
                BaseFloorController.Instance.SetObjectProperty(layer.id + "-" + property, value);
            }
        }

        /// <summary>
        /// True when no asset from GetAssets has exactly this name. The comparison is
        /// case-sensitive, and auto layer names are not checked.
        /// </summary>
        public static bool CheckLayerName(string layerName)
        {
            foreach (LayerModel m in Layer.GetAssets())
            {
                if (m.name == layerName)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
