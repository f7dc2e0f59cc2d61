/*
 * Shows or hides one dropdown row's image and colours it from a hex string; DropdownItemManager
 * calls it for each row.
 */
using DraraVel;
using DraraVel.Eventing;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bubbles_ME.Wiring
{
    public class DropdownItemData : MyMonoBehaviour
    {
        [SerializeField] Image ItemImage;

        public void SetItemColor(bool showImage, string color)
        {
            ItemImage.gameObject.SetActive(showImage);

            Color imgColor = ColoredStringHelper.ParseHexToColor(color, 1);
            ItemImage.color = imgColor;
            ItemImage.enabled = true;
        }
    }
}
