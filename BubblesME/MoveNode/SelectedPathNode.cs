using RestIntegration;
using TMPro;
using UnityEngine;

namespace MoveNode
{
    /// <summary>
    /// Shows the parent that the moved node is in now.
    /// </summary>
    public class SelectedPathNode : MyMonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI Name;

        public void Init(NodeModel node)
        {
            this.Name.text = node.name;
        }
    }
}
