/*
 * Popup whose one action hides itself by sending HidePopup.
 */
using UnityEngine;
using DraraVel.Context;
using DraraVel;
using DraraVel.Eventing;

public class PopupNoRooms : MyMonoBehaviour
{
    public void HidePopup()
	{
		aja.SendMessage("HidePopup");
	}
}
