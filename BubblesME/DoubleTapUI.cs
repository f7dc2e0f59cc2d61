/*
 * Treats two clicks whose clickTime values are less than 0.3 seconds apart as a double tap and
 * asks the assigned PopupEditProject to export its QR image.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DoubleTapUI : MonoBehaviour, IPointerClickHandler
{
    public PopupEditProject popupScript;

    float lastClick;

    public void OnPointerClick(PointerEventData eventData)
    {
        float timeSinceLastClick = eventData.clickTime;
        if (timeSinceLastClick - lastClick < .3f)
        {
            // double click detected
            popupScript.ExportQRImage();
        }
        lastClick = timeSinceLastClick;
    }
}
