/*
 * Creates a folder under the open folder, or under the workspace when no folder is open. The user
 * can name it and attach a card-cropped image. Start slides the panel in, builds the local
 * NewFolderNode, makes it the current node and subscribes to image messages. CreateFolder sends
 * the node through CreateNewFolder, which replaces NewFolderNode with the node parsed from the
 * server response. On success it announces the card and hides the popup.
 */
using Bubbles;
using Bubbles.Helpers;
using DG.Tweening;
using DraraVel.Eventing;
using RestIntegration;
using RestService;
using TMPro;
using UnityEngine;
using Newtonsoft.Json;
using Bubbles.Popups.Navigation;
using System.Collections;

public class PopupNewFolder : MyMonoBehaviour
{
    private static PopupNewFolder instance;
    [SerializeField]
    private Bubbles_UI.UploadImage UploadImage;
    private NodeModel NewFolderNode;

    [SerializeField]
    GameObject TakePictureButton;

    [SerializeField]
    PopupButton CreateButton;

    [SerializeField]
    RectTransform Container;
    /// <summary>
    /// Not serialized, so it starts at 0, and Start turns it into minus the panel's top edge, the
    /// off-screen target for ClosePopup.
    /// </summary>
    float ContainerStartingPosition;

    public static PopupNewFolder Instance
    {
        get { return instance; }
    }

    public override void Awake()
    {
        base.Awake();
        instance = this;
    }

    void Start()
    {
        ContainerStartingPosition -= Container.rect.yMax;

        // Both branches run the same 0.3 s slide-in.
        if (DeviceHelper.IsDeviceTablet())
        {
            Container.DOAnchorPos(new Vector2(0f, 0f), 0.3f);
        }
        else
        {
            Container.DOAnchorPos(new Vector2(0f, 0f), 0.3f);
        }

        if (TakePictureButton != null)
        {
            TakePictureButton.SetActive(DeviceHelper.ArePicturesEnabled());
        }

        NewFolderNode = CreateNewFolderNode();
        // The folder becomes the current node before the uploader is initialised with it.
        UserData.CurrentNode = NewFolderNode;
        UploadImage?.Init(NewFolderNode);

        aja.AddMessageListener(ImageReady, "NodeImageUpdated");
        aja.AddMessageListener(CloseSubPopup, "CloseImageUrl");
        aja.AddMessageListener(CloseSubPopup, "CloseTakePicture");
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
            Cancel();
    }

    /// <summary>
    /// Uses the open folder as parent when there is one, otherwise the current workspace.
    /// </summary>
    NodeModel CreateNewFolderNode()
    {
        string parentID;
        NodeType parentType;
        if (UserData.CurrentFolderNode != null)
        {
            parentID = UserData.CurrentFolderNode.UuId;
            parentType = NodeType.Folder;
        }
        else
        {
            parentID = UserData.CurrentWorkspaceNode.UuId;
            parentType = NodeType.Workspace;
        }

        return NodeFactory.CreateLocalNode(NodeType.Folder, "New Folder", parentID, parentType, "", "");
    }

    /// <summary>
    /// Only stores the title; enabling CreateButton is left to CreateFolderButtonValidation.
    /// </summary>
    public void SetFolderName(TMP_InputField input)
    {
        NewFolderNode.Title = input.text;
    }

    public void TakePicture()
    {
        // Folder images use the card cropper, while floor images use the free cropper.
        aja.SendMessageImmediate("SetCropperType", Bubbles_UI.UploadImage.CropperType.Card);
        UploadImage.TakePicture();
    }

    public void UploadPhoto()
    {
        aja.SendMessageImmediate("SetCropperType", Bubbles_UI.UploadImage.CropperType.Card);
        UploadImage.UploadPhoto();
    }

    public void ImageUrl()
    {
        aja.SendMessageImmediate("SetCropperType", Bubbles_UI.UploadImage.CropperType.Card);
        UploadImage.ImageUrl();
    }

    /// <summary>
    /// Ignores the message parameters and only re-enables the uploader's buttons.
    /// </summary>
    public void ImageReady(string filter, params object[] parameters)
    {
        UploadImage.ButtonPressManagerUpdate(true);
    }

    public void Cancel()
    {
        PopupHide();
    }

    /// <summary>
    /// The progress bar is hidden and the button re-enabled whether or not creation succeeded. Only
    /// on success does it announce the card and send HidePopup directly, without the slide-out.
    /// </summary>
    public async void CreateFolder()
    {
        CreateButton.Deactivate();
        DesignWithBubblesService.Instance.ProgressLoadingMesssge = "Creating Folder";
        aja.SendMessageImmediate("ShowPopup", "ProgressBar");
        NodeModel createdNode = await CreateNewFolder(NewFolderNode);
        aja.SendMessageImmediate("HidePopup", "ProgressBar");
        CreateButton.Activate();
        if (createdNode != null)
        {
            NewFolderNode = createdNode;
            aja.SendMessage("NewCardCreated", NewFolderNode);
            aja.SendMessage("HidePopup", "NewFolder");
        }
    }

    async System.Threading.Tasks.Task<NodeModel> CreateNewFolder(NodeModel newNode)
    {
        // parentFolderId is sent only for a folder parent and is null for a folder at the
        // workspace root.
        var newFolderData = new RestService.FolderData
        {
            id = newNode.id,
            name = newNode.name,
            workspaceId = newNode.workspaceId,
            parentFolderId = newNode.ParentType == NodeType.Folder ? newNode.parentFolderId : null,
            lastSync = newNode.lastSync,
        };
        RestService.SimpleWebResult result = await RestService.CAPI.CreateFolder(UserData.User.id, newNode.workspaceId, newFolderData, BuildData.GetClientInfo);
        NodeModel returnModel = null;
        if (result.isSuccess)
        {
            // The first processed node becomes both the return value and the new NewFolderNode.
            returnModel = (await REST.ProcessResult(result, RequestType.CreateEntity))[0];
            NewFolderNode = returnModel;
        }
        else
        {
            Debug.LogError("FAILED TO CREATE FOLDER");
        }
        return returnModel;
    }

    public void CloseSubPopup(string filter, params object[] parameters)
    {
        UploadImage.ButtonPressManagerUpdate(true);
    }

    /// <summary>
    /// Only an exactly empty field disables the button, so a name of spaces counts as valid.
    /// </summary>
    public void CreateFolderButtonValidation(TMP_InputField input)
    {
        if (input.text == "")
        {
            CreateButton.Deactivate();
        }
        else
        {
            CreateButton.Activate();
        }
    }

    public void PopupHide()
    {
        StartCoroutine(ClosePopup());

    }

    /// <summary>
    /// Waits out the 0.3 s slide before hiding, so the panel is off screen when the popup closes.
    /// </summary>
    IEnumerator ClosePopup()
    {
        Container.DOAnchorPos(new Vector2(0f, ContainerStartingPosition), 0.3f);
        yield return new WaitForSeconds(0.3f);
        aja.SendMessage("HidePopup", "NewFolder");
    }
}
