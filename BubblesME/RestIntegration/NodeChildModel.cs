/*
 * Identifies a child node by type and id, and derives its type string without writing it to JSON.
 */
using Newtonsoft.Json;

namespace RestIntegration
{
    [System.Serializable]
    public class NodeChildModel
    {
        public NodeType Type { get; set; }

        public string Id { get; set; }

        [JsonIgnore]
        public string NodeDataType => NodeModel.GetNodeTypeData(Type);
    }
}
