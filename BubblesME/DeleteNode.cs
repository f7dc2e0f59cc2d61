/*
 * Confirmation popup for deleting the currently selected node. Start captures
 * UserData.CurrentNode, builds the instruction text and listens for NodeDeleted. Confirming shows
 * the progress bar. For projects, folders and floors it sends the matching delete request, whose
 * result arrives later; smart icons are flagged as deleted locally and finished at once.
 * NodeDeleted then clears the selection, broadcasts ConfirmDeleteNode and hides the popup.
 */
using Bubbles;
using DraraVel.Context;
using RestIntegration;
using UnityEngine;
using TMPro;

public class DeleteNode : PopupBehaviour
{
    [Header("CORE")]
    [SerializeField] private string InstructionText = null;
    [SerializeField] private TextMeshProUGUI Instructions = null;
    [SerializeField] private ButtonPressManager ButtonPressManager = null;

    protected NodeModel Node = null;
    /// <summary>
    /// Display label for the node type, with SmartIcon shown as Bubble or Spec depending on the
    /// product.
    /// </summary>
    protected string NodeType = null;


    public override void Awake()
    {
        base.Awake();
    }

    private void Start()
    {
        Node = RestIntegration.UserData.CurrentNode;
        string nodeType = Node.Type.ToString();
        // Product index 0 shows SmartIcon as Bubble and any other product shows it as Spec; other
        // type names pass through unchanged.
        if (RoleData.GetProductIndex(BuildData.ProductKeyProduct) == 0)
        {
            NodeType = nodeType.Replace("SmartIcon", "Bubble");
        }
        else
        {
            NodeType = nodeType.Replace("SmartIcon", "Spec");
        }
        // The label replaces the [<>] marker, and then each period gets a line break after it,
        // e.g. "Delete [<>]. Sure?" becomes "Delete Bubble.\n Sure?".
        Instructions.text = InstructionText.Replace("[<>]", NodeType);
        Instructions.text = Instructions.text.Replace(".", ".\n");
        aja.AddMessageListener(NodeDeleted, "NodeDeleted");
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            PopupHide();
        }

        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Delete))
        {
            OnClickDeleteNode();
        }
    }

    public void OnClickDeleteNode()
    {
        aja.SendMessage("ShowPopup", "ProgressBar");
        switch (Node.Type)
        {
            case RestIntegration.NodeType.Project:
                DesignWithBubblesService.Instance.ProgressLoadingMesssge = "Deleting Project";
                aja.SendMessage("DeleteProject", Node, "DeleteProjectResult");
                break;
            case RestIntegration.NodeType.Folder:
                DesignWithBubblesService.Instance.ProgressLoadingMesssge = "Deleting Folder";
                aja.SendMessage("DeleteFolder", Node, "DeleteFolderResult");
                break;
            case RestIntegration.NodeType.Floor:
                DesignWithBubblesService.Instance.ProgressLoadingMesssge = "Deleting Floor";
                aja.SendMessage("DeleteFloor", Node, "DeleteFloorResult");
                break;
            case RestIntegration.NodeType.SmartIcon:
                // Smart icons send no delete request: the node is flagged and synced, and
                // NodeDeleted is called directly with empty listener arguments.
                Node.isDelete = true;
                Node.EditSmartIcon = false;
                Node.NodeSync.UpdateNodeData();
                NodeDeleted("", null);
                break;
        }
    }

    public void NodeDeleted(string filter, object[] p)
    {
        // The Node field still holds the deleted node after CurrentNode is cleared, so its id can
        // go into ConfirmDeleteNode.
        RestIntegration.UserData.CurrentNode = null;
        aja.SendMessage("ConfirmDeleteNode", Node.UuId, Node);
        if (RestIntegration.UserData.CurrentWorkspaceNode.IsCompetition)
        {
            // Competition workspaces also rebuild their bubble cards without this node.
            aja.SendMessage("RedoCompetitionBubbleCards", "", "", Node.UuId);
        }
        PopupHide();
        ButtonPressManagerUpdate(false);
    }

    public void PopupHide()
    {
        ButtonPressManagerUpdate(false);
        aja.SendMessage("HidePopup", PopupName);
        aja.SendMessage("HidePopup", "ProgressBar");
        RestIntegration.UserData.CurrentNode = null;
        aja.SendMessage("CloseDelete");
    }

    public void ButtonPressManagerUpdate(bool activate)
    {
        if (ButtonPressManager != null)
        {
            ButtonPressManager.ActivateButtons(activate);
        }
    }
    
}
