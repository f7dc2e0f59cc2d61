/*
 * Edit popup for one floor node, read from the EditFloor popup parameters at Start. Init chooses
 * the image id and URL, shows Move, Copy and Delete buttons by the current user's role, fills the
 * name field, and loads the image from the data folder or requests it, with GetImageFromUrl
 * loading it when that message arrives. Saving sends a rename and PatchFloor only when the name
 * changed; EditFloorPatched then hides the popup, as does ConfirmDeleteNode.
 */
using System;

using FendaTo.Framework;

using TMPro;

using RestIntegration;
using DraraVel.Eventing;
using UnityEngine;
using UnityEngine.UI;


using Bubbles_UI;

using DraraVel;

public class PopupEditFloor : PopupBehaviour {
    [Header("CORE")]
    [SerializeField] TMP_InputField FloorName = null;
    NodeModel Node = null;
    [SerializeField] ButtonPressManager ButtonPressManager = null;

    [SerializeField] UploadImage UploadImage = null;
    [SerializeField] Image FloorImage = null;

    [Header("Buttons")]
    [SerializeField] GameObject MoveButton;
    [SerializeField] GameObject CopyButton;
    [SerializeField] GameObject DeleteButton;

    public override void Awake() {
        base.Awake();
    }

    private void Start() {
        object[] param = PopupManager.GetPopupParameters("EditFloor");
        // Index 1 must hold the floor NodeModel; a value of another type makes the cast throw.
        Node = (RestIntegration.NodeModel)param[1];
        Init();

        // Replaces the serialized reference with the first ButtonPressManager found in the
        // children.
        ButtonPressManager = GetComponentInChildren<ButtonPressManager>();
        aja.AddMessageListener(CloseEditImage, "CloseDelete");
        aja.AddMessageListener(PopupHide, "ConfirmDeleteNode");

        aja.AddMessageListener(EditFloorPatched, "EditFloorPatched");
        aja.AddMessageListener(GetImageFromUrl, "GetImageFromUrl");

        aja.SendMessage("HidePopup", "", "", new object[] { "ProgressBar" });
    }
    public void Init() {
        // With floor plans present the first plan's image is used, otherwise the node's own; the
        // returned id and URL become ImageUUID and ImageURL. A null MyImageEntity leaves both
        // unchanged.
        if (Node.MyImageEntity != null) {
            string id;
            string url;
            if (Node.MyFloorPlans != null && Node.MyFloorPlans.Count > 0) {
                (id, url) = Node.SetImageIdByLocationAndDupe("settings", Node.MyFloorPlans[0].image);
            } else {
                (id, url) = Node.SetImageIdByLocationAndDupe("settings", Node.MyImageEntity);
            }
            Node.ImageUUID = id;
            Node.ImageURL = url;
        }
        FilterButtonsWithPermissions();
        UploadImage?.Init(Node);
        UpdateFloorNameField();
        // A cached file is loaded directly; otherwise GetImage asks for it and GetImageFromUrl
        // loads it later.
        if (TextureManager.FileExistsInDataFolder(Node.ImageUUID)) {
            InitImageData();
        } else {
            GetImage();
        }
    }

    /// <summary>
    /// All three start hidden and each is shown only if its own permission is granted for the
    /// node's CurrentUserRoleID.
    /// </summary>
    private void FilterButtonsWithPermissions() {
        MoveButton.SetActive(false);
        CopyButton.SetActive(false);
        DeleteButton.SetActive(false);

        if (RoleData.IsPermitted(Node.CurrentUserRoleID,
            RestIntegration.Metadata.Permissions.MOVE_NODE)) {
            MoveButton.SetActive(true);
        }

        if (RoleData.IsPermitted(Node.CurrentUserRoleID,
            RestIntegration.Metadata.Permissions.COPY_NODE)) {
            CopyButton.SetActive(true);
        }

        if (RoleData.IsPermitted(Node.CurrentUserRoleID,
            RestIntegration.Metadata.Permissions.DELETE_NODE)) {
            DeleteButton.SetActive(true);
        }
    }

    async void GetImage() {
        // An empty ImageUUID sends no request, so no image appears.
        if (!string.IsNullOrEmpty(Node.ImageUUID)) {
            aja.SendMessage("GetNodeImageByUrl", "", "", new object[] { Node.ImageUUID, Node.ImageURL });
        }
    }

    public void GetImageFromUrl(string filter, object[] p) {
        InitImageData();
    }

    private void UpdateFloorNameField() {
        FloorName.text = Node.Title;
    }

    async void InitImageData() {
        UpdateSprite(await Node.GetImage());
    }

    public void OnClose() {
        if (!string.IsNullOrEmpty(FloorName.text)) {
            SaveAndSetFloorName();
        }
    }

    void SaveAndSetFloorName() {
        // An unchanged name skips the patch and hides the popup at once through EditFloorPatched.
        if (FloorName.text == Node.Title) {
            EditFloorPatched("", null);
        } else {
            // The progress bar shown here is hidden by PopupHide together with this popup.
            aja.SendMessage("ShowPopup", new object[] { "ProgressBar" });
            DesignWithBubblesService.Instance.ProgressLoadingMesssge = "Saving Floor";
            DesignWithBubblesService.Instance.ShowLoadingMessage = false;

            aja.SendMessage("EditFloor_SetFloorName", Node.UuId, "", new object[] { FloorName.text });
            aja.SendMessage("PatchFloor", "", "", new object[] { Node, "PatchFloorResult" });
        }
    }

    public void EditFloorPatched(string filter, object[] p) {
        PopupHide();
    }

    /// <summary>
    /// Unlike SaveAndSetFloorName, this writes the title to the node itself and sends PatchFloor
    /// with no progress bar.
    /// </summary>
    public void SetName(TMPro.TMP_InputField input) {
        Node.Title = input.text;
        aja.SendMessage("PatchFloor", new object[] { Node });
        aja.SendMessage("EditFloor_SetFloorName", Node.UuId, "", new object[] { FloorName.text });
    }

    /// <summary>
    /// A null sprite leaves the image unchanged and only logs an error naming the floor.
    /// </summary>
    public void UpdateSprite(Sprite sprite) {
        if (sprite != null) {
            FloorImage.sprite = sprite;
            FloorImage.gameObject.SetActive(true);
            AspectRatioHelper.SetAspectRatioHelper(FloorImage.gameObject);
        } else {
            Debug.LogError("No texture was found for the floor: <b>" + Node.Title + "<b/>");
        }
    }

    /// <summary>
    /// Buttons are disabled before DeleteNode opens; CloseDelete re-enables them and
    /// ConfirmDeleteNode hides this popup.
    /// </summary>
    public void ShowPopup_DeleteFloor() {
        UserData.CurrentNode = Node;
        ButtonPressManager.ActivateButtons(false);
        aja.SendMessage("ShowPopup", new object[] { "DeleteNode" });
    }
    /// <summary>
    /// Hides only while this popup is active in the hierarchy, so a message received while it is
    /// inactive does nothing.
    /// </summary>
    public void PopupHide(string filter, object[] parameters) {
        if (gameObject.activeInHierarchy) {
            PopupHide();
        }
    }
    void PopupHide() {
        ButtonPressManager.ActivateButtons(false);
        aja.SendMessage("HidePopup", new object[] { PopupName });
        aja.SendMessage("HidePopup", new object[] { "ProgressBar" });
    }

    public void SaveFloor() {
        // An empty name saves nothing and leaves the popup open.
        if (string.IsNullOrEmpty(FloorName.text)) return;
        OnClose();
    }

    void CloseEditImage(string filter, object[] parameters) {
        ButtonPressManagerUpdate(true);
    }

    public void ButtonPressManagerUpdate(bool activate) {
        if (ButtonPressManager != null) {
            ButtonPressManager.ActivateButtons(activate);
        }
    }

    public void DuplicateButton() {
        aja.SendMessageImmediate("ShowPopup", new object[] { "DuplicateNode" });
        aja.SendMessage("DuplicateButtonPressed", new object[] { this.Node, false });
    }
    public void OnMoveNode() {
        aja.SendMessage("ShowPopup", "", "", new object[] { "MoveNode", Node });
    }
}
