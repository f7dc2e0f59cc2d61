/*
 * Sets up a message popup from UIPopup parameters 1–5: title, message, OK-only flag, callback
 * message name and optional sender id. Either the OK button group or the Yes/No group is shown.
 * Each button sends the callback, adding the sender id when one is present, and then hides the
 * popup.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MessageWithOptions : MyMonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI Title;

	[SerializeField]
	private TextMeshProUGUI Message;

	[SerializeField]
	private GameObject OKButtons;

	[SerializeField]
	private GameObject YesNoButtons;

	private string Callback;

	private string SenderId;

	private void Start()
	{
		UIPopup popup = base.gameObject.GetComponent<UIPopup>();
		Title.text = popup.PopupBase.GetPopupParameter<string>(1);
		Message.text = popup.PopupBase.GetPopupParameter<string>(2);
		bool showOkOnly = popup.PopupBase.GetPopupParameter<bool>(3);
		Callback = popup.PopupBase.GetPopupParameter<string>(4);
		SenderId = popup.PopupBase.GetPopupParameter<string>(5);
		OKButtons.SetActive(showOkOnly);
		YesNoButtons.SetActive(!showOkOnly);
	}

	public void OnOk()
	{
		if (string.IsNullOrEmpty(SenderId))
		{
			// OK sends the callback with no boolean, whereas Yes and No send true or false.
			aja.SendMessage(Callback, new object[0]);
		}
		else
		{
			aja.SendMessage(Callback, SenderId, new object[0]);
		}
		OnClose();
	}

	public void OnYes()
	{
		if (string.IsNullOrEmpty(SenderId))
		{
			aja.SendMessage(Callback, "", "", true);
		}
		else
		{
			aja.SendMessage(Callback, SenderId, "", true);
		}
		OnClose();
	}

	public void OnNo()
	{
		if (string.IsNullOrEmpty(SenderId))
		{
			aja.SendMessage(Callback, "", "", false);
		}
		else
		{
			aja.SendMessage(Callback, SenderId, "", false);
		}
		OnClose();
	}

	public void OnClose()
	{
		// The popup's name is passed so that the hide request targets this popup.
		aja.SendMessage("HidePopup", "", "", new object[1] { "MessageWithOptions" });
	}
}
