/*
 * Passes when the input has at least MinimumLength characters; with 8, "abcdefgh" passes and
 * "abcdefg" fails.
 */
using UnityEngine;

namespace Bubbles.Forms
{
    public class PasswordRequirementLength : PasswordRequirement
    {
        [Header("CORE")]
        [SerializeField] private int MinimumLength;

        public override bool IsValid(string input)
        {
            return input.Length >= MinimumLength;
        }
    }
}
