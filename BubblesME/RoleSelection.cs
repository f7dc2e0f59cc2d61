/*
 * Renders one role row: Init sets its id and label, clicking it broadcasts "RoleSelected" with the
 * id and label, and each non-header row checks itself only when the broadcast id matches its own.
 */
using BubblesPermissions;
using RestIntegration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RoleSelection : MyMonoBehaviour
{
    [SerializeField] TextMeshProUGUI nameField;
    [SerializeField] GameObject MyCheck;
    [SerializeField] bool isHeader;
    Button button;
    string myRoleId;

    void Start()
    {
        aja.AddMessageListener(SelectionMade, "RoleSelected");
        MyCheck.SetActive(false);
        button = GetComponent<Button>();
        // Header rows can't be clicked and ignore selections.
        button.enabled = !isHeader;
    }

    public void Init(string roleLookasideId, string displayName)
    {
        nameField.text = displayName;
        myRoleId = roleLookasideId;
    }

    void SelectionMade(string eventFilter, object[] p)
    {
        if (isHeader)
        { return; }
        string selectedRoleId = (string)p[0];
        MyCheck.SetActive(myRoleId == selectedRoleId);
    }

    public void RoleSelected()
    {
        aja.SendMessage("RoleSelected", "", "", myRoleId, nameField.text);
    }
}
