/*
 * Holds references to the three labels that show a custom property's name, value and units.
 */
using TMPro;
using UnityEngine;

namespace Bubbles_ME.Products
{
    public class ProductCustomProperty : MonoBehaviour
    {
        public TextMeshProUGUI CustomPropertyNameField;
        public TextMeshProUGUI CustomPropertyValueField;
        public TextMeshProUGUI CustomPropertyUnitsField;
    }
}
