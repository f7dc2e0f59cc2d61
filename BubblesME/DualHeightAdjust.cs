/*
 * Edits the two edge heights of a selected path segment. SegmentSelected binds both height
 * readouts to the segment and turns the sync toggle on when both edges share the same y.
 * SetHeightControlValues from the current requester then loads a shared range and the two heights,
 * converted to meters when that unit is set. While synced, the first readout carries the second as
 * its slave, and the slave buttons and input fields are hidden and locked. Init must run before
 * ToggleSyncHeightValues, which indexes the image array that Init builds.
 */
using FendaTo.Framework;
using DraraVel.Eventing;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DualHeightAdjust : BaseSettings
{
    [SerializeField]
    protected SettingsControls.SettingsValue AltitudeValue;
    [SerializeField]
    private SettingsControls.SettingsValue Altitude2Value;
    [SerializeField]
    private Button[] SlaveButtons;
    [SerializeField]
    private TMP_InputField[] SlaveInputControls;
    /// <summary>
    /// Built in Init with one entry per SlaveInputControls element at the same index. An entry is
    /// null when its field has no Image.
    /// </summary>
    private Image[] SlaveControlImages;
    [SerializeField]
    private Toggle SyncToggle;

    /// <summary>
    /// True while the segment's left and right edges have equal y; it keeps the sync toggle
    /// switched on.
    /// </summary>
    private bool ForceSync;

    //----------------------------------------
    public override void Init()
    {
        if (!IsInitialized) {
            Messenger.AddMessageListener(OnSegmentSelected, "SegmentSelected", string.Empty, string.Empty);
            Messenger.AddMessageListener(OnSetControlValues, "SetHeightControlValues", "Segment", string.Empty);
            base.Init();

            SlaveControlImages = new Image[SlaveInputControls.Length];
            for (int i = 0; i < SlaveInputControls.Length; ++i) {
                SlaveControlImages[i] = SlaveInputControls[i].GetComponent<Image>();
            }
        }
    }

    //----------------------------------------
    private void OnSegmentSelected(string eventFilter, object[] p)
    {
        bnc = Messenger.ParseParam<BasePathSegmentNodeController>(p, 0);
        if (bnc != null) {
            if (AltitudeValue != null) {
                AltitudeValue.SetAffectedObject(bnc.UniqueId);

                // Altitude2Value is bound only when AltitudeValue exists.
                if (Altitude2Value != null) {
                    Altitude2Value.SetAffectedObject(bnc.UniqueId);
                }
            }

            SettingsControl = Messenger.ParseParam<int>(p, 1);

            ForceSync = (bnc.PositionAtLeftEdge.y == bnc.PositionAtRightEdge.y);
            SyncHeightValues(ForceSync);

            ShowSettings(true, bnc.UniqueId);
        }
    }

    //----------------------------------------
    private void OnSetControlValues(string eventFilter, object[] p)
    {
        var message = Messenger.ParseEventSender(eventFilter);
        // Only messages whose sender matches SettingsRequester are applied. Parameter 0 is
        // skipped, 1 is the value, 2 and 3 the range, and 4 and 5 the heights for the two
        // readouts.
        if (SettingsRequester == message) {
            var value = Messenger.ParseParam<float>(p, 1);
            var sliderMin = Messenger.ParseParam<float>(p, 2);
            var sliderMax = Messenger.ParseParam<float>(p, 3);
            var value1 = Messenger.ParseParam<float>(p, 4);
            var value2 = Messenger.ParseParam<float>(p, 5);

            if (SettingsUseMeters) {
                // Toggle the unit type.
                MetersToggle.toggleObject.isOn = true;

                sliderMin = MathUtils.FeetToMeters(sliderMin);
                sliderMax = MathUtils.FeetToMeters(sliderMax);
                value = MathUtils.FeetToMeters(value);
                value1 = MathUtils.FeetToMeters(value1);
                value2 = MathUtils.FeetToMeters(value2);
            }
            // ForceSync is recomputed from bnc's current edges on every update, not only at
            // selection.
            ForceSync = (bnc.PositionAtLeftEdge.y == bnc.PositionAtRightEdge.y);
            SyncHeightValues(ForceSync);
            SetAltitudeParameters(sliderMin, sliderMax, value, value1, value2);
        }
    }

    //----------------------------------------
    public void SetAltitudeParameters(float min, float max, float value, float Dual1=0, float Dual2 = 0)
    {
        // The range reaches AltitudeValue whenever it exists, but values are written only when
        // both readouts are assigned: AltitudeValue gets Dual1 and Altitude2Value gets Dual2.
        if (AltitudeValue != null) {
            AltitudeValue.MinValue = min;
            AltitudeValue.MaxValue = max;
            if (Altitude2Value != null) {
                Altitude2Value.MinValue = min;
                Altitude2Value.MaxValue = max;
                AltitudeValue.SetValue(Dual1, false);
                Altitude2Value.SetValue(Dual2, false);
            }
        }
    }

    //----------------------------------------
    public void SyncHeightValues(bool sync)
    {
        SyncToggle.isOn = sync;
    }
    

    //----------------------------------------
    public void ToggleSyncHeightValues(Toggle t)
    {
        // A flat segment cannot be unsynced. For example, both edges at y 3 make ForceSync true,
        // so switching the toggle off is turned back on.
        if(ForceSync)
        {
            t.isOn = ForceSync;
        }

        var sync = t.isOn;
        // Passing null clears the slave link when sync is off.
        AltitudeValue.SetSlave(sync ? Altitude2Value : null);

        foreach (var b in SlaveButtons) {
            b.interactable = !sync;
            b.gameObject.SetActive(!sync);
        }

        for (int i = 0; i < SlaveInputControls.Length; ++i) {
            SlaveInputControls[i].interactable = !sync;
            if (SlaveControlImages[i] != null) {
                SlaveControlImages[i].enabled = !sync;
            }
        }
    }
}
