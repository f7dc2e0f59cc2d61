using RestIntegration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using aja = AppDeclerations;

namespace MoveNode
{
    /// <summary>
    /// One item of the move popup's breadcrumb; clicking it browses back to that node.
    /// </summary>
    public class BreadcrumbNode : MyMonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI Name;
        [SerializeField] private Button Button;
        private NodeModel Node;

        public void Init(NodeModel node, bool buttonOn)
        {
            this.Node = node;

            this.Name.text = Node.name;
            Button.interactable = buttonOn;
        }

        public void DimName()
        {
            Name.color = new Color(0, 0, 0, 0.25f);
        }

        public void OnClick()
        {
            aja.SendMessage("MoveNodeCurrentNodeClick", "", "", Node);
        }
    }
}
