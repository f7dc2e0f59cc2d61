/*
 * Drives a camera settings panel through the messenger. A CameraSelected message binds every
 * assigned slider to the selected node's UniqueId and opens the panel, and a CameraDeSelected
 * message for that same id closes it. SetControlValues messages push a range and a current value
 * into one control, but only altitude and focal length get meter-converted values when
 * SettingsUseMeters is set. The aspect and auto-exposure handlers send their changes back out as
 * CameraAspectChanged and CameraEnableExposureSettingsChanged messages. Init must run before any
 * of these messages can reach the handlers.
 */
using System;
using FendaTo.Framework;
using DG.Tweening;
using DraraVel.Eventing;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// bnc, SettingsControl, ShowSettings, SettingsUseMeters and MetersToggle come from BaseSettings.
/// The message handlers and Set methods skip any serialized control left unassigned.
/// </summary>
public class CameraViewSettings : BaseSettings
{
    [SerializeField]
    private Slider AspectRatioSlider;
    [SerializeField]
    private SettingsControls.SettingsSlider FOVSlider;
    [SerializeField]
    private SettingsControls.SettingsSlider FocusSlider;
    [SerializeField]
    private Toggle AutoExposureToggle;
    [SerializeField]
    private SettingsControls.SettingsSlider ApertureSlider;
    [SerializeField]
    private SettingsControls.SettingsSlider FocalLengthSlider;
    [SerializeField]
    private SettingsControls.SettingsSlider AltitudeSlider;
    [SerializeField]
    private SettingsControls.SettingsSlider PitchSlider;
    [SerializeField]
    private SettingsControls.SettingsSlider SpeedSlider;
    [SerializeField]
    private SettingsControls.SettingsSlider CeilingHeightSlider;
    /// <summary>
    /// Label that AspectSliderChanged fills with text of the form "N:1".
    /// </summary>
    [SerializeField] private TextMeshProUGUI aspectValue;
    [SerializeField]
    private SettingsControls.SettingsValue AltitudeValue;

    /// <summary>
    /// Values are distinct powers of two except Altitude2, which shares 512 with CeilingHeight, so
    /// 512 lands in the CeilingHeight case. A combined value such as 3 matches no case in
    /// OnSetControlValues and changes nothing.
    /// </summary>
    public enum CameraSettingsControl
    {
        None = 0,
        Altitude = 1,
        Aperture = 2,
        AspectRatio = 4,
        AutoExposure = 8,
        FocalLength = 16,
        Focus = 32,
        FOV = 64,
        Pitch = 128,
        Speed = 256,
        CeilingHeight = 512,
        Altitude2 = 512
    }

    public override void Init()
    {
        // Listeners are added only while IsInitialized is false, and base.Init runs after them
        // inside the same branch. Once IsInitialized is true, a call registers nothing.
        if (!IsInitialized) {
            Messenger.AddMessageListener(OnCameraSelected, "CameraSelected", string.Empty, string.Empty);
            Messenger.AddMessageListener(OnCameraDeSelected, "CameraDeSelected", string.Empty, string.Empty);
            Messenger.AddMessageListener(OnSetControlValues, "SetControlValues", "Camera", string.Empty);
            base.Init();
        }
    }

    //----------------------------------------
    private void OnCameraDeSelected(string eventFilter, object[] p)
    {
        // The event's type part must equal the bound camera's UniqueId, so deselecting another
        // camera leaves this panel alone. With no bound camera nothing happens.
        var type = Messenger.ParseEventType(eventFilter);
        if (bnc != null && type == bnc.UniqueId) {
            bnc = null;
            SettingsControl = 0;
            ShowSettings(false, type);
        }
    }

    //----------------------------------------
    private void OnCameraSelected(string eventFilter, object[] p)
    {
        // Parameter 0 is the node. A null node still clears bnc, but the controls and the panel
        // are left as they were.
        bnc = Messenger.ParseParam<BaseNodeController>(p, 0);
        if (bnc != null) {
            if (FOVSlider != null)
                FOVSlider.SetAffectedObject(bnc.UniqueId);
            if (FocusSlider != null)
                FocusSlider.SetAffectedObject(bnc.UniqueId);
            if (ApertureSlider != null)
                ApertureSlider.SetAffectedObject(bnc.UniqueId);
            if (FocalLengthSlider != null)
                FocalLengthSlider.SetAffectedObject(bnc.UniqueId);

            if (AltitudeSlider != null)
                AltitudeSlider.SetAffectedObject(bnc.UniqueId);

            if (AltitudeValue != null)
                AltitudeValue.SetAffectedObject(bnc.UniqueId);

            if (PitchSlider != null)
                PitchSlider.SetAffectedObject(bnc.UniqueId);
            if (SpeedSlider != null)
                SpeedSlider.SetAffectedObject(bnc.UniqueId);
            if (CeilingHeightSlider != null)
                CeilingHeightSlider.SetAffectedObject(bnc.UniqueId);

            // Parameter 1 is stored as SettingsControl before the panel is shown for this node's
            // id.
            SettingsControl = Messenger.ParseParam<int>(p, 1);

            ShowSettings(true, bnc.UniqueId);
        }
    }

    //----------------------------------------
    private void OnSetControlValues(string eventFilter, object[] p)
    {
        // Message layout: parameter 0 is the control, 1 the current value, 2 the minimum and 3 the
        // maximum.
        var control = Messenger.ParseParam<CameraSettingsControl>(p, 0);
        var value1 = Messenger.ParseParam<float>(p, 1);
        var value2 = Messenger.ParseParam<float>(p, 2);
        var value3 = Messenger.ParseParam<float>(p, 3);

        //----------------------------------------
        var val = value1;
        // val, cvmin and cvmax start as the raw numbers and are replaced below by meter
        // conversions when SettingsUseMeters is set.
        var cvmax = value3;
        var cvmin = value2;

        //----------------------------------------
        if (SettingsUseMeters) {
            // Toggle the unit type.
            MetersToggle.toggleObject.isOn = true;

            // The incoming numbers are treated as feet, and the converted copies feed only the
            // Altitude and FocalLength cases.
            cvmin = MathUtils.FeetToMeters(value2);
            cvmax = MathUtils.FeetToMeters(value3);
            val = MathUtils.FeetToMeters(value1);
        }

        // A control matching no case, None included, leaves every control untouched.
        switch (control) {
            case CameraSettingsControl.Altitude:
                SetAltitudeParameters(cvmin, cvmax, val);
                break;
            case CameraSettingsControl.Aperture:
                SetApertureParameters(value2, value3, value1);
                break;
            case CameraSettingsControl.AspectRatio:
                SetAspectRatioParameters(value2, value3, value1);
                break;
            case CameraSettingsControl.AutoExposure:
                // Any nonzero value1 counts as true: 1.0 makes the toggle interactable and 0.0
                // locks it.
                SetAutoExposureParameters(value1 != 0);
                break;
            case CameraSettingsControl.FocalLength:
                SetFocalLengthParameters(cvmin, cvmax, val);
                break;
            case CameraSettingsControl.Focus:
                SetFocusParameters(value2, value3, value1);
                break;
            case CameraSettingsControl.FOV:
                SetFOVParameters(value2, value3, value1);
                break;
            case CameraSettingsControl.Pitch:
                SetPitchParameters(value2, value3, value1);
                break;
            case CameraSettingsControl.Speed:
                SetSpeedParameters(value2, value3, value1);
                break;
            case CameraSettingsControl.CeilingHeight:
                SetCeilingHeightParameters(value2, value3, value1);
                break;
        }
    }

    //----------------------------------------
    private TextMeshProUGUI GetControlParameterText(Transform control, string controlParam)
    {
        // Transform.Find looks up a child by name or slash path. The result is null when control
        // is null, the child is absent, or the child has no TextMeshProUGUI.
        TextMeshProUGUI result = null;

        if (control != null) {
            var param = control.Find(controlParam);
            if (param != null) {
                result = param.GetComponent<TextMeshProUGUI>();
            }
        }

        return result;
    }

    //----------------------------------------
    //  Public methods for external control.
    //----------------------------------------
    public void SetAltitudeParameters(float min, float max, float value)
    {
        // The range is written before Value so the value is judged against the new limits. The
        // altitude slider and the altitude readout receive the same three numbers.
        if (AltitudeSlider != null) {
            AltitudeSlider.MinValue = min;
            AltitudeSlider.MaxValue = max;
            AltitudeSlider.Value = value;
        }

        if (AltitudeValue != null) {
            AltitudeValue.MinValue = min;
            AltitudeValue.MaxValue = max;
            AltitudeValue.Value = value;
        }
    }

    //----------------------------------------
    public void SetApertureParameters(float min, float max, float value)
    {
        if (ApertureSlider != null) {
            ApertureSlider.MinValue = min;
            ApertureSlider.MaxValue = max;
            ApertureSlider.Value = value;
        }
    }

    //----------------------------------------
    public void SetAspectRatioParameters(float min, float max, float value)
    {
        // A Unity Slider clamps value into minValue..maxValue, so setting the range first keeps
        // the new value from being clipped by the old range.
        if (AspectRatioSlider != null) {
            AspectRatioSlider.minValue = min;
            AspectRatioSlider.maxValue = max;
            AspectRatioSlider.value = value;
        }
    }

    //----------------------------------------
    public void SetAutoExposureParameters(bool value)
    {
        // Only interactable changes here; the toggle's isOn state is left as it is.
        if (AutoExposureToggle != null) {
            AutoExposureToggle.interactable = value;
        }
    }

    //----------------------------------------
    public void SetFocalLengthParameters(float min, float max, float value)
    {
        if (FocalLengthSlider != null) {
            FocalLengthSlider.MinValue = min;
            FocalLengthSlider.MaxValue = max;
            FocalLengthSlider.Value = value;
        }
    }

    //----------------------------------------
    public void SetFocusParameters(float min, float max, float value)
    {
        if (FocusSlider != null) {
            FocusSlider.MinValue = min;
            FocusSlider.MaxValue = max;
            FocusSlider.Value = value;
        }
    }

    //----------------------------------------
    public void SetFOVParameters(float min, float max, float value)
    {
        if (FOVSlider != null) {
            FOVSlider.MinValue = min;
            FOVSlider.MaxValue = max;
            FOVSlider.Value = value;
        }
    }

    //----------------------------------------
    public void SetCeilingHeightParameters(float min, float max, float value)
    {
        if (CeilingHeightSlider != null) {
            CeilingHeightSlider.MinValue = min;
            CeilingHeightSlider.MaxValue = max;
            CeilingHeightSlider.Value = value;
        }
    }

    //----------------------------------------
    public void SetPitchParameters(float min, float max, float value)
    {
        if (PitchSlider != null) {
            PitchSlider.MinValue = min;
            PitchSlider.MaxValue = max;
            PitchSlider.Value = value;
        }
    }

    //----------------------------------------
    public void SetSpeedParameters(float min, float max, float value)
    {
        if (SpeedSlider != null) {
            SpeedSlider.MinValue = min;
            SpeedSlider.MaxValue = max;
            SpeedSlider.Value = value;
        }
    }

    public void AspectSliderChanged(float value)
    {
        // Divides by the screen's width-to-height ratio. On a 1920x1080 screen a slider value of
        // 3.5556 becomes about 2.0, shown as "2:1" after rounding to two places. The message
        // carries that divided value.
        value /= (float)Screen.width / Screen.height;
        aspectValue.text = Math.Round(value, 2) + ":1";
        Messenger.SendMessageImmediate("CameraAspectChanged", value);
    }

    public void ToggleExposureSettings(bool on)
    {
        // With auto exposure on, the aperture and focal length sliders are locked, and the same
        // flag is broadcast.
        ApertureSlider.Interactable = !on;
        FocalLengthSlider.Interactable = !on;
        Messenger.SendMessageImmediate("CameraEnableExposureSettingsChanged", on);
    }
}
