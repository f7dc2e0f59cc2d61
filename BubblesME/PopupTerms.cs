/*
 * Terms popup that only hides itself by sending HidePopup through BasicContext.
 */
using UnityEngine;
using DraraVel.Context;

public class PopupTerms : MonoBehaviour
{

    void Start()
    {

    }

    public void PopupHide()
    {
        BasicContext.SendMessage("HidePopup");
    }
}
