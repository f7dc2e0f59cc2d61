/*
 * Fills a generic message popup from the parameters stored on its UIPopup, read by position.
 * Positions 1–2 give the return message name and type, 3–4 the title and body text, 5 an OK-only
 * flag, 6–8 the button labels and 9–11 the button colors. Either the OK button is shown alone or
 * the left/right pair is shown. A click sends the return message with true for OK or right and
 * false for left, then closes the popup.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GenericMessagePopup : MyMonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI Title;

	[SerializeField]
	private TextMeshProUGUI Message;

	[SerializeField]
	private Image LeftButtonImg;

	[SerializeField]
	private Image RightButtonImg;

	[SerializeField]
	private Image OKButtonImg;

	[SerializeField]
	private TextMeshProUGUI LeftButtonText;

	[SerializeField]
	private TextMeshProUGUI RightButtonText;

	[SerializeField]
	private TextMeshProUGUI OKButtonText;

	private UIPopup UIPopup;

	private Color LeftButtonColor;

	private Color RightButtonColor;

	private Color OkButtonColor;

	private string ReturnEventName;

	private string ReturnEventType;

	private void Start()
	{
		UIPopup = base.gameObject.GetComponent<UIPopup>();
		ReturnEventName = UIPopup.PopupBase.GetPopupParameter<string>(1);
		ReturnEventType = UIPopup.PopupBase.GetPopupParameter<string>(2);
		string titleText = UIPopup.PopupBase.GetPopupParameter<string>(3);
		string messageText = UIPopup.PopupBase.GetPopupParameter<string>(4);
		bool showOkOnly = UIPopup.PopupBase.GetPopupParameter<bool>(5);
		string leftText = UIPopup.PopupBase.GetPopupParameter<string>(6);
		string rightText = UIPopup.PopupBase.GetPopupParameter<string>(7);
		string okText = UIPopup.PopupBase.GetPopupParameter<string>(8);
		LeftButtonColor = UIPopup.PopupBase.GetPopupParameter<Color>(9);
		RightButtonColor = UIPopup.PopupBase.GetPopupParameter<Color>(10);
		OkButtonColor = UIPopup.PopupBase.GetPopupParameter<Color>(11);
		if ((bool)Title)
		{
			Title.text = titleText;
		}
		if ((bool)Message)
		{
			Message.text = messageText;
		}
		InitButton(OKButtonImg, showOkOnly, OkButtonColor, OKButtonText, okText);
		InitButton(LeftButtonImg, !showOkOnly, LeftButtonColor, LeftButtonText, leftText);
		InitButton(RightButtonImg, !showOkOnly, RightButtonColor, RightButtonText, rightText);
	}

	private void InitButton(Image buttonImg, bool isActive, Color buttonColor, TextMeshProUGUI buttonTextElement, string buttonText)
	{
		// A missing image reference skips the whole button, label included.
		if (!buttonImg)
		{
			return;
		}
		buttonImg.gameObject.SetActive(isActive);
		// Color.clear hides only the button's background image; the button object stays active as
		// set above.
		if (buttonColor == Color.clear)
		{
			buttonImg.enabled = false;
		}
		else
		{
			buttonImg.enabled = true;
			buttonImg.color = buttonColor;
			if ((bool)(Object)buttonTextElement)
			{
				// The label color is picked from the sum of the RGB channels. For example, (0.9,
				// 0.8, 0.2) sums to 1.9, above 1.5, giving black text; (0.2, 0.4, 0.6) sums to
				// 1.2, giving white text.
				float brightness = buttonColor.r + buttonColor.g + buttonColor.b;
				buttonTextElement.color = ((brightness > 1.5f) ? Color.black : Color.white);
			}
		}
		// An empty label leaves the text already in the prefab.
		if ((bool)(Object)buttonTextElement && !string.IsNullOrEmpty(buttonText))
		{
			buttonTextElement.text = buttonText;
		}
	}

	private void SendMsgOnClick(bool returnBool)
	{
		// With no return message name, a click only closes the popup.
		if (string.IsNullOrEmpty(ReturnEventName))
		{
			return;
		}
		// An empty type is sent as "" rather than null.
		if (string.IsNullOrEmpty(ReturnEventType))
		{
			aja.SendMessage(ReturnEventName, "", "GenericMessagePopup", returnBool);
		}
		else
		{
			aja.SendMessage(ReturnEventName, ReturnEventType, "GenericMessagePopup", returnBool);
		}
	}

	public void OnOk()
	{
		SendMsgOnClick(returnBool: true);
		OnClose();
	}

	public void OnRight()
	{
		SendMsgOnClick(returnBool: true);
		OnClose();
	}

	public void OnLeft()
	{
		SendMsgOnClick(returnBool: false);
		OnClose();
	}

	public void OnClose()
	{
		UIPopup.CloseMe();
	}
}
