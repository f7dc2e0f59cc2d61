/*
 * Base for one password rule row: subclasses decide IsValid, and Validate tints the row's icon
 * with ValidColor or InvalidColor. Awake fills any reference left empty in the inspector from the
 * first matching child component.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bubbles.Forms
{
    public abstract class PasswordRequirement : MonoBehaviour
    {
        [Header("CACHED REFERENCES")]
        [SerializeField] private Image Icon;
        [SerializeField] private TextMeshProUGUI Label;

        [Header("VALIDATION COLORS")]
        [SerializeField] private Color ValidColor;
        [SerializeField] private Color InvalidColor;

        public abstract bool IsValid(string input);

        /// <summary>
        /// Subclasses that override Awake must call base.Awake, or empty Icon and Label references
        /// stay null.
        /// </summary>
        protected virtual void Awake()
        {
            if (Icon == null)
            {
                Icon = this.GetComponentInChildren<Image>();
            }

            if (Label == null)
            {
                Label = this.GetComponentInChildren<TextMeshProUGUI>();
            }
        }

        /// <summary>
        /// Only the icon color changes; the label keeps its authored color.
        /// </summary>
        public void Validate(string input)
        {
            Icon.color = IsValid(input) ? ValidColor : InvalidColor;
        }
    }
}
