/*
 * Pairs a value text with its units text for assignment in the inspector.
 */
using TMPro;
using UnityEngine;

namespace Estimates
{
    public class TextWithUnits : MonoBehaviour
    {
        public TMP_Text valueField;
        public TMP_Text unitsField;
    }
}
