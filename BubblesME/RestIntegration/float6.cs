/*
 * Rounds a float to six significant digits when it is built.
 */
using UnityEngine;

namespace RestIntegration
{
    /// <summary>
    /// A float that is always stored rounded to 6 significant digits
    /// </summary>
    [System.Serializable]
    public class float6
    {
        public float data { get; private set; }

        public float6(float value)
        {
            // Magnitudes under 1e-05 are cleared to zero, which also keeps Log10 from seeing zero.
            if (value == 0f || Mathf.Abs(value) < 1e-05)
            {
                data = 0f;
                return;
            }

            // For 123.456789 this gives 3 digits, 3 decimals and a factor of 1000, so the result
            // is 123.457. For 0.0123456 it gives -1 digits and 7 decimals, so the value is kept
            // whole.
            int digitsBeforePoint = Mathf.FloorToInt(Mathf.Log10(Mathf.Abs(value))) + 1;
            int decimals = 6 - digitsBeforePoint;
            float factor = Mathf.Pow(10f, decimals);
            data = Mathf.Round(value * factor) / factor;

            if (float.IsNaN(data))
            {
                data = value;
                Debug.LogError(string.Format("Setting to 6 digits failed for '{0}'", value));
            }
        }
    }
}
