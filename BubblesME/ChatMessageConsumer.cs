using DraraVel.Network;
using FendaTo.Library;
using Newtonsoft.Json;
using RestIntegration;
using UnityEngine;

/// <summary>
/// Takes the wrapped chat messages of a subscribed channel off the network and hands them on as
/// "ChatMessageRecieved" (archive entry, payload). Initialized for a node, it shows its message
/// indicator when someone else writes in that node's chat, until "ClearMessageIndicator" names the
/// node.
/// </summary>
public class ChatMessageConsumer : MyMonoBehaviour
{
    [SerializeField] private GameObject MessageIndicator = null;

    private string Channel = "";
    private string NodeId = "";

    public void InitNet(string channel)
    {
        if (Channel == channel)
        {
            return;
        }

        Channel = channel;
        AddMessageListener(OnChannelMessage, "NETChannelMessageReceived", channel);
    }

    public void InitLocal(NodeModel node)
    {
        InitBubbleLocal(node.UuId);
    }

    public void InitBubbleLocal(string nodeId)
    {
        if (NodeId == nodeId)
        {
            return;
        }

        NodeId = nodeId;
        AddMessageListener(OnChatMessage, "ChatMessageRecieved");
        AddMessageListener(OnClearMessageIndicator, "ClearMessageIndicator", nodeId);
        SetIndicator(false);
    }

    private void OnChannelMessage(string filter, object[] p)
    {
        string json = ParseParam<string>(p, 0);
        if (string.IsNullOrEmpty(json))
        {
            return;
        }

        CAPIChatArchive archive = JsonConvert.DeserializeObject<CAPIChatArchive>(json);
        if (archive == null || string.IsNullOrEmpty(archive.message))
        {
            return;
        }

        MessagePayloadEntity message = JsonConvert.DeserializeObject<MessagePayloadEntity>(archive.message);
        SendMessage("ChatMessageRecieved", "", "", archive, message);
    }

    private void OnChatMessage(string filter, object[] p)
    {
        CAPIChatArchive archive = ParseParam<CAPIChatArchive>(p, 0);
        MessagePayloadEntity message = ParseParam<MessagePayloadEntity>(p, 1);

        // Typing notices (actions) and one's own messages raise no indicator.
        if (archive != null && message != null && archive.channel == NodeId && !message.action &&
            (UserData.User == null || message.userId != UserData.User.id))
        {
            SetIndicator(true);
        }
    }

    private void OnClearMessageIndicator(string filter, object[] p)
    {
        SetIndicator(false);
    }

    private void SetIndicator(bool show)
    {
        if (MessageIndicator != null)
        {
            MessageIndicator.SetActive(show);
        }
    }
}
