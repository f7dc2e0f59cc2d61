/*
 * Drives a popup that edits one project node taken from the EditProject popup parameters. It fills
 * the name field, the residential/commercial slider, the purpose toggles, the layer ruleset
 * dropdown and the project image from that node. User edits write straight into the node, and
 * changes are pushed either through the node's NodeSync when it has one or by sending a
 * PatchProject message through aja. Start must run first: it reads the node before Init and
 * registers the listeners that refresh the image, close the popup after a delete or copy, and hide
 * the progress bar when an EditProject patch reports back.
 */
using System.Collections;
using Bubbles;
using Bubbles.Popups;
using Bubbles_UI;
using FendaTo.Framework;
using DG.Tweening;
using Newtonsoft.Json;
using DraraVel;
using DraraVel.Eventing;
using RestIntegration;
using RestService;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Bubbles.Helpers;

public class PopupEditProject : PopupBehaviour
{
    #region Variables
    [Header("CORE")]
    [SerializeField] private TMP_InputField ProjectName;
    
    [Space]
    [SerializeField] private Toggle[] PurposeTypeToggles;

    /// <summary>
    /// Project being edited. It is set in Start from the second popup parameter and changed in
    /// place by the edit handlers.
    /// </summary>
    private NodeModel Node;
    
    public Texture2D qrcode;
    
    private Keyboard_BackgroundSlide BackgroundSlide;
    
    [Header("Property Selector")]
    [SerializeField] private RectTransform PropertySlider;
    [SerializeField] private TextMeshProUGUI ResidentialText;
    [SerializeField] private TextMeshProUGUI CommercialText;
    [SerializeField] private Button ResidentialButton;
    [SerializeField] private Button CommercialButton;
    /// <summary>
    /// Anchor x for the slider's Residential position, and its negation is the Commercial position.
    /// Init subtracts the slider rect's xMax from it; for example, a start of 0 with xMax 50 gives
    /// -50 for Residential and 50 for Commercial.
    /// </summary>
    private float PropertySliderStartingPosition;
    
    [Header("Image Stuff")]
    [SerializeField] private UploadImage UploadImage;
    [SerializeField] private GameObject CameraButton;
    [SerializeField] private GameObject[] DropdownBackgroundButtonOverlays;
    [SerializeField] private GameObject DropdownPanel;
    [SerializeField] private Image ProjectImage;
    [SerializeField] private GameObject EmptyImageIcon;

    [Header("Buttons")]
    [SerializeField] private GameObject CopyButton;
    [SerializeField] private GameObject DeleteButton;
    [SerializeField] private GameObject MoveButton;

    [Header("LayerRuleSet")]
    [SerializeField] private TMP_Dropdown LayerRuleSetDropdown;

    #endregion

    #region Unity
	/// <summary> Unity Awake </summary>
    public override void Awake()
    {
        base.Awake();
    }
	

    /// <summary>
    /// Called when active state is set to true.
    /// </summary>
    private void Start()
    {
        // Index 1 of the parameters is cast to NodeModel, and Init depends on Node being set
        // before it runs.
        var args = PopupManager.GetPopupParameters("EditProject");

        Node = (NodeModel)args[1];
        
        Init();

        // The confirm-delete and copy-update messages both close this popup, and ROISelected marks
        // a newly picked image.
        aja.AddMessageListener(UpdateSprite, "NodeImageUpdated");
        
        aja.AddMessageListener(PopupHide, "ConfirmDeleteNode");
        
        aja.AddMessageListener(ImageAdded, "ROISelected");
        
        aja.AddMessageListener(PopupHide, "CopyNodeUpdate");
        
        aja.AddMessageListener(EditProjectPatched, "EditProjectPatched");
        
        aja.AddMessageListener(GetImageFromUrl, "GetImageFromUrl");
        
        // Hides the ProgressBar popup once this popup has been set up.
        aja.SendMessage("HidePopup",  "", "", new[] {"ProgressBar"});
    }

    public void Init()
    {
        // Clears the shared current node. ShowPopup_ProjectImage and ShowPopup_DeleteProject set
        // it back to this node before they open their popups.
        RestIntegration.UserData.CurrentNode = null;

        FilterButtonsWithPermissions();

        ProjectName.text = Node.Title;

        // Must run before SetCurrentProjectToggles, which places the slider at this value or at
        // its negation.
        PropertySliderStartingPosition -= PropertySlider.rect.xMax;

        if (CameraButton != null)
        {
            //Disable CameraButton if device does not have a camera.
            CameraButton.SetActive(DeviceHelper.ArePicturesEnabled());
        }

        BackgroundSlide = gameObject.GetComponentInChildren<Keyboard_BackgroundSlide>();

        SetCurrentProjectToggles();

        // The null-conditional call lets the popup initialize even when no UploadImage is
        // assigned.
        UploadImage?.Init(Node);

        // A locally cached image is loaded directly. Otherwise a download is requested, and
        // GetImageFromUrl refreshes the sprite when that message arrives.
        if (TextureManager.FileExistsInDataFolder(Node.ImageUUID))
        {
            InitImageData();
        }
        else
        {
            GetImage();
        }
        
        ProcessLayerSets();
    }

    /// <summary>
    /// Fills the dropdown with an option built from null, followed by every ruleset returned for
    /// the current workspace, then selects the node's ruleset. For example, rulesets A, B and C
    /// with the node on B give [null, A, B, C] and index 2. A failed request or no matching id
    /// leaves index 0.
    /// </summary>
    private async void ProcessLayerSets()
    {
        SimpleWebResult layerRuleSetDataResult = await CAPI.GetLayerRuleSetByWorkspaceId(UserData.User.id, UserData.CurrentWorkspaceNode.UuId, BuildData.GetClientInfo);

        LayerRuleSetDropdown.options.Clear();
        LayerRuleSetDropdown.options.Insert(0, new PopupCreateProject_Project.LayerRulesetDropdownOption(null));
        int index = 0;
        if (layerRuleSetDataResult.isSuccess)
        {
            LayerRuleset[] layerRuleSetData = JsonConvert.DeserializeObject<LayerRuleset[]>(layerRuleSetDataResult.Message);
            
            for (int i = 0; i < layerRuleSetData.Length; i++)
            {
                if (!string.IsNullOrEmpty(Node.layerRulesetId) && layerRuleSetData[i].id == Node.layerRulesetId)
                {
                    // Offset by one because slot 0 holds the null option.
                    index = i + 1;   
                }
                PopupCreateProject_Project.LayerRulesetDropdownOption option = new PopupCreateProject_Project.LayerRulesetDropdownOption(layerRuleSetData[i]);
                LayerRuleSetDropdown.options.Add(option);
            }
        }

        LayerRuleSetDropdown.value = index;
        LayerRuleSetDropdown.RefreshShownValue();
    }

    /// <summary>
    /// Hides all three action buttons, then shows each one only when the user's role on this node
    /// grants the matching permission.
    /// </summary>
    private void FilterButtonsWithPermissions()
    {
        MoveButton.SetActive(false);
        CopyButton.SetActive(false);
        DeleteButton.SetActive(false);
        if (RoleData.IsPermitted(Node.CurrentUserRoleID, Metadata.Permissions.MOVE_NODE))
        {
            MoveButton.SetActive(true);
        }

        if (RoleData.IsPermitted(Node.CurrentUserRoleID, Metadata.Permissions.COPY_NODE))
        {
            CopyButton.SetActive(true);
        }

        if (RoleData.IsPermitted(Node.CurrentUserRoleID, Metadata.Permissions.DELETE_NODE))
        {
            DeleteButton.SetActive(true);
        }
    }
    
    /// <summary>
    /// Requests a download only when both the image id and the URL are present; otherwise the image
    /// area is left as it is.
    /// </summary>
    private async void GetImage()
    {
        if (!string.IsNullOrEmpty(Node.ImageUUID) && !string.IsNullOrEmpty(Node.ImageURL))
        {
    		aja.SendMessage("GetNodeImageByUrl", "", "", new object[] { Node.ImageUUID, Node.ImageURL });
        }
    }

    public void GetImageFromUrl(string filter, object[] p)
    {
        InitImageData();
    }
    	
    private void InitImageData()
    {
        UpdateSprite();
    }

    /// <summary>
    /// Writes the name into the node on every change. It pushes the change and refreshes the
    /// project card only while the name is non-empty, so an emptied field is not pushed from here.
    /// </summary>
    public void OnProjectNameFieldChange()
    {
        Node.Title = ProjectName.text;

        if (!string.IsNullOrEmpty(Node.Title))
        {
            if (Node.NodeSync != null)
            {
                Node.NodeSync.UpdateNodeData(); 
            }
            else
            {
                aja.SendMessage("PatchProject", Node);
            }
            
            aja.SendMessage("UpdateProjectCard", Node);
        }
    }

    public void OnProjectLayerRulesetChange()
    {
        // The cast assumes every option was added by ProcessLayerSets. Slot 0 yields a null id,
        // which clears the node's ruleset.
        PopupCreateProject_Project.LayerRulesetDropdownOption option = (PopupCreateProject_Project.LayerRulesetDropdownOption)LayerRuleSetDropdown.options[LayerRuleSetDropdown.value];
        var rulesetId = option?.LayerRulesetData?.id;

        // Saves only when the id actually changed, so selecting the current ruleset again sends
        // nothing.
        if (Node.layerRulesetId != rulesetId)
        {
            Node.layerRulesetId = rulesetId;
            if (Node.NodeSync != null)
            {
                Node.NodeSync.UpdateNodeData(); 
            }
            else
            {
                aja.SendMessage("PatchProject", Node);
            }
        }
    }
    
    /// <summary>
    /// Applies the node's property and purpose to the UI instantly, using zero-duration tweens.
    /// Residential sits at the starting position with light text, and Commercial sits at its
    /// negation with the colors swapped.
    /// </summary>
    private void SetCurrentProjectToggles()
    {
        if (Node.ProjectProperty == ProjectProperty.Residential)
        {
            PropertySlider.DOAnchorPos(new Vector2(PropertySliderStartingPosition, 0), 0);
            
            ResidentialText.DOColor(new Color32(246, 254, 255, 255), 0);
            
            CommercialText.DOColor(new Color32(0, 31, 36, 255), 0);
        }
        else
        {
            PropertySlider.DOAnchorPos(new Vector2(-PropertySliderStartingPosition, 0), 0);
            
            ResidentialText.DOColor(new Color32(0, 31, 36, 255), 0);
            
            CommercialText.DOColor(new Color32(246, 254, 255, 255), 0);
        }
        
        // Indexes the toggles by the purpose enum's integer value, so the array order must match
        // the enum order.
        PurposeTypeToggles[(int)Node.ProjectPurpose].isOn = true;
    }

    /// <summary>
    /// The value is cast straight to ProjectProperty, so callers pass the enum's integer value.
    /// </summary>
    public void SetPropertyType(int value)
    {
        Node.ProjectProperty = (ProjectProperty)value;
    }

    public void SetPurposeType(int value)
    {
        Node.ProjectPurpose = (ProjectPurpose)value;
    }

    /// <summary>
    /// Returns without saving when the name field is empty. Otherwise it packs property and purpose
    /// as enum names into a JSON attributes string and saves it. The aja path also shows a progress
    /// bar and passes PatchProjectResult alongside the node.
    /// </summary>
    public void OnClose()
    {
        if (string.IsNullOrEmpty(ProjectName.text))
        {
            return;
        }

        ProjectAttributes attributes = new ProjectAttributes()
        {
            projectProperty = Node.ProjectProperty.ToString(),
            projectPurpose = Node.ProjectPurpose.ToString(),
        };

        Node.attributesString = JsonConvert.SerializeObject(attributes);

        if (Node.NodeSync != null)
        {
            Node.NodeSync.UpdateNodeData(); 
        }
        else
        {
            aja.SendMessage("ShowPopup", new object[] { "ProgressBar" });
            DesignWithBubblesService.Instance.ProgressLoadingMesssge = "Saving Project";
            aja.SendMessage("PatchProject", "", "", new object[] { Node, "PatchProjectResult" });
        }
        aja.SendMessage("UpdateProjectCard", Node);
    }

    /// <summary>
    /// Handles the reply to a patch request by hiding the progress bar and closing this popup.
    /// </summary>
    public void EditProjectPatched(string filter, object[] p)
    {
        aja.SendMessage("HidePopup", new object[] { "ProgressBar" });
        PopupHide();
    }
    
    /// <summary>
    /// Sets the shared current node first so the EditImage popup can reach it. The immediate send
    /// opens that popup before the cropper type is set.
    /// </summary>
    public void ShowPopup_ProjectImage()
    {
        UserData.CurrentNode = Node;
        
        aja.SendMessageImmediate("ShowPopup", "EditImage");
        
        aja.SendMessage("SetCropperType", UploadImage.CropperType.Card);
    }

    public void ShowPopup_DeleteProject()
    {
        UserData.CurrentNode = Node;

        aja.SendMessage("ShowPopup", "DeleteNode");
    }

    /// <summary>
    /// Listener form of PopupHide. It ignores the message when this popup is not active in the
    /// hierarchy.
    /// </summary>
    public void PopupHide(string filter,  object[] parameters) {
        if (gameObject.activeInHierarchy) {
            PopupHide();
        }
    }

    public void Close()
    {
        PopupHide();
    }

    public void PopupHide()
    {
        aja.SendMessage("HidePopup", PopupName);
    }

    /// <summary>
    /// Writes the QR texture as a PNG into BubblesImages under the persistent data path, named
    /// after the project title; for example, the title Home gives BubblesImages/Home_QR.png. The
    /// directory is created first because WriteAllBytes does not create folders.
    /// </summary>
    public void ExportQRImage()
    {
        string path =  Application.persistentDataPath + "/BubblesImages/";

        if (!System.IO.Directory.Exists(path))
            System.IO.Directory.CreateDirectory(path);

        string filePath = "/BubblesImages/" + Node.Title + "_QR.png";

        byte[] bytes = qrcode.EncodeToPNG();
        System.IO.File.WriteAllBytes(Application.persistentDataPath + filePath, bytes);
    }
    
    /// <summary>
    /// Reacts only when the first parameter is a node with this node's UuId, so updates for other
    /// nodes are ignored.
    /// </summary>
    private void UpdateSprite(string filter, object[] parameters)
    {
        if (parameters == null || parameters.Length == 0) return;

        if (((NodeModel)parameters[0]).UuId != Node.UuId) return;

        UpdateSprite();
    }

    /// <summary>
    /// Keeps the current sprite when the node returns none. Otherwise it shows the new sprite and
    /// reapplies the aspect-ratio helper.
    /// </summary>
    private async void UpdateSprite()
    {
        Sprite sprite = await Node.GetImage();

        if (sprite == null) return;

        ProjectImage.sprite = sprite;

        AspectRatioHelper.SetAspectRatioHelper(ProjectImage.gameObject);
    }
    
    public void TakePicture()
    {
        // The cropper type is sent immediately so that it is set before UploadImage starts the
        // capture.
        aja.SendMessageImmediate("SetCropperType", UploadImage.CropperType.Card);
        UploadImage.TakePicture();
    }

    public void UploadPhoto()
    {
        aja.SendMessageImmediate("SetCropperType", UploadImage.CropperType.Card);
        UploadImage.UploadPhoto();
    }

    public void ImageUrl()
    {
        aja.SendMessageImmediate("SetCropperType", UploadImage.CropperType.Card);
        UploadImage.ImageUrl();
    }

    public void SelectedPropertyButton(Button button)
    {
        StartCoroutine(SelectedPropertyAnimator(button));
    }

    /// <summary>
    /// Sets the property from the button's GameObject name, then animates the switch. Both labels
    /// fade to half over 0.25 s while the slider moves over 0.5 s. After 0.25 s the label colors
    /// swap and fade back to full, finishing as the slider arrives.
    /// </summary>
    private IEnumerator SelectedPropertyAnimator(Button button)
    {
        if (button.gameObject.name.Contains("Residential"))
        {
            Node.ProjectProperty = ProjectProperty.Residential;
            
            ResidentialText.DOFade(0.5f, 0.25f);   
            CommercialText.DOFade(0.5f, 0.25f);   
            
            PropertySlider.DOAnchorPos(new Vector2(PropertySliderStartingPosition, 0), 0.5f);

            yield return new WaitForSeconds(0.25f);
            
            ResidentialText.DOColor(new Color32(246, 254, 255, 255), 0.25f);   
            CommercialText.DOColor(new Color32(0, 31, 36, 255), 0.25f);   
            
            ResidentialText.DOFade(1f, 0.25f);   
            CommercialText.DOFade(1f, 0.25f);
        }
        else
        {
            Node.ProjectProperty = ProjectProperty.Commercial;
            
            ResidentialText.DOFade(0.5f, 0.25f);   
            CommercialText.DOFade(0.5f, 0.25f);   
            
            PropertySlider.DOAnchorPos(new Vector2(-PropertySliderStartingPosition, 0), 0.5f);

            yield return new WaitForSeconds(0.25f);
            
            ResidentialText.DOColor(new Color32(0, 31, 36, 255), 0.25f);   
            CommercialText.DOColor(new Color32(246, 254, 255, 255), 0.25f);   
            
            ResidentialText.DOFade(1f, 0.25f);   
            CommercialText.DOFade(1f, 0.25f);
        }
    }

    /// <summary>
    /// Ignores toggles that are turning off, so only a toggle being switched on sets the purpose.
    /// Names containing neither New Build nor Remodel fall through to Decorate.
    /// </summary>
    public void TogglePurpose(Toggle toggle)
    {
        if (!toggle.isOn) return;

        string toggleName = toggle.gameObject.name;
        
        if (toggleName.Contains("New Build"))
        {
            Node.ProjectPurpose = ProjectPurpose.NewBuild;
        }
        else if (toggleName.Contains("Remodel"))
        {
            Node.ProjectPurpose = ProjectPurpose.Remodel;
        }
        else
        {
            Node.ProjectPurpose = ProjectPurpose.Decorate;
        }
    }

    /// <summary>
    /// After an image is picked, the UI is updated once a sprite exists. Meanwhile the image patch
    /// is requested and a progress bar is shown with a saving message.
    /// </summary>
    private void ImageAdded(string filter, object[] p)
    {
        StartCoroutine(ImageAdded());

        aja.SendMessage("PatchProjectImage", "", "", new object[] {Node});

        DesignWithBubblesService.Instance.ProgressLoadingMesssge = "Saving Project Image";
        aja.SendMessage("ShowPopup", "", "", new object[] { "ProgressBar" });
    }

    private IEnumerator ImageAdded()
    {
        // Waits until a sprite has been assigned. It then shows the image at full opacity and
        // hides the empty-state icon, both overlays and the dropdown.
        yield return new WaitWhile(() => ProjectImage.sprite == null);

        ProjectImage.color = new Color32(255, 255, 255, 255);

        DropdownBackgroundButtonOverlays[0].gameObject.SetActive(false);

        DropdownBackgroundButtonOverlays[1].gameObject.SetActive(false);

        EmptyImageIcon.SetActive(false);

        DropdownPanel.SetActive(false);
    }
    
    /// <summary>
    /// Opens the DuplicateNode popup immediately, before DuplicateButtonPressed is sent with this
    /// node and true.
    /// </summary>
    public void DuplicateButton()
    {
        aja.SendMessageImmediate("ShowPopup", new object[] { "DuplicateNode" });
        aja.SendMessage("DuplicateButtonPressed", new object[] { Node, true });
    }
    
    public void OnMoveNode()
    {
        aja.SendMessage("ShowPopup", "", "", new object[] { "MoveNode", Node });
    }
    #endregion
}
