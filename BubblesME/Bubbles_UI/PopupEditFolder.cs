/*
 * Folder settings popup. Start takes the folder node from the FolderSettings popup parameters,
 * shows the move and delete buttons only for permitted roles, and fills the name field. A rename
 * syncs the node and notifies folder cards, and a ConfirmDeleteNode message closes the popup.
 */
using UnityEngine;
using TMPro;
using aja = Bubbles.BubblesEventManager;
using FendaTo.Framework;
using RestIntegration;
using RestIntegration.Metadata;

namespace Bubbles_UI
{
    public class PopupEditFolder : MyMonoBehaviour
    {
        [SerializeField] private TMP_InputField FolderName;

        protected NodeModel EditNode;

        [Header("Buttons")]
        [SerializeField] private GameObject MoveButton;
        [SerializeField] private GameObject DeleteButton;

        public void Start()
        {
            object[] param = PopupManager.GetPopupParameters("FolderSettings", true);

            // The second popup parameter must be the NodeModel being edited.
            EditNode = (NodeModel)param[1];

            FilterButtonsWithPermissions();

            FolderName.text = EditNode.Title;
            aja.AddMessageListener(PopupHide, "ConfirmDeleteNode");
            aja.SendMessage("HidePopup", "", "", "ProgressBar");
        }

        private void FilterButtonsWithPermissions()
        {
            // Both buttons start hidden, so a role without a permission never sees that button.
            MoveButton.SetActive(false);
            DeleteButton.SetActive(false);

            if (RoleData.IsPermitted(EditNode.CurrentUserRoleID, Permissions.MOVE_NODE))
            {
                MoveButton.SetActive(true);
            }
            if (RoleData.IsPermitted(EditNode.CurrentUserRoleID, Permissions.DELETE_NODE))
            {
                DeleteButton.SetActive(true);
            }
        }

        public void ShowPopup_DeleteFolder()
        {
            // Only folders without children can be deleted. The folder becomes
            // UserData.CurrentNode for the delete popup.
            if(EditNode.Children.Count == 0)
            {
                UserData.CurrentNode = EditNode;
                aja.SendMessage("ShowPopup", "DeleteNode");
            }
            else
            {
                aja.SendMessage("ShowPopup", "FolderSettings_CannotDelete");
            }
        }

        public void SetFolderName(TMP_InputField input)
        {
            // The title is assigned even when empty, but only a non-empty title is synced and
            // broadcast.
            EditNode.Title = input.text;
            if(!string.IsNullOrEmpty(EditNode.Title))
            {
                EditNode.NodeSync?.UpdateNodeData();
                aja.SendMessage("UpdateFolderCard", EditNode);
                UserData.CurrentFolderNode = null;
            }
        }

        public void PopupHide(string filter, object[] parameters)
        {
            // Ignores the message while the popup is inactive.
            if (gameObject.activeInHierarchy)
                PopupHide();
        }
	    
	    public void OnClose()
	    {
	        PopupHide();
	    }

        public void PopupHide()
        {
            aja.SendMessage("HidePopup", "FolderSettings");
        }

        public void OnMoveNode()
        {
            aja.SendMessage("ShowPopup", "", "", "MoveNode", EditNode);
        }
    }
}
