/*
 * Fills one row of the people list for a single person and opens that person's role popup on
 * request. Init stores the identifiers, picks the person's highest-ranking entry by email from the
 * node's pending or confirmed list, then sets the name, tags, initials or picture, and role label.
 * ShowRoleDetails passes the stored values to the ManageAccess popup.
 */
using DG.Tweening;
using Bubbles;
using DraraVel.Eventing;
using RestIntegration;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Member : MyMonoBehaviour
{
    [SerializeField] private TextMeshProUGUI nameField;
    [SerializeField] private TextMeshProUGUI InitialField;
    [SerializeField] private Image image;
    [SerializeField] private TextMeshProUGUI CurrentRole;
    [SerializeField] private Color pendingGray;
    private NodeModel Node;
    private string RemoteUserID;
    private string RemoteUserEmail;
    private BubblesPermissions.NodeMember MemberData;
    private bool IsPending;
    /// <summary>
    /// The owner role assignment id that ManagePeople found, passed on unchanged to ManageAccess.
    /// </summary>
    private string OwnerId;


    /// <summary>
    /// Init is async void. For confirmed members, control returns to the caller at the image await,
    /// and the role label is filled only after the image lookup ends. Pending rows finish
    /// synchronously.
    /// </summary>
    public async void Init(string remoteUserId, string remoteUserEmail, NodeModel node, bool isPending, bool isWorkspaceMember, string ownerId)
    {
        Node = node;
        IsPending = isPending;
        RemoteUserID = remoteUserId;
        RemoteUserEmail = remoteUserEmail;
        OwnerId = ownerId;

        if (isPending)// if member is IsPending, get data from HighestRank<PendingUserDetail> 
        { 
            // Pending rows show the address as the name and the fixed initials "NA", because no
            // name fields are used for them.
            MemberData = RoleData.FindHighestRankingRole(remoteUserEmail, node.pendingMembers);
            nameField.text = remoteUserEmail;
            InitialField.text = "NA";
        }
        else  // if not, get data from UserData<NodeMember>
        { 
            MemberData = RoleData.FindHighestRankingRole(remoteUserEmail, node.Members);
            nameField.text = MemberData.UserNameFirst + " " + MemberData.UserNameLast;
            InitialField.text = MemberData.GetInitials();
        }

        // Compares the chosen entry with the signed-in user's id to decide the "(you)" tag.
        bool isUser = MemberData.UserID == UserData.User.id;

        if (IsPending)
        {
            nameField.text += " (pending)";
            // Pending rows get the pendingGray tint and skip the image lookup entirely.
            image.color = pendingGray;
        }
        else
        {
            if (isUser)
            {
                nameField.text += " (you)";
            }
            else if (!isWorkspaceMember)
            {
                nameField.text += " (guest)";
            }

            var img = await MemberData.GetImage();
            if (img == null)
            {
                // Without a picture, the circle takes the member's hex background color. The
                // initials color is chosen from the sum of the three channels, each 0..1, so the
                // sum lies in 0..3.
                var bgColor = ColoredStringHelper.ParseHexToRGB(MemberData.BackgroundColor);
                image.color = new Color(bgColor.x, bgColor.y, bgColor.z);
                var imgColorSum = image.color.r + image.color.g + image.color.b;
                InitialField.color = Encode.GetTextColor(imgColorSum);
            }
            else
            {
                // With a picture, the tint is reset to white so the sprite shows unchanged, and
                // the initials are hidden.
                image.sprite = img;
                image.color = Color.white;
                image.gameObject.SetActive(true);
                InitialField.gameObject.SetActive(false);
            }
        }

        string roleName = RoleData.GetRoleLevelDisplayName(MemberData.RoleID);
        CurrentRole.text = roleName;
    }

    public void ShowRoleDetails()
    {
        // Sends the stored fields in the order the ManageAccess popup reads them.
        aja.SendMessage("ShowPopup", "", "", "ManageAccess", RemoteUserID, RemoteUserEmail, Node, IsPending, OwnerId);
    }
}
