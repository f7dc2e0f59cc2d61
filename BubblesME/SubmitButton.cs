using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Enables the submit button once a role has been chosen; member and role selections each set a
/// flag that is never cleared.
/// </summary>
public class SubmitButton : MyMonoBehaviour
{
    Button button;
    /// <summary>
    /// Starts true, so a role selection alone makes the button interactable.
    /// </summary>
    bool hasMember = true;
    bool hasRole = false;

    void Start()
    {
        button = GetComponent<Button>();
        button.interactable = false;
        aja.AddMessageListener(SelectionMadeRole, "RoleSelected");
        aja.AddMessageListener(SelectionMadeMember, "MemberSelected");
    }

    void CheckBothSelections()
    {
        button.interactable = hasMember && hasRole;
    }

    void SelectionMadeMember(string eventFilter, object[] p)
    {
        hasMember = true;
        CheckBothSelections();
    }

    void SelectionMadeRole(string eventFilter, object[] p)
    {
        hasRole = true;
        CheckBothSelections();
    }
}
