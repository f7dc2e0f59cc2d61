using System.Collections.Generic;
using UnityEngine;
using RestIntegration;

public class AddFloorPlanButton : MonoBehaviour {

    private void Start()
    {
        // Stays hidden unless at least one asset node is a wall, including when the asset list is
        // empty or missing.
        bool disable = true;
        if (UserData.MENodes != null && UserData.MENodes.ContainsKey(NodeType.Asset))
        {
            foreach (KeyValuePair<string, NodeModel> kpv in UserData.MENodes[NodeType.Asset])
            {
                NodeModel node = kpv.Value;
                if (node != null && node.IsWall)
                {
                    disable = false;
                    break; 
                    // can break since we only need one wall and one wall is enough to allow drawing walls
                }
            }
        }

        gameObject.SetActive(!disable);
    }
}
