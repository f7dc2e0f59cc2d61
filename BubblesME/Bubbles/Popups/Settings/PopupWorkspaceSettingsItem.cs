/*
 * One workspace entry in the settings list, showing name, initial letter, and either an image or a
 * colored tile, with a highlight for the current workspace. Init stores the node, sets the
 * highlight and text, starts the image load through TextureManager.Read with GetImage as the
 * callback, and subscribes to "SelectedWorkspaceButtonProcess". SelectedWorkspaceButton switches
 * UserData to this workspace and sends "GetUserWorkspaces"; SelectedWorkspaceButtonProcess then
 * takes the outcome and either opens the workspace or rebuilds the list and shows a removal
 * message.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using RestIntegration;
using DraraVel.Eventing;

namespace Bubbles.Popups.Settings
{
    [RequireComponent(typeof(Button))]
    public class PopupWorkspaceSettingsItem : MyMonoBehaviour
    {
        [Header("CORE")]
        private PopupWorkspaceSettings WorkspaceSettings;
        /// <summary>
        /// Not serialized, so Awake fetches it from this object, where RequireComponent guarantees
        /// a Button.
        /// </summary>
        private Button TargetButton;

        [Header("NAME")]
        [SerializeField] private TextMeshProUGUI WorkspaceName;
        [SerializeField] private TextMeshProUGUI WorkspaceInitial;

        [Header("IMAGE")]
        [SerializeField] private Image WorkspaceImage;
        [SerializeField] private Image SettingGear;
        [SerializeField] private GameObject FrameBackground;
        [SerializeField] private GameObject OverlayForeground;

        #region Properties
        public NodeModel Node { get; private set; }
        #endregion

        // **********

        #region Core

        public override void Awake()
        {
            base.Awake();

            if (TargetButton == null)
            {
                TargetButton = GetComponent<Button>();
            }
        }

        public void Init(NodeModel node, PopupWorkspaceSettings workspaceSettings)
        {
            WorkspaceSettings = workspaceSettings;
            Node = node;

            ToggleSelectionHilight(NavUI.Instance.IsOnSharedWithMe);

            SetWorkspaceNameAndInitial(Node.Title);
            if (!string.IsNullOrEmpty(Node.ImageUUID))
            {
                SetWorkspaceImage(Node.ImageUUID);
            }
            else
            {
                // Without an image id, GetImage with null draws the colored tile and initial at
                // once.
                GetImage(null);
            }

            // Registered with Node.id as third argument, the same id SelectedWorkspaceButton sends
            // with its request.
            aja.AddMessageListener(SelectedWorkspaceButtonProcess, "SelectedWorkspaceButtonProcess", Node.id);
        }

        public void SetWorkspaceNameAndInitial(string value)
        {
            WorkspaceName.text = value;
            // The title must be non-empty; Substring(0, 1) on an empty string throws
            // ArgumentOutOfRangeException.
            WorkspaceInitial.text = value.Substring(0, 1);
        }
        private void SetWorkspaceImage(string value)
        {
            TextureManager.Read(value, GetImage);
        }

        void TextureManagerRequest(string value)
        {
            TextureManager.Read(value, GetImage);
        }

        /// <summary>
        /// Always resets to the colored tile first, so a null sprite leaves a valid fallback. With
        /// a sprite, the tile gives way to the image tinted white so it shows unaltered. Without
        /// one but with an ImageUUID, it retries through UpdateImage every second for as long as
        /// the callback keeps receiving null. The current workspace is announced with
        /// "UpdateWorkspaceImage" only once a sprite arrives or when there is no image to wait for.
        /// </summary>
        private void GetImage(Sprite sprite)
        {
            if (!WorkspaceImage.gameObject.activeSelf)
            {
                WorkspaceImage.gameObject.SetActive(true);
            }

            WorkspaceImage.sprite = null;
            WorkspaceInitial.gameObject.SetActive(true);

            var rgb = ColoredStringHelper.ParseHexToRGB(Node.BackgroundColor);
            WorkspaceImage.color = new Color(rgb.x, rgb.y, rgb.z);

            // The channel sum ranges 0 to 3; white gives 1+1+1 = 3, black gives 0, and
            // Encode.GetTextColor picks the initial's color from it.
            float TextColor = WorkspaceImage.color.r + WorkspaceImage.color.g + WorkspaceImage.color.b;
            WorkspaceInitial.color = Encode.GetTextColor(TextColor);

            if (sprite != null)
            {
                WorkspaceImage.sprite = sprite;

                WorkspaceInitial.gameObject.SetActive(false);
                WorkspaceImage.color = Color.white;

                // Matches by UuId rather than by node reference.
                if (Node.UuId == UserData.CurrentWorkspaceNode.UuId)
                {
                    aja.SendMessage("UpdateWorkspaceImage", "", "", Node);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(Node.ImageUUID))
                {
                    // Invoke looks the method up by name, so renaming UpdateImage would break the
                    // retry.
                    Invoke("UpdateImage", 1f);
                }
                else
                {
                    if (Node.UuId == UserData.CurrentWorkspaceNode.UuId)
                    {
                        aja.SendMessage("UpdateWorkspaceImage", "", "", Node);
                    }
                }
            }
        }

        public void UpdateImage()
        {
            TextureManager.Read(Node.ImageUUID, GetImage);
        }

        public void EditSetImage()
        {
            // PassThruData is comma-separated; only the item whose UuId equals the first field
            // reloads its image.
            var data = CallbackObject.PassThruData.Split(',', System.StringSplitOptions.None);
            if (data[0] == Node.UuId)
            {                
                TextureManager.Read(Node.ImageUUID, GetImage);
            }            
        }

        /// <summary>
        /// Dims image and gear to half alpha while keeping their RGB. A later GetImage call resets
        /// WorkspaceImage to full alpha and undoes the dimming.
        /// </summary>
        public void Interactible(bool interactable)
        {
            TargetButton.interactable = interactable;

            var c = WorkspaceImage.color;
            WorkspaceImage.color = interactable ? new Color(c.r, c.g, c.b, 1) : new Color(c.r, c.g, c.b, 0.5f);

            SettingGear.color = interactable ? new Color(1, 1, 1, 1) : new Color(1, 1, 1, 0.5f);
        }

        /// <summary>
        /// The progress popup shows before the request. Folder, project and floor are cleared so
        /// nothing from the previous workspace remains selected while membership is checked.
        /// </summary>
        public void SelectedWorkspaceButton()
        {
            DesignWithBubblesService.Instance.ShowLoadingMessage = false;
            DesignWithBubblesService.Instance.ProgressLoadingMesssge = "Loading...";
            aja.SendMessage("ShowPopup", "", "", "ProgressBar");

            UserData.CurrentWorkspaceNode = Node;
            UserData.CurrentFolderNode = null;
            UserData.CurrentProjectNode = null;
            UserData.CurrentFloorNode = null;
            aja.SendMessage("GetUserWorkspaces", "", Node.id, "GetUserWorkspacesResultVerify");
            aja.SendMessage("SearchResetAll", "", "", true);
            aja.SendMessage("SearchDropdown", "", "", true);
        }
        public void SelectedWorkspaceButtonProcess(string filter, object[] p)
        {
            // The first parameter is the membership result; true opens the workspace, false
            // handles removal.
            if (aja.ParseParam<bool>(p, 0))
            {
                aja.SendMessage("WorkspaceSelectedFromNavMenu");
                aja.SendMessage("CloseWorkspacesMenu");
                aja.SendMessage("SetTitle", "", "", Node, true);
                aja.SendMessage("CloseShareWithMeView");
                aja.SendMessage("RevertBreadcrumbs");
                aja.SendMessage("InitUI");

                DesignWithBubblesService.Instance.ProgressLoadingMesssge = "Loading...";
                aja.SendMessage("ShowPopup", "", "", "ProgressBar");
                // CurrentWorkspaceNode here is this item's Node, set in SelectedWorkspaceButton.
                aja.SendMessage("GetWorkspaceProjectsUser", new object[] { UserData.CurrentWorkspaceNode.id, "GetWorkspaceProjectsUserResultWorkspaceCard" });
                aja.SendMessage("BaseCardSetSharedWithMeState", "", "", false);

            }
            else // Refresh workspace list if not a valid member
            {
                aja.SendMessage("HidePopup", "", "", "ProgressBar");
                // The rebuild destroys this item along with the rest of the list.
                aja.SendMessage("UpdateWorkspaceItems");
                var message = "Your Account has been removed from Workspace: " + Node.name;
                aja.SendMessage("ShowPopup", new object[] { "CommonMessage", message });
            }
        }

        /// <summary>
        /// Unlike GetImage, which compares UuId, this compares the nodes with ==. The
        /// shared-with-me view hides the highlight on every item.
        /// </summary>
        void ToggleSelectionHilight(bool isOnSharedWithMe)
        {
            if (isOnSharedWithMe == true)
            {
                FrameBackground.SetActive(false);
                OverlayForeground.SetActive(false);
            }
            else if (UserData.CurrentWorkspaceNode == Node)
            {
                FrameBackground.SetActive(true);
                OverlayForeground.SetActive(true);
            }
            else
            {
                FrameBackground.SetActive(false);
                OverlayForeground.SetActive(false);
            }
        }

        #endregion Core
    }
}
