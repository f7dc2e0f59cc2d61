/*
 * Passes only when every listed input field has text and ImageUploaded has been called more
 * recently than ImageRemoved. isImageUploaded is private and not marked SerializeField, so Unity
 * does not save it and it starts false.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Bubbles.Popups.Validation
{
    [Serializable]
    public class PopupValidationRequirementComposed : PopupValidationRequirement
    {
        [Header("FIELD REQUIREMENTS")]
        [SerializeField] List<TMP_InputField> requiredFields;
        [Header("IMAGE REQUIREMENTS")]
        bool isImageUploaded;

        /// <summary>
        /// Fields are checked first, so any empty field fails before the image flag is read; with
        /// an empty field list only the image flag decides. Whitespace-only text counts as filled.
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

            if (!isImageUploaded)
            {
                return false;
            }

            return true;
        }

        public void ImageUploaded()
        {
            isImageUploaded = true;
        }

        public void ImageRemoved()
        {
            isImageUploaded = false;
        }
    }
}
