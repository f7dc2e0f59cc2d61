/*
 * Lets the user enter an image URL. UrlInput hides the invalid-link label and sends the field text
 * as a "UrlInput" message; an "InvalidUrlLink" message shows the label again. Escape hides the
 * popup and also sends "CloseImageUrl". Return submits only while UploadButton is activated.
 */
using Bubbles.Popups;
using Bubbles.Popups.Navigation;
using Bubbles.Popups.Validation;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PopupImageUrl : MyMonoBehaviour
{
	[Header("VALIDATION")]
	[SerializeField]
	private PopupValidation Validation;

	[SerializeField]
	public TMP_InputField urlField;

	[SerializeField]
	public Button ButtonUpload;

	[SerializeField]
	private TextMeshProUGUI InvalidUrl;

	[SerializeField]
	private ButtonPressManager ButtonPressManager;

	[SerializeField]
	private PopupButton UploadButton;

	public override void Awake()
	{
		base.Awake();
	}

	private void Start()
	{
		aja.AddMessageListener(InvalidURLLink, "InvalidUrlLink");
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			PopupHide();
		}
		if (UploadButton.IsActivated && Input.GetKeyDown(KeyCode.Return))
		{
			UrlInput();
		}
	}

	public void UrlLinkSet()
	{
		// The validation runs first, and the buttons are then re-enabled.
		Validation.Validate();
		ButtonPressManagerUpdate(activate: true);
	}

	public void UrlInput()
	{
		InvalidUrl.enabled = false;
		string text = urlField.text;
		// The invalid label stays hidden unless an "InvalidUrlLink" reply comes back.
		aja.SendMessage("UrlInput", "", "", text);
	}

	public void PopupHide()
	{
		ButtonPressManagerUpdate(activate: false);
		aja.SendMessage("HidePopup", new object[0]);
		aja.SendMessage("CloseImageUrl", new object[0]);
	}

	public void ButtonPressManagerUpdate(bool activate)
	{
		if ((bool)(Object)ButtonPressManager)
		{
			ButtonPressManager.ActivateButtons(activate);
		}
	}

	private void InvalidURLLink(string filter, object[] parameters)
	{
		InvalidUrl.enabled = true;
	}
}
