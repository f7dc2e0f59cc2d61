/*
 * Switches a TextMeshPro input field between masked and plain text when its button is clicked, and
 * swaps two icon objects to match. Awake masks the field and OnEnable hooks the click to Toggle.
 * Toggle also flips every linked toggle, and each linked toggle flips its own field without
 * cascading further.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using TMPro;

using System.Collections.Generic;

namespace Bubbles.Forms
{
	[RequireComponent(typeof(Button))]
	public class PasswordVisibilityToggle : MonoBehaviour
	{
		[Header("CORE")]
		[SerializeField] TMP_InputField TargetInputField;
		[Space]
		[SerializeField] List<PasswordVisibilityToggle> LinkedToggles;
		private Button TargetButton;

		[Header("ICONS")]
		[SerializeField] GameObject IconVisible;
		[SerializeField] GameObject IconHidden;

		private void Init()
		{
			if(TargetInputField == null)
			{
				TargetInputField = GetComponentInParent<TMP_InputField>();
			}

			if (TargetButton == null)
			{
				TargetButton = GetComponent<Button>();
			}

			TargetInputField.inputType = TMP_InputField.InputType.Password;
		}

		void Awake()
		{
			Init();
		}

		private void OnEnable()
		{
			TargetButton.onClick.AddListener(OnToggle);
		}

		private void OnDisable()
		{
			// Drops every listener on the button, not only OnToggle, and OnEnable re-adds just
			// OnToggle.
			TargetButton.onClick.RemoveAllListeners();
		}

		public void OnToggle()
		{
			Toggle();
		}

		public void Toggle()
		{
			// Standard means the text is currently shown, so Standard becomes Password with the
			// hidden icon active, and Password becomes Standard with the visible icon active.
			bool isVisible = TargetInputField.inputType == TMP_InputField.InputType.Standard;

			TargetInputField.inputType = isVisible ? TMP_InputField.InputType.Password : TMP_InputField.InputType.Standard;
			TargetInputField.ForceLabelUpdate();

			IconVisible.SetActive(!isVisible);
			IconHidden.SetActive(isVisible);

			if (LinkedToggles.Count > 0)
			{
				foreach (PasswordVisibilityToggle toggle in LinkedToggles)
				{
					// Each linked toggle inverts its own current state, so linked fields agree
					// only if they started in the same state.
					toggle.ToggleLinked();
				}
			}
		}

		public void ToggleLinked()
		{
			bool isVisible = TargetInputField.inputType == TMP_InputField.InputType.Standard;

			TargetInputField.inputType = isVisible ? TMP_InputField.InputType.Password : TMP_InputField.InputType.Standard;
			TargetInputField.ForceLabelUpdate();

			IconVisible.SetActive(!isVisible);
			IconHidden.SetActive(isVisible);
		}
	}
}
