namespace MoveNode
{
    /// <summary>
    /// Body of a move under another node.
    /// </summary>
    public class MoveNodeParams
    {
        public string nodeId { get; set; }
        public string nodeTypeId { get; set; }
        public string parentNodeId { get; set; }
        public string parentNodeTypeId { get; set; }
    }

    /// <summary>
    /// Body of a move to the top of the workspace: no parent is sent.
    /// </summary>
    public class MoveToWorkspaceNodeParams
    {
        public string nodeId { get; set; }
        public string nodeTypeId { get; set; }
    }
}
