/*
 * Groups password rule rows for one TMP input field. IsValid reads the field text once, refreshes
 * every row's icon, and returns true only when all rules pass; Show, Hide and Toggle switch the
 * panel's active state.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Bubbles.Forms
{
    public class PasswordRequirementsPanel : MonoBehaviour
    {
        [Header("CORE")]
        [SerializeField] private List<PasswordRequirement> Requirements;

        [Space]
        [SerializeField] private TMP_InputField TargetInputField;

        public bool IsValid()
        {
            string input = TargetInputField.text;

            // This loop visits every rule so all icons update, even when an early rule fails; the
            // next loop stops at the first failure. An empty list returns true.
            foreach (PasswordRequirement requirement in Requirements)
            {
                requirement.Validate(input);
            }

            foreach (PasswordRequirement requirement in Requirements)
            {
                if (!requirement.IsValid(input))
                {
                    return false;
                }
            }

            return true;
        }

        public void Show()
        {
            this.gameObject.SetActive(true);
        }

        public void Hide()
        {
            this.gameObject.SetActive(false);
        }

        public void Toggle()
        {
            gameObject.SetActive(!gameObject.activeSelf);
        }
    }
}
