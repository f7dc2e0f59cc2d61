/*
 * Invites someone to a node by email address. The send button is interactable only while
 * PopupLogin.IsValid accepts the typed text. Send issues "InviteUserNode" with the email and an
 * empty user id, using the Editor-level role for the node's type.
 */
using RestIntegration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InviteViaEmail : MyMonoBehaviour
{
    [SerializeField] TMP_InputField input;
    [SerializeField] Button button;
    private NodeModel node;

    public void CheckIfButtonActivated() 
    {
        button.interactable = PopupLogin.IsValid(input.text);
    }

    public void Start()
    {
        var parms = FendaTo.Framework.PopupManager.GetPopupParameters(GetType().Name);
        node = (NodeModel)parms[1];
    }

    public void Close()
    {
        aja.SendMessage("HidePopup", GetType().Name);
    }

    public void Send()
    {
        string roleId = RoleData.GetRoleIdByName(node.Type.ToString() , RoleData.eRoleLevel.Editor);
        // Zero-width spaces are removed from the end of the text before sending.
        string email = input.text.TrimEnd('\u200B');
        aja.SendMessage("InviteUserNode", "", "", node.id, email, "" , roleId);
        Close();
        aja.SendMessage("ShowPopup", "", "", "ProgressBar");
    }

}
