namespace MoveNode
{
    /// <summary>
    /// Body of the move request when the node moves to the top of a workspace, which needs no parent id.
    /// </summary>
    public class MoveToWorkspaceNodeParams
    {
        public string nodeId { get; set; }
        public string nodeTypeId { get; set; }
    }
}
