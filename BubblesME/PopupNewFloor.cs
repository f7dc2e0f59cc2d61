/*
 * Builds a new floor under the current project, lets the user name it and give it an image or a
 * scan, then registers it on the server and opens it in the floor editor. Start slides the panel
 * in, reads the device capability flags, creates the local NewFloorNode and subscribes to image,
 * sub-popup, region-selection and scan-completion messages. Naming the floor enables the creation
 * buttons. The image, empty-floor, AR and room-scan paths all fill NewFloorNode and then call
 * CreateRemoteFloor. On success the popup hides and OpenME passes the node to the editor.
 */
using RestIntegration;
using UnityEngine;
using DG.Tweening;
using DraraVel.Eventing;
using UnityEngine.UI;
using System.Collections;
using TMPro;
using Bubbles;
using Bubbles.Helpers;
using Bubbles_ME;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Bubbles.Popups.Navigation;
using Bubbles.Popups.Validation;

public class PopupNewFloor : MyMonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it always refers to the most recently woken popup.
    /// </summary>
    public static PopupNewFloor Instance;

    [SerializeField]
    PopupValidation validation;

    [SerializeField]
    GameObject PictureButton;

    [SerializeField]
    Sprite blankImage;

    [SerializeField]
    GameObject Checkmark;
    [SerializeField]
    Image Checkbox;

    /// <summary>
    /// The single node every creation path fills and sends; RoomScanComplete replaces it with
    /// UserData.CurrentNode.
    /// </summary>
    protected NodeModel NewFloorNode;
    protected bool isReady;
    protected bool isNameSet;
    /// <summary>
    /// Set true by ImageReady unless its second parameter says otherwise; cleared by ImageRemoved.
    /// </summary>
    public bool isImageSet;

    [SerializeField]
    GameObject PageOneContainer;
    [SerializeField]
    GameObject PageTwoContainer;
    [SerializeField]
    GameObject PageThreeContainer;
    [SerializeField]
    GameObject LidarPreviewPageContainer;

    [SerializeField]
    PopupButton CreateFloorButton;

    [SerializeField]
    RectTransform Container;
    /// <summary>
    /// Becomes the off-screen anchor y used when sliding out: Start subtracts the panel's top edge,
    /// so an inspector value of 0 with a yMax of 600 gives -600.
    /// </summary>
    public float ContainerStartingPosition;

    [Header("Image Stuff")]
    [SerializeField]
    Bubbles_UI.UploadImage UploadImage;
    [SerializeField]
    GameObject[] DropdownBackgroundButtonOverlays;
    [SerializeField]
    GameObject DropdownPanel;
    [SerializeField]
    Image FloorImage;
    [SerializeField]
    GameObject EmptyImageIcon;

    [SerializeField]
    GameObject DropdownPanel_Page3;
    [SerializeField]
    Image FloorImage_Page3;
    [SerializeField]
    GameObject EmptyImageIcon_Page3;

    [SerializeField]
    Image LidarPreviewImage;

    [Header("FloorButtons")]
    [SerializeField]
    PopupButton RoomPlanButton;
    [SerializeField]
    PopupButton CreateEmptyFloorButton;
    [SerializeField]
    PopupButton ARButton;
    [SerializeField]
    PopupButton UploadImageButton;

    /// <summary>
    /// The three capability flags are read in Start and read again on every name change, so button
    /// gating follows the current device and settings.
    /// </summary>
    private bool ar_lidar_enabled;
    private bool lidar_enabled;
    private bool roomPlanEnabled;

    public bool IsOnPageOne = true;

    public override void Awake()
    {
        base.Awake();
        Instance = this;
    }

    void Start()
    {
        ContainerStartingPosition -= Container.rect.yMax;
        // Slides in to the resting position over 0.3 s, the same duration used by the page
        // transitions and the close animation.
        Container.DOAnchorPos(new Vector2(0f, 0f), 0.3f);

        if (PictureButton != null)
        {
            PictureButton.SetActive(DeviceHelper.ArePicturesEnabled());

        }

        ar_lidar_enabled = LogManager.Instance.GetAR_LIDAR();
        lidar_enabled = PlaneController.IsMeshSubsystemSupported();
        roomPlanEnabled = BubblesAppManager.RoomPlanEnabled;

        // Default title "New Floor" under the current project; SkipExtrusion stays false, and so
        // walls are extruded, until the checkbox is toggled.
        NewFloorNode = NodeFactory.CreateLocalNode(NodeType.Floor, "New Floor", UserData.CurrentProjectNode.UuId, NodeType.Project, "", "");
        NewFloorNode.SkipExtrusion = false;
        // Must run after the node exists, because UploadImage is initialised with it.
        Init();

        DesignWithBubblesService.Instance.CaptureCurrentUserPage("Floor_Pic_Details");
        aja.AddMessageListener(ImageReady, "NodeImageUpdated");
        aja.AddMessageListener(CloseSubPopup, "CloseImageUrl");
        aja.AddMessageListener(CloseSubPopup, "CloseTakePicture");
        aja.AddMessageListener(ImageAdded, "ROISelected");

        aja.AddMessageListener(ARScanComplete, "ARScanComplete");
        aja.AddMessageListener(RoomScanComplete, "RoomScanComplete");
    }

    public void Init()
    {
        if(UploadImage != null)
            UploadImage.Init(NewFloorNode);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
            Cancel();
    }
	
    /// <summary>
    /// Stores the title, revalidates, then gates the creation buttons. With a non-empty name,
    /// RoomPlan needs all three flags, AR needs AR_LIDAR on a non-standalone device, and Empty and
    /// Upload are always enabled. An empty name deactivates all four.
    /// </summary>
    public void SetFloorName(TMP_InputField input)
    {
        NewFloorNode.Title = input.text;
        validation.Validate();

        ar_lidar_enabled = LogManager.Instance.GetAR_LIDAR();
        lidar_enabled = PlaneController.IsMeshSubsystemSupported();
        roomPlanEnabled = BubblesAppManager.RoomPlanEnabled;

        if (input.text.Length > 0)
        {
            if(ar_lidar_enabled && lidar_enabled && roomPlanEnabled)
                RoomPlanButton.Activate();
            if(!DeviceHelper.IsStandalone && ar_lidar_enabled)
                ARButton.Activate();
            CreateEmptyFloorButton.Activate();
            UploadImageButton.Activate();
        }
        else
        {
            RoomPlanButton.Deactivate();
            ARButton.Deactivate();
            CreateEmptyFloorButton.Deactivate();
            UploadImageButton.Deactivate();
        }
    }

	public void TakePicture()
	{
		aja.SendMessageImmediate("SetCropperType", Bubbles_UI.UploadImage.CropperType.Free);
		UploadImage.TakePicture();
	}

	public void UploadPhoto()
	{
		aja.SendMessageImmediate("SetCropperType", Bubbles_UI.UploadImage.CropperType.Free);
		UploadImage.UploadPhoto();
	}

    public void ImageUrl()
    {
        aja.SendMessageImmediate("SetCropperType", Bubbles_UI.UploadImage.CropperType.Free);
        UploadImage.ImageUrl();
    }

	/// <summary>
	/// A second message parameter, when present, is cast to bool and overrides the default true; a
	/// non-bool value there throws. The validator records an upload only when the image is set, but
	/// the uploader's buttons are re-enabled in every case.
	/// </summary>
	public void ImageReady(string filter, params object[] parameters)
    {
		isImageSet = true;
        if (parameters.Length > 1)
        {
            isImageSet = (bool)parameters[1];
        }
        if (isImageSet)
        {
            validation.ImageUploaded();
            validation.Validate();
        }
		UploadImage.ButtonPressManagerUpdate(true);
	}

    public void Cancel()
    {
        StartCoroutine(SlideOutPopupAndClose());
    }

    /// <summary>
    /// Requests line data, so CreateNewFloor posts the image for wall extraction unless
    /// SkipExtrusion is set.
    /// </summary>
    public void SetFloorImage()
    {
        CreateNewFloor(NewFloorNode, true);
    }

    /// <summary>
    /// Without a cached image, the blank sprite is stored as the floor image and the size stays 0 x
    /// 0. Otherwise the page-three sprite size is divided by 100, so 1200 x 800 px gives 12 x 8. No
    /// line data is requested.
    /// </summary>
    public async void CreateEmptyFloorPlan()
    {
        Extruded_Json emptyFloorData = new Extruded_Json
        {
            ImgWidth = 0,
            ImgHeight = 0,
            ScaleFactor = 1,
            Ext = true
        };

        if (!NewFloorNode.MyImageEntity.HasNewCachedImage)
        {
            // EncodeToPNG requires the blank sprite's texture to be readable.
            var pngData = blankImage.texture.EncodeToPNG();
            await NewFloorNode.SetNewImage(pngData);
        }
        else
        {
            emptyFloorData.ImgWidth = FloorImage_Page3.sprite.rect.width / 100;
            emptyFloorData.ImgHeight = FloorImage_Page3.sprite.rect.height / 100;
        }

        NewFloorNode.ExtrusionData = JsonConvert.SerializeObject(emptyFloorData);
        CreateNewFloor(NewFloorNode, false);
    }

    public void OpenARSafetyPopup()
    {

    }

    /// <summary>
    /// Deactivates the popup instead of hiding it and makes NewFloorNode the current node, so the
    /// scan-completion handlers later work on this floor.
    /// </summary>
    public void LoadLiDAR(bool roomPlan)
    {
        BubblesAppManager.RoomPlanRequested = roomPlan;
        ExperienceHandler.LiDarMode = true;
        this.gameObject.SetActive(false);
        UserData.CurrentNode = NewFloorNode;
        aja.SendMessage("LoadScene_AR");
        UploadImage.ButtonPressManagerUpdate(false);
    }

    public void LoadAR()
    {
        ExperienceHandler.LiDarMode = false;
        this.gameObject.SetActive(false);
        UserData.CurrentNode = NewFloorNode;
        aja.SendMessage("LoadScene_AR");
        UploadImage.ButtonPressManagerUpdate(false);
    }

    public void ImageRemoved()
    {
        isImageSet = false;
        validation.ImageRemoved();  
        validation.Validate();
    }

    public void CloseSubPopup(string filter, params object[] parameters)
    {
        UploadImage.ButtonPressManagerUpdate(true);
    }

    void ImageAdded(string filter, params object[] p)
    {
        StartCoroutine(ImageAdded());
    }

    /// <summary>
    /// Waits until the sprite on the visible page is assigned, then removes the tint. Page two is
    /// detected by being active in the hierarchy, and any other state is treated as page three.
    /// DropdownBackgroundButtonOverlays needs at least three entries.
    /// </summary>
    IEnumerator ImageAdded()
    {
        if (PageTwoContainer.activeInHierarchy)
        {
            yield return new WaitWhile(() => FloorImage.sprite == null);
            FloorImage.color = new Color32(255, 255, 255, 255);
        }
        else
        {
            yield return new WaitWhile(() => FloorImage_Page3.sprite == null);
            FloorImage_Page3.color = new Color32(255, 255, 255, 255);
        }

        DropdownBackgroundButtonOverlays[0].gameObject.SetActive(false);
        DropdownBackgroundButtonOverlays[1].gameObject.SetActive(false);
        DropdownBackgroundButtonOverlays[2].gameObject.SetActive(false);

        if (PageTwoContainer.activeInHierarchy)
        {
            EmptyImageIcon.SetActive(false);
            DropdownPanel.SetActive(false);
        }
        else
        {
            EmptyImageIcon_Page3.SetActive(false);
            DropdownPanel_Page3.SetActive(false);
        }

        CreateFloorButton.Activate();
    }

    public void AnimatePage2Transition()
    {
        Container.DOAnchorPos(new Vector2(0f, -400f), 0.3f);
    }

    /// <summary>
    /// Points the uploader at the page-three image and clears any earlier image id before sliding
    /// to the same offset as page two.
    /// </summary>
    public void AnimatePage3Transition()
    {
        UploadImage.CurrentSprite = FloorImage_Page3;
        NewFloorNode.ImageUUID = "";
        Container.DOAnchorPos(new Vector2(0f, -400f), 0.3f);
    }

    public void AnimateBackToPage1Transition()
    {
        Container.DOAnchorPos(new Vector2(0f, 0f), 0.3f);
    }

    public void PopupHide()
    {
        aja.SendMessage("HidePopup", "NewFloor");

    }

    /// <summary>
    /// Waits as long as the tween, so the popup is hidden only after it has slid off screen.
    /// PopupHide hides at once, without this animation.
    /// </summary>
    IEnumerator SlideOutPopupAndClose()
    {
        Container.DOAnchorPos(new Vector2(0f, ContainerStartingPosition), 0.3f);
        yield return new WaitForSeconds(0.3f);
        aja.SendMessage("HidePopup", "NewFloor");
    }

    /// <summary>
    /// The grey and teal colours mark the unchecked and checked states. SkipExtrusion is kept as
    /// the inverse of the checkmark, so checked means walls, windows and doors are extracted.
    /// </summary>
    public void ToggleWallsWindowsAndDoorsButton()
    {
        if (Checkmark.activeSelf)
        {
            Checkmark.SetActive(false);
            Checkbox.color = new Color32(209, 209, 214, 255);
        }
        else
        {
            Checkmark.SetActive(true);
            Checkbox.color = new Color32(0, 103, 126, 255);
        }

        NewFloorNode.SkipExtrusion = !Checkmark.activeSelf;
    }

    /// <summary>
    /// Disables both create buttons and shows the progress bar for the whole operation. Line data
    /// is fetched only when requested and extrusion is not skipped; a missing cached image then
    /// counts as failure, and no remote floor is created. The progress bar is hidden here only on
    /// failure, while the buttons are re-enabled in every case.
    /// </summary>
    async void CreateNewFloor(NodeModel newNode, bool getLineZData)
    {
		CreateFloorButton.Deactivate();
		CreateEmptyFloorButton.Deactivate();
		DesignWithBubblesService.Instance.ShowLoadingMessage = true;
        DesignWithBubblesService.Instance.ProgressLoadingMesssge = "Loading...";
        aja.SendMessageImmediate("ShowPopup", "ProgressBar");

		var postLineZSuccess = true;
        if (getLineZData == true && newNode.SkipExtrusion == false)
        {
			if (!newNode.MyImageEntity.HasNewCachedImage)
			{
				postLineZSuccess = false;
			}
			else
			{
				var imageData = newNode.MyImageEntity.GetNewImage();
				postLineZSuccess = await PostLineZ(imageData, newNode);
			}
		}

        if (postLineZSuccess)
        {
            newNode = await CreateRemoteFloor(newNode);
            if (newNode != null)
            {
                PopupHide();
                OpenME();
            }
            
        }

        if (!postLineZSuccess || newNode == null)
        {
            aja.SendMessageImmediate("HidePopup", "ProgressBar");
        }

		CreateFloorButton.Activate();
		CreateEmptyFloorButton.Activate();
	}

    /// <summary>
    /// A successful response is processed as a floor-plan extrusion result onto the node; a failed
    /// one still goes through ProcessExtrusionData. The caller only sees the success flag.
    /// </summary>
    public async Task<bool> PostLineZ(byte[] imageData, NodeModel newNode)
    {
        RestService.SimpleWebResult result = await RestService.CAPI.PostLineZ(imageData, BuildData.GetClientInfo);
        if (result.isSuccess)
        {
            await REST.ProcessResult(result, RequestType.FloorPlanExtrusion, newNode);
        }
        else
        {
            REST.ProcessExtrusionData(result, newNode);
        }

        return result.isSuccess;
    }

    /// <summary>
    /// Copies the node's fields into the request and percent-encodes line data with
    /// Uri.EscapeDataString. On success it adds the node locally, processes the response and
    /// uploads any cached image. It returns the same node instance, or null after logging a
    /// failure.
    /// </summary>
    async Task<NodeModel> CreateRemoteFloor(NodeModel newNode)
    {
        var newFloorData = new RestService.FloorData
        {
            id = newNode.id,
            parentProjectId = newNode.parentUuId,
            name = newNode.name,
            budget = newNode.budget,
            cost = newNode.cost,
            scaleFactor = newNode.scaleFactor,
            lastSync = newNode.lastSync,
        };
        //don't send line data if there is none, e.g. for an empty floor or a room plan floor
        if (string.IsNullOrEmpty(newNode.lineZJson))
        {
            newFloorData.lineZJson = "";
        }
        else
        {
            newFloorData.lineZJson = System.Uri.EscapeDataString(newNode.lineZJson);
        }

        RestService.SimpleWebResult result = await RestService.CAPI.CreateFloor(UserData.User.id, newNode.workspaceId, newFloorData, BuildData.GetClientInfo);
        if (result.isSuccess)
        {
            UserData.AddLocalNode(newNode);
            await (REST.ProcessResult(result, RequestType.CreateEntity));
            if (newNode != null && newNode.MyImageEntity.HasNewCachedImage)
            {
                await REST.UploadEntityImage(newNode);
            }
        }
        else
        {
            Debug.LogError("FAILED TO CREATE FLOOR");
            return null;
        }
        return newNode;
    }

    /// <summary>
    /// Parameter 0 carries the wall data string and parameter 1 the floor plan texture.
    /// </summary>
    public void ARScanComplete(string filter, params object[] p)
    {
        string wallData = aja.ParseParam<string>(p, 0);
        Texture2D floorPlan = aja.ParseParam<Texture2D>(p, 1);
        ARRoomScanComplete(wallData, floorPlan);
    }

    /// <summary>
    /// Writes to UserData.CurrentNode, which LoadLiDAR and LoadAR set to NewFloorNode, and then
    /// sends NewFloorNode. Assets are built from the wall data before the plan image is stored.
    /// </summary>
    async void ARRoomScanComplete(string wallData, Texture2D floorPlan)
    {
        UserData.CurrentNode.ExtrusionData = wallData;
        ExtrusionToAssets.ConvertExtrusionToAssets(UserData.CurrentNode);
        var pngData = floorPlan.EncodeToPNG();
        await UserData.CurrentNode.SetNewImage(pngData);

		var newNode = await CreateRemoteFloor(NewFloorNode);
		if (newNode != null)
		{
			PopupHide();
			OpenME();
		}
        
		CreateFloorButton.Activate();
		CreateEmptyFloorButton.Activate();
	}

    /// <summary>
    /// Adopts the node the room scan filled as NewFloorNode, so CreateRoomScanFloor and OpenME use
    /// it.
    /// </summary>
    public void RoomScanComplete(string filter, params object[] p)
    {
        NewFloorNode = UserData.CurrentNode;
        CreateRoomScanFloor();

    }

    /// <summary>
    /// Keeps the previous preview sprite when the node has no image, but shows the page either way.
    /// </summary>
    async Task ShowLidarPreview()
    {
        var sprite = await NewFloorNode.GetImage();
        if (sprite != null)
        {
            LidarPreviewImage.sprite = sprite;
        }

        LidarPreviewPageContainer.SetActive(true);
    }

    public async void CreateRoomScanFloor()
    {
        var newNode = await CreateRemoteFloor(NewFloorNode);
        if (newNode != null)
        {
            PopupHide();
            OpenME();
        }
        
        CreateFloorButton.Activate();
        CreateEmptyFloorButton.Activate();
    }
	
    /// <summary>
    /// Announces the new card, makes the floor both the current floor and the current node, then
    /// asks for the floor editor.
    /// </summary>
    void OpenME()
    {
        aja.SendMessage("NewCardCreated", NewFloorNode);

        UserData.CurrentFloorNode = NewFloorNode;
        UserData.CurrentNode = NewFloorNode;
        aja.SendMessage("FloorEditME");
        Debug.Log("MESSAGE SENT TO OPEN ME");
    }
}
