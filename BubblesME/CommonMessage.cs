using TMPro;
using UnityEngine;

/// <summary>
/// A notice with one button: parameter 1 is its message, and the button closes it.
/// </summary>
public class CommonMessage : MyMonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI Message;

	private UIPopup UIPopup;

	private void Start()
	{
		UIPopup = base.gameObject.GetComponent<UIPopup>();
		Message.text = UIPopup.PopupBase.GetPopupParameter<string>(1);
	}

	public void OnOk()
	{
		UIPopup.CloseMe();
	}
}
