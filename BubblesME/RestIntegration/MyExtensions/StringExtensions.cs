using System;
using UnityEngine;

namespace RestIntegration.MyExtensions
{
    /// <summary>
    /// Extension to the string object.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Copies the string. Guarantees copies created by mono are not references
        /// </summary>
        public static string Copy(this object anObject)
        {
            // Throws InvalidCastException for a non-null object that is not a string.
            if (anObject != null)
            {
                return String.Copy((string)anObject);
            }

            return null;
        }
    }
}
