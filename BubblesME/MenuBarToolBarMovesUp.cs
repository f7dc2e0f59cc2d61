/*
 * Slides a toolbar frame up and down with DOTween and chooses which toolbar it shows. OpenTools
 * picks a per-mode toolbar from ToolModes by the mode number in the message and sizes the
 * background by that mode's button count. DynamicOpenTools builds a toolbar from the selected node
 * instead, and both do nothing unless BaseNodeController.MultiSelectList has entries. Every
 * opening first calls the parameterless CloseTools to reset all modes, and the Open flag lets the
 * frame slide up only on the first opening after a close message. SetToolbarOrientation rotates
 * every button by one Z angle and records the orientation.
 */
using FendaTo.Framework;
using Bubbles_ME;
using DG.Tweening;
using DynamicMenu;
using DraraVel.Eventing;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Per-mode data: ButtonCount indexes ToolbarSizeByButtonCount, CloseTools hides ButtonsOn and
/// shows ButtonsOff, and ButtonDelete is rotated along with the other buttons.
/// </summary>
[System.Serializable]
public class ToolMode
{
    [SerializeField] private MenuBar.toolMode Mode;
    public GameObject Toolbar;
    public int ButtonCount;
    public List<GameObject> ButtonsOn;
    public List<GameObject> ButtonsOff;
    public Button DynamicButton;
    public GameObject ButtonDelete;
}
public class MenuBarToolBarMovesUp : MyMonoBehaviour
{
    [SerializeField] private RectTransform ToolBarFrame;
    [SerializeField] private RectTransform ToolBarBackgroundRect;

    [SerializeField] private List<ToolMode> ToolModes;

    [SerializeField] private DynamicToolBar DynamicToolBar;

    /// <summary>
    /// Filled in Start under the keys ScaleEnabled, ScaleDisabled, RotateEnabled and
    /// RotateDisabled, then passed to DynamicToolBar.Initialize.
    /// </summary>
    Dictionary<string, Sprite> DefaultToolbarSprites = new Dictionary<string, Sprite>();
    [SerializeField] public Sprite DefaultScaleEnabledSprite;
    [SerializeField] public Sprite DefaultScaleDisabledSprite;
    [SerializeField] public Sprite DefaultRotateEnabledSprite;
    [SerializeField] public Sprite DefaultRotateDisabledSprite;

    /// <summary>
    /// Background widths indexed by button count, so the array needs at least ButtonCount + 1
    /// entries for every mode.
    /// </summary>
    [SerializeField] private float[] ToolbarSizeByButtonCount;

    [SerializeField] private RectTransform Shadow;

    [SerializeField] private float ShowYPosition;
    [SerializeField] private float StepTime;
    [SerializeField] private float HideYPosition;

    [SerializeField] private GameObject EditAnnotationOn;
    [SerializeField] private GameObject EditAnnotationOff;

    public MenuBar.lockState Orientation;
    private MenuBarController MenuController;

    void Start()
    {
        aja.AddMessageListener(OnDynamicOpenTools, "DynamicOpenTools");
        aja.AddMessageListener(OpenTools, "OpenTools");
        aja.AddMessageListener(CloseTools, "CloseTools");
        aja.AddMessageListener(SetToolbarOrientation, "SetToolbarOrientation");
        aja.AddMessageListener(OnCloseEditAnnotation, "CloseEditAnnotation");
        Orientation = MenuBar.lockState.HORIZONTAL;

        DefaultToolbarSprites["ScaleEnabled"] = DefaultScaleEnabledSprite;
        DefaultToolbarSprites["ScaleDisabled"] = DefaultScaleDisabledSprite;
        DefaultToolbarSprites["RotateEnabled"] = DefaultRotateEnabledSprite;
        DefaultToolbarSprites["RotateDisabled"] = DefaultRotateDisabledSprite;
    }

    /// <summary>
    /// True from an opening until a CloseTools message; an opening while it is true skips the
    /// slide-up.
    /// </summary>
    private bool Open = false;
    void OnDynamicOpenTools(string filter, object[] p)
    {
        if (BaseNodeController.MultiSelectList.Count > 0)
        {
            if (!Open)
            {
                OnShowUp();
            }
            Open = true;
            // The reset reactivates the background, so it is hidden again below for the dynamic
            // toolbar.
            CloseTools();

            BaseNodeController selectedNode = aja.ParseParam<BaseNodeController>(p, 0);

            DynamicToolBar.Initialize(selectedNode, DefaultToolbarSprites);

            MenuController = selectedNode.MenuController;

            DynamicToolBar.Toolbar.SetActive(true);

            ToolBarBackgroundRect.gameObject.SetActive(false);
            if (Shadow != null)
            {
                Shadow.gameObject.SetActive(false);
            }
        }
    }

    void OpenTools(string filter, object[] p)
    {
        if (BaseNodeController.MultiSelectList.Count > 0)
        {
            if (!Open)
            {
                OnShowUp();
            }
            Open = true;
            CloseTools();
            // The mode number is used directly as a ToolModes index, so the list must follow
            // toolMode's numeric order; for example, mode 2 opens ToolModes[2].
            var mode = (MenuBar.toolMode)aja.ParseParam<int>(p, 0);
            ToolModes[(int)mode].Toolbar.SetActive(true);
            var xSize = ToolbarSizeByButtonCount[ToolModes[(int)mode].ButtonCount];
            // Only the width changes; the background keeps its height.
            ToolBarBackgroundRect.sizeDelta = new Vector2(xSize, ToolBarBackgroundRect.sizeDelta.y);
            if (Shadow != null)
            {
                Shadow.gameObject.SetActive(false);
                // The shadow is shown only for OBJECT_COPY.
                if (mode == MenuBar.toolMode.OBJECT_COPY)
                {
                    Shadow.gameObject.SetActive(true);
                }
            }
        }
    }
    /// <summary>
    /// Message handler that slides the frame down and hides the dynamic toolbar. The per-mode
    /// toolbars stay as they are until the next opening resets them.
    /// </summary>
    void CloseTools(string filter, object[] p)
    {
        Open = false;
        OnHideDown();
        DynamicToolBar.Hide();
        ToolBarBackgroundRect.gameObject.SetActive(true);
    }
    void CloseTools()
    {
        foreach (var mode in ToolModes)
        {
            mode.Toolbar.SetActive(false);
            foreach (var b in mode.ButtonsOn)
            {
                b.SetActive(false);
            }
            foreach (var b in mode.ButtonsOff)
            {
                b.SetActive(true);
            }
        }
        if (Shadow != null)
        {
            Shadow.gameObject.SetActive(false);
        }
        DynamicToolBar.Hide();
        ToolBarBackgroundRect.gameObject.SetActive(true);
    }

    //----------------------------------------
    // Handle an incoming orientation change of the toolbar.
    void SetToolbarOrientation(string filter, object[] p)
    {
        var z = aja.ParseParam<float>(p, 0);
        foreach (var mode in ToolModes)
        {
            foreach (var g in mode.ButtonsOn)
            {
                FlipButton(g.transform, z);
            }
            foreach (var g in mode.ButtonsOff)
            {
                FlipButton(g.transform, z);
            }
            FlipButton(mode.ButtonDelete.transform, z);
        }
        // A zero or positive angle means horizontal: 0 gives HORIZONTAL and -90 gives VERTICAL.
        if (z >= 0)
        {
            Orientation = MenuBar.lockState.HORIZONTAL;
        }
        else
        {
            Orientation = MenuBar.lockState.VERTICAL;
        }
        DynamicToolBar.FlipButtons(z);
    }

    //----------------------------------------
    void FlipButton(Transform t, float z)
    {
        // Only Z is replaced; X and Y keep their current local angles.
        t.localEulerAngles = new Vector3(t.localEulerAngles.x, t.localEulerAngles.y, z);
    }

    public void OrientShadow(bool left)
    {
        if (Shadow != null)
        {
            // Left restores the identity rotation; otherwise the shadow gets a rotation about its
            // Y axis that turns it to face the other way.
            if (left)
            {
                Shadow.localRotation = Quaternion.identity;
            }
            else
            {
                Shadow.localRotation = new Quaternion(0, 180, 0, 0);
            }
        }
    }

    void OnShowUp()
    {
        // DOTween moves only local Y to ShowYPosition over StepTime seconds, and the true argument
        // snaps it to whole numbers.
        ToolBarFrame.DOLocalMoveY(ShowYPosition, StepTime, true);
    }

    void OnHideDown()
    {
        ToolBarFrame.DOLocalMoveY(HideYPosition, StepTime, true);
    }

    private void OnCloseEditAnnotation(string filter, object[] p)
    {
        EditAnnotationOn.SetActive(false);
        EditAnnotationOff.SetActive(true);
    }
}
