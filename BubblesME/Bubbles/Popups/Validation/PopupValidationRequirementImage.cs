/*
 * Passes only after ImageUploaded and until ImageRemoved; the flag is not serialized and starts
 * false.
 */
using System;
using TMPro;
using UnityEngine;

namespace Bubbles.Popups.Validation
{
    [Serializable]
    public class PopupValidationRequirementImage : PopupValidationRequirement
    {
        [Header("IMAGE REQUIREMENTS")]
        bool isImageUploaded;

        protected override bool CheckRequirements()
        {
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
