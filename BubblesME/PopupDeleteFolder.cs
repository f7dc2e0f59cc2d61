/*
 * Shows the current folder's title when the popup wakes; DeleteFolder and PopupHide only send
 * HidePopup.
 */
using DraraVel.Context;
using RestIntegration;
using TMPro;
using UnityEngine;

public class PopupDeleteFolder : MyMonoBehaviour
{
    private NodeModel Node;
    [SerializeField] private TextMeshProUGUI FolderName;
    public override void Awake()
    {
        base.Awake();
        // CurrentFolderNode must be set before this popup wakes, or Title is read from null.
        Node = RestIntegration.UserData.CurrentFolderNode;
        FolderName.text = Node.Title;
    }

    public void DeleteFolder()
    {
        PopupHide();
    }

    public void PopupHide()
    {
        aja.SendMessage("HidePopup");
    }
}
