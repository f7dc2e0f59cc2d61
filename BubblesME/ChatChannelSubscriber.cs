using DraraVel.Eventing;
using RestIntegration;
using UnityEngine;

public class ChatChannelSubscriber : MyMonoBehaviour
{
    [SerializeField] private ChatMessageConsumer ChatConsumer = null;

    private NodeModel Node = null;
    private string NodeId = "";
    private bool NetworkingVerified = false;

    // I N I T  //
    public void Awake()
    {
        string eventName = "ChatChannelSubscriberInit";

        DraraVel.Eventing.ODD_EventManager.Instance.AddMessageListener(Init
            , eventName
            , ""
            , "");

        ODD_EventManager.Instance.AddMessageListener(OnNetworkConnected
            , "NetworkingConnection"
            , ""
            , "");

        ODD_EventManager.Instance.AddMessageListener(OnNetworkConnected
            , "NetworkingStatus"
            , ""
            , "");

        ODD_EventManager.Instance.AddMessageListener(OnNetworkChannelSubscribed
            , "NETChannelSubscribed"
            , ""
            , "");

        ODD_EventManager.Instance.AddMessageListener(OnNetworkChannelUnsubscribe
            , "NetDisconnect"
            , ""
            , "");
    }

    public void Init(NodeModel node, bool useWorkspaceId = false)
    {
        Node = node;
        NodeId = (useWorkspaceId) ? Node.workspaceId : Node.UuId;

        if (!NetworkingVerified)
        {
            ODD_EventManager.Instance.SendMessage("NetworkingConnectionCheck");
        }
    }

    public void Init(string filter, object[] p)
    {
        Node = ParseParam<NodeModel>(p, 0);

        var bUseWorkspaceId = ParseParam<bool>(p, 1);

        NodeId = (bUseWorkspaceId) ? Node.workspaceId : Node.UuId;

        if (!NetworkingVerified)
        {
            ODD_EventManager.Instance.SendMessage("NetworkingConnectionCheck");
        }
    }

    public void OnNetworkConnected(string filter, object[] p)
    {
        if (Node == null)
        {
            return;
        }

        var connection = ParseParam<string>(p, 0);

        if (!NetworkingVerified && connection == "Connected")
        {
            NetworkingVerified = true;
            var channel = NodeId;

#if DEVELOPMENT

            Debug.Log("<color=orange>Project [" + Node.Title + "], EventName [" + "wrappedchat" + "], Channel [" + channel + "] Subcribe To</color>");

#endif

            ODD_EventManager.Instance.SendMessage("NETSubscribeChannel", "", "", new System.Object[] { channel, "wrappedchat" });

        }
    }

    public void OnNetworkChannelSubscribed(string filter, object[] p)
    {
        if (Node == null)
        {
            return;
        }

        var channel = ParseParam<string>(p, 0);

        if (!string.IsNullOrEmpty(channel))
        {
            if (channel == NodeId)
            {

#if DEVELOPMENT

                Debug.Log("<color=orange>Project [" + Node.Title + "] Channel [" + NodeId + "] is Subscirbed</color>");

#endif
                if (ChatConsumer != null)
                {
                    ChatConsumer.InitNet(channel); 
                }
            }
        }
    }

    public void OnNetworkChannelUnsubscribe(string filter, object[] p)
    {
        NetworkingVerified = false;

        if(Node != null)
        {
            ODD_EventManager.Instance.SendMessage("NETUnsibscribeChannel", "", "", new System.Object[] { NodeId });

            Destroy(gameObject);
            Node = null;
        }
        else
        {
#if DEVELOPMENT
            Debug.Log("<color=red>On Network Channel Unsubscirbe - [" + gameObject.name + "]</color>");
#endif
        }
    }

    // E V E N T //
    public void OnClickChat()
    {
        ODD_EventManager.Instance.SendMessage("ShowPopup", new System.Object[]{ "NavigatorChat", Node, UserData.User});
    }
}
