/*
 * Handles the new-password popup. Submitting opens the account password page through an authorized
 * REST call, and on success it closes the password and workspaces popups and shows the progress
 * bar with a "Logging Out" message.
 */
using DraraVel.Eventing;
using RestIntegration;
using System;
using System.Net.Cache;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

namespace Bubbles
{
    public class PopupNewPassword : MyMonoBehaviour
    {
        public override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// This is async void, so the caller cannot await it or observe its exceptions. When the
        /// call returns false, nothing else happens.
        /// </summary>
        public async void OnSubmit()
        {
            string url = "/account/password";
            bool result = await REST.OpenAuthorizedURL(UserData.User.id, url);
            if(result == true)
            {
                LogOut();
            }
        }

        void LogOut()
        {
            Bubbles.SendMessage("HidePopup", new object[] { "AccountSettings_EditPassword" });
            Bubbles.SendMessage("HidePopup", new object[] { "WorkspacesMenu" });
            Bubbles.SendMessage("ShowPopup", new object[] { "ProgressBar" });
            // Turns off ShowLoadingMessage on the service and sets the progress text it holds.
            DesignWithBubblesService.Instance.ShowLoadingMessage = false;
            DesignWithBubblesService.Instance.ProgressLoadingMesssge = "Logging Out";
        }

        public void PopupHide()
        {
            Bubbles.SendMessage("CloseWorkspacesSubMenu");
            Bubbles.SendMessage("HidePopup", new object[] { "AccountSettings_EditPassword" });
        }
    }
}
