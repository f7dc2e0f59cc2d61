/*
 * Base and slider versions of a settings row in the UI. SettingsObject fills in its label and
 * formats values with a unit prefix and suffix. It sends "…Changed" messages through its own
 * messenger, converting Feet values from metres to feet when the metric flag is on, so listeners
 * get feet. SettingsSlider connects a Unity slider to this: each user move is snapped to
 * MinimumIncrement and sent, and an "UpdateSettings" message switches the slider between feet and
 * metres. SettingsToggle only holds a toggle reference.
 */
using DraraVel.Eventing;
using TMPro;
using UnityEngine;

namespace SettingsControls
{
    public class SettingsObject : MonoBehaviour
    {
        //special
        protected ODD_Messenger Messenger = new ODD_Messenger();

        //for page
        [SerializeField] public string SettingName;
        [SerializeField] protected string DisplayName;
        [SerializeField] protected TextMeshProUGUI SettingNameText;
        
        [SerializeField] protected TextMeshProUGUI SettingMinText;
        [SerializeField] protected TextMeshProUGUI SettingMaxText;
        [SerializeField] protected TextMeshProUGUI SettingValueText;
        [SerializeField] protected SettingType SettingTypeIdentifier;
        /// <summary>
        /// Enum name cached in Awake. It forms the first part of every "Changed" message name built
        /// from the setting type.
        /// </summary>
        protected string SettingTypeIdentifierString;
        
        [SerializeField] protected SettingSymbol SettingSymbolIdentifier;

		//general use
		[SerializeField] protected float MinimumIncrement = 1;
        /// <summary>
        /// Set from outside through SetAffectedObject. The public SetValue and the
        /// messageIdentifier overload use it as the message id.
        /// </summary>
        protected string AffectedObjectIdentifier;
        /// <summary>
        /// Last snapped slider value. SettingsSlider compares each new move against it to skip
        /// repeats.
        /// </summary>
        protected float adjustedValue;
        [SerializeField] protected bool MultipleAssets;

        public bool UseMeters => BaseSettings.SettingsUseMeters;

        //sets the prefix for the symbols
        protected string PrefixSettingSymbolIdentifierString
        {
            get
            {
                // Only Dollars has a prefix. Every other symbol, including unlisted ones, gets an
                // empty string.
                switch (SettingSymbolIdentifier)
                {
                        case SettingSymbol.Degrees: 
                            return "";
                        case SettingSymbol.Dollars: 
                            return "$";
                        case SettingSymbol.Feet: 
                            return "";
                        case SettingSymbol.Inches: 
                            return "";
                        
                        default: 
                            return "";
                }
            }
        }
        //sets the suffix for the symbols
        protected string SuffixSettingSymbolIdentifierString {
            get
            {
                // Feet and Inches both read " m" when the metric flag is on. Degrees always reads
                // " deg", and Dollars has no suffix.
                switch (SettingSymbolIdentifier)
                {
                        case SettingSymbol.Degrees:
                            return " deg";
                        case SettingSymbol.Dollars:
                            return "";
                        case SettingSymbol.Feet:
                            if (!UseMeters)
                            {
                                return " feet";
                            }
                            else
                            {
                                return " m";
                            }
                        case SettingSymbol.Inches:
                            if (!UseMeters)
                            {
                                return " inches";
                            }
                            else
                            {
                                return " m";
                            }
                            
                        default:
                            return "";
                }
            }
        }

        /// <summary>
        /// A plain stored property in the base class. SettingsSlider replaces it with the slider's
        /// own value.
        /// </summary>
        public virtual float Value
        {
            get;
            set;
        }

        public virtual float MinValue
        {
            get;
            set;
        }
        public virtual float MaxValue
        {
            get;
            set;
        }

        /// <summary>
        /// SettingsSlider calls this first and then adds its slider listener.
        /// </summary>
        protected virtual void Awake()
        {
            if (SettingNameText != null)
            {
                // An empty DisplayName falls back to SettingName, so "Wall Height" shows as "Wall
                // Height:".
                if (string.IsNullOrEmpty(DisplayName))
                {
                    DisplayName = SettingName;
                }
                SettingNameText.text = DisplayName + ":";
            }
            SettingTypeIdentifierString = SettingTypeIdentifier.ToString();

            // Subclasses react to this message by overriding OnUpdateSettings; the base handler
            // does nothing.
            Messenger.AddMessageListener(OnUpdateSettings, "UpdateSettings", "", "");
        }

        protected virtual void OnUpdateSettings(string eventFilter, object[] p) {}

        /// <summary>
        /// Sends the step change to each multi-selected node, addressed by its UniqueId, as
        /// "&lt;type&gt;&lt;name&gt;Incremental_Changed". The label then shows the base value, not
        /// the step. With no node selected, only the label changes.
        /// </summary>
        protected virtual void SetMultipleValue(float settingsBaseValue, float incrmentalValue)
        {
            var MultipleData = FendaTo.Framework.BaseNodeController.GetMultiSelectedNodes<FendaTo.Framework.BaseNodeController>();
            if (MultipleData.Count > 0)
            {
                string MultipleIdentifier = SettingTypeIdentifierString + SettingName.Replace(" ", "_") + "Incremental_Changed";
                // With the metric flag on, steps on Feet settings are sent in feet, matching
                // SetValue.
                float v = BaseSettings.SettingsUseMeters && SettingSymbolIdentifier == SettingSymbol.Feet ? MathUtils.MetersToFeet(incrmentalValue) : incrmentalValue;
                foreach (var node in MultipleData)
                {
                    Messenger.SendMessageImmediate(MultipleIdentifier, node.UniqueId, v);
                }
            }
            UpdateSettingValueText(settingsBaseValue);
        }

        /// <summary>
        /// Always returns 0. The value goes to AffectedObjectIdentifier, and with the default
        /// notify of false only the label is refreshed.
        /// </summary>
        public virtual float SetValue(float value, bool notify = false)
        {
            SetValue(AffectedObjectIdentifier, value, notify);
            return 0;
        }

        protected virtual void SetValue(string id, float value, bool notify = true)
        {
            // Example: with the metric flag on, a Feet setting given 2 sends
            // MathUtils.MetersToFeet(2), while the label still shows 2.00. Inches and all other
            // symbols go out unchanged.
            var v = BaseSettings.SettingsUseMeters && SettingSymbolIdentifier == SettingSymbol.Feet ? MathUtils.MetersToFeet(value) : value;
            if (notify)
            {
                // For SettingName "Wall Height" the message is "<type>Wall_HeightChanged", where
                // <type> is SettingTypeIdentifierString.
                Messenger.SendMessageImmediate(SettingTypeIdentifierString + SettingName.Replace(" ", "_") + "Changed", id, v);
            }
            UpdateSettingValueText(value);
        }

        /// <summary>
        /// Uses the same Feet conversion as above, but the caller supplies the message prefix in
        /// place of the setting type.
        /// </summary>
        protected virtual void SetValue(float value, string messageIdentifier, bool notify = true)
        {
            var v = BaseSettings.SettingsUseMeters && SettingSymbolIdentifier == SettingSymbol.Feet ? MathUtils.MetersToFeet(value) : value;
            Messenger.SendMessageImmediate(messageIdentifier + SettingName.Replace(" ", "_") + "Changed", AffectedObjectIdentifier, v);
            UpdateSettingValueText(value);
        }

        protected void UpdateSettingValueText(float value)
        {
            if (SettingValueText != null)
            {
                // Always two decimals, so 2.5 with the Dollars symbol shows "$2.50". The decimal
                // separator follows the current culture.
                string stringVal = value.ToString("0.00");
                SettingValueText.text = DecoratedValue(stringVal);
            }
        }

        public void SetAffectedObject(string objectIdentifier)
        {
            AffectedObjectIdentifier = objectIdentifier;
        }

        /// <summary>
        /// Rounded to two decimals: 0.123 feet gives 1.476 inches, kept as 1.48.
        /// </summary>
        protected float GetInchesFromFeet(float feet)
        {
            float inches = feet;
            inches = (float) System.Math.Round(feet * 12, 2);

            return inches;
        }
        
        /// <summary>
        /// Not rounded, unlike GetInchesFromFeet.
        /// </summary>
        protected float GetCentimetersFromMeters(float meters)
        {
            float centimeters = meters * 100;

            return centimeters;
        }
        
        /// <summary>
        /// Example: 18 inches gives 1.5 feet, with no rounding.
        /// </summary>
        protected float GetFeetFromInches(float inches)
        {
            float feet = inches / 12;

            return feet;
        }
        
        /// <summary>
        /// Example: "12.00" on a Feet setting becomes "12.00 feet", or "12.00 m" with the metric
        /// flag on.
        /// </summary>
        public string DecoratedValue(string value)
        {
            return PrefixSettingSymbolIdentifierString + value + SuffixSettingSymbolIdentifierString;
        }
        
        public virtual bool Interactable
        {
            get;
            set;
        }


        /// <summary>
        /// Pairs with the messenger created with the component. SettingsSlider declares its own
        /// OnDestroy that makes the same call.
        /// </summary>
        void OnDestroy()
        {
            Messenger.Destroy();
        }
    }

    /// <summary>
    /// The required Slider is not fetched in code, so SliderObject must be set in the inspector.
    /// While it is missing, the getters below return 0 and the setters do nothing.
    /// </summary>
    [RequireComponent(typeof(UnityEngine.UI.Slider))]
    public class SettingsSlider : SettingsObject
    {
        [SerializeField] UnityEngine.UI.Slider SliderObject;
        
        [SerializeField] private TextMeshProUGUI SliderMinText;
        [SerializeField] private TextMeshProUGUI SliderMaxText;
        [SerializeField] private TextMeshProUGUI SliderValueText;
        [SerializeField] private TextMeshProUGUI SliderNameText;

        public override float Value
        {
            get
            {
                if (SliderObject == null) return 0;
                return SliderObject.value;
            }
            set
            {
                if (SliderObject != null)
                    SliderObject.value = value;
            }
        }
        public override float MinValue
        {
            get
            {
                if (SliderObject == null) return 0;
                return SliderObject.minValue;
            }
            // Setting the minimum also rewrites the min label, using the raw float text with unit
            // decoration rather than the two-decimal format.
            set
            {
                if (SliderObject != null)
                {
                    SliderObject.minValue = value;
                    if (SliderMinText != null)
                    {
                        SliderMinText.text = PrefixSettingSymbolIdentifierString + value.ToString() + SuffixSettingSymbolIdentifierString;
                    }
                }
            }
        }

        public override float MaxValue
        {
            get
            {
                if (SliderObject == null) return 0;
                return SliderObject.maxValue;
            }
            set
            {
                if (SliderObject != null)
                {
                    SliderObject.maxValue = value;
                    if (SliderMaxText != null)
                    {
                        SliderMaxText.text = PrefixSettingSymbolIdentifierString + value.ToString() + SuffixSettingSymbolIdentifierString;
                    }
                }
            }
        }

        /// <summary>
        /// The base Awake runs first, so the name label and type string are ready before any slider
        /// move can send a message.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (SliderObject != null)
                SliderObject.onValueChanged.AddListener(OnValueChanged);
            
            SettingTypeIdentifierString = SettingTypeIdentifier.ToString();
        }

        

        void OnDestroy()
        {
            Messenger.Destroy();
        }

        /// <summary>
        /// Called on every slider move. It snaps the value down to a multiple of MinimumIncrement
        /// and writes it back without firing this listener again. It then updates the value label
        /// and sends a "Changed" message for AffectedObjectIdentifier.
        /// </summary>
        public void OnValueChanged(float value)
        {
            // A move that lands on the last snapped value is ignored.
            if (value != adjustedValue)
            {
                // This reduces to value - value % MinimumIncrement. With an increment of 0.5 and a
                // value of 3.7, 3.7 % 0.5 is 0.2, giving 3.5. Negative values snap toward zero,
                // and an increment of 0 gives NaN.
                adjustedValue = value + (MinimumIncrement - (value % MinimumIncrement)) - MinimumIncrement;
                SliderObject.SetValueWithoutNotify(adjustedValue);
                if (SliderValueText != null)
                {
                    SliderValueText.text = PrefixSettingSymbolIdentifierString + adjustedValue.ToString() + SuffixSettingSymbolIdentifierString;
                }
                // notify is true here so the message is sent; the public default of false would
                // only refresh the label.
                SetValue(adjustedValue, true);
            }
        }

        public override float SetValue(float value, bool notify = false)
        {
            return base.SetValue(value, notify);
        }

        /// <summary>
        /// When p[0] is true, a Feet slider is converted to metres. Otherwise, when p[1] is true,
        /// it is converted back to feet. Sliders with other symbols keep their numbers, and only
        /// the label is redrawn.
        /// </summary>
        protected override void OnUpdateSettings(string eventFilter, object[] p)
        {
            base.OnUpdateSettings(eventFilter, p);

            bool newSetting = Messenger.ParseParam<bool>(p, 0);
            bool stateChanged = Messenger.ParseParam<bool>(p, 1);

            if (newSetting)
            {
                if (SettingSymbolIdentifier == SettingSymbol.Feet)
                {
                    // Value is read and converted before MaxValue shrinks. Lowering the maximum
                    // first would clamp the feet value to the metre range before it was converted.
                    SliderObject.SetValueWithoutNotify(MathUtils.FeetToMeters(Value));
                    MaxValue = MathUtils.FeetToMeters(MaxValue);
                    // The minimum is set to 1 in both directions rather than converted.
                    MinValue = 1;
                }
            }
            else if(stateChanged)
            {
                if (SettingSymbolIdentifier == SettingSymbol.Feet)
                {
                    // MaxValue is raised before the value is set, so the value in feet is not
                    // clamped to the smaller maximum in metres.
                    MaxValue = MathUtils.MetersToFeet(MaxValue);
                    SliderObject.SetValueWithoutNotify(MathUtils.MetersToFeet(Value));
                    MinValue = 1;
                }
            }
            // The label shows the raw slider value, not the two-decimal format used by
            // UpdateSettingValueText.
            SliderValueText.text = PrefixSettingSymbolIdentifierString + SliderObject.value.ToString() + SuffixSettingSymbolIdentifierString;
        }
    }
    
    /// <summary>
    /// Adds only a toggle reference and keeps the base behaviour.
    /// </summary>
    public class SettingsToggle : SettingsObject
    {
        [SerializeField] public UnityEngine.UI.Toggle toggleObject;
    }
}
