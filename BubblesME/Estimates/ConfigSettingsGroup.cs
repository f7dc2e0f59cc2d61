/*
 * Builds the rows of a settings group from three prefabs as children of this object, and ties them
 * into a shared refresh loop. Input fields and dropdowns send
 * "EstimationSummaryOptionSettingsUpdated" whenever their value changes. The summation,
 * difference, formula and function fields created here carry components that listen for that
 * message and recompute their text. Editing an input therefore refreshes the derived fields that
 * have subscribed.
 */
using System;
using System.Collections.Generic;
using DraraVel;
using DraraVel.Eventing;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Estimates
{
    public class ConfigSettingsGroup : MyMonoBehaviour
    {
        /// <summary>
        /// This is the size given to the RectTransform of each empty child made by
        /// CreateEmptyChildObject.
        /// </summary>
        private readonly Vector2 componentSize = new Vector2(200, 50);

        [SerializeField] private GameObject GroupItemTextPrefab;
        [SerializeField] private GameObject GroupItemInputFieldPrefab;
        [SerializeField] private GameObject GroupItemDropdownPrefab;

        public TMP_InputField CreateInputField(string data, string units = "", TMP_InputField.ContentType contentType = TMP_InputField.ContentType.Standard)
        {
            var newObj = Instantiate(GroupItemInputFieldPrefab, transform);
            // The prefab needs a child named "InputField", and also "UnitsText" when units are
            // given. Find returns null when a child is absent, and the GetComponent call on that
            // null then throws.
            var newField = newObj.transform.Find("InputField").GetComponent<TMP_InputField>();
            // Text and content type are set before the listener is attached, so filling in the
            // initial value sends no update message.
            newField.text = data;
            newField.contentType = contentType;

            if (!string.IsNullOrEmpty(units))
            {
                var unitsText = newObj.transform.Find("UnitsText").GetComponent<TMP_Text>();
                unitsText.gameObject.SetActive(true);
                unitsText.text = units;
                
                var unitsTextRectTransform = unitsText.GetComponent<RectTransform>();
                // This moves the field's right edge left by the units label's width. For example,
                // a 40-wide label makes the field end 40 units sooner, so the label sits beside
                // the field instead of over it.
                newField.GetComponent<RectTransform>().offsetMax -= new Vector2(unitsTextRectTransform.sizeDelta.x, 0); 
            }

            newField.onValueChanged.AddListener(UpdateSettings);

            return newField;
        }

        /// <summary>
        /// The string overload here and the int overload below adapt the onValueChanged signatures
        /// of input fields and dropdowns to the parameterless broadcast.
        /// </summary>
        private void UpdateSettings(string text)
        {
            UpdateSettings();
        }
        
        private void UpdateSettings(int idx)
        {
            UpdateSettings();
        }

        /// <summary>
        /// Sends message for custom functions to update
        /// </summary>
        private void UpdateSettings()
        {
            aja.SendMessage("EstimationSummaryOptionSettingsUpdated");
        }

        public TextMeshProUGUI CreateTextField(string data, string units = "")
        {
            var newObj = Instantiate(GroupItemTextPrefab, transform);
            var newField = newObj.GetComponent<TextMeshProUGUI>();
            // A space and the units are appended even when the units are empty, which leaves a
            // trailing space.
            newField.text = data +" "+units;

            return newField;
        }

        public TMP_Dropdown CreateDropdown(List<TMP_Dropdown.OptionData> options, int selectedIdx = 0)
        {
            var newObj = Instantiate(GroupItemDropdownPrefab, transform);
            var newField = newObj.GetComponent<TMP_Dropdown>();
            
            newField.ClearOptions();
            newField.AddOptions(options);
            // The options built into the prefab were cleared first. Setting the value before the
            // listener is added keeps the initial selection from broadcasting, and
            // RefreshShownValue updates the caption to the chosen option.
            newField.value = selectedIdx;
            newField.RefreshShownValue();

            newField.onValueChanged.AddListener(UpdateSettings);

            return newField;
        }

        public GameObject CreateEmptyChildObject(string name = "EmptyObject")
        {
            var newObj = new GameObject(name);
            newObj.transform.SetParent(transform);
            var rt = newObj.AddComponent<RectTransform>();
            rt.sizeDelta = componentSize;
            // SetParent keeps the world transform, so the local scale is reset to one to size the
            // child in the parent's own units.
            newObj.transform.localScale = Vector3.one;
            
            return newObj;
        }

        public TextMeshProUGUI CreateSummationField(List<TMP_Text> allSumRefs, string resultUnits, int decimalsInResult = 1)
        {
            var textField = CreateTextField("");
            // Summation starts from zero, so the 100 passed as the total has no effect on the
            // result.
            textField.gameObject.AddComponent<ConfigOperation>().Init(ConfigOperation.Operation.Summation, allSumRefs, textField, resultUnits, 100f, decimalsInResult);
            return textField;
        }

        public TextMeshProUGUI CreateDiffField(List<TMP_Text> allDiffRefs, string resultUnits, float totalValue, int decimalsInResult = 1)
        {
            var textField = CreateTextField("");
            textField.gameObject.AddComponent<ConfigOperation>().Init(ConfigOperation.Operation.Difference, allDiffRefs, textField, resultUnits, totalValue, decimalsInResult);
            return textField;
        }

        public TextMeshProUGUI CreateCustomFormulaField(Formula formula, Dictionary<string, TMP_Text> variableFields,
            Dictionary<string, float> constants, Dictionary<string, string> variableUnits, string resultUnits = "", int decimalsInResult = 1)
        {
            var textField = CreateTextField("");
            textField.gameObject.AddComponent<ConfigCustomFormula>()
                .Init(formula, variableFields, constants, variableUnits, textField, resultUnits, decimalsInResult);
            return textField;
        }

        /// <summary>
        /// Here we pass a function for custom logic we want applied to the input field, how we do apply it is up to the caller to manage
        /// </summary>
        /// <param name="initData"></param>
        /// <param name="dataFunction"></param>
        /// <param name="contentType"></param>
        /// <param name="units"></param>
        /// <param name="decimalsInResult"></param>
        /// <returns></returns>
        public TMP_InputField CreateInputFieldByFunction(string initData, Func<TMP_InputField, string> dataFunction, 
            string units = "", int decimalsInResult = 1, TMP_InputField.ContentType contentType = TMP_InputField.ContentType.Standard)
        {
            var inputField = CreateInputField(initData, units, contentType);
            // Only DecimalNumber fields keep rounding. Any other content type passes -1, so
            // ConfigCustomFunction shows the function's string as is instead of parsing it as a
            // float.
            if (contentType != TMP_InputField.ContentType.DecimalNumber)
            {
                decimalsInResult = -1;
            }

            // The closure captures the created field, so the caller's function receives that field
            // on every refresh. Init runs it once right away, which replaces initData with its
            // result unless the result is null or empty.
            Func<string> clickFunction = () =>
            {
                return dataFunction.Invoke(inputField);
            };
            inputField.gameObject.AddComponent<ConfigCustomFunction>().Init(clickFunction, inputField, units, decimalsInResult);
            return inputField;
        }
		
        /// <summary>
        /// Here we pass a function for custom logic we want applied to the input field, how we do apply it is up to the caller to manage
        /// </summary>
        /// <param name="initData"></param>
        /// <param name="dataFunction"></param>
        /// <param name="units"></param>
        /// <param name="decimalsInResult"></param>
        /// <returns></returns>
        public TextMeshProUGUI CreateTextFieldByFunction(string initData, Func<TextMeshProUGUI, string> dataFunction, 
            string units = "", int decimalsInResult = -1)
        {
            var textField = CreateTextField(initData, units);
            Func<string> clickFunction = () =>
            {
                return dataFunction.Invoke(textField);
            };
            // Rounding is off by default here. ConfigCustomFunction appends the units to this text
            // itself after each refresh.
            textField.gameObject.AddComponent<ConfigCustomFunction>().Init(clickFunction, textField, units, decimalsInResult);
            return textField;
        }
    }
}
