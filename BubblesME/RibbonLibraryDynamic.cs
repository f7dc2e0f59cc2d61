/*
 * Builds a ribbon of toggles from the "RibbonLibrary" JSON resource. It picks the "Personal"
 * library for personal workspaces and "Pro" otherwise, and Pro also adds the workspace's custom
 * entries. Each entry names a prefab resource that is instantiated under Content and joined to one
 * ToggleGroup. The frame height is sized from the toggle count. OnSlide flips between the
 * minimized and maximized width, position and button rotation. OnEnterFrame and OnExitFrame switch
 * PopupManager input flags while the pointer is over the frame.
 */
using Newtonsoft.Json;
using RestIntegration;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Bubbles.Helpers;
using FendaTo.Framework;

public class RibbonLibraryDynamic : MonoBehaviour
{
    [SerializeField]
    Transform Content;
    [SerializeField]
    RectTransform FrameRect;
    [SerializeField]
    ToggleGroup ToggleGroup;
    [SerializeField]
    float MinRibbonToggleHeight;
    [SerializeField]
    float MaxRibbonToggleHeight;
    [SerializeField]
    int MaxButtons;
    [SerializeField]
    float RibbonToggleHeight;
    [SerializeField]
    GameObject MaximizedTitle;
    [SerializeField]
    float MaximizedWidth;
    [SerializeField]
    float MaximizedXPos;
    [SerializeField]
    GameObject MinimizedTitle;
    [SerializeField]
    float MinimizedWidth;
    [SerializeField]
    float MinimizedXPos;
    [SerializeField]
    float StepTime;
    [SerializeField]
    RectTransform ExpandButton;

    RibbonLibraryModes LibrariesByMode;

    bool Expanded;

    // Start is called before the first frame update
    void Start()
    {
        // Expanded must match the real layout, because OnSlide treats it as the state to leave.
        Expanded = true;
        MaximizedTitle.SetActive(Expanded);
        MinimizedTitle.SetActive(!Expanded);

        TextAsset json = Resources.Load<TextAsset>("RibbonLibrary");

        LibrariesByMode = JsonConvert.DeserializeObject<RibbonLibraryModes>(json.text);

        if(UserData.CurrentWorkspaceNode.type == "Personal")
        {
            InitLibary(LibrariesByMode.Libraries["Personal"]);
        }
        else
        {
            InitLibary(LibrariesByMode.Libraries["Pro"]);
            // A null custom list is skipped, and custom toggles do not affect the frame height.
            List<string> list = UserData.GetCustomLibraries(UserData.CurrentWorkspaceNode.id);
            if(list != null)
            {
                foreach (var item in list)
                {
                    Instantiate(Resources.Load<GameObject>(item), Content).GetComponent<Toggle>().group = ToggleGroup;
                }
            }    
        }
    }

    void InitLibary(RibbonLibrary library)
    {
        // This overwrites the serialized MaxRibbonToggleHeight. For example, with Min 40, step 30
        // and 5 toggles before scroll, the cap is 190. Three toggles give 40 + 30 × 2 = 100, which
        // is under the cap, so the height is 100.
        MaxRibbonToggleHeight = MinRibbonToggleHeight + RibbonToggleHeight * library.MaxToggleBeforeScroll;
        float values = MinRibbonToggleHeight + RibbonToggleHeight * (library.LibraryToggles.Count - 1);
        FrameRect.sizeDelta = new Vector2(FrameRect.rect.width, values < MaxRibbonToggleHeight ? values : MaxRibbonToggleHeight);

        foreach (var item in library.LibraryToggles)
        {
            Instantiate(Resources.Load<GameObject>(item.Name), Content).GetComponent<Toggle>().group = ToggleGroup;
        }
    }

    public void OnSlide()
    {
        float unscaledRectWidth = FrameRect.rect.x;

        if (Expanded)
        {
            // On tablets the frame keeps its X position and only the width changes.
            if (!DeviceHelper.IsDeviceTablet())
                FrameRect.DOLocalMoveX(MinimizedXPos, StepTime, true);

            // Only the width changes. For example, going from 300 to a minimized 60 gives -240.
            // With pivot 0.5, offsetMin.x rises by 120 and offsetMax.x falls by 120, so the pivot
            // stays in place. The resize is immediate, not tweened.
            Vector2 vector = new Vector2(MinimizedWidth, FrameRect.rect.height) - FrameRect.rect.size;

            FrameRect.offsetMin -= new Vector2(vector.x * FrameRect.pivot.x, 0);
            FrameRect.offsetMax += new Vector2(vector.x * (1 - FrameRect.pivot.x), 0);
            // The button rests at 0 degrees when collapsed and 180 degrees when expanded.
            ExpandButton.DORotate(new Vector3(0, 0, 0), StepTime);
        }
        else
        {
            if (!DeviceHelper.IsDeviceTablet())
                FrameRect.DOLocalMoveX(MaximizedXPos, StepTime, true);

            Vector2 vector = new Vector2(MaximizedWidth, FrameRect.rect.height) - FrameRect.rect.size;

            FrameRect.offsetMin -= new Vector2(vector.x * FrameRect.pivot.x, 0);
            FrameRect.offsetMax += new Vector2(vector.x * (1 - FrameRect.pivot.x), 0);
            ExpandButton.DORotate(new Vector3(0, 0, 180), StepTime);
        }

        // The flag flips after the layout changes.
        Expanded = !Expanded;
        MaximizedTitle.SetActive(Expanded);
        MinimizedTitle.SetActive(!Expanded);
    }

    public void OnEnterFrame()
    {
        PopupManager.NoMouseZoom = true;
        PopupManager.AllowInputOverUI = false;
    }

    public void OnExitFrame()
    {
        PopupManager.NoMouseZoom = false;
        // Input over UI is restored from PropertiesEnabled rather than simply set to true.
        PopupManager.AllowInputOverUI = PopupManager.PropertiesEnabled;
    }

}
