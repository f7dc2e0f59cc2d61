/*
 * Passes when every listed TMP input field has non-empty text; an empty list always passes.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Bubbles.Popups.Validation
{
    [Serializable]
    public class PopupValidationRequirementInputField : PopupValidationRequirement
    {
        [Header("FIELD REQUIREMENTS")]
        [SerializeField] List<TMP_InputField> requiredFields;

        /// <summary>
        /// Stops at the first empty field; whitespace-only text counts as filled.
        /// </summary>
        protected override bool CheckRequirements()
        {
            foreach (TMP_InputField field in requiredFields)
            {
                if (string.IsNullOrEmpty(field.text))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
