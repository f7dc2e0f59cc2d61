/*
 * Settings panel for the selected Wi-Fi node. WifiSelected binds the radius slider and altitude
 * field to the node, stores its control bitmask and resizes the panel. SetHeightControlValues
 * messages tagged Wifi then fill in ranges and values, converted from feet to meters when the
 * panel uses meters. WifiDeSelected closes the panel only for the node currently shown.
 */
using SettingsControls;
using FendaTo.Framework;
using UnityEngine;

public class WifiSettings : BaseSettings
{
    /// <summary>
    /// Bit flags, so both controls combine: Altitude | Radius = 3.
    /// </summary>
    public enum WifiSettingsControl
    {
        None = 0,
        Altitude = 1 << 0,
        Radius = 1 << 1,
    }

    [SerializeField] SettingsSlider RadiusSlider;
    [SerializeField] SettingsValue AltitudeValue;

    public override void Init()
    {
        if (IsInitialized)
            return;

        Messenger.AddMessageListener(OnWifiSelected, "WifiSelected");
        Messenger.AddMessageListener(OnWifiDeSelected, "WifiDeSelected");
        Messenger.AddMessageListener(OnSetControlValues, "SetHeightControlValues", "Wifi");
        base.Init();
    }

    void OnWifiDeSelected(string eventFilter, object[] p)
    {
        string instance = Messenger.ParseEventType(eventFilter);
        // Deselection of any other node is ignored; for example, after selecting B, a late
        // deselect from A leaves B's panel open.
        if (bnc != null && instance == bnc.UniqueId)
        {
            bnc = null;

            // Zero hides both controls and shrinks the panel to 300.
            SettingsControl = 0;
            SetControls();
            ShowSettings(false, instance);
        }
    }

    void OnWifiSelected(string eventFilter, object[] p)
    {

        bnc = Messenger.ParseParam<BaseNodeController>(p, 0);
        if (bnc != null)
        {
            if (RadiusSlider != null)
            {
                RadiusSlider.SetAffectedObject(bnc.UniqueId);
            }
            if (AltitudeValue != null)
            {
                AltitudeValue.SetAffectedObject(bnc.UniqueId);
            }

            // The second parameter is the bitmask the controller built from its CanAdjust flags.
            SettingsControl = Messenger.ParseParam<int>(p, 1);
            SetControls();
            ShowSettings(true, bnc.UniqueId);
        }
    }

    void SetControls()
    {
        // Height is 300 plus 100 per visible control: 500 with both, 400 with one.
        int size = 300;
        AltitudeValue.gameObject.SetActive((SettingsControl & ((int)WifiSettingsControl.Altitude)) > 0);
        if ((SettingsControl & ((int)WifiSettingsControl.Altitude)) > 0)
            size += 100;

        RadiusSlider.gameObject.SetActive((SettingsControl & ((int)WifiSettingsControl.Radius)) > 0);
        if ((SettingsControl & ((int)WifiSettingsControl.Radius)) > 0)
            size += 100;

        if (rectTransform != null)
        {
            var newSize = rectTransform.sizeDelta;
            newSize.y = size;
            rectTransform.sizeDelta = newSize;
        }
    }

    void OnSetControlValues(string eventFilter, object[] p)
    {
        WifiSettingsControl c = Messenger.ParseParam<WifiSettingsControl>(p, 0);

        // Parameters arrive as control, value, min, max, in feet.
        var val = Messenger.ParseParam<float>(p, 1);
        var min = Messenger.ParseParam<float>(p, 2);
        var max = Messenger.ParseParam<float>(p, 3);

        if (SettingsUseMeters)
        {
            // Forces the meters toggle on so the shown unit matches the converted numbers.
            MetersToggle.toggleObject.isOn = true;

            min = MathUtils.FeetToMeters(min);
            max = MathUtils.FeetToMeters(max);
            val = MathUtils.FeetToMeters(val);
        }

        // Only a single-flag control is handled; a combined value matches neither case and is
        // dropped.
        switch (c)
        {
            case WifiSettingsControl.Altitude:
                SetAltitudeParameters(min, max, val);
                break;
            case WifiSettingsControl.Radius:
                SetRadiusParameters(min, max, val);
                break;
        }
    }

    /// <summary>
    /// altitude is now height
    /// </summary>
    /// <param name="min"></param>
    /// <param name="max"></param>
    /// <param name="value"></param>
    public void SetAltitudeParameters(float min, float max, float value)
    {
        // Does nothing when AltitudeValue is unassigned; otherwise the bounds are written before
        // the value.
        if (AltitudeValue != null)
        {
            AltitudeValue.MinValue = min;
            AltitudeValue.MaxValue = max;
            AltitudeValue.Value = value;
        }
    }

    public void SetRadiusParameters(float min, float max, float value)
    {
        if (RadiusSlider != null)
        {
            RadiusSlider.MinValue = min;
            RadiusSlider.MaxValue = max;
            RadiusSlider.Value = value;
        }
    }
}
