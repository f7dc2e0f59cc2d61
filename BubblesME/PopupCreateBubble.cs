using System.Collections.Generic;
using System.Threading.Tasks;
using FendaTo.Framework;
using Bubbles.Helpers;
using Bubbles_ME_UI;
using Bubbles_UI;
using Bubbles_UI.Components;
using EvnoTra.SecuritySystems;
using TMPro;
using DraraVel.Eventing;
using DraraVel.L10N;
using RestIntegration;
using UnityEngine;
using UnityEngine.UI;
using EvnoTra.SecuritySystems.Cameras;

public class PopupCreateBubble : MyMonoBehaviour
{
  #region Variables

  /// <summary>
  /// Set in Awake, so it points at the most recently awakened popup; it is never cleared here.
  /// </summary>
  private static PopupCreateBubble instance;
  private UIPopup LocalUIPopup;
  private readonly CompetitionBubbleCard CompetitionBubbleCard;

  [SerializeField] private GameObject LoadingBar;
  [SerializeField] private TextMeshProUGUI BubbleTitle;
  [SerializeField] private GameObject StyleImage;

  [Header("Name - Description - Notes")]
  [Header("Inputs")]
  [SerializeField] private TMP_InputField InputBubbleName;
  [SerializeField] private TMP_InputField InputDescription;
  [SerializeField] private TMP_InputField InputNotes;
  [SerializeField] private GameObject PriceButton;

  [Header("Budget")]
  [SerializeField] private TextMeshProUGUI TMPProjectBudget;
  [SerializeField] private TextMeshProUGUI TMPFloorBudget;
  [SerializeField] private TMP_InputField InputBudgetPrice;
  [SerializeField] private TextMeshProUGUI BubbleProjectBudgetText;
  [SerializeField] private RectTransform BudgetSlider;

  [Header("Color")]
  [SerializeField] private RawImage ColorImage;

  [Header("Catalog Products")]
  [SerializeField] private GameObject CatalogButton;
  [SerializeField] private GameObject CatalogErrorFrame;
  [SerializeField] private TextMeshProUGUI TMPCatalogErrorName;
  [SerializeField] private Transform CatalogGroupParent;
  [SerializeField] private GameObject CatalogGroupPrefab;
  [SerializeField] private CatalogProduct SelectedProduct;
  [SerializeField] private ContentSizeFitter CatalogContentSizeFitter;

  [Header("Variables")]
  [SerializeField]
  private List<GameObject> SubMenus;
  [SerializeField]
  private int DefaultSubMenu;
  [SerializeField]
  private Toggle[] MiscBubbleTypes;
  [SerializeField]
  private ToggleGroup MiscType;
  [SerializeField]
  private TextMeshProUGUI TypeText;
  [SerializeField]
  private TextMeshProUGUI SettingsTitleText;
  [SerializeField]
  private List<string> SettingsTitles;
  [SerializeField]
  private TMP_InputField[] ViewOnlyInputToDisable;
  [SerializeField]
  private GameObject[] ViewOnlyObjectsToDisable;
  [SerializeField]
  private GameObject MiscTypeContainer;
  [SerializeField]
  private UploadImage UploadImage;
  [SerializeField]
  private GameObject CloseButton, DeleteButton;
  [SerializeField]
  private Button[] ButtonImages;
  [SerializeField]
  private Toggle[] ToggleTabs;
  [SerializeField]
  private GameObject DefaultToggleHilight;
  [SerializeField]
  private GameObject[] UploadImageButtons;
  [SerializeField]
  private GameObject TakePictureButtonContainer;

  // popup show/hide variables
  [SerializeField] private ButtonPressManager ButtonPressManager;

  protected string DefaultName;

  protected CatalogEntity Catalog;
  protected CatalogGroupEntity CatalogGroup;

  protected CatalogProduct PreviousSelectedProduct;
  protected RectTransform parentBudgetSlider;

  protected bool SendToChatBot;

  protected bool PortraitMode;

  protected NodeModel Node;
  private NodeModel AssetNode;
  [SerializeField] private ChatPopup ChatController;
  [SerializeField] private GameObject ChatIndicator;
  [SerializeField] private TextMeshProUGUI TMPChatIndicatorCount;
  [SerializeField] private GameObject[] ProductText;

  [SerializeField] private Button ButtonClose;
  [SerializeField] private Button ButtonDelete;

  // Tasks
  [Header("Tasks")]
  [SerializeField] private Toggle ToggleTasks;
  // Products
  [Header("Products")]
  [SerializeField] private Toggle ToggleProducts;

  [Header("Image UI")]
  [SerializeField] private GameObject ImageButtonFrame;
  [SerializeField] private GameObject ImageViewer;

  [Header("Security Cameras")]
  [SerializeField] private RectTransform HeaderButtonsFrame;
  [SerializeField] private CameraSettings _cameraSettings;
  [SerializeField] private GameObject _securityCameraSubMenu;
  [SerializeField] private GameObject _securityCameraToggle;

  private bool ChatHasBeenViewed;
  #endregion Variables

  #region Properties

  public static PopupCreateBubble Instance
  {
    get { return instance; }
  }

  #endregion Properties

  #region internal state

  public Bubbles_ME.BubbleMarker CurrentBubbleMarker { get; set; }
  public BaseNodeController CurrentBaseNodeController { get; set; }

  public BaseBubbleNodeController CurrentBaseBubbleNodeController { get; set; }

  public SecuritySystemType CurrentCameraSource
  {
    get => CurrentBaseNodeController.GetObjectProperty<SecuritySystemType>("CurrentCameraSource", SecuritySystemType.Demo, false);
  }
  public string CurrentCameraName
  {
    get => CurrentBaseNodeController.GetObjectProperty<string>("CurrentCameraId", "", false);
  }

  #endregion

  #region Mono

  public override void Awake()
  {
    base.Awake();
    LocalUIPopup = gameObject.GetComponent<UIPopup>();
    instance = this;
  }

  private void Start()
  {
    FendaTo.Framework.PopupManager.AllowInputOverUI = false;

    if (TakePictureButtonContainer != null)
    {
      TakePictureButtonContainer.SetActive(DeviceHelper.ArePicturesEnabled());
    }

    ToggleTasks.gameObject.SetActive(true);
    // Parameter 1 is the marker and parameter 2 the bubble controller. A null marker means a plain
    // asset, not a bubble.
    CurrentBubbleMarker = LocalUIPopup.PopupBase.GetPopupParameter<Bubbles_ME.BubbleMarker>(1);
    CurrentBaseBubbleNodeController = LocalUIPopup.PopupBase.GetPopupParameter<object>(2) as BaseBubbleNodeController;
    // This reads AssetController before the null-marker check; in the asset path parameter 2 is
    // the asset id, not a bubble controller, so the controller stays null.
    CurrentBaseNodeController = CurrentBaseBubbleNodeController?.AssetController;

    if (CurrentBubbleMarker == null)
    {
      // In the asset path, parameter 2 is read again, this time as the asset id string, and
      // parameter 3 as its type.
      string assetId = LocalUIPopup.PopupBase.GetPopupParameter<string>(2);
      NodeType assetType = LocalUIPopup.PopupBase.GetPopupParameter<NodeType>(3);

      // Index 4 is the Tasks submenu (see SetSubMenu). It is the only one shown for assets, and
      // Start returns before the rest of the setup runs.
      SubMenus[4].SetActive(true);

      // Since the asset isn't a bubble, initialize the Tasks controller with the
      // data so it will skip initializing a bubble controller.
      aja.SendMessage("TaskTrackerTask_SetNode", "", "", assetId, assetType);

      aja.SendMessage("GetTasks", "", "", "GetTasksResult", assetId);
      return;
    }
    //-----------------------------------------------

    if (CurrentBubbleMarker.Node.Title.Contains("CCTV") || CurrentBubbleMarker.Node.Title.Contains("Camera", System.StringComparison.OrdinalIgnoreCase))
    {
      if (SubMenus == null)
      {
        SubMenus = new List<GameObject>();
      }

      // The camera submenu goes at the end, and its title goes at the same index, so SubMenus and
      // SettingsTitles stay paired for SetSubMenu.
      int index = SubMenus.Count;
      SubMenus.Insert(index, _securityCameraSubMenu);
      SettingsTitles.Insert(index, "Camera Config");

      // The header buttons are shifted to make room for the extra camera toggle.
      HeaderButtonsFrame.localPosition = new Vector2(65, HeaderButtonsFrame.localPosition.y);

      _securityCameraToggle.SetActive(true);
    }

    if (UIManager.Instance.isViewOnly)
    {
      foreach (var uploadImageButton in UploadImageButtons)
      {
        uploadImageButton.SetActive(false);
      }

      foreach (var obj in ViewOnlyObjectsToDisable)
      {
        obj.SetActive(false);
      }

      foreach (var inputField in ViewOnlyInputToDisable)
      {
        inputField.interactable = false;
      }

      TypeText.gameObject.SetActive(false);
    }

    // close all the submenus
    foreach (var submenu in SubMenus)
    {
      submenu.SetActive(false);
    }

    // Budget------------------ 
    int TotalBudget = 0;
    int UserBudget = 0;

    // Total budget is the sum of every smart icon's cost, for example costs 100, 250 and 0 give
    // 350.
    foreach (var entry in UserData.MENodes[NodeType.SmartIcon])
    {
      int budget = entry.Value.Cost;
      TotalBudget = TotalBudget + budget;
    }

    UserBudget = UserData.CurrentFloorNode.Budget;

    // A floor budget of 0 counts as not entered. The total is then used as the budget, so the
    // slider shows full and the division below never divides by zero.
    if (UserBudget == 0)
    {
      BubbleProjectBudgetText.text = string.Format("${0}/{1}", TotalBudget, TextLocalizer.LocalizeString("Not Entered"));
      UserBudget = TotalBudget;
    }
    else
    {
      BubbleProjectBudgetText.text = string.Format("${0}/${1}", TotalBudget, UserBudget);
    }

    parentBudgetSlider = BudgetSlider.parent.GetComponent<RectTransform>();

    // The width is the spent fraction of the parent width, for example 350/700 of a 400 wide bar
    // gives 200.
    float newSliderWidth = UserBudget != 0 ? ((float)TotalBudget / (float)UserBudget) * parentBudgetSlider.rect.width : 0f;
    // The slider is clamped to at least its own thickness, so a zero or tiny spend still shows.
    if (newSliderWidth < BudgetSlider.sizeDelta.y) // slidersizeDelta should be Y since the slider is rotated 90 degrees. So, we have to use the Y as the X value.
    {
      newSliderWidth = BudgetSlider.sizeDelta.y;
    }

    // The width is not capped, so spending over budget makes the bar wider than its parent.
    BudgetSlider.sizeDelta = new Vector2(newSliderWidth, BudgetSlider.sizeDelta.y);
    //----------------- Budget

    // Set the default submenu
    SubMenus[DefaultSubMenu].SetActive(true);
    SettingsTitleText.text = SettingsTitles[DefaultSubMenu];

    // close the preview selected catalog image
    SelectedProduct.gameObject.SetActive(false);

    if (CurrentBubbleMarker != null)
    {
      Node = CurrentBubbleMarker.Node;

      // Deleting the node elsewhere closes this popup through DeleteBubble.
      aja.AddMessageListener(DeleteBubble, "ConfirmDeleteNode", Node.UuId); // Listen for when the bubble node is deleted
      aja.SendMessage("TaskTrackerTask_SetNode", "", "", Node.UuId, NodeType.SmartIcon);
      Init(); // inits the starting values
    }

    if (UserData.CurrentWorkspaceNode.IsCompetition)
    {
      PriceButton.SetActive(false);
      CatalogButton.SetActive(false);
    }

    DefaultToggleHilight.SetActive(true);

    aja.AddMessageListener(ChatCountResult, "ChatCountResult");
    // Shows only the product label that matches the current product index.
    ProductText[RoleData.GetProductIndex(BuildData.ProductKeyProduct)].SetActive(true);
  }

  private void Update()
  {
    if (Input.GetKeyDown(KeyCode.Escape))
    {
      Exit();
    }
  }

  #endregion Mono
  #region Init

  // Initialize the title and the inputs
  public void Init()
  {
    // update the inputs based on the bubble
    InputDescription.text = Node.Description;
    InputNotes.text = Node.Notes;
    InputBudgetPrice.text = Node.Cost.ToString();
    LoadingBar.SetActive(true);

    UploadImage?.Init(Node);
    LoadingBar.SetActive(false);

    DefaultName = Node.Title;
    BubbleTitle.text = Node.Title;
    InputBubbleName.SetTextWithoutNotify(Node.Title);

    if (RoleData.GetProductIndex(BuildData.ProductKeyProduct) == (int)ProductID.ProductMaterialSelector)
    {
      // Only the field text changes here, not Node.Title. Because this assignment is not silent,
      // it may fire the field's change listeners.
      InputBubbleName.text = InputBubbleName.text.Replace("Bubble", "Spec");
    }

    TMPCatalogErrorName.text = Node.Title + "s";

    // Only display the bubble type when a bubble is placed
    if (!CurrentBubbleMarker.IsStaticBubble)
    {
      if (Node.BubbleLocationCategory == SmartIconLocationCategory.Flooring)
      {
        MiscBubbleTypes[1].isOn = true;
      }
      else if (Node.BubbleLocationCategory == SmartIconLocationCategory.Wall)
      {
        MiscBubbleTypes[2].isOn = true;
      }
      else if (Node.BubbleLocationCategory == SmartIconLocationCategory.Regular)
      {
        MiscBubbleTypes[0].isOn = true;
      }
    }
    else
    {
      if (Node.BubbleLocationCategory != SmartIconLocationCategory.Regular)
      {
        TypeText.text = Node.BubbleLocationCategory.ToString().Replace('_', ' ');
      }
      else
      {
        TypeText.text = "";
      }

      DeleteButton.SetActive(false); // static tag isnt supposed to be deleted.
    }

    // The catalog button stays hidden until a catalog result arrives in InitCatalog.
    CatalogButton.SetActive(false);

    // Catalogue
    if (LogManager.Instance.GetShopping())
    {
      aja.SendMessage("CatalogGetCatalog", "", "", CurrentBubbleMarker.ProductSearchString);
    }

    aja.AddMessageListener(CloseSubPopup, "CloseEditImage");
    aja.AddMessageListener(CloseSubPopup, "CloseDelete");
    aja.AddMessageListener(CloseSubPopup, "CloseImageUrl");
    aja.AddMessageListener(CloseSubPopup, "CloseTakePicture");

    // Chat is set up only for "Pro" workspaces, so ChatCountResult only fires after GetChatCount
    // is sent there.
    if (UserData.CurrentFloorNode.workspaceType == "Pro")
    {
      ChatController.InitSmartIcon(Node, UserData.User);
      aja.SendMessage("GetChatCount", Node.id);
    }

    // This is reset on every Init, so the last-viewed date is sent on Exit only if the chat was
    // opened this session.
    ChatHasBeenViewed = false;

    _cameraSettings.SetCameraBillboard(CurrentBubbleMarker.CameraBillboard);
    _cameraSettings.SetBubblesPopup(this);
  }

  #endregion Init

  #region SetVariable
  // Set The Camera source
  public void SaveCameraConfig(SecuritySystemType source, string cameraId)
  {
    CurrentBaseNodeController.SetObjectProperty("CurrentCameraSource", source, true);
    CurrentBaseNodeController.SetObjectProperty("CurrentCameraId", cameraId, true);
  }

  // Set the Bubble Name
  public void SetBubbleName(TMP_InputField name) // So that we can simply change one variable. So that we aren't updating all the variables when we only need to update one.
  {
    BubbleTitle.text = name.text;
    Node.Title = name.text;
    if (CurrentBaseBubbleNodeController != null)
    {
      CurrentBaseBubbleNodeController.UpdateSyncData();
    }
    // The design board card is refreshed immediately so it shows the new title.
    aja.SendMessageImmediate("DESIGNBOARD_UPDATE_CARD", Node.UuId);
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

  // Set the Bubble Image from the edited image
  public async Task EditNodeImage() // So that we can simply change one variable. So that we aren't updating all the variables when we only need to update one.
  {
    // Any coroutines called from the context must exist on an active GameObject
    if (gameObject.activeInHierarchy)
    {
      Node.NodeSync.UpdateNodeData();
      await CurrentBubbleMarker.UpdateBubbleImage();
      aja.SendMessageImmediate("DESIGNBOARD_UPDATE_CARD", Node.UuId);
    }
  }

  public void EditColorImage()
  {
    ColorImage.gameObject.SetActive(false);
  }

  public void SetDescription() // So that we can simply change one variable. So that we aren't updating all the variables when we only need to update one.
  {
    Node.Description = InputDescription.text;
    if (CurrentBaseBubbleNodeController != null)
    {
      CurrentBaseBubbleNodeController.UpdateSyncData();
    }
    aja.SendMessageImmediate("DESIGNBOARD_UPDATE_CARD", Node.UuId);
  }

  public void SetNotes() // So that we can simply change one variable. So that we aren't updating all the variables when we only need to update one.
  {
    // Unlike SetDescription, the card is not refreshed.
    Node.Notes = InputNotes.text;
    if (CurrentBaseBubbleNodeController != null)
    {
      CurrentBaseBubbleNodeController.UpdateSyncData();
    }
  }

  public void SetBudget() // So that we can simply change one variable. So that we aren't updating all the variables when we only need to update one.
  {
    // Text that isn't a whole number leaves the cost unchanged, for example "12.5" or "", but the
    // card is still refreshed.
    if (int.TryParse(InputBudgetPrice.text, out int cost))
    {
      Node.Cost = cost;
    }
    if (CurrentBaseBubbleNodeController != null)
    {
      CurrentBaseBubbleNodeController.UpdateSyncData();
    }
    aja.SendMessageImmediate("DESIGNBOARD_UPDATE_CARD", Node.UuId);
  }

  // Show the popup
  public void ShowPopup_DeleteBubble()
  {
    // The delete popup turns the buttons back on through the CloseDelete message.
    ButtonPressManagerUpdate(false); // Deactivate the buttons and wait for the popup to activate them

    RestIntegration.UserData.CurrentNode = Node;
    aja.SendMessage("ShowPopup", new object[] { "DeleteNode" });
  }

  public void DeleteBubble(string filter, params object[] parameters)
  {
    PopupHide();
  }

  #endregion
  #region Misc

  public void Exit()
  {
    PopupManager.AllowInputOverUI = true;
    if (Node == null)
    {
      PopupHide();
      return;
    }
    // An empty title blocks closing and puts focus back on the name field instead.
    if (!string.IsNullOrEmpty(Node.Title))
    {
      ButtonPressManagerUpdate(false);

      Node.EditSmartIcon = false;
      if (CurrentBaseBubbleNodeController != null)
      {
        CurrentBaseBubbleNodeController.UpdateSyncDataIfDirty();
      }
      // The final flag saves locally without syncing; the card handles the sync.
      aja.SendMessageImmediate("SaveNode", Node?.UuId, "", true); // save the node but dont sync it yet. Its synced through the card
      // Catalog textures are released from TextureManager before the popup closes.
      FlushCatalogProductTexturesFromTextureManager();

      if (UserData.CurrentWorkspaceNode.IsCompetition)
      {
        aja.SendMessage("CompetitionCardUpdate", "", "", Node?.UuId);
      }

      if (ChatHasBeenViewed)
      {
        aja.SendMessage("SetChatLastViewedDate", Node.id, "", "SetChatLastViewedDateResult");
      }

      aja.SendMessage("FilterTaskUpdate");

      PopupHide();
    }
    else
    {
      InputBubbleName.ActivateInputField();
    }
  }

  public void PopupHide()
  {
    LocalUIPopup.CloseMe();
  }

  public void SetSubMenu(int index)
  {
    foreach (GameObject menu in SubMenus)
    {
      menu.SetActive(false);
    }

    SubMenus[index].SetActive(true);
    SettingsTitleText.text = SettingsTitles[index];
    OnChatMenu(index);

    if (ImageButtonFrame != null)
    {
      // hide the image buttons of the chat menu
      ImageButtonFrame.SetActive(index != 6);
    }

    if (ImageViewer != null)
    {
      // hide the image viewer of the chat menu
      ImageViewer.SetActive(index != 6);
    }

    if(index == 4) //Tasks and subtasks menu index
    {
      // The Tasks toggle is disabled while it is on, so it cannot be switched off from here.
      ToggleTasks.interactable = !ToggleTasks.isOn;  //We will only toggle off, we'll rely on the popup.cs script to toggle it back on whenever needed.
      OnOpenTaskTracker(ToggleTasks.isOn);
    }
  }

  public void SetSubMenu(string subMenuTitle)
  {
    if (SettingsTitles != null && SettingsTitles.Contains(subMenuTitle))
    {
      // Titles are matched exactly; an unknown title does nothing.
      int index = SettingsTitles.FindIndex(item => item == subMenuTitle);
      SetSubMenu(index);
    }
  }

  #endregion Misc
  #region Popup References

  // Disable its button and payload variables
  private void ButtonPressManagerUpdate(bool activate)
  {
    if (this.ButtonPressManager != null)
    {
      this.ButtonPressManager.ActivateButtons(activate);
    }
  }

  public void CloseSubPopup(string filter, params object[] parameters)
  {
    ButtonPressManagerUpdate(true);
  }
  #endregion Popup References
  #region Catalog
  public void InitCatalog()
  {
    if (!string.IsNullOrEmpty(CallbackObject.PassThruData))
    {
      Debug.Log("InitCatalog");
      CatalogButton.SetActive(true); // We'll be cool to show products now
      CatalogErrorFrame.SetActive(false);

      // The data is '~'-separated: part 0 is the catalog JSON and part 1 is passed to each group.
      // Part 1 is required, or indexing fails.
      var catalogData = CallbackObject.PassThruData.Split('~');

      // First part is the catalog data
      Catalog = Newtonsoft.Json.JsonConvert.DeserializeObject<CatalogEntity>(@catalogData[0]);
      // Each call adds new group objects under CatalogGroupParent and does not clear the old ones,
      // so repeated results stack up.
      for (int i = 0; i < Catalog.Groups.Count; ++i)
      {
        var catalogGroupObject = Instantiate(CatalogGroupPrefab, CatalogGroupParent);
        var catalogGroup = catalogGroupObject.GetComponent<CatalogGroup>();
        catalogGroup.Init(Catalog.Groups[i], CatalogContentSizeFitter, CallbackObject.Value, CurrentBubbleMarker.IsStaticBubble, catalogData[1], Catalog.Groups[i].Title);
      }
    }
    else
    {
      CatalogErrorFrame.SetActive(true);
    }
  }

  public void InitCatalog(string json, int value)
  {
    // The catalog reply can arrive before the popup is active, in which case it is dropped.
    if (!gameObject.activeInHierarchy)
    {
      //Not yet initialized, can't init the catalog here
      return;
    }

    if (!string.IsNullOrEmpty(json))
    {
      Debug.Log("InitCatalog");

      CatalogButton.SetActive(true); // We'll be cool to show products now
      CatalogErrorFrame.SetActive(false);

      var catalogData = json.Split('~');

      // First part is the catalog data
      Catalog = Newtonsoft.Json.JsonConvert.DeserializeObject<CatalogEntity>(catalogData[0]);
      for (int i = 0; i < Catalog.Groups.Count; ++i)
      {
        var catalogGroupObject = Instantiate(CatalogGroupPrefab, CatalogGroupParent);
        var catalogGroup = catalogGroupObject.GetComponent<CatalogGroup>();
        catalogGroup.Init(Catalog.Groups[i], CatalogContentSizeFitter, value, CurrentBubbleMarker.IsStaticBubble, catalogData[1], Catalog.Groups[i].Title);
      }
    }
    else
    {
      CatalogErrorFrame.SetActive(true);
    }
  }

  public async Task SelectCatalogProduct(CatalogProduct p, string pId)
  {
    var bytes = TextureManager.ReadRawImage(p.TextureName);

    // The image is set and synced before the highlight moves, so the previous product stays
    // highlighted until this finishes.
    await Node.SetNewImage(bytes);
    await EditNodeImage();

    UploadImage.UpdateSprite(Node, false);

    if (PreviousSelectedProduct != null)
    {
      PreviousSelectedProduct.SelectedBakground.SetActive(false); // Disable the previous product highlighted
    }
    PreviousSelectedProduct = p;
  }

  protected void FlushCatalogProductTexturesFromTextureManager()
  {
    for(int i = 0; i < CatalogGroupParent.childCount; ++i)
    {
      CatalogGroupParent.GetChild(i).GetComponent<CatalogGroup>().FlushProductTexturesFromTextureManager();
    }
  }

  #endregion
  #region ChatMenu

  private void OnChatMenu(int index)
  {
    // A submenu counts as the chat menu when its object name contains "Chat".
    if (SubMenus[index].name.Contains("Chat"))
    {
      //Open Chat Menu
      ChatIndicator.gameObject.SetActive(false);
      TMPChatIndicatorCount.text = "";
      ChatHasBeenViewed = true;
    }
  }

  public void ChatCountResult(string filter, params object[] p)
  {
    int count = aja.ParseParam<int>(p, 0);
    // Only positive counts show the indicator; zero leaves its current state as it is.
    if (count > 0)
    {
      ChatIndicator.gameObject.SetActive(true);
      TMPChatIndicatorCount.text = count.ToString();
    }
  }

  #endregion ChatMenu

  #region Tasks

  public void OnOpenTaskTracker(bool isOn)
  {
    if (isOn)
    {
      // Old task entries are cleared before the tasks for this node are requested.
      aja.SendMessage("DeleteTasks");
      Debug.Log("<color=white>On Open Task Tracker</color>");
      if(Node != null)
      {
        DesignWithBubblesService.Instance.ProgressLoadingMesssge = "Loading...";
        // The context needs to know what node is being edited.
        aja.SendMessage("TaskTrackerTask_OnTasksOpen", "", "", Node.UuId, NodeType.SmartIcon);

      } else
      {
        // Without a node, for example in the asset path, tasks open with no node id.
        aja.SendMessage("TaskTrackerTask_OnTasksOpen");

      }
    }
  }

  #endregion Tasks
}
