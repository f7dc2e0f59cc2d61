/*
 * Continue starts a new drawing through the AR UI manager, then messages for this popup's hiding.
 */
using DraraVel;
using UnityEngine;

public class PopupARNewDrawing : MyMonoBehaviour
{
    public void Continue() {
		AR_UI.UIManager.Instance.NewDrawingContinue();
        PopupHide();
    }

    public void PopupHide() {
		aja.SendMessage("HidePopup", new object[] { "ARNewDrawing" });
	}
}
