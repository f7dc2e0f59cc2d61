/*
 * Builds furnishings, walls, windows and doors in the scene from node models, and keeps them under
 * two parent objects. GetNodeTemplateByName turns a prefab name into a prefab. CreateAssetNode
 * then places that prefab, binds its NodeSync and controller, sets up its static advice bubbles,
 * and broadcasts "FurnishingCreated". The catalog entry points (CreateCatatlogFurnishing,
 * ProductSeeItNow, ProductSeeItNowSet and CreateAssetByName) either build local node models and
 * pass them to CreateAssetNode, or pick a template and call the base Create. Two message handlers
 * show or hide walls, windows and doors, or turn on every child of both parents. CurrentFurnishing
 * and CurrentCreatedNode are overwritten on each creation.
 */
using DraraVel.Eventing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using static RestIntegration.UserData;


public class FurnishingFactory : BaseFactory
{
    /// <summary>
    /// Assigned in Awake, so it is null until this component has awakened, and a factory that
    /// awakens later replaces it.
    /// </summary>
    public static FurnishingFactory Instance;
    /// <summary>
    /// Fixed prefabs that GetNodeTemplateByName returns for their names and aliases before it
    /// searches the Furnishings list.
    /// </summary>
    [SerializeField] GameObject Default_Asset;
    [SerializeField] GameObject Wall;
    [SerializeField] GameObject Window;
    [SerializeField] GameObject Door;

    /// <summary>
    /// Searched by GameObject name after the fixed names. The first prefab whose name matches
    /// exactly is used.
    /// </summary>
    public List<GameObject> Furnishings;

    public string[] LayersToHit;

    /// <summary>
    /// Parent for non-scaleable prefabs and for every dynamic asset. ShowWallWindowDoorAssets and
    /// ActivateAssets only walk its direct children.
    /// </summary>
    public GameObject FurnishingParent;
    public GameObject ScaleableParent; // Walls, Doors and Windows are Children here instead of with Furnishings

    /// <summary>
    /// The object being built by the latest CreateAssetNode or CreateDynamicAssetNode call. Each
    /// call overwrites it, so it only means something right after a creation.
    /// </summary>
    GameObject CurrentFurnishing = null;

    public override void Awake()
    {
        base.Awake();

        // Set after base.Awake, so this value replaces anything the base class assigns there.
        FactoryIdentifier = "Furnishing";

        Instance = this;
    }

    protected override void RegisterMessageListeners()
    {
        base.RegisterMessageListeners();
        // The two handlers below are reached only through these message names. Their parameters
        // arrive as an object array.
        aja.AddMessageListener(ShowWallWindowDoorAssets, "ShowWallWindowDoorAssets");
        aja.AddMessageListener(ActivateAssets, "ActivateAssets");
    }

    public override void OnActivate(string filter, object[] parameters)
    {
        base.OnActivate(filter, parameters);

        // The factory is marked active only when a template has already been chosen. Without one,
        // the flag keeps whatever the base left.
        if (NodeTemplate != null)
        {
            IsFactoryActive = true;
            Debug.Log("Funishing Factory - SetModes Prefab:[" + NodeTemplate.name + "]");
        }
    }

    public override GameObject GetNodeTemplateByName(string name)
    {
        GameObject template = null;

        // Aliases are folded before the lookup. For example, "Wall_Chain" becomes "Wall" and
        // returns the Wall prefab, and "Windows_36" returns Window. Any other name, such as
        // "Sofa", is searched in Furnishings.
        if (name == "DefaultAsset_WithBubble")
        {
            return Default_Asset;
        }
        if (name == "Wall_Single" || name == "Wall_Chain")
        {
            name = "Wall";
        }
        if (name == "Wall")
        {
            return Wall;
        }

        if (name == "Windows_36")
        {
            name = "Window";
        }
        if (name == "Window")
        {
            return Window;
        }

        if (name == "Doors_24")
        {
            name = "Door";
        }
        if (name == "Door")
        {
            return Door;
        }

        foreach (GameObject go in Furnishings)
        {
            if (go.name == name)
            {
                template = go;
                break;
            }
        }
        if (name == "Wall" || name == "Window" || name == "Door")
        {
            Debug.Log("<color=red>Get Node Template BAD</color>");
        }

        // When no furnishing matches, the factory's current NodeTemplate is returned. That can be
        // null, and CreateAssetNode reports a null result as a missing prefab.
        if (template == null)
        {

            template = NodeTemplate;
        }
        return template;
    }

    public override RestIntegration.NodeSync CreateDynamicAssetNode(RestIntegration.NodeModel templateNode, bool initNode = false, float budget = 0)
    {
        // A dynamic asset has no prefab: an empty object under FurnishingParent gets a new
        // NodeSync. The budget argument is not used on this path.
        GameObject emptyAsset = new GameObject();
        emptyAsset.transform.parent = FurnishingParent.transform;
        CurrentFurnishing = emptyAsset;

        // Named after the node's UuId, as on the prefab path.
        CurrentFurnishing.name = templateNode.UuId;
        RestIntegration.NodeSync node = CurrentFurnishing.AddComponent<RestIntegration.NodeSync>();
        node.Init(templateNode);

        // Create a Controller
        FendaTo.Framework.BaseNodeController.GetInstance<FendaTo.Framework.BaseNodeController>(node.gameObject, this, "",
            templateNode.PrefabName, initNode);
        CurrentCreatedNode = CurrentFurnishing;
        aja.SendMessage("FurnishingCreated", templateNode);

        return node;
    }

    public override RestIntegration.NodeSync CreateAssetNode(RestIntegration.NodeModel templateNode, bool initNode = false, float budget = 0f)
    {

        // The "Dynamic-Asset" prefab name skips the template lookup entirely and goes to
        // CreateDynamicAssetNode with a budget of 0.
        if (templateNode.PrefabName == "Dynamic-Asset")
        {
            return CreateDynamicAssetNode(templateNode, initNode, 0);
        }
        else
        {
            // This local variable hides the NodeTemplate field, so the lookup here leaves the
            // factory's selected template unchanged.
            GameObject NodeTemplate = GetNodeTemplateByName(templateNode.PrefabName);
            if (NodeTemplate == null)
            {
                // Returns null after a warning and a popup. ProductSeeItNow and ProductSeeItNowSet
                // check for null and stop or skip that item.
                Debug.LogWarning("^^^^^ Furnishing Factory - Missing Prefab: [" + templateNode.PrefabName + "] ^^^^^");
                aja.SendMessage("ShowPopup", new object[] { "MissingAssetsPopup" });
                return null;
            }


            // When the prefab carries CollisionEffects, its AssetTypeId overrides the model's
            // value, but only if the id is non-empty. Its Scaleable flag also picks the parent
            // folder below.
            Bubbles_ME.CollisionEffects template = NodeTemplate.GetComponentInChildren<Bubbles_ME.CollisionEffects>();
            if (template != null)
            {
                if (!string.IsNullOrEmpty(template.AssetTypeId))
                {
                    templateNode.assetTypeId = template.AssetTypeId;
                }
            }

            // Create the Asset and add it to the Parent Folder
            Transform folder;
            if (template != null && template.Scaleable)
            {
                folder = ScaleableParent.transform;
            }
            else
            {
                folder = FurnishingParent.transform;
            }

            // The instance takes its position and rotation from the node model, and is then
            // renamed to the node's UuId.
            CurrentFurnishing = Instantiate(NodeTemplate, templateNode.Position.ToVector3(),
                templateNode.Rotation.ToQuaternion(), folder);

            CurrentFurnishing.name = templateNode.UuId;

            // Possible fix for sliding assets in XR
            Rigidbody rb = CurrentFurnishing.GetComponentInChildren<Rigidbody>();
            if (rb != null)
            {
                // Only the first Rigidbody found in the hierarchy has its velocity cleared.
                rb.linearVelocity = Vector3.zero;
            }

            // Set the scale of the asset
            Vector3 scale = (templateNode?.Scale == null) ? CurrentFurnishing.transform.localScale : templateNode.Scale.ToVector3();
            // When the node has no Scale, the prefab's own local scale is kept. The same vector is
            // used later to counter-scale the bubbles, so the two must stay in step.
            Vector3 scaleSwap = scale;
            CurrentFurnishing.transform.localScale = scaleSwap;

            // Need to init this advice before we create the controller for the asset
            templateNode.Budget = (int)budget;
            // Unlike the dynamic path, the NodeSync is taken from the instantiated prefab's
            // hierarchy rather than added. The model passed to Init already carries the budget
            // truncated to int; for example, 1299.99 becomes 1299.
            RestIntegration.NodeSync Node = CurrentFurnishing.GetComponentInChildren<RestIntegration.NodeSync>();
            Node.Init(templateNode);

            // Create a Controller for the asset
            FendaTo.Framework.BaseNodeController Controller = FendaTo.Framework.BaseNodeController.GetInstance<FendaTo.Framework.BaseNodeController>(Node.gameObject, this, Node.Node.UuId,
                templateNode.PrefabName, initNode);

            // Store the current created asset
            CurrentCreatedNode = CurrentFurnishing;
            // Show the Metadata and Advice
            Controller.UpdateSyncData(false);

            // Handle bubbles
            Bubbles_ME.CollisionEffects template2 = CurrentFurnishing.GetComponentInChildren<Bubbles_ME.CollisionEffects>();
            // The value passed to each marker's Init is the negation of
            // BubblesAppManager.ShowBubbles.
            bool showBubbles = !Bubbles.BubblesAppManager.ShowBubbles;

            if (template2 != null)
            {
                // Smart-icon children are matched to StaticBubbles by position: bubble i takes
                // advice i. Bubbles beyond the advice count are only rescaled.
                List<RestIntegration.NodeChildModel> smartAdvice =
                templateNode.Children.Where
                (i => i.Type == RestIntegration.NodeType.SmartIcon)
                .ToList();
                for (int i = 0; i < template2.StaticBubbles.Length; i++)
                {
                    // Sent once per asset, on the first bubble, and only when initNode is set and
                    // the prefab has at least one static bubble.
                    if (initNode && i == 0)
                    {
                        // When Opening a MEData, only show the Advice Bubbles instead of all the tasks!!
                        aja.SendMessage("FilterTasksSetToShowAllTasks");
                    }

                    // Scale bubbles so that they maintain a size of 1
                    Transform childTransform = template2.StaticBubbles[i].transform;
                    // The inverse of the parent scale cancels it. For example, an asset scale of
                    // (2, 1, 0.5) gives (0.5, 1, 2), so each bubble ends up at unit size. The
                    // vector is then turned by the inverse of the bubble's local rotation.
                    Vector3 newScale = new Vector3(1f / scale.x, 1f / scale.y, 1f / scale.z);
                    Quaternion parentRotation = childTransform.localRotation;
                    childTransform.localScale = (Quaternion.Inverse(parentRotation) * newScale);

                    if (i < smartAdvice.Count)
                    {
                        // An advice child that cannot be resolved to a model leaves its bubble
                        // uninitialised.
                        RestIntegration.NodeModel advice = RestIntegration.UserData.GetNode(smartAdvice[i]);
                        if (advice != null)
                        {
                            Bubbles_ME.BubbleMarker marker = template2.StaticBubbles[i];
                            marker.Init(advice, showBubbles, true);


                            // Each advice bubble gets its own controller with no factory and an
                            // empty uuid. The controller is marked not net-active and linked back
                            // to the asset's controller.
                            FendaTo.Framework.BaseBubbleNodeController advicecontroller = FendaTo.Framework.BaseNodeController.GetInstance<FendaTo.Framework.BaseBubbleNodeController>(marker.gameObject, null, "",
                                "", initNode);
                            if (advicecontroller != null)
                            {
                                advicecontroller.NetActive = false;
                                advicecontroller.AssetController = Controller;
                            }
                        }
                    }
                }

                if (initNode)
                {
                    // capiName is filled only when the node is being initialised and the prefab
                    // has CollisionEffects.
                    templateNode.capiName = RestIntegration.UserData.GetAssetTypeNameById(template2.AssetTypeId);
                }
            }

            // Hide the asset if its not supposed to be visible
            if (!initNode)
            {
                // Assets created without initNode start hidden. ActivateAssets turns every child
                // of both parents back on later.
                CurrentFurnishing.gameObject.SetActive(false);
            }

            // Only the exact prefab name "Wall" triggers this. Aliases such as "Wall_Chain"
            // resolve to the Wall prefab but keep their own PrefabName here.
            if (templateNode.PrefabName == "Wall")
            {
                if (Bubbles_ME.RoomsFactory.Instance != null)
                {
                    Bubbles_ME.RoomsFactory.Instance.WallsUpdated();
                }
                // Estimate System
                if (initNode)
                {
                    Estimates.EstimateData.SetBaseNodeWall(Controller, true);
                }
            }

            // RoomAssigner listens for this message and reads parameters[0] as the NodeModel to
            // link to a room.
            aja.SendMessage("FurnishingCreated", new object[] { templateNode });


            return Node;
        }
    }

    public void CreateCatatlogFurnishing()
    {
        // PassThruData must hold at least three comma-separated fields. The third field is the
        // template name. For example, "Furnishing,x,Sofa" selects the Sofa template, and the
        // second field is not read.
        string[] values = CallbackObject.PassThruData.Split(',');
        ButtonCategory = values[0]; // Furnishing,Bubble
        ToolBarMode = values[2];

        NodeTemplate = GetNodeTemplateByName(ToolBarMode);

        IsFactoryActive = (NodeTemplate != null);

        aja.SendMessage("HidePopup");

        Bubbles_ME.TouchManager Touch = Bubbles_ME.TouchManager.Instance;
        RestIntegration.Point3 pos = SpacialFunctions.GetWorldPosition(Touch.ViewingCamera.ScreenPointToRay(Touch.SingleTapInfo.TouchPosition), Bubbles_ME_Data.MEData.All3DHitMask);

        // A tap that hits nothing on the 3D hit mask ends here. The popup is already hidden and
        // the factory flag is already set by then.
        if (pos == null)
        {
            return;
        }
        // The height comes from the prefab's own transform, not from the hit point.
        pos.y = NodeTemplate.transform.position.y;

        Create(NodeTemplate, pos, Quaternion.identity, Vector3.zero, "");
    }

    public async void ProductSeeItNow(CatalogProductEntity product, byte[] imageData)
    {
        // Single products and sets are both placed relative to the golden bubble.
        Vector3 pos = BubbleFactory.Instance.GoldenBubble.transform.position;

        // Anything that is not a set becomes one local asset node under the current floor.
        if (product.Type != "Set")
        {
            RestIntegration.NodeModel newNode = RestIntegration.NodeFactory.CreateLocalNode(
                                RestIntegration.NodeType.Asset,
                                product.Type,
                                RestIntegration.UserData.CurrentFloorNode.UuId, RestIntegration.NodeType.Floor);
            newNode.PrefabName = product.Type;
            newNode.Position =
                new RestIntegration.Point3(pos.x, pos.y, pos.z);
            newNode.Rotation = RestIntegration.Point4.identity;
            newNode.Scale = RestIntegration.Point3.one;
            AddChildNodesToNodeModel(newNode);

            float budget = 0;
            // The sale price is used when the product is on sale, truncated to an int. For
            // example, a Price2 of 49.90 gives a budget of 49.
            if (product.OnSale)
            {
                budget = (int)product.Price2;
            }
            else
            {
                budget = (int)product.Price1;
            }
            RestIntegration.NodeSync node = CreateAssetNode(newNode, true, budget);
            if (node == null)
            {
                return;
            }

            node.UpdateNodeData();
            product.AddedToCart = true;


            // The first child of the created node is treated as its bubble. It takes the catalog
            // product, the product serialised to JSON in ExtrusionData, and the catalog image, and
            // is then synced.
            RestIntegration.NodeModel bubbleNode = RestIntegration.UserData.GetNode(node.Node.Children[0]);
            bubbleNode.CatalogProduct = product;
            string jsonData = Newtonsoft.Json.JsonConvert.SerializeObject(product);
            bubbleNode.ExtrusionData = jsonData;
            // Replace Default image with one from the catalog
            await bubbleNode.SetNewImage(imageData);
            bubbleNode.NodeSync.UpdateNodeData();

        }
        else
        {
            // For a set, the product Id names a prefab that must carry a FurnishingGroup. That
            // prefab is stored in the NodeTemplate field.
            NodeTemplate =
                GetNodeTemplateByName(product.Id);
            if (NodeTemplate == null)
            {
                Debug.LogWarning("^^^^^ Furnishing Factory - Missing Prefab: [" + product.Id + "] ^^^^^");
                aja.SendMessage("ShowPopup", new object[] { "MissingAssetsPopup" });
                return;
            }

            List<CatalogProductEntity> products = CatalogManager.Instance.GetProductListFromSet(product.Id);
            await ProductSeeItNowSet(NodeTemplate, products, imageData);
        }
        // Both early returns above skip this HidePopup.
        aja.SendMessage("HidePopup");
    }

    public async Task ProductSeeItNowSet(GameObject prefabSet, List<CatalogProductEntity> products, byte[] imageData)
    {
        Transform goldenBubble = BubbleFactory.Instance.GoldenBubble.transform;

        FurnishingGroup furnishingGroup;
        // A prefab without FurnishingGroup creates nothing and does not report it.
        if (prefabSet.TryGetComponent<FurnishingGroup>(out furnishingGroup))
        {
            // Offset 1 index because for child items0+ we ignore the first position

            int k = 0; // items index
            while (k < furnishingGroup.Items.Count)
            {
                // Items[k] pairs with products[k + 1], so products[0] is never placed. The list
                // needs one more entry than there are group items.
                CatalogProductEntity item = products[k + 1];
                int.Parse(item.Misc.Split(',')[1]);

                // The item's local x and z are taken relative to the golden bubble, with local
                // height 0. For example, an item at (1, ?, 2) lands 1 unit along the bubble's
                // right axis and 2 units along its forward axis.
                Vector3 itemPos = goldenBubble.TransformPoint(new Vector3(
                    furnishingGroup.Items[k].Position.x,
                    0,
                    furnishingGroup.Items[k].Position.z
                ));
                RestIntegration.NodeModel childNode = RestIntegration.NodeFactory.CreateLocalNode(
                    RestIntegration.NodeType.Asset,
                    furnishingGroup.Items[k].Name,
                    RestIntegration.UserData.CurrentFloorNode.UuId, RestIntegration.NodeType.Floor);
                childNode.PrefabName = furnishingGroup.Items[k].Name;
                childNode.Position =
                    new RestIntegration.Point3(itemPos, 0.00001f);
                childNode.Rotation = new RestIntegration.Point4 (furnishingGroup.Items[k].Rotation);
                childNode.Scale = RestIntegration.Point3.one;
                AddChildNodesToNodeModel(childNode);

                float budget = 0;
                if (item.OnSale)
                {
                    budget = (int)item.Price2;
                }
                else
                {
                    budget = (int)item.Price1;
                }
                RestIntegration.NodeSync node = CreateAssetNode(childNode, true, budget);
                // An item that fails to create is skipped without being marked as added to the
                // cart.
                if (node == null)
                {
                    k += 1;
                    continue;
                }

                node.UpdateNodeData();
                item.AddedToCart = true;


                RestIntegration.NodeModel bubbleNode = RestIntegration.UserData.GetNode(node.Node.Children[0]);
                bubbleNode.CatalogProduct = item;
                // Replace Default image with one from the catalog
                await bubbleNode.SetNewImage(imageData);
                bubbleNode.NodeSync.UpdateNodeData();
                k += 1;
            }
        }
    }

    /// <summary>
    /// Shows or hides walls, windows and doors found directly under FurnishingParent or ScaleableParent, matching by
    /// the node's prefab name.
    /// </summary>
    public void ShowWallWindowDoorAssets(string filter, object[] p)
    {
        bool show = aja.ParseParam<bool>(p, 0);

        foreach (GameObject parent in new[] { FurnishingParent, ScaleableParent })
        {
            for (var i = 0; i < parent.transform.childCount; i++)
            {
                GameObject coChild = parent.transform.GetChild(i).gameObject;
                if (coChild != null)
                {
                    // Children without a NodeSync are left as they are, whatever their name.
                    if (coChild.TryGetComponent<RestIntegration.NodeSync>(out RestIntegration.NodeSync child))
                    {
                        if (child.Node.PrefabName == "Wall" || child.Node.PrefabName == "Window" || child.Node.PrefabName == "Door")
                        {
                            coChild.SetActive(show);
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// The parameters are ignored. Every direct child of both parents is turned on, including
    /// assets hidden at creation and walls hidden by ShowWallWindowDoorAssets.
    /// </summary>
    public void ActivateAssets(string filter, object[] p)
    {
        for (var i = 0; i < FurnishingParent.transform.childCount; i++)
        {
            GameObject co = FurnishingParent.transform.GetChild(i).gameObject;

            if (co != null)
            {
                co.SetActive(true);
            }
        }

        for (var i = 0; i < ScaleableParent.transform.childCount; i++)
        {
            GameObject co = ScaleableParent.transform.GetChild(i).gameObject;

            if (co != null)
            {
                co.SetActive(true);
            }
        }
    }

    public void CreateAssetByName(string assetName, RestIntegration.Point3 pos, Quaternion q, Vector3 scale)
    {
        GameObject prefab = GetNodeTemplateByName(assetName);
        // The factory flag is raised only around Create and is left false afterwards, even if it
        // was true before the call.
        IsFactoryActive = true;
        Create(prefab, pos, q, scale, "");
        IsFactoryActive = false;
    }

}
