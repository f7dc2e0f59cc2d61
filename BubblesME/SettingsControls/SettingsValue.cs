/*
 * Edits a numeric setting through a whole-number field and an optional sub-unit field, which holds
 * centimeters in meter mode and inches otherwise. Typed text is parsed into the whole and sub
 * parts, combined by GetAdjustedValue, and written through the Value setter. The setter clamps the
 * value and calls SetValue, which stores it, splits it back into the two fields and passes it on
 * to the base class. One instance can drive another as master and slave: the master's changes
 * reach the slave as deltas, and the slave's inputs are disabled. A units change converts
 * feet-type settings between feet and meters.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace SettingsControls
{
    public class SettingsValue : SettingsObject
    {
        [SerializeField] TMP_InputField ValueObject;
        [SerializeField] TMP_InputField SubValueObject;
        [SerializeField] protected TextMeshProUGUI ValueObjectText;
        [SerializeField] protected TextMeshProUGUI SubValueObjectText;
        /// <summary>
        /// CurrentSettingValue is the combined stored value; CurrentValue and CurrentSubValue are
        /// the whole and sub parts shown in the two fields.
        /// </summary>
        float CurrentSettingValue;
        float CurrentValue;
        float CurrentSubValue;
        /// <summary>
        /// Set by the plus and minus buttons and read by SetValue only when MultipleAssets is on.
        /// </summary>
        bool ValueChange;
        bool Add;
        SettingsValue SettingsSlave;
        SettingsValue SettingsMaster;
        public string Identifier;

        protected override void Awake()
        {
            ValueChange = false;
            Add = false;

            if (ValueObject != null)
            {
                // Listeners are attached only to fields that are assigned.
                ValueObject.onValueChanged.AddListener(OnValueChanged);
                ValueObject.onDeselect.AddListener(OnValueDeselected);
            }
            if (SubValueObject != null)
            {
                SubValueObject.onValueChanged.AddListener(OnSubValueChanged);
                SubValueObject.onDeselect.AddListener(OnSubValueDeselected);
            }
            base.Awake();
        }

        /// <summary>
        /// Passing a slave links it by making this instance its master. Passing null clears the
        /// master of the stored slave, which makes it editable again.
        /// </summary>
        public void SetSlave(SettingsValue slave)
        {
            // set the Setting to be slave to the passed in Setting Object
            if (slave != null)
            {
                slave.SetMaster(this);
            }
            // if the Setting is null than assume a reference
            // we have stored and disable it
            else if (SettingsSlave != null)
            {
                SettingsSlave.SetMaster(null);
            }

            SettingsSlave = slave;
        }

        public void SetMaster(SettingsValue master)
        {
            SettingsMaster = master;
            // While a master is set, this setting is not interactable and both input components
            // are disabled. A null master restores them.
            Interactable = SettingsMaster == null;
            ValueObject.enabled = SettingsMaster == null;
            SubValueObject.enabled = SettingsMaster == null;
        }

        void OnEnable()
        {
        }

        void OnDestroy()
        {
            Messenger.Destroy();
        }

        public override float Value
        {
            get
            { return CurrentSettingValue; }
            set
            {
                // The value is clamped to MinValue..MaxValue. SetValue returns the change, which
                // is 0 when the value is effectively unchanged, and the slave is moved by that
                // same amount rather than copied. For example, a master going from 2 to 3 moves a
                // slave at 5 to 6.
                value = Mathf.Clamp(value, MinValue, MaxValue);
                float delta = SetValue(value, true);
                if (SettingsSlave != null) SettingsSlave.IncrementValue(delta);
            }
        }

        // this runs in the context of OnUpdateSettings to change the input from 
        // or to Feet
        protected override void OnUpdateSettings(string eventFilter, params object[] p)
        {
            base.OnUpdateSettings(eventFilter, p);

            // Parameter 0 requests meters and parameter 1 requests feet. Only settings whose
            // symbol is Feet are converted and relabeled. The conversion goes through the Value
            // setter, so it is clamped and passed on to any slave.
            bool changeToMeters = Messenger.ParseParam<bool>(p, 0);
            bool changeToFeet   = Messenger.ParseParam<bool>(p, 1);
            if (changeToMeters && SettingSymbolIdentifier == SettingSymbol.Feet)
            {
                Value = MathUtils.FeetToMeters(Value);
                ValueObjectText.text = "m";
                SubValueObjectText.text = "cm";
            }
            else if (changeToFeet && SettingSymbolIdentifier == SettingSymbol.Feet)
            {
                Value = MathUtils.MetersToFeet(Value);
                ValueObjectText.text = "ft";
                SubValueObjectText.text = "in";
            }

            // The displayed text is refreshed even when no conversion happened.
            UpdateSettingValueText(CurrentSettingValue);
        }

        public void OnValueChanged(string value)
        {
            float floatValue = 0;
            // If parsing fails the value stays 0, so non-numeric text counts as 0.
            float.TryParse(value, out floatValue);
            CurrentValue = floatValue;
            // Combines the new whole part with the current sub part.
            Value = GetAdjustedValue();
        }

        public void OnValueDeselected(string value)
        {
            //this can happen in mobile builds when you delete all the text in the feet input field
            if (value == "")
            {
                // The field is refilled with "0" so the text matches the stored whole part of 0.
                ValueObject.SetTextWithoutNotify("0");
                CurrentValue = 0f;
                Value = GetAdjustedValue();
            }
        }

        public void OnSubValueChanged(string value)
        {
            float floatValue = 0;
            float.TryParse(value, out floatValue);
            CurrentSubValue = floatValue;

            Value = GetAdjustedValue();
        }

        public void OnSubValueDeselected(string value)
        {
            //this prevents the case where the user deletes all the data in the string 
            // which wipes out the previous value
            if (value == "")
            {
                SubValueObject.SetTextWithoutNotify("0");
                CurrentSubValue = 0.0f;
                Value = GetAdjustedValue();
            }
        }

        public void OnValueAdd()
        {
            // The buttons do nothing while this setting is a slave. Add records the direction, and
            // ValueChange marks the change for the multi-asset path.
            if (SettingsMaster == null)
            {
                Add = true;
                ValueChange = true;
                Value += MinimumIncrement;
            }
        }

        public void OnValueSubtract()
        {
            if (SettingsMaster == null)
            {
                Add = false;
                ValueChange = true;
                Value -= MinimumIncrement;
            }
        }

        protected float GetAdjustedValue()
        {
            // The sub part is converted as centimeters in meters mode and as inches otherwise.
            if (BaseSettings.SettingsUseMeters) return CurrentValue + CurrentSubValue / 100.0f;
            return CurrentValue + GetFeetFromInches(CurrentSubValue);
        }

        protected void IncrementValue(float value)
        {
            // Adds the master's delta through SetValue directly. This skips clamping, and it does
            // not pass the change on to this instance's own slave.
            SetValue(CurrentSettingValue + value, true);
        }

        public override float SetValue(float value, bool notify = false)
        {
            float delta = 0f;
            // A value within tolerance of the stored one returns a delta of 0 and skips every
            // update, including the base call.
            if (!MathUtils.FaultTolerantEquals(CurrentSettingValue, value))
            {
                delta = value - CurrentSettingValue;
                CurrentSettingValue = value;

                string valueString = value.ToString();
                if (ValueObject != null && !string.IsNullOrEmpty(valueString))
                {
                    if (SubValueObject != null)
                    {
                        // The value's string is split on "." into whole and fractional parts. For
                        // example, 2.5 gives "2" and "5", and the fraction is then parsed back as
                        // .5.
                        string[] parts = valueString.Split(".");
                        if (parts.Length > 0)
                        {
                            float baseValue = 0;
                            float.TryParse(parts[0], out baseValue);
                            CurrentValue = baseValue;
                            // The whole-number field is rewritten only when it is not empty, so a
                            // field the user has cleared stays empty.
                            if(ValueObject.text != "") ValueObject.SetTextWithoutNotify(parts[0]);
                        }
                        if (parts.Length > 1)
                        {
                            float subValue = 0;
                            float.TryParse("." + parts[1], out subValue);
                            // determine if we are switching to "metric" or feet/inch
                            if (BaseSettings.SettingsUseMeters)
                            {
                                // In meter mode the fraction is converted to centimeters. Reaching
                                // 100 or more carries whole meters into CurrentValue and resets
                                // the sub part to 0.
                                CurrentSubValue = GetCentimetersFromMeters(subValue);
                                if (CurrentSubValue >= 100.0f)
                                {
                                    CurrentValue += Mathf.FloorToInt(CurrentSubValue / 100.0f);
                                    if(ValueObject.text != "") ValueObject.SetTextWithoutNotify(CurrentValue.ToString());
                                    CurrentSubValue = 0.0f;
                                }
                            }
                            else
                            {
                                // In feet mode the fraction is converted to inches, with the same
                                // carry into the whole part at 12 inches.
                                CurrentSubValue = GetInchesFromFeet(subValue);
                                if (CurrentSubValue >= 12.0f)
                                {
                                    CurrentValue += Mathf.FloorToInt(CurrentSubValue / 12.0f);
                                    if(ValueObject.text != "") ValueObject.SetTextWithoutNotify(CurrentValue.ToString());
                                    //12 or more inches roll over into a foot
                                    CurrentSubValue = 0.0f;
                                }
                            }
                            SubValueObject.SetTextWithoutNotify(CurrentSubValue.ToString());
                        }
                        else
                        {
                            // A value with no fractional part resets the sub part to 0. The sub
                            // field is set to "0" only if it is not empty.
                            CurrentSubValue = 0.0f;
                            if(SubValueObject.text != "")SubValueObject.SetTextWithoutNotify("0");
                        }
                    }
                    else
                    {
                        // Without a sub field, the whole string is shown in the one field.
                        ValueObject.SetTextWithoutNotify(valueString);
                    }
                }

                if (MultipleAssets)
                {
                    // With multiple assets, only changes from the plus and minus buttons reach the
                    // base class, as a signed increment. The flag is then cleared, and typed
                    // changes are not forwarded on this path.
                    if (ValueChange)
                    {
                        base.SetMultipleValue(value, Add ? MinimumIncrement : -MinimumIncrement);
                        ValueChange = false;
                    }
                }
                else
                {
                    // For a single asset, the new value is passed to the base class with the
                    // caller's notify flag.
                    base.SetValue(value, notify);
                }
            }
            return delta;
        }

        public override bool Interactable
        {
            get
            {
                // The getter reads only the whole-number field, while the setter skips any field
                // that is not assigned.
                return ValueObject.interactable;
            }
            set
            {
                if (ValueObject != null)
                {
                    ValueObject.interactable = value;
                }
                if (SubValueObject != null)
                {
                    SubValueObject.interactable = value;
                }
            }
        }
    }
}
