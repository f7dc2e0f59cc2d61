/*
 * Drives the properties side panel for the current selection. Start reads the "Properties" popup
 * parameters, registers Messenger listeners, and builds the panel through InitAssetUI. It then
 * calls ParseAttributes to broadcast attribute names, dropdown options and values, and slides the
 * frame in. Selection, toolbar and update events rerun InitAssetUI and then ParseAttributesValues.
 * InitAssetUI either instantiates the node's own PropertiesUI prefab or shows a named frame chosen
 * from the prefab name and toolbar option. Values come from the node, from attribute defaults, or
 * from the room node's JSON attributes, and name edits are written back to the node or to the
 * room's estimate_config and then synced.
 */
using System;
using FendaTo.Framework;
using Bubbles_ME;
using DG.Tweening;
using Estimates;
using DraraVel;
using RestIntegration;
using Newtonsoft.Json;
using TMPro;
using Taxonomy;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Properties
{
    public class Properties : ODD_Behaviour
    {
        [SerializeField] string NameTaxonomyId;
        [SerializeField] RectTransform Frame;
        [SerializeField] Image Button;
        /// <summary>
        /// Local X targets for the slide-in and slide-out tweens; StepTime is the tween duration.
        /// </summary>
        [SerializeField] float ShowXPosition, HideXPosition;
        [SerializeField] float StepTime;

        [SerializeField] TextMeshProUGUI NoTypeValue;
        [SerializeField] TextMeshProUGUI ObjectType;

        [SerializeField] TMP_InputField AssetName;
        [SerializeField] GameObject NameCover_NoObject;
        [SerializeField] GameObject NameCover_MultiObject;

        [SerializeField] GameObject Overlay_NoSelecctedObject;
        [SerializeField] GameObject Overlay_NoProperties;

        /// <summary>
        /// Frames are matched by a substring of their GameObject name in ShowAssetProperties, so
        /// list order decides which frame wins.
        /// </summary>
        [SerializeField] List<GameObject> UIFrames = new List<GameObject>();

        [SerializeField] Transform DynamicPropertiesContainer;
        /// <summary>
        /// Panel instantiated from a node's PropertiesUI prefab; it is destroyed on each
        /// InitAssetUI call and when its node is deselected.
        /// </summary>
        AssetPropertiesUI DynamicUIFrame;

        public BaseNodeController Node;
        public RoomController CurrentRoomController;

        /// <summary>
        /// Fetched from EstimateData on every access, not cached.
        /// </summary>
        Dictionary<string, Estimates.CategoryData> AttributesData { get { return Estimates.EstimateData.GetPropertiesAttributes(); } }
        static Dictionary<string, Estimates.CategoryData> AssetTypes { get { return Estimates.EstimateData.GetAssetTypesAttributes(); } }
        /// <summary>
        /// PlayerPrefs key shared with Toolbar and ToolbarToggle for the saved toolbar option.
        /// </summary>
        public static string ToolbarOptionKey = "Properties_ToolbarOption";

        /// <summary>
        /// Fallback asset type id that GetAssetName uses when there is no node or the node has no
        /// CollisionFX.
        /// </summary>
        private static readonly string RoomAssetTypeId = "c05b0f5b-cedd-4f89-a0b2-7f5624c747fb";

        NodeModel RoomNode
        {
            // Null whenever no room controller is set, which InitAssetUI does on every call before
            // looking for a room.
            get { return (CurrentRoomController == null ? null : CurrentRoomController.RoomNode); }
        }

        //Assets
        private static readonly string AssetTypeId = "6d921c83-fd45-4b4a-8bc2-6bc00b42bb6a";
        bool MultipleObjects;
        /// <summary>
        /// Decides which frame SelectAssetProperties picks; Start sets it to Attributes, and
        /// PropertiesToolbarUpdate changes it.
        /// </summary>
        eToolbarOptions ToolbarOption;

        void Start()
        {
            object[] parameters = PopupManager.GetPopupParameters("Properties", true);
            // The node is the third popup parameter; if it is null, InitAssetUI falls back to the
            // selected node.
            Node = Messenger.ParseParam<BaseNodeController>(parameters, 2);

            PopupManager.PropertiesEnabled = true;

            Messenger.AddMessageListener(PropertiesUpdate, "PropertiesUpdate");
            Messenger.AddMessageListener(PropertiesSetNodeName, "PropertiesSetNodeName");
            Messenger.AddMessageListener(PropertiesToolbarUpdate, "PropertiesToolbarUpdate");
            Messenger.AddMessageListener(OnClose, "ROOM_SETTINGS_ACTIVE", "TOGGLE");

            Messenger.AddMessageListener(OnAssetNodeSelected, "ME_ASSET_NODE_SELECTED");
            Messenger.AddMessageListener(OnAssetNodeDeSelected, "ME_ASSET_NODE_DESELECTED");

            Messenger.AddMessageListener(PropertiesSkipExitFrame, "PropertiesSkipExitFrame");
            Messenger.AddMessageListener(PropertiesSensorUpdate, "PropertiesSensorUpdate");
            

            // Must be set before InitAssetUI because SelectAssetProperties branches on it.
            ToolbarOption = eToolbarOptions.Attributes;
            InitAssetUI(Node);
            ParseAttributes();
            MoveIn();
        }

        /// <summary>
        /// Resets the panel to its no-selection state first, then rebuilds it for the given node,
        /// the globally selected node, or the current room when there is no node.
        /// </summary>
        void InitAssetUI(BaseNodeController selectedNode = null)
        {
            Overlay_NoSelecctedObject.SetActive(true);
            Overlay_NoProperties.SetActive(false);

            // Hides every UIFrame and shows only a frame whose name contains "NA", if one exists.
            ShowAssetProperties("NA");
            
            // Cleared so that RoomNode becomes null unless the no-node branch below finds a room.
            CurrentRoomController = null;

            NoTypeValue.gameObject.SetActive(true);
            ObjectType.gameObject.SetActive(false);

            // Recomputed from MultiSelectList, which replaces the count-based value
            // OnAssetNodeSelected sets just before calling.
            MultipleObjects = BaseNodeController.MultiSelectList.Count > 1;

            Node = (selectedNode == null ? BaseNodeController.SelectedNode : selectedNode);

            // Removes the previous node panel so that at most one tracked dynamic panel is in the
            // container.
            if (DynamicUIFrame != null)
            {
                Destroy(DynamicUIFrame.gameObject);
                DynamicUIFrame = null;
            }

            // With no node selected, the panel shows RoomEstimates for the current room if one
            // exists.
            if (Node == null)
            {
                Messenger.SendMessage("OnFloorSelected");
                if (EstimateData.GetRoomController() != null)
                {
                    CurrentRoomController = EstimateData.GetRoomController();
                    SelectAssetProperties("Room");
                }
                else
                    Messenger.SendMessage("OnFloorSelected");

                return;
            }

            // A node that supplies its own UI prefab gets that panel; otherwise a shared frame is
            // chosen by the node's prefab name.
            GameObject PropertiesUI = Node.PropertiesUI;
            if (PropertiesUI != null)
            {
                Overlay_NoSelecctedObject.SetActive(false);
                Overlay_NoProperties.SetActive(false);
                
                ObjectType.gameObject.SetActive(true);
                NoTypeValue.gameObject.SetActive(false);

                NameCover_NoObject.SetActive(false);
                ObjectType.text = GetAssetName(Node);

                var item = Node.ControllerType;

                GameObject obj = Instantiate<GameObject>(PropertiesUI, DynamicPropertiesContainer);
                AssetPropertiesUI assetUI;
                // The instance is tracked and given its node only when it has an AssetPropertiesUI
                // component.
                if (obj.TryGetComponent<AssetPropertiesUI>(out assetUI))
                {
                    DynamicUIFrame = assetUI;
                    assetUI.CurrentNode = Node;
                }
        
                NameCover_MultiObject.SetActive(MultipleObjects);
            }
            else
                SelectAssetProperties(Node.NodeSyncComponent.Node.PrefabName);
        }

        /// <summary>
        /// Full initialisation: sends each attribute's display name and dropdown options, then its
        /// values. ParseAttributesValues without arguments resends only the values.
        /// </summary>
        private void ParseAttributes()
        {
            SetPropertiesAssetName();

            foreach (KeyValuePair<string, Estimates.CategoryData> kvp in AttributesData)
            {
                Messenger.SendMessage("InitKeyName", kvp.Key, "", kvp.Value.name);
                if (kvp.Value.type == "Dropdown")
                {
                    List<Estimates.OptionDropdownData> data = EstimateData.GetOpeningAttributeDropdownOptions(kvp.Key);
                    // Dropdown options are sent only when the list is non-empty.
                    if (data != null && data.Count > 0)
                        Messenger.SendMessage("InitDropdown", kvp.Key, "", data, true);
                }
                ParseAttributesValues(kvp.Key, kvp.Value);
            }
        }

        private void ParseAttributesValues()
        {
            SetPropertiesAssetName();

            foreach (KeyValuePair<string, Estimates.CategoryData> kvp in AttributesData)
            {
                ParseAttributesValues(kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// Sends one attribute's value from up to three sources in order: the node (or the node
        /// with a default fallback), then the room. A later message for the same key follows an
        /// earlier one.
        /// </summary>
        private void ParseAttributesValues(string key, Estimates.CategoryData data)
        {
            bool hasDefault = false;
            string defaultValue = "";

            #region defaults

            // The default and node regions form one if/else. An attribute with a defaultId never
            // takes the plain node branch, and one with a defaultId of another type sends nothing
            // from the node.
            if (!string.IsNullOrEmpty(data.defaultId))
            {
                hasDefault = true;
                switch (data.type)
                {
                    case "TextInput":
                        defaultValue = EstimateData.GetOpeningAttributeDefaultValue(data.defaultId);
                        break;
                    case "Dropdown":
                        // For a Dropdown with defaultId "x", defaultValue is "x", so a node
                        // lacking the property reports "x".
                        defaultValue = data.defaultId;
                        break;
                    default:
                        hasDefault = false;
                        break;
                }
            }
            #endregion

            #region node

            else if (Node != null)
            {
                // No defaultId here, so an unset property falls back to an empty string.
                string localValue = Node.GetObjectProperty<string>(key, defaultValue, false);
                Messenger.SendMessage("SetOpeningAttributeValue", key, "", localValue);
            }

            #endregion

            #region default

            if (Node != null && hasDefault)
            {
                // Same node lookup, but with the default as fallback, and an extra false argument
                // on the message.
                string defaultisValue = Node.GetObjectProperty<string>(key, defaultValue, false);
                Messenger.SendMessage("SetOpeningAttributeValue", key, "", defaultisValue, false);
            }

            #endregion

            #region room

            if (RoomNode != null)
            {
                Estimates.EstimateAttributes roomAttributes = null;

                // roomValue keeps defaultValue when attributes exist without this key. When there
                // is no attributes JSON, every key receives the room Title instead.
                string roomValue = defaultValue;
                if (!string.IsNullOrEmpty(RoomNode.attributesString))
                    roomAttributes = JsonConvert.DeserializeObject<Estimates.EstimateAttributes>(RoomNode.attributesString);
                else if (!string.IsNullOrEmpty(RoomNode.Title))
                    roomValue = RoomNode.Title;

                if (roomAttributes != null && roomAttributes.estimate_config != null && roomAttributes.estimate_config.ContainsKey(key))
                    roomValue = roomAttributes.estimate_config[key];

                Messenger.SendMessage("SetOpeningAttributeValue", key, "", roomValue, false);
            }

            #endregion
        }

        /// <summary>
        /// When both a node and a room are present, the room title is written last and is the one
        /// shown; a null or empty name shows as an empty field.
        /// </summary>
        public void SetPropertiesAssetName()
        {
            string assetName = "";

            if (Node != null)
            {
                assetName = Node.BaseName;

                AssetName.text = (string.IsNullOrEmpty(assetName) ? "" : assetName);
            }

            if (RoomNode != null)
            {
                assetName = RoomNode.Title;

                AssetName.text = (string.IsNullOrEmpty(assetName) ? "" : assetName);
            }
        }

        /// <summary>
        /// Message handler form that is used for "ROOM_SETTINGS_ACTIVE" with the "TOGGLE" filter.
        /// </summary>
        public void OnClose(string filter, object[] p)
        {
            OnClose();
        }

        public void OnClose()
        {
            if (Node != null)
            {
                // Pushes the node's pending data through UpdateSyncData before the panel hides.
                Node.UpdateSyncData(false);
            }

            Messenger.SendMessage("HidePopup", "", "", "Properties");
            MoveOut();

            // Properties input stays flagged as enabled while the "WiringToolbar" popup is still
            // visible.
            PopupManager.PropertiesEnabled = PopupManager.IsPopupVisible("WiringToolbar");
            PopupManager.NoDelete = false;
        }

        /// <summary>
        /// Maps the prefab name and toolbar option to a frame name fragment. For example, "Door"
        /// under Attributes gives "Openings", and any unlisted name gives "NoProperties" with its
        /// overlay.
        /// </summary>
        private void SelectAssetProperties(string prefabName)
        {
            string type = "NA";

            Overlay_NoSelecctedObject.SetActive(true);
            Overlay_NoProperties.SetActive(false);

            if (ToolbarOption == eToolbarOptions.Attributes)
            {
                switch (prefabName)
                {
                    case "Wall":
                        type = "WallEstimates";
                        break;

                    case "Door":
                        type = "Openings";
                        break;

                    case "Room":
                        type = "RoomEstimates";
                        break;

                    case "Path Segment":
                        type = "NoProperties";
                        Overlay_NoSelecctedObject.SetActive(false);
                        Overlay_NoProperties.SetActive(true);
                        break;

                    default:
                        type = "NoProperties";
                        Overlay_NoSelecctedObject.SetActive(false);
                        Overlay_NoProperties.SetActive(true);
                        break;
                }
            }
            else if (ToolbarOption == eToolbarOptions.Sensors)
            {
                type = "Sensors";
                // An exact GetType comparison, so a subclass of BaseSensorController or
                // BaseDoorController takes the no-sensors message.
                if (Node != null && Node.GetType() == typeof(Sensors.BaseSensorController))
                {
                    Sensors.BaseSensorController sensorController = (Sensors.BaseSensorController)Node;
                    Messenger.SendMessage("SetPropertiesSensors", sensorController);
                }
                else if (Node != null && Node.GetType() == typeof(BaseDoorController))
                {
                    BaseDoorController doorController = (BaseDoorController)Node;
                    Messenger.SendMessage("SetPropertiesSensors", doorController);
                }
                else
                {
                    Messenger.SendMessage("SetPropertiesSensorsNoSensors");
                }
            }
            else
            {
                // Any other option uses its enum name as the frame name fragment.
                type = ToolbarOption.ToString();
            }

            if (type != "NA")
            {
                ObjectType.gameObject.SetActive(true);
                NoTypeValue.gameObject.SetActive(false);

                // In the room case Node is null, so GetAssetName falls back to RoomAssetTypeId and
                // the label shows the room type name.
                ObjectType.text = GetAssetName(Node);
            }
            ShowAssetProperties(type);
        }

        /// <summary>
        /// The name cover stays visible unless a frame matches. "NoProperties" also clears both
        /// covers so that its overlay is not hidden.
        /// </summary>
        void ShowAssetProperties(string name)
        {
            NameCover_NoObject.SetActive(true);
            NameCover_MultiObject.SetActive(MultipleObjects);

            foreach (var frame in UIFrames)
                frame.SetActive(false);

            foreach (var frame in UIFrames)
            {
                if (frame.name.Contains(name))
                {
                    frame.SetActive(true);
                    NameCover_NoObject.SetActive(false);
                    break;
                }
            }

            if (name == "NoProperties")
            {
                NameCover_NoObject.SetActive(false);
                NameCover_MultiObject.SetActive(false);
            }
        }

        /// <summary>
        /// Starts from the room type id, lets the node's CollisionFX override it, and uses the
        /// taxonomy default when the id is empty. When asset types are loaded, the id lookup
        /// replaces assetName, so ControllerType survives only while UserData.AssetTypes is null.
        /// </summary>
        public static string GetAssetName(BaseNodeController nodeCtrl)
        {
            string assetName = "";
            string assetTypeId = RoomAssetTypeId;

            if (nodeCtrl != null)
            {
                CollisionEffects fx = nodeCtrl.CollisionFX;
                if (fx != null)
                    assetTypeId = fx.AssetTypeId;

                if (string.IsNullOrEmpty(assetTypeId))
                {
                    assetTypeId = TaxonomyHelper.Properties_DefaultType;
                    assetName = nodeCtrl.ControllerType;
                }
            }

            if (UserData.AssetTypes != null)
                assetName = UserData.GetAssetTypeNameById(assetTypeId);

            return assetName;
        }

        void OnAssetNodeSelected(string eventFilter, object[] p)
        {
            // The node is the first parameter and the selection count the fourth.
            Node = Messenger.ParseParam<BaseNodeController>(p, 0);
            int count = Messenger.ParseParam<int>(p, 3);

            MultipleObjects = count > 1;
            InitAssetUI(Node);
            ParseAttributesValues();
            Messenger.SendMessage("ProductUpdateNode");
            Messenger.SendMessage("UpdateRuns");
        }

        void OnAssetNodeDeSelected(string eventFilter, object[] p)
        {
            // The event filter carries the network id, so only the panel of the node that is
            // currently shown is destroyed; Node itself remains set.
            string networkId = Messenger.ParseEventType(eventFilter);
            if (Node != null && networkId == Node.UniqueId)
            {
                if (DynamicUIFrame != null)
                {
                    Destroy(DynamicUIFrame.gameObject);
                    DynamicUIFrame = null;
                }
            }
        }

        void PropertiesUpdate(string filter, object[] p)
        {
            // Called without a node, so the rebuild uses BaseNodeController.SelectedNode.
            InitAssetUI();
            ParseAttributesValues();
            Messenger.SendMessage("ProductUpdateNode");
            Messenger.SendMessage("UpdateRuns");
        }

        /// <summary>
        /// Applies an edited value. The node's BaseName is set whatever the key, and for a room the
        /// key is inserted or updated in estimate_config.
        /// </summary>
        void PropertiesSetNodeName(string filter, object[] p)
        {
            string attributeKey = Messenger.ParseParam<string>(p, 0);
            string attributeValue = Messenger.ParseParam<string>(p, 1);

            #region node

            if (Node != null)
            {
                Node.BaseName = attributeValue;

                Node.NodeSyncComponent.UpdateNodeData();
            }

            #endregion


            #region RoomNode

            if (RoomNode != null)
            {
                Estimates.EstimateAttributes roomAttributes = null;
                if (!string.IsNullOrEmpty(RoomNode.attributesString))
                    roomAttributes = JsonConvert.DeserializeObject<Estimates.EstimateAttributes>(RoomNode.attributesString);

                if (roomAttributes != null)
                {
                    // Existing keys are overwritten and new keys added, so each key holds one
                    // value; for key k and value "Kitchen", estimate_config[k] becomes "Kitchen".
                    if (roomAttributes.estimate_config.ContainsKey(attributeKey))
                        roomAttributes.estimate_config[attributeKey] = attributeValue;
                    else
                        roomAttributes.estimate_config.Add(attributeKey, attributeValue);
                }
                else
                {
                    roomAttributes = new EstimateAttributes();
                    roomAttributes.estimate_config = new Dictionary<string, string>();
                    roomAttributes.estimate_config.Add(attributeKey, attributeValue);
                }

                // Written back as JSON so that ParseAttributesValues reads the new value on the
                // next pass.
                RoomNode.attributesString = JsonConvert.SerializeObject(roomAttributes);

                //rename Rooms
                RoomNode.name = attributeValue;
                // Without NodeSync the change stays in the local RoomNode, and the title is
                // neither refreshed nor synced.
                if (RoomNode.NodeSync != null)
                {
                    CurrentRoomController.UpdateTitle();
                    RoomNode.NodeSync.UpdateNodeData();
                }
            }
            #endregion
        }

        void PropertiesToolbarUpdate(string filter, object[] p)
        {
            // The option is stored before InitAssetUI so that the rebuilt panel uses the new
            // frame.
            ToolbarOption = Messenger.ParseParam<eToolbarOptions>(p, 0);
            InitAssetUI();
            ParseAttributesValues();
            Messenger.SendMessage("ProductUpdateNode");
            Messenger.SendMessage("UpdateRuns");
        }

        void MoveIn()
        {
            // The final true argument enables DOTween snapping to whole values.
            Frame.DOLocalMoveX(ShowXPosition, StepTime, true);
        }

        void MoveOut()
        {
            Frame.DOLocalMoveX(HideXPosition, StepTime, true);
            // The button fades to transparent; MoveIn does not restore its alpha.
            Button.DOFade(0, StepTime);
        }

        /// <summary>
        /// While the pointer is over the panel, mouse zoom and input over the UI are disabled.
        /// </summary>
        public void OnEnterFrame()
        {
            PopupManager.NoMouseZoom = true;
            PopupManager.AllowInputOverUI = false;
        }

        public void OnExitFrame()
        {
            // One-shot flag: after "PropertiesSkipExitFrame" the next exit leaves the PopupManager
            // flags unchanged, and the flag is cleared either way.
            if (SkipExitFrame == false)
            {
                PopupManager.NoMouseZoom = false;
                PopupManager.AllowInputOverUI = PopupManager.PropertiesEnabled;
            }

            SkipExitFrame = false;
        }

        private void PropertiesSkipExitFrame(string eventFilter, object[] p)
        {
            SkipExitFrame = true;
        }

        private bool SkipExitFrame;

        /// <summary>
        /// Takes the same full path as Start: names, dropdowns, values and the slide-in, for the
        /// node passed as the first parameter.
        /// </summary>
        private void PropertiesSensorUpdate(string eventFilter, object[] p)
        {
            Node = Messenger.ParseParam<BaseNodeController>(p, 0);
            InitAssetUI(Node);
            ParseAttributes();
            MoveIn();
            Messenger.SendMessage("ProductUpdateNode");
            Messenger.SendMessage("UpdateRuns");
        }
    }
}
