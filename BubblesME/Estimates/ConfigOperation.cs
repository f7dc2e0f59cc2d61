/*
 * Computes a running total from the numbers shown in a set of text fields and writes it, with
 * units, into one result text. Init copies the references, subscribes to the shared
 * "EstimationSummaryOptionSettingsUpdated" message and computes once, and each later message
 * recomputes from the fields' current text. Summation starts from zero and adds each value, while
 * Difference starts from the given total and subtracts each value.
 */
using System.Collections.Generic;
using DraraVel.Eventing;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Estimates
{
    public class ConfigOperation : MyMonoBehaviour
    {
        public enum Operation
        {
            Summation, Difference
        }

        [SerializeField] private List<TMP_Text> _allRefs;
        [SerializeField] private TextMeshProUGUI _resultGUI;

        private Operation _operation;
        private float _totalValue;
        private string _resultUnits="";
        private int _decimalsInResult;

        public void Init(Operation op, List<TMP_Text> allRefs, TextMeshProUGUI resultGUI, string resultUnits, float totalValue = 100f, int decimalsInResult = 1)
        {
            // The references are copied into a new list, so later changes to the caller's list do
            // not change which fields are read.
            _allRefs = new List<TMP_Text>(allRefs);
            _resultGUI = resultGUI;
            _resultUnits = resultUnits;
            _operation = op;
            _totalValue = totalValue;
            _decimalsInResult = decimalsInResult;

            //refresh on option settings have changed
            aja.AddMessageListener(RefreshTotalOnMessage, "EstimationSummaryOptionSettingsUpdated");
            RefreshTotal();
        }

        private void RefreshTotalOnMessage(string filter, params object[] parameters)
        {
            RefreshTotal();
        }

        private void RefreshTotal()
        {
            float total = 0f;
            if (_operation == Operation.Difference)
            {
                total = _totalValue;
            }

            if (_allRefs != null)
            {
                foreach (var refField in _allRefs)
                {
                    var refText = refField.text;
                    if (!string.IsNullOrEmpty(refText))
                    {
                        refText = EstimationsHelper.RemoveZeroWidthCharacters(refText);
                        // String.Replace throws on an empty search string, so units are stripped
                        // only when set. For example, "30 %" with units "%" becomes "30 ", which
                        // float.TryParse still reads as 30 because trailing white space is
                        // allowed.
                        if (!string.IsNullOrEmpty(_resultUnits))
                        {
                            refText = refText.Replace(_resultUnits, "");
                        }
                                                
                        // Text that still fails to parse after cleaning is skipped, not counted as
                        // zero.
                        if (float.TryParse(refText, out var result))
                        {
                            switch (_operation)
                            {
                                case Operation.Summation:
                                    total += result;
                                    break;
                                case Operation.Difference:
                                    total -= result;
                                    break;
                            }
                        }
                    }
                }
            }
            // Example: Difference with total 100, fields reading 30 and 25, and two decimals gives
            // "45.00 %". The space is appended even when the units are empty.
            _resultGUI.text = total.ToString(string.Format("F{0}", _decimalsInResult)) + " "+_resultUnits;
        }
    }
}
