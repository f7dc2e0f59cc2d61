/*
 * Copies a node under a new name. A "DuplicateButtonPressed" message supplies the node and a
 * project flag and pre-fills the name field. Confirming swaps the form for a confirmation view and
 * sends "PostCopyNode", whose handler posts a background copy request naming "PostCopyNodeResult"
 * as the reply message. On success the result handler asks for the current workspace's projects or
 * the current project's floors to be reloaded. Node is set only by UpdateNodeData, so that message
 * must arrive before any confirm or copy handler runs.
 */
using System;
using FendaTo;
using Newtonsoft.Json.Linq;
using RestIntegration;
using RestService;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DraraVel.Eventing;
using BubblesPermissions;
public class DuplicateNode : MyMonoBehaviour
{
	[SerializeField] private GameObject Header1;
	[SerializeField] private GameObject Header2;
	[SerializeField] private GameObject NewName;
	[SerializeField] private GameObject Description;
	[SerializeField] private GameObject CancelButtonObject;
	[SerializeField] private GameObject ConfirmButtonObject;
	[SerializeField] private GameObject OkayButtonObject;
	[SerializeField] private Bubbles.Popups.Navigation.PopupButton ConfirmButton;
	[SerializeField] private TMP_InputField NewNameInputField;

	private NodeModel Node;
	private bool IsProject = false;

	private void Awake()
	{
		AddMessageListener(UpdateNodeData, "DuplicateButtonPressed");
		aja.AddMessageListener(PostCopyNode, "PostCopyNode");
		aja.AddMessageListener(PostCopyNodeResult, "PostCopyNodeResult");
		aja.AddMessageListener(CopyNodeUpdate, "CopyNodeUpdate");
	}

	private void UpdateNodeData(string filter, object[] p) {
		// p[0] must be a NodeModel and p[1] a bool, or the casts throw; a node titled "Lobby"
		// pre-fills "COPY of Lobby".
		Node = (NodeModel) p[0];
		string originalTitle = Node.Title;
		NewNameInputField.text = "COPY of " + originalTitle;
		IsProject = (bool) p[1];
	}

	public void ClickedConfirmButton() {
		string newTitle = NewNameInputField.text;
		string nodeType = Node.UuId;
		// The form is replaced by the Okay view at once, before the copy result arrives.
		CancelButtonObject.SetActive(false);
		ConfirmButtonObject.SetActive(false);
		Header1.SetActive(false);
		NewName.SetActive(false);
		OkayButtonObject.SetActive(true);
		Description.SetActive(true);
		Header2.SetActive(true);
		
		// The first element is the message name the background request replies to, the second the
		// typed title.
		aja.SendMessage("PostCopyNode", new object[] { "PostCopyNodeResult" ,newTitle});
	}

	public void PostCopyNode(string filter, object[] p)
	{
		string toSendMessage = aja.ParseParam<string>(p, 0);
		string newTitle = aja.ParseParam<string>(p, 1);
		JSONEndPoint jSONEndPoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("POST - CAPICreateCopy");
		// Default type id for nodes that are neither projects nor floors; the switch replaces it
		// for those two types.
		string nodeTypeId = "40730050-3c79-427b-a39a-69c224f7e988";
		switch (Node.Type)
		{
			case NodeType.Project:
				nodeTypeId = "58cd8565-9fa7-4d55-b7fe-4c39e0327c36";
				break;
			case NodeType.Floor:
				nodeTypeId = "ee6cf021-d5b2-4915-8289-303fce6e3786";
				break;
		}
		jSONEndPoint.SetParamValue("nodeId", Node.id);
		jSONEndPoint.SetParamValue("nodeTypeId", nodeTypeId);
		jSONEndPoint.SetParamValue("name", newTitle);
		// The outcome is not returned here; it arrives later as the message named in
		// toSendMessage.
		FendaTo.Services.APIService.BackgroundProcessAPIRequest(CAPINA.BuildWebRequest(jSONEndPoint, Method.POST, UserData.User.id, null, BuildData.GetClientInfo), toSendMessage);
	}

	public void PostCopyNodeResult(string filter, object[] p)
	{
		SimpleWebResult simpleWebResult = aja.ParseParam<SimpleWebResult>(p, 0);
		// A failed result sends nothing, and the popup stays on its confirmation view.
		if (simpleWebResult.isSuccess)
		{
			// A copied floor refreshes the floors of the current project; any other node type
			// refreshes the current workspace's projects.
			if (Node.Type != NodeType.Floor)
			{
				aja.SendMessage("GetWorkspaceProjectsUser", new object[] { UserData.CurrentWorkspaceNode.id, "GetWorkspaceProjectsUserResultCopy" });
			}
			else
			{
				aja.SendMessage("GetProjectFloors", new object[] { UserData.CurrentProjectNode.id, "GetProjectFloorsResult" });
			}
		}
	}

	public void CopyNodeUpdate(string filter, object[] p) {
		PopupHide();
	}

	public void PopupHide()
	{
		aja.SendMessage("HidePopup", "DuplicateNode");
	}

	public void OkayButton() {
		// Closes the settings popup the copy was started from, chosen by the flag from
		// UpdateNodeData, and then this popup.
		if (IsProject) {
			aja.SendMessage("HidePopup", "EditProject");
		} else {
			aja.SendMessage("HidePopup", "EditFloor");
		}
		PopupHide();
	}

	public void ValidateInputField(TMP_InputField inputField) {
		// Only an empty field disables confirm; a name of spaces still enables it.
		if (inputField.text == "") {
			ConfirmButton.Deactivate();
		} else {
			ConfirmButton.Activate();
		}
	}
}
