using DraraVel;
using Newtonsoft.Json;
using RestService;
using UnityEngine;

namespace RestIntegration
{
	/// <summary>
	/// This base class for BubbleCard, DesignCard, and WorkspaceCard
	/// </summary>
	public class BaseCard : MyMonoBehaviour
	{
		/// <summary>
		/// Shared card are handled differently than the user's card
		/// </summary>
		[SerializeField] private bool SharedCard;
		/// <summary>
		/// Navigation button is used in the breadcrumb nav for moivng in and out of the folder / project hierarchy
		/// </summary>
		[SerializeField] private bool NavButton;

		/// <summary>
		/// Node data that is displayed by this card
		/// </summary>
		public NodeModel Node;
		/// <summary>
		/// The Current Node in the App
		/// </summary>
		public NodeModel CurrentNode;
		/// <summary>
		/// THe Node you can Delete currently
		/// </summary>
		public NodeModel NodeToDelete;

		/// <summary>
		/// Used when we want to edit this node
		/// </summary>
		protected bool Edit;
		/// <summary>
		/// Used when we want to manage people for this node
		/// </summary>
		protected bool People;
		/// <summary>
		/// Used when we want to chat about this node
		/// </summary>
		protected bool Chat;

		/// <summary>
		/// Are the current cards showing the shared with me cards?
		/// </summary>
		protected bool inSharedWithMeState;

		/// <summary>
		/// Send Message back to this card when the node data has been loading
		/// </summary>
		private string ReturnEvent;
		/// <summary>
		/// This is used to determine hit we should respond to the NodeExists API call for this card
		/// </summary>
		private eNodeExistsState NodeExsitsState;
		/// <summary>
		/// Whether the shared with me view is currently shown
		/// </summary>
		private static bool ShareWithMeState;

		#region MonoBehaviour

		// Awake is called when the script instance is loaded
		private void Awake() => base.Awake();

		// Start is called before the first frame update
		private void Start()
		{
			aja.AddMessageListener(BaseCardSetSharedWithMeState, "BaseCardSetSharedWithMeState");

			// Shared cards and breadcrumb buttons skip the search listeners. Search filtering and
			// reset only ever hide or show regular cards.
			if (SharedCard || NavButton)
			{
			}
			else
			{
				aja.AddMessageListener(SearchFilter, "SearchFilter");
				aja.AddMessageListener(SearchShowType, "SearchShowType");
				aja.AddMessageListener(SearchReset, "SearchReset");
			}
		}

		#endregion MonoBehaviour

		#region Our Methods

		/// <summary>
		/// Creates the return event
		/// Adds listener for return event 
		/// </summary>
		public void Init()
		{
			// The prefix keeps a breadcrumb button from sharing a return event with a normal card
			// for the same node. Without it, both would receive each other's CheckNodeExists
			// responses.
			ReturnEvent = NavButton ? "NavButton_" + Node.id : Node.id;
			if (SharedCard)
				ReturnEvent = "SharedButton_" + Node.id;
			CurrentNode = Node;
			aja.AddMessageListener(CheckNodeExists, "CheckNodeExists", ReturnEvent);
		}

		/// <summary>
		/// Update the ShareWithMeState 
		/// </summary>
		public void BaseCardSetSharedWithMeState(string filter, object[] p) => ShareWithMeState = aja.ParseParam<bool>(p, 0);

		/// <summary>
		/// Sends the NodeExists API Call
		/// 
		/// This is used when the card is clicked.  The API call handles the Permissions and file deletion scenarios
		/// </summary>
		public void CheckNodeExists()
		{
			DesignWithBubblesService.Instance.ProgressLoadingMesssge = "Loading...";
			aja.SendMessage("ShowPopup", "", "", "ProgressBar");
			aja.SendMessage("PostNodeExists", "", "", Node.id, Node.typeId, ReturnEvent, "CheckNodeExists");

			// The state is reset to Original on every click. The first response is therefore
			// always read as being about this card's own node, not about a workspace check left
			// over from an earlier click.
			NodeExsitsState = eNodeExistsState.Original;
		}

		/// <summary>
		/// Here is the response from the API call to determine of the node still exits and the user has access for the card
		/// </summary>
		public void CheckNodeExists(string filter, object[] p)
		{
			SimpleWebResult WebResult = aja.ParseParam<SimpleWebResult>(p, 0);
			// When the call fails, the ProgressBar popup opened in CheckNodeExists() is hidden
			// and a message is shown.
			if (WebResult.isSuccess)
			{
				var response = JsonConvert.DeserializeObject<PostNodeExistsResponse>(WebResult.Message);
				if (response.userCanAccess)
				{
					NodeExists();
				}
				else
				{
					NodeDoesNotExist();
				}
			}
			else
			{
				aja.SendMessage("HidePopup", "", "", "ProgressBar");
				aja.SendMessage("ShowPopup", "", "", "CommonMessage", "Unable to load. Please try again.");
			}
		}

		/// <summary>
		/// The Node or it's parent still exists
		/// Do different things depending on what you pressed and the return sate
		/// </summary>
		private void NodeExists()
		{
			// One response handler serves up to two round trips. NodeExsitsState records which
			// node the last PostNodeExists asked about: Original means this card, Workspace means
			// CurrentNode.
			switch (NodeExsitsState)
			{
				case eNodeExistsState.Original:
					NodeExistsOriginal();
					break;

				case eNodeExistsState.Parent:
					RemoveNodeAndUpdate(Node);
					break;

				case eNodeExistsState.Workspace:
					if (Node.ParentType == NodeType.Workspace)
					{
						ShowCurrentWorkspace();
					}
					else
					{
						// The node sits below a folder or project and its workspace still exists.
						// In the shared-with-me view, the view is refreshed in place instead of
						// switching to the workspace.
						if (ShareWithMeState)
						{
							RemoveNodeAndUpdate(Node, true);
							aja.SendMessage("SharedWithMeButtonClicked");
						}
						else
						{
							ShowCurrentWorkspace();
						}
					}
					break;
			}
		}

		/// <summary>
		/// Open Edit Popup if allowed 
		/// Get the Entities if we can't open the ME
		/// </summary>
		private void NodeExistsOriginal()
		{
			if (Edit)
			{
				NavUIButton.OpenSettings(Node, aja);
			}
			else if (People)
			{
				aja.SendMessage("ShowPopup", "", "", "ManagePeople", Node);
			}
			else if (Chat)
			{
				aja.SendMessage("ShowPopup", "", "", "NavigatorChat", Node, UserData.User);
				aja.SendMessage("HidePopup", "", "", "ProgressBar");
			}
			else if (NavButton)
			{
				if (inSharedWithMeState)
				{
					aja.SendMessage("CardViewIsEmpty", false);
					aja.SendMessage("SharedWithMeButtonClicked");
				}
				else
				{
					aja.SendMessage("NavButtonClick", this);
					if (Node.Type == NodeType.Folder)
					{
						UserData.CurrentFolderNode = Node;
					}

					if (Node.Type == NodeType.Workspace)
					{
						if (UserData.UINodes.ContainsKey(NodeType.Folder))
						{
							UserData.UINodes[NodeType.Folder].Clear();
						}
						if (UserData.UINodes.ContainsKey(NodeType.Project))
						{
							UserData.UINodes[NodeType.Project].Clear();
						}

						aja.SendMessage("SearchGetWorkspaceChildren");
					}
				}
			}
			else
			{
				aja.SendMessage("SearchResetAll", "", "", false);
				switch (Node.Type)
				{
					case NodeType.Folder:
						UserData.CurrentFolderNode = Node;
						UserData.CurrentNode = UserData.CurrentFolderNode;
						aja.SendMessage("GetFolderChildren", UserData.CurrentFolderNode, "GetFolderChildrenResult");
						aja.SendMessage("SearchGetNodeChildren", "", "", true);
						break;

					case NodeType.Project:
						UserData.CurrentProjectNode = Node;
						UserData.CurrentNode = UserData.CurrentProjectNode;
						if (SharedCard)
						{
							aja.SendMessage("GetProjectFloors", "", "", UserData.CurrentProjectNode.id, "GetSharedWithMeProjectFloorsResult");
						}
						else
						{
							aja.SendMessage("GetProjectFloors", "", "", UserData.CurrentProjectNode.id, "GetProjectFloorsResult");
							aja.SendMessage("SearchGetNodeChildren", "", "", false);
						}
						break;

					case NodeType.Floor:
						// A floor opened from search or a shared list may have no current project,
						// or a different one. The project is resolved from the cached nodes by parentProjectId.
						var floorProject = UserData.GetNode(NodeType.Project, Node.parentProjectId);
						if (floorProject != null)
						{
							UserData.CurrentProjectNode = floorProject;
						}

						UserData.CurrentFloorNode = Node;
						UserData.CurrentNode = UserData.CurrentFloorNode;
						GetNodesAndOpenME(Node, this);
						break;
				}
			}
		}

		/// <summary>
		/// The Node or it's parent not longer exist
		/// Do different things depending on what you pressed and the return sate
		/// </summary>
		private void NodeDoesNotExist()
		{
			switch (NodeExsitsState)
			{
				case eNodeExistsState.Original:
					if (UserData.UINodes.ContainsKey(Node.ParentType))
					{
						if (UserData.UINodes[Node.ParentType].ContainsKey(Node.parentUuId) && !ShareWithMeState)
						{
							// Reached when the card's parent is still cached and the
							// shared-with-me view is off. The card's workspace is then looked up
							// by workspaceId and checked again. This indexer throws if the
							// Workspace bucket or that id is absent.
							CurrentNode = UserData.UINodes[NodeType.Workspace][Node.workspaceId];
							// Reuses ReturnEvent, so the answer comes back to this card's
							// CheckNodeExists handler. NodeExsitsState then decides what that
							// answer means.
							aja.SendMessage("PostNodeExists", "", "", CurrentNode.id, CurrentNode.typeId, ReturnEvent, "CheckNodeExists");
							NodeExsitsState = eNodeExistsState.Workspace;
						}
						else
						{
							RemoveNodeAndUpdate(Node);
							ClearUINodes();
							aja.SendMessage("CardViewIsEmpty", false);
							aja.SendMessage("SharedWithMeButtonClicked");
						}
					}
					else
					{
						// No cached parent bucket and no parent type means the node was itself a
						// root. The user falls back to the personal workspace. Any other parent
						// type with no cached bucket does nothing.
						if (Node.ParentType == NodeType.Undefined)
						{
							ShowPersonalWorkspace();
						}
					}
					break;

				case eNodeExistsState.Parent:
					// Unlike the Original branch, this indexes the Workspace bucket without
					// ContainsKey, so it assumes workspaces are always cached.
					if (UserData.UINodes[NodeType.Workspace].ContainsKey(Node.workspaceId))
					{
						CurrentNode = UserData.UINodes[NodeType.Workspace][Node.workspaceId];
						aja.SendMessage("PostNodeExists", "", "", CurrentNode.id, CurrentNode.typeId, ReturnEvent, "CheckNodeExists");
						NodeExsitsState = eNodeExistsState.Workspace;
					}
					break;

				case eNodeExistsState.Workspace:
					ShowPersonalWorkspace();
					break;
			}
		}

		/// <summary>
		/// The Commons scripts use chained commands so the minimum index for the Root cards need to be 1
		/// </summary>
		public void RemoveNodeAndUpdate(NodeModel node, bool parentNodeDoesNotExist = false)
		{
			string message = string.Format("The {0} {1} has been removed", node.Type, node.name);

			if (parentNodeDoesNotExist)
			{
				message += ShareWithMeState ? "\n\nShowing Shared With Me" : "\n\nShowing the Workspace";
				aja.SendMessage("ShowPopup", "", "", "CommonMessage", message);
			}
			else
			{
				aja.SendMessage("ConfirmDeleteNode", node, true);
				aja.SendMessage("ShowPopup", "", "", "CommonMessage", message);

				if (!inSharedWithMeState)
				{
					aja.SendMessage("HidePopup", "", "", "ProgressBar");
					// Children.Count <= 1 treats the node being removed as the parent's last
					// child. The count may still include this node when the check runs.
					if (UserData.UINodes.ContainsKey(node.ParentType) && UserData.UINodes[node.ParentType].ContainsKey(node.parentUuId) && UserData.UINodes[node.ParentType][node.parentUuId].Children.Count <= 1)
					{
						// These calls pass "" padding before the flag, while the shared-view calls
						// below pass the flag directly. Each form is kept as it appears in the
						// shown code.
						aja.SendMessage("CardViewIsEmpty", "", "", true);
					}
				}
				else
				{
					aja.SendMessage("CardViewIsEmpty", false);
					aja.SendMessage("SharedWithMeButtonClicked");
				}
			}
		}

		/// <summary>
		/// The shared with me card needs star its own workspace
		/// </summary>
		private void ShowCurrentWorkspace()
		{
			RemoveNodeAndUpdate(Node, true);
			// CurrentNode was set to the card's workspace in NodeDoesNotExist, which made the
			// second existence check. Deeper selections are cleared so no stale folder, project or
			// floor stays current.
			UserData.CurrentWorkspaceNode = CurrentNode;
			UserData.CurrentFolderNode = null;
			UserData.CurrentProjectNode = null;
			UserData.CurrentFloorNode = null;
			ClearUINodes();

			aja.SendMessage("SetTitle", "", "", UserData.CurrentWorkspaceNode, true);
			aja.SendMessage("RevertBreadcrumbs");
			aja.SendMessage("InitUI");
			aja.SendMessage("GetWorkspaceProjectsUser", "", "", UserData.CurrentWorkspaceNode.id, "GetWorkspaceProjectsUserResultWorkspaceCard");
			aja.SendMessage("HidePopup", "", "", "ProgressBar");
		}

		/// <summary>
		/// If the workspace does not exist, show the personal workspace
		/// </summary>
		private void ShowPersonalWorkspace()
		{
			// CurrentNode is the workspace that failed the existence check, so its name is read
			// before CurrentNode is replaced below.
			string message = "Workspace " + CurrentNode.name + " has been removed\n\nShowing your Personal Workspace";
			aja.SendMessage("ShowPopup", "", "", "CommonMessage", message);

			// Picks the first workspace whose type is "Personal". If none is found, CurrentNode
			// keeps the removed workspace and the view reloads it.
			foreach (var item in UserData.UINodes[NodeType.Workspace])
			{
				if (item.Value.type == "Personal")
				{
					CurrentNode = item.Value;
					break;
				}
			}

			UserData.CurrentWorkspaceNode = CurrentNode;
			UserData.CurrentFolderNode = null;
			UserData.CurrentProjectNode = null;
			UserData.CurrentFloorNode = null;

			ClearUINodes();
			aja.SendMessage("CloseShareWithMeView");
			aja.SendMessage("SetTitle", "", "", UserData.CurrentWorkspaceNode, true);
			aja.SendMessage("RevertBreadcrumbs");
			aja.SendMessage("InitUI");

			aja.SendMessage("GetWorkspaceProjectsUser", "", "", UserData.CurrentWorkspaceNode.id, "GetWorkspaceProjectsUserResultWorkspaceCard");
			aja.SendMessage("HidePopup", "", "", "ProgressBar");
		}

		public void ClearUINodes()
		{
			if (UserData.UINodes.ContainsKey(NodeType.Folder))
			{
				UserData.UINodes[NodeType.Folder].Clear();
			}
			if (UserData.UINodes.ContainsKey(NodeType.Project))
			{
				UserData.UINodes[NodeType.Project].Clear();
			}
		}

		/// <summary>
		/// Floor only, a support method
		/// </summary>
		public async void GetNodesAndOpenME(NodeModel node, MyMonoBehaviour sender)
		{
			// If entities fail to load, the method returns early. The ME is not opened and any
			// popup shown earlier is left as it was.
			bool entitiesResult = await REST.GetMEEntities(UserData.User.id, UserData.CurrentWorkspaceNode.UuId, node.UuId);
			if (!entitiesResult)
				return;

			aja.SendMessage("FloorEditME");
			aja.SendMessage("SearchShow", "", "", false);
		}

		public void SearchFilter(string search, NodeType type)
		{
			bool show = false;
			// The match is a case-insensitive substring test, done by upper-casing both sides. An
			// empty search shows every card of the matching type.
			string name = Node.name.ToUpper();
			// Undefined means no type filter. Any other type hides every card of a different type,
			// whatever its name.
			if (type == NodeType.Undefined)
				show = name.Contains(search.ToUpper());
			else
			{
				if (Node.Type == type)
					show = name.Contains(search.ToUpper());
			}
			gameObject.SetActive(show);
		}

		public void SearchFilter(string filter, object[] p)
		{
			string search = aja.ParseParam<string>(p, 0);
			NodeType type = aja.ParseParam<NodeType>(p, 1);
			SearchFilter(search, type);
		}

		public void SearchShowType(string filter, object[] p)
		{
			string search = aja.ParseParam<string>(p, 0);
			NodeType type = aja.ParseParam<NodeType>(p, 1);
			SearchFilter(search, type);
		}

		public void SearchReset(string filter, object[] p)
		{
			NodeType type = aja.ParseParam<NodeType>(p, 0);
			// Undefined shows every card. A specific type shows only cards of that type.
			if (type == NodeType.Undefined)
				gameObject.SetActive(true);
			else
				gameObject.SetActive(Node.Type == type);
		}

		#endregion Our Methods
	}
}
