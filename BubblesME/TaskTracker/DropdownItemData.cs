/*
 * Colours one dropdown item on request. Start registers SetItemColor under this item's label text
 * and hides the initials. A matching "SetItemColor" message then tints the image and shows the
 * initials in their own colour.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DraraVel.Eventing;

namespace TaskTracker
{
    public class DropdownItemData : MyMonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI TMP_ItemName;

        [SerializeField]
        private Image ItemImage;

        [SerializeField]
        private TextMeshProUGUI TMP_Initials;

        private void Start()
        {
            // Registers under the label text, the same value DropdownItemManager sends as each
            // option's text.
            aja.AddMessageListener(SetItemColor, "SetItemColor", TMP_ItemName.text, "");
            TMP_Initials.gameObject.SetActive(false);
        }

        public void SetItemColor(string filter, object[] p)
        {
            // Reads parameters in the order background colour, text colour, initials, matching how
            // DropdownItemManager sends them.
            Color param = aja.ParseParam<Color>(p, 0);
            Color param2 = aja.ParseParam<Color>(p, 1);
            string param3 = aja.ParseParam<string>(p, 2);
            ItemImage.color = param;
            ItemImage.enabled = true;
            TMP_Initials.text = param3;
            TMP_Initials.color = param2;
            TMP_Initials.gameObject.SetActive(true);
        }
    }
}
