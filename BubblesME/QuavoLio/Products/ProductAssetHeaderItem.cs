/*
 * Fills a header row with a node's name and asset type, and places the row at a given position
 * among its siblings. Init returns before touching anything when the controller, its sync
 * component or its node is missing, so the row keeps its previous text and position. Each label is
 * set only if it is assigned.
 */
using FendaTo.Framework;
using TMPro;
using UnityEngine;

namespace QuavoLio.Products
{
    public class ProductAssetHeaderItem : MonoBehaviour
    {
       [SerializeField] private TextMeshProUGUI ObjectNameTextField;
       [SerializeField] private TextMeshProUGUI ObjectTypeTextField;

       public void Init(BaseNodeController nodeController, int index)
       {
          if (nodeController == null ||
              nodeController.NodeSyncComponent == null ||
              nodeController.NodeSyncComponent.Node == null)
          {
             return;
          }
          if (ObjectNameTextField != null)
          {
             ObjectNameTextField.text = nodeController.NodeSyncComponent.Node.capiName;   
          }
          if (ObjectTypeTextField != null)
          {
             ObjectTypeTextField.text = global::Properties.Properties.GetAssetName(nodeController);   
          }
          // The row's sibling index sets its display order within the parent.
          transform.SetSiblingIndex(index);
       }
    }
}
