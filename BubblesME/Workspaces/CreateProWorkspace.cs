/*
 * A popup for creating a paid workspace. Start prefills the seat with the signed-in user's name
 * and email and the role "Owner". The button opens a checkout page in the browser and switches to
 * a waiting panel. When the app returns to the foreground, it reloads the user's workspaces. If a
 * workspace appeared that was not there before, it sends "ResetWorkspace" for it and closes the
 * popup.
 */
using System;
using System.Linq;
using DraraVel.Eventing;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Workspaces
{
    public class CreateProWorkspace : MyMonoBehaviour
    {
        [SerializeField] private GameObject MainPanel;
        [SerializeField] private GameObject Waiting;
        [SerializeField] private TMP_InputField WorkspaceName;
        [SerializeField] private TMP_InputField SeatName;
        [SerializeField] private TMP_InputField SeatEmail;
        [SerializeField] private TMP_InputField SeatRole;
        [SerializeField] private Button Button;
        [SerializeField] private TextMeshProUGUI ButtonLabel;
        [SerializeField] private Color AllSetButtonColor;
        [SerializeField] private Color AllSetLabelColor;

        public float height;

        private RestService.UserEntity User;
        private Bubbles_UI.UploadImage UploadImage;

        public override void Awake()
        {
            base.Awake();
        }
        
        // Start is called before the first frame update
        void Start()
        {
            UploadImage = GetComponent<Bubbles_UI.UploadImage>();
            // The button starts enabled. OnWorkspaceChanged turns it off while the name field is
            // empty.
            SetButtonColor(true);
            User = RestIntegration.UserData.GetUserRecord();
            SeatName.text = User.given_name;
            SeatEmail.text = User.email;
            SeatRole.text = "Owner";
            height = Screen.height;
            Waiting.SetActive(false);
        }

        public void OnWorkspaceChanged(TMP_InputField input)
        {
            SetButtonColor(!string.IsNullOrEmpty(input.text));
        }

        public void OnClick()
        {
            
            // The email is URL-escaped, and a null email is sent as empty. The base address comes
            // from BuildData under "AuthEndpointURL".
            Application.OpenURL( BuildData.GetData("AuthEndpointURL") + "/checkout?email=" + Uri.EscapeDataString(User.email ?? string.Empty));
            MainPanel.SetActive(false);
            Waiting.SetActive(true);
        }

        public void OnCancel()
        {
            PopupHide();
        }

        /// <summary>
        /// Relies on the UploadImage component on this GameObject, fetched in Start.
        /// </summary>
        public void TakePicture()
        {
            UploadImage.TakePicture();
        }

        public void UploadPhoto()
        {
            UploadImage.RequestGallery();
        }

        public void ImageUrl()
        {
            ODD.SendMessage("ShowPopup", "ImageURL");
        }

        private void SetButtonColor(bool allSet)
        {
            Button.interactable = allSet;
            // Enabled uses the configured button colour with white text. Disabled swaps to a white
            // button with the configured label colour.
            Button.image.color = allSet ? AllSetButtonColor : Color.white;
                    ButtonLabel.color = allSet ? Color.white : AllSetLabelColor;
        }
        
        private void PopupHide()
        {
            ODD.SendMessage("HidePopup");
        }

        /// <summary>
        /// Unity calls this with pause false on resume. That is when the result of the browser
        /// checkout is looked for.
        /// </summary>
        private async void OnApplicationPause(bool pause)
        {
            Debug.Log($"{LogManager.LogFilter} Create Pro Workspace On Applicaiton Pause: [{pause}]");
            
            if (!pause)
            {
                // Takes a snapshot of the workspace keys before the refresh, so new ones can be
                // found by difference.
                var existingWorkspaces = RestIntegration.UserData.UINodes[RestIntegration.NodeType.Workspace].Keys.ToList();
                var res = await RestIntegration.REST.GetWorkspaceEntities(RestIntegration.UserData.User.id);
                // If the refresh fails, the search for a new workspace is skipped.
                if (res)
                {
                    // Example: keys {A, B} before and {A, B, C} after give [C]. If several are
                    // new, only the first is used.
                    var differences = RestIntegration.UserData.UINodes[RestIntegration.NodeType.Workspace].Keys.ToList()
                        .Except(existingWorkspaces).ToList();

                    if (differences.Count != 0)
                    {
                        var node = RestIntegration.UserData.GetNode(RestIntegration.NodeType.Workspace, differences[0]);
                        ODD.SendMessage("ResetWorkspace", node, true);
                        Waiting.SetActive(false);
                        PopupHide();
                    }
                }

                MainPanel.SetActive(false);
                Waiting.SetActive(true);
            }
        }

        /// <summary>
        /// Sends the same message as OnCancel.
        /// </summary>
        public void CancelWaiting()
        {
            ODD.SendMessage("HidePopup");
        }
    }
}
