/*
 * One row of the floor plan list: it shows a plan title in an input field, holds the plan node and
 * its FloorPlan entry, and turns toggle, rename, export and delete actions into aja messages
 * carrying the plan's UuId. The owning list fills the fields and calls HighlightToggle; the delete
 * button swaps between an active and an inactive object.
 */
using TMPro;

using RestIntegration;
using UnityEngine;
using UnityEngine.UI;

public class NewFloorPlanPrefab : MyMonoBehaviour {
    [SerializeField] TMP_InputField inputField;
    [SerializeField] GameObject activeDeleteButton;
    [SerializeField] GameObject inactiveDeleteButton;
    public NodeModel associatedFloorplan { get; set; }
    public FloorPlan FloorPlanRef;
    RectTransform RectTransform;
    private void Start() {
        RectTransform = GetComponent<RectTransform>();
    }

    public void SetInputText(string inputText) {
        inputField.text = inputText;
    }
    public void SetDeletable(bool isDeletable) {
        activeDeleteButton.SetActive(isDeletable);
        inactiveDeleteButton.SetActive(!isDeletable);
    }
    /// <summary>
    /// A selected row cannot be deleted, so deletability is always the inverse of selection here.
    /// </summary>
    public void HighlightToggle(bool selected) {
        gameObject.GetComponentInChildren<Toggle>().isOn = selected;
        SetDeletable(!selected);
    }

    public void EditFloorplanName(TMP_InputField newName) {
        associatedFloorplan.Title = newName.text;
        // The edited title is written to the node before it is sent with PatchFloorPlan.
        aja.SendMessage("PatchFloorPlan", "", "", new object[] { associatedFloorplan, "PatchFloorPlanResult" });
    }

    /// <summary>
    /// Reacts only to the toggle turning on, and sends the RectTransform cached in Start so the
    /// list can scroll to this row.
    /// </summary>
    public void SelectThisOne(bool param) {
        if (param && associatedFloorplan != null) {
            aja.SendMessage("NewFloorPlanSelected", "", "", new object[] { associatedFloorplan.UuId, RectTransform });
        }
    }

    public void ExportButton() {
        if (associatedFloorplan != null) {
            aja.SendMessage("FloorPlanExportButtonPressed", "", "", new object[] { associatedFloorplan.UuId });
        }
    }
    public void DeleteButton() {
        if (associatedFloorplan != null) {
            aja.SendMessage("FloorPlanDeleteButtonPressed", "", "", new object[] { associatedFloorplan.UuId });
        }
    }
}
