/*
 * Slides a settings panel in and out in response to selection messages and button presses,
 * choosing which content frame and which tab buttons to show. The message handlers record the
 * triggering node in Openers and pick frames and tabs. RefreshShowHideSettings then checks the
 * current multi-selection and closes the panel when the selected nodes differ in type or none of
 * them is an opener. The public button handlers toggle between frames or close the panel. Open,
 * CurrentFrameIndex and CurrentTabIndex are shared by all of these. MoveIn and MoveOut are the
 * only places that change Open and the panel's anchored Y.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

using FendaTo;
using FendaTo.Framework;

/// <summary>
/// Slides a settings frame in and out on Y, choosing frame and tabs for the selected nodes; Openers
/// tracks nodes that opened it.
/// </summary>
public class AssetSettingsFrame : MyMonoBehaviour{

    [SerializeField]
    bool iOSUI;

    [SerializeField]
    RectTransform Frame;

    [SerializeField]
    float StepTime;

    [SerializeField]
    float HideYPosition;

    [SerializeField]
    float ShowHeightYPosition;

    [SerializeField]
    float ShowDualHeightYPosition;

    [SerializeField]
    float ShowCameraYPosition;

    [SerializeField]
    float ShowWifiYPosition;

    /// <summary>
    /// Tabs 0 to 2 match frames 0 to 2, and tab 3 covers both segment frames 3 and 4, so the array
    /// needs at least four entries or ShowTabButtons and SetTabColorOn throw.
    /// </summary>
    [SerializeField]
    Image[] TabButtons;  

    /// <summary>
    /// Indexes 0–4 are used as frame numbers below; this array must keep that order.
    /// </summary>
    [SerializeField]
    GameObject[] UIFrames; //Height, Camera, Wifi, MultiNode, Pathsegment

    [SerializeField]
    Color OnColor;

    [SerializeField]
    Color OffColor;

    /// <summary>
    /// Contains checks keep each opener listed once.
    /// </summary>
    List<BaseNodeController> Openers = new List<BaseNodeController>();

    int CurrentFrameIndex;
    /// <summary>
    /// Can differ from CurrentFrameIndex: tab 3 stays selected whether frame 3 or frame 4 is shown,
    /// and MoveIn colours this tab.
    /// </summary>
    int CurrentTabIndex;

    /// <summary>
    /// Set the moment a tween starts, not when it ends, so a second press during the slide sees the
    /// target state.
    /// </summary>
    bool Open;

    void AddOpener(BaseNodeController opener)
    {
        if (!Openers.Contains(opener))
            Openers.Add(opener);
    }

    void RemoveOpener(BaseNodeController opener)
    {
        if (Openers.Contains(opener))
            Openers.Remove(opener);
    }

	// Use this for initialization
	void Start () {

        Open = false;

        // On iOS the frame is disabled and never subscribes, so it never responds.
        if (!iOSUI)
        {
            gameObject.SetActive(true);
            // Both wifi messages use the same handler and parameter layout: the controller first,
            // then the control kind.
            Messenger.AddMessageListener(WifiSelected, "WifiSelected", "", "");
            Messenger.AddMessageListener(WifiSelected, "WifiSelectedHeightOnly", "", "");
            Messenger.AddMessageListener(CameraSelected, "CameraSelected", "", "");
            Messenger.AddMessageListener(OnSegmentSelected, "SegmentSelected", "", "");
            Messenger.AddMessageListener(OnNodeDeselected, "ME_ASSET_NODE_DESELECTED", "", "");
            Messenger.AddMessageListener(OnNodeselected, "ME_ASSET_NODE_SELECTED", "", "");
            Messenger.AddMessageListener(SensorSelected, "SensorSelected", "", "");
        }
        else
        {
            gameObject.SetActive(false);
        }

	}

    void WifiSelected(string filter, object[] p)
    {
        BaseWifiController wifi = Messenger.ParseParam<BaseWifiController>(p, 0);
        AddOpener(wifi);
        WifiSettings.WifiSettingsControl control = Messenger.ParseParam<WifiSettings.WifiSettingsControl>(p, 1);
        // With None no tabs change, but an already open panel is still redrawn below at the wifi
        // position.
        if (control != WifiSettings.WifiSettingsControl.None)
        {
            List<int> hideShow = new List<int>();

            switch (control)
            {
                case WifiSettings.WifiSettingsControl.Altitude:
                    hideShow.Add(0);
                    // When already open, only the indexes change; the frame and move apply in the
                    // shared block below.
                    if (Open)
                        CurrentFrameIndex = CurrentTabIndex = 0;
                    else
                        ShowUIFrames(0);
                    break;

                case WifiSettings.WifiSettingsControl.Radius:
                    hideShow.Add(2);
                    // Unlike the other cases, Radius switches to the wifi frame even when open, so
                    // the shared block below redraws frame 2.
                    ShowUIFrames(2);
                    break;

                default:
                    hideShow.Add(0);
                    hideShow.Add(2);
                    if (Open)
                    {
                        // Camera tab is not shown for wifi, so an open camera page falls back to
                        // height.
                        if (CurrentTabIndex == 1)
                            CurrentFrameIndex = CurrentTabIndex = 0;
                    }
                    else
                        ShowUIFrames(2);
                    break;
            }

            ShowTabButtons(hideShow.ToArray());
        }
        // When closed, the handler only prepares frame and tabs; the panel stays hidden until a
        // button press calls MoveIn.
        if (Open)
        {
            ShowUIFrames(CurrentFrameIndex);
            // Every wifi case uses the wifi position, even when the height frame is shown, whereas
            // OnVerticalMove uses ShowHeightYPosition for the same frame.
            MoveIn(ShowWifiYPosition);
        }
    }

    void SensorSelected(string filter, object[] p)
    {
        Sensors.BaseSensorController sensor = Messenger.ParseParam<Sensors.BaseSensorController>(p, 0);
        AddOpener(sensor);
        WifiSettings.WifiSettingsControl control = Messenger.ParseParam<WifiSettings.WifiSettingsControl>(p, 1);
        // Mirrors WifiSelected without a Radius case: any control other than None or Altitude
        // shows the height and wifi tabs.
        if (control != WifiSettings.WifiSettingsControl.None)
        {
            List<int> hideShow = new List<int>();

            if (control == WifiSettings.WifiSettingsControl.Altitude)
            {
                hideShow.Add(0);
                if (Open)
                    CurrentFrameIndex = CurrentTabIndex = 0;
                else
                    ShowUIFrames(0);
            }
            else
            {
                hideShow.Add(0);
                hideShow.Add(2);
                if (Open)
                {
                    if (CurrentTabIndex == 1)
                        CurrentFrameIndex = CurrentTabIndex = 0;
                }
                else
                    ShowUIFrames(2);
            }

            ShowTabButtons(hideShow.ToArray());
        }
        if (Open)
        {
            ShowUIFrames(CurrentFrameIndex);
            MoveIn(ShowWifiYPosition);
        }
    }

    void CameraSelected(string filter, object[] p)
    {
        BaseCameraController cam = Messenger.ParseParam<BaseCameraController>(p,0);
        AddOpener(cam);
        CameraViewSettings.CameraSettingsControl control = Messenger.ParseParam<CameraViewSettings.CameraSettingsControl>(p, 1);
        // Camera selections always offer the height and camera tabs.
        int[] hideShow = new int[2] { 0, 1 };
        ShowTabButtons(hideShow);        
        if (Open)
        {
            // Frames hide first; the matching one shows after choosing position.
            HideUIFrames();
            // Tab 0 keeps the height frame. Tab 2 has no tab here, so it falls back to height. Any
            // other tab, such as 3, switches to the camera frame at the camera position.
            if (CurrentTabIndex == 0)
            {
                MoveIn(ShowWifiYPosition);
                ShowUIFrames(CurrentFrameIndex);
            }
            else if (CurrentTabIndex == 2)
            {
                CurrentFrameIndex = CurrentTabIndex = 0;
                MoveIn(ShowWifiYPosition);
                ShowUIFrames(CurrentFrameIndex);
            }
            else
            {
                CurrentFrameIndex = CurrentTabIndex = 1;
                MoveIn(ShowCameraYPosition);
                ShowUIFrames(CurrentFrameIndex);
            }
        }
    }

    void OnSegmentSelected(string fitler, object[] p)
    {
        BasePathSegmentNodeController seg = Messenger.ParseParam<BasePathSegmentNodeController>(p, 0);
        AddOpener(seg);

        // Used only as the fallback frame; RefreshShowHideSettings replaces it with 3 or 4
        // depending on how many nodes are selected.
        int showFrame = 4;
        // Segment opener is dropped when the selection is mixed or the segment is not selected.
        if (RefreshShowHideSettings(showFrame))
        {
            List<int> hideShow = new List<int>();
            hideShow.Add(3);
            ShowTabButtons(hideShow.ToArray());
            // Set so a later MoveIn colours the segment tab; the panel itself is not moved in
            // here.
            CurrentTabIndex = 3;
        }
        else
        {
            RemoveOpener(seg);
        }

    }

    void OnNodeselected(string filter, object[] p)
    {
        // Adds no opener, so a new selection keeps the panel open only if an earlier opener is
        // still selected.
        RefreshShowHideSettings();
    }

    void OnNodeDeselected(string filter, object[] p)
    {
        BaseNodeController nc = Messenger.ParseParam<BaseNodeController>(p, 0);
        // Removing the deselected node first stops it from keeping the panel open in the check
        // below.
        RemoveOpener(nc);
        RefreshShowHideSettings();      
    }

    bool RefreshShowHideSettings(int showFrame = 0)
    {
        //Are all nodes the same type
        var show = false;
        // Stops at Count - 1 to compare each node with the next; one or no node leaves show false.
        for(var i = 0; i <  BaseNodeController.MultiSelectList.Count - 1; i++)
        {
            // Any neighbouring mismatch marks the selection as mixed. For example, [Wifi, Wifi,
            // Camera] sets show at i = 1 and the panel closes.
            if (BaseNodeController.MultiSelectList[i].GetType() != BaseNodeController.MultiSelectList[i + 1].GetType())
                show = true;
        }

        if(!show)
        {
            //All nodes are identical - check multinode ui
            var frame = showFrame;
            //If theres more than one node selected, its a multinode situation
            var nodes = BaseNodeController.GetMultiSelectedNodes<BaseNodeController>();
            // Frame 3 is multinode, frame 4 a single path segment, else the requested frame.
            if (nodes.Count > 1)
                frame = 3;
            else if (nodes.Count == 1 && nodes[0] is BasePathSegmentNodeController)
                frame = 4;
            // Runs even when no opener remains, so the frame is swapped before the panel slides
            // out. Two segments give 3, one segment gives 4, and one wifi node gives the requested
            // frame.
            ShowUIFrames(frame);

            // Open stays only if a node that opened the panel is still selected.
            foreach (var openNode in Openers)
                if (BaseNodeController.MultiSelectList.Contains(openNode))
                    return true;
        }
        
        // CurrentFrameIndex keeps its last value here, so the next button toggle compares against
        // it.
        MoveOut();
        ShowTabButtons(null);
        SetTabColorOff();
        return false;
    }

    void ShowTabButtons(int[] tabsVisible)
    {
        // All tabs are hidden first, so the array passed in is the complete visible set, and null
        // leaves none.
        foreach (Image image in TabButtons)
            image.gameObject.SetActive(false);
        if(tabsVisible != null)
            foreach (int index in tabsVisible)
                TabButtons[index].gameObject.SetActive(true);
    }

    void HideUIFrames()
    {
        foreach(GameObject frame in UIFrames)
            frame.SetActive(false);
    }

    void ShowUIFrames(int index)
    {
        // Exactly one frame is left active, and its index is recorded for the toggle handlers.
        HideUIFrames();
        UIFrames[index].SetActive(true);
        CurrentFrameIndex = index;
    }

    public void OnVerticalMove()
    {        
        if(Open)
        {
            // Open on another frame switches to height. Open on height closes and resets the tab.
            // Closed opens on height.
            if(CurrentFrameIndex != 0)
            {
                SetTabColorOff();
                SetTabColorOn(0);
                ShowUIFrames(0);
                MoveIn(ShowHeightYPosition);
            }
            else
            {
                CurrentTabIndex = 0;
                MoveOut();              
            }
        }
        else
        {
            ShowUIFrames(0);
            MoveIn(ShowHeightYPosition);
        }
    }

    public void OnCameraSettings()
    {
        if(Open) {
            // Moves out first, then back in with the camera frame when another frame was shown, so
            // a second press only closes.
            MoveOut();
            // MoveOut clears Open, so MoveIn re-opens only when a different frame was showing;
            // pressing while on camera just closes.
            if (CurrentFrameIndex != 1)
            {
                ShowUIFrames(1);
                MoveIn(ShowCameraYPosition);
            }
        }
        else
        {
            ShowUIFrames(1);
            MoveIn(ShowCameraYPosition);
        }
    }

    public void OnWifiSettings()
    {
        if (Open)
        {
            // Same toggle pattern as OnVerticalMove, for the wifi frame and position.
            if (CurrentFrameIndex != 2)
            {
                SetTabColorOff();
                SetTabColorOn(2);
                ShowUIFrames(2);
                MoveIn(ShowWifiYPosition);
            }
            else
                MoveOut();
        }
        else
        {
            ShowUIFrames(2);
            MoveIn(ShowWifiYPosition);
        }
    }

    public void OnSegmentMove()
    {
        var frame = 0;
        var yPosition = ShowHeightYPosition;
        var nodes = BaseNodeController.GetMultiSelectedNodes<BasePathSegmentNodeController>();
        // More than one selected segment gives frame 3, exactly one gives frame 4, and both use
        // the taller position. None leaves the height frame at the height position.
        if (nodes.Count > 1)
        {
            frame = 3;
            yPosition = ShowDualHeightYPosition;
        }
        else if (nodes.Count == 1)
        {
            frame = 4;
            yPosition = ShowDualHeightYPosition;
        }

        if (Open)
        {
            // Either segment frame counts as this button's page, so pressing again closes the
            // panel.
            if (CurrentFrameIndex != 4 && CurrentFrameIndex != 3)
            {
                SetTabColorOff();
                CurrentTabIndex = 3;
                ShowUIFrames(frame);
                MoveIn(yPosition);
            }
            else
            {
                CurrentTabIndex = 0;
                MoveOut();
            }
        }
        else
        {
            CurrentTabIndex = 3;
            ShowUIFrames(frame);
            MoveIn(yPosition);
        }
    }

    void MoveIn(float position)
    {
        // Snapping rounds the tweened anchor to whole pixels.
        DOTweenModuleUI.DOAnchorPosY(Frame, position, StepTime, true);
        // Only the current tab is coloured and others are not cleared, so callers that switch tabs
        // call SetTabColorOff first.
        SetTabColorOn(CurrentTabIndex);
        Open = true;
    }

    void MoveOut()
    {
        DOTweenModuleUI.DOAnchorPosY(Frame, HideYPosition, StepTime, true);
        // Open drops immediately, and all tab colours reset so no tab stays highlighted while
        // hidden.
        Open = false;
        SetTabColorOff();
    }

    public void SetTabColorOff()
    {
        foreach (Image image in TabButtons)
            image.color = OffColor;
    }

    public void SetTabColorOn(int index)
    {
        // The index must lie within TabButtons; there is no range check before the array access.
        TabButtons[index].color = OnColor;
    }

}
