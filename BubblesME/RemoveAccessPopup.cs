/*
 * Confirms removal of a user's role assignment on a node. Start reads the assignment id, node,
 * pending flag and user name from the RemoveAccess popup parameters, then fills the {UserName},
 * {NodeName} and {NodeType} placeholders in the description. Submit sends the pending or regular
 * delete message with the assignment id and node id, closes this popup and shows the progress bar.
 */
using FendaTo.Framework;
using RestIntegration;
using TMPro;
using UnityEngine;

public class RemoveAccessPopup : MyMonoBehaviour
{
    #region Variables
    [SerializeField] private TextMeshProUGUI DescriptionText;
    
    private string roleAssignmentId;
    private NodeModel node;
    private bool isPending = false;
    string userName;
    #endregion
    
    #region Unity

    public void Start()
    {
        var args = PopupManager.GetPopupParameters("RemoveAccess");

        roleAssignmentId = (string)args[1];
        node = (NodeModel)args[2];
        // Pending assignments are removed through a separate message in Submit.
        isPending = (bool)args[3];
        userName = (string)args[4];
        
        DescriptionText.text = DescriptionText.text.Replace("{UserName}", userName);
        DescriptionText.text = DescriptionText.text.Replace("{NodeName}", node.Title);
        DescriptionText.text = DescriptionText.text.Replace("{NodeType}", node.Type.ToString());
    }

    public void Submit()
    {
        if (isPending)
        {
            aja.SendMessage("DeleteRoleAssignmentPending", new object[] { roleAssignmentId, node.id });
        }
        else
        {
            aja.SendMessage("DeleteRoleAssignment", new object[] { roleAssignmentId, node.id });
        }

        PopupHide();
        
        aja.SendMessage("ShowPopup", "ProgressBar");
    }
    
    public void PopupHide()
    {
        aja.SendMessage("HidePopup", "RemoveAccess");
    }
    
    #endregion
}
