/*
 * Closes the cannot-delete notice by sending CloseNoDelete and hiding the
 * FolderSettings_CannotDelete popup.
 */
using DraraVel.Context;

public class CannotDeleteFolder : MyMonoBehaviour
{
    public void PopupHide()
    {
        aja.SendMessage("CloseNoDelete");
        aja.SendMessage("HidePopup", "FolderSettings_CannotDelete");
    }
}
