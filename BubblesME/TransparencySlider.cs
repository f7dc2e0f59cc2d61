/*
 * Controls the asset transparency slider, which exists as a vertical and a horizontal instance
 * that reference each other, with only one shown at a time. The on/off state and the last slider
 * value are static, so both instances share them and switching between the two keeps the setting.
 * Turning transparency on or off sends SetAlpha to Assets with the current value and a flag that
 * is true only when off; moving the slider resends the value while transparency is on. Orientation
 * is rechecked whenever the orientation changes or the menu bar moves.
 */
using Bubbles;
using DraraVel;
using UnityEngine;
using UnityEngine.UI;

public class TransparencySlider : ODD_Behaviour
{
    public enum Orientation
    {
        vertical,
        horizontal,
    }
    
    [SerializeField] private RectTransform ExpandButton;
    [SerializeField] private RectTransform CollapseButton;
    [SerializeField] private RectTransform ToggleOnButton;
    [SerializeField] private RectTransform ToggleOffButton;
    [SerializeField] private GameObject Background;
    [SerializeField] private GameObject CollapsedBackground;
    [SerializeField] private Slider Slider;
    [SerializeField] private GameObject SliderParent;
    [SerializeField] private TransparencySlider HorizontalSlider;
    [SerializeField] private TransparencySlider VerticalSlider;

    public static bool TransparencyEnabled;
    public static float SliderValue { get; set; }

    protected Orientation SliderOrientation;
    private bool Active;
    

    protected override void SystemInitComplete()
    {
        base.SystemInitComplete();

        // Resets to collapsed and off once system init is complete, before the listeners are
        // added.
        ResetSlider();

        Messenger.AddMessageListener(OnOrientationChange, "ORIENTATION_CHANGE");
        Messenger.AddMessageListener(OnMenuBarMove, "MenuBarMove");
    }

    public void ResetSlider()
    {
        // Seeds the shared value from this slider's current position.
        SliderValue = Slider.value;
        
        int orientationIndex = (int)BubblesAppManager.GetOrientationIndex();
        Orientation newOrientation = (Orientation) orientationIndex; 
        SetOrientation(newOrientation);
        Collapse();
        
        //Reset state to Off
        EnableTransparency(false);
    }

    protected void EnableTransparency(bool enable)
    {
        TransparencyEnabled = enable;
        SetTransparencyEnabled(TransparencyEnabled);
    }

    public void SetTransparencyEnabled(bool enabled)
    {
        ToggleOnButton.gameObject.SetActive(enabled);
        ToggleOffButton.gameObject.SetActive(!enabled);
        Messenger.SendMessage("SetAlpha", "Assets", SliderValue, !enabled);
    }

    private void OnMenuBarMove(string eventFilter, object[] p)
    {
        // A destroyed Unity object compares equal to null, so a listener that still fires after
        // destruction returns early.
        if (this == null)
        {
            return;
        }
        SetOrientation(SliderOrientation);
    }

    private void OnOrientationChange(string eventFilter, object[] eventParams)
    {
        if (this == null)
        {
            return;
        }
        
        int orientationIndex = (int)BubblesAppManager.GetOrientationIndex();
        
        Orientation newOrientation = (Orientation) orientationIndex; 
        SetOrientation(newOrientation);
    }

    public void Expand()
    {
        Slider.gameObject.SetActive(true);
        ExpandButton.gameObject.SetActive(false);
        CollapseButton.gameObject.SetActive(true);
        Background.SetActive(true);
        CollapsedBackground.SetActive(false);
        
        var localPosition = ExpandButton.localPosition;
        // Expanded, the toggle buttons sit 184 units above the expand button; collapsed, they sit
        // 22.4 units above it.
        localPosition.y += 184;

        ToggleOnButton.localPosition = localPosition;
        ToggleOffButton.localPosition = localPosition;
    }

    public void Collapse()
    {
        Slider.gameObject.SetActive(false);
        ExpandButton.gameObject.SetActive(true);
        CollapseButton.gameObject.SetActive(false);
        Background.SetActive(false);
        CollapsedBackground.SetActive(true);
        
        var localPosition = ExpandButton.localPosition;
        localPosition.y += 22.4f;

        ToggleOnButton.localPosition = localPosition;
        ToggleOffButton.localPosition = localPosition;
    }

    public void SetTransparencyLevel()
    {
        // The value is stored even while transparency is off, so enabling it later picks up the
        // value; SetAlpha is only sent while transparency is on and this instance is the active
        // one.
        SliderValue = Slider.value;
        //make sure not only enabled but visible (on)
        if (TransparencyEnabled && Active)
        {
            Messenger.SendMessage("SetAlpha", "Assets", SliderValue);
        }
    }

    public void SetSliderActive(bool active = true)
    {
        // Active is always recorded, but the buttons, slider value and collapse are only refreshed
        // when the requested state differs from the GameObject's own.
        Active = active;
        bool wasActive = gameObject.activeSelf;
        if (active != wasActive)
        {
            if (active)
            {
                SetTransparencyEnabled(TransparencyEnabled);
                Slider.value = SliderValue;
            }
            Collapse();
            gameObject.SetActive(active);
        }
    }

    public void SetOrientation(Orientation newOrientation)
    {
        // The menu bar's safe area decides the layout: LEFT uses the horizontal slider, and
        // anything else uses the vertical one.
        if (Bubbles_ME.MenuBar.safeState == Bubbles_ME.MenuBar.safeArea.LEFT)
        {
            VerticalSlider.SetSliderActive(false);
            HorizontalSlider.SetSliderActive(true);
            SliderOrientation = Orientation.horizontal;
            return;
        }
        
        VerticalSlider.SetSliderActive(true);
        HorizontalSlider.SetSliderActive(false);
        SliderOrientation = Orientation.vertical;
    }
}
