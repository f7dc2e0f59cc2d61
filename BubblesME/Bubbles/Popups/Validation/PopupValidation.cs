/*
 * Runs a popup's validation requirements, each of which switches its own conditional buttons on or
 * off. Validate checks every requirement in all three lists. Image upload and removal are
 * forwarded only to the composed and image requirements.
 */
using System.Collections.Generic;
using Bubbles.Popups.Navigation;
using UnityEngine;

namespace Bubbles.Popups.Validation
{
    public class PopupValidation : MonoBehaviour
    {
        #region MEMBERS
        [Header("REQUIREMENTS")]
        public List<PopupValidationRequirementComposed> composedRequirements;
        public List<PopupValidationRequirementInputField> inputFieldRequirements;
        public List<PopupValidationRequirementImage> imageRequirements;
        #endregion

        #region CORE
        /// <summary>
        /// Lists run in the order composed, input field, image; a button listed in several
        /// requirements receives the last Activate or Deactivate call made on it.
        /// </summary>
        public void Validate() 
        {
            foreach (PopupValidationRequirementComposed composedRequirement in composedRequirements)
            {
                composedRequirement.Validate();
            }

            foreach (PopupValidationRequirementInputField inputFieldRequirement in inputFieldRequirements)
            {
                inputFieldRequirement.Validate();
            }

            foreach (PopupValidationRequirementImage imageRequirement in imageRequirements)
            {
                imageRequirement.Validate();
            }
        }

        /// <summary>
        /// Input-field requirements are not told about image changes.
        /// </summary>
        public void ImageUploaded()
        {
            foreach (PopupValidationRequirementComposed composedRequirement in composedRequirements)
            {
                composedRequirement.ImageUploaded();
            }

            foreach (PopupValidationRequirementImage imageRequirement in imageRequirements)
            {
                imageRequirement.ImageUploaded();
            }
        }

        public void ImageRemoved ()
        {
            foreach (PopupValidationRequirementComposed composedRequirement in composedRequirements)
            {
                composedRequirement.ImageRemoved();
            }

            foreach (PopupValidationRequirementImage imageRequirement in imageRequirements)
            {
                imageRequirement.ImageRemoved();
            }
        }
        #endregion
    }
}
