/*
 * Lets the user pick a segment node that joins the path named in popup parameter 1. The nodes on
 * that route are tagged with the path, and the path is selected.
 */
using System.Collections.Generic;
using UnityEngine;

public class PopupExtendPath : MyMonoBehaviour
{

    private string PathName;
    private UIPopup UIPopup;

    private BasePathSegmentNodeController Node;
    void Start()
    {
        UIPopup = gameObject.GetComponent<UIPopup>();
        if(UIPopup != null)
        {
            PathName = UIPopup.PopupBase.GetPopupParameter<string>( 1 );
        }
        AddMessageListener( OnAssetNodeSelected , "ME_ASSET_NODE_SELECTED" );
    }

    void OnAssetNodeSelected(string eventFilter , object[] p )
    {
        Node = ParseParam<BasePathSegmentNodeController>( p , 0 );

        if(Node != null )
        {
           // A null result means no route was found; in that case no node is tagged, yet the popup
           // still closes.
           List<BasePathSegmentNodeController> connectedNodes = Node.GetConnectedRouteToPath(PathName, "");
            if(connectedNodes != null)
            {
                foreach(var connectedNode in connectedNodes)
                {
                    connectedNode.AddPath( PathName );
                }
                BasePathSegmentNodeController.SelectPath( PathName );
            }

            UIPopup.CloseMe();
        }

    }
    void Update()
    {
        
    }
}
