/*
 * Shows the result of a formula whose inputs come from on-screen text fields. Init stores the
 * formula, the field and unit maps, the constants and the output label. It then subscribes to
 * EstimationSummaryOptionSettingsUpdated and computes once, and each later message recomputes. A
 * recompute reads every field, strips zero-width characters and the unit text, parses a float,
 * adds the constants, solves, rounds up and writes the value followed by the result units.
 */
using System.Collections.Generic;
using Estimates;
using TMPro;
using UnityEngine;

public class ConfigCustomFormula : MyMonoBehaviour
{
    [SerializeField]
    private Dictionary<string, TMP_Text> _variableFields;

    private Formula _formula;
    private TextMeshProUGUI _resultGUI;
    private string _resultUnits;
    private int _decimalsInResult;
    private Dictionary<string, float> _constants;
    private Dictionary<string, string> _variableUnits;

    public void Init(Formula formula, Dictionary<string, TMP_Text> variableFields, Dictionary<string, float> constants, Dictionary<string, string> variableUnits, TextMeshProUGUI resultGUI, string resultUnits, int decimalsInResult = 1)
    {
        _formula = formula;
        _variableFields = variableFields;
        _constants = constants;
        _variableUnits = variableUnits;
        _resultGUI = resultGUI;
        _resultUnits = resultUnits;
        _decimalsInResult = decimalsInResult;

        aja.AddMessageListener(RefreshCalcOnMessage, "EstimationSummaryOptionSettingsUpdated");

        RefreshCalculation();
    }

    private void RefreshCalcOnMessage(string filter = null, params object[] parameters)
    {
        RefreshCalculation();
    }

    private void RefreshCalculation()
    {
        Dictionary<string, float> varValues = new Dictionary<string, float>();
        foreach (KeyValuePair<string, TMP_Text> kvp in _variableFields)
        {
            string wholeStringInput = kvp.Value.text;
            wholeStringInput = EstimationsHelper.RemoveZeroWidthCharacters(wholeStringInput);

            // _variableUnits needs an entry for every field key, because a missing key makes the
            // indexer throw.
            if (!string.IsNullOrEmpty(_variableUnits[kvp.Key]))
            {
                wholeStringInput = wholeStringInput.Replace(_variableUnits[kvp.Key], "");
            }

            float varVal = 0.0f;
            // Empty text counts as 0. Non-numeric text makes float.Parse throw, and parsing
            // follows the current culture.
            if (!string.IsNullOrEmpty(wholeStringInput))
            {
                varVal = float.Parse(wholeStringInput);
            }
            varValues.Add(kvp.Key, varVal);
        }

        foreach (KeyValuePair<string, float> kvp in _constants)
        {
            // A constant with the same name as a field makes Add throw on the duplicate key.
            varValues.Add(kvp.Key, kvp.Value);
        }

        float resultVal = _formula.Solve(varValues);

        //cleanup, round up to the configured number of decimals
        var scale = Mathf.Pow(10, _decimalsInResult);
        // With 1 decimal, 2.31 becomes Ceil(23.1)/10 = 2.4 and is shown as "2.4" plus a space and
        // the units. Negative results move toward zero.
        resultVal = Mathf.Ceil(resultVal * scale) / scale;
        ((TMP_Text)_resultGUI).text = resultVal.ToString(string.Format("N{0}", _decimalsInResult)) + " " + _resultUnits;
    }
}
