/*
 * Drives a card for a floor node: it shows the title and a thumbnail read from the local data
 * folder, and downloads a tile-location duplicate image when one isn't stored yet. Members and
 * settings buttons are shown according to the user's role. Init binds the card once per node and
 * registers name-change and not-found listeners for that node's id, and OnEnable refreshes the
 * card from the stored floor each time it becomes active. Button handlers set the Edit and People
 * flags before calling CheckNodeExists, while the static ExtrudeFloor sets the current floor and
 * requests its ME entities.
 */
using UnityEngine;
using RestIntegration;
using Bubbles;
using BubblesPermissions;
using UnityEngine.UI;
using System.Threading.Tasks;
using TMPro;
using RestService;

public class FloorCard : BaseCard
{
    [SerializeField] TextMeshProUGUI FloorName;
    [SerializeField] Image FloorImage;
    [SerializeField] GameObject SettingsButton;
    [SerializeField] GameObject MembersButton;

    /// <summary>
    /// Optional NodeSync on the same object, initialised with the node in Init.
    /// </summary>
    private NodeSync ThisCardSync;

    /// <summary>
    /// Captured in Init and written back onto Node in ExtrudeFloor.
    /// </summary>
    private NodeMember[] Members;
    
    private Texture2D Texture;

    public override void Awake()
    {
        base.Awake();   
    }

    /// <summary>
    /// Does nothing before Init sets Node. Afterwards it copies the name, image entity, floor plans
    /// and role from the stored floor node into the card's node, then refreshes the image, title
    /// and buttons.
    /// </summary>
    public void OnEnable()
    {
        if(Node != null)
        {
            NodeModel FullNode = UserData.GetNode(NodeType.Floor, Node.id);

            if(FullNode != null)
            {
                Node.Title = FullNode.name;
                Node.MyImageEntity = FullNode.MyImageEntity;
                Node.MyFloorPlans = FullNode.MyFloorPlans;
                Node.CurrentUserRoleID = FullNode.CurrentUserRoleID;
                UpdateImage();
                FloorName.text = Node.Title ?? "";
                FilterButtonsWithPermissions();
            } 
        } 
    }
    
    #region Card Initialization
    /// <summary>
    /// Skipped when the node has the same UuId, so repeated calls don't register the listeners
    /// twice. The settings button is enabled here but is then re-filtered by permissions.
    /// </summary>
    public void Init(NodeModel node)
    {
        if (node.UuId != Node?.UuId)
        {
            Node = node;
            SettingsButton.SetActive(true);
            Members = Node.Members;
            FilterButtonsWithPermissions();

            FloorName.text = node.Title ?? "";
            UpdateImage();
            FloorImage.gameObject.SetActive(true);

            ThisCardSync = gameObject.GetComponent<NodeSync>();
            if (ThisCardSync != null)
            {
                ThisCardSync.Init(node);
            }

            aja.AddMessageListener(EditFloor_SetFloorName, "EditFloor_SetFloorName", Node.id);
            aja.AddMessageListener(FloorNotFound, "FloorNotFound", Node.id);

            base.Init();
        }
    }


    /// <summary>
    /// Both buttons start hidden. Members needs a "Pro" workspace plus SHARING_OPEN, and settings
    /// needs OPEN_SETTINGS_NODE.
    /// </summary>
    void FilterButtonsWithPermissions()
    {
        MembersButton.SetActive(false);
        SettingsButton.SetActive(false);

        if (UserData.CurrentWorkspaceNode.type == "Pro" && RoleData.IsPermitted(Node.CurrentUserRoleID, Metadata.Permissions.SHARING_OPEN))
        {
            MembersButton.SetActive(true);
        }


        if (RoleData.IsPermitted(Node.CurrentUserRoleID, Metadata.Permissions.OPEN_SETTINGS_NODE))
        {
            SettingsButton.SetActive(true);
        }
    }

    /// <summary>
    /// Node is checked again after the await because it can change meanwhile. When no duplicate
    /// name comes back, the method falls back to Node.ImageUUID. The sprite is replaced only when
    /// the file exists and reads successfully; otherwise the previous sprite stays.
    /// </summary>
    public async void UpdateImage()
    {
        //Dupe is for when rotating to edit mode
        string imageNameToUse = await GetDupeImageName();

        if(Node == null)
        {
            return;
        }

        if(string.IsNullOrEmpty(imageNameToUse) && !string.IsNullOrEmpty(Node.ImageUUID))
        {
            imageNameToUse = Node.ImageUUID;
        }

        if(string.IsNullOrEmpty(imageNameToUse))
        {
            return;
        }

        if(!TextureManager.FileExistsInDataFolder(imageNameToUse))
        {
            return;
        }

        Sprite imageSprite = TextureManager.Read(imageNameToUse);

        if (imageSprite == null)
        {
            return;
        }

        if (FloorImage != null)
        {
            FloorImage.sprite = imageSprite;
        }
    }

    //Returns floordecor UUID, gets dupe if current decor is versioned
    public async Task<string> GetDupeImageName()
    {
        //Early out, do not create Node.MyFloorPlans, cant change RoleID for PROD Users
        if (Node == null)
        {
            return "";
        }

        if (Node.MyFloorPlans == null || Node.MyFloorPlans.Count == 0)
        {
            //For Floors that have no pics
            return "";
        }
        if (Node.MyFloorPlans[0] == null)
        {
            return "";
        }

        // Only the first floor plan is used. The call returns an image id for the "tile" location
        // and a URL to fetch it from.
        var (existingLocationDupeImageId, newDupeImageUrl) = Node.SetImageIdByLocationAndDupe("tile", Node.MyFloorPlans[0].image);
        string imageFileName = existingLocationDupeImageId;

        // A cached file is returned without downloading anything.
        if (TextureManager.FileExistsInDataFolder(imageFileName))
        {
            return existingLocationDupeImageId;
        }

        //It doesn't exist. Get the URL, download it, store it,
        if (string.IsNullOrEmpty(newDupeImageUrl))
        {
            return "";
        }

        // An empty download response yields "", which makes UpdateImage fall back to ImageUUID.
        SimpleWebResult dupeImageRequest = await REST.GetURLImage(newDupeImageUrl);
        if (dupeImageRequest.RawData == null || dupeImageRequest.RawData.Length == 0)
        {
            return "";
        }

        // Stored under the id, so the next call finds it in the cache.
        TextureManager.Write(imageFileName, dupeImageRequest.RawData);

        return imageFileName;
    }

    /// <summary>
    /// Rebinds the node and refreshes the title and buttons. Unlike Init, it registers no listeners
    /// and does not touch the image or NodeSync.
    /// </summary>
    public void InitSync(NodeModel node)
    {
        Node = node;
        FilterButtonsWithPermissions();
        FloorName.text = node.Title ?? "";
    }
    public void SetCardName(string name)
    {
        FloorName.text = name;
    }

    public void EditFloor_SetFloorName(string filter, object[] p)
    {
        string name = aja.ParseParam<string>(p, 0);
        FloorName.text = name;
    }

    #endregion

    #region Button Container
    /// <summary>
    /// The popup name depends on whether a BubblesAppManager instance exists.
    /// </summary>
    public void NewFloor()
    {
        if (BubblesAppManager.Instance != null)
        {
            aja.SendMessage("ShowPopup", "NewFloor");
            return;
        }
        aja.SendMessage("ShowPopup", "Bubbles_UI-NewFloor");
    }

    public void CopyFloor()
    {
        aja.SendMessage("ShowPopup", new object[] { "FloorCopyConfirm" });
    }

    public void PeopleClick()
    {
        Edit = false;
        People = true;
        CheckNodeExists();
    }

    public void EditFloor(string name)
    {   
        Edit = true;
        People = false;
        CheckNodeExists();
    }

    /// <summary>
    /// The current floor and current node are set before the entities are requested.
    /// </summary>
    public static void ExtrudeFloor(NodeModel node, MyMonoBehaviour sender)
    {
        DesignWithBubblesService.Instance.ShowLoadingMessage = true;
        DesignWithBubblesService.Instance.ProgressLoadingMesssge = "Loading...";
        UserData.CurrentFloorNode = node;
        UserData.CurrentNode = UserData.CurrentFloorNode;
        GetNodesAndOpenME(node, sender);
    }
    /// <summary>
    /// Shows the progress popup and restores the Members captured at Init before the node check.
    /// </summary>
    public void ExtrudeFloor()
    {
        Edit = false;
        People = false;
        DesignWithBubblesService.Instance.ShowLoadingMessage = true;
        aja.SendMessage("ShowPopup", "ProgressBar");
        Node.Members = Members;
        CheckNodeExists();
    }

    public void ToggleSettingsButtons(bool enabled)
    {
        SettingsButton.SetActive(enabled);
    }

    #endregion

    /// <summary>
    /// The popup's callback object is read as a NodeModel and applied only when its UuId matches
    /// this card's node.
    /// </summary>
    public void SyncNode()
    {
        NodeModel fullNode = (NodeModel)CallbackObject.TheUIPopup;
        if (fullNode.UuId == Node.UuId)
        {
            Node = fullNode;
            InitSync(Node);
        }
    }

    /// <summary>
    /// A local node with a NodeSync only updates its data, with no REST call. Any other node
    /// fetches its ME entities for the current user and workspace.
    /// </summary>
    public static async void GetNodesAndOpenME(NodeModel node, MyMonoBehaviour sender)
    {
        if (node.IsLocal && node.NodeSync != null)
        {
            node.NodeSync.UpdateNodeData();
            return;
        }

        await REST.GetMEEntities(UserData.User.id, UserData.CurrentWorkspaceNode.UuId, node.UuId);
    }


    /// <summary>
    /// Sends this node through ConfirmDeleteNode, the message CardFactory.DeleteCard listens for,
    /// then shows a message naming the removed floor.
    /// </summary>
    public void FloorNotFound(string filter, object[] p)
    {
        Debug.Log("Remove this Floor Card");
        aja.SendMessageImmediate("ConfirmDeleteNode", Node);
        string msg = "The Floor " + Node.name + " has been removed";
        aja.SendMessage("ShowPopup", "", "", "CommonMessage", msg);
    }
}
