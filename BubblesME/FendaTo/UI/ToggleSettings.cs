/*
 * Colours a TextMeshPro label by a toggle's state: OnToggle picks LabelColorOn when the given
 * toggle is on and LabelColorOff otherwise.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FendaTo.UI
{
    public class ToggleSettings : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI Label;
        [SerializeField] private Color LabelColorOn;
        [SerializeField] private Color LabelColorOff;

        public void OnToggle(Toggle toggle)
        {
            Label.color         = toggle.isOn ? LabelColorOn : LabelColorOff;
        }
    }
}
