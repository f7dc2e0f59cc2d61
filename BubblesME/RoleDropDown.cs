using BubblesPermissions;
using RestIntegration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Opens and closes the role list and keeps both header rows showing the chosen role. A
/// "RoleSelected" message flips the list's open state and copies the role id and name into the
/// headers.
/// </summary>
public class RoleDropDown : MyMonoBehaviour
{
    [SerializeField] GameObject RolledUp;
    [SerializeField] GameObject DroppedDown;
    [SerializeField] GameObject RoleSelectionPrefab;
    [SerializeField] RoleSelection header1;
    [SerializeField] RoleSelection header2;

    [SerializeField] RectTransform RoleDropDownPanelBackground;
    [SerializeField] RectTransform RoleDropDownViewport;
    [SerializeField] RectTransform RoleDropDownContent;

    NodeModel node;

    void Start()
    {
        aja.AddMessageListener(RoleSelected, "RoleSelected");
    }

    public void ToggleDropDown()
    {
        DroppedDown.SetActive(!DroppedDown.activeSelf);
        RolledUp.SetActive(!RolledUp.activeSelf);
        if (DroppedDown.activeSelf)
        {
            // The layout is rebuilt first so that the content's sizeDelta is current before the
            // border is sized.
            LayoutRebuilder.ForceRebuildLayoutImmediate(RoleDropDownContent);
            UpdateDropdownBorder();
        }
    }

    void RoleSelected(string eventFilter, object[] p)
    {
        // ToggleDropDown flips the state, so the selection closes the list only when it was open.
        ToggleDropDown();
        header1.Init((string)p[0], (string)p[1]);
        header2.Init((string)p[0], (string)p[1]);
    }

    public void UpdateDropdownBorder()
    {
        Vector2 roleDropdownContentSize = RoleDropDownContent.sizeDelta;
        Vector2 roleDropdownViewportSize = RoleDropDownViewport.sizeDelta;

        // The background matches the content while the content is shorter than the viewport, and
        // is capped at the viewport size otherwise. For example, content 120 tall in a 300
        // viewport gives a background of the content's size.
        if (roleDropdownContentSize.y < roleDropdownViewportSize.y)
        {
            RoleDropDownPanelBackground.sizeDelta = roleDropdownContentSize;
        }
        else
        {
            RoleDropDownPanelBackground.sizeDelta = roleDropdownViewportSize;
        }
    }
}
