using BubblesPermissions;
using FendaTo.Framework;
using RestIntegration;
using TMPro;
using UnityEngine;

/// <summary>
/// One member's access to a node, opened from a people row: the member and their role, a role picker for an owner or
/// admin, and the way to the RemoveAccess and TransferOwnership popups.
/// </summary>
public class ManageAccessPopup : MyMonoBehaviour
{
    [SerializeField] private TextMeshProUGUI nameField;
    [SerializeField] private TextMeshProUGUI CurrentRole;
    [SerializeField] private GameObject roleDropDownParent;
    [SerializeField] private GameObject roleDropDownPrefab;
    [SerializeField] private GameObject RemoveAccessButton;
    [SerializeField] private GameObject TransferOwnershipButton;

    private string remoteUserId;
    private NodeModel node;
    private bool isPending;
    private NodeMember member;

    public void Start()
    {
        // Parameter order: user id, email, node, pending flag, the owner's role assignment id, starting at index 1.
        var args = PopupManager.GetPopupParameters("ManageAccess");
        remoteUserId = (string)args[1];
        string email = (string)args[2];
        node = (NodeModel)args[3];
        isPending = (bool)args[4];
        string ownerId = (string)args[5];

        member = RoleData.FindHighestRankingRole(email, isPending ? node.pendingMembers : node.Members);
        nameField.text = isPending ? email : member.GetMemberDisplayName();
        CurrentRole.text = RoleData.GetRoleLevelDisplayName(member.RoleID);

        // The owner's own access is not changed here; an owner or admin changes the others' roles, and only the owner
        // hands the node on, to a member who has accepted.
        bool isOwnerRow = member.RoleAssignmentID == ownerId;
        bool isOwner = node.CurrentUserRoleID == RoleData.GetRoleIdByName(node.Type.ToString(), RoleData.eRoleLevel.Owner);
        bool isAdmin = node.CurrentUserRoleID == RoleData.GetRoleIdByName(node.Type.ToString(), RoleData.eRoleLevel.Admin);
        roleDropDownParent.SetActive(!isOwnerRow && (isOwner || isAdmin));
        RemoveAccessButton.SetActive(!isOwnerRow && (isOwner || isAdmin));
        TransferOwnershipButton.SetActive(!isOwnerRow && isOwner && !isPending);

        if (roleDropDownParent.activeSelf)
        {
            PopulateRoleDropDown();
            aja.AddMessageListener(RoleSelected, "RoleSelected");
        }
    }

    void PopulateRoleDropDown()
    {
        foreach (var kvp in RoleData.Roles)
        {
            string displayName = RoleData.GetRoleLevelDisplayName(kvp.Key);
            // Ownership moves only through TransferOwnership.
            if (displayName == null || displayName == "Owner" || !RoleData.NodeTypeMatch(kvp.Value.nodeTypeId, node.Type))
            { continue; }
            Instantiate(roleDropDownPrefab, roleDropDownParent.transform).GetComponent<RoleSelection>().Init(kvp.Key, displayName);
        }
    }

    void RoleSelected(string eventFilter, object[] p)
    {
        string roleId = (string)p[0];
        if (isPending)
        {
            aja.SendMessage("ChangeRoleAssignmentPending", "", "", member.RoleAssignmentID, roleId, node.id);
        }
        else
        {
            aja.SendMessage("ChangeRoleAssignment", "", "", member.RoleAssignmentID, roleId);
        }

        PopupHide();
        aja.SendMessage("ShowPopup", "", "", "ProgressBar");
    }

    public void OpenRemoveAccess()
    {
        aja.SendMessage("ShowPopup", "", "", "RemoveAccess", member.RoleAssignmentID, node, isPending, nameField.text);
        PopupHide();
    }

    public void OpenTransferOwnership()
    {
        aja.SendMessage("ShowPopup", "", "", PopupName.TransferOwnership, node.id, remoteUserId);
        PopupHide();
    }

    public void PopupHide()
    {
        aja.SendMessage("HidePopup", "ManageAccess");
    }
}
