/*
 * Drives the editor's on-screen UI. Start registers event-bus listeners, and the handlers react to
 * selection, measurement and popup messages, mostly by sending further bus messages. The unit
 * choice goes through SetGridScale, which stores the preference, swaps the grid images and sets
 * CurrentMeasurementScale, the meters-to-display factor that the wall-height, world-rescale and
 * measurement-button math divide or multiply by. Selecting a wall in scale or wall_height mode
 * positions one reusable measurement button above it. Tapping a pole starts TrackScreen, which
 * keeps the pole panel on the pole until Collapse or HideObjectUI ends it. The static Instance,
 * SelectedObject and unit flags are shared and assume Awake has run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using aja = Bubbles.BubblesEventManager;
using Bubbles;
using Bubbles_ME;
using FendaTo.Framework;
using RestIntegration;
using DG.Tweening;
using Estimates;

namespace Bubbles_ME_UI
{
    /// <summary>
    /// Expects one live instance: Awake stores it in the static Instance, which the static scale
    /// properties read.
    /// </summary>
    public class UIManager : MyMonoBehaviour
    {
        /// <summary>
        /// Enum.Parse in ToggleMeasurementMode throws ArgumentException if a toggle's GameObject
        /// name has no matching member here.
        /// </summary>
        public enum ScaleMeasurementsMode 
        {
            //Matches each toggle's name in the UI
            off,
            scale,
            distance,
            wall_height,
            rooms
        }

        /// <summary>
        /// Chooses the branch in OnUpdateMeasurements: world rescales the whole plan,
        /// allWallHeights sets every wall's height, and any other value sets the height of the wall
        /// passed as the fourth parameter.
        /// </summary>
        public enum ScaleType
        {
            singleWallHeight,
            allWallHeights,
            world
        }

        public enum TapCreateMode
        {
            quickCopy,
            chainWall,
            window,
            door
        }

        /// <summary>
        /// Set in Awake. ScaledMeasurementScale and MeasurementScale read it, so they must not be
        /// used before Awake runs.
        /// </summary>
        public static UIManager Instance;

        [SerializeField]
        private bool SigleTapSelect = false;

        [SerializeField]
        private Toggle ToggleBubble;
        /// <summary>
        /// Every label here receives the same count text, because SetCount ignores its index.
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI[] Counts;
        [SerializeField]
        private RectTransform UI_2d_3d_Canvas;
        [SerializeField]
        private RectTransform UI_Canvas;
        [SerializeField]
        private RectTransform PoleUI;

        [SerializeField]
        private bool isObjectUIActive = false;
        
        [SerializeField]
        private eME_UIMode Mode = eME_UIMode.Edit;
        [SerializeField]
        private bool BubblesOn;
        [SerializeField]
        private MenuBar MenuBar;

        [SerializeField]
        private Button LayersButton = null;

        // ObjectWallUI
        Coroutine WallUITracker;

        // WallMeasurement UI
        public float CurrentMeasurementScale = 1f;
        [Header("Measurements UI")]
        public static bool IsMeters = true;
        public static bool IsInches = false;
        /// <summary>
        /// Current measuring tool. In scale and wall_height modes, tap releases and toggle changes
        /// show the wall measurement button.
        /// </summary>
        public ScaleMeasurementsMode smMode = ScaleMeasurementsMode.off;

        [SerializeField] private float FPSTimeRangeInSec = 5f;

        /// <summary>
        /// Id of the object whose UI is open. Collapse closes the UI only when a deselect carries
        /// this same id.
        /// </summary>
        private string SelectedObjectId;

        /// <summary>
        /// Node last passed to ShowWallMeasurements. World rescaling divides by its
        /// UnscaledSyncScale.x, so it must be set before a world measurement arrives.
        /// </summary>
        public static BaseNodeController SelectedObject;

        public bool isViewOnly = false;
        private bool ShowFloorList = false;

        [Header("Competition Changes")]
        [SerializeField] private GameObject SubmitEntryButton;
        [SerializeField] private GameObject DesignBoardButton;
        [SerializeField] private GameObject CompetitionFTUXButton;
        [SerializeField] private GameObject ToggleRoomsButton;

        [Header("Show/Hide Ribbons UI")]
        [SerializeField] private GameObject MainUIView;
        [SerializeField] private GameObject HideUIButton;
        [SerializeField] private GameObject ShowUIButton;

        [SerializeField] private GameObject WallMeasurementUI;
        [SerializeField] private Transform WallMeasurementUIParent;
        /// <summary>
        /// Created on first use, then reused and repositioned for each selected wall rather than
        /// one per wall.
        /// </summary>
        private GameObject WallMeasurementUIInstance;

        private WallMeasurementButton WallMeasurementButtonInstance;

        [SerializeField] private GameObject MetersGridImg;
        [SerializeField] private GameObject InchGridImg;
        [SerializeField] private GameObject FeetGridImg;

        [SerializeField] private Text FPS_Text;
        [SerializeField] private int FPS;
        float dTime;
        int frames;
        /// <summary>
        /// Preference key that holds the last unit string passed to SetGridScale.
        /// </summary>
        const string UnitPref = "Bubbles_ME_Units";

        bool IsProdEnvironment = false;

        [SerializeField] private GameObject EstimateConfigButton;

        // AWAKE /////////////////////////////////////////////////////////////
        public override void Awake()
        {
            base.Awake();
            // Overwrites any earlier value, so the last UIManager to wake becomes the shared one.
            Instance = this;
        }

        // START /////////////////////////////////////////////////////////////
        private void Start()
        {
            if(BuildData.GetEnvironment == "prod")
            {
                IsProdEnvironment = true;
                FPS_Text.transform.gameObject.SetActive(false);
            }

            ToggleBubble.isOn = BubblesOn;
            SetCount(eME_UICounts.Bubbles, Bubbles_ME_Data.MEData.BubbleCount);

            ShowFloorList = false;

            // The competition buttons are swapped by a coroutine that waits one frame before
            // changing them.
            StartCoroutine(CompetitionUIToggler());

            string UnitMeasurementSetting;

            UnitMeasurementSetting = Bubbles.Prefs.GetStringPref(UnitPref);

            // A stored unit other than the preference default is reapplied; otherwise Inch is
            // used. SetGridScale stores the choice again, so the first run persists Inch.
            if (UnitMeasurementSetting != Bubbles.Prefs.Default)
            {
                SetGridScale(UnitMeasurementSetting);
            }
            else
            {
                SetGridScale("Inch");
            }

            // Handlers below expect the parameter positions their senders use. OnDestroy calls
            // aja.Destroy.
            aja.AddMessageListener(OnShowObjectWallUI, "ME_OBJECT_WALL_UI_ACTIVATE", "POLE");
            aja.AddMessageListener(OnAssetNodeDeSelected, "ME_ASSET_NODE_DESELECTED");
            aja.AddMessageListener(OnAssetNodeSelected, "ME_ASSET_NODE_SELECTED");
            aja.AddMessageListener(OnMorphAnchorNode, "MorphAnchorNode");
            aja.AddMessageListener(OnSelectUp, "SELECT_OBJECT_UP", "", "TouchManager");
            aja.AddMessageListener(OnUpdateMeasurements, "UpdateMeasurements");
            aja.AddMessageListener(ShowUICanvases, "ShowUICanvases");
            aja.AddMessageListener(UpdateJustTheBubbleCount, "UpdateJustTheBubbleCount");
            aja.AddMessageListener(OnLayersClosed, "LayersClosed");
            aja.AddMessageListener(OnShowProperties, "ShowProperties");
            aja.AddMessageListener(OnHideProperties, "HideProperties");
        }

        /// <summary>
        /// Restores the layers button that ShowLayers faded out, over half a second.
        /// </summary>
        void OnLayersClosed(string eventFilter, object[] p)
        {
            if(LayersButton != null)
            {
                LayersButton.targetGraphic.DOFade(1.0f, 0.5f);
            }
        }

        /// <summary>
        /// p[0] chooses meters or inches and stores that unit, p[1] is the value in those units,
        /// p[2] is the ScaleType and p[3] is the wall for a single height. Heights are divided back
        /// to meters: with inches, 96 / 39.37008 = 2.4384 m.
        /// </summary>
        private void OnUpdateMeasurements(string eventFilter, object[] p) // Object, WallHeight/objectScale
        {
            bool showMeterMeasurements = aja.ParseParam<bool>(p, 0);
            float measurement = aja.ParseParam<float>(p, 1);
            ScaleType Type = aja.ParseParam<ScaleType>(p, 2);

            // The unit is applied first so that CurrentMeasurementScale matches the value's units.
            // This flag can only pick Meter or Inch.
            if (showMeterMeasurements) SetGridScale("Meter");
            else SetGridScale("Inch");
            if (Type == ScaleType.world)
            {
                // World scale is the typed length over the selected object's unscaled length in
                // the same units. For example, with inches, 120 typed and UnscaledSyncScale.x of
                // 2: 120 / (2 × 39.37008) = 1.524.
                float newScale = measurement / (SelectedObject.UnscaledSyncScale.x * CurrentMeasurementScale);

                // Sent as a network message, while the wall-height branches use local messages.
                aja.SendNetworkMessage("SetWorldScale", "", newScale);
            }
            else if (Type == ScaleType.allWallHeights)
            {
                measurement = measurement / CurrentMeasurementScale;
                aja.SendMessage("SetWallHeight", measurement);
            }
            else
            {
                measurement = measurement/ CurrentMeasurementScale;
                BaseNodeController wall = aja.ParseParam<BaseNodeController>(p, 3);

                aja.SendMessage("SetWallHeight", wall.UniqueId, measurement);
            }
        }

        /// <summary>
        /// Handles a tap release. It first refreshes the wall measurement in scale or wall_height
        /// mode, then updates the estimate selection from the node in p[4].
        /// </summary>
        void OnSelectUp(string eventFilter, object[] p)
        {
            ResetMenu();

            string eventType = aja.ParseEventType(eventFilter);

            if(smMode == ScaleMeasurementsMode.scale || smMode == ScaleMeasurementsMode.wall_height) 
                ShowWallMeasurements(BaseNodeController.SelectedNode);

            BaseNodeController baseNode = aja.ParseParam<BaseNodeController>(p, 4);

            if(baseNode != null)
            {
                // The null-conditional chain sends nodes without sync data or node data to the
                // branch that clears both walls and room.
                if(baseNode.NodeSyncComponent?.Node?.Type == NodeType.Asset)
                {
                    // A wall becomes the estimate's wall and clears the room. A door clears only
                    // the room and keeps the wall selection. Any other asset clears both.
                    if(baseNode.NodeSyncComponent.Node.PrefabName == "Wall")
                    {
                        EstimateData.SetBaseNodeWall(baseNode);

                        EstimateData.ClearSelectedRoom();
                    }
                    else if(baseNode.NodeSyncComponent.Node.PrefabName == "Door")
                    {
                        EstimateData.ClearSelectedRoom();
                    }
                    else
                    {
                        EstimateData.ClearSelectedWalls();
                        EstimateData.ClearSelectedRoom();
                    }
                }
                else
                {
                    EstimateData.ClearSelectedWalls();
                    EstimateData.ClearSelectedRoom();
                }
            }
            else 
            {
                // When no node was tapped, walls are always cleared. The room stays selected
                // unless the tap was on the floor, which also asks the properties view to refresh.
                EstimateData.ClearSelectedWalls();

                if(eventType == "Floor")
                {
                    EstimateData.ClearSelectedRoom();

                    aja.SendMessage("PropertiesUpdate");
                }
                
            }
        }

        void OnMorphAnchorNode(string eventFilter, object[] p)
        {
            // Morph and select events both record the id parsed from the event filter as the
            // currently open object.
            SelectedObjectId = aja.ParseEventType(eventFilter);
        }

        void OnAssetNodeSelected(string eventFilter, object[] p)
        {
            SelectedObjectId = aja.ParseEventType(eventFilter);
        }

        void OnAssetNodeDeSelected(string eventFilter, object[] p)
        {
            // Deselection closes the UI only for the matching id; see Collapse.
            string deselectedID = aja.ParseEventType(eventFilter);
            Collapse(deselectedID);
        }

        public void ResetMenu()
        {
        }

        #region OnObjectTapedEvent

        /// <summary>
        /// p[0] is a type code, p[1] the pole GameObject and p[2] a local position; only type 1
        /// opens the pole panel. The active flag is set before the type check, so other types also
        /// block later taps when SigleTapSelect is false.
        /// </summary>
        public void OnShowObjectWallUI(string filter, params object[] p)
        {
            // Nothing opens while the floor isn't ready, unless no BubblesAppManager exists.
            if (!FloorManager.Instance.Ready && BubblesAppManager.Instance != null)
            {
                return;
            }

            if (!SigleTapSelect && isObjectUIActive)
            {
                return;
            }

            isObjectUIActive = true;

            int type = aja.ParseParam<int>(p, 0);

            Vector3 localPos = aja.ParseParam<Vector3>(p, 2);

            if (type == 1)
            {
                // For poles the id comes from the sender part of the filter, not from the event
                // type.
                SelectedObjectId = aja.ParseEventSender(filter);
                GameObject selectedPole = aja.ParseParam<GameObject>(p, 1);
                if (selectedPole != null)
                {
                    // Handle Thickness, Liner Texture, WallType
                    WallTypeObjectWallUI wall = this.PoleUI.GetComponent<WallTypeObjectWallUI>();
                    if (wall != null)
                    {
                        wall.Init(SelectedObjectId, selectedPole, localPos);
                    }

                    // Start Tracking
                    WallUITracker = StartCoroutine(TrackScreen(selectedPole));
                }
            }
        }
        #endregion

        #region OnWallMeasurements
        /// <summary>
        /// p[0] shows or hides and p[1] is the wall. Hiding only disables the button and keeps its
        /// instance.
        /// </summary>
        public void OnShowWallMeasurements (string filter, params object[] p)
        {
            bool show = aja.ParseParam<bool>(p, 0);
            BaseNodeController selectedWall= aja.ParseParam<BaseNodeController>(p, 1);
            if(show)
                CreateWallMeasurement(selectedWall);
            else
            {
                if (WallMeasurementButtonInstance != null)
                    WallMeasurementButtonInstance.Enable(false);
            }
        }

        public void ShowWallMeasurements(BaseNodeController WallNode)
        {
            // Null nodes are ignored, which leaves SelectedObject and the button unchanged. In
            // wall_height mode, a height-scalable wall also gets the height view turned on.
            if (WallNode != null)
            {
                SelectedObject = WallNode;

                CreateWallMeasurement(WallNode);

                if (smMode == ScaleMeasurementsMode.wall_height && WallNode.ScaleHeight)
                {
                    aja.SendMessage("ShowScaleWallHeight", "On", WallNode);
                }
            }
        }

        public void HideWallMeasureMents()
        {
            // The height view is turned off only in wall_height mode, and the button is disabled
            // rather than destroyed.
            if (smMode == ScaleMeasurementsMode.wall_height) aja.SendMessage("ShowScaleWallHeight", "Off");
            if (WallMeasurementButtonInstance != null) WallMeasurementButtonInstance.Enable(false);
        }

        private void CreateWallMeasurement(BaseNodeController wallNode)
        {
            // The button appears only for a selected wall that scales with the world or by height.
            // Every other case, including null, hides measurements. Outside wall_height mode the
            // wall must also scale with the world.
            if (wallNode != null)
            {
                if (wallNode.ScalesWithWorld || wallNode.ScaleHeight)
                {
                    if (wallNode.IsSelected)
                    {
                        if (WallMeasurementUIInstance == null)
                            WallMeasurementUIInstance = Instantiate(WallMeasurementUI, WallMeasurementUIParent);

                        // Renamed for each wall because the same instance is reused.
                        WallMeasurementUIInstance.name = wallNode.UniqueId + " - MeasurementButton";

                        float x = wallNode.transform.localPosition.x;
                        float z = wallNode.transform.localPosition.z;

                        float UnitScale = BubblesAppManager.CurrentWorldScale;

                        // Fixed size, placed 3 units up at the wall's local x and z under
                        // WallMeasurementUIParent.
                        WallMeasurementUIInstance.transform.localScale = new Vector3(5, 5, 1);

                        Vector3 newPosition = new Vector3(x, 3, z);
                        WallMeasurementUIInstance.transform.localPosition = newPosition;
                        WallMeasurementButtonInstance = WallMeasurementUIInstance.GetComponent<WallMeasurementButton>();

                        if (WallMeasurementUIInstance.TryGetComponent<WallMeasurementButton>(out WallMeasurementButtonInstance))
                        {
                            if (smMode == ScaleMeasurementsMode.wall_height)
                            {
                                WallMeasurementButtonInstance.SetIsHeight(true);
                                // Heights are not multiplied by world scale, so UnitScale becomes
                                // 1 in wall_height mode.
                                UnitScale = 1;
                            }
                            else
                            {
                                WallMeasurementButtonInstance.SetIsHeight(false);
                                if (!wallNode.ScalesWithWorld)
                                {
                                    HideWallMeasureMents();
                                    return;
                                }
                            }

                            // Button factor is meters-to-units times world scale. For example,
                            // inches at world scale 0.5 give 39.37008 × 0.5 = 19.68504; in
                            // wall_height mode it stays 39.37008.
                            float newScale = CurrentMeasurementScale;
                                  newScale *= UnitScale;
                            Debug.Log($"CurrentMeasurementScale: {CurrentMeasurementScale}");
                            WallMeasurementButtonInstance.Init(newScale, wallNode, IsMeters, IsInches);
                        }
                    }
                    else HideWallMeasureMents();
                    return;
                }
            }

            HideWallMeasureMents();
        }

        private void DestroyWallMeasurements()
        {
            if (WallMeasurementButtonInstance != null) Destroy(WallMeasurementButtonInstance);
        }

        #endregion
        protected override void OnDestroy()
        {
            aja.Destroy();
            base.OnDestroy();
            // Stops pole tracking when this object is destroyed.
            if (WallUITracker != null)
                StopCoroutine(WallUITracker);
        }

        #region Show/Hide Ribbon UI

        /// <summary>
        /// Shows either the main ribbon with its hide button and menu bar, or only the show button.
        /// </summary>
        public void ToggleMainUI(bool show)
        {
            MainUIView.SetActive(show);

            HideUIButton.SetActive(show);
            MenuBar.gameObject.SetActive(show);

            ShowUIButton.SetActive(!show);
        }

        #endregion

        #region Measurements

        /// <summary>
        /// Meters-to-units factor times the plan's world scale. Both static properties need
        /// Instance to be set.
        /// </summary>
        public static float ScaledMeasurementScale
        {
            get { return Instance.CurrentMeasurementScale * BubblesAppManager.CurrentWorldScale; }
        }

        public static float MeasurementScale
        {
            get { return Instance.CurrentMeasurementScale; }
        }
        /// <summary>
        /// Hides all grids, clears both unit flags and stores Unit before the switch. An unknown
        /// string therefore leaves no grid shown, both flags false and CurrentMeasurementScale
        /// unchanged, yet it is still saved. Each known unit sets the factor and broadcasts it as
        /// CURRENT_MEASUREMENT_SCALE; Inch and Feet both show the feet grid image.
        /// </summary>
        public void SetGridScale(string Unit)
        {
            MetersGridImg.SetActive(false);
            InchGridImg.SetActive(false);
            FeetGridImg.SetActive(false);

            IsMeters = false;
            IsInches = false;

            Bubbles.Prefs.SetStringPref(UnitPref, Unit, false);

            switch (Unit)
            {
                case "Meter":
                    IsMeters = true;
                    MetersGridImg.SetActive(true);
                    CurrentMeasurementScale = 1; //the measurements in the model are in meters so 1 yields meters
                    aja.SendMessage("CURRENT_MEASUREMENT_SCALE", 1f);
                    break;
                case "Inch":
                    IsInches = true;
                    FeetGridImg.SetActive(true);
                    CurrentMeasurementScale = 39.37008f; //the measurements in the model are in meters so 39.37008f gives us inches
                    aja.SendMessage("CURRENT_MEASUREMENT_SCALE", 39.37008f);
                    break;
                case "Feet":
                    FeetGridImg.SetActive(true);
                    CurrentMeasurementScale = 3.28084f; //the measurements in the model are in meters so 3.28084f gives us feet
                    aja.SendMessage("CURRENT_MEASUREMENT_SCALE", 3.28084f);
                    break;
            }
        }

        #endregion

        #region OldMe
        // SHOW/HIDE M.E. FROM THE UI
        public void ToggleMode()
        {
            string SubcategoryName = $"{eME_UICategory.End}";
            aja.SendMessage("ME_TOGGLE_CAT_OFF", SubcategoryName);

            SubcategoryName = $"{eME_UICategory.End}";
        }

        public void ToggleMode(Toggle toggle)
        {
            // Only switching a toggle on acts. Its name minus the "Toggle - " prefix must name an
            // eME_UIMode member, or Enum.Parse throws.
            if(toggle.isOn)
            {
                string str = toggle.gameObject.name.Replace("Toggle - ", "");
                Mode = (eME_UIMode)System.Enum.Parse(typeof(eME_UIMode), str);

                string SubcategoryName = $"{eME_UICategory.End}";
                aja.SendMessage("ME_TOGGLE_CAT_OFF", SubcategoryName);
                
                SubcategoryName = $"{eME_UICategory.End},{eME_Modes.End}";

                aja.SendMessage("ME_DEACTIVATE_SUB_MENU", SubcategoryName);
            }
        }

        public void ToggleShowDropdown(Animator DropDownAnimator)
        {
            // Flips the animator's Open bool to open or close the dropdown.
            bool Open = DropDownAnimator.GetBool("Open");
            DropDownAnimator.SetBool("Open", !Open);
        }

        #endregion

        public void SetCount(eME_UICounts index, int count)
        {
            SetCount(index, count.ToString());
        }

        // UPDATE THE COUNT FOR WALLS, PIECES, (BUBBLES?)
        public void SetCount(eME_UICounts index, string count)
        {
            // The index is not used: every label in Counts gets the same text.
            foreach(TextMeshProUGUI text in Counts)
                text.text = count;

        }

        public void ToggleFloorList()
        {
            ShowFloorList = !ShowFloorList;
            ShowFloorList.ToString();
        }
        public void UpdateBubbleCount()
        {
            // Refreshes the count and turns the bubble toggle on. UpdateJustTheBubbleCount
            // refreshes the count without touching the toggle.
            SetCount(eME_UICounts.Bubbles, Bubbles_ME_Data.MEData.BubbleCount);
            ToggleBubble.isOn = true;
        }

        public void ShowObjectUI()
        {
            if (!FloorManager.Instance.Ready && BubblesAppManager.Instance != null) return;
            if (!SigleTapSelect && isObjectUIActive) return;

            // The first comma-separated field of PassThruData must parse as an int, or int.Parse
            // throws. With 0 and single-tap selection, select and rotate messages are sent.
            if(int.Parse(CallbackObject.PassThruData.Split(',')[0]) == 0)
            {
                if (SigleTapSelect)
                {
                    aja.SendMessage("ME_SELECTED_OBJECT");
                    aja.SendMessage("ME_SELECTED_OBJECT_ROTATE");
                }
            }
            isObjectUIActive = true;
        }

        /// <summary>
        /// Each frame maps the pole's world position to the canvas as screen pixels over screen
        /// size, times canvas size. A pole at (960, 540) on a 1920×1080 screen with a 1600×900
        /// canvas lands at (800, 450). Tracking ends when the UI flag clears or the pole is
        /// destroyed.
        /// </summary>
        IEnumerator TrackScreen(GameObject selectedPole)
        {
            while(true)
            {
                if (!isObjectUIActive || !selectedPole || !selectedPole.transform)
                {
                    break;
                }

                Vector3 position = selectedPole.transform.position;

                Vector3 UIPosition = Camera.main.WorldToScreenPoint(position);

                Vector2 ScreenPosition = new Vector2(UIPosition.x, UIPosition.y);

                float ScreenPositionX = ScreenPosition.x / Screen.width;
                float ScreenPositionY = ScreenPosition.y / Screen.height;

                Vector2 CanvasPosition = new Vector2(ScreenPositionX * UI_Canvas.sizeDelta.x, ScreenPositionY * UI_Canvas.sizeDelta.y);
                PoleUI.anchoredPosition = CanvasPosition;

                yield return null;
            }
        }

        private void Collapse(string DeselectedID)
        {
            if (DeselectedID == SelectedObjectId)
            {
                if (WallMeasurementButtonInstance != null)
                    WallMeasurementButtonInstance.Enable(false);

                // HideObjectUI clears the flag before StopCoroutine. The handle is nulled, so a
                // later deselect with the same id does nothing more.
                if (WallUITracker != null)
                {
                    HideObjectUI();
                    StopCoroutine(WallUITracker);
                    WallUITracker = null;
                }
            }
        }

        public void ToggleMeasurementMode(Toggle toggle)
        {
            // smMode is parsed from the toggle name before isOn is checked. Turning off scale or
            // wall_height hides measurements and resets smMode to off, while turning off rooms
            // leaves it as rooms. Every change ends with an immediate overlay message carrying the
            // state and name.
            string Name = toggle.gameObject.name;
            smMode = (ScaleMeasurementsMode)System.Enum.Parse(typeof(ScaleMeasurementsMode), Name);

            if (toggle.isOn)
            {
                aja.SendMessage("ToggleWallHeightTabs", Name, true);

                switch (smMode)
                {
                    case ScaleMeasurementsMode.rooms:
                        break;

                    case ScaleMeasurementsMode.scale:
                        ShowWallMeasurements(BaseNodeController.SelectedNode);
                        break;

                    case ScaleMeasurementsMode.wall_height:
                        ShowWallMeasurements(BaseNodeController.SelectedNode);
                        break;
                }
            }
            else
            {
                aja.SendMessage("ToggleWallHeightTabs", Name, false);

                if (smMode != ScaleMeasurementsMode.rooms)
                {
                    HideWallMeasureMents();
                    smMode = ScaleMeasurementsMode.off;
                }
            }

            aja.SendMessageImmediate("ROOM_SETTINGS_OVERLAY_ACTIVE", "TOGGLE", gameObject.name, toggle.isOn, Name);
        }

        public void ReScalePlan(float measurement)
        {
            // Same world-scale formula as OnUpdateMeasurements, using the current unit.
            // SelectedObject must be set.
            float newScale = measurement / (SelectedObject.UnscaledSyncScale.x * CurrentMeasurementScale);

            Debug.Log($"NewScale: {newScale}");

            aja.SendNetworkMessage("SetWorldScale", "", newScale);
        }

        public void HideObjectUI()
        {
            isObjectUIActive = false;
        }

        #region Design Board Logic

        /// <summary>
        /// The popup opens only after the rooms update finishes. A cancellation logs a warning and
        /// skips the popup, and other errors are rethrown. Being async void, callers cannot await
        /// it.
        /// </summary>
        public async void Popup_DesignBoard()
        {
            try
            {
                await RoomsFactory.Instance.UpdateRooms();
            }
            catch(System.OperationCanceledException)
            {
                Debug.LogWarning("Rooms update task cancelled.");

                return;
            }
            catch(System.Exception e)
            {
                throw e;
            }

            aja.SendMessage("ShowPopup", "DesignBoard");
        }

        public void ActivateDesignBoardSyncIcon(bool status)
        {
            MenuBar.DesignBoardSyncIcon.SetActive(status);
        }

        public void ForceSetRoomsToggle(bool isOn)
        {
            MenuBar.RoomsToggle.isOn = isOn;
        }

        public void ForceRoomsToggleInteraction(bool status)
        {
            MenuBar.RoomsToggle.interactable = status;
        }

        public void ForceDesignBoardButtonInteraction(bool status)
        {
            MenuBar.DesignBoardButton.interactable = status;
        }

        public void SetRoomsProgressBar(bool status, float progress = 0.05f)
        {
            // Shows or hides the loading bar and sets its fill, which defaults to 0.05.
            MenuBar.RoomLoadingBar.SetActive(status);

            MenuBar.RoomProgressBar.fillAmount = progress;

        }

        public void ForceSetCameraPreviewToggle(bool isOn)
        {
            MenuBar.ToggleCameraPreview.isOn = isOn;
        }

        public bool GetCameraPreviewToggleStatus()
        {
            return MenuBar.ToggleCameraPreview.isOn;
        }
        #endregion
        public void PopupSubmitYourEntry()
        {
            aja.SendMessage("ShowPopup", "CompetitionSubmitYourEntry");
        }

        public void CompetitionsFTUXPopup()
        {
            aja.SendMessage("ShowPopup", "CompetitionFTUX");
        }


        IEnumerator CompetitionUIToggler()
        {

            // Acts only in a competition workspace: after one frame it hides the rooms and
            // design-board buttons and shows the competition ones. Otherwise the buttons keep
            // their scene state.
            if (RestIntegration.UserData.CurrentWorkspaceNode != null && RestIntegration.UserData.CurrentWorkspaceNode.IsCompetition)
            {
                yield return null;

                ToggleRoomsButton.SetActive(false);
                DesignBoardButton.SetActive(false);

                CompetitionFTUXButton.SetActive(true);
                SubmitEntryButton.SetActive(true);
            }
        }

        public void OnTasksTracker()
        {
            aja.SendMessage("ShowPopup", "", "", "TaskTracker_Tasks", RestIntegration.UserData.CurrentFloorNode);
        }

        public void ShowUICanvases(string filter, object[] p)
        {
            // p[0] shows or hides both canvases together.
            bool show = aja.ParseParam<bool>(p, 0);
            UI_2d_3d_Canvas.gameObject.SetActive(show);
            UI_Canvas.gameObject.SetActive(show);
        }

        public void UpdateJustTheBubbleCount(string filter, object[] p)
        {
            SetCount(eME_UICounts.Bubbles, Bubbles_ME_Data.MEData.BubbleCount);
        }

        public void ShowProperties()
        {
                    aja.SendMessage("ShowPopup", "DoNotForceDeselect", "", "Properties", "AllowInput");
        }
        void OnShowProperties(string eventFilter, object[] p)
        {
            ShowProperties();
        }

        public void OnHideProperties (string filter, object[] p)
        {
            // Closing properties brings the estimate config button back.
            EstimateConfigButton.SetActive(true);
        }

        public void ShowEstimateMaterials()
        {
            aja.SendMessage("ShowPopup", "", "", "Materials");
        }

        public void ShowLayers()
        {
            // Opens layers only after layer loading completes; otherwise the tap does nothing. The
            // button stays faded out until LayersClosed fades it back in.
            if(Layers.Layer.Instance.LayerLoadComplete)
            {
                aja.SendMessageImmediate("ShowPopup", "DoNotForceDeselect", "", "Layers");

                LayersButton.targetGraphic.DOFade(0.0f, 0.5f);
            }
        }
    }
}
