namespace MoveNode
{
    /// <summary>
    /// Body of the move request: the node and the parent it moves under.
    /// </summary>
    public class MoveNodeParams
    {
        public string nodeId { get; set; }
        public string nodeTypeId { get; set; }
        public string parentNodeId { get; set; }
        public string parentNodeTypeId { get; set; }
    }
}
