/*
 * Floor copy confirmation popup: NameSet puts the passed floor name into a localized question, and
 * ConfirmCopy hides the popup before sending ME_FLOOR_COPY_CONFIRM.
 */
using DraraVel;
using DraraVel.L10N;
using TMPro;
using UnityEngine;

public class PopupFloorCopyConfirm : MyMonoBehaviour
{
    public TextMeshProUGUI ContinueText;

    public void NameSet()
    {
        string name = CallbackObject.PassThruData;
        ContinueText.text = TextLocalizer.LocalizeString("Continue to make a copy of") + " <b><color=#2BAACC>" + name + "</color></b>?";
    }

    public void ConfirmCopy()
    {
        PopupHide();
        aja.SendMessage("ME_FLOOR_COPY_CONFIRM");
    }

    public void PopupHide()
    {
        aja.SendMessage("HidePopup");
    }
}
