/*
 * Runs a "create project" popup: it builds a local project node in Awake, lets the user pick
 * property, purpose, name, image and layer ruleset, and sends the node to the server when Create
 * is pressed. Awake creates NewProjectNode before anything else reads it, and the async
 * layer-ruleset load writes its default ruleset id into that same node once the request finishes.
 * Toggle and name handlers copy their state into an optional paired popup, Other, matching
 * controls by GameObject name. On a successful create, the returned node becomes
 * UserData.CurrentNode, a "NewCardCreated" message is sent and the popup closes through the same
 * coroutine used by Escape and delete.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using DG.Tweening;
using Newtonsoft.Json;
using RestIntegration;
using RestService;
using TMPro;
using Bubbles;
using Bubbles.Helpers;
using Bubbles_UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class PopupCreateProject_Project : MyMonoBehaviour
{
   /// <summary>
   /// Dropdown entry that keeps the full ruleset object next to its label, so SetLayerRuleset can
   /// read the id back from the selected option.
   /// </summary>
   public class LayerRulesetDropdownOption : TMP_Dropdown.OptionData
   {
      public RestService.LayerRuleset LayerRulesetData;
      /// <summary>
      /// A null ruleset produces the "None" entry, which stands for "no layer ruleset" on the
      /// project.
      /// </summary>
      public LayerRulesetDropdownOption(RestService.LayerRuleset layerRulesetData)
      {
         LayerRulesetData = layerRulesetData;
         if (layerRulesetData == null)
         {
            this.text = "None";
            return;
         }
         this.text = layerRulesetData.name;
      }
   }

   /// <summary>
   /// Paired popup instance whose property and purpose toggles and name condition are kept in step
   /// with this one.
   /// </summary>
   [SerializeField] private PopupCreateProject_Project Other;

   [SerializeField] private RectTransform ProjectCore;
   /// <summary>
   /// Starts at zero; on tablets Start turns it into the off-screen Y that ClosePopup slides
   /// ProjectCore back to.
   /// </summary>
   private float                          ProjectCoreStartingPosition;

   [SerializeField] private Toggle[] PropertyToggles;
   [SerializeField] private Toggle[] PurposeToggles;

   [SerializeField] private ButtonPressManager ButtonPressManager;

   /// <summary>
   /// Three form conditions; SetProjectName writes index 0 from whether the name is non-empty.
   /// </summary>
   private bool[] conditions;

   private NodeModel NewProjectNode;

   [SerializeField] private Bubbles.Popups.Navigation.PopupButton CreateButton;

   [Header("Property Selector")]
   [SerializeField] private RectTransform PropertySlider;
   [SerializeField] private TextMeshProUGUI ResidentialText;
   [SerializeField] private TextMeshProUGUI CommercialText;
   private float PropertySliderStartingPosition;

   [Header("Image Stuff")]
   [SerializeField] private UploadImage UploadImage;
   [SerializeField] private GameObject  CameraButton;
   [SerializeField] private GameObject[]           DropdownBackgroundButtonOverlays;
   [SerializeField] private GameObject             DropdownPanel;
   [SerializeField] private Image                  ProjectImage;
   [SerializeField] private GameObject             EmptyImageIcon;

   [Header("LayerRuleSet")]
   [SerializeField] private TMP_Dropdown LayerRuleSetDropdown;
   
   /// <summary>
   /// Hands the pending project node to UploadImage so an image picked here is tied to that node;
   /// it needs Awake to have run first.
   /// </summary>
   public void Init()
   {
      if (NewProjectNode != null)
      {
         var imageAttributes = NewProjectNode.ProjectPurpose;
         UploadImage?.Init(NewProjectNode);
      }
      else
      {
         Debug.LogWarning("UserData.CurrentNode is null: Can't update image");
      }
   }

   public override void Awake()
   {
      base.Awake();

      // Every condition starts as true, so only the name check in SetProjectName can clear one.
      conditions = new bool[3];

      for(int i = 0; i < conditions.Length; i++)
      {
         conditions[i] = true;
      }

      // Clears the current node before the new local project node is built.
      UserData.CurrentNode = null;
      NewProjectNode = CreateNewProjectNode();
      NewProjectNode.ProjectProperty = ProjectProperty.Residential;
      NewProjectNode.ProjectPurpose = ProjectPurpose.NewBuild;
      
      // Must come after NewProjectNode is created, because the ruleset load writes the default
      // layerRulesetId into it.
      ProcessLayerSets();
   }
   private void Start()
   {
      if (DeviceHelper.IsDeviceTablet())
      {
         // Example: rect.yMax of 40 gives a start of -100, the closed position; the panel then
         // animates to Y -175 to open.
         ProjectCoreStartingPosition -= (ProjectCore.rect.yMax * 2.5f);
         ProjectCore.DOAnchorPos(new Vector2(0, -175), 0.3f);
      }
      // Example: an xMax of 100 makes this -100; Residential slides the slider to X -100 and
      // Commercial to X +100.
      PropertySliderStartingPosition -= PropertySlider.rect.xMax;

      if (CameraButton != null)
      {
         CameraButton.SetActive(DeviceHelper.ArePicturesEnabled());
      }
      // Registers ImageAdded for "ROISelected" messages so the preview updates once an image
      // region is chosen.
      aja.AddMessageListener(ImageAdded, "ROISelected");
      
      Init();
   }

   /// <summary>
   /// Loads the workspace's layer rulesets into the dropdown; being async void, it finishes after
   /// Awake returns and its errors are not seen by the caller.
   /// </summary>
   private async void ProcessLayerSets()
   {
      SimpleWebResult layerSetResult = await CAPI.GetLayerRuleSetByWorkspaceId(UserData.User.id, UserData.CurrentWorkspaceNode.UuId, BuildData.GetClientInfo);
      this.LayerRuleSetDropdown.options.Clear();
      // The "None" entry always sits at index 0, so every server ruleset is shifted one place
      // down.
      this.LayerRuleSetDropdown.options.Insert(0, new LayerRulesetDropdownOption(null));
      // Stays 0 ("None") when the request fails or no ruleset is marked default.
      int defaultLayerRulesetDropdownIndex = 0;
      if (layerSetResult.isSuccess)
      {
         RestService.LayerRuleset[] data = JsonConvert.DeserializeObject<RestService.LayerRuleset[]>(layerSetResult.Message);
         for (int i = 0; i < data.Length; i++)
         {
            if (data[i].isDefault)
            {
               // Example: with three rulesets and the one at i = 1 marked default, the dropdown
               // index is 2. If several are default, the last one wins.
               defaultLayerRulesetDropdownIndex = i + 1;
               this.NewProjectNode.layerRulesetId = data[i].id;
            }
            LayerRulesetDropdownOption option = new LayerRulesetDropdownOption(data[i]);
            LayerRuleSetDropdown.options.Add(option);
         }
      }
      this.LayerRuleSetDropdown.value = defaultLayerRulesetDropdownIndex;
      this.LayerRuleSetDropdown.RefreshShownValue();
   }

   private void Update()
   {
      if (Input.GetKeyDown(KeyCode.Escape))
      {
         PopupHide();
      }
   }

   /// <summary>
   /// The new project's parent is the current folder when one is open, otherwise the current
   /// workspace.
   /// </summary>
   private NodeModel CreateNewProjectNode()
   {
      //New Project
      string parentId;
      NodeType parentType;
      
      if (UserData.CurrentFolderNode != null)
      {
         parentId = UserData.CurrentFolderNode.UuId;
         parentType = NodeType.Folder;
      }
      else
      {
         parentId = UserData.CurrentWorkspaceNode.UuId;
         parentType = NodeType.Workspace;
      }
      
      return NodeFactory.CreateLocalNode(NodeType.Project, "New Project", parentId, parentType);
   }

   /// <summary>
   /// Button handler for the animated property selector; the work runs in a coroutine so it can
   /// pause mid-animation.
   /// </summary>
   public void SelectedPropertyButton(Button button)
   {
      StartCoroutine(SelectedPropertyAnimator(button));
   }

   /// <summary>
   /// Picks Residential if the button's GameObject name contains "Residential", otherwise
   /// Commercial, then slides the highlight and swaps the text colours.
   /// </summary>
   private IEnumerator SelectedPropertyAnimator(Button button)
   {
      if (button.gameObject.name.Contains("Residential"))
      {
         NewProjectNode.ProjectProperty = ProjectProperty.Residential;
         ResidentialText.DOFade(0.5f, 0.25f);
         CommercialText.DOFade(0.5f, 0.25f);
         PropertySlider.DOAnchorPos(new Vector2(PropertySliderStartingPosition, 0), 0.5f);

         // Both labels fade to half opacity first; the wait lets that fade finish before the
         // colours swap and they fade back in.
         yield return new WaitForSeconds(0.25f);

         ResidentialText.DOColor(new Color32(246, 254, 255, 255), 0.25f);
         CommercialText.DOColor(new Color32(0, 31, 36, 255), 0.25f);
         ResidentialText.DOFade(1, 0.5f);
         CommercialText.DOFade(1, 0.5f);
      }
      else
      {
         NewProjectNode.ProjectProperty = ProjectProperty.Commercial;
         ResidentialText.DOFade(0.5f, 0.25f);
         CommercialText.DOFade(0.5f, 0.25f);
         PropertySlider.DOAnchorPos(new Vector2(-PropertySliderStartingPosition, 0), 0.5f);

         yield return new WaitForSeconds(0.25f);

         ResidentialText.DOColor(new Color32(0, 31, 36, 255), 0.25f);
         CommercialText.DOColor(new Color32(246, 254, 255, 255), 0.25f);
         ResidentialText.DOFade(1, 0.5f);
         CommercialText.DOFade(1, 0.5f);
      }
   }

   /// <summary>
   /// Sets the property only when the toggle turns on, then mirrors its on/off state to the
   /// same-named toggle in Other.
   /// </summary>
   public void ToggleProperty(Toggle toggle)
   {
      if(toggle.isOn)
      {
         if (toggle.gameObject.name.Contains("Residential"))
         {
            NewProjectNode.ProjectProperty = ProjectProperty.Residential;
         }
         else
         {
            NewProjectNode.ProjectProperty = ProjectProperty.Commercial;
         }
      }

      if (Other != null)
      {
         foreach (Toggle otherToggle in Other.PropertyToggles)
         {
            // Matching is by GameObject name, so paired toggles in both popups must share the same
            // names.
            if (otherToggle.name == toggle.name)
            {
               otherToggle.isOn = toggle.isOn;
            }
         }
      }
   }
   
   /// <summary>
   /// Purpose comes from the toggle's name: "New Build", then "Remodel", and any other name falls
   /// back to Decorate.
   /// </summary>
   public void TogglePurpose(Toggle toggle)
   {
      if(toggle.isOn)
      {
         string name = toggle.gameObject.name;
         if (name.Contains("New Build"))
         {
            NewProjectNode.ProjectPurpose = ProjectPurpose.NewBuild;
         }
         else if (name.Contains("Remodel"))
         {
            NewProjectNode.ProjectPurpose = ProjectPurpose.Remodel;
         }
         else
         {
            NewProjectNode.ProjectPurpose = ProjectPurpose.Decorate;
         }
      }

      if (Other != null)
      {
         foreach (Toggle otherToggle in Other.PurposeToggles)
         {
            if (otherToggle.name == toggle.name)
            {
               otherToggle.isOn = toggle.isOn;
            }
         }
      }
   }

   /// <summary>
   /// Saves the typed name as the node title and refreshes the name condition here and in Other.
   /// </summary>
   public void SetProjectName(TMP_InputField input)
   {
      conditions[0] = !string.IsNullOrEmpty(input.text);
      this.NewProjectNode.Title = input.text;
      
      SetConditions();

      if (Other != null)
      {
         Other.conditions[0] = !string.IsNullOrEmpty(input.text);
         Other.SetConditions();
      }
   }

   /// <summary>
   /// Reads the selected dropdown option and stores its ruleset id on the node, or null for "None".
   /// </summary>
   public void SetLayerRuleset()
   {
      // The cast relies on every option being a LayerRulesetDropdownOption, as ProcessLayerSets
      // adds them; any other OptionData type would make it throw.
      LayerRulesetDropdownOption selectedLayerRuleset = (LayerRulesetDropdownOption)this.LayerRuleSetDropdown.options[this.LayerRuleSetDropdown.value];
      if (selectedLayerRuleset == null || selectedLayerRuleset.LayerRulesetData == null)
      {
         this.NewProjectNode.layerRulesetId = null;
         return;
      }
      this.NewProjectNode.layerRulesetId = selectedLayerRuleset.LayerRulesetData.id;
   }

   /// <summary>
   /// ANDs all entries of conditions into a local flag, which is true only when all three hold.
   /// </summary>
   public void SetConditions()
   {
      bool value = true;

      for (int i = 0; i < conditions.Length; i++)
      {
         value &= conditions[i];
      }
   }

   public async void CreateProjectButton()
   {
      // The button is disabled while the request runs so it can't be pressed again, and re-enabled
      // after, whether the create succeeded or failed.
      CreateButton.Deactivate();
      
      DesignWithBubblesService.Instance.ProgressLoadingMesssge = "Creating Project";
      aja.SendMessageImmediate("ShowPopup", "ProgressBar");
      this.NewProjectNode.attributesString = JsonConvert.SerializeObject(this.NewProjectNode.Attributes);
      // NewProjectNode is replaced by the node CreateProject returns on success; CreateProject
      // returns null when the server call fails, which the null check below catches, and the local
      // node is kept.
      NodeModel createdNode = await CreateProject(this.NewProjectNode);
      aja.SendMessageImmediate("HidePopup", "ProgressBar");
      
      CreateButton.Activate();

      if (createdNode == null)
      {
         return;
      }
      NewProjectNode = createdNode;
      
      UserData.CurrentNode = NewProjectNode;
      aja.SendMessage("NewCardCreated", NewProjectNode);
      StartCoroutine(ClosePopup());
   }

   /// <summary>
   /// Sends the node to the server as a ProjectData record and returns it, or null when the call
   /// fails.
   /// </summary>
   private async Task<NodeModel> CreateProject(NodeModel newNode)
   {
      var Data = new ProjectAttributes()
      {
         projectProperty = newNode.ProjectProperty.ToString(),
         projectPurpose = newNode.ProjectPurpose.ToString()
      };
      string json = JsonConvert.SerializeObject(Data);
      // The attributes here are rebuilt from the node's property and purpose enums and sent as
      // Base64-encoded JSON.
      string attributesString = Encode.ToBase64Encode(json);

      ProjectData projectDto = new ProjectData()
      {
         id              = newNode.id,
         name                 = newNode.name,
         workspaceId     = newNode.workspaceId,
         parentFolderId  = newNode.folderId,
         attributesString     = attributesString,
         lastSync        = newNode.lastSync,
         layerRulesetId = newNode.layerRulesetId
      };

      SimpleWebResult result = await CAPI.CreateProject(UserData.User.id, newNode.workspaceId, projectDto, 
         BuildData.GetClientInfo);

      if (result.isSuccess)
      {
         // The node is added to local data before the result is processed and before any image is
         // uploaded.
         UserData.AddLocalNode(newNode);
         await REST.ProcessResult(result, RequestType.CreateEntity, null);
         // The image is uploaded only when the node holds a newly cached image, after the project
         // exists on the server.
         if (newNode != null && newNode.MyImageEntity.HasNewCachedImage)
         {
            await REST.UploadEntityImage(newNode);
         } 
      }
      else
      {
         Debug.LogError("FAILED TO CREATE PROJECT");
         return null;
      }

      return newNode;
   }

   public void PopupHide()
   {
      StartCoroutine(ClosePopup());
   }

   /// <summary>
   /// On tablets the panel first slides back to its off-screen start and waits 0.3 s for that
   /// animation before hiding; other devices hide at once.
   /// </summary>
   private IEnumerator ClosePopup()
   {
      if (DeviceHelper.IsDeviceTablet())
      {
         ProjectCore.DOAnchorPos(new Vector2(0,ProjectCoreStartingPosition), 0.3f);
         yield return new WaitForSeconds(0.3f);
         aja.SendMessage("HidePopup","CreateProject_Project");
      }
      else
      {
         aja.SendMessage("HidePopup","CreateProject_Project");
      }
   }

   /// <summary>
   /// Sends the card delete message and then closes this popup.
   /// </summary>
   public void DeleteProject()
   {
      aja.SendMessage("PROJECT_CARD_DELETE");
      StartCoroutine(ClosePopup());
   }

   /// <summary>
   /// Each image source first sets the cropper to card mode, so the crop that follows uses the card
   /// shape.
   /// </summary>
   public void TakePicture()
   {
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

   /// <summary>
   /// Toggles the image source dropdown and the two background overlays together; the overlay array
   /// needs at least two entries.
   /// </summary>
   public void Page3DropdownActivation()
   {
      DropdownPanel.SetActive(!DropdownPanel.activeSelf);
      DropdownBackgroundButtonOverlays[0].SetActive(!DropdownBackgroundButtonOverlays[0].activeSelf);
      DropdownBackgroundButtonOverlays[1].SetActive(!DropdownBackgroundButtonOverlays[1].activeSelf);
   }
   
   /// <summary>
   /// Message listener for "ROISelected"; it ignores its arguments and starts the preview
   /// coroutine.
   /// </summary>
   private void ImageAdded(string filter, params object[] p)
   {
      StartCoroutine(ImageAdded());
   }
   private IEnumerator ImageAdded()
   {
      // Waits until a sprite is assigned, then shows the image at full opacity and hides the
      // overlays, empty icon and dropdown.
      yield return new WaitWhile(() => ProjectImage.sprite == null);
      ProjectImage.color = new Color32(255, 255, 255, 255);
      DropdownBackgroundButtonOverlays[0].gameObject.SetActive(false);
      DropdownBackgroundButtonOverlays[1].gameObject.SetActive(false);
      EmptyImageIcon.SetActive(false);
      DropdownPanel.SetActive(false);
   }

   /// <summary>
   /// Enables Create only when the name field is not empty.
   /// </summary>
   public void ValidateProjectName(TMP_InputField input)
   {
      if (input.text != "")
      {
         CreateButton.Activate();
      }
      else if (input.text == "")
      {
         CreateButton.Deactivate();
      }
   }
}
