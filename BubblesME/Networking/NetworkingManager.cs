/*
 * Coordinates the networking session and the chat channel objects through Messenger events.
 * "NetworkingInit" stores the client id and key and sends "NETConnect" at most once per login.
 * Status reports arriving on "NETUpdateStatus" pass through StatusUpdate, and the first
 * "Connected" connection report triggers "CreateChatChannels". Channel creation instantiates the
 * channel prefab for each Pro workspace, or for each shared project's workspace, and records ids
 * in ChatChannelIds so that no channel is created twice. "LOGOUT" sends "NETDisconnect" and resets
 * the flags and id list so that a later "NetworkingInit" can run again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Networking
{
    public class NetworkingManager : MyMonoBehaviour
    {
        /// <summary>
        /// Parent transform and prefab used for each instantiated chat channel; the prefab must
        /// carry a ChatChannelSubscriber component.
        /// </summary>
        [SerializeField] Transform ChatChannelParent;
        [SerializeField] GameObject ChatChannelPrefab;

        string APIKey;
        string ClientId;
        /// <summary>
        /// Last status string received; NetworkingConnectionCheck replays it.
        /// </summary>
        string Status;
        /// <summary>
        /// Guards Init so that only one "NETConnect" is sent until ClearChannelList resets it.
        /// </summary>
        bool IsInited;
        /// <summary>
        /// Set after the first "Connected" report so that channels are only created on the first
        /// connection.
        /// </summary>
        bool IsConnected;

        /// <summary>
        /// Holds workspace node ids from CreateChatChannel and workspace ids from
        /// CreateChatChannelSharedWithMe in one list, so a shared project whose workspace already
        /// has a channel is skipped.
        /// </summary>
        List<string> ChatChannelIds;

        void Start()
        {
            Messenger.AddMessageListener(Init, "NetworkingInit");
            Messenger.AddMessageListener(NetworkingStatusUpdate, "NETUpdateStatus");
            Messenger.AddMessageListener(NetworkingConnectionCheck, "NetworkingConnectionCheck");
            Messenger.AddMessageListener(CreateChatChannels, "CreateChatChannels");
            Messenger.AddMessageListener(CreateChatChannelsSharedWithMe, "CreateChatChannelsSharedWithMe");
            Messenger.AddMessageListener(ClearChannelList, "LOGOUT");

            ChatChannelIds = new List<string>();
        }

        public void Init(string filter, object[] p)
        {
            // Client id, key and environment are all required, so fewer than three parameters are
            // ignored.
            if (p == null || p.Length <= 2)
                return;

            if (IsInited == true)
                return;

            ClientId = Messenger.ParseParam<string>(p, 0);
            APIKey = Messenger.ParseParam<string>(p, 1);

            string environment = Messenger.ParseParam<string>(p, 2);

            // The user id is read from RestIntegration.UserData, so user data must be loaded
            // before "NetworkingInit" is sent.
            Messenger.SendMessage("NETConnect", "", "", ClientId, APIKey, environment, RestIntegration.UserData.User.id);
            IsInited = true;
        }

        public void NetworkingStatusUpdate(string filter, object[] p)
        {
            if (p == null || p.Length == 0)
                return;

            string type = Messenger.ParseParam<string>(p, 0);
            Status = Messenger.ParseParam<string>(p, 1);

            Debug.Log("Networking Status [Type: " + type + ", Status: " + Status + "]");

            StatusUpdate(type, Status);
        }

        /// <summary>
        /// The condition reads the Status field, which NetworkingStatusUpdate sets before calling,
        /// rather than the status parameter.
        /// </summary>
        public void StatusUpdate(string type, string status)
        {
            if (type == "Connection" && Status == "Connected")
            {
                //Create Chat Channels
                if (IsConnected == false)
                    Messenger.SendMessage("CreateChatChannels");

                // Sent on every connected report, including replays from
                // NetworkingConnectionCheck, while channel creation happens only once.
                Messenger.SendMessage("NetworkingConnection", "", "", "Connected");
                IsConnected = true;
            }
        }

        public void NetworkingConnectionCheck(string filter, object[] p)
        {
            // Replays the stored status so that listeners that subscribe late receive
            // "NetworkingConnection" if the session is already connected.
            StatusUpdate("Connection", Status);
        }

        public void CreateChatChannels(string filter, object[] p)
        {
            if (RestIntegration.UserData.UINodes.ContainsKey(RestIntegration.NodeType.Workspace))
            {
                foreach(KeyValuePair<string, RestIntegration.NodeModel> kvp in RestIntegration.UserData.UINodes[RestIntegration.NodeType.Workspace])
                {
                    // Only workspaces whose type is exactly "Pro" get a channel.
                    if (kvp.Value.type == "Pro")
                        CreateChatChannel(kvp.Value);
                }
            }
        }

        public void CreateChatChannel(RestIntegration.NodeModel node)
        {
            if (ChatChannelIds.Contains(node.id) == false)
            {
                GameObject channelGO = Instantiate(ChatChannelPrefab, ChatChannelParent);
                channelGO.name = node.name + " - " + node.id;

                channelGO.GetComponent<ChatChannelSubscriber>().Init(node, false);
                ChatChannelIds.Add(node.id);
            }

            // Sent even when the id was already present and nothing was created.
            Messenger.SendMessage("ChatChannelCreated");
        }

        public void CreateChatChannelsSharedWithMe(string filter, object[] p)
        {
            if (RestIntegration.UserData.UINodes.ContainsKey(RestIntegration.NodeType.Project))
            {
                foreach (KeyValuePair<string, RestIntegration.NodeModel> kvp in RestIntegration.UserData.UINodes[RestIntegration.NodeType.Project])
                {
                    CreateChatChannelSharedWithMe(kvp.Value);
                }
            }
        }

        public void CreateChatChannelSharedWithMe(RestIntegration.NodeModel node)
        {
            // Keyed by workspace id, so several projects in one workspace share a single channel,
            // built from the first project reached.
            if (ChatChannelIds.Contains(node.workspaceId) == false)
            {
                //Workspace Pro Validation:
                //Unknown workspace or Pro workspace
                if (RestIntegration.UserData.GetNode(RestIntegration.NodeType.Workspace, node.workspaceId) == null ||
                    RestIntegration.UserData.IsWorkspacePro(node.workspaceId))
                {
                    GameObject channelGO = Instantiate(ChatChannelPrefab, ChatChannelParent);
                    channelGO.name = "Project " + node.name + " - Workspace Id " + node.workspaceId;

                    channelGO.GetComponent<ChatChannelSubscriber>().Init(node, true);
                    ChatChannelIds.Add(node.workspaceId);
                }
            }
            
            Messenger.SendMessage("ChatChannelCreated");
        }

        /// <summary>
        /// Only the id list and flags are reset here; IsInited set to false lets the next
        /// "NetworkingInit" connect again.
        /// </summary>
        public void ClearChannelList(string filter, object[] p)
        {
            Messenger.SendMessage("NetDisconnect");
            ChatChannelIds.Clear();
            IsConnected = false;
            IsInited = false;
        }
    }
}
