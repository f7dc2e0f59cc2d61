/*
 * Drives one navigation button bound to a node. Init stores the node, applies permission rules,
 * hands it to a NodeSync or requests a workspace patch, and sets the label. Each button hears
 * "NavButtonClick" and highlights itself only when its node UuId matches the clicked button's.
 * Shared-with-me messages flip inSharedWithMeState, which switches the label of root-level buttons
 * between "Shared with Me" and "Home". Dropdown actions open the people, chat, settings or delete
 * popups for the node and then send "DropdownButtonClicked".
 */
using System;
using DG.Tweening;
using DraraVel.Eventing;
using RestIntegration;
using RestService;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class NavUIButton : BaseCard {
	[SerializeField] private Image ButtonBackground;
	[SerializeField] private TextMeshProUGUI text;
	[SerializeField] private GameObject RightArrow;
	[SerializeField] private GameObject SettingsArrowContainer;
	[SerializeField] private GameObject BorderlineImageObject;
	[SerializeField] private GameObject DropDown;
	/// <summary>
	/// Titles longer than this are cut, e.g. a 30-character title shows its first 25 characters
	/// plus "..."; exactly 25 stays whole.
	/// </summary>
	private readonly int MaxCharCount = 25;
	private readonly Color32 HighlightColor = new Color32(64, 72, 76, 255);
	private readonly Color32 DefaultColor = new Color32(255, 255, 255, 255);
	private string title;
	private NodeSync ThisButtonSync;

	public string Title {
		get => title;
	}

	public override void Awake() {
		base.Awake();
		AddMessageListener(NewNaveButtonSelected, "NavButtonClick");
		AddMessageListener(SetStateShared, "SharedWithMeButtonClicked");
		AddMessageListener(SetStateShared, "ForceBreadcrumbsToShare");
		AddMessageListener(SetStateNotShared, "RevertBreadcrumbs");
		AddMessageListener(OnManagePeopleDeleteNonOwner, "OnManagePeopleDeleteNonOwner");
	}

	private void SetStateShared(string eventFilter, object[] p) {
		inSharedWithMeState = true;
		SetTitle();
	}

	private void SetStateNotShared(string eventFilter, object[] p) {
		inSharedWithMeState = false;
		SetTitle();
	}

	public void DropDownToggle() {

		aja.SendMessage("NavSettingsArrowClicked", new object[] {gameObject, DropDown});
	}

	private void NewNaveButtonSelected(string eventFilter, object[] p) {
		NavUIButton navUIButton = (NavUIButton) p[0];
		// If this button has no node the left side is null, so it is selected only when the
		// clicked side also yields null.
		SetSelected(Node?.UuId == navUIButton?.Node.UuId);
	}

	private void SetTitle() {
		NodeModel nodeModel = Node;
		// A missing node or a workspace node stands for the root level, so it gets a fixed label
		// instead of the node title.
		if (nodeModel == null || nodeModel.Type == NodeType.Workspace) {
			if (inSharedWithMeState) {
				title = "Shared with Me";
			}
			else {
				title = "Home";
			}
		}
		else {
			title = nodeModel.Title.Length <= MaxCharCount
				? nodeModel.Title
				: nodeModel.Title.Substring(0, MaxCharCount) + "...";
		}

		text.text = title;
	}

	public void Init(NodeModel node) {
		// Starts highlighted; SetSelected sets the colors again after each nav click.
		ButtonBackground.color = HighlightColor;
		Node = node;
		BubblesPermissions.PermissionRestrictedButton.InitAllButtons(gameObject, Node);
		ThisButtonSync = GetComponent<NodeSync>();
		// A NodeSync component takes over syncing; only without one is a node flagged isPatch sent
		// for a workspace patch.
		if (ThisButtonSync != null) {
			ThisButtonSync.Init(Node);
		}
		else if (Node.isPatch) {
			aja.SendMessage("PatchWorkspace", "", "", new object[] {Node, "PatchWorkspaceResult"});
		}

		// The label is set after Node is assigned so it reflects the new node; the parameterless
		// Init runs last.
		SetTitle();
		Init();
	}

	public void SetSelected(bool isSelected) {
		if (isSelected) {
			ButtonBackground.color = HighlightColor;
			text.color = DefaultColor;
			RightArrow.SetActive(false);
			BorderlineImageObject.SetActive(false);
			SettingsArrowContainer.SetActive(false);
		}
		else {
			ButtonBackground.color = DefaultColor;
			text.color = HighlightColor;
			RightArrow.SetActive(true);
			BorderlineImageObject.SetActive(true);
			// The settings arrow container is hidden in both states.
			SettingsArrowContainer.SetActive(false);
		}
	}

	public void OnClick() {
		CheckNodeExists();
		aja.SendMessage("CheckCreateChildrenPermissions", new object[] {Node});
	}

	public void PeopleClick() {
		aja.SendMessage("ShowPopup", new object[] {"ManagePeople", Node});
		aja.SendMessage("DropdownButtonClicked");
	}

	public void ChatClick() {
		aja.SendMessage("ShowPopup", new object[] {"NavigatorChat", Node, UserData.User, ""});
		aja.SendMessage("DropdownButtonClicked");
	}

	/// <summary>
	/// Static so callers without a button can open settings. Each type first stores the node in its
	/// matching UserData field, and a project also becomes CurrentNode; any other type only logs an
	/// error.
	/// </summary>
	public static void OpenSettings(NodeModel node, ODD_Messenger sender) {
		if (node.Type == NodeType.Project) {
			UserData.CurrentProjectNode = node;
			UserData.CurrentNode = node;
			sender.SendMessage("ShowPopup", "", "", new object[] {"EditProject", node});
		}
		else if (node.Type == NodeType.Floor) {
			UserData.CurrentFloorNode = node;
			sender.SendMessage("ShowPopup", "", "", new object[] {"EditFloor", node});
		}
		else if (node.Type == NodeType.Folder) {
			UserData.CurrentFolderNode = node;
			sender.SendMessage("ShowPopup", "", "", new object[] {"FolderSettings", node});
		}
		else {
			Debug.LogError($"Can't open settings for node type {node.Type}");
		}
	}

	public void SettingsClick() {
		OpenSettings(Node, aja);
		aja.SendMessage("DropdownButtonClicked");
	}

	public void DeleteClick() {
		// The DeleteNode popup gets no node parameter, so the target is handed over through
		// UserData.CurrentNode.
		UserData.CurrentNode = Node;
		aja.SendMessage("ShowPopup", new object[] {"DeleteNode"});
		aja.SendMessage("DropdownButtonClicked");
	}

	public void OnManagePeopleDeleteNonOwner(string filter, object[] p) {
		// After a non-owner is removed, the shared view reloads by resending its click message;
		// otherwise the current workspace's projects reload.
		if (inSharedWithMeState) {
			aja.SendMessage("SharedWithMeButtonClicked");
		}
		else {
			aja.SendMessage("GetWorkspaceProjectsUser", "", "",
				new object[]
					{UserData.CurrentWorkspaceNode.UuId, "GetWorkspaceProjectsUserResultUpdate"});
		}
	}
}
