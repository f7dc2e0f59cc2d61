/*
 * Lists the current floor's floor plans as rows and lets the user switch the active plan, open an
 * export or delete page for a row, or request a new plan. Rows send aja messages that Start
 * subscribes to with AddMessageListener, so SwitchFloor, OpenExportPageButton and
 * OpenDeletePageButton run on those messages rather than on direct calls. UpdateFloorPlanRows
 * rebuilds every row from UserData.CurrentFloorNode and scrolls to the selected plan. CurrentPage
 * decides which keys Update handles, and deleteTarget carries a plan id from the page that opened
 * to BigDeleteButton. Three FloorplanImageHelper instances share the selected node and deliver
 * sprites to their callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using FendaTo.Framework;

using TMPro;

using RestIntegration;
using DraraVel.Eventing;

using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

using Bubbles.Helpers;

using Bubbles_UI;

using DraraVel;

public class FloorPlanPopup : PopupBehaviour {
    // INFO: Core
    [SerializeField] ButtonPressManager ButtonPressManager;
    [SerializeField] GameObject FloorPlanObjectPrefab;
    [SerializeField] Transform FloorPlanContainer;

    [SerializeField] GameObject FloorPlansPageContainer;
    [SerializeField] GameObject DeletePageContainer;
    [SerializeField] GameObject ExportPageContainer;
    [SerializeField] Image CurrentFloorPlanImage;

    /// <summary>
    /// Rows made by the last UpdateFloorPlanRows, in upload-time order; SwitchFloor walks it to set
    /// each row's toggle and delete state.
    /// </summary>
    List<GameObject> FloorPlanRows;
    /// <summary>
    /// Row of the active plan, used to scroll back to it. Only assigned when a row matches the
    /// selected id, so it can keep a value from an earlier pass.
    /// </summary>
    RectTransform SelectedFloorPlanRect;

    [SerializeField] Image BackgroundOverlayObject;

    enum Page {
        FloorPlanPage,
        DeletePage,
        ExportPage
    }

    /// <summary>
    /// Starts as FloorPlanPage; every page opener and closer sets it before animating, so Update's
    /// key handling changes at once rather than after the 0.5 s slide.
    /// </summary>
    Page CurrentPage;
    /// <summary>
    /// Set by both the export and the delete page openers; only BigDeleteButton reads it.
    /// </summary>
    string deleteTarget;

    FloorplanImageHelper floorPlanPreview;
    FloorplanImageHelper floorCard;
    FloorplanImageHelper floorImage;
    [SerializeField]
    ScrollRect scrollRect;
    /// <summary>
    /// The two Clean helpers feed this popup's SetFloorPlanPreview and SetFloorCard, while the
    /// Floorplan helper feeds FloorManager.SetFloorPlanImage.
    /// </summary>
    void Awake() {
        base.Awake();
        floorPlanPreview = new FloorplanImageHelper(BurnIn.BurnInType.Clean, true, SetFloorPlanPreview);
        floorCard = new FloorplanImageHelper(BurnIn.BurnInType.Clean, true, SetFloorCard);
        floorImage = new FloorplanImageHelper(BurnIn.BurnInType.Floorplan, false, Bubbles_ME.FloorManager.SetFloorPlanImage);
    }

    void Start() {
        AddMessageListener(OpenExportPageButton, "FloorPlanExportButtonPressed");
        AddMessageListener(OpenDeletePageButton, "FloorPlanDeleteButtonPressed");
        AddMessageListener(SwitchFloor, "NewFloorPlanSelected");
        AddMessageListener(AddFloorPlans, "AddFloorPlans");

        // Slides the list page to x = 0 and fades the overlay to 0.4 alpha over 0.5 s; ClosePopup
        // reverses both with the same duration.
        FloorPlansPageContainer.transform.DOMoveX(0f, 0.5f);
        BackgroundOverlayObject.DOFade(0.4f, 0.5f);

        // Runs after the listeners are added, so a later AddFloorPlans message rebuilds the same
        // way.
        UpdateFloorPlanRows();
    }
    /// <summary>
    /// Points all three helpers at the chosen floor plan node and asks each for its sprite; results
    /// reach the callbacks given in Awake.
    /// </summary>
    void SetNodeHelper(NodeModel node) {
        floorPlanPreview.node = node;
        floorCard.node = node;
        floorImage.node = node;

        floorPlanPreview.FindSpriteOfType(true);
        floorCard.FindSpriteOfType(true);
        floorImage.FindSpriteOfType(true);
    }

    /// <summary>
    /// Escape backs out one level: on the list it hides the popup, on the delete or export page it
    /// returns to the list. The Delete key on the delete page deletes deleteTarget.
    /// </summary>
    void Update() {
        switch (CurrentPage) {
            case Page.FloorPlanPage:
                if (Input.GetKeyDown(KeyCode.Escape)) {
                    PopupHide();
                }
                break;
            case Page.DeletePage:
                if (Input.GetKeyDown(KeyCode.Escape)) {
                    CloseDeletePageButton();
                }
                if (Input.GetKeyDown(KeyCode.Delete)) {
                    BigDeleteButton();
                }
                break;
            case Page.ExportPage:
                if (Input.GetKeyDown(KeyCode.Escape)) {
                    CloseExportPageButton();
                }
                break;
        }
    }

    /// <summary>
    /// Null-checked because the serialized reference may be unassigned.
    /// </summary>
    void ButtonPressManagerUpdate(bool activate) {
        if (ButtonPressManager != null) {
            ButtonPressManager.ActivateButtons(activate);
        }
    }

    #region Populate
    public void SetFloorPlanPreview(Sprite sprite) {
        if (CurrentFloorPlanImage != null) {
            CurrentFloorPlanImage.sprite = sprite;
        }
    }
    /// <summary>
    /// The sprite is unused; the call only sends HidePopup for ProgressBar, the popup SwitchFloor
    /// shows before patching the floor.
    /// </summary>
    private async void SetFloorCard(Sprite sprite) {
        aja.SendMessage("HidePopup", "", "", new object[] { "ProgressBar" });
    }

    /// <summary>
    /// p[0] is the selected floor plan id and p[1] the row's RectTransform, matching what
    /// NewFloorPlanPrefab.SelectThisOne sends.
    /// </summary>
    private void SwitchFloor(string n, object[] p) {
        var node = UserData.CurrentFloorNode;
        node.DateTimeStamp = DateTime.Now.ToString();
        node.SelectedFloorPlanId = (string)p[0];

        // With a NodeSync the node pushes its own data; otherwise the floor takes the plan's image
        // id and URL, PatchFloor is sent with PatchFloorResult as its second parameter, and
        // ProgressBar is shown with a loading text holding the plan title.
        if (node.NodeSync != null) {
            node.NodeSync.UpdateNodeData();
        } else {
            var floorplan = UserData.GetNode(NodeType.FloorPlan, node.SelectedFloorPlanId);
            node.ImageUUID = floorplan.MyImageEntity.ImageUUID;
            node.ImageURL = floorplan.ImageURL;
            aja.SendMessage("PatchFloor", "", "", new object[] { node, "PatchFloorResult" });
            DesignWithBubblesService.Instance.ProgressLoadingMesssge = "Loading\n" + floorplan.Title;
            DesignWithBubblesService.Instance.ShowLoadingMessage = false;
            aja.SendMessage("ShowPopup", "", "", new object[] { "ProgressBar" });
        }

        SelectedFloorPlanRect = (RectTransform)p[1];

        // The selected row gets a locked toggle, no delete button and the image helpers; every
        // other row is unlocked, made deletable and switched off.
        foreach (GameObject item in FloorPlanRows) {
            NewFloorPlanPrefab row = item.GetComponent<NewFloorPlanPrefab>();

            Toggle toggle = item.GetComponentInChildren<Toggle>();
            var id = row.FloorPlanRef.id;
            if (id == node.SelectedFloorPlanId) {
                toggle.interactable = false;
                row.SetDeletable(false);
                var floorplan = UserData.GetNode(NodeType.FloorPlan, id);
                SetNodeHelper(floorplan);
            } else {
                row.SetDeletable(true);
                toggle.interactable = true;
                toggle.isOn = false;
            }
        }

        // Scrolls to the row that raised the selection.
        SnapToFloorPlan(SelectedFloorPlanRect);
    }
    public void AddFloorPlans(string filter, object[] p) {
        UpdateFloorPlanRows();
    }
    /// <summary>
    /// Rebuilds from scratch: the row list is replaced and every child of the container destroyed
    /// before new rows are created.
    /// </summary>
    void UpdateFloorPlanRows() {
        FloorPlanRows = new List<GameObject>();

        foreach (Transform item in FloorPlanContainer) {
            Destroy(item.gameObject);
        }

        GameObject activeFloorPlan = null;
        var floorplans = UserData.CurrentFloorNode?.MyFloorPlans;
        if (floorplans != null && floorplans.Count > 0) {
            // Sorts the floor node's own list in place, oldest upload first, so the rows and the
            // stored order both follow upload time.
            floorplans.Sort((s1, s2) => s1.uploadTime.CompareTo(s2.uploadTime));
            List<string> floorplanDeleteList = new List<string>();
            foreach (var item in floorplans) {
                if (item != null) {
                    // A listed plan that UserData.GetNode cannot find gets no row; its id is
                    // collected and deleted after the loop, because DeleteFloorPlan removes from
                    // this same list and changing it during the foreach would throw.
                    NodeModel node = UserData.GetNode(NodeType.FloorPlan, item.id);
                    if (node != null) {
                        GameObject obj = Instantiate(FloorPlanObjectPrefab, FloorPlanContainer);
                        FloorPlanRows.Add(obj);
                        var row = obj.GetComponent<NewFloorPlanPrefab>();
                        row.associatedFloorplan = node;
                        row.SetInputText(row.associatedFloorplan.Title);
                        // The row whose plan matches SelectedFloorPlanId is toggled on and not
                        // deletable, its toggle locked, and it alone loads the preview sprite; if
                        // several matched, the last becomes activeFloorPlan.
                        row.HighlightToggle(row.associatedFloorplan.UuId == UserData.CurrentFloorNode.SelectedFloorPlanId);
                        row.FloorPlanRef = item;
                        if (row.associatedFloorplan.UuId == UserData.CurrentFloorNode.SelectedFloorPlanId) {
                            Toggle toggle = obj.GetComponentInChildren<Toggle>();
                            toggle.interactable = false;
                            activeFloorPlan = obj;
                            floorPlanPreview.node = node;
                            floorPlanPreview.FindSpriteOfType(true);
                        }
                    } else {
                        floorplanDeleteList.Add(item.id);
                    }
                }
            }
            foreach (var item in floorplanDeleteList) {
                DeleteFloorPlan(item, UserData.CurrentFloorNode.UuId);
            }
        }

        // Scrolls only when a selected row exists; with no plans the container stays empty.
        if (activeFloorPlan != null) {
            SelectedFloorPlanRect = (RectTransform)activeFloorPlan.transform;
            SnapToFloorPlan(SelectedFloorPlanRect);
        }
    }

    /// <summary>
    /// Takes the content panel and the target row in the scroll rect's local space, subtracts the
    /// row position and half its size, and writes only the y to the content's anchoredPosition.
    /// Example: content at y 0, row at y -300 with height 100 gives 0 - (-300) - 50 = 250.
    /// ForceUpdateCanvases runs first so freshly built rows have their layout positions.
    /// </summary>
    void SnapToFloorPlan(RectTransform target) {
        RectTransform contentPanel = (RectTransform)FloorPlanContainer;
        Canvas.ForceUpdateCanvases();
        var target_position = (Vector2)contentPanel.position;
        Vector2 targetPosition = (Vector2)scrollRect.transform.InverseTransformPoint(target_position) -
            (Vector2)scrollRect.transform.InverseTransformPoint(target.position) - target.sizeDelta / 2;

        Vector2 contentPosition = contentPanel.anchoredPosition;
        contentPosition.y = targetPosition.y;
        contentPanel.anchoredPosition = contentPosition;
    }
    #endregion

    #region Core
    /// <summary>
    /// Requests a burn-in of Floorplan, Annotated and Clean types labelled New Floor Plan through
    /// INITIATE_BURN_IN.
    /// </summary>
    public void AddNewFloorPlanButton() {
        var types = new BurnIn.BurnInType[] {
        BurnIn.BurnInType.Floorplan,
        BurnIn.BurnInType.Annotated,
        BurnIn.BurnInType.Clean
    };
        aja.SendMessageImmediate("INITIATE_BURN_IN", new object[] { types, "New Floor Plan" });
    }

    /// <summary>
    /// Buttons are disabled first so nothing can be pressed during the 0.5 s slide-out before
    /// Hide(true).
    /// </summary>
    public void PopupHide() {
        ButtonPressManagerUpdate(false);
        StartCoroutine(ClosePopup());
    }

    IEnumerator ClosePopup() {
        // Tablet and standalone builds slide to a fixed x of -1100, other devices by the full
        // screen width; the export and delete pages close by the same rule.
        if (DeviceHelper.IsDeviceTablet() || DeviceHelper.IsStandalone) {
            FloorPlansPageContainer.transform.DOMoveX(-1100f, 0.5f);
        } else {
            FloorPlansPageContainer.transform.DOMoveX(-Screen.width, 0.5f);
        }
        BackgroundOverlayObject.DOFade(0f, 0.5f);
        // Waits out the 0.5 s tweens so the popup is hidden only after the slide ends.
        yield return new WaitForSeconds(0.5f);
        Hide(true);
    }
    #endregion

    #region Export
    /// <summary>
    /// p[0] is the plan id from the row's export button; it goes to ExportPage and is also stored
    /// in deleteTarget.
    /// </summary>
    public void OpenExportPageButton(string messageName, params object[] p) {
        CurrentPage = Page.ExportPage;
        ExportPageContainer.SetActive(true);
        ExportPageContainer.transform.DOMoveX(0f, 0.5f);

        string nodeId = (string)p[0];
        ExportPageContainer.GetComponent<ExportPage>().UpdatePopup(nodeId);
        deleteTarget = nodeId;
    }

    /// <summary>
    /// CurrentPage changes at once, but buttons stay disabled until CloseExportPage finishes its
    /// 0.5 s slide.
    /// </summary>
    public void CloseExportPageButton() {
        CurrentPage = Page.FloorPlanPage;
        ButtonPressManagerUpdate(false);
        StartCoroutine(CloseExportPage());
    }

    IEnumerator CloseExportPage() {
        if (DeviceHelper.IsDeviceTablet() || DeviceHelper.IsStandalone) {
            ExportPageContainer.transform.DOMoveX(-1100f, 0.5f);
        } else {
            ExportPageContainer.transform.DOMoveX(-Screen.width, 0.5f);
        }
        yield return new WaitForSeconds(0.5f);

        // Buttons come back only once the page is off screen, and the page is then deactivated
        // until reopened.
        ButtonPressManagerUpdate(true);
        ExportPageContainer.SetActive(false);
    }
    #endregion

    #region Delete
    /// <summary>
    /// The id in p[0] goes to DeletePage and to deleteTarget, which the Delete key or
    /// BigDeleteButton then deletes.
    /// </summary>
    public void OpenDeletePageButton(string messageName, params object[] p) {
        CurrentPage = Page.DeletePage;
        DeletePageContainer.SetActive(true);
        DeletePageContainer.transform.DOMoveX(0f, 0.5f);
        string nodeId = (string)p[0];
        DeletePageContainer.GetComponent<DeletePage>().UpdatePopup(nodeId);
        deleteTarget = nodeId;
    }

    public void CloseDeletePageButton() {
        CurrentPage = Page.FloorPlanPage;
        ButtonPressManagerUpdate(false);
        StartCoroutine(CloseDeletePage());
    }

    IEnumerator CloseDeletePage() {
        if (DeviceHelper.IsDeviceTablet() || DeviceHelper.IsStandalone) {
            DeletePageContainer.transform.DOMoveX(-1100f, 0.5f);
        } else {
            DeletePageContainer.transform.DOMoveX(-Screen.width, 0.5f);
        }

        yield return new WaitForSeconds(0.5f);

        ButtonPressManagerUpdate(true);
        DeletePageContainer.SetActive(false);
        // Scrolls back to the selected row, since a delete rebuilds the list.
        SnapToFloorPlan(SelectedFloorPlanRect);
    }

    /// <summary>
    /// floorId falls back to the plan's ParentUuId when omitted. DeleteFloorPlan is sent with the
    /// plan node, then the matching entry is removed from the parent floor's list and from the
    /// current floor's list, replacing each local node; each loop breaks right after Remove because
    /// continuing a foreach over a changed list throws.
    /// </summary>
    void DeleteFloorPlan(string floorPlanId, string floorId = null) {
        NodeModel floorPlan = UserData.GetNode(NodeType.FloorPlan, floorPlanId);
        if (floorId == null && floorPlan != null) {
            floorId = floorPlan.ParentUuId;
        }
        NodeModel floor = UserData.GetNode(NodeType.Floor, floorId);
        aja.SendMessage("DeleteFloorPlan", "", "", new object[] { floorPlan });
        if (floor.MyFloorPlans != null) {
            foreach (var item in floor.MyFloorPlans) {
                if (item.id == floorPlanId) {
                    floor.MyFloorPlans.Remove(item);
                    UserData.ReplaceLocalNode(floor);
                    break;
                }
            }
        }
        if (UserData.CurrentFloorNode.MyFloorPlans != null) {
            foreach (var item in UserData.CurrentFloorNode.MyFloorPlans) {
                if (item.id == floorPlanId) {
                    UserData.CurrentFloorNode.MyFloorPlans.Remove(item);
                    UserData.ReplaceLocalNode(UserData.CurrentFloorNode);
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Order matters: delete, rebuild rows, then close, so CloseDeletePage scrolls within the
    /// rebuilt list. The selected plan's row is never deletable, so SelectedFloorPlanRect is reset
    /// by the rebuild.
    /// </summary>
    public void BigDeleteButton() {
        DeleteFloorPlan(deleteTarget, null);
        UpdateFloorPlanRows();
        CloseDeletePageButton();
    }
    #endregion
}
