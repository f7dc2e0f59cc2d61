/*
 * Bridges the game's Messenger bus to an Ably realtime connection. Messages such as NETConnect,
 * NETPost and NETSubscribeChannel drive connecting, subscribing, history loading and publishing,
 * and Ably connection and channel callbacks come back as Messenger messages like NETUpdateStatus
 * and NETChannelMessageReceived. Game traffic takes a second path: InitializeClient builds the
 * networking channel name and starts a background pump, NetSend resolves a target and queues a
 * NetEvent, and the pump publishes queued events one at a time, spaced by NetCommRateLimit
 * milliseconds on a shared stopwatch. The queue, pump flag, stopwatch and Instance are static and
 * shared across managers. Subscribing to the networking channel needs both a Connected state and
 * an initialized client, and happens when the second of the two arrives.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading;
using IO.Ably;
using IO.Ably.Realtime;
using Newtonsoft.Json;
using DraraVel.Context;
using DraraVel.Eventing;
using DraraVel.Management;
using DraraVel.Network;
using static DraraVel.Network.NetUtility;
using DraraVel.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Message = IO.Ably.Message;

namespace DraraVel.Networking
{
    public class ODD_AblyNetworkManager : ODD_NetworkManager
    {

        /// <summary>
        /// Taken from the NETConnect parameters; a non-empty TokenPackage switches the client to
        /// token authentication.
        /// </summary>
        private string APIKey { get; set; }
        private string TokenPackage { get; set; }
        private string ClientId { get; set; }
        /// <summary>
        /// Last channel named by NETSubscribeChannel; Post falls back to it when given an empty
        /// channel.
        /// </summary>
        private string CurrentChannel { get; set; }

        /// <summary>
        /// A new client is created by each NETConnect handled while not connected; it is null until
        /// then, and every method that uses it checks for null first.
        /// </summary>
        private AblyRealtime Ably;
        private ClientOptions ClientOptions;
        /// <summary>
        /// Mirrors whether the last Ably connection state was Connected, and is cleared at once by
        /// Connect(false); Post publishes nothing while it is false.
        /// </summary>
        private bool IsConnected;
        /// <summary>
        /// NetCLientInitialized is set by InitializeClient or InitializeServer and cleared by
        /// ClientDisconnect; NetCLientSubscribed records that the networking channel subscription
        /// exists, so NetSubscribe subscribes only once. PostAsync queues only when connected,
        /// initialized and subscribed all hold.
        /// </summary>
        private bool NetCLientInitialized;
        private bool NetCLientSubscribed;

        /// <summary>
        /// Set by ClientDisconnect and cleared by InitializeClient; while it is true, each pump
        /// pass returns false without sending.
        /// </summary>
        private static bool destroyPump = false;
        
        /// <summary>
        /// Outgoing events waiting for the pump. It is static and is not emptied by
        /// ClientDisconnect, so events still queued then may be published after a later
        /// InitializeClient restarts the pump.
        /// </summary>
        private static Queue<NetEvent> NetProcessQueue 			= new Queue<NetEvent>();

        /// <summary>
        /// pumpLock guards NetProcessQueue and destroyPump between PostAsync and the pump.
        /// </summary>
        private static object pumpLock = new object();
        private static object dispatchLock = new object();
        
        /// <summary>
        /// Measures time since the pump last published; started by InitComplete and restarted after
        /// each pumped send.
        /// </summary>
        static Stopwatch stopWatch = new Stopwatch();
        
        /// <summary>
        /// Minimum milliseconds between pumped sends, and also the divisor for NetCommMessageLimit,
        /// so it must not be zero when InitComplete runs.
        /// </summary>
        public static short NetCommRateLimit = 20;
        /// <summary>
        /// Queue length above which PostAsync may drop the head event; computed in InitComplete.
        /// </summary>
        public static float NetCommMessageLimit;

        /// <summary>
        /// InitializeClient builds NetworkingChannel from this constant; NetworkingChannel stays
        /// null until then.
        /// </summary>
        private static string DefaultNetworkingChannel = "NETCOMM";
        private static string NetworkingChannel;
        
        /// <summary>
        /// The manager that last ran InitComplete; the static pump publishes through it.
        /// </summary>
        public static ODD_AblyNetworkManager Instance;
        
        /// <summary>
        /// Runs on the finalizer thread at an unspecified time; it stops the shared stopwatch,
        /// unless a newer manager has replaced this one and paces its sends with it, and destroys
        /// the messenger.
        /// </summary>
        ~ODD_AblyNetworkManager()
        {
            if (Instance == this) stopWatch.Stop();

            Messenger.Destroy();
	    }

        public override void InitComplete()
        {
            base.InitComplete();

            Instance = this;
            // Integer division runs before the float conversion: with the default 20, 1000 / 20 *
            // 2 = 100, about two seconds of sends at one per 20 ms.
            NetCommMessageLimit = 1000 / NetCommRateLimit * 2;
            stopWatch.Start();
            
            Messenger.AddMessageListener(Connect, "NETConnect");
            Messenger.AddMessageListener(Disconnect, "NetDisconnect");
            Messenger.AddMessageListener(SubscribeToChannel, "NETSubscribeChannel");
            Messenger.AddMessageListener(UnsubscribeToChannel, "NETUnsibscribeChannel");
            Messenger.AddMessageListener(Post, "NETPost");
            Messenger.AddMessageListener(CheckIsConnected, "NETCheckIsConnected");
            Messenger.AddMessageListener(LoadChannelMessageHistory, "NETLoadChannelHistory");
            
            Debug.Log("<color=orange>Register Message Listener for [ NETConnect ]</color>");
            
        }
        public void Connect(string filter, object[] p)
        {
            // A NETConnect received while already connected is ignored.
            if (!IsConnected)
            {
                Debug.Log("<color=orange>Network Connect [ NETConnect ]</color>");

                // Needs at least three parameters: client id, API key and token, and the token may
                // be empty.
                if (p != null && p.Length > 2)
                {
                    bool UseTokenAuth = false;

                    ClientId = Messenger.ParseParam<string>(p, 0);
                    APIKey = Messenger.ParseParam<string>(p, 1);
                    TokenPackage = Messenger.ParseParam<string>(p, 2);

                    // A null or empty token selects key authentication with APIKey; any other
                    // value selects token auth.
                    UseTokenAuth = !string.IsNullOrEmpty(TokenPackage);

                    // With AutoConnect off, the client does not connect until Connect(true) below,
                    // after the state handler is attached. CustomContext has Ably raise its
                    // callbacks through the synchronization context current when NETConnect was
                    // handled.
                    ClientOptions = new ClientOptions
                    {
                      ClientId = ClientId,
                      Key = APIKey,
                      Token = TokenPackage,
                      UseTokenAuth = UseTokenAuth,
                      AutomaticNetworkStateMonitoring = false,
                      AutoConnect = false,
                      CustomContext = SynchronizationContext.Current
                    };
                   
                    Debug.Log("<color=orange>ClientId: [" + ClientOptions.ClientId + "]</color>");
                    Debug.Log("<color=orange>APIKey: [" + (string.IsNullOrEmpty(ClientOptions.Key) ? "" : "***") + "]</color>");
                    Debug.Log("<color=orange>Token: [" + (string.IsNullOrEmpty(ClientOptions.Token) ? "" : "***") + "]</color>");
                    Debug.Log($"<color=orange>Use Token Auth: [{ClientOptions.UseTokenAuth}]</color>");
                    Ably = new AblyRealtime(ClientOptions);
                    
                    // Runs on every connection state change: forwards the state name as
                    // NETUpdateStatus tagged "Connection", then sets IsConnected from whether the
                    // state is Connected, so Disconnected, Suspended, Closed and Failed all clear
                    // it.
                    Ably.Connection.On(args =>
                    {
                        Debug.Log($"<color=orange>Connection State is <b>{args.Current}</b></color>");

                        var state = args.Current.ToString();
                        
                        switch (args.Current)
                        {
                            case ConnectionState.Initialized:
                            case ConnectionState.Connecting:
                            case ConnectionState.Suspended:
                            case ConnectionState.Closing:
                            case ConnectionState.Closed:
                                break;
                            case ConnectionState.Connected:
                                // IsConnected is set before OnConnected, so NetSubscribe sees the
                                // connection as up.
                                IsConnected = true;
                                OnConnected();
                                break;
                            // NetCLientSubscribed is not cleared here, so a later Connected state
                            // calls NetSubscribe without subscribing again.
                            case ConnectionState.Disconnected:
                                OnDisConnected();
                                break;
                            case ConnectionState.Failed:

                                state = args.Current.ToString();
                                Debug.Log($"<color=orange>Failed Error: [{args.HasError}]</color>");
                                Debug.Log($"<color=orange>Failed Reason: [{args.Reason}]</color>");
                                break;
                            default:
                                // A state outside the listed ones throws from the handler before
                                // any status message is sent.
                                throw new ArgumentOutOfRangeException();
                        }

                        Messenger.SendMessage("NETUpdateStatus", "", "", "Connection", state);
                        Debug.Log("<color=orange>SendMessage [NETUpdateStatus]</color>");
                        IsConnected = args.Current == ConnectionState.Connected;
                        Debug.Log($"<color=orange>IsConnected: {IsConnected}</color>");
                    });

                    Connect(true);
                }
                else
                {
                    Debug.Log("<color=orange>Invalid Parameters [ NETConnect ]</color>");
                    Debug.Log("<color=orange>Expecting [ NETConnect ] 3 params</color>");
                    Debug.Log("<color=orange>string ClientId, string APIKey, string Token (nullable)</color>");
                }

            }
        }

        private void OnConnected()
        {
            NetSubscribe();
        }

        public void Disconnect(string filter, object[] p)
        {
            Connect(false);
        }

        private void OnDisConnected()
        {
        }


        /// <summary>
        /// Replies to NETCheckIsConnected with the current flag as NETIsConnected.
        /// </summary>
        public void CheckIsConnected(string filter, object[] p)
        {
            Messenger.SendMessage("NETIsConnected", "", "", IsConnected);
        }

        /// <summary>
        /// Does nothing before NETConnect has created a client. Closing clears IsConnected at once,
        /// so Post stops publishing before the Closed state event arrives.
        /// </summary>
        private void Connect(bool connect)
        {
            if (Ably != null)
            {
                ClientOptions.ClientId = ClientId;
                if (!connect)
                {
                    IsConnected = false;
                    Ably.Close();
                }
                else
                {
                    Ably.Connect();    
                }
            }
        }

        /// <summary>
        /// p[0] becomes CurrentChannel; an optional p[1] names the event, otherwise "chat" is used.
        /// </summary>
        public void SubscribeToChannel(string filter, object[] p)
        {
            if (p != null && p.Length > 0)
            {
                CurrentChannel = Messenger.ParseParam<string>(p, 0);

                if (p.Length > 1)
                {
                    string eventName = Messenger.ParseParam<string>(p, 1);
                    SubscribeToChannel(CurrentChannel, eventName);
                }
                else
                {
                    SubscribeToChannel(CurrentChannel);
                }
            }
        }

        private void SubscribeToChannel(string channel, string eventName = "chat")
        {
            if (Ably != null)
            {
                // Received messages go to SendEventMessage with the subscribed event name.
                // NETChannelSubscribed is sent right after Subscribe returns.
                Ably.Channels.Get(channel).Subscribe(eventName, message =>
                {
                    SendEventMessage(eventName, channel, message.Data);
                });

                Messenger.SendMessage("NETChannelSubscribed", "", "", channel);
            }
        }

        /// <summary>
        /// Routes inbound data by event name. "chat" data must be a JSON string of a
        /// MessagePayloadEntity and is deserialized; "wrappedchat" data passes through as is. For
        /// any other event, such as "net", the event name becomes the filter and the channel the
        /// next argument, which is how "net" data reaches the data callback registered with the
        /// "net" filter.
        /// </summary>
        public void SendEventMessage(string eventName, string channel, object message)
        {
            switch (eventName)
            {
                case "chat":
                    var messageData = JsonConvert.DeserializeObject<MessagePayloadEntity>((string)message);
                    Messenger.SendMessage("NETChannelMessageReceived", channel, "", messageData);
                    break;
                case "wrappedchat":
                    Messenger.SendMessage("NETChannelMessageReceived", channel, "", message);
                    break;
                default:
                    Messenger.SendMessage("NETChannelMessageReceived", eventName, channel, message);
                    break;
            }
        }

        public void LoadChannelMessageHistory(string filter, object[] p)
        {
            if (p != null && p.Length > 0)
            {
                // p[0] must be a string, or the cast throws InvalidCastException.
                string channel = (string)p[0];
                LoadChannelMessageHistory(channel);
            }
        }

        /// <summary>
        /// async void, so it runs detached from the Messenger call and only logs exceptions. A
        /// channel never obtained before through subscribing or posting is skipped, since Exists is
        /// false for it.
        /// </summary>
        async void LoadChannelMessageHistory(string channel)
        {
            if (Ably != null)
            {
                if (Ably.Channels.Exists(channel))
                {
                    try
                    {
                        PaginatedResult<Message> historyPage = await Ably.Channels.Get(channel).HistoryAsync();

                        while (true)
                        {
                            // Ably returns history newest first by default, so each page is walked
                            // backwards: a page holding m3, m2, m1 is forwarded as m1, m2, m3, and
                            // the next page holds older messages. Data is forwarded raw, without
                            // the JSON decoding SendEventMessage applies to "chat".
                            for (int i = historyPage.Items.Count - 1; i >= 0; i--)
                            {
                                Message message = historyPage.Items[i];
                                // A message with null Data throws here, and the catch below then
                                // ends the whole load.
                                Debug.Log($"<color=orange>Load Channel Message Histroy: [{i} {message.Data.ToString()}]</color>");
                                Messenger.SendMessage("NETChannelMessageReceived", channel, "", message.Data);
                            }

                            if (historyPage.IsLast)
                                break;

                            // Fetches the following page; the loop ends after the page marked
                            // IsLast.
                            historyPage = await historyPage.NextAsync();
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.Log("<color=orange>Exception [" + e.Message + "</color>]");
                    }
                }
            }
        }

        private void UnsubscribeToChannel(string filter, object[] p)
        {
	        if (p != null && p.Length > 0)
	        {
		        string channel = (string)p[0];
		        UnsubscribeFromChannel(channel);
		        // Sent even when no client exists or the channel was unknown and nothing was
		        // unsubscribed.
		        Messenger.SendMessage("NETChannelUnsubscribed", "", "", channel);
	        }
        }

        private void UnsubscribeFromChannel(string channel)
        {
            if (Ably != null)
            {
                if (!string.IsNullOrEmpty(channel))
                {
                    if (Ably.Channels.Exists(channel))
                    {
                        // Unsubscribe with no arguments removes the channel's handlers for every
                        // event name.
                        Ably.Channels.Get(channel).Unsubscribe();
                        Debug.Log("<color=orange>UnsubscribeFromChannel [" + channel + "]</color>");
                    }
                }
            }
        }

		/// <summary>
		/// p[0] is the event name, lowercased so "Chat" matches "chat", and p[1] the channel. For
		/// "chat", p[2] goes into the payload's id, p[3] into userId and p[4] becomes the text,
		/// with timeStamp set to the current UTC time. "wrappedchat" sends p[2] as ready-made JSON;
		/// any other event sends p[2] as bytes.
		/// </summary>
		public void Post(string filter, object[] p)
        {
	        if (p != null && p.Length > 1)
	        {
		        string eventName = Messenger.ParseParam<string>(p, 0);
		        string channel = Messenger.ParseParam<string>(p, 1);

		        eventName = eventName.ToLower();
		        
		        switch(eventName)
                {
                    case "chat":
                        string message = Messenger.ParseParam<string>(p, 4);
                        string timeStamp = Messenger.ParseParam<string>(p, 2);
                        string id = Messenger.ParseParam<string>(p, 3);


                        MessagePayloadEntity payloadData = new MessagePayloadEntity()
                                                            {
                                                                id = timeStamp,
                                                                userId = id,
                                                                message = message,
                                                                timeStamp = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:sszzz")
                                                            };
                        string payload = JsonConvert.SerializeObject(payloadData);
                        // Chat and wrapped chat publish at once through the async Post, bypassing
                        // the queue and rate limit; only the default byte case goes through
                        // PostAsync and the pump.
                        Post(eventName, payload, channel);
				        
                        Debug.Log("<color=orange>Posting [eventName:" + eventName + ", CurrentChannel:" + channel + ", payload:" + message + "]</color>");

                        break;
                        
                    case "wrappedchat":
                        string payloadJson = Messenger.ParseParam<string>(p, 2);
                        Post(eventName, payloadJson, channel);
				        
                        Debug.Log("<color=orange>Posting [eventName:" + eventName + ", CurrentChannel:" + channel + ", payload:" + payloadJson + "]</color>");

                        break;
                        
                    default:
                        byte[] payloadByteArray = Messenger.ParseParam<byte[]>(p, 2);
                        PostAsync(eventName, payloadByteArray, channel);
                        break;
                }
	        }
        }

        /// <summary>
        /// async void, so callers, the pump included, regain control at the first await and never
        /// see the publish result; failures are only logged. Nothing is sent while IsConnected is
        /// false. An empty channel falls back to CurrentChannel, which is null before any
        /// NETSubscribeChannel.
        /// </summary>
        public async void Post(string eventName, object payload, string channel = "")
        {
	        if (IsConnected)
	        {
		        try
		        {
			        if (string.IsNullOrEmpty(channel)) 
			        {
				        channel = CurrentChannel;
			        }

			        if (Ably != null && Ably.Channels != null)
			        {
				        var rtcList = Ably.Channels;
				        var rtc = rtcList.Get(channel);
				        // Channels in the Failed state are skipped without a log.
				        if (rtc != null && rtc.State != ChannelState.Failed)
				        {
					        var result = await rtc.PublishAsync(eventName, payload);

					        if (!result.IsSuccess)
					        {
						        Debug.Log($"<color=orange>Error publishing message [<b>{payload}</b> to channel <b>{channel}</b>], failed with error [<b>{result.Error.Message}</b>]</color>");
					        }
				        }
			        }
		        }
		        catch (Exception e)
		        {
			        Debug.Log($"<color=red>Exception publishing message [<b>{payload}</b> to channel <b>{channel}</b>], failed with error [<b>{e.Message}</b>]</color>");
		        }
	        }
        }


        // IApplication Methods //
        public void OnApplicationQuit()
        {
	        Connect(false);
        }
    
        // ODD_NetworkManager Methods //

        private void OnSuppressNetTraffic(string eventFilter, object[] p)
        {
	        // Set from p[0]. NetSend drops traffic while it is true, but events already queued are
	        // still published by the pump.
	        SuppressNetTraffic = Messenger.ParseParam<bool>(p, 0);
        }

        /// <summary>
        /// Always reports false.
        /// </summary>
        public override bool CheckClientConnectionActive(Guid clientID)
        {
            Debug.LogWarning("ODD_AblyNetworkManager.CheckClientConnectionActive Not Implemented");
            return false;
        }
        

        /// <summary>
        /// Announces NetworkDisconnected and unsubscribes only while still connected, then removes
        /// the listeners added at initialization and stops the pump. Because destroyPump is set
        /// first, any pump pass before the stop returns false without sending.
        /// </summary>
        public override void ClientDisconnect()
        {
	        if (IsConnected)
	        {
		        Messenger.SendMessageImmediate("NetworkDisconnected", "net", "ODD_AblyNetworkManager", 0, "", 0);
	        
		        UnsubscribeFromChannel(NetworkingChannel);
		        NetCLientSubscribed = false;
	        }
	        
            Messenger.RemoveMessageListener("NetworkConnected");
            Messenger.RemoveMessageListener("NetworkDisconnected");
            Messenger.RemoveMessageListener("NETChannelMessageReceived", "net");
            Messenger.RemoveMessageListener("NetworkPlayerConnected");
            Messenger.RemoveMessageListener("SuppressNetTraffic");

            NetCLientInitialized = false;

            destroyPump = true;

            Thread.Sleep(10);
            
            BasicContext.ThreadManager.StopBackgroundProcess(NetEventPump);
        }

        public override void DisconnectClient(Guid clientID)
        {
            Debug.LogWarning("ODD_AblyNetworkManager.DisconnectClient Not Implemented");
        }

        public override void DisconnectFromServer()
        {
            // Nothing We can do here to Force a Player Client Connection to Disconnect
        }

        /// <summary>
        /// Increments the shared counter and returns a new random Guid.
        /// </summary>
        public override Guid GenerateNetworkID()
        {
            Net.uIDCounter++;

            var uID = Guid.NewGuid();

            return uID;
        }

        /// <summary>
        /// Subscribes the "net" event on NetworkingChannel once IsConnected and
        /// NetCLientInitialized both hold, then raises NetworkConnected and NetworkInitialized. It
        /// returns the subscribed flag, which is also true when an earlier call already subscribed.
        /// </summary>
        private bool NetSubscribe()
        {
	        if (IsConnected && NetCLientInitialized && !NetCLientSubscribed)
	        {
		        SubscribeToChannel(NetworkingChannel, "net");

		        NetCLientSubscribed = true;

		        Debug.Log("<color=orange>Ably: Connected - Subscribing to Channel:" + NetworkingChannel + "</color>");

		        Messenger.SendMessageImmediate("NetworkConnected", "net", "ODD_AblyNetworkManager", 0, "", 0);
                Messenger.SendMessageImmediate("NetworkInitialized", "net", "ODD_AblyNetworkManager");
            }

            return NetCLientSubscribed;
        }

        /// <summary>
        /// The pump is started and NetworkingChannel built before NetCLientInitialized is set and
        /// NetSubscribe runs, so any subscription made here uses the new name. If the connection is
        /// not up yet, subscribing waits for the Connected state.
        /// </summary>
        public override bool InitializeClient(ODD_EventManager.ManagedEventDelegate connectCallback, ODD_EventManager.ManagedEventDelegate dataCallback, ODD_EventManager.ManagedEventDelegate disconnectCallback, ODD_EventManager.ManagedEventDelegate playerConnectCallback, string commID = "", string ip = "", int port = 35000, string password = "")
        {
            Debug.Log("<color=orange>ODD_AblyNetworkManager.InitializeClient: Setup Listeners</color>");
            
	        destroyPump = false;

	        BasicContext.ThreadManager.ProcessInBackground(NetEventPump, NetEventPumpComplete, null);
	        
            Messenger.AddMessageListener(connectCallback, "NetworkConnected");
	        Messenger.AddMessageListener(disconnectCallback, "NetworkDisconnected");
	        Messenger.AddMessageListener(dataCallback, "NETChannelMessageReceived", "net");
	        Messenger.AddMessageListener(playerConnectCallback, "NetworkPlayerConnected");
	        Messenger.AddMessageListener(OnSuppressNetTraffic, "SuppressNetTraffic");

	        if (!string.IsNullOrEmpty(ip))
	        {
		        // With commID "room1" and ip "lobby" the channel is "room1:NETCOMM:lobby"; with no
		        // ip it is "room1:NETCOMM". An empty commID gives ":NETCOMM".
		        NetworkingChannel = commID + ":" + DefaultNetworkingChannel + ":" + ip;
	        }
	        else
	        {
		        NetworkingChannel = commID + ":" + DefaultNetworkingChannel;
	        }

            Debug.Log("<color=orange>NetworkingChannel: " + NetworkingChannel + "</color>");
            NetCLientInitialized = true;
            
	        if (NetSubscribe())
	        {
		        Debug.Log("<color=orange>Ably: Connected - Subscribing to Channel:" + NetworkingChannel + "</color>");
	        }
	        
            return true;
        }

        /// <summary>
        /// Registers the server callbacks, including NetworkInitialized, which NetSubscribe raises.
        /// It neither builds NetworkingChannel nor starts the pump, so it subscribes with whatever
        /// name an earlier InitializeClient left.
        /// </summary>
        public override bool InitializeServer(ODD_EventManager.ManagedEventDelegate serverInitCallback, ODD_EventManager.ManagedEventDelegate dataCallback, ODD_EventManager.ManagedEventDelegate playerConnectCallback, ODD_EventManager.ManagedEventDelegate disconnectCallback, int concurrentConnectionMax = 32, int port = 35000, string password = "")
        {
            Messenger.AddMessageListener(serverInitCallback, "NetworkInitialized");
            Messenger.AddMessageListener(playerConnectCallback, "NetworkPlayerConnected");
            Messenger.AddMessageListener(disconnectCallback, "NetworkDisconnected");
            Messenger.AddMessageListener(dataCallback, "NETChannelMessageReceived", "net");
            Messenger.AddMessageListener(OnSuppressNetTraffic, "SuppressNetTraffic");

            NetCLientInitialized = true;
	        if (NetSubscribe())
	        {
		        Debug.Log("<color=orange>Ably: Server Connected - Subscribing to Channel:" + NetworkingChannel + "</color>");
	        }

	        return true;
        }

        /// <summary>
        /// Serializes the string with PacketSerializer and passes the bytes to the byte overload,
        /// which checks SuppressNetTraffic again.
        /// </summary>
        public override void NetSend(string data, string target = "")
        {
	        if (!SuppressNetTraffic)
	        {
		        using (PacketSerializer ps = new PacketSerializer())
		        {
			        ps.Serialize(data);
        
			        NetSend(ps.ByteArray, target);
		        }
	        }
        }

        /// <summary>
        /// With NetworkingChannel "room1:NETCOMM": an empty target sends to "room1:NETCOMM" and
        /// "p7" to "room1:NETCOMM:p7". The channel name itself stays as is. "Priority:None" sends
        /// to the channel itself as a non-priority event that the full queue may drop. Events go to
        /// the queue, not straight to Ably.
        /// </summary>
        public override void NetSend(byte[] data, string target = "")
        {
	        bool isPriority = true;
	        if (target == "Priority:None")
	        {
		        isPriority = false;
		        target = "";
	        }
	        
	        if (string.IsNullOrEmpty(target))
	        {
		        target = NetworkingChannel;
	        }
	        else if (target != NetworkingChannel)
	        {
		        target = NetworkingChannel + ":" + target;
	        }

	        if (!SuppressNetTraffic)
	        {
		        PostAsync("net", data, target, isPriority);
	        }

        }

        /// <summary>
        /// Uses the same target rules as NetSend except "Priority:None", which would become a
        /// sub-channel name here. It publishes at once through Post, bypassing the queue, the rate
        /// limit and the initialized and subscribed checks.
        /// </summary>
        public override void NetSendImmediate(byte[] data, string target = "")
        {
	        if (string.IsNullOrEmpty(target))
	        {
		        target = NetworkingChannel;
	        }
	        else if (target != NetworkingChannel)
	        {
		        target = NetworkingChannel + ":" + target;
	        }
	        
	        if (!SuppressNetTraffic)
	        {
		        Post("net", data, target);
	        }
        }

        /// <summary>
        /// The PacketSerializer output goes through NetSend, so it follows the queued path and its
        /// target rules.
        /// </summary>
        public override void SerializeAndSend(byte[] data, string target = "")
        {
            using (PacketSerializer ps = new PacketSerializer(data))
            {
                NetSend(ps.GetSizedByteArray(), target);
            }
        }

        public override void ShutDown()
        {
            Connect(false);
        }
        
        public override void Teardown()
        {
	        ShutDown();
	        
	        base.Teardown();
        }

        public void PostAsync(string eventName, byte[] payload, string channel = "", bool isPriority = true)
        {
	        // In any other state the event is dropped without notice.
	        if (IsConnected && NetCLientInitialized && NetCLientSubscribed)
	        {	        	
		        try
		        {
			        lock (pumpLock)
			        {
				        NetEvent netEvent = new NetEvent
				        {
					        Target = channel,
					        EventType = eventName,
					        Data = payload,
					        IsPriority = isPriority
				        };

				        NetProcessQueue.Enqueue(netEvent);

				        // Only one event is discarded per enqueue, and only if the head is
				        // non-priority; a priority head is kept, so the queue can grow past the
				        // limit. With the limit 100, the 101st event removes the oldest one if
				        // that is non-priority.
				        if (NetProcessQueue.Count > NetCommMessageLimit) // Stop the Queue from becoming a memory cache overflow issue
				        {
					        if (!NetProcessQueue.Peek().IsPriority)
					        {
						        NetProcessQueue.Dequeue();
					        }
				        }
			        }
		        }
		        catch (Exception)
		        {
		        }
	        }
        }
        
        /// <summary>
        /// One pending publish: the Ably event name, the full channel name, the payload bytes, and
        /// whether the overflow rule may drop it.
        /// </summary>
        struct NetEvent
        {
	        public string EventType;
	        public string Target;
	        public byte[] Data;
	        public bool IsPriority;
        }

        /// <summary>
        /// Completion callback handed to ProcessInBackground alongside the pump.
        /// </summary>
        private void NetEventPumpComplete(string eventFilter, object[] p)
        {
            Debug.Log("Background Processing Thread complete");
        }


        /// <summary>
        /// One pump pass, called by the thread manager's background process. Under pumpLock it
        /// sends at most one event, and only after NetCommRateLimit ms have passed since the last
        /// pumped send; it returns false once destroyPump is set and true otherwise. Three events
        /// queued 5 ms after a send go out at about 20, 40 and 60 ms if passes run often enough.
        /// The stopwatch keeps running while the queue is empty, so the first event after a pause
        /// goes out on the next pass.
        /// </summary>
        protected static bool NetEventPump(params object[] p)
	{
		lock(pumpLock)
       {
	       if (destroyPump) return false;

		   if (NetProcessQueue.Count > 0)
		   {
			   if (stopWatch.ElapsedMilliseconds >= NetCommRateLimit)
			   {
				   NetEvent netEvent = NetProcessQueue.Dequeue();
                   
                    try
                    {
					    // Post is async void, so this call returns once the publish has started,
					    // not finished. Instance must already be set by InitComplete.
					    ODD_AblyNetworkManager.Instance.Post(netEvent.EventType, netEvent.Data, netEvent.Target);
                    }
                    catch (Exception)
                    {
                        throw;
                    }
	
				   // Restarting here measures the next gap from this send.
				   stopWatch.Restart();
			   }

		   }
       }
		
       return true;
	}

    }

}
