using System;
using DraraVel.Eventing;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Estimates
{
    /// <summary>
    /// Shows the output of a caller-supplied function in a text or input field, and reruns it
    /// whenever estimate settings change.
    /// </summary>
    public class ConfigCustomFunction : MyMonoBehaviour
    {
        private Func<string> _dataFunction;
        private TextMeshProUGUI _resultTextField;
        private TMP_InputField _resultInputField;
        private string _resultUnits;
        private int _decimalsInResult;

        /// <summary>
        /// Generic string unit callback Function
        /// If decimals in result is -1, don't truncate the result at all. decimals in result is the decimals that will be displayed
        /// </summary>
        /// <param name="dataFunction"></param>
        /// <param name="resultTextField"></param>
        /// <param name="resultUnits"></param>
        /// <param name="decimalsInResult"></param>
        public void Init(Func<string> dataFunction, TextMeshProUGUI resultTextField, string resultUnits, int decimalsInResult = 1)
        {
            _dataFunction = dataFunction;
            _resultTextField = resultTextField;
            _resultUnits = resultUnits;
            _decimalsInResult = decimalsInResult;
           
            //refresh on option settings have changed 
            aja.AddMessageListener(RefreshDataOnMessage, "EstimationSummaryOptionSettingsUpdated");
            RefreshData();
        }
        
        /// <summary>
        /// Generic string unit callback Function
        /// If decimals in result is -1, don't truncate the result at all
        /// </summary>
        /// <param name="dataFunction"></param>
        /// <param name="resultInputField"></param>
        public void Init(Func<string> dataFunction, TMP_InputField resultInputField, string resultUnits, int decimalsInResult = 1)
        {
            _dataFunction = dataFunction;
            _resultInputField = resultInputField;
            _resultUnits = resultUnits;
            _decimalsInResult = decimalsInResult;
            
            aja.AddMessageListener(RefreshDataOnMessage, "EstimationSummaryOptionSettingsUpdated");
            RefreshData();
        }

        private void RefreshDataOnMessage(string filter, params object[] parameters)
        {
            RefreshData();
        }

        /// <summary>
        /// A null or empty result leaves the field unchanged. With decimals ≥ 0, the units suffix
        /// is stripped before parsing, so float.Parse throws on any other text.
        /// </summary>
        private void RefreshData()
        {
            var dataResult = _dataFunction.Invoke();
            if (string.IsNullOrEmpty(dataResult))
            {
                return;
            }
            
            if (_decimalsInResult > -1)
            {
                //parse data and ceiling to the requested decimals
                dataResult = EstimationsHelper.RemoveZeroWidthCharacters(dataResult);
                if (!string.IsNullOrEmpty(_resultUnits))
                {
                    dataResult = dataResult.Replace(_resultUnits, "");
                }

                var resultFloat = float.Parse(dataResult);
                
                // Rounds up, not to nearest. With 1 decimal, 2.31 becomes ceil(23.1)/10 = 2.4,
                // shown as "2.4". N format also adds group separators, e.g. "1,234.5".
                var decimalMult = Mathf.Pow(10f, _decimalsInResult);
                resultFloat = Mathf.Ceil(resultFloat * decimalMult) / decimalMult;
                
                dataResult = resultFloat.ToString(string.Format("N{0}", _decimalsInResult));
            }

            UpdateResultGUI(dataResult);
        }

        private void UpdateResultGUI(string data)
        {
            if (_resultInputField != null)
            {
                _resultInputField.text = data;
            }
            // Only the text field gets the units appended; the input field shows the bare number.
            if (_resultTextField != null)
            {
                _resultTextField.text = data;
                if (!string.IsNullOrEmpty(_resultUnits))
                {
                    _resultTextField.text += " "+_resultUnits;
                }
            }
        }
    }
}
