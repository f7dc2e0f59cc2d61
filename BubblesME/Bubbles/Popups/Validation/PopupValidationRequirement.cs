/*
 * Base for a single validation rule: a subclass supplies CheckRequirements, and Validate turns the
 * result into Activate or Deactivate calls on the listed buttons. Being Serializable, rule
 * instances and their button lists can be edited inside a component in the inspector.
 */
using System;
using System.Collections.Generic;
using Bubbles.Popups.Navigation;
using RestIntegration;
using UnityEngine;
using UnityEngine.UI;

namespace Bubbles.Popups.Validation
{
    [Serializable]
    public abstract class PopupValidationRequirement
    {
        [Header("AFFECTED BUTTONS")]
        [SerializeField]
        private List<PopupButton> conditionalButtons;

        protected abstract bool CheckRequirements();

        /// <summary>
        /// A passing check activates the buttons and a failing one deactivates them; the check runs
        /// again on every call.
        /// </summary>
        public void Validate()
        {
            if (CheckRequirements())
            {
                ActivateButtons();
            }
            else
            {
                DeactivateButtons();
            }
        }

        /// <summary>
        /// Null entries and buttons without isConditional are left untouched, both here and in
        /// DeactivateButtons.
        /// </summary>
        private void ActivateButtons()
        {
            foreach (PopupButton conditionalButton in conditionalButtons)
            {
                if(conditionalButton != null)
                {
                    if(conditionalButton.isConditional)
                    {
                        conditionalButton.Activate();
                    }
                }
            }
        }

        private void DeactivateButtons()
        {
            foreach (PopupButton conditionalButton in conditionalButtons)
            {
                if(conditionalButton != null)
                {
                    if(conditionalButton.isConditional)
                    {
                        conditionalButton.Deactivate();
                    }
                }
            }
        }
    }
}
