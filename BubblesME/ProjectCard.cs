/*
 * Drives one project card in the projects list. Init binds the card to a NodeModel, fills the name
 * and image, shows the Settings and Members buttons according to the user's role, and registers
 * message listeners. Listener overloads that receive a node ignore broadcasts whose UuId is not
 * this card's. CheckPermissions merges server data into Node before it opens the edit popup. The
 * click handlers set the Edit, People and Chat flags and then call CheckNodeExists.
 */
using UnityEngine;
using TMPro;
using RestService;
using RestIntegration;
using Newtonsoft.Json;
using DraraVel.Eventing;
using UnityEngine.UI;
using static RestIntegration.RoleData;

public class ProjectCard : BaseCard
{
    /// <summary>
    /// Read only when template is true: EditFloors then builds a new node whose UuId and title come
    /// from this id.
    /// </summary>
    public string templateProjectID;
    public bool template;
    public bool autoOpen;

    [SerializeField]
    private GameObject SettingsButton;
    [SerializeField]
    private GameObject MembersButton;

    [SerializeField] private TextMeshProUGUI ProjectName;
    [SerializeField] private Image ProjectImage;
    private NodeSync ThisCardSync;
    protected int ChildCount = 0;
    protected NodeModel DeleteChild;

    private bool ChatIsOpenForThisProject;

    [SerializeField]
    private ChatMessageConsumer ChatMessageConsumer = null;

    public override string ToString()
    {
        return base.ToString();
    }

    private void OnEnable()
    {
        // Refreshes name, image and buttons from the cached project each time the card is shown
        // again; if no project is cached under Node.id, the card keeps its current contents.
        NodeModel _node = UserData.GetNode(NodeType.Project, Node.id);

        if (_node != null)
        {
            Node.Title = _node.name;
            Node.MyImageEntity = _node.MyImageEntity;
            UpdateSprite();
            ProjectName.text = Node.Title ?? "";
            FilterButtonsWithPermissions();
        }
    }

    public void Init(NodeModel node)
    {
        Debug.Log("<color=orange>&&&&&&&&&&&&&&&&& ProjectCard " + node.UuId + " - Init start &&&&&&&&&&&&&&&&&&</color>");

        // Settings is made visible here, but FilterButtonsWithPermissions hides it again unless
        // the role allows opening settings.
        SettingsButton.SetActive(true);

        Node = node;

        UpdateCard();

        FilterButtonsWithPermissions();

        ProjectName.text = Node.Title ?? "";

        // NodeSync is optional; it is initialised only when that component sits on the same
        // GameObject.
        ThisCardSync = GetComponent<NodeSync>();

        if (ThisCardSync != null)
            ThisCardSync.Init(node);

        UpdateSprite();

        // These registrations use the (filter, parameters) overloads, which compare the broadcast
        // node's UuId with this card's before acting.
        sendMessage.AddMessageListener(UpdateCard, "UpdateProjectCard");
        sendMessage.AddMessageListener(OpenThisProjectCard, "ClickedChatProjectImageButton");

        sendMessage.AddMessageListener(UpdateSprite, "NodeImageUpdated");

        // Unlike the listeners above, these three are registered with this project's Node.id as an
        // extra argument.
        sendMessage.AddMessageListener(GetFloorsProjectProcess, "GetFloorsProjectProcess", Node.id);
        sendMessage.AddMessageListener(CheckPermissions, "CheckPermissions", Node.id);

        sendMessage.AddMessageListener(OnCreateUpdateImage, "OnCreateUpdateImage", Node.id);

        // The base Init runs last, after Node and the listeners are set up.
        Init();
    }

    private void FilterButtonsWithPermissions()
    {
        // Both buttons start hidden, so each one ends visible only if its own check passes. Chat
        // and Members are considered only in a "Pro" workspace, while Settings depends on the role
        // alone.
        MembersButton.SetActive(false);
        SettingsButton.SetActive(false);

        if (UserData.CurrentWorkspaceNode.type == "Pro")
        {
            if (IsPermitted(Node.CurrentUserRoleID, Metadata.Permissions.CHAT_NODE))
                ChatMessageConsumer.InitLocal(Node);

            if (IsPermitted(Node.CurrentUserRoleID, Metadata.Permissions.SHARING_OPEN))
                MembersButton.SetActive(true);
        }

        if (IsPermitted(Node.CurrentUserRoleID, Metadata.Permissions.OPEN_SETTINGS_NODE))
            SettingsButton.SetActive(true);
    }

    /// <summary>
    /// A lighter re-bind used by SyncNode: it refreshes the title and sprite without filtering
    /// buttons or registering listeners, so repeated calls add no extra listeners.
    /// </summary>
    public void InitSync(NodeModel node)
    {
        Debug.Log("&&&&&&&&&&&&&&&&& ProjectCard " + node.UuId + " - Init start &&&&&&&&&&&&&&&&&&");

        Node = node;

        UpdateCard();

        ProjectName.text = Node.Title ?? "";

        UpdateSprite();
    }

    private void UpdateCard()
    {
        ProjectName.text = Node.Title ?? "";

        Debug.Log("<color=green>Project Title: [" + Node.Title + "]</color>");
        Debug.Log("<color=green>Project Name: [" + Node.name + "]</color>");
    }

    /// <summary>
    /// When a broadcast node has this card's UuId, it replaces Node, and its title is copied into
    /// the UINodes cache if the titles differ, so views that read the cache show the same name.
    /// </summary>
    private void UpdateCard(string filter, object[] parameters)
    {
        if (parameters == null || parameters.Length == 0)
            return;

        NodeModel node = (NodeModel)parameters[0];

        if (node.UuId != Node.UuId)
            return;

        Node = node;

        if (UserData.UINodes[NodeType.Project][Node.UuId].Title != Node.Title)
        {
            UserData.UINodes[NodeType.Project][Node.UuId].Title = Node.Title;
        }
        
        UpdateCard();
    }

    public void UpdateSprite(string filter, object[] parameters)
    {
        if (parameters == null || parameters.Length == 0)
            return;

        if (((NodeModel)parameters[0]).UuId != Node.UuId)
            return;

        UpdateSprite();
    }

    public void PeopleClick()
    {
        Edit = false;
        People = true;
        Chat = false;
        CheckNodeExists();
    }

    /// <summary>
    /// Awaits Node.GetImage. A null result leaves the current sprite and its visibility unchanged;
    /// otherwise the sprite is shown and AspectRatioHelper is applied to it.
    /// </summary>
    public async void UpdateSprite()
    {
        Sprite sprite = await Node.GetImage();
        if (sprite == null)
        {
            return;
        }

        Debug.Log("&&&&&&&&&&&&&&&&& ProjectCard " + Node.ImageUUID + " - Texture Manager Reponse &&&&&&&&&&&&&&&&&&");

        ProjectImage.sprite = sprite;
        ProjectImage.gameObject.SetActive(true);
        AspectRatioHelper.SetAspectRatioHelper(ProjectImage.gameObject);
    }

    public void NewProject()
    {
        sendMessage.SendMessage("CREATE_PROJECT_STYLE");
    }

    public void NewProjectDefault()
    {
        sendMessage.SendMessage("PROJECT_CREATE");
    }

    public void EditProject()
    {
        // The loading settings are set before ShowPopup so that the progress popup opens with
        // them.
        DesignWithBubblesService.Instance.ShowLoadingMessage = false;
        DesignWithBubblesService.Instance.ProgressLoadingMesssge = "Loading...";
        sendMessage.SendMessage("ShowPopup", "", "", "ProgressBar");

        Edit = true;
        People = false;
        Chat = false;
        CheckNodeExists();
    }

    /// <summary>
    /// The same result.Message JSON is parsed twice: once as BaseModel, for the project nodes, and
    /// once as CAPIBaseEntity, for image ids and URLs. For the project whose id matches, members,
    /// name and layer ruleset are copied into Node. The image is refreshed only when the server
    /// imageId is non-empty and differs from Node.imageId.
    /// </summary>
    public void CheckPermissions(string filter, object[] p)
    {
        SimpleWebResult result = sendMessage.ParseParam<SimpleWebResult>(p, 0);

        BaseModel node = JsonConvert.DeserializeObject<BaseModel>(result.Message, JSONHelper.GetDefaultJSONSetting);
        CAPIBaseEntity projectsInfo = JsonConvert.DeserializeObject<CAPIBaseEntity>(result.Message, JSONHelper.GetDefaultJSONSetting);
        foreach (NodeModel item in node.projects)
        {
            if (item.id == Node.id)
            {
                Node.Members = item.Members;
                Node.name = item.name;
                Node.layerRulesetId = item.layerRulesetId;

                if (!string.IsNullOrEmpty(item.imageId) && Node.imageId != item.imageId)
                {
                    // The cached node receives the new image UUID, plus the image id and URL from
                    // the ProjectData entry with the same id. After REST.UpdateImage(Node) is
                    // called, Node takes over the cache's image entity.
                    NodeModel cacheItem = UserData.GetNode(NodeType.Project, Node.id);
                    cacheItem.ImageUUID = item.imageId;
                    foreach (ProjectData project in projectsInfo.projects)
                    {
                        if (project.id == cacheItem.id)
                        {
                            cacheItem.MyImageEntity.ImageUUID = project.image.id;
                            cacheItem.MyImageEntity.ImageURL = project.image.url;
                        }
                    }

                    //update project image
                    REST.UpdateImage(Node);
                    Node.MyImageEntity = cacheItem.MyImageEntity;
                }
            }
        }

        // The permission check runs after the merge. If it passes, the EditProject popup opens
        // with this node; otherwise Settings is hidden.
        if (IsPermitted(Node.CurrentUserRoleID, Metadata.Permissions.OPEN_SETTINGS_NODE))
        {
            sendMessage.SendMessage("ShowPopup", "", "", "EditProject", Node);
        }
        else
        {
            SettingsButton.SetActive(false);
        }
    }

    private void OpenThisProjectCard(string filter, object[] parameters)
    {
        // Acts only while the chat flag is set, and clears it afterwards, so one chat image click
        // opens the floors once.
        if (ChatIsOpenForThisProject)
        {
            EditFloors();
            ChatIsOpenForThisProject = false;
        }
    }

    public void EditFloors()
    {
        Edit = false;
        People = false;
        Chat = false;

        // For a template, Node is replaced by a new node with fixed NewBuild and Residential
        // values; for example, id "7" gives the title "Template 7". Otherwise Node is reloaded
        // from the cache by UuId, its children are fetched, CheckNodeExists runs, and then the
        // child permission check is broadcast.
        if (template)
        {
            sendMessage.SendMessage("ShowPopup", "ProgressBar");

            Node = new NodeModel();

            Node.ProjectPurpose = ProjectPurpose.NewBuild;
            Node.ProjectProperty = ProjectProperty.Residential;
            Node.Title = "Template " + templateProjectID;
            Node.UuId = templateProjectID;
        }
        else
        {
            Node = UserData.GetNode(NodeType.Project, Node.UuId);

            UserData.GetChildren(Node);

            CheckNodeExists();

            sendMessage.SendMessage("CheckCreateChildrenPermissions", Node);
        }
    }

    public void GetFloorsProjectProcess(string filter, object[] p)
    {
        // Ignores its parameters and rebroadcasts UserData's current project node.
        sendMessage.SendMessage("NavigatorUpdated", UserData.CurrentProjectNode);        
    }

    public void MyClick()
    {
        Debug.Log("My Click");
    }

    public void LongClick()
    {
        Debug.Log("Long Click");
    }

    public void DestroyMe()
    {
        Destroy(this.gameObject);
    }

    public void ToggleSettingsButtons(bool enable)
    {
        SettingsButton.SetActive(enable);
    }

    public void SyncNode()
    {
        // The incoming node is taken from CallbackObject.TheUIPopup and applied only when its UuId
        // matches this card's.
        NodeModel node = (NodeModel)CallbackObject.TheUIPopup;
        if (node.UuId == Node.UuId)
        {
            Node = node;
            InitSync(Node);
        }
    }

    public void OnClickChat()
    {
        Edit = false;
        People = false;
        Chat = true;
        CheckNodeExists();
    }

    public void OnCreateUpdateImage(string filter, object[] p)
    {
        string nodeUID = sendMessage.ParseParam<string>(p, 0);
        NodeModel item = UserData.GetNode(NodeType.Project, nodeUID);
        // The cached image UUID is written into both Node.imageId and the cache's imageId, so the
        // comparison in CheckPermissions treats them as equal until the server reports a different
        // id.
        Node.imageId = item.MyImageEntity.ImageUUID;
        item.imageId = Node.imageId;
    }
}
