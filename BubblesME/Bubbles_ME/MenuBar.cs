/*
 * Drives the editor's menu bar. It listens for node selection, deselection, snap and lock
 * messages, keeps the selected node and its unique id, and opens or closes the tool UI by sending
 * messages. Each selection goes through SetMenu, which clears the lock and rotate flags and opens
 * the toolbar for that node. A newer open request is ignored while a short transition window from
 * the previous open is still running. The user can drag the bar and drop it on a left, right or
 * bottom area; it then animates into that area and rotates its buttons to match. Toggle handlers
 * send show or hide messages and switch off toggles that compete with them, and a few record their
 * state so it can be sent again on request.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using FendaTo.Framework;
using DraraVel.Eventing;
using RestIntegration;
using Bubbles_ME_UI;

namespace Bubbles_ME
{
    public class MenuBar : MyMonoBehaviour
    {
        /// <summary>
        /// Move constraint asked for in TurnOnMoveLock: HORIZONTAL and VERTICAL each set one axis
        /// flag, and ALL sets both.
        /// </summary>
        [SerializeField] public enum lockState { NONE, HORIZONTAL, VERTICAL, ALL };
        /// <summary>
        /// Screen edge the bar sits on; EndMoveMenuBar sets it after a drag.
        /// </summary>
        public enum safeArea { BOTTOM, RIGHT, LEFT };
        /// <summary>
        /// Positions in the parameters of the selection and snap messages.
        /// </summary>
        private enum Parameters { Node = 0, SubNode = 2, Count = 3 };

        /// <summary>
        /// Target transforms; on drop the bar animates to the chosen one's position and rotation.
        /// </summary>
        [SerializeField]
        Transform _BottomSafeArea;
        [SerializeField]
        Transform _LeftSafeArea;
        [SerializeField]
        Transform _RightSafeArea;
        /// <summary>
        /// Tested against the mouse position when the bar is dropped; the left area is checked
        /// first, so it wins where the two overlap.
        /// </summary>
        [SerializeField]
        Collider2D _rightDragArea;
        [SerializeField]
        Collider2D _leftDragArea;

        /// <summary>
        /// FlipButtons rotates each child of this object when the bar changes edge.
        /// </summary>
        [SerializeField]
        GameObject _menuButtonsParent;

        [SerializeField]
        GameObject _toolButtonsParent;

        [SerializeField]
        Animator _anim;

        [SerializeField]
        Image profileImage;

        public Toggle RoomsToggle;

        public GameObject RoomLoadingBar;
        public Image RoomProgressBar;
        public Button DesignBoardButton;
        public GameObject DesignBoardSyncIcon;
        public Toggle ToggleCameraPreview;

        [SerializeField]
        GameObject Shadow;

        [SerializeField]
        GameObject RotateButtonOn, RotateButtonOff, RotateButtonDisabled, RotateButtonDisabledOn;

        [SerializeField]
        GameObject ScaleButtonOn, ScaleButtonOff;

        [SerializeField]
        GameObject HorizontalLockButton, VerticalLockButton, AllLockButton;

        [SerializeField]
        GameObject GroupCopyButtonOn, GroupCopyButtonOff;

        [SerializeField]
        GameObject AttachCopyButtonOn, AttachCopyButtonOff;

        [SerializeField]
        Button DeleteButton;

        [SerializeField]
        private TransparencySlider Transparency;

        [SerializeField]
        Toggle ToggleSmartIcons;
        [SerializeField]
        Toggle ToggleTaskTrackerFilter;
        [SerializeField]
        Toggle ToggleSKUsMain;
        [SerializeField]
        Toggle ToggleViewablesBar;
        [SerializeField]
        Toggle ToggleAnnotations;
        [SerializeField]
        Toggle ToggleIconAssets;
        [SerializeField]
        Toggle ToggleWiring;

        /// <summary>
        /// Selection indicator: it is tinted and shows the multi-select count while something is
        /// selected, and is restored otherwise.
        /// </summary>
        [SerializeField] Image itemsSelectedImage;
        [SerializeField] TMP_Text itemsSelectedCount;
        [SerializeField] Color itemsSelectedColor;
        /// <summary>
        /// Captured in Awake so that deselecting can put back the image's starting color.
        /// </summary>
        private Color ItemSelectedDefaultColor;
        /// <summary>
        /// Set by DisableMenuBarHotKeys; while true, Update ignores the Delete key.
        /// </summary>
        bool areMeasurementPopupsOpen = false;

        /// <summary>
        /// Static, so every instance shares it, and it keeps the last requested lock even when the
        /// node refused it.
        /// </summary>
        public static lockState CurrentLockState = lockState.NONE;
        public static safeArea safeState = safeArea.BOTTOM;
        /// <summary>
        /// Edge the bar was on when a drag began; EndMoveMenuBar compares it with the new edge.
        /// </summary>
        safeArea previousState;

        /// <summary>
        /// Bar position minus mouse position at grab time, so the bar keeps its offset to the
        /// cursor while dragged.
        /// </summary>
        private Vector3 offsetGrab;

        public enum toolMode { OBJECT_SCALE, OBJECT_ROTATE, OBJECT_DELETE, OBJECT_MOVE, OBJECT_COPY, OBJECT_MOVE_SCALE, OBJECT_ANNOTATION, DYNAMIC_TOOLS, TOOLBAR_CLOSE }

        private toolMode currentTool = toolMode.OBJECT_DELETE;

        bool RotateToggleEnabled = false;
        bool LockHorizontal = true;
        bool LockVertical = true;
        bool RotateOn = false;
        bool IsAttachCopy = true;
        bool IsGroupCopy = true;
        /// <summary>
        /// X of the bar at grab time on the bottom edge, Y on the side edges; it is reset to 0 when
        /// the edge changes.
        /// </summary>
        float distanceFromCenter = 0f;
        /// <summary>
        /// Roughly the seconds MoveToArea takes at time scale 1, because t grows by deltaTime /
        /// magSpeed each frame.
        /// </summary>
        public float magSpeed;
        /// <summary>
        /// True from a toolbar open until two end-of-frame waits later; opens and unforced closes
        /// are skipped during that time.
        /// </summary>
        bool UIinTransition;
        bool ForceMenuClose;
        /// <summary>
        /// Unique id of the selected node; it is sent with the delete and lock messages and matched
        /// against lock events.
        /// </summary>
        string OpenedByID = "";
        [SerializeField] GameObject profilePage;
        BaseNodeController SelectedNode;
        /// <summary>
        /// Object whose selection opened the toolbar; an unforced close only proceeds when the
        /// caller passes this object or it is null.
        /// </summary>
        GameObject MenuOpenedBy;
        private int SelectedObjectCount = 0;

        /// <summary>
        /// Last value of each toggle that records its state, keyed by the message name it was sent
        /// under.
        /// </summary>
        Dictionary<string, bool> MenuState = new Dictionary<string, bool>();

        bool EditAnnotation = false;
        /// <summary>
        /// Selection mode in force before the control key went down, restored on key up.
        /// </summary>
        BaseNodeController.NodeSelectionMode PreviousMultiSelectState = BaseNodeController.NodeSelectionMode.Single;

        /// <summary>
        /// All message listeners are registered here, before Start closes the toolbar.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            aja.AddMessageListener(OnExitedME, "ExitedME");
            aja.AddMessageListener(OnNodeSelection, "ME_ASSET_NODE_SELECTED");
            aja.AddMessageListener(OnNodeDeSelection, "ME_ASSET_NODE_DESELECTED");
            aja.AddMessageListener(OnNodeSnapped, "ME_OBJECT_SNAPPED,ME_OBJECT_UNSNAPPED");
            aja.AddMessageListener(OnNodeSnapped, "ME_OBJECT_STACKED,ME_OBJECT_UNSTACKED");
            aja.AddMessageListener(CloseMenu, "MESubRibbonSelected");
            aja.AddMessageListener(CloseMenu, "MERibbonSelected");
            aja.AddMessageListener(CloseMenu, "MERibbonDeSelected");

            aja.AddMessageListener(CloseMenu, "ROOM_SETTINGS_ACTIVE", "TOGGLE");

            aja.AddMessageListener(On3DModeSet, "3DModeSet");
            aja.AddMessageListener(OnDoubleTap, "DoubleTap");
            aja.AddMessageListener(DisableMenuBarHotKeys, "DisableMenuBarHotKeys");
            aja.AddMessageListener(OnSmartIconCreated, "SmartIconCreated");
            aja.AddMessageListener(OnAnnotationCreate, "OnAnnotationCreate");
            aja.AddMessageListener(OnAllAnnotationsDeleted, "OnAllAnnotationsDeleted");
            aja.AddMessageListener(OnGetFloorTasksSuccess, "OnGetFloorTasksSuccess");
            aja.AddMessageListener(OnGetFloorTasksTimesOut, "OnGetFloorTasksTimesOut");
            aja.AddMessageListener(OnSyncMenuState, "SyncMenuState");

            aja.AddMessageListener(OnSKUsClose, "OnSKUsClose");
            aja.AddMessageListener(OnWiringClose, "OnWiringClose");
            aja.AddMessageListener(OnTasksClose, "OnTasksClose");

            aja.AddMessageListener(OnControlKeyDown, "ControlKeyDown");
            aja.AddMessageListener(OnControlKeyUp, "ControlKeyUp");
            aja.AddMessageListener(OnNodeLocked, "NodeLocked");

            ToggleTaskTrackerFilter.gameObject.SetActive(true);
            ToggleCameraPreview.gameObject.SetActive(true);

            // The default tint is only read when the image is assigned; every later reset is
            // guarded the same way.
            if (itemsSelectedImage != null)
            {
                ItemSelectedDefaultColor = itemsSelectedImage.color;
                if (itemsSelectedCount != null)
                {
                    itemsSelectedCount.text = "";
                }
            }
        }

        /// <summary>
        /// The event type parsed from the filter is compared with the selected node's id, so only
        /// that node's lock state changes the Delete button.
        /// </summary>
        void OnNodeLocked(string eventFilter, object[] p)
        {
            string eventName = aja.ParseEventType(eventFilter);
            bool isLocked = aja.ParseParam<bool>(p, 0);
            if (eventName == OpenedByID)
            {
                DeleteButton.enabled = !isLocked;
                DeleteButton.interactable = !isLocked;
            }
            // Rebuilds the menu so the lock and tool flags match the newly locked or unlocked
            // node.
            if (SelectedNode != null)
            {
                SetMenu();
            }
            HideMenus();
        }

        void OnExitedME(string eventFilter, object[] p)
        {
            BaseNodeController.SetNodeSelectionMode(BaseNodeController.NodeSelectionMode.Single, true);
        }

        /// <summary>
        /// Restores whatever mode OnControlKeyDown saved, so holding control only switches to
        /// multi-select for the duration of the key press.
        /// </summary>
        void OnControlKeyUp(string eventFilter, object[] p)
        {
            BaseNodeController.SetNodeSelectionMode(PreviousMultiSelectState);
        }

        void OnControlKeyDown(string eventFilter, object[] p)
        {
            PreviousMultiSelectState = BaseNodeController.NodeSelectMode;
            BaseNodeController.SetNodeSelectionMode(BaseNodeController.NodeSelectionMode.Multi, true);
        }        

        /// <summary>
        /// Sends each recorded toggle state again under its own message name; nothing is sent until
        /// one of the camera or wifi toggles has been used.
        /// </summary>
        void OnSyncMenuState(string eventFilter, object[] p)
        {
            foreach (KeyValuePair<string, bool> KeyVal in MenuState)
            {
                aja.SendMessageImmediate(KeyVal.Key, KeyVal.Value);
            }
        }

        /// <summary>
        /// The toolbar starts closed with the delete tool as the default.
        /// </summary>
        void Start()
        {
            currentTool = toolMode.OBJECT_DELETE;
            DeactivateUI();
        }

        /// <summary>
        /// Expects a bool as the first parameter; true blocks the Delete hotkey.
        /// </summary>
        private void DisableMenuBarHotKeys(string eventFilter, object[] p)
        {
            areMeasurementPopupsOpen = (bool)p[0];
        }

        void OnDoubleTap(string eventFilter, object[] p)
        {
        }

        /// <summary>
        /// A false first parameter with a node selected applies the horizontal move lock.
        /// </summary>
        void On3DModeSet(string eventFilter, object[] p)
        {
            if (!aja.ParseParam<bool>(p, 0) && SelectedNode != null)
            {
                TurnOnMoveLock(lockState.HORIZONTAL);
            }
        }

        /// <summary>
        /// The snap and stack messages carry the node at the same index as selection messages, so
        /// the menu is rebuilt for that node.
        /// </summary>
        void OnNodeSnapped(string messageName, object[] eventParams)
        {
            SelectedNode = aja.ParseParam<BaseNodeController>(eventParams, (int)Parameters.Node);
            if (SelectedNode != null)
            {
                SetMenu();
            }
        }

        public void OnDeselectAllNodes()
        {
            BaseNodeController.DeSelectAllNodes();
            if (itemsSelectedImage != null)
            {
                itemsSelectedImage.color = ItemSelectedDefaultColor;
                if (itemsSelectedCount != null)
                {
                    itemsSelectedCount.text = "";
                }
            }
        }
        
        /// <summary>
        /// Stores the node, its id and its lock state for later delete and lock calls, then updates
        /// the indicator and opens the toolbar.
        /// </summary>
        void OnNodeSelection(string messageName, params object[] eventParams)
        {
            SelectedNode = aja.ParseParam<BaseNodeController>(eventParams, (int)Parameters.Node);
            bool isSubNode = aja.ParseParam<bool>(eventParams, (int)Parameters.SubNode);
            SelectedObjectCount = aja.ParseParam<int>(eventParams, (int)Parameters.Count);
            UIManager.SelectedObject = SelectedNode;
            OpenedByID = SelectedNode.UniqueId;
            DeleteButton.enabled = !SelectedNode.Locked;
            DeleteButton.interactable = !SelectedNode.Locked;
            if (itemsSelectedImage != null)
            {
                itemsSelectedImage.color = itemsSelectedColor;
                if (itemsSelectedCount != null)
                {
                    // Shows the size of the multi-select list, not the count parameter; three
                    // nodes in the list display "3".
                    itemsSelectedCount.text = string.Format("{0}", BaseNodeController.MultiSelectList.Count);
                }
            }

            // Sub-node selections update the stored state and the indicator but do not reopen the
            // toolbar.
            if (SelectedNode != null && !isSubNode)
            {
                SetMenu();
            }
            HideMenus();
        }

        /// <summary>
        /// When nodes remain selected, selection is rerun for the last one in the list, so the menu
        /// follows the most recent remaining node.
        /// </summary>
        void OnNodeDeSelection(string messageName, params object[] eventParams)
        {
            BaseNodeController owner = aja.ParseParam<BaseNodeController>(eventParams, (int)Parameters.Node);
            if (BaseNodeController.MultiSelectList.Count >= 1)
            {
                owner = BaseNodeController.MultiSelectList[BaseNodeController.MultiSelectList.Count - 1];
                bool isSubNode = aja.ParseParam<bool>(eventParams, (int)Parameters.SubNode);
                SelectedObjectCount = aja.ParseParam<int>(eventParams, (int)Parameters.Count);
                // The array is rebuilt in the Parameters layout: node at 0, false at 1, sub-node
                // flag at 2, count at 3.
                OnNodeSelection(messageName, owner, false, isSubNode, SelectedObjectCount);
            }
            else if (owner != null)
            {
                if (itemsSelectedImage != null)
                {
                    itemsSelectedImage.color = ItemSelectedDefaultColor;
                    if (itemsSelectedCount != null)
                    {
                        itemsSelectedCount.text = "";
                    }
                }
                // With nothing left selected, the indicator is reset and the toolbar is closed by
                // force, whichever object opened it.
                currentTool = toolMode.OBJECT_DELETE;
                CloseToolBar(owner.gameObject, true);
            }
        }
        
        /// <summary>
        /// Flags are cleared before opening so a lock or rotate state from the previous node does
        /// not carry over.
        /// </summary>
        private void SetMenu()
        {
            ResetMenu();
            currentTool = toolMode.OBJECT_DELETE;
            RotateOn = false;
            if (!UIinTransition)
            {
                DynamicOpenToolBar(SelectedNode);// dynamic open based on node
            }
        }

        /// <summary>
        /// Only clears local flags and sends the message that ends annotation editing; the lock
        /// buttons are left as they are.
        /// </summary>
        private void ResetMenu()
        {
            LockHorizontal = false;
            LockVertical = false;
            RotateToggleEnabled = false;
            RotateOn = false;
            aja.SendMessage("DeactivateEditAnnotation");
            currentTool = toolMode.OBJECT_DELETE;
        }

        void Update()
        {
            if (areMeasurementPopupsOpen == false)
            {
                // Delete only works when no measurement popup blocks it, PopupManager allows it
                // and fewer than six nodes are multi-selected (0 to 5).
                if (Input.GetKeyDown(KeyCode.Delete) && !PopupManager.NoDelete && BaseNodeController.MultiSelectList.Count < 6)
                {
                    OnClickedDelete();
                }
            }
        }        

        /// <summary>
        /// Must run before OnMoveMenuBar and EndMoveMenuBar: it stores the starting edge and the
        /// grab offset that they use.
        /// </summary>
        public void BeginMoveMenuBar()
        {
            previousState = safeState;
            if (safeState == safeArea.BOTTOM)
            {
                distanceFromCenter = GetComponent<RectTransform>().position.x;
            }
            else
            {
                distanceFromCenter = GetComponent<RectTransform>().position.y;
            }
            offsetGrab = transform.position - Input.mousePosition;
        }

        /// <summary>
        /// Picks the target edge from where the mouse is released, rotates the buttons and animates
        /// the bar there; releasing outside both side areas returns it to the bottom.
        /// </summary>
        public void EndMoveMenuBar()
        {
            if (_leftDragArea.bounds.Contains(Input.mousePosition))
            {
                FlipButtons(-_LeftSafeArea.localEulerAngles.z);
                StartCoroutine(MoveToArea(_LeftSafeArea.position, _LeftSafeArea.rotation));
                safeState = safeArea.LEFT;
            }
            else if (_rightDragArea.bounds.Contains(Input.mousePosition))
            {
                FlipButtons(-_RightSafeArea.localEulerAngles.z);
                StartCoroutine(MoveToArea(_RightSafeArea.position, _RightSafeArea.rotation));
                safeState = safeArea.RIGHT;
            }
            else
            {
                FlipButtons(0);
                StartCoroutine(MoveToArea(_BottomSafeArea.position, _BottomSafeArea.rotation));
                safeState = safeArea.BOTTOM;
            }
            // MenuBarMove is only sent when the drop changes the edge; dropping back on the same
            // edge sends nothing.
            if (previousState != safeState)
            {
                aja.SendMessage("MenuBarMove", safeState);
                distanceFromCenter = 0;
            }
        }

        public void OnMoveMenuBar()
        {
            transform.position = Input.mousePosition + offsetGrab;
        }

        /// <summary>
        /// Each child button gets z as its local Z angle, and the same angle is sent so the toolbar
        /// can match it.
        /// </summary>
        void FlipButtons(float z)
        {
            for (int i = 0; i < _menuButtonsParent.transform.childCount; i++)
            {
                FlipButton(_menuButtonsParent.transform.GetChild(i), z);
            }

            aja.SendMessage("SetToolbarOrientation", "", "", z);
        }

        void FlipButton(Transform t, float z)
        {
            t.localEulerAngles = new Vector3(t.localEulerAngles.x, t.localEulerAngles.y, z);
        }

        /// <summary>
        /// Each frame the bar moves from its current pose toward the target by a growing fraction
        /// t, so it eases in and reaches the target once t hits 1. With magSpeed 0.5 and time scale
        /// 1, t grows by 2 per second and the move takes about half a second.
        /// </summary>
        IEnumerator MoveToArea(Vector3 pos, Quaternion rot)
        {
            float t = 0f;
            while (t < 1f)
            {
                // With time scale 0, t stops growing and the coroutine waits until time resumes.
                t += Time.deltaTime * (Time.timeScale / magSpeed);
                transform.position = Vector3.Lerp(transform.position, pos, t);
                transform.rotation = Quaternion.Lerp(transform.rotation, rot, t);
                yield return null;
            }
            yield return null;
        }

        /// <summary>
        /// Clears the transition flag after two end-of-frame waits, which ends the window that
        /// DynamicOpenToolBar opened.
        /// </summary>
        IEnumerator UICooldown()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            UIinTransition = false;
            yield return null;
        }

        public void DeactivateUI()
        {
            CloseToolBar(null, true);
        }

        public void OpenSupportPage()
        {
            Application.OpenURL("https://helpdesk.example/hc/en-us");
        }

        public void OpenNoticePage()
        {
            aja.SendMessage("ShowPopup", new object[] { "MessageCenter" });
        }

        public void OpenProfile()
        {
            profilePage.GetComponent<PopupBase>().Show();
        }

        /// <summary>
        /// Registered for ribbon and room settings messages; it closes the toolbar by force and
        /// switches off the wiring and task toggles.
        /// </summary>
        public void CloseMenu(string filter, object[] parameters)
        {
            DeactivateUI();
            ToggleWiring.isOn = false;
            ToggleTaskTrackerFilter.isOn = false;
        }

        /// <summary>
        /// A forced close ignores the transition window and the opener check. An unforced close
        /// needs no open in progress, and the caller must be the opener or no opener may be stored.
        /// </summary>
        void CloseToolBar(GameObject closer, bool force = false)
        {
            ForceMenuClose = force;
            if (ForceMenuClose || !UIinTransition)
            {
                if (force == true || MenuOpenedBy == null || MenuOpenedBy == closer)
                {
                    // MenuOpenedBy is not cleared here, so a later unforced close still checks
                    // against the last opener.
                    SelectedObjectCount = 0;
                    ResetMenu();
                    aja.SendMessageImmediate("CloseTools");
                }
            }
        }

        /// <summary>
        /// The opener is recorded even when this object is inactive; in that case no transition
        /// starts and no open message is sent.
        /// </summary>
        void DynamicOpenToolBar(BaseNodeController opener)
        {
            if (!UIinTransition)
            {
                MenuOpenedBy = opener.gameObject;
                if (!gameObject.activeSelf)
                {
                    return;
                }
                UIinTransition = true;
                StartCoroutine(UICooldown());
                aja.SendMessage("DynamicOpenTools", "", "", opener);
            }
        }

        public void TurnOnScale(bool on)
        {
            ObjectUI_BottomRight.Instance.OnClickButton((int)eME_ObjectUI_Options.Scale, on);
        }

        public void OnClickedMove(bool on)
        {
            ObjectUI_BottomRight.Instance.OnClickButton((int)eME_ObjectUI_Options.Move, on);
        }

        /// <summary>
        /// The delete message carries the stored id, so it targets the node recorded at selection
        /// time.
        /// </summary>
        public void OnClickedDelete()
        {
            if (SelectedNode != null && !SelectedNode.Locked)
            {
                aja.SendMessage("MenuBarDeletePressed", OpenedByID);
                DeactivateUI();
            }
        }        

        public void OnBubblesToggle(Toggle bubblesToggle)
        {

        }
        
        public void OnCameraPreviewToggle()
        {
        }

        public void OnRoomsToggle()
        {
            RoomsFactory.Instance.ShowRooms(RoomsToggle.isOn, false);
        }

        public void OpenFloorPlansButton()
        {
            aja.SendMessage("ShowPopup", new object[] { "FloorPlans" });
        }

        /// <summary>
        /// Resets both axis flags, then sets only the ones the node allows; if a node cannot take
        /// the requested lock, no lock message is sent.
        /// </summary>
        public void TurnOnMoveLock(lockState _lock)
        {
            // The requested lock is stored before the node's lockability is checked.
            CurrentLockState = _lock;

            // Every lock request turns the shadow 180 degrees about Y; the bool overload of
            // TurnOnHorizontalMoveLock turns it back to zero.
            Shadow.transform.localEulerAngles = new Vector3(0f, 180f, 0);
            LockHorizontal = false;
            LockVertical = false;
            switch (CurrentLockState)
            {
                case lockState.HORIZONTAL:
                    if (SelectedNode.HorizontalyLockable)
                    {
                        LockHorizontal = true;
                        HorizontalLockButton.SetActive(true);
                        aja.SendMessage("LockMoveMentToPlane", OpenedByID, LockHorizontal, LockVertical);
                    }
                break;
                case lockState.VERTICAL:
                    if (SelectedNode.VerticalyLockable)
                    {
                        LockVertical = true;
                        VerticalLockButton.SetActive(true);
                        aja.SendMessage("LockMoveMentToPlane", OpenedByID, LockHorizontal, LockVertical);
                    } else
                    {
                        // When only horizontal locking is possible, the horizontal button is shown
                        // but no lock message is sent.
                        if (SelectedNode.HorizontalyLockable)
                        {
                            HorizontalLockButton.SetActive(true);
                        }
                    }
                break;
                case lockState.ALL:
                    if (SelectedNode.VerticalyLockable && SelectedNode.HorizontalyLockable)
                    {
                        LockVertical = true;
                        LockHorizontal = true;
                        AllLockButton.SetActive(true);
                        aja.SendMessage("LockMoveMentToPlane", OpenedByID, LockHorizontal, LockVertical);
                    }
                break;
            }
        }

        public void TurnOnHorizontalMoveLock()
        {
            TurnOnMoveLock(lockState.HORIZONTAL);
        }

        /// <summary>
        /// Sets the horizontal flag directly and leaves the vertical flag unchanged. Turning it on
        /// shows only the horizontal button, and turning it off hides that button and shows the
        /// other two.
        /// </summary>
        public void TurnOnHorizontalMoveLock(bool on)
        {
            if (SelectedNode.HorizontalyLockable)
            {
                Shadow.transform.localEulerAngles = Vector3.zero;
                LockHorizontal = on;
                HorizontalLockButton.SetActive(LockHorizontal);
                VerticalLockButton.SetActive(!LockHorizontal);
                AllLockButton.SetActive(!LockHorizontal);
                aja.SendMessage("LockMoveMentToPlane", OpenedByID, LockHorizontal, LockVertical);
            }
            else
            {
                HorizontalLockButton.SetActive(false);
            }
        }

        public void TurnOnVerticalMoveLock()
        {
            TurnOnMoveLock(lockState.VERTICAL);
        }

        public void TurnOnAllMoveLock()
        {
            TurnOnMoveLock(lockState.ALL);
        }

        public void OnSmartIconCreated(string filter, object[] p)
        {
            // The task flag is read from index 1; creating a task icon switches the task filter
            // toggle off.
            bool _isTask = aja.ParseParam<bool>(p, 1);
            if (_isTask)
            {
                ToggleTaskTrackerFilter.isOn = false;
            }
        }

        public void OnToggleViewableAssetsMenu(Toggle toggle)
        {
            if (toggle.isOn)
            {
                aja.SendMessage("MenubarMenu");
            }
            aja.SendMessage("ViewableAssetsMenuShow", toggle.isOn);
        }

        public void OnToggleViewableCameraMenu(Toggle toggle)
        {
            if (toggle.isOn)
            {
                aja.SendMessage("MenubarMenu");
            }
            aja.SendMessage("ViewableCameraMenuShow", toggle.isOn);
        }

        public void OnToggleViewableWifiMenu(Toggle toggle)
        {
            if (toggle.isOn)
            {
                aja.SendMessage("MenubarMenu");
            }
            aja.SendMessage("ViewableWifiMenuShow", toggle.isOn);
        }

        public void OnToggleAnnotationMenu(Toggle toggle)
        {
            if (toggle.isOn)
            {
                aja.SendMessage("AnnotationsMenuShow");
                aja.SendMessage("MenubarMenu");
            }
            else
            {
                aja.SendMessage("AnnotationsMenuHide");
            }
        }

        public void OnToggleAnnotations(Toggle toggle)
        {
            aja.SendMessage("ShowAnnotations", "", "", toggle.isOn);
        }

        public void HideMenus()
        {
            aja.SendMessage("HideMenus");
        }

        public void OnAnnotationCreate(string filter, object[] p)
        {
            ToggleAnnotations.isOn = true;
        }

        public void OnAllAnnotationsDeleted(string filter, object p)
        {
            ToggleAnnotations.isOn = false;
        }

        /// <summary>
        /// Turning tasks on switches off the smart icon, camera preview and SKU toggles and asks
        /// for the floor tasks. Turning it off hides the bubbles and the task filter.
        /// </summary>
        public void OnToggleTasks(Toggle toggle)
        {
            if (toggle.isOn)
            {
                ToggleSmartIcons.isOn = false;
                ToggleCameraPreview.isOn = false;
                aja.SendMessage("OnFilterManagerGetTasks", "", "", true);
                DesignWithBubblesService.Instance.ProgressLoadingMesssge = "Loading...";
                DesignWithBubblesService.Instance.ShowLoadingMessage = false;
                ToggleSKUsMain.isOn = false;
            }
            else
            {
                aja.SendMessage("ToggleShowBubbles", false);
                aja.SendMessage("OnTaskFilterHideUp");
            }
        }

        public void OnTasksClose(string filter, object[] p)
        {
            ToggleTaskTrackerFilter.isOn = false;
        }

        public void OnToggleSKUs(Toggle toggle)
        {
            if (toggle.isOn)
            {
                aja.SendMessage("ShowPopup", new object[] { "ProductExplorer" });
                ToggleTaskTrackerFilter.isOn = false;
            }
        }

        public void OnToggleWiring(Toggle toggle)
        {
            if (toggle.isOn)
            {
                PopupManager.PropertiesEnabled = true;
                // DoNotForceDeselect is sent in the filter slot, and the popup name goes in the
                // parameter slot.
                aja.SendMessage("ShowPopup", "DoNotForceDeselect", "", "WiringToolbar");
                ToggleTaskTrackerFilter.isOn = false;
            }
        }

        public void OnWiringClose(string filter, object[] p)
        {
            ToggleWiring.isOn = false;
        }

        /// <summary>
        /// The task toggle follows the request result: on when tasks arrive and off on a timeout.
        /// </summary>
        public void OnGetFloorTasksSuccess(string filter, object[] p)
        {
            ToggleTaskTrackerFilter.isOn = true;
        }

        public void OnGetFloorTasksTimesOut(string filter, object[] p)
        {
            ToggleTaskTrackerFilter.isOn = false;
        }

        public void OnToggleIconAssets(Toggle toggle)
        {
        }

        public void OnToggleMultiSelect(Toggle toggle)
        {
            // The toggle sets the mode directly, while the control key only switches it while
            // held.
            BaseNodeController.SetNodeSelectionMode(toggle.isOn ? BaseNodeController.NodeSelectionMode.Multi : BaseNodeController.NodeSelectionMode.Single);
        }

        public void OnTelneliaInfoToggle(Toggle toggle)
        {
            if (toggle.isOn)
            {
                ToggleTaskTrackerFilter.isOn = false;
            }
            aja.SendMessage("TelneliaManagerShowInfos", "", "", toggle.isOn);
        }

        public void OnCameraDirectionToggle(Toggle toggle)
        {
            aja.SendMessage("CameraDirectionShow", toggle.isOn);
            // Recorded so OnSyncMenuState can send the same state again; the cone and wifi
            // handlers below record theirs the same way.
            MenuState["CameraDirectionShow"] = toggle.isOn;
        }

        public void OnCameraConeToggle(Toggle toggle)
        {
            aja.SendMessage("CameraConeShow", toggle.isOn);
            MenuState["CameraConeShow"] = toggle.isOn;
        }

        public void OnWifiAreaToggle(Toggle toggle)
        {
            aja.SendMessage("WifiAreaShow", toggle.isOn);
            MenuState["WifiAreaShow"] = toggle.isOn;
        }

        public void OnSKUsClose(string filter, object[] p)
        {
            ToggleSKUsMain.isOn = false;
        }
    }
}
