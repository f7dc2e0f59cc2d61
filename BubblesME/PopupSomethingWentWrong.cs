/*
 * Error popup that shows the localized Message on Start. Close sends FLOOR_CARD_DELETE and
 * HidePopup, then asks FloorManager, if one exists, to exit to the floor view.
 */
using DraraVel;
using DraraVel.Context;
using DraraVel.L10N;
using TMPro;
using UnityEngine;


public class PopupSomethingWentWrong : MonoBehaviour
{
    public string Message;
    public TextMeshProUGUI TMPMessage;
    void Start()
    {
        TMPMessage.text = TextLocalizer.LocalizeString(Message);
    }

    public void Close()
    {
        PopupHide();
    }

    void PopupHide()
    {
        BasicContext.SendMessage("FLOOR_CARD_DELETE");
        BasicContext.SendMessage("HidePopup");
        if(Bubbles_ME.FloorManager.Instance != null)
        {
            Bubbles_ME.FloorManager.Instance.ExitToFloorViewOnError(true);
        }
    }
}
