/*
 * On click, immediately sends a popup request and then a room-settings toggle message.
 */
using UnityEngine;

public class MeMenuBar : MyMonoBehaviour {

	public void OnClickMenuBarButton()
	{
		aja.SendMessageImmediate("ShowPopup", "", "", "MeAccountMenu");
		aja.SendMessageImmediate("ROOM_SETTINGS_ACTIVE", "TOGGLE", name, true, "close_all");
	}
	
}
