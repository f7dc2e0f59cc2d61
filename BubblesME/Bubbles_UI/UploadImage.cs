/*
 * Lets a user pick an image for a node from a file dialog, a camera component or a web URL,
 * optionally sends it through a crop popup, then stores it on the node, uploads it when the node
 * is in user data, and shows it as a sprite. Most work is driven by the aja message bus: Awake
 * subscribes the handlers, and incoming payloads pass through ParseUpdatedImage, which accepts
 * only those addressed to ConnectedNode on an active object. Init must set ConnectedNode before
 * messages arrive, because every handler compares against or writes to it.
 */
using IntegrationToolkit;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using RestIntegration;

namespace Bubbles_UI
{
    public class UploadImage : MyMonoBehaviour
    {
        /// <summary>
        /// Read only in Awake, so changing it later has no effect; when true, ROISelected messages
        /// store the received bytes on the node without offering the cropper again.
        /// </summary>
        [SerializeField]
        bool UseUpdateNodeImage = false;

        [SerializeField]
        bool showDefaultImage = true;

        public Image CurrentSprite;

        [SerializeField]
        GameObject BackgroundToggle;

        /// <summary>
        /// None turns cropping off; any other value makes NeedCropper true and is forwarded to the
        /// CropUI popup.
        /// </summary>
        public enum CropperType
        {
            Card,
            Square,
            Free,
            None
        }

        public CropperType cropperType = CropperType.None;

        public NodeModel ConnectedNode;

        /// <summary>
        /// Each instance subscribes to the same broadcast names, so the handlers filter by node
        /// UuId and active state to avoid reacting to another instance's image.
        /// </summary>
        public override void Awake()
        {
            base.Awake();

            aja.AddMessageListener(SetROIForSelectedImage, "NodeImageSelected");
            aja.AddMessageListener(SetCropperType, "SetCropperType");
            aja.AddMessageListener(UpdateSprite, "NodeImageUpdated");
            if (UseUpdateNodeImage)
            {
                aja.AddMessageListener(UpdateNodeImage, "ROISelected");
            }

            aja.AddMessageListener(UrlInput, "UrlInput");
        }

        /// <summary>
        /// Creates an empty ImageEntity when missing so later image loads and SetNewImage have an
        /// entity to work on, then shows the node's current image.
        /// </summary>
        public void Init(NodeModel node)
        {
            ConnectedNode = node;
            if (ConnectedNode.MyImageEntity == null)
            {
                ConnectedNode.MyImageEntity = new ImageEntity();
            }

            UpdateSprite(ConnectedNode);
        }

        public void RequestCamera()
        {
            RequestGallery();
        }

        /// <summary>
        /// Opens a single-selection dialog at the user's Pictures folder; the chosen file's bytes
        /// go through SetROIForSelectedImage with no NodeModel, so ParseUpdatedImage falls back to
        /// ConnectedNode.
        /// </summary>
        public void RequestGallery()
        {
            string path = "";
            path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);

            var exts = new[] {
                new SFB.ExtensionFilter("Image Files", "png", "jpg", "jpeg" ),
                new SFB.ExtensionFilter("All Files", "*" ),
            };

            string[] selectedPath = SFB.StandaloneFileBrowser.OpenFilePanel("Open File", path, exts, false);

            if (selectedPath.Length > 0 && System.IO.File.Exists(selectedPath[0]))
            {
                path = selectedPath[0];

                byte[] imageData = System.IO.File.ReadAllBytes(path);

                SetROIForSelectedImage("NodeImageSelected::", imageData);
            }
            else
            {
                // On cancel or a missing file, NodeImageUpdated still carries ConnectedNode as its
                // first parameter, so the UpdateSprite(string, object[]) handler reloads the
                // existing image and closes the submenu.
                aja.SendMessage("NodeImageUpdated", ConnectedNode, false);
                aja.SendMessage("CloseSubMenu");
                aja.SendMessage("CloseImageUrl");
            }
        }

        /// <summary>
        /// Takes a file path from a picker; an empty path means the user cancelled, and images are
        /// loaded with a maximum size of 1024.
        /// </summary>
        private async void ImageCallback(string imagePath)
        {
            if (string.IsNullOrEmpty(imagePath))
            {
                Debug.Log("UploadImage - Image Callback Cancel");
                aja.SendMessage("CloseSubMenu", this.gameObject.name);
                return;
            }

            byte[] imageData = NativeGallery.GetImageByteArray(imagePath, 1024);

            if (NeedCropper)
            {
                SelectROI(imageData);
            }
            else
            {
                await UpdateNodeImage(imageData);
            }
        }

        /// <summary>
        /// Parse parameters for NodeModel and byte[] data of an image.
        /// </summary>
        private bool ParseUpdatedImage(out byte[] imageData, params object[] parameters)
        {
            // Assigned first because an out parameter must be set before any early return.
            imageData = null;

            // Only objects active in the hierarchy react, so hidden instances ignore broadcasts.
            if (parameters == null || parameters.Length == 0 || !this.gameObject.activeInHierarchy)
            {
                Debug.Log($"{this.gameObject.name} returned: {parameters == null}, {parameters != null && parameters.Length == 0}, {!this.gameObject.activeInHierarchy}");
                return false;
            }

            Debug.Log($"{this.gameObject.name} accepted: {parameters == null}, {parameters.Length == 0}, {!this.gameObject.activeInHierarchy}");

            NodeModel node = ConnectedNode;

            // Matches exact runtime types, so a subclass of NodeModel is skipped; when several
            // items share a type, the last one wins.
            foreach (object param in parameters)
            {
                if (param.GetType() == typeof(NodeModel))
                {
                    node = (NodeModel)param;
                }
                else if (param.GetType() == typeof(byte[]))
                {
                    imageData = (byte[])param;
                }
            }

            if (node == null)
            {
                Debug.LogWarning("The image node being updated is null!");
                return false;
            }

            // A payload for a different node is dropped silently, unlike the null cases, which log
            // a warning.
            if (ConnectedNode.UuId != node.UuId)
            {
                return false;
            }

            if (imageData == null)
            {
                Debug.LogWarning("The selected image is null!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// async void because it is a message listener; the image either opens the crop popup or is
        /// stored directly.
        /// </summary>
        private async void SetROIForSelectedImage(string filter, params object[] parameters)
        {
            byte[] imageData;
            if (ParseUpdatedImage(out imageData, parameters))
            {
                if (NeedCropper)
                {
                    SelectROI(imageData);
                }
                else
                {
                    await UpdateNodeImage(imageData);
                }
            }
        }

        /// <summary>
        /// Listener for ROISelected; it never checks NeedCropper, so the bytes are stored as they
        /// are.
        /// </summary>
        private async void UpdateNodeImage(string filter, params object[] parameters)
        {
            byte[] imageData;

            if (ParseUpdatedImage(out imageData, parameters))
            {
                await UpdateNodeImage(imageData);
            }
        }

        /// <summary>
        /// Callers must pass a CropperType as the first parameter; no other check is made.
        /// </summary>
        private void SetCropperType(string _, params object[] parameters)
        {
            cropperType = (CropperType)parameters[0];
        }

        private bool NeedCropper
        {
            get { return !(cropperType == CropperType.None); }
        }

        /// <summary>
        /// Only hands the bytes, node and cropper type to the CropUI popup and closes the menus;
        /// the node's image is not changed here.
        /// </summary>
        private void SelectROI(byte[] imageData)
        {
            if (NeedCropper)
            {
                aja.SendMessage("ShowPopup", "CropUI", ConnectedNode, cropperType, imageData);
                aja.SendMessage("CloseSubMenu", this.gameObject.name);
                aja.SendMessage("HidePopup", "EditImage");
                aja.SendMessage("CloseEditImage");
            }
        }

        /// <summary>
        /// The image is set on the node before any upload, so the local copy changes even for nodes
        /// not in user data, which skip the upload and progress bar. NodeImageUpdated is sent last
        /// so listeners reload the new image, and the card update is sent immediately.
        /// </summary>
        private async Task UpdateNodeImage(byte[] imageData)
        {
            Debug.Log($"{this.gameObject.name} handling node image update");

            await ConnectedNode.SetNewImage(imageData);

            if (UserData.NodeExists(ConnectedNode))
            {
                aja.SendMessage("ShowPopup", "ProgressBar");
                DesignWithBubblesService.Instance.ShowLoadingMessage = false;
                DesignWithBubblesService.Instance.ProgressLoadingMesssge = "Updating Image";
                await REST.UploadEntityImage(ConnectedNode);
                aja.SendMessage("HidePopup", "ProgressBar");
            }

            aja.SendMessage("NodeImageUpdated", ConnectedNode);
            aja.SendMessageImmediate("DESIGNBOARD_UPDATE_CARD", ConnectedNode.UuId);
        }

        /// <summary>
        /// Looks in a folder under Application.dataPath and keeps files whose lowercased name ends
        /// in .jpeg, .png or .jpg, so "Plan.PNG" is included. Each texture is named after its path.
        /// A missing folder is created and nothing is shown on that call.
        /// </summary>
        private void DisplayGallery(string galleryPath)
        {
            if (string.IsNullOrEmpty(galleryPath)) return;

            string dir = Application.dataPath + "/" + galleryPath;
            if (System.IO.Directory.Exists(dir))
            {
                string[] allowedExtensions = { ".jpeg", ".png", ".jpg" };

                List<string> folderFiles = (from file in System.IO.Directory.GetFiles(dir) where allowedExtensions.Any(file.ToLower().EndsWith) select file).ToList();

                if (folderFiles.Count > 0)
                {
                    List<Texture2D> images = new List<Texture2D>();
                    foreach (string path in folderFiles)
                    {
                        Texture2D tex = NativeGallery.LoadImageAtPath(path, 1024, true, true, false);
                        tex.name = path;
                        images.Add(tex);
                    }

                    if (PopupGallery.Instance != null)
                    {
                        PopupGallery.Instance.ShowGalleryImages(images);
                    }
                }
                else
                {
                    Debug.LogWarning("No Floor Plans - Add Floor Plans (.jpg, .png) to " + dir);
                }
            }
            else
            {
                Debug.LogError("No Folder: " + dir);
                Debug.LogError("Creating Folder: " + dir);
                System.IO.Directory.CreateDirectory(dir);
            }
        }

        /// <summary>
        /// Shows the progress bar before the request; GetURLImage hides it again on every return
        /// path.
        /// </summary>
        public async void UrlInput(string filter, object[] p)
        {
            if (this.gameObject.activeInHierarchy)
            {
                aja.SendMessage("ShowPopup", "ProgressBar");
                DesignWithBubblesService.Instance.ShowLoadingMessage = false;
                DesignWithBubblesService.Instance.ProgressLoadingMesssge = "Trying to Link to Image";

                string url = aja.ParseParam<string>(p, 0);
                await GetURLImage(url);
            }
        }

        /// <summary>
        /// Only URLs containing "https" anywhere are tried. The response is first loaded as an
        /// image. If that fails, the message text is searched for an og:image tag and the linked
        /// URL is fetched recursively.
        /// </summary>
        public async Task<bool> GetURLImage(string url)
        {
            if (!url.Contains("https"))
            {
                aja.SendMessage("HidePopup", "ProgressBar");
                aja.SendMessage("InvalidUrlLink");
                return false;
            }

            RestService.SimpleWebResult result = await REST.GetURLImage(url);

            if (result.isSuccess)
            {
                // Starts as a 2x2 texture; LoadImage resizes it to the decoded image.
                Texture2D tempTexture = new Texture2D(2, 2);
                tempTexture.LoadImage(result.RawData);
                if (tempTexture.IsValidTexture())
                {
                    aja.SendMessage("HidePopup", "ImageURL");
                    aja.SendMessage("HidePopup", "ProgressBar");

                    if (NeedCropper)
                    {
                        SelectROI(result.RawData);
                    }
                    else
                    {
                        await UpdateNodeImage(result.RawData);
                    }

                    return true;
                }

                // Released only when the data could not be used as a texture.
                Destroy(tempTexture);
            }

            string message = result.Message;

            if (!string.IsNullOrEmpty(message))
            {
                string decodedMessage = message.Replace("\"", "");

                string searchString = "og:image content=";
                int searchStringIndex = decodedMessage.IndexOf(searchString);

                if (searchStringIndex != -1)
                {
                    searchStringIndex += searchString.Length;

                    int endIndex = decodedMessage.IndexOf(" ", searchStringIndex);
                    if (endIndex != -1)
                    {
                        string imageUrl = decodedMessage.Substring(searchStringIndex, endIndex - searchStringIndex);
                        // The nested call hides the progress bar and reports invalid links itself;
                        // hiding it again here is harmless.
                        bool success = await GetURLImage(imageUrl);

                        if (success)
                        {
                            aja.SendMessage("HidePopup", "ImageURL");
                        }

                        aja.SendMessage("HidePopup", "ProgressBar");

                        return success;
                    }
                }
            }

            aja.SendMessage("HidePopup", "ProgressBar");
            aja.SendMessage("InvalidUrlLink");
            return false;
        }

        /// <summary>
        /// Expects a NodeModel as the first parameter; updates for other nodes are ignored.
        /// </summary>
        public void UpdateSprite(string filter, object[] parameters)
        {
            if (parameters == null || parameters.Length == 0)
            {
                return;
            }

            if (((NodeModel)parameters[0]).UuId != ConnectedNode.UuId)
            {
                return;
            }

            UpdateSprite(ConnectedNode, true);
        }

        /// <summary>
        /// The activity and null checks come after the await because the object may be deactivated
        /// or destroyed while the image loads. When a sprite is shown, the background toggle is
        /// hidden.
        /// </summary>
        public async void UpdateSprite(NodeModel node, bool closeSubMenus = false)
        {
            if (node != null)
            {
                Sprite s = await node.GetImage();

                if (this.gameObject == null || !this.gameObject.activeInHierarchy) return;

                if (s == null || CurrentSprite == null) return;

                CurrentSprite.sprite = s;
                CurrentSprite.gameObject.SetActive(true);

                AspectRatioHelper.SetAspectRatioHelper(CurrentSprite.gameObject);

                if (BackgroundToggle != null)
                {
                    BackgroundToggle.SetActive(false);
                }

                Debug.Log("Sprite has been updated");

                if (closeSubMenus)
                {
                    aja.SendMessage("CloseSubMenu", this.gameObject.name);
                }
            }
        }

        /// <summary>
        /// Buttons are disabled first; the camera component is looked up on the object tagged
        /// MainCamera and receives this instance.
        /// </summary>
        public void TakePicture()
        {
            ButtonPressManagerUpdate(false);
            OpenCamera_Original ocAPI = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<OpenCamera_Original>();
            if (ocAPI != null)
            {
                ocAPI.OpenCamera(this);
            }
            else
            {
                Debug.LogError("UploadImage - TakePicture, [NO MAIN CAMERA]");
            }
        }

        public void UploadPhoto()
        {
            ButtonPressManagerUpdate(false);
            // Invoke finds the method by its name string, so renaming RequestGalleryInit stops the
            // gallery from opening; the 0.1 s delay opens the dialog after the button press.
            Invoke("RequestGalleryInit", 0.1f);
        }

        public void ImageUrl()
        {
            aja.SendMessage("ShowPopup", "ImageURL");
            ButtonPressManagerUpdate(false);
        }

        void RequestGalleryInit()
        {
            RequestGallery();
        }

        /// <summary>
        /// Optional; when unassigned, ButtonPressManagerUpdate does nothing.
        /// </summary>
        [SerializeField] ButtonPressManager ButtonPressManager;

        public void ButtonPressManagerUpdate(bool activate)
        {
            if (this.ButtonPressManager != null)
                ButtonPressManager.ActivateButtons(activate);
        }
    }
}
