/*
 * Error popup whose only action sends HidePopup to close it.
 */
using UnityEngine;

public class PopupQRError : MyMonoBehaviour
{
    public override void Awake(){
        base.Awake();
    }

    public void PopupHide()
    {
        aja.SendMessage("HidePopup");
    }
}
