/*
 * Tests whether one string contains another, ignoring case through ordinal comparison.
 */
using System;

namespace Bubbles.UI.ME
{
    public static class StringExtension
    {
        public static bool ContainsCaseInsensitive(this string input, string susbet)
        {
            return input.IndexOf(susbet, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
