/*
 * Drives one row in the shared-with-me list. Start shades every other row and registers the search
 * listeners. Init binds a node, fills the name, type and owner, and chooses a folder icon or an
 * image view by node type. It then marks the card as being in the shared-with-me state and
 * broadcasts search reset and dropdown messages. The row image starts as the type's default and is
 * replaced by a cached file or a downloaded one. The click handlers set the Edit, People and Chat
 * flags before calling CheckNodeExists.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using RestService;
using RestIntegration;
using static RestIntegration.RoleData;
using DraraVel.Eventing;

public class SharedFileCard : BaseCard
{
    [SerializeField]
    private Image BackgroundImage = null;
    [SerializeField]
    private GameObject ImageMaskObject = null;
    [SerializeField]
    private Image ProjectImage = null;
    [SerializeField]
    private GameObject FolderImageObject = null;
    [SerializeField]
    private TextMeshProUGUI NameText = null;
    [SerializeField]
    private TextMeshProUGUI FileTypeText = null;
    [SerializeField]
    private TextMeshProUGUI OwnerText = null;
    [SerializeField]
    private GameObject ChatButton = null;
    [SerializeField]
    private ChatMessageConsumer ChatMessageConsumer = null;

    private void Start()
    {
        ChangeBackgroundColor();

        sendMessage.AddMessageListener(SearchFilter, "SearchFilter");
        sendMessage.AddMessageListener(SearchShowType, "SearchShowType");
        sendMessage.AddMessageListener(SearchReset, "SearchReset");
    }

    private void Update()
    {
        // Once it has forced the image object active, the component disables itself, so this check
        // stops running.
        if (!ProjectImage.gameObject.activeInHierarchy)
        {
            ProjectImage.gameObject.SetActive(true);
            enabled = false;
        }
    }
    private void ChangeBackgroundColor()
    {
        // Rows at sibling index 0, 2, 4 and so on turn light grey, while odd rows keep the prefab
        // colour; this runs only in Start.
        if (transform.GetSiblingIndex() % 2 == 0)
            BackgroundImage.color = new Color32(232, 232, 232, 255);
    }

    public void Init(NodeModel node)
    {
        Node = node;
        NameText.text = Node.name;
        // OwnerText is optional on the prefab.
        if (OwnerText != null)
        {
            OwnerText.text = GetOwnerName(Node);
        }
        FileTypeText.text = node.Type.ToString();

        // Folders show the folder icon and the chat button. Every other type enables
        // ChatMessageConsumer and shows the masked image instead.
        if (Node.Type == NodeType.Folder)
        {
            ImageMaskObject.SetActive(false);
            FolderImageObject.SetActive(true);
            ChatButton.SetActive(true);
        }
        else
        {
            ChatMessageConsumer.enabled = true;
            ImageMaskObject.SetActive(true);
            FolderImageObject.SetActive(false);
        }

        UpdateImage();

        if (Node.Type != NodeType.Folder)
            ChatMessageConsumer.InitLocal(Node);

        sendMessage.AddMessageListener(GetSharedWithMeFloorsProjectProcess, "GetSharedWithMeFloorsProjectProcess", Node.id);

        Init();

        // Set after the base Init, just before the search reset and dropdown messages are
        // broadcast.
        inSharedWithMeState = true;
        sendMessage.SendMessage("SearchResetAll", "", "", true);
        sendMessage.SendMessage("SearchDropdown", "", "", false);
    }

    public static string GetOwnerName(NodeModel node)
    {
        // Finds the Owner role id for this node's type and takes an explicit member holding that
        // role, joining first and last name with a space. If several match, the last one wins; if
        // none match, the result is an empty string.
        string ownerRoleId = GetRoleIdByName(node.Type.ToString(), eRoleLevel.Owner);
        string ownerName = "";
        foreach (BubblesPermissions.NodeMember member in node.Members)
        {
            if (member.IsExplicit && member.RoleID == ownerRoleId)
            {
                ownerName = member.UserNameFirst + " " + member.UserNameLast;
            }
        }
        return ownerName;
    }

    public string GetShareDate(NodeModel node)
    {
        string shareWithMeDate = "";
        // Returns the creation date of the current user's member entry, formatted as day, short
        // month name and four-digit year. The last match wins; the result is empty when the user
        // is not a member.
        foreach (BubblesPermissions.NodeMember member in node.Members)
        {
            if (member.UserID == UserData.User.id)
            {
                shareWithMeDate = Encode.ParseTimeStamp(member.CreateDate).ToString("dd MMM yyyy");
            }
        }
        return shareWithMeDate;
    }

    public async void UpdateImage()
    {
        string imageId = "", imageUrl = "";

        //Default Project / Floor image File
        ProjectImage.sprite = TextureManager.ReadDefault(Node.Type);

        if (Node.Type == NodeType.Folder)
            return;

        // Projects use their image entity. Floors prefer the first floor plan's image and fall
        // back to the node's own image entity when there are no plans. Both id and URL must be
        // non-empty before anything is loaded.
        if (Node.Type == NodeType.Project && Node.MyImageEntity != null)
        {
            (imageId, imageUrl) = Node.SetImageIdByLocationAndDupe("tile", Node.MyImageEntity);
        }
        else if (Node.Type == NodeType.Floor)
        {
            if (Node.MyFloorPlans != null && Node.MyFloorPlans.Count > 0)
            {
                if (Node.MyFloorPlans != null && Node.MyFloorPlans.Count > 0)
                    (imageId, imageUrl) = Node.SetImageIdByLocationAndDupe("tile", Node.MyFloorPlans[0].image);
            }
            else
            {
                (imageId, imageUrl) = Node.SetImageIdByLocationAndDupe("tile", Node.MyImageEntity);
            }
        }

        if (!string.IsNullOrEmpty(imageId) && !string.IsNullOrEmpty(imageUrl))
        {
            // The image is downloaded only when no file with this id exists in the data folder; an
            // empty download returns early and leaves the default sprite.
            if (!TextureManager.FileExistsInDataFolder(imageId))
            {
                SimpleWebResult swr = await REST.GetURLImage(imageUrl);
                if (swr.RawData == null || swr.RawData.Length == 0)
                    return;

                TextureManager.Write(imageId, swr.RawData);
            }

            ProjectImage.sprite = TextureManager.Read(imageId);
        }
    }

    public void OnClick()
    {
        Edit = false;
        People = false;
        Chat = false;
        // The child permission check is broadcast before CheckNodeExists runs.
        sendMessage.SendMessage("CheckCreateChildrenPermissions", Node);
        CheckNodeExists();
    }

    public void PeopleClick()
    {
        Edit = false;
        People = true;
        Chat = false;
        CheckNodeExists();
    }

    public void OnClickChat()
    {
        Edit = false;
        People = false;
        Chat = true;
        CheckNodeExists();
    }

    public void OnClick_Settings()
    {
        Edit = true;
        People = false;
        Chat = false;
        CheckNodeExists();
    }

    public void GetSharedWithMeFloorsProjectProcess(string filter, object[] p)
    {
        // Rebroadcasts the current project node, then sends the message that closes the
        // shared-with-me view.
        sendMessage.SendMessage("NavigatorUpdated", UserData.CurrentProjectNode);
        sendMessage.SendMessage("CloseShareWithMeView", "", "", true);
    }
}
