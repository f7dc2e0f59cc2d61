/*
 * Account deactivation popup: Cancel and DeactivateAccount both just hide it by sending HidePopup
 * through BasicContext.
 */
using UnityEngine;
using DraraVel.Context;

public class PopupDeactivateAccount : MonoBehaviour
{
    void Start()
    {
        
    }

    public void Cancel()
    {
        PopupHide();
    }

    public void DeactivateAccount()
    {
        PopupHide();
    }

    public void PopupHide()
    {
        BasicContext.SendMessage("HidePopup");
    }
}
