/*
 * Unity test panel: CreateFormula parses the input field's text into a Formula, and SolveFormula
 * shows its result using the inspector's variable pairs, so CreateFormula must run first.
 */
using UnityEngine;
using static Estimates.EstimationsHelper;

namespace Estimates
{
	public class TestEstimates : MonoBehaviour
	{
		[SerializeField] Formula _currFormula;
		[SerializeField] SerializableDictionary<string, float> variables;

		[SerializeField] TMPro.TMP_InputField _formulaInputField;
		[SerializeField] TMPro.TextMeshProUGUI _resultTextGUI;

		public void CreateFormula()
		{
			_currFormula = new Formula(_formulaInputField.text);
		}

		public void SolveFormula()
		{
			_resultTextGUI.text = _currFormula.Solve(variables.GetDictionary()).ToString();
		}
	}
}
