/*
 * Passes when Pattern matches anywhere in the input. The Regex is built on each call, and a null
 * Pattern becomes the empty pattern, which matches every string.
 */
using System.Text.RegularExpressions;
using UnityEngine;

namespace Bubbles.Forms
{
    public class PasswordRequirementRegex : PasswordRequirement
    {
        [Header("CORE")]
        [SerializeField] private string Pattern;

        /// <summary>
        /// Only forwards to the base so the cached references still get filled.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
        }

        public override bool IsValid(string input)
        {
            Regex regex = new Regex(Pattern ?? "");
            return regex.IsMatch(input);
        }
    }

}
