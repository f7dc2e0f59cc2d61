/*
 * Drives a slide-in layers panel that builds one LayerItem row per top-level layer model into an
 * auto list or a custom list. It keeps static per-layer open and selected flags, so they outlive
 * row rebuilds. It also keeps global show/hide switches, which it broadcasts through the basic
 * context. After system init it records the panel positions, slides in, lists layers, gives
 * Layer.Instance the prefab, syncs the toggles and subscribes to messenger events. Layer, node and
 * asset events rebuild the rows through RefreshLayers, and MEClosing clears state, destroys the
 * rows and slides the panel out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DraraVel;
using UnityEngine.UI;
using System.Threading.Tasks;
using DraraVel.Eventing;
using FendaTo.Framework;
using DG.Tweening;
using TMPro;
using Bubbles;
using RestIntegration;
using Newtonsoft.Json;

namespace Layers
{
    public class Layers : ODD_Behaviour
    {
        UIPopup UIPopup;

        /// <summary>
        /// Every row made by CreateLayerItem is added here. Being static, the list is shared across
        /// instances, and DeleteLayerItems destroys and empties it before each rebuild.
        /// </summary>
        public static List<LayerItem> LayerItems = new List<LayerItem>();

        [SerializeField]
        private RectTransform Frame;
        [SerializeField]
        private Image Button;
        [SerializeField]
        private float ShowXPosition;
        [SerializeField]
        private float HideXPosition;
        [SerializeField]
        private float StepTime;
        [SerializeField]
        private Transform AutoLayersContent;
        [SerializeField]
        private ScrollRect AutoLayersScrollRect;
        [SerializeField]
        private Transform CustomLayersContent;
        [SerializeField]
        private ScrollRect CustomLayersScrollRect;
        [SerializeField]
        private GameObject LayerPrefab;
        [SerializeField]
        private Button AutoLayerRefreshButton;
        [SerializeField]
        private Button CustomLayerRefreshButton;
        [SerializeField]
        private Toggle LockToggle;
        [SerializeField]
        private Toggle FeedToggle;
        [SerializeField]
        private Toggle WiFiToggle;
        [SerializeField]
        private Toggle CameraConeToggle;
        [SerializeField]
        private Toggle CameraDirectionToggle;
        [SerializeField]
        private Toggle AnnotationToggle;
        [SerializeField]
        private Toggle BubbleToggle;
        [SerializeField]
        private Toggle InfoIconToggle;
        [SerializeField]
        private Toggle DoorIconToggle;
        [SerializeField]
        private Toggle SensorToggle;

        private Dictionary<string, LayerModel> CustomLayerList = new Dictionary<string, LayerModel>();
        private List<string> activeLayerRulesets = new List<string>();
        private string activeRulesetId;
        /// <summary>
        /// Keyed by layer id and static, so expanded rows are re-expanded when ListAllLayers
        /// rebuilds them.
        /// </summary>
        private static Dictionary<string, bool> LayerOpenState = new Dictionary<string, bool>();
        /// <summary>
        /// Keyed by layer id; Close sets the entry to false for each listed row whose model is not
        /// a plain Item.
        /// </summary>
        private static Dictionary<string, bool> LayerSelectedState = new Dictionary<string, bool>();
        /// <summary>
        /// Keyed by message name, such as IconHideShow; a missing key makes GetLayerState return
        /// the caller's default.
        /// </summary>
        private static Dictionary<string, bool> GlobalLayerState = new Dictionary<string, bool>();
        public static Layers Instance { get; private set; }

        public bool IsRefreshing { get; private set; }

        #region ODD_Overridens
        private void Awake()
        {
            Debug.Log("Awake");
        }

        public static void SetLayerItemOpenState(string layerId, bool open = true)
        {
            LayerOpenState[layerId] = open;
        }

        /// <summary>
        /// Ids that were never set read as false, so a layer starts collapsed.
        /// </summary>
        public static bool GetLayerItemOpenState(string layerId)
        {
            return LayerOpenState.ContainsKey(layerId) && LayerOpenState[layerId];
        }

        public static void SetLayerItemSelectedState(string layerId, bool selected = true)
        {
            LayerSelectedState[layerId] = selected;
        }

        public static bool GetLayerItemSelectedState(string layerId)
        {
            return LayerSelectedState.ContainsKey(layerId) && LayerSelectedState[layerId];
        }

        /// <summary>
        /// Stores the value and broadcasts it with the layer string as the message name, so
        /// listeners elsewhere apply it, while GetLayerState later returns the stored copy.
        /// </summary>
        public static void SetGlobalLayerState(string layer, bool state)
        {
            GlobalLayerState[layer] = state;
            Context.BasicContext.SendMessage(layer, state);
        }

        /// <summary>
        /// Example: before any toggle, GetLayerState("IconHideShow", true) returns true; after
        /// SetGlobalLayerState("IconHideShow", false) it returns false.
        /// </summary>
        public static bool GetLayerState(string layer, bool defaultState = false)
        {
            if (GlobalLayerState.ContainsKey(layer))
            {
                return GlobalLayerState[layer];
            }
            else
            {
                return defaultState;
            }
        }

        /// <summary>
        /// Only drops the stored values; no message is sent, so listeners keep the state they last
        /// received.
        /// </summary>
        public static void ResetGlobalLayerState()
        {
            GlobalLayerState.Clear();
        }

        protected override void SystemInitComplete()
        {
            var statusbarHeight = StatusBarManager.MEBounds;

            UIPopup = gameObject.GetComponent<UIPopup>();
            // Instance is set before OnOpen and the subscriptions; OnPopupVisible reopens the
            // panel only once it is set.
            Instance = this;
            base.SystemInitComplete();
            var pos = Frame.transform.localPosition;
            // The position at init becomes the hidden one and the shown one is 1260 units to the
            // right, e.g. x = -1260 gives a shown x of 0; both replace the serialized values.
            HideXPosition = pos.x;
            ShowXPosition = pos.x + 1260;

            OnOpen();

            ListAllLayers();

            if (LayerPrefab != null)
            {
                Layer.Instance.LayerPrefab = LayerPrefab;
                Layer.Instance.LayerItemPrefab = LayerPrefab;
            }

            // Uses SetIsOnWithoutNotify, so syncing does not fire the toggle handlers and
            // re-broadcast the states.
            SyncGlobalLayerState();

            Messenger.AddMessageListener(OnExitedME, "MEClosing", "");
            Messenger.AddMessageListener(OnLayerCreated, "DynamicAssetCreated", "Layer");
            // Both node events share one handler, which tells them apart by eventFilter.
            Messenger.AddMessageListener(OnNodesUpdated, "FurnishingCreated");
            Messenger.AddMessageListener(OnNodesUpdated, "NetworkNodeDeleted");
            Messenger.AddMessageListener(OnIconAssetCreated, "OnIconAssetCreated");
            Messenger.AddMessageListener(OnSmartIconCreated, "SmartIconCreated");
            Messenger.AddMessageListener(OnAnnotationCreated, "AnnotationCreated");
            Messenger.AddMessageListener(OnPopupVisible, "PopupVisible", "Layers");
        }

        private void OnPopupVisible(string eventFilter, object[] p)
        {
            if (Instance != null)
            {
                OnOpen();
            }
        }

        /// <summary>
        /// Assigning isOn, unlike SetIsOnWithoutNotify, fires the toggle's change listeners.
        /// </summary>
        private void OnAnnotationCreated(string eventFilter, object[] p)
        {
            if (!AnnotationToggle.isOn)
            {

                AnnotationToggle.isOn = true;
            }
        }

        private void OnAssetCreated(string eventFilter, object[] p)
        {
            RefreshLayers();
        }

        private void OnSmartIconCreated(string eventFilter, object[] p)
        {
            // Parameter index 1 carries whether bubbles should show; assigning isOn notifies the
            // toggle's listeners.
            var showBubbles = Messenger.ParseParam<bool>(p, 1);
            BubbleToggle.isOn = showBubbles;
            if (PopupManager.AllowInputOverUI)
            {
                Messenger.SendMessage("FilterTasksSetToShowAllTasks");
            }
        }

        private void OnIconAssetCreated(string eventFilter, object[] p)
        {
            if (!InfoIconToggle.isOn)
            {
                InfoIconToggle.isOn = true;
            }
        }

        private void OnLayerCreated(string eventFilter, object[] p)
        {
            RefreshLayers();
        }

        private void OnNodesUpdated(string eventFilter, object[] p)
        {
            // Always refresh on delete
            if (eventFilter.Contains("NetworkNodeDeleted"))
            {
                RefreshLayers();
                return;
            }

            // On create, refresh only if the node is not a layer
            NodeModel node = Messenger.ParseParam<NodeModel>(p, 0);
            // If no controller is found for the node id, nothing is refreshed.
            var baseNode = BaseNodeController.GetByID(node.id);
            if (baseNode != null && baseNode.ObjectType != "Layer")
            {
                RefreshLayers();
            }
        }

        /// <summary>
        /// Global state is cleared, then rows are destroyed, then the panel closes; because the
        /// list is already empty, Close's selection loop finds no rows.
        /// </summary>
        private void OnExitedME(string eventFilter, object[] p)
        {
            ResetGlobalLayerState();
            DeleteLayerItems();
            OnClose();
        }
        #endregion

        /// <summary>
        /// Each model in Layer.LayerModelList is registered with Layer.AddLayer, but only models
        /// without a parent get a row here. The index is the target list's child count plus one,
        /// e.g. with three auto rows present the next auto layer gets 4. Does nothing when no
        /// prefab is set.
        /// </summary>
        public void ListAllLayers()
        {
            if (LayerPrefab != null)
            {
                DeleteLayerItems();
                foreach (var layer in Layer.LayerModelList)
                {
                    Layer.AddLayer(layer.id);

                    if (string.IsNullOrEmpty(layer.parentLayerId))
                    {
                        var index = layer.itemType == Layer.ItemType.AutoLayer ? AutoLayersContent.childCount : CustomLayersContent.childCount;
                        var layerItem = CreateLayerItem(layer, index + 1);
                        if (GetLayerItemOpenState(layerItem.Model.id))
                        {
                            layerItem.Expand();
                        }
                    }
                }
                Layer.PruneInvalidLayers();

                // A normalized value of 1 scrolls the auto list to its top.
                AutoLayersScrollRect.verticalNormalizedPosition = 1f;
            }
        }

        public void CreateCustomLayer()
        {
            Messenger.SendMessage("ShowPopup", "Create Layer Popup");
        }

        /// <summary>
        /// ClearLayerItems runs on each row before its GameObject is destroyed. Destroyed Unity
        /// objects compare equal to null and are skipped, but Clear still removes them.
        /// </summary>
        private void DeleteLayerItems()
        {
            foreach (var item in LayerItems)
            {
                if (item != null)
                {
                    item.ClearLayerItems();
                    Destroy(item.gameObject);
                }
            }
            LayerItems.Clear();
        }

        /// <summary>
        /// Rows for CustomLayer models go under the custom list and all other types go under the
        /// auto list. Each row is initialized with a null first argument and placed at the given
        /// sibling index. Returns null when no prefab is set.
        /// </summary>
        private LayerItem CreateLayerItem(LayerModel model, int index = 0)
        {
            LayerItem newItemScript = null;
            if (LayerPrefab != null)
            {
                var list = model.itemType == Layer.ItemType.CustomLayer ? CustomLayersContent : AutoLayersContent;
                var newItem = Instantiate(LayerPrefab, list);
                var itemScript = newItem.GetComponent<LayerItem>();
                itemScript.Init(null, model, index);
                newItem.transform.SetSiblingIndex(index);
                LayerItems.Add(itemScript);
                newItemScript = itemScript;
            }
            return newItemScript;
        }

        /// <summary>
        /// The DOTween tweens run for StepTime seconds; the task does not wait for them to finish.
        /// </summary>
        private async Task MoveIn()
        {
            Button.DOFade(1f, StepTime);
            Frame.DOLocalMoveX(ShowXPosition, StepTime);
        }

        private async Task MoveOut()
        {
            Frame.DOLocalMoveX(HideXPosition, StepTime);
            Button.DOFade(0f, StepTime);
            // LayersClosed is sent as the slide-out starts, not when it ends.
            Messenger.SendMessageImmediate("LayersClosed");
        }

        private async Task Open()
        {
            await MoveIn();
        }

        private async Task Close()
        {
            foreach (var item in LayerItems)
            {
                if (item.Model.itemType != Layer.ItemType.Item)
                {
                    SetLayerItemSelectedState(item.Model.id, false);
                }
            }
            // After hiding the popup and sliding out, PropertiesEnabled stays on only while the
            // WiringToolbar popup is visible.
            Messenger.SendMessageImmediate("HidePopup", "", "", "Layers");
            await MoveOut();
            PopupManager.PropertiesEnabled = PopupManager.IsPopupVisible("WiringToolbar");
            PopupManager.NoDelete = false;
        }

        public void OnOpen()
        {
            // The task is not awaited, so this returns once the tweens have started.
            Open();
        }

        public void OnClose()
        {
            Close();
        }

        /// <summary>
        /// IsRefreshing makes a call during a running refresh return at once, so that request is
        /// dropped rather than queued. ListAllLayers runs after the finally block, so if
        /// Layer.RefreshLayers throws, the rows are not rebuilt and the exception leaves this async
        /// void method.
        /// </summary>
        public async void RefreshLayers()
        {
            if (IsRefreshing)
            {
                return;
            }
            IsRefreshing = true;

            // disable layer refresh button
            AutoLayerRefreshButton.enabled = false;
            AutoLayerRefreshButton.interactable = false;
            // refresh layers
            try
            {
                await Layer.RefreshLayers();
            }
            finally
            {
                // The flag is cleared and the button enabled again whether or not
                // Layer.RefreshLayers completes normally.
                IsRefreshing = false;

                // enable layer refresh button
                AutoLayerRefreshButton.interactable = true;
                AutoLayerRefreshButton.enabled = true;
            }

            ListAllLayers();
        }
        #region Layer buttons events
        /// <summary>
        /// Each handler stores the toggle's current value under a fixed message name and broadcasts
        /// it through SetGlobalLayerState.
        /// </summary>
        public void OnToggleInfoIcons(Toggle toggle)
        {
            SetGlobalLayerState("IconHideShow", toggle.isOn);
        }

        public void OnToggleSensorIcons(Toggle toggle)
        {
            SetGlobalLayerState("SensorIconHideShow", toggle.isOn);
        }

        public void OnDoorLockInfoToggle(Toggle toggle)
        {
            SetGlobalLayerState("TelneliaManagerShowInfos", toggle.isOn);
        }

        public void OnCameraDirectionToggle(Toggle toggle)
        {
            SetGlobalLayerState("CameraDirectionShow", toggle.isOn);
        }

        public void OnCameraConeToggle(Toggle toggle)
        {
            SetGlobalLayerState("CameraConeShow", toggle.isOn);
        }

        public void OnWifiAreaToggle(Toggle toggle)
        {
            SetGlobalLayerState("WifiAreaShow", toggle.isOn);
        }

        public void OnToggleAnnotations(Toggle toggle)
        {
            SetGlobalLayerState("ShowAnnotations", toggle.isOn);
        }

        public void OnToggleDoorIcons(Toggle toggle)
        {
            SetGlobalLayerState("ShowDoorIcons", toggle.isOn);
        }

        public void OnBubblesToggle(Toggle bubblesToggle)
        {
            SetGlobalLayerState("ToggleShowBubbles", bubblesToggle.isOn);
        }

        public void OnCameraPreviewToggle(Toggle toggle)
        {
            SetGlobalLayerState("ToggleCameraFeedPreview", toggle.isOn);
        }
        #endregion

        /// <summary>
        /// While the pointer is over the panel, properties are enabled and both mouse zoom and
        /// input over UI are blocked.
        /// </summary>
        public void OnEnterFrame()
        {
            PopupManager.PropertiesEnabled = true;
            PopupManager.NoMouseZoom = true;
            PopupManager.AllowInputOverUI = false;
        }

        public void OnExitFrame()
        {
            PopupManager.NoMouseZoom = false;
            // Input over UI follows PropertiesEnabled, which OnEnterFrame set to true unless
            // something changed it since.
            PopupManager.AllowInputOverUI = PopupManager.PropertiesEnabled;
        }

        /// <summary>
        /// Shows each state on its toggle without notifying, taking it from the owning controller
        /// or the stored global state. Info and sensor toggles show off whenever bubbles show, e.g.
        /// IconHideShow unset (default true) with ShowBubbles true shows info off.
        /// </summary>
        private void SyncGlobalLayerState(string eventFilter = null, object[] p = null)
        {
            if (AnnotationToggle != null)
            {
                AnnotationToggle.SetIsOnWithoutNotify(BaseAnnotationController.ShowAnnotations);
            }
            if (DoorIconToggle != null)
            {
                DoorIconToggle.SetIsOnWithoutNotify(BaseDoorController.ShowDoorIcons);
            }
            if (BubbleToggle != null)
            {
                BubbleToggle.SetIsOnWithoutNotify(BubblesAppManager.ShowBubbles);
            }
            if (InfoIconToggle != null)
            {
                InfoIconToggle.SetIsOnWithoutNotify(GetLayerState("IconHideShow", true) && !BubblesAppManager.ShowBubbles);
            }
            // Unity's implicit bool check is false for both null and destroyed objects.
            if (SensorToggle)
            {
                SensorToggle.SetIsOnWithoutNotify(GetLayerState("SensorIconHideShow", false) && !BubblesAppManager.ShowBubbles);
            }
            if (CameraDirectionToggle != null)
            {
                CameraDirectionToggle.SetIsOnWithoutNotify(BaseCameraController.ShowDirectionArrow);
            }
            if (CameraConeToggle != null)
            {
                CameraConeToggle.SetIsOnWithoutNotify(BaseCameraController.ShowFrustumCone);
            }
            if (WiFiToggle != null)
            {
                WiFiToggle.SetIsOnWithoutNotify(BaseWifiController.ShowArea);
            }
            if (FeedToggle != null)
            {
                FeedToggle.SetIsOnWithoutNotify(GetLayerState("ToggleCameraFeedPreview"));
            }
            if (LockToggle != null)
            {
                LockToggle.SetIsOnWithoutNotify(GetLayerState("TelneliaManagerShowInfos"));
            }
        }
    }

}
