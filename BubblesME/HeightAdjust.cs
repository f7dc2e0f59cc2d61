/*
 * Shows one height control for a selected wifi, camera, jumbotron or sensor node, with a single
 * select handler and a single deselect handler shared by all of them. Selection binds the readout
 * to the node's UniqueId and opens the panel, and a deselection whose event type equals the bound
 * id closes it. SetHeightControlValues messages under four filters supply a value and a range,
 * converted from feet when meters are active. Camera selection also reaches CameraViewSettings, so
 * both panels answer the same messages.
 */
using FendaTo.Framework;
using DraraVel.Eventing;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HeightAdjust : BaseSettings
{
    [SerializeField]
    protected SettingsControls.SettingsValue AltitudeValue;

    //----------------------------------------
    public override void Init()
    {
        // Thirteen registrations share three handlers, and none of them runs again once
        // IsInitialized is true.
        if (!IsInitialized) {
            Messenger.AddMessageListener(OnWifiSelected, "WifiSelected", string.Empty, string.Empty);
            Messenger.AddMessageListener(OnWifiSelected, "WifiSelectedHeightOnly", string.Empty, string.Empty);
            Messenger.AddMessageListener(OnWifiSelected, "CameraSelected", string.Empty, string.Empty);
            Messenger.AddMessageListener(OnWifiSelected, "JumboTronSelected", string.Empty, string.Empty);
            Messenger.AddMessageListener(OnWifiSelected, "SensorSelected", string.Empty, string.Empty);
            Messenger.AddMessageListener(OnWifiDeSelected, "WifiDeSelected", string.Empty, string.Empty);
            Messenger.AddMessageListener(OnWifiDeSelected, "CameraDeSelected", string.Empty, string.Empty);
            Messenger.AddMessageListener(OnWifiDeSelected, "JumboTronDeSelected", string.Empty, string.Empty);
            Messenger.AddMessageListener(OnWifiDeSelected, "SensorDeSelected", string.Empty, string.Empty);
            Messenger.AddMessageListener(OnSetControlValues, "SetHeightControlValues", "Wifi", string.Empty);
            Messenger.AddMessageListener(OnSetControlValues, "SetHeightControlValues", "Camera", string.Empty);
            Messenger.AddMessageListener(OnSetControlValues, "SetHeightControlValues", "JumboTron", string.Empty);
            Messenger.AddMessageListener(OnSetControlValues, "SetHeightControlValues", "Sensor", string.Empty);
            base.Init();
        }
    }

    //----------------------------------------
    private void OnWifiDeSelected(string eventFilter, object[] p)
    {
        var type = Messenger.ParseEventType(eventFilter);
        // Because every node kind shares this handler, any deselection whose type matches the
        // bound id closes the panel, whichever message brought it.
        if (bnc != null && type == bnc.UniqueId) {
            bnc = null;
            SettingsControl = 0;
            ShowSettings(false, type);
        }
    }

    //----------------------------------------
    private void OnWifiSelected(string eventFilter, object[] p)
    {
        // Parameter 0 is the node and 1 the control int. A null node clears bnc and leaves the
        // panel unchanged.
        bnc = Messenger.ParseParam<BaseNodeController>(p, 0);
        if (bnc != null) {
            if (AltitudeValue != null) {
                AltitudeValue.SetAffectedObject(bnc.UniqueId);
            }

            SettingsControl = Messenger.ParseParam<int>(p, 1);

            ShowSettings(true, bnc.UniqueId);
        }
    }

    //----------------------------------------
    private void OnSetControlValues(string eventFilter, object[] p)
    {
        // Parameter 0 is not read; 1 is the value, 2 the minimum and 3 the maximum, all in feet
        // until converted.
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
        SetAltitudeParameters(sliderMin, sliderMax, value);
    }

    //----------------------------------------
    public void SetAltitudeParameters(float min, float max, float value)
    {
        // The range goes in before the value so the value is set against the new limits.
        if (AltitudeValue != null) {
            AltitudeValue.MinValue = min;
            AltitudeValue.MaxValue = max;
            AltitudeValue.Value = value;
        }
    }
}
