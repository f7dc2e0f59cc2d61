/*
 * Runs the competition entry popup, which has two pages. On Start it builds one
 * CompetitionBubbleCard for each smart-icon node whose MyBubbleType is non-zero, then counts the
 * cards that lack an image to choose between the all-completed message and the missing-images
 * message. Page1 holds a name and phone form, and its submit button is enabled only when both
 * names are non-empty and the phone number is valid. Submit sends "PostSubmission", which posts
 * the form and routes the outcome to "PostSubmissionResult". Success switches to Page2; failure
 * shows an error and re-enables the buttons so the user can try again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FendaTo.Services;
using Bubbles.Popups.Navigation;
using Newtonsoft.Json;
using DraraVel.Context;
using RestIntegration;
using RestService;
using TMPro;
using UnityEngine;

public class CompetitionSubmitYourEntry : MyMonoBehaviour
{
	[SerializeField]
	private GameObject CompetitionCardPrefab;

	[SerializeField]
	private Transform CardContainer;

	[SerializeField]
	private PopupButton SubmitButton;

	[SerializeField]
	private GameObject AllBubblesCompletedMessage;

	[SerializeField]
	private GameObject MissingImagesErrorMessage;

	[SerializeField]
	private GameObject SubmissionErrorMessage;

	[SerializeField]
	private TMP_InputField FirstName;

	[SerializeField]
	private TMP_InputField LastName;

	[SerializeField]
	private TMP_InputField PhoneNumber;

	[SerializeField]
	private GameObject Page1;

	[SerializeField]
	private GameObject Page2;

	/// <summary>
	/// Set by CheckBubblesForImages when at least one card has no image.
	/// </summary>
	private bool MissingBubbleImages;

	[SerializeField]
	private TextMeshProUGUI MissingImagesNumberText;

	[SerializeField]
	private ButtonPressManager ButtonPressManager;

	public List<NodeModel> SmartIcons { get; set; }

	private void Start()
	{
		CreateRoomsWithSmartIcons();
		AddMessageListener(UpdateCard, "CheckCardImages");
		AddMessageListener(callRecreateBubbles, "RedoCompetitionBubbleCards");
		aja.AddMessageListener(PostSubmission, "PostSubmission");
		aja.AddMessageListener(PostSubmissionResult, "PostSubmissionResult");
	}

	private void Update()
	{
		// On the form page, Return submits only while SubmitButton is activated, which
		// ConditionalSubmitButtonCheck controls. On any other page, Return closes the popup and
		// leaves.
		if (Page1.activeSelf)
		{
			if (SubmitButton.IsActivated && Input.GetKeyDown(KeyCode.Return))
			{
				SubmitYouEntryButton();
			}
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				CancelButton();
			}
		}
		else if (Input.GetKeyDown(KeyCode.Return))
		{
			ClosePopupButton();
		}
	}

	private void CreateRoomsWithSmartIcons()
	{
		// An inactive popup builds no cards.
		if (base.gameObject.activeInHierarchy)
		{
			List<NodeModel> smartIcons = new List<NodeModel>();
			GetAssetSmartIcons(ref smartIcons);
			AddSmartIcons(ref smartIcons, null);
			// The POSTLOGS event is broadcast once the cards have been built.
			BasicContext.EventManager.BroadcastEventImmediate("POSTLOGS", "", "", "Logs");
		}
	}

	private void callRecreateBubbles(string messageName, params object[] p)
	{
		StartCoroutine(ReCreateBubbles());
	}

	/// <summary>
	/// The old cards are destroyed first. Unity destroys objects at the end of the frame, so the
	/// half-second wait keeps CheckBubblesForImages from still counting the old children. The
	/// rebuild is skipped if the popup was deactivated during the wait.
	/// </summary>
	private IEnumerator ReCreateBubbles()
	{
		foreach (Transform item in CardContainer)
		{
			UnityEngine.Object.Destroy(item.gameObject);
		}
		yield return new WaitForSeconds(0.5f);
		if (base.gameObject.activeInHierarchy)
		{
			List<NodeModel> smartIcons = new List<NodeModel>();
			GetAssetSmartIcons(ref smartIcons);
			AddSmartIcons(ref smartIcons, null);
			BasicContext.EventManager.BroadcastEventImmediate("POSTLOGS", "", "", "Logs");
		}
	}

	private void GetAssetSmartIcons(ref List<NodeModel> smartIcons)
	{
		// With no asset nodes at all, no smart icons are collected.
		if (!UserData.MENodes.ContainsKey(NodeType.Asset))
		{
			return;
		}
		List<NodeModel> list = UserData.MENodes[NodeType.Asset].Values.ToList();
		if (list == null)
		{
			return;
		}
		// Only assets without a linked room take part; each one adds the qualifying smart icons.
		foreach (NodeModel item in list)
		{
			if (string.IsNullOrEmpty(item.LinkedRoomUUID))
			{
				GetSmartIcons(ref smartIcons, item);
			}
		}
	}

	private void GetSmartIcons(ref List<NodeModel> roomSmartIcons, NodeModel node)
	{
		if (node != null)
		{
			_ = node.UuId;
		}
		if (!UserData.MENodes.ContainsKey(NodeType.SmartIcon))
		{
			return;
		}
		List<NodeModel> list = UserData.MENodes[NodeType.SmartIcon].Values.ToList();
		if (list == null)
		{
			return;
		}
		foreach (NodeModel item in list)
		{
			// Icons with MyBubbleType 0 are skipped, and the Contains check stops repeated calls
			// for several assets from adding the same icon twice.
			if (item.MyBubbleType != 0 && !roomSmartIcons.Contains(item))
			{
				roomSmartIcons.Add(item);
			}
		}
	}

	private void AddSmartIcons(ref List<NodeModel> roomSmartIcons, NodeModel node)
	{
		if (node != null)
		{
			_ = node.UuId;
		}
		if (!UserData.MENodes.ContainsKey(NodeType.SmartIcon))
		{
			return;
		}
		List<NodeModel> list = UserData.MENodes[NodeType.SmartIcon].Values.ToList();
		if (list == null)
		{
			return;
		}
		foreach (NodeModel item in list)
		{
			// Same filter as GetSmartIcons. Each qualifying icon gets its own card, and the card
			// starts loading its image at once.
			if (item.MyBubbleType != 0)
			{
				UnityEngine.Object.Instantiate(CompetitionCardPrefab, CardContainer).GetComponent<CompetitionBubbleCard>().Init(item);
			}
		}
		CheckBubblesForImages();
	}

	/// <summary>
	/// Example: five cards, two of which have no image, show the missing-images message with "2".
	/// Submit availability is then re-evaluated from the form fields alone.
	/// </summary>
	public void CheckBubblesForImages()
	{
		MissingBubbleImages = false;
		int missingCount = 0;
		foreach (Transform item in CardContainer)
		{
			// A card whose image callback has not yet fired is counted as missing.
			if (!item.gameObject.GetComponent<CompetitionBubbleCard>().CardContainsImage)
			{
				MissingBubbleImages = true;
				missingCount++;
			}
		}
		if (!MissingBubbleImages)
		{
			MissingImagesErrorMessage.SetActive(value: false);
			AllBubblesCompletedMessage.SetActive(value: true);
		}
		else
		{
			MissingImagesErrorMessage.SetActive(value: true);
			MissingImagesNumberText.text = missingCount.ToString();
			AllBubblesCompletedMessage.SetActive(value: false);
		}
		ConditionalSubmitButtonCheck();
	}

	public void CancelButton()
	{
		// Buttons are disabled before the popup is hidden.
		ButtonPressManagerUpdate(activate: false);
		aja.SendMessage("HidePopup", new object[0]);
	}

	public void ClosePopupButton()
	{
		aja.SendMessage("ExitME", new object[0]);
		// FloorManager is optional; when it exists, its exit is run as well.
		if ((bool)Bubbles_ME.FloorManager.Instance)
		{
			Bubbles_ME.FloorManager.Instance.ButtonExit();
		}
		// Reports the current competition's id as submitted before the popup is hidden.
		aja.SendMessage("Competition_Submitted", "", "", UserData.CurrentCompetitionNode.UuId);
		aja.SendMessage("HidePopup", new object[0]);
	}

	public void OpenURLButton(string url)
	{
		Application.OpenURL(url);
	}

	public void ConditionalSubmitButtonCheck()
	{
		// The phone number is validated with US as the default region (see
		// StringExtension.IsPhoneNumber). For example, first "A", last "B" and a valid phone
		// enable the button, while an empty last name disables it.
		bool validPhone = PhoneNumber.text.IsPhoneNumber();
		if (FirstName.text.Length >= 1 && LastName.text.Length >= 1 && validPhone)
		{
			SubmitButton.Activate();
		}
		else
		{
			SubmitButton.Deactivate();
		}
	}

	public void SubmitYouEntryButton()
	{
		Submit();
	}

	public async void Submit()
	{
		NodeModel node = UserData.CurrentCompetitionNode;
		Debug.Log("[Compeitions] Submit Competition Popup - Id [" + node.UuId + "], Submit Competition");
		// Any earlier error is cleared and the buttons are disabled while the request is pending;
		// SubmitFail turns them back on.
		AllBubblesCompletedMessage.SetActive(value: true);
		SubmissionErrorMessage.SetActive(value: false);
		ButtonPressManagerUpdate(activate: false);
		// The two trailing parameters are the competition id and the name of the message for the
		// result; PostSubmission reads them back by position.
		aja.SendMessage("PostSubmission","","",node.UuId, "PostSubmissionResult");
	}

	public void PostSubmission(string filter, object[] p)
	{
		var top10Id = aja.ParseParam<string>(p, 0);
		var returnEvent = aja.ParseParam<string>(p, 1);
		// The entry goes with the name and phone the form requires, under the user's field names.
		string body = JsonConvert.SerializeObject(new { given_name = FirstName.text, family_name = LastName.text, phone_number = PhoneNumber.text.GetPhoneNumber(true) });
		// returnEvent is passed on as the message name, matching the PostSubmissionResult listener
		// registered in Start.
		APIService.BackgroundProcessAPIRequest(CAPINA.BuildWebRequest(NORMETOEndpoints.GetEndpointByNameNonAsyn("POST - CAPISubmitCompetitions", ""), Method.POST, top10Id, null, BuildData.GetClientInfo, bodyData: body), returnEvent);
	}

	public void PostSubmissionResult(string filter, object[] p)
	{
		// The first parameter is the web result, and its isSuccess flag alone picks the success or
		// failure path.
		var value = aja.ParseParam<SimpleWebResult>(p, 0);
		if (value.isSuccess)
		{
			SubmitSuccess(value.Message);
		}
		else
		{
			SubmitFail(value.Code, value.Message);
		}
	}

	public void SubmitSuccess(string result)
	{
		JsonConvert.DeserializeObject<CompetitionData>(result);
		// After this switch, Update treats Return as ClosePopupButton.
		Page1.SetActive(value: false);
		Page2.SetActive(value: true);
	}

	public void SubmitFail(int code, string result)
	{
		// The error code and message are not shown; the user sees only the generic error, with the
		// buttons and the submit check restored for a retry.
		AllBubblesCompletedMessage.SetActive(value: false);
		SubmissionErrorMessage.SetActive(value: true);
		ButtonPressManagerUpdate(activate: true);
		ConditionalSubmitButtonCheck();
	}

	public void UpdateCard(string messageName, params object[] p)
	{
		// Handler for "CheckCardImages", which each card sends after it reloads.
		CheckBubblesForImages();
	}

	public void ButtonPressManagerUpdate(bool activate)
	{
		// ButtonPressManager is optional; a missing or destroyed one is skipped by Unity's bool
		// conversion.
		if ((bool)(UnityEngine.Object)ButtonPressManager)
		{
			ButtonPressManager.ActivateButtons(activate);
		}
	}
}
