/*
 * Shows one folder as a card: its title, its image, and Members and Settings buttons that depend
 * on the current user's permissions. Init fully sets up the card and then calls the base Init;
 * InitSync only sets the node, image and title. OnEnable reloads the node from UserData, so the
 * card shows the latest title and permissions each time it becomes active. Card updates and image
 * reloads triggered by messages are filtered by the node's UuId, so each card reacts only to its
 * own folder. The three click handlers set the Edit and People flags before calling
 * CheckNodeExists.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using RestIntegration;
using RestIntegration.Metadata;


namespace Folders
{
    public class FolderCard : BaseCard
    {
        [SerializeField] private TextMeshProUGUI FolderName;
        [SerializeField] private Image FolderImage;
        [SerializeField] private GameObject SettingsButton;
        [SerializeField] private GameObject MembersButton;

        public override void Awake()
        {
            base.Awake();
            aja.AddMessageListener(UpdateCard, "UpdateFolderCard");
        }

        void OnEnable()
        {
            // A card that was never given a node has nothing to refresh.
            if (Node == null) { return; }
            // Looks up a fresh copy by folder type and id. If one is found it replaces Node; if
            // not, the card keeps its old node and text.
            RestIntegration.NodeModel node = RestIntegration.UserData.GetNode(RestIntegration.NodeType.Folder, Node.id);
            if (node != null)
            {
                Node = node;
                // A null title is shown as empty text.
                FolderName.text = Node.Title ?? "";
                FilterButtonsWithPermissions();
            }
        }

        public void Init(RestIntegration.NodeModel node)
        {
            Debug.Log("&&&&&&&&&&&&&&&&& FolderCard " + node.UuId + " - Init start &&&&&&&&&&&&&&&&&&");
            Node = node;
            FilterButtonsWithPermissions();
            UpdateSprite();
            FolderName.text = Node.Title;

            // The parameterless base Init runs last, after the node, buttons, sprite and title are
            // set.
            Init();
        }

        private void FilterButtonsWithPermissions()
        {
            // Both buttons are hidden first, so each refresh starts from hidden and only the
            // permissions that are granted turn a button back on.
            MembersButton.SetActive(false);
            SettingsButton.SetActive(false);
            //having SHARING_OPEN permission implies that the current user is a Org Admin or a Space Admin
            //so there's no need to check for AccountType==NodeType.Pro
            if (UserData.CurrentWorkspaceNode.type == "Pro" && RoleData.IsPermitted(Node.CurrentUserRoleID, Permissions.SHARING_OPEN))
            {
                MembersButton.SetActive(true);
            }

            // The Settings button depends only on OPEN_SETTINGS_NODE, whatever the workspace type.
            if (RoleData.IsPermitted(Node.CurrentUserRoleID, Permissions.OPEN_SETTINGS_NODE))
            {
                    SettingsButton.SetActive(true);
            }
        }

        /// <summary>
        /// Lighter than Init: it skips permission filtering and the base Init call.
        /// </summary>
        public void InitSync(RestIntegration.NodeModel node)
        {
            Debug.Log("&&&&&&&&&&&&&&&&& FolderCard " + node.UuId + " - Init start &&&&&&&&&&&&&&&&&&");
            Node = node;
            UpdateSprite();
            FolderName.text = Node.Title;
        }

        private void UpdateCard(string filter, params object[] parameters)
        {
            // The first parameter is the NodeModel that changed. Cards for other folders return
            // here, so a broadcast updates only the matching card.
            if (parameters == null || parameters.Length == 0) { return; }
            if (((NodeModel)parameters[0]).UuId != Node.UuId) { return; }
            // Only the title is refreshed, and it is read from this card's own Node, not from the
            // node in the message.
            UpdateCard();
        }

        private void UpdateCard()
        {
            FolderName.text = Node.Title;
        }

        /// <summary>
        /// Uses the same UuId filter as UpdateCard, then reloads the image.
        /// </summary>
        public void UpdateSprite(string filter, params object[] parameters)
        {
            if (parameters == null || parameters.Length == 0) { return; }
            if (((NodeModel)parameters[0]).UuId != Node.UuId) { return; }
            UpdateSprite();
        }

        /// <summary>
        /// Callers do not wait on this async void, so the image appears later. A null response
        /// leaves the previous sprite and the image's visibility unchanged.
        /// </summary>
        public async void UpdateSprite()
        {
            Sprite response = await Node.GetImage();
            if (response == null)
                return;

            Debug.Log("&&&&&&&&&&&&&&&&& FolderCard " + Node.ImageUUID + " - Texture Manager Reponse &&&&&&&&&&&&&&&&&&");
            FolderImage.sprite = response;
            FolderImage.gameObject.SetActive(true);
            // The aspect ratio helper runs after the sprite is assigned and the image is
            // activated.
            AspectRatioHelper.SetAspectRatioHelper(FolderImage.gameObject);
            Debug.Log("WebResponse_GetProjectImage_Success - Id: " + Node.UuId);
        }

        public void GetNodeImage()
        {
            if (Node != null)
            {
                // PassThruData is split on commas: s[0] becomes the ImageUUID and s[1] must match
                // this card's UuId.
                string[] s = CallbackObject.PassThruData.Split(',');
                if (Node.UuId == s[1])
                {
                    Node.ImageUUID = s[0];
                    // The matching card's node also becomes the current workspace node before its
                    // image is reloaded.
                    RestIntegration.UserData.CurrentWorkspaceNode = Node;
                    UpdateSprite();
                }
            }
        }

        public void ShowFolderContent()
        {
            // Flags per handler: content uses Edit=false and People=false, members uses false and
            // true, settings uses true and false. The flags are set before CheckNodeExists.
            Edit = false;
            People = false;

            CheckNodeExists();

            // check whether this folder card can create child projects
            aja.SendMessage("CheckCreateChildrenPermissions", Node);
        }

        public void PeopleClick()
        {
            Edit = false;
            People = true;

            CheckNodeExists();
        }
        public void ShowFolderSettings()
        {
            Edit = true;
            People = false;

            CheckNodeExists();
        }
    }
}
