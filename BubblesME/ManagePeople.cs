/*
 * Shows everyone who can access one node as a list of rows, and lets permitted users open the two
 * invite popups. Start takes the node from the popup parameters and swaps it for the copy UserData
 * holds, sets the invite buttons from the current role, registers three reply handlers and then
 * requests the node's members and the workspace's members. GetNodeMembersResponse stores confirmed
 * and pending members on both node copies and calls ProcessMembers to rebuild the rows.
 * GetWorkspaceMembersResponse only stores the workspace list that OpenInviteFromWorkspace filters.
 * Every invite reply starts the same pair of requests again.
 */
using Bubbles;
using BubblesPermissions;
using FendaTo.Framework;
using Newtonsoft.Json;
using DraraVel.Eventing;
using RestIntegration;
using RestIntegration.Metadata;
using RestService;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class ManagePeople : MyMonoBehaviour
{
    /// <summary>
    /// Instantiated once per shown person; each copy must carry a Member component, which
    /// CreateRows initializes.
    /// </summary>
    [SerializeField] private GameObject PersonPrefab;
    [SerializeField] private GameObject PersonParent;

    private NodeModel Node;
    /// <summary>
    /// Set by each successful node-members reply; while it is null, ProcessMembers draws no rows.
    /// </summary>
    private NodeMember[] ConfirmedMembers;
    /// <summary>
    /// Set only by a successful workspace reply; OpenInviteFromWorkspace treats null as an empty
    /// list.
    /// </summary>
    private NodeMember[] AllWorkspaceMembers;
    private NodeMember[] PendingMembers;
    /// <summary>
    /// Rows currently on screen, kept so RemoveAllRows can destroy them before a rebuild; the list
    /// is created on first use.
    /// </summary>
    private List<GameObject> createdRows;

    [SerializeField] Transform PersonDropdownContainer;

    [SerializeField] private Button InviteEmailButton;
    [SerializeField] private Button InviteWorkspaceButton;

    public void Start()
    {
        var parameters = PopupManager.GetPopupParameters("ManagePeople", true);
        // Index 1 of the ManagePeople popup parameters holds the node; it is then replaced by the
        // UserData copy with the same Type and UuId.
        Node = (NodeModel)parameters[1];
        Node = UserData.GetNode(Node.Type, Node.UuId);

        // Enable/disable invite buttons depending if user has permission
        bool hasInvitePermission = RoleData.IsPermitted(Node.CurrentUserRoleID, Permissions.SHARING_ADD_NON_OWNER_ROLE);
        InviteEmailButton.interactable = hasInvitePermission;
        InviteWorkspaceButton.interactable = hasInvitePermission;

        // Handlers must be registered before RefreshAllMembers sends requests naming these reply
        // messages.
        aja.AddMessageListener(InviteResponse, "InviteResponse");
        aja.AddMessageListener(GetNodeMembersResponse, "GetNodeMembersResponse");
        aja.AddMessageListener(GetWorkspaceMembersResponse, "GetWorkspaceMembersResponse");

        RefreshAllMembers();
    }

    void RefreshAllMembers()
    {
        aja.SendMessage("ShowPopup", "ProgressBar");
        // Both requests use the GetNodeMembers message; only the id (node or workspace) and the
        // reply message name differ, and that name routes each reply to its own handler.
        aja.SendMessage("GetNodeMembers", "", "", Node.id, "GetNodeMembersResponse");
        aja.SendMessage("GetNodeMembers", "", "", Node.workspaceId, "GetWorkspaceMembersResponse");
    }

    void GetNodeMembersResponse(string eventFilter, object[] p)
    {

        SimpleWebResult result = aja.ParseParam<SimpleWebResult>(p, 0);
        // On failure nothing is stored and the old rows stay, but the progress bar is still hidden
        // below.
        if (result.isSuccess)
        {
            MemberResponse response = JsonConvert.DeserializeObject<MemberResponse>(result.Message, JSONHelper.GetDefaultJSONSetting);
            PendingMembers = response.nodeMembers.pendingMembers;
            ConfirmedMembers = response.nodeMembers.members;

            // Put the returned members into the node
            NodeModel foundNode = UserData.GetNode(Node.Type, Node.UuId);
            if (foundNode != null)
            {
                foundNode.Members = ConfirmedMembers;
                foundNode.pendingMembers = PendingMembers;
            }

            // Update the local node as well
            Node.Members = ConfirmedMembers;
            Node.pendingMembers = PendingMembers;

            ProcessMembers();
        }
        aja.SendMessage("HidePopup", "ProgressBar");
    }

    private void GetWorkspaceMembersResponse(string eventFilter, object[] p)
    {
        SimpleWebResult result = aja.ParseParam<SimpleWebResult>(p, 0);
        if (result.isSuccess)
        {
            MemberResponse response = JsonConvert.DeserializeObject<MemberResponse>(result.Message, JSONHelper.GetDefaultJSONSetting);
            UserData.SetRemoteUsers(response.nodeMembers.members);
            AllWorkspaceMembers = response.nodeMembers.members;
        }
    }

    void ProcessMembers()
    {
        if (ConfirmedMembers == null)
        {
            return;
        }

        // The owner role id depends on the node type. The first confirmed member holding it
        // supplies its role assignment id, and if nobody holds it the marker "UNDEFINED" is used.
        // That value reaches every row as Member.Init's ownerId.
        string ownerId = RoleData.GetRoleIdByName(Node.Type.ToString(), RoleData.eRoleLevel.Owner);
        string userRolAssignmentId = "UNDEFINED";
        foreach (var cm in ConfirmedMembers)
        {
            if (cm.RoleID == ownerId)
            {
                userRolAssignmentId = cm.RoleAssignmentID;
                break;
            }
        }

        // Old rows go first so repeated replies do not stack; confirmed rows are added before
        // pending rows.
        RemoveAllRows();
        CreateRows(ConfirmedMembers, false, userRolAssignmentId);
        CreateRows(PendingMembers, true, userRolAssignmentId);
    }

    void RemoveAllRows()
    {
        if (createdRows == null)
        {
            createdRows = new List<GameObject>();
        }
        foreach (var row in createdRows)
        {
            Destroy(row);
        }
        createdRows.Clear();
    }

    /// <summary>
    /// Create a row for each person with member access to the current node
    /// </summary>
    /// <param name="Members">Members with membership to the node</param>
    /// <param name="isPend">Is this member's invitation still pending</param>
    void CreateRows(NodeMember[] Members, bool isPend, string ownerId)
    {
        if (Members == null)
        {
            return;
        }

        // Ensure only one row per person
        List<string> emails = new List<string>();

        // Both branches build rows the same way; isPend is passed through to Init, which decides
        // how the row looks.
        if (isPend)
        {
            foreach (var t in Members)
            {
                if (!emails.Contains(t.EmailAddress))
                {
                    GameObject go = Instantiate(PersonPrefab, PersonParent.transform);
                    Member userRow = go.GetComponent<Member>();
                    // A non-empty workspaceRoleID counts as workspace membership; Member.Init
                    // labels confirmed members without it, other than the signed-in user, as
                    // guests.
                    bool isWorkspaceMember = !string.IsNullOrEmpty(t.workspaceRoleID);
                    userRow.Init(t.UserID, t.EmailAddress, Node, isPend, isWorkspaceMember, ownerId);
                    createdRows.Add(go);
                    emails.Add(t.EmailAddress);
                }
            }
        }
        else
        {
            foreach (var n in Members)
            {
                if (!emails.Contains(n.EmailAddress))
                {
                    GameObject go = Instantiate(PersonPrefab, PersonParent.transform);
                    Member userRow = go.GetComponent<Member>();
                    bool isWorkspaceMember = !string.IsNullOrEmpty(n.workspaceRoleID);
                    userRow.Init(n.UserID, n.EmailAddress, Node, isPend, isWorkspaceMember, ownerId);
                    createdRows.Add(go);
                    emails.Add(n.EmailAddress);
                }
            }
        }
    }

    void InviteResponse(string eventFilter, object[] p)
    {
        bool isSuccess = aja.ParseParam<bool>(p, 0);
        // Parameter 0 is the success flag and parameter 1 is this flag, in that order.
        bool wasLastUserRolesCleared = aja.ParseParam<bool>(p, 1); // Was the last role belonging to the paramater node cleared by this invite?

        // The member list is re-requested after every invite reply.
        RefreshAllMembers();

        // Close popup and inform nodetree that this node needs to refresh if the node's last role was cleared, and this node is not an owner
        if (wasLastUserRolesCleared && !Node.Owner)
        {
            Close();
            aja.SendMessage("OnManagePeopleDeleteNonOwner");
        }

        aja.SendMessage("HidePopup", "ProgressBar");
    }

    public void OpenInviteViaEmail()
    {
        aja.SendMessage("ShowPopup", "InviteViaEmail", Node);
    }

    public void OpenInviteFromWorkspace()
    {
        // Workspace members minus the node's confirmed members, matched by
        // NodeMember.DistinctUsersComparer. For example, workspace {A, B, C} and node {A} give {B,
        // C}; Except also drops repeats from the result.
        NodeMember[] membersOnlyInWorkspace = (AllWorkspaceMembers ?? new NodeMember[0]).Except(ConfirmedMembers, NodeMember.DistinctUsersComparer)?.ToArray();
        aja.SendMessage("ShowPopup", "InviteFromWorkspace", membersOnlyInWorkspace, Node);
    }


    public void Close()
    {
        // Hides this popup through the same message system that opened it.
        aja.SendMessage("HidePopup", "ManagePeople");
    }

}
