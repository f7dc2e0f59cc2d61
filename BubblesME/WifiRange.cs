/*
 * Edits the radius of a selected wifi node. WifiSelected binds RadiusSlider to the node's UniqueId
 * and opens the panel, and a WifiDeSelected for that same id closes it. SetControlValues messages
 * under WifiRange load the slider's range and value, converted from feet to meters when that unit
 * is active.
 */
using FendaTo.Framework;
using DraraVel.Eventing;
using UnityEngine;

public class WifiRange : BaseSettings
{
    [SerializeField] private SettingsControls.SettingsSlider RadiusSlider;

    public override void Init()
    {
        if (!IsInitialized) {
            Messenger.AddMessageListener(OnWifiSelected, "WifiSelected", string.Empty, string.Empty);
            Messenger.AddMessageListener(OnWifiDeSelected, "WifiDeSelected", string.Empty, string.Empty);
            Messenger.AddMessageListener(OnSetControlValues, "SetControlValues", "WifiRange", string.Empty);
            base.Init();
        }
    }

    //----------------------------------------
    private void OnWifiDeSelected(string eventFilter, object[] p)
    {
        var type = Messenger.ParseEventType(eventFilter);
        // Ignored unless it names the bound node; with no bound node nothing changes.
        if (bnc != null && type == bnc.UniqueId) {
            bnc = null;
            SettingsControl = 0;
            ShowSettings(false, type);
        }
    }

    //----------------------------------------
    private void OnWifiSelected(string eventFilter, object[] p)
    {
        bnc = Messenger.ParseParam<BaseNodeController>(p, 0);
        if (bnc != null) {
            if (RadiusSlider != null) {
                RadiusSlider.SetAffectedObject(bnc.UniqueId);
            }

            SettingsControl = Messenger.ParseParam<int>(p, 1);

            ShowSettings(true, bnc.UniqueId);
        }
    }

    //----------------------------------------
    private void OnSetControlValues(string eventFilter, object[] p)
    {
        // Parameter 0 is not read; 1 is the value, 2 the minimum and 3 the maximum.
        var value = Messenger.ParseParam<float>(p, 1);
        var sliderMin = Messenger.ParseParam<float>(p, 2);
        var sliderMax = Messenger.ParseParam<float>(p, 3);

        if (SettingsUseMeters) {
            // Toogle the unit type.
            MetersToggle.toggleObject.isOn = true;

            sliderMin = MathUtils.FeetToMeters(sliderMin);
            sliderMax = MathUtils.FeetToMeters(sliderMax);
            value = MathUtils.FeetToMeters(value);
        }
        SetRadiusParameters(sliderMin, sliderMax, value);
    }

    //----------------------------------------
    public void SetRadiusParameters(float min, float max, float value)
    {
        // The range goes in before the value, so the value is set against the new limits.
        if (RadiusSlider != null) {
            RadiusSlider.MinValue = min;
            RadiusSlider.MaxValue = max;
            RadiusSlider.Value = value;
        }
    }
}
