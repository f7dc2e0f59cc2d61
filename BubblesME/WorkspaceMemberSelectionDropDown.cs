using BubblesPermissions;
using RestIntegration;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Opens and closes the member list and shows the selected member in both header rows. The first
/// "MemberSelected" message reveals the headers and hides the placeholder texts.
/// </summary>
public class WorkspaceMemberSelectionDropDown : MyMonoBehaviour
{
    [SerializeField] GameObject RolledUp;
    [SerializeField] GameObject DroppedDown;
    [SerializeField] Button toggle;
    [SerializeField] MemberInvitee header1;
    [SerializeField] GameObject placeholderText1;
    [SerializeField] MemberInvitee header2;
    [SerializeField] GameObject placeholderText2;

    [SerializeField] RectTransform MemberDropdownPanelBackground;
    [SerializeField] RectTransform MemberDropdownViewport;
    [SerializeField] RectTransform MemberDropdownContent;

    NodeMember member;

    public void Start()
    {
        aja.AddMessageListener(MemberSelected, "MemberSelected");
    }

    void MemberSelected(string eventFilter, object[] p)
    {
        // The state flip closes the list only if it was open when the selection arrived.
        ToggleDropDown();
        // The member is read from the first parameter, as sent by MemberInvitee rows.
        member = (NodeMember)p[0];
        header1.Init(member);
        header1.gameObject.SetActive(true);
        header2.Init(member);
        header2.gameObject.SetActive(true);
        placeholderText1.SetActive(false);
        placeholderText2.SetActive(false);
    }

    public void ToggleDropDown()
    {
        DroppedDown.SetActive(!DroppedDown.activeSelf);
        RolledUp.SetActive(!RolledUp.activeSelf);
        if (DroppedDown.activeSelf)
        {
            // The content is rebuilt so its size is current before the border is measured.
            LayoutRebuilder.ForceRebuildLayoutImmediate(MemberDropdownContent);
            UpdateDropdownBorder();
        }
    }

    public void UpdateDropdownBorder()
    {
        Vector2 roleDropdownContentSize = MemberDropdownContent.sizeDelta;
        Vector2 roleDropdownViewportSize = MemberDropdownViewport.sizeDelta;

        // As with the role list, the background fits short content and is capped at the viewport
        // size for longer content.
        if (roleDropdownContentSize.y < roleDropdownViewportSize.y)
        {
            MemberDropdownPanelBackground.sizeDelta = roleDropdownContentSize;
        }
        else
        {
            MemberDropdownPanelBackground.sizeDelta = roleDropdownViewportSize;
        }
    }

}
