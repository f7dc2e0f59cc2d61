/*
 * Supplies a TMP_Dropdown option that carries an extra data string alongside its display text.
 */
using TMPro;
using UnityEngine;
using static TMPro.TMP_Dropdown;

public class TMP_Helper : MonoBehaviour
{
    public class DropdownOption : OptionData
    {
        public string data;
        public DropdownOption(string text, string data = "")
        {
            this.text = text;
            this.data = data;
        }
    }
}
