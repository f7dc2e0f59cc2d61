/*
 * Runs a popup that invites an existing workspace member to a node with a chosen role. Start reads
 * the popup parameters, fills a TMP dropdown with one option per distinct UserID, and instantiates
 * a RoleSelection row for each role that may be offered. Role rows broadcast "RoleSelected", which
 * stores the role id here. The dropdown's change handler updates selectedMem and redraws the
 * caption. OnSubmit sends the member's UserID and the stored role id with the node id, then hides
 * the popup and shows the progress bar.
 */
using RestIntegration;
using RestService;
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using BubblesPermissions;
using TMPro;
using UnityEngine.UI;

public class InviteFromWorkspace : MyMonoBehaviour
{
    [SerializeField] GameObject memberDropDownParent;
    [SerializeField] GameObject memberDropDownPrefab;
    /// <summary>
    /// Holds the result of RoleData.GetMembersFilteredByExplicit over the popup's member parameter;
    /// when it is null, no member options are built.
    /// </summary>
    NodeMember[] WorkspaceMembers;
    NodeModel UINode;
    [SerializeField] GameObject roleDropDownParent;
    [SerializeField] GameObject roleDropDownPrefab;
    NodeMember selectedMem;
    string selectedRoleId;

    [SerializeField] TMP_Dropdown Dropdown;
    [SerializeField] Image AssignmentCaptionImage;
    [SerializeField] TextMeshProUGUI AssignmentCaptionInitials;
    public Dictionary<string, NodeMember> Members;

    void Start()
    {
        // Index 1 holds the member array and index 2 the target node; index 0 is not read here.
        var parms = FendaTo.Framework.PopupManager.GetPopupParameters(GetType().Name);
        var forms = (NodeMember[])parms[1];
        WorkspaceMembers = RoleData.GetMembersFilteredByExplicit(forms, "");
        UINode = (NodeModel)parms[2];
        if (WorkspaceMembers != null)
        { 
           CreateDropdownAssignmentsOptions();
        }

        PopulateRoleDropDown();
        // Role rows send their id as the first parameter, and only the latest selection is kept.
        aja.AddMessageListener(SelectionMadeRole, "RoleSelected");
    }

    void SelectionMadeRole(string eventFilter, object[] p)
    {
        selectedRoleId = (string)p[0];
    }

    public void OnSubmit()
    {
        // The email slot is empty because the invitee is named by UserID. selectedMem is the first
        // member until the dropdown changes, and selectedRoleId stays null until a role row is
        // picked.
        aja.SendMessage("InviteUserNode", "", "", UINode.id, "", selectedMem.UserID, selectedRoleId);
        Close();
        aja.SendMessage("ShowPopup", "", "", "ProgressBar");
    }

    public void Close()
    {
        aja.SendMessage("HidePopup", GetType().Name);
    }

    void PopulateRoleDropDown()
    {
        foreach (var kvp in RoleData.Roles)
        {
            string roleLookasideId = kvp.Key;
            string displayName = RoleData.GetRoleLevelDisplayName(roleLookasideId);
            // Roles without a display name and the Owner level are skipped, as are roles whose
            // node type doesn't match the target node.
            if (displayName == null || displayName == "Owner")
            { continue; }
            var roleMetadata = kvp.Value;
            if(!RoleData.NodeTypeMatch(roleMetadata.nodeTypeId, UINode.Type))
            { continue; }
            var DDenty = Instantiate(roleDropDownPrefab, roleDropDownParent.transform);
            DDenty.GetComponent<RoleSelection>().Init(roleLookasideId, displayName);
        }
        
    }

    private void Update()
    {
        // The caption image is re-enabled on every frame, whatever SetDropdownCaption or the
        // dropdown did to it.
        if (AssignmentCaptionImage != null)
        {
            AssignmentCaptionImage.enabled = true;
        }
    }

    private void CreateDropdownAssignmentsOptions()
    {
        Members = new Dictionary<string, NodeMember>();
        for (var i = 0; i < WorkspaceMembers.Length; i++)
        {
            var node = WorkspaceMembers[i];

            // Only the first entry per UserID is kept. For members A(u1), B(u2), C(u1) the
            // dictionary holds u1→A and u2→B, giving two options.
            if (!Members.ContainsKey(node.UserID))
            {
                Members.Add(node.UserID, node);
            }
        }
        // A dropdown index is later mapped back to a member by its position in Members. The
        // options are built by enumerating the same dictionary, which keeps the positions aligned.
        selectedMem = Members.ElementAt(0).Value;
        var options = CreateAssignmentOptions(Members);
        Dropdown.ClearOptions();
        Dropdown.AddOptions(options);
        SetDropdownCaption(Dropdown, AssignmentCaptionImage, AssignmentCaptionInitials);
    }

    private List<TMP_Dropdown.OptionData> CreateAssignmentOptions(Dictionary<string, NodeMember> members)
    {
        var result = new List<TMP_Dropdown.OptionData>();
        foreach (var member in members)
        {
            var option = CreateAssignmentOption(member.Value);
            result.Add(option);
        }

        return result;
    }

    private TMP_Dropdown.OptionData CreateAssignmentOption(NodeMember member)
    {

        var image = TextureManager.Read(member.UserID);
        return new TMP_Dropdown.OptionData((member.UserNameFirst + " " + member.UserNameLast), image, Color.white);
    }

    void SetDropdownCaption(TMP_Dropdown dropdown, Image captionImage, TextMeshProUGUI initials)
    {
        // If the selected option has an image, the caption stays white and the initials stay
        // hidden. Otherwise the caption is tinted with the member's hex background color, and the
        // initials get a text color chosen from the summed RGB channels.
        var selectedMemvbId = dropdown.value;
        captionImage.color = Color.white;
        initials.gameObject.SetActive(false);
        if (dropdown.options[selectedMemvbId].image == null)
        {
            var member = Members.ElementAt(selectedMemvbId).Value;
            var color = ColoredStringHelper.ParseHexToRGB(member.BackgroundColor);
            var boundColor = new Color(color.x, color.y, color.z);
            var textColor = Encode.GetTextColor(boundColor.r + boundColor.g + boundColor.b);
            captionImage.color = boundColor;
            captionImage.enabled = true;
            initials.gameObject.SetActive(true);
            initials.color = textColor;
            // An empty first or last name adds no letter.
            initials.text = member.UserNameFirst.FirstLetter() + member.UserNameLast.FirstLetter();
        }
    }

    public void OnUserSelected()
    {
        // This reads the new index by position, in the same way as the caption does.
        selectedMem = Members.ElementAt(Dropdown.value).Value;
        aja.SendMessage("MemberSelected");
        SetDropdownCaption(Dropdown, AssignmentCaptionImage, AssignmentCaptionInitials);
    }
}
