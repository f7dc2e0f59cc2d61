/*
 * Runs the game's networking hub as one Unity component whose state is almost entirely static. An
 * outgoing call names an RPC method. The name maps to a one-byte ID built by reflection in
 * SharedInit, is packed with the sender's team and typed arguments, and is handed to
 * BasicContext.NetworkManager. Incoming payloads are queued by NetworkDataHandler and drained in
 * SharedLateUpdate, where the ID selects a static method to invoke. The RPC handlers share
 * registries of players, spectators, teams and networked objects. A client joins through a fixed
 * chain of sync RPCs that ends with IsServerInitComplete set.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using DraraVel.Context;
using DraraVel.Eventing;
using DraraVel.Management;
using static DraraVel.Network.NetUtility;
using UnityEngine;

namespace DraraVel
{
    /// <summary>
    /// One instance is expected at a time. Instance finds or creates it, and Destroy puts the
    /// static state back to defaults so a later instance starts fresh.
    /// </summary>
    public class BaseServerAbstractionLayer : ODD_Behaviour
    {
        #region public
        private static BaseServerAbstractionLayer m_Instance;
        private static Guid m_localPlayerID;
        protected static IDictionary<Guid, PlayerInfo> m_NetworkSpectatorRegistry;
        private static TimeController m_NetworkTimeController;
        private static string m_LocalIP;
        protected static IDictionary<Guid, PlayerInfo> m_NetworkPlayerRegistry;
        protected static IDictionary<Guid, int> m_NetworkPlayerTeamRegistry;
        /// <summary>
        /// Maps each reset callback to its level. Because the delegate is the key, registering the
        /// same callback twice only updates its level. The dictionary stays null until the first
        /// registration.
        /// </summary>
        private static IDictionary<Action, int> RegisteredResetEvents;
        /// <summary>
        /// Scratch list refilled at each dispatch so callbacks run from a copy. This lets the
        /// dispatcher unregister entries without changing the dictionary while it is being
        /// enumerated.
        /// </summary>
        private static IList<Action> ResetCallBacks = new List<Action>();
        /// <summary>
        /// Upper bound on queued raw payloads. At this size NetworkDataHandler drops the oldest
        /// payload before adding a new one.
        /// </summary>
        private static readonly int CallQueueMax = 3000;

        public static string BaseCommID = "";
        public bool ConnectedToServer;
        private static object PlayerRegisterLock = new object();
        protected static short m_NetworkTeamIndex = 0;
        /// <summary>
        /// Set when the client join chain finishes, or at once when a peer connects. OnServerUpdate
        /// ignores packets until then.
        /// </summary>
        public static bool IsServerInitComplete = false;
        /// <summary>
        /// Put back to this starting value on a data reload and on Destroy.
        /// </summary>
        public static ulong networkObjectCountOffset = 50;
        /// <summary>
        /// Networked object brokers keyed by object ID. Incoming updates, proxy enable and disable,
        /// and sync all look objects up here. An ID missing from it makes most of those handlers do
        /// nothing.
        /// </summary>
        public static IDictionary<Guid, BaseNetworkBroker> NetObjects = new Dictionary<Guid, BaseNetworkBroker>();
        /// <summary>
        /// RPC tables built in SharedInit: method ID to method for incoming calls, and method name
        /// to ID for outgoing ones. Sender and receiver must build identical tables. This holds
        /// when both run this same type, since IDs follow sorted method names.
        /// </summary>
        private static Dictionary<int, MethodInfo> m_RPCPassThroughMethodList = new Dictionary<int, MethodInfo>();
        private static Dictionary<int, MethodInfo> m_RPCMethodList = new Dictionary<int, MethodInfo>();
        private static Dictionary<string, int> m_RPCMethodMap = new Dictionary<string, int>();
        /// <summary>
        /// Temporary name-sorted buckets used only while SharedInit numbers the RPC methods;
        /// SharedInit empties them afterwards.
        /// </summary>
        private static SortedList<string, MethodInfo> m_basePassthroughMethodSortList = new SortedList<string, MethodInfo>();
        private static SortedList<string, MethodInfo> m_baseMethodSortList = new SortedList<string, MethodInfo>();
        private static SortedList<string, MethodInfo> m_methodSortList = new SortedList<string, MethodInfo>();

        public static BaseServerAbstractionLayer Instance
        {
            get
            {
                // Resolves the instance on first access, so callers never see null, but the access
                // may create a component as a side effect.
                if (m_Instance == null)
                {
                    CreateInstance();
                }
                return m_Instance;
            }
        }

        /// <summary>
        /// Unlike Instance, this checks for an instance without creating one.
        /// </summary>
        public static bool IsAlive => m_Instance != null;

        private static BaseServerAbstractionLayer CreateInstance()
        {
            if (m_Instance == null)
            {
                // Prefers a component already placed in the scene. A new GameObject is built to
                // host one only when none exists.
                m_Instance = (BaseServerAbstractionLayer)FindObjectOfType(typeof(BaseServerAbstractionLayer));
                if (m_Instance == null)
                {
                    m_Instance = new GameObject("BaseServerAbstractionLayer")
                        .AddComponent<BaseServerAbstractionLayer>();
                }
            }
            return m_Instance;
        }


        public static void Configure(string commID = "",
            string serverIP = "",
            int serverPort = 0,
            string serverPassword = "")
        {
            // Captured before CreateInstance, so it is true only if an instance existed before
            // this call. Only in that case does Configure itself run SystemInitComplete with the
            // new settings.
            var shouldInit = m_Instance != null;
            CreateInstance();

            // Connection flags are cleared before the new server settings are stored, so a
            // reconfigure always starts out disconnected.
            IsServerInitialized = false;
            IsConnectedToServer = false;

            Instance.ConnectedToServer = false;
            BaseCommID = commID;
            ServerIP = serverIP;
            ServerPort = serverPort;
            ServerPassword = serverPassword;

            // Any exception while raising the process priority is ignored, and configuration
            // continues.
            try
            {
                var me = System.Diagnostics.Process.GetCurrentProcess();
                me.PriorityClass = System.Diagnostics.ProcessPriorityClass.High;
            }
            catch (Exception)
            {
            }

            if (shouldInit)
            {
                m_Instance.SystemInitComplete();
            }
        }

        public static Guid localPlayerID
        {
            get
            {
                try
                {
                    // Caches the ID from the local player's broker on the first successful lookup.
                    // While lookups fail, the cache stays empty and each call tries again.
                    if (m_localPlayerID == Guid.Empty)
                    {
                        m_localPlayerID = PlayerManager.LocalPlayerBasePlayer.ThePlayerObjectBroker.objectID;
                    }
                    return m_localPlayerID;
                }
                catch (Exception)
                {
                    // Any failure in the lookup chain, such as a missing local player, yields
                    // Guid.Empty instead of throwing.
                    return Guid.Empty;
                }
            }
        }

        public static void DisconnectLocalPlayerFromNetwork()
        {
            // Sent first and immediately, without the peer-count check, so others drop this player
            // before the local side tears down.
            ODD_NetworkRPCImmediate("unRegisterPlayerNode", LocalPlayerNetworkID);

            // IDs are copied out first because unRegisterPlayerNode removes entries from
            // NetworkPlayerRegistry, which would break an enumeration in progress.
            var ids = new List<Guid>();
            foreach (var p in NetworkPlayerRegistry)
            {
                if (p.Key != LocalPlayerNetworkID)
                {
                    ids.Add(p.Key);
                }
            }

            foreach (var cid in ids)
            {
                unRegisterPlayerNode(cid);
            }

            //Remove My Network Avatar from these Registers
            if (NetObjects.ContainsKey(LocalPlayerNetworkID))
            {
                NetObjects.Remove(LocalPlayerNetworkID);
            }

            if (NetworkPlayerRegistry.ContainsKey(LocalPlayerNetworkID))
            {
                NetworkPlayerRegistry.Remove(LocalPlayerNetworkID);
            }

            if (NetworkTeamPlayerRegistry.ContainsKey(LocalPlayerNetworkID))
            {
                NetworkTeamPlayerRegistry.Remove(LocalPlayerNetworkID);
            }

            //Now let's shutdown the NetworkManager

            BasicContext.NetworkManager?.ClientDisconnect();
        }

        public static int NetworkPlayerCount
        {
            get
            {
                if (NetworkPlayerRegistry == null)
                {
                    return 0;
                }
                return NetworkPlayerRegistry.Count;
            }
        }

        public static bool MoreThanMeOnNetwork
        {
            get
            {
                var pCount = NetworkPlayerCount;
                var id = Guid.Empty;
                // Alone means exactly one registry entry, and that entry is either the local ID or
                // Guid.Empty. Example: a registry holding only the local ID gives false, two
                // entries give true, and an empty registry gives false through pCount > 0.
                if (pCount == 1
                    && (NetworkPlayerRegistry.ContainsKey(LocalPlayerNetworkID)
                    || NetworkPlayerRegistry.ContainsKey(id)))
                {
                    return false;
                }

                return (pCount > 0);
            }
        }

        public static short NextNetworkTeamIndex
        {
            get
            {
                // Pre-increment, so the first call returns 1. This keeps 0 free to mean no team
                // chosen in SetNetworkPlayersCurrentTeam.
                m_NetworkTeamIndex++;
                return m_NetworkTeamIndex;
            }
        }

        /// <summary>
        /// Counts registered players whose broker reports team t, skipping entries whose lookup
        /// chain throws. The result is never below 1. Example: no match returns 1, one match
        /// returns 1, three matches return 3.
        /// </summary>
        public static int NetworkTeamPlayerCount(short t)
        {
            var count = 0;
            foreach (var p in NetworkPlayerRegistry.Values)
            {
                try
                {
                    if (p.networkBroker.basePlayer.CurrentTeam == t)
                    {
                        count++;
                    }
                }
                catch (Exception)
                {
                }
            }
            return (count == 0 ? 1 : count);
        }

        public static IDictionary<Guid, PlayerInfo> NetworkSpectatorRegistry
        {
            get
            {
                if (m_NetworkSpectatorRegistry == null)
                {
                    m_NetworkSpectatorRegistry = new Dictionary<Guid, PlayerInfo>();
                }
                return m_NetworkSpectatorRegistry;
            }
        }

        public static int NetworkSpectatorCount
        {
            get
            {
                // Like the team count, an empty spectator registry reports 1 rather than 0.
                if (NetworkSpectatorRegistry == null || NetworkSpectatorRegistry.Count < 1)
                {
                    return 1;
                }
                return NetworkSpectatorRegistry.Count;
            }
        }

        public static GameObject FollowObject { get; set; }

        public static TimeController NetworkTimeController
        {
            get
            {
                // Created on first use as a component on the instance's GameObject. This reads
                // m_Instance directly, so an instance must already exist.
                if (m_NetworkTimeController == null)
                {
                    m_NetworkTimeController = m_Instance.gameObject.AddComponent<TimeController>();
                }
                return m_NetworkTimeController;
            }
        }

        public static string LocalPlayerName { get; set; }
        public static string LocalPlayerType { get; set; }
        public static Guid LocalPlayerNetworkID { get; set; }
        public static PlayerInfo LocalPlayerInfo { get; set; }
        public static int LocalPlayerTeam { get; set; }
        public static string ServerIP { get; set; }
        public static int ServerPort { get; set; }
        public static string ServerPassword { get; set; }

        public static string LocalIP
        {
            get
            {
                if (m_LocalIP == null)
                {
                    try
                    {
                        m_LocalIP = "";
                    }
                    catch (Exception e)
                    {
                        Debug.Log(e.Message);
                    }
                }
                return m_LocalIP;
            }
        }

        public static bool IsLocalPlayerSyncd { get; set; }
        public static bool IsServerInitialized { get; set; }
        public static bool IsConnectedToServer { get; set; }

        public static bool IsServer
        {
            get
            {
                try
                {
                    // Standalone counts as server here. A missing PlayerManager makes both
                    // comparisons false, and any exception from the manager lookup also reads as
                    // false.
                    return PlayerManager?.Mode == PlayerMode.server
                           || PlayerManager?.Mode == PlayerMode.standalone;
                }
                catch
                {
                    return false;
                }
            }
        }

        public static bool IsStandAlone
        {
            get
            {
                try
                {
                    return PlayerManager?.Mode == PlayerMode.standalone;
                }
                catch
                {
                    return false;
                }
            }
        }

        public static bool IsClient
        {
            get
            {
                try
                {
                    // Peers count as clients, so code that tests IsClient also runs for peers.
                    // NetUpdate and ReloadData test IsPeer separately to treat peers differently.
                    return PlayerManager?.Mode == PlayerMode.client
                           || PlayerManager?.Mode == PlayerMode.peer;
                }
                catch
                {
                    return false;
                }
            }
        }

        public static bool IsPeer
        {
            get
            {
                try
                {
                    return PlayerManager?.Mode == PlayerMode.peer;
                }
                catch
                {
                    return false;
                }
            }
        }

        public static bool IsSpectator
        {
            get
            {
                try
                {
                    // Requires both a non-empty server address setting and spectator mode.
                    return SettingsManager?.ServerIpAddress != ""
                           && PlayerManager?.Mode == PlayerMode.spectator;
                }
                catch
                {
                    return false;
                }
            }
        }

        public static IDictionary<Guid, PlayerInfo> NetworkPlayerRegistry
        {
            get
            {
                if (m_NetworkPlayerRegistry == null)
                {
                    m_NetworkPlayerRegistry = new Dictionary<Guid, PlayerInfo>();
                }
                return m_NetworkPlayerRegistry;
            }
        }

        public static IDictionary<Guid, int> NetworkTeamPlayerRegistry
        {
            get
            {
                if (m_NetworkPlayerTeamRegistry == null)
                {
                    m_NetworkPlayerTeamRegistry = new Dictionary<Guid, int>();
                }
                return m_NetworkPlayerTeamRegistry;
            }
        }

        public static void SetNetworkPlayersCurrentTeam(IList<BaseODDPlayer> playerList, short team = 0)
        {
            // Server-only; on any other role nothing is sent.
            if (!IsServer)
            {
                return;
            }

            // The team is drawn once here and passed down, so every listed player shares it
            // instead of each drawing a new index. Example: three players with team 0 all get the
            // same next index, such as 1.
            if (team == 0)
            {
                team = NextNetworkTeamIndex;
            }

            foreach (var p in playerList)
            {
                SetNetworkPlayersCurrentTeam(p, team);
            }

        }

        public static void SetNetworkPlayersCurrentTeam(BaseODDPlayer p, short team = 0)
        {
            if (!IsServer)
            {
                return;
            }

            if (team == 0)
            {
                team = NextNetworkTeamIndex;
            }
            var netPlayer = p.PlayerInfo.ODD_player;
            // Sends SetPlayerTeam addressed to this player's network ID, with the team widened to
            // int.
            ODD_NetworkRPC("SetPlayerTeam", netPlayer.id.ToString(), (int)team);
        }

        /// <summary>
        /// Uses the same packet layout as DoNetRPC: method ID byte, sender's team byte, argument
        /// count byte, then each argument with its type index. Unlike ODD_NetworkRPC, it skips the
        /// peer-count check and sends through NetSendImmediate with an empty target.
        /// </summary>
        public static void ODD_NetworkRPCImmediate(string name, params object[] args)
        {
            try
            {
                // An unknown name throws here and the catch swallows it, so nothing is sent.
                var methodID = m_RPCMethodMap[name];
                using (var packet = new PacketSerializer())
                {
                    packet.Serialize((byte)methodID);
                    packet.Serialize((byte)LocalPlayerTeam);
                    packet.Serialize((byte)args.Length);

                    foreach (var param in args)
                    {
                        packet.SerializeWithTypeIndex(param);
                    }

                    BasicContext.NetworkManager.NetSendImmediate(packet.GetSizedByteArray(), "");
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// All three modes forward the same way. The target string depends only on the name: the
        /// two per-frame update RPCs are marked Priority:None, and every other call gets an empty
        /// target.
        /// </summary>
        public static void ODD_NetworkRPC(string name, ODD_RPCMode Mode, params object[] args)
        {
            var target = name == "OnServerUpdate" || name == "OnClientUpdate"
                ? "Priority:None"
                : "";
            switch (Mode)
            {
                case ODD_RPCMode.server:
                    ODD_NetworkRPC(name, target, args);
                    break;
                case ODD_RPCMode.others:
                    ODD_NetworkRPC(name, target, args);
                    break;
                case ODD_RPCMode.all:
                    ODD_NetworkRPC(name, target, args);
                    break;
            }
        }

        public static void ODD_NetworkRPC(string name, string target, params object[] args)
        {
            // Drops the call when no other player is registered, so a solo session sends nothing.
            if (MoreThanMeOnNetwork)
            {
                DoNetRPC(name, target, args);
            }
        }

        /// <summary>
        /// Skips the peer-count check, for messages that must go out before the player registry
        /// holds anyone else.
        /// </summary>
        public static void ODD_InitNetworkRPC(string name, string target, params object[] args)
        {
            DoNetRPC(name, target, args);
        }

        private static void DoNetRPC(string name, string target, params object[] args)
        {
            try
            {
                var methodID = m_RPCMethodMap[name];
                using (var packet = new PacketSerializer())
                {
                    packet.Serialize((byte)methodID);
                    // The team travels as one byte. Receivers other than the server drop calls
                    // whose non-zero team differs from their own non-zero team.
                    packet.Serialize((byte)LocalPlayerTeam);
                    packet.Serialize((byte)args.Length);

                    foreach (var param in args)
                    {
                        packet.SerializeWithTypeIndex(param);
                    }

                    BasicContext.NetworkManager.NetSend(packet.GetSizedByteArray(), target);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A listener left at the default level of int.MaxValue runs only on a full reset, because
        /// every lower dispatch level filters it out.
        /// </summary>
        public static void RegisterResetListener(Action callBack, int resetLevel = int.MaxValue)
        {
            if (RegisteredResetEvents == null)
            {
                RegisteredResetEvents = new Dictionary<Action, int>();
            }
            RegisteredResetEvents[callBack] = resetLevel;
        }

        public static void UnRegisterResetListener(Action callBack)
        {
            if (RegisteredResetEvents != null
                && RegisteredResetEvents.ContainsKey(callBack))
            {
                RegisteredResetEvents.Remove(callBack);
            }
        }

        protected static void DispatchResetLevelEvent(int level = int.MaxValue, bool capturePrevious = true)
        {
            ResetCallBacks.Clear();
            // int.MaxValue selects every listener regardless of level. Otherwise capturePrevious
            // selects every listener at or below the level, and without it only exact matches run.
            // Example: listeners at 1, 2 and 5 with level 2 give 1 and 2, or only 2 when
            // capturePrevious is false.
            if (level == int.MaxValue)
            {
                foreach (var r in RegisteredResetEvents.Keys)
                {
                    ResetCallBacks.Add(r);
                }
            }
            else
            {
                foreach (var r in RegisteredResetEvents)
                {
                    if (capturePrevious)
                    {
                        if (r.Value <= level)
                        {
                            ResetCallBacks.Add(r.Key);
                        }
                    }
                    else
                    {
                        if (r.Value == level)
                        {
                            ResetCallBacks.Add(r.Key);
                        }
                    }
                }
            }
            foreach (var cb in ResetCallBacks)
            {
                // Delegates to static methods have a null Target, so they are unregistered here
                // instead of being invoked.
                if (cb.Target != null)
                {
                    cb();
                }
                else
                {
                    UnRegisterResetListener(cb);
                }
            }
        }

        protected static void DispatchResetAllEvent()
        {
            DispatchResetLevelEvent();
        }
        #endregion

        #region static

        public static void InitServer()
        {
            // Only clears the initialized flag; ODD_ServerInitialized sets it again.
            IsServerInitialized = false;
        }

        public static void InitClient(string commID = "")
        {
            // Does nothing while a connection is flagged. An empty commID keeps the stored
            // BaseCommID, and when neither is set no connection is attempted.
            if (!IsConnectedToServer)
            {
                BaseCommID = string.IsNullOrEmpty(commID) ? BaseCommID : commID;
                if (string.IsNullOrEmpty(BaseCommID))
                {
                    return;
                }

                print("BaseServerAbstractionLayer.InitClient");
                IsConnectedToServer = false;
                Instance.ConnectedToServer = false;

                IsLocalPlayerSyncd = false;

                // Gives the transport this class's four callbacks (connection result, incoming
                // data, disconnection, player connected) along with the stored server settings.
                BasicContext.NetworkManager.InitializeClient(ODD_ConnectedToServer, NetworkDataHandler,
                    ODD_DisconnectedFromServer, ODD_PlayerConnected, BaseCommID, ServerIP, ServerPort, ServerPassword);
            }
        }

        public static I_ODD_PlayerManager PlayerManager
        {
            get { return ODD_Manager.getManager<I_ODD_PlayerManager>(); }
        }

        public static I_ODD_SettingsManager SettingsManager
        {
            get { return ODD_Manager.getManager<I_ODD_SettingsManager>(); }
        }

        public static I_ODD_EventManager EventManager
        {
            get { return ODD_Manager.getManager<I_ODD_EventManager>(); }
        }

        public static I_ODD_PrefabManager PrefabManager
        {
            get { return ODD_Manager.getManager<I_ODD_PrefabManager>(); }
        }

        protected override void SharedInit()
        {
            // Marks the layer as server authority, then numbers every ODD_RPC method so the name
            // and ID maps exist before any call is sent or received.
            authorityContext = AuthorityContext.server;
            base.SharedInit();
            //Assemble RPC Methods available

            //find all ODD_RPC Marked Methods
            foreach (var m in typeof(BaseServerAbstractionLayer).GetMethods())
            {
                // Methods go into three buckets by attribute flags. GetMethods sees public methods
                // of this type and its bases only, so RPCs declared in subclasses get no ID.
                if (m.IsDefined(typeof(ODD_RPC), false))
                {
                    var objrpc = (ODD_RPC)m.GetCustomAttributes(typeof(ODD_RPC), false)[0];
                    if (objrpc.IsServerBaseMethod)
                    {
                        if (objrpc.AlwaysHandleOnServer)
                        {
                            m_basePassthroughMethodSortList[m.Name] = m;
                        }
                        else
                        {
                            m_baseMethodSortList[m.Name] = m;
                        }
                    }
                    else
                    {
                        m_methodSortList[m.Name] = m;
                    }
                }
            }

            // IDs start at 1 and run on consecutively across the buckets in the order below. Each
            // bucket is walked in sorted name order, and the MethodID given in each attribute
            // plays no part. Example: OnClientUpdate gets a lower ID than OnServerUpdate, and both
            // come before OnGetNetworkActiveState, a base method without AlwaysHandleOnServer.
            int x = 1;

            //Order the Pass Through Methods to get the AlwaysHandleOnServer ones first
            foreach (var m in m_basePassthroughMethodSortList)
            {
                var x_m = m.Value;
                // Pass-through methods are recorded in their own table as well as in the general
                // one.
                m_RPCPassThroughMethodList[x] = x_m;
                m_RPCMethodList[x] = x_m;
                m_RPCMethodMap[m.Key] = x++;
            }

            //Order the Base Methods to get the PassThrought last
            foreach (var m in m_baseMethodSortList)
            {
                m_RPCMethodList[x] = m.Value;
                m_RPCMethodMap[m.Key] = x++;
            }

            //Order all the Remaining Methods
            foreach (var m in m_methodSortList)
            {
                m_RPCMethodList[x] = m.Value;
                m_RPCMethodMap[m.Key] = x++;
            }

            //Clean up!
            m_methodSortList.Clear();
            m_baseMethodSortList.Clear();
            m_basePassthroughMethodSortList.Clear();
        }

        protected override void SystemInitComplete()
        {
            print("BaseServerAbstractionLayer.SystemInitComplete");
            base.SystemInitComplete();

            // Server or standalone mode with no ServerIP hosts. With a ServerIP set, even server
            // mode connects as a client, and every other mode always connects as a client.
            if (PlayerManager.Mode == PlayerMode.server
                || PlayerManager.Mode == PlayerMode.standalone)
            {
                if (string.IsNullOrEmpty(ServerIP))
                {
                    InitServer();
                }
                else
                {
                    InitClient();
                }
            }
            else
            {
                InitClient();
            }

        }

        /// <summary>
        /// Counts payloads discarded because the incoming queue was full; nothing here resets it.
        /// </summary>
        public int CallsDropped { get; set; }

        protected override void SharedLateUpdate()
        {
            base.SharedLateUpdate();
            // Incoming RPCs run here on the main thread, once per frame after the update pass.
            HandleNetworkCalls();
        }

        /// <summary>
        /// Guards m_RawCallQueue between NetworkDataHandler, which enqueues, and
        /// HandleNetworkCalls, which dequeues.
        /// </summary>
        private static object NetworkCallLock = new object();
        private static Queue<ODD_RPCCall> m_CallQueue = new Queue<ODD_RPCCall>();
        private static Queue<byte[]> m_RawCallQueue = new Queue<byte[]>();

        protected override void Destroy()
        {
            // Announces the departure while the registries are still filled; after the clearing
            // below there would be nothing left to unregister.
            DisconnectLocalPlayerFromNetwork();

            //Clean up Network Stuff
            m_CallQueue?.Clear();

            RegisteredResetEvents?.Clear();
            ResetCallBacks?.Clear();

            m_RPCPassThroughMethodList?.Clear();
            m_RPCMethodList?.Clear();
            m_RPCMethodMap?.Clear();
            m_baseMethodSortList?.Clear();
            m_methodSortList?.Clear();

            // Static fields outlive the component, so each one is set back to its initial value
            // for a later instance.
            networkObjectCountOffset = 50;
            IsConnectedToServer = false;
            IsServerInitialized = false;
            IsLocalPlayerSyncd = false;
            IsServerInitComplete = false;

            LocalPlayerInfo = null;

            m_NetworkPlayerRegistry?.Clear();
            m_NetworkPlayerRegistry = null;

            m_NetworkTimeController = null;

            m_NetworkSpectatorRegistry?.Clear();
            m_NetworkSpectatorRegistry = null;

            m_NetworkTeamIndex = 0;
            m_localPlayerID = Guid.Empty;

            m_ODD_PlayerConnectQueue?.Clear();
            m_ODD_PlayerConnectQueue = null;

            OnServerInitializedEvent = null;
            OnServerConnectEvent = null;
            OnServerSyncCompleted = null;

            // Cleared before base.Destroy so IsAlive reports false from here on. The transport is
            // shut down last.
            m_Instance = null;
            base.Destroy();

            BasicContext.NetworkManager?.ShutDown();
            connectionRetries = 0;
        }

        #region Functions For Network Sync

        //For Networked Objects
        public static void NetUpdate(
            Guid objectID,
            byte[] packet,
            bool broadcast = true,
            IList<BaseODDPlayer> playerList = null,
            short team = -1)
        {
            // Server and peer push state outward. A plain client instead sends OnClientUpdate to
            // the server, which relays it when broadcast is true.
            if (IsServer || IsPeer)
            {
                try
                {
                    // Three fan-outs. With no list and a team of 0 or more, one targeted RPC goes
                    // to each registered player on that team. With no list and a negative team,
                    // the update goes to others. With a list, each listed player gets one,
                    // filtered by team when a team is given. Example: team 2 with list players on
                    // teams 1, 2 and 2 gives two sends.
                    if (playerList == null)
                    {
                        if (team >= 0)
                        {
                            foreach (var p in NetworkPlayerRegistry.Values)
                            {
                                if (p.networkBroker.basePlayer.CurrentTeam == team)
                                {
                                    var netPlayer = p.ODD_player;
                                    ODD_NetworkRPC(
                                        "OnServerUpdate",
                                        netPlayer.id.ToString(),
                                        objectID,
                                        LocalPlayerNetworkID,
                                        packet);
                                }
                            }
                        }
                        else
                        {
                            ODD_NetworkRPC("OnServerUpdate", ODD_RPCMode.others, objectID, LocalPlayerNetworkID, packet);
                        }
                    }
                    else
                    {
                        foreach (var p in playerList)
                        {
                            if (team >= 0 && p.CurrentTeam != team)
                            {
                                continue;
                            }
                            var netPlayer = p.PlayerInfo.ODD_player;
                            ODD_NetworkRPC(
                                "OnServerUpdate",
                                netPlayer.id.ToString(),
                                objectID,
                                LocalPlayerNetworkID,
                                packet);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            else if (IsClient)
            {
                ODD_NetworkRPC("OnClientUpdate", ODD_RPCMode.server, objectID, LocalPlayerNetworkID, packet, broadcast);
            }
        }

        /// <summary>
        /// Only queues the payload; the call itself runs later in HandleNetworkCalls.
        /// </summary>
        public static void NetworkDataHandler(string eventFilter, params object[] p)
        {
            // When the queue is full, the oldest payload is dropped and counted in CallsDropped,
            // so at most CallQueueMax payloads wait for the main thread.
            if (m_RawCallQueue.Count >= CallQueueMax)
            {
                lock (NetworkCallLock)
                {
                    m_RawCallQueue.Dequeue();
                }

                Instance.CallsDropped++;
            }

            lock (NetworkCallLock)
            {
                // Ably hands on the payload alone, Net the sender's id and then the payload.
                var bytes = p[p.Length - 1] as byte[];
                // Only byte arrays are queued; any other last argument is logged and discarded.
                if (bytes != null)
                {
                    m_RawCallQueue.Enqueue(bytes);
                }
                else
                {
                    Debug.LogWarning(
                        $"NetworkDataHandler Recieved event (size[{p?.Length}]): {eventFilter} - with bad data payload");
                }
            }
        }

        protected static void HandleNetworkCalls()
        {
            var counter = 0;

            // Sleeps one millisecond per payload and runs at most 200 calls per pass; the
            // remaining payloads wait for the next frame.
            while (m_RawCallQueue.Count > 0)
            {
                Thread.Sleep(1); //so we don't stall out Unity too much
                var me = default(byte[]);
                lock (NetworkCallLock)
                {
                    me = m_RawCallQueue.Dequeue();
                }
                using (var packet = new PacketSerializer(me))
                {
                    // Read as the sender field, which must come before the method ID; nothing
                    // further uses it.
                    var fromPlayer = packet.DeserializeInt();
                    var methodID = packet.DeserializeByte();
                    // Payloads naming an unknown method ID are skipped without counting toward the
                    // 200 limit.
                    if (!m_RPCMethodList.ContainsKey(methodID))
                    {
                        continue;
                    }

                    var fromTeam = packet.DeserializeByte();
                    // The server runs every call. Other nodes drop a call only when both the
                    // sender's team and the local team are non-zero and differ. Example: local
                    // team 2 drops a call from team 3 but keeps one from team 0.
                    if (!IsServer && fromTeam != 0
                                  && LocalPlayerTeam != 0
                                  && fromTeam != LocalPlayerTeam)
                    {
                        continue;
                    }

                    var myMethod = m_RPCMethodList[methodID];
                    // Handlers are static, so the method is invoked with a null target and the
                    // argument array decoded from the rest of the payload.
                    myMethod?.Invoke(null, packet.DeserializeToParameterArray());

                    if (++counter >= 200)
                    {
                        break; // guard against Network Spammers taking over the MainThread
                    }
                }
            }
        }

        #region Server Related Properties and Events

        public static ServerEventDelegate OnServerInitializedEvent { get; set; }
        public static ServerStatusDelegate OnServerConnectEvent { get; set; }
        public static ServerStatusDelegate OnServerSyncCompleted { get; set; }

        /// <summary>
        /// Asks every other node to activate its copy of the object under the given root path.
        /// </summary>
        public static void EnableProxyObject(Guid objectID, string rootPath)
        {
            ODD_NetworkRPC("OnEnableProxyObject", ODD_RPCMode.others, objectID, rootPath);
        }

        public static void DisableProxyObject(Guid objectID)
        {
            ODD_NetworkRPC("OnDisableProxyObject", ODD_RPCMode.others, objectID);
        }

        /// <summary>
        /// The server creates the object directly; any other role asks the server to do it.
        /// </summary>
        public static void CreateProxyObject(Guid objectID, string objectPath)
        {
            if (IsServer)
            {
                OnCreateProxyObject(objectID, objectPath);
            }
            else
            {
                ODD_NetworkRPC("OnCreateProxyObject", ODD_RPCMode.server, objectID, objectPath);
            }
        }

        /// <summary>
        /// The server removes the object itself; any other role sends the removal outward.
        /// </summary>
        public static void DestroyProxyObject(Guid objectID)
        {
            if (IsServer)
            {
                OnDestroyProxyObject(objectID);
            }
            else
            {
                ODD_NetworkRPC("OnDestroyProxyObject", ODD_RPCMode.others, objectID);
            }
        }

        #endregion

        #region Server RPC's

        /// <summary>
        /// Server side of GetNetworkActiveState. It replies to the requester alone with enable or
        /// disable, according to the object's activeInHierarchy. The node ID must be in NetObjects,
        /// since it is indexed without a check.
        /// </summary>
        [ODD_RPC(IsServerBaseMethod = true, MethodID = 1)]
        public static void OnGetNetworkActiveState(Guid nodeID, Guid requestingPlayer)
        {
            if (NetObjects[nodeID].gameObject.activeInHierarchy)
            {
                ODD_NetworkRPC("OnEnableProxyObject", requestingPlayer.ToString(), nodeID);
            }
            else
            {
                ODD_NetworkRPC("OnDisableProxyObject", requestingPlayer.ToString(), nodeID);
            }
        }

        /// <summary>
        /// First step of the join chain. It stores the node ID this player was given and registers
        /// with the server, sending mode, pose, local IP and team with fixed trailing values.
        /// Without a local player the handshake is dropped and LocalPlayerNetworkID stays unset.
        /// </summary>
        [ODD_RPC(IsServerBaseMethod = true, AlwaysHandleOnServer = true, MethodID = 2)]
        public static void OnSyncClientHandshake(Guid playerNodeID)
        {
            var myPlayer = PlayerManager.LocalPlayerBasePlayer;
            if (myPlayer == null)
            {
                return;
            }

            LocalPlayerNetworkID = playerNodeID;

            ODD_NetworkRPC(
                "RegisterPlayerNode",
                ODD_RPCMode.server,
                playerNodeID,
                (int)PlayerManager.Mode,
                myPlayer.transform.position,
                myPlayer.transform.rotation,
                LocalIP,
                SettingsManager.TeamNumber,
                0,
                0,
                "");
        }

        /// <summary>
        /// Moves a client through the sync chain one state at a time: RegisterPlayerNode leads to
        /// SyncNetworkPlayers, then SyncNetworkObjects, then InitNetworkPlayer. After
        /// InitNetworkPlayer, IsServerInitComplete is set and both events fire. Only clients react,
        /// and an unknown state is ignored.
        /// </summary>
        [ODD_RPC(IsServerBaseMethod = true, AlwaysHandleOnServer = true, MethodID = 3)]
        public static void OnServerSyncComplete(string syncState)
        {
            if (IsClient)
                if (syncState == "RegisterPlayerNode")
                {
                    IsLocalPlayerSyncd = true;
                    ODD_NetworkRPC("SyncNetworkPlayers", ODD_RPCMode.server, LocalPlayerNetworkID);
                }
                else if (syncState == "SyncNetworkPlayers")
                {
                    ODD_NetworkRPC("SyncNetworkObjects", ODD_RPCMode.server, LocalPlayerNetworkID);
                }
                else if (syncState == "SyncNetworkObjects")
                {
                    ODD_NetworkRPC(
                        "InitNetworkPlayer",
                        ODD_RPCMode.server,
                        LocalPlayerNetworkID,
                        LocalPlayerNetworkID,
                        LocalPlayerName ?? "",
                        LocalPlayerType ?? "",
                        LocalPlayerTeam);
                }
                else if (syncState == "InitNetworkPlayer")
                {
                    if (OnServerInitializedEvent != null)
                    {
                        OnServerInitializedEvent(null);
                    }
                    IsServerInitComplete = true;

                    if (OnServerSyncCompleted != null)
                    {
                        OnServerSyncCompleted(0);
                    }
                }
        }

        /// <summary>
        /// Server-only entry for client state. The server's own broker applies the packet first,
        /// then the same IDs and packet go to others as OnServerUpdate unless broadcast is false.
        /// </summary>
        [ODD_RPC(IsServerBaseMethod = true, AlwaysHandleOnServer = true, MethodID = 4)]
        public static void OnClientUpdate(
            Guid fromNodeID,
            Guid fromClientID,
            byte[] packet,
            bool broadcast = true)
        {
            if (!IsServer)
            {
                return;
            }
            var time = Time.time;

            if (NetObjects.ContainsKey(fromNodeID))
            {
                NetObjects[fromNodeID]?.OnServerUpdate(packet);
            }

            try
            {
                if (broadcast)
                {
                    ODD_NetworkRPC("OnServerUpdate", ODD_RPCMode.others, fromNodeID, fromClientID, packet);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Applies relayed state on clients only; a server receiving it does nothing.
        /// </summary>
        [ODD_RPC(IsServerBaseMethod = true, AlwaysHandleOnServer = true, MethodID = 5)]
        public static void OnServerUpdate(Guid fromNodeID, Guid fromClientID, byte[] packet)
        {
            // Updates are ignored until the join chain has finished, so synced objects are not
            // touched early.
            if (!IsServerInitComplete && true)
            {
                return;
            }

            //Can't Use "IsClient" because packets for Client could arrive before the Game Loads...
            //Unfortunately the Base Pre-Init Sequence doesn't participate in RPCs
            if (IsClient)
            {
                //Only bother if the packet isn't from me!
                if (fromNodeID != LocalPlayerNetworkID
                    && fromClientID != LocalPlayerNetworkID
                    && NetObjects.ContainsKey(fromNodeID))
                {
                    NetObjects[fromNodeID]?.OnServerUpdate(packet);
                }
            }
        }

        /// <summary>
        /// Removes a remote player everywhere it is held. The server closes its transport
        /// connection, the avatar object is destroyed, both registries drop the ID, and a local
        /// unRegisterPlayerNode event fires. The local ID is never removed this way.
        /// </summary>
        [ODD_RPC(IsServerBaseMethod = true, AlwaysHandleOnServer = true, MethodID = 7)]
        public static void unRegisterPlayerNode(Guid player)
        {
            if (player == LocalPlayerNetworkID)
            {
                return;
            }
            try
            {
                if (IsServer)
                {
                    BasicContext.NetworkManager.DisconnectClient(player);
                }

                Debug.Log($"Removing Player: {player}");

                if (NetObjects.ContainsKey(player))
                {
                    var go = NetObjects[player].gameObject;
                    NetObjects.Remove(player);
                    Destroy(go);
                }

                if (NetworkPlayerRegistry.ContainsKey(player))
                {
                    NetworkPlayerRegistry.Remove(player);
                }

                if (NetworkTeamPlayerRegistry.ContainsKey(player))
                {
                    NetworkTeamPlayerRegistry.Remove(player);
                }

                EventManager.BroadcastEvent("unRegisterPlayerNode", player);
            }
            catch (Exception)
            {
            }

            // The relay sits outside the try, so the server still tells others even when the local
            // cleanup threw.
            if (IsServer)
            {
                ODD_NetworkRPC("unRegisterPlayerNode", ODD_RPCMode.others, player);
            }
        }

        /// <summary>
        /// Server answer to the second sync step. It sends one targeted RegisterPlayerNode per
        /// known player, except the requester and entries with playerMode 3. Then it sends one per
        /// spectator, and finally the completion that moves the client on.
        /// </summary>
        [ODD_RPC(IsServerBaseMethod = true, AlwaysHandleOnServer = true, MethodID = 9)]
        public static void SyncNetworkPlayers(Guid requestingPlayer)
        {
            if (!IsServer)
            {
                return;
            }

            foreach (var p in NetworkPlayerRegistry)
            {
                var igonreP = p.Key;
                if (igonreP == requestingPlayer || p.Value.playerMode == 3)
                {
                    continue;
                }

                var rPlayerAddress = p.Value.ODD_player.ipAddress;
                var aGameObject = p.Value.playerGameObject;
                // Players go out with mode 0, while spectators below carry the spectator mode
                // value.
                var nodeDex = 0;
                var team = p.Value.teamNumber;
                var avatar = p.Value.avatarNumber;
                var item = p.Value.itemNumber;
                var characterList = p.Value.characterList;

                ODD_NetworkRPC(
                    "RegisterPlayerNode",
                    requestingPlayer.ToString(),
                    igonreP,
                    nodeDex,
                    aGameObject.transform.position,
                    aGameObject.transform.rotation,
                    rPlayerAddress,
                    team,
                    avatar,
                    item,
                    characterList);
            }


            foreach (var p in NetworkSpectatorRegistry)
            {
                // Each spectator's failure is caught on its own, so a bad entry does not stop the
                // rest. A spectator with no game object is sent at the origin with identity
                // rotation, team 0, and -1 for avatar and item.
                try
                {
                    var spectatorGuid = p.Key;
                    var rPlayerAddress = p.Value.ODD_player.ipAddress;
                    var characterList = p.Value.characterList;

                    var aGameObject = p.Value.playerGameObject;

                    var nodeDex = (int)PlayerMode.spectator;
                    Vector3 position = Vector3.zero;
                    Quaternion rotation = Quaternion.identity;

                    if (aGameObject != null)
                    {
                        position = aGameObject.transform.position;
                        rotation = aGameObject.transform.rotation;
                    }

                    ODD_NetworkRPC(
                        "RegisterPlayerNode",
                        requestingPlayer.ToString(),
                        spectatorGuid,
                        nodeDex,
                        position,
                        rotation,
                        rPlayerAddress,
                        0,
                        -1,
                        -1,
                        characterList);
                }
                catch (Exception)
                {
                }
            }

            ODD_NetworkRPC("OnServerSyncComplete", requestingPlayer.ToString(), "SyncNetworkPlayers");
        }

        /// <summary>
        /// Third sync step. The requester is told to enable each networked object under its root's
        /// name, and each broker gets ForceUpdate set before completion is reported.
        /// </summary>
        [ODD_RPC(IsServerBaseMethod = true, AlwaysHandleOnServer = true, MethodID = 10)]
        public static void SyncNetworkObjects(Guid requestingPlayer)
        {
            if (!IsServer)
            {
                return;
            }

            foreach (var n in NetObjects)
            {
                var id = n.Key;
                var broker = n.Value;
                var rootName = broker.transform.root.name;

                ODD_NetworkRPC("OnEnableProxyObject", requestingPlayer.ToString(), id, rootName);
                broker.ForceUpdate = 1;
            }

            ODD_NetworkRPC("OnServerSyncComplete", requestingPlayer.ToString(), "SyncNetworkObjects");
        }

        /// <summary>
        /// The server relays a reload to others. A client that did not start the reload broadcasts
        /// reloaddata locally and resets its object registry and offset, while the originator and
        /// the server keep their objects.
        /// </summary>
        [ODD_RPC(IsServerBaseMethod = true, AlwaysHandleOnServer = true, MethodID = 11)]
        public static void OnReloadData(int DataID, Guid FromNode)
        {
            if (IsServer)
            {
                ODD_NetworkRPC("OnReloadData", ODD_RPCMode.others, DataID, FromNode);
            }
            else if (FromNode != LocalPlayerNetworkID)
            {
                EventManager.BroadcastEvent("reloaddata", DataID);

                networkObjectCountOffset = 50;
                NetObjects.Clear();
            }
        }

        public static void ReloadData(int DataID)
        {
            // The server tells everyone else, a peer asks the server to relay, and a plain client
            // sends nothing.
            if (IsServer)
            {
                ODD_NetworkRPC("OnReloadData", ODD_RPCMode.others, DataID, LocalPlayerNetworkID);
            }
            else if (IsPeer)
            {
                ODD_NetworkRPC("OnReloadData", ODD_RPCMode.server, DataID, LocalPlayerNetworkID);
            }
        }

        [ODD_RPC(IsServerBaseMethod = true, AlwaysHandleOnServer = true, MethodID = 12)]
        public static void OnSetNetworkPlayerTeam(int TeamID, Guid FromNode)
        {
            // Every receiver records the team, and the server also relays it so all nodes end with
            // the same entry.
            NetworkTeamPlayerRegistry[FromNode] = TeamID;

            if (IsServer)
            {
                ODD_NetworkRPC("OnSetNetworkPlayerTeam", ODD_RPCMode.others, TeamID, FromNode);
            }
        }

        /// <summary>
        /// Updates every local copy of the team, then tells the server; the local team registry is
        /// not written here.
        /// </summary>
        public static void SetLocalPlayerTeam(int TeamID)
        {
            LocalPlayerTeam = TeamID;
            if (LocalPlayerInfo != null)
            {
                LocalPlayerInfo.teamNumber = TeamID;
            }

            SettingsManager.TeamNumber = TeamID;
            PlayerManager.LocalPlayerBasePlayer.CurrentTeam = (short)TeamID;

            ODD_NetworkRPC("OnSetNetworkPlayerTeam", ODD_RPCMode.server, TeamID, LocalPlayerNetworkID);
        }

        /// <summary>
        /// Local only: writes the registry entry without any network message.
        /// </summary>
        public static void SetNetworkPlayerTeam(int TeamID, Guid networkPlayerID)
        {
            NetworkTeamPlayerRegistry[networkPlayerID] = TeamID;
        }

        [ODD_RPC(IsServerBaseMethod = true, MethodID = 13)]
        public static void setObjectActive(Guid objectID, bool active)
        {
            // Unknown IDs are ignored.
            if (NetObjects.ContainsKey(objectID))
            {
                NetObjects[objectID].gameObject.SetActive(active);
            }
        }

        [ODD_RPC(IsServerBaseMethod = true, MethodID = 14)]
        public static void ResetServerState()
        {
            // The server forwards the reset before running it itself; other nodes only run it
            // locally.
            if (IsServer)
            {
                ODD_NetworkRPC("ResetServerState", ODD_RPCMode.others);
            }
            DispatchResetAllEvent();
        }

        [ODD_RPC(IsServerBaseMethod = true, MethodID = 15)]
        public static void ResetServerStateLevel(int level, bool capturePrevious = true)
        {
            if (IsServer)
            {
                ODD_NetworkRPC("ResetServerStateLevel", ODD_RPCMode.others, level, capturePrevious);
            }
            DispatchResetLevelEvent(level, capturePrevious);
        }

        /// <summary>
        /// Created lazily and set back to null on Destroy.
        /// </summary>
        private static Queue<ODD_NetworkPlayer> m_ODD_PlayerConnectQueue;

        public static Queue<ODD_NetworkPlayer> ODD_PlayerConnectQueue
        {
            get
            {
                if (m_ODD_PlayerConnectQueue == null)
                {
                    m_ODD_PlayerConnectQueue = new Queue<ODD_NetworkPlayer>();
                }
                return m_ODD_PlayerConnectQueue;
            }
        }

        #endregion

        /// <summary>
        /// Transport callback for an announced player, with parameters read by position: ID,
        /// address, port, position, rotation. Announcements from this client or from an already
        /// registered ID are ignored. That same check keeps the reply sent below from causing a
        /// second registration.
        /// </summary>
        public static void ODD_PlayerConnected(string eventFilter, params object[] p)
        {
            var id = Instance.Messenger.ParseParam<Guid>(p, 0);
            var mID = id == BasicContext.LocalClientID;
            Debug.Log($"<color=green>Received Player Connected for Client: {id}</color>");
            Debug.Log(
                $"<color=teal>{ODD_EventManager.EventHandlerDelegates} Registered Event Delegates - After Load ME</color>");
            Debug.Log($"<color=teal>{ODD_EventManager.EventHandlersCount} Registered Event Handlers - After Load ME</color>");

            if (!mID && !NetworkPlayerRegistry.ContainsKey(id))
            {
                Debug.Log($"<color=green>Attempting Registration for Network Client: {id}</color>");

                var ipAddress = Instance.Messenger.ParseParam<string>(p, 1);
                var port = Instance.Messenger.ParseParam<int>(p, 2);

                var position = Instance.Messenger.ParseParam<Vector3>(p, 3);
                var rotation = Instance.Messenger.ParseParam<Quaternion>(p, 4);

                // The newcomer is created as a peer player at the announced pose and stored under
                // its ID.
                var customPlayer = BasicContext.PlayerManager.CreateNetworkPlayer(false, PlayerMode.peer, position,
                    rotation);

                var pInfo = PlayerManager.ConfigureBaseClientNode(
                    false,
                    (int)PlayerMode.peer,
                    0,
                    new ODD_NetworkPlayer(id, ipAddress, port),
                    customPlayer);

                NetworkPlayerRegistry[id] = pInfo;

                Debug.Log($"<color=green>Successfully Registered Network Client: {id}</color>");

                var localPlayer = BasicContext.PlayerManager.LocalPlayerBasePlayer;

                // Answers with the local player's announcement in the same parameter order this
                // handler parses, so the newcomer can register this client in turn.
                Instance.Messenger.SendNetworkMessage(
                    "NetworkPlayerConnected",
                    "",
                    BasicContext.LocalClientID,
                    BasicContext.SettingsManager.ServerIpAddress,
                    BasicContext.SettingsManager.ServerPort,
                    localPlayer.gameObject.transform.position,
                    localPlayer.gameObject.transform.rotation);
            }
        }

        public static void ODD_ServerInitialized(string eventFilter, params object[] p)
        {
            // Marks hosting as ready, creates the TimeController on first access, fires the
            // initialized event, and finally announces the local player.
            IsServerInitialized = true;
            var netTime = NetworkTimeController;
            if (OnServerInitializedEvent != null)
            {
                OnServerInitializedEvent(null);
            }

            //We may have been initialized via the command line
            var options = Environment.GetCommandLineArgs();
            if (options.Length > 1)
            {
                foreach (string o in options)
                {
                    var hitem = o.ToLower().Split('=');
                    if (hitem.Length <= 1)
                    {
                        continue;
                    }
                }
            }

            var localPlayer = BasicContext.PlayerManager.LocalPlayerBasePlayer;

            Instance.Messenger.SendInitNetworkMessage(
                "NetworkPlayerConnected",
                "",
                BasicContext.LocalClientID,
                BasicContext.SettingsManager.ServerIpAddress,
                BasicContext.SettingsManager.ServerPort,
                localPlayer.gameObject.transform.position,
                localPlayer.gameObject.transform.rotation);
        }

        private static object clientConnectLock = new object();
        /// <summary>
        /// Remaining reconnect attempts. ODD_FailedToConnect decrements it, and it is set to 0 on a
        /// successful connection, on reconnect and on Destroy.
        /// </summary>
        private static int connectionRetries = 0;

        public static void ReEstablishConnectionToServer()
        {
            // Resets the retry counter before reconnecting; InitClient still does nothing while a
            // connection is flagged.
            connectionRetries = 0;
            InitClient();
        }

        public static void GetNetworkActiveState(Guid nodeID)
        {
            ODD_NetworkRPC("OnGetNetworkActiveState", ODD_RPCMode.server, nodeID, LocalPlayerNetworkID);
        }

        public static void ODD_ConnectedToServer(string eventFilter, params object[] p)
        {
            // Status 0 means success; any other value is a failure whose message is read from the
            // second parameter.
            var status = Instance.Messenger.ParseParam<int>(p, 0);
            if (status == 0)
            {
                Debug.Log($"<b><color=green>ODD_ConnectedToServer: Success</color></b>");

                connectionRetries = 0;
                IsConnectedToServer = true;
                Instance.ConnectedToServer = true;

                // A peer is marked initialized at once, so OnServerUpdate accepts its packets
                // without waiting for the sync chain.
                if (IsPeer)
                {
                    IsServerInitComplete = true;
                    // A peer is known to the others by the id it announces itself with.
                    LocalPlayerNetworkID = BasicContext.LocalClientID;
                }

                if (OnServerConnectEvent != null)
                {
                    OnServerConnectEvent(status);
                }

                var localPlayer = BasicContext.PlayerManager.LocalPlayerBasePlayer;

                // Announces the local player with the parameter layout that ODD_PlayerConnected
                // reads.
                Instance.Messenger.SendInitNetworkMessage(
                    "NetworkPlayerConnected",
                    "",
                    BasicContext.LocalClientID,
                    BasicContext.SettingsManager.ServerIpAddress,
                    BasicContext.SettingsManager.ServerPort,
                    localPlayer.gameObject.transform.position,
                    localPlayer.gameObject.transform.rotation
                    );
            }
            else
            {
                ODD_FailedToConnect(Instance.Messenger.ParseParam<string>(p, 1));
            }
        }

        public static void ODD_FailedToConnect(string error)
        {
            Debug.Log("ODD_FailedToConnect : " + error);
            // The counter is decremented before the test, so a count of n allows n - 1 retries,
            // each after a 100 ms pause. Example: 3 gives two retries, while 0, the value every
            // reset here leaves, gives up on the first failure.
            if (--connectionRetries > 0)
            {
                Thread.Sleep(100); //give time for other stuff to finish up...
                InitClient();
                return;
            }
            // On giving up, both events get status 100. ServerIP is cleared so that a later
            // SystemInitComplete in server or standalone mode hosts instead of reconnecting.
            if (OnServerConnectEvent != null)
            {
                OnServerConnectEvent(100);
            }

            if (OnServerSyncCompleted != null)
            {
                OnServerSyncCompleted(100);
            }
            ServerIP = "";
            IsServerInitialized = false;
            Instance.ConnectedToServer = false;
        }

        //This Fires First when either the Client or Host Disconnects
        public static void ODD_DisconnectedFromServer(string eventFilter, params object[] p)
        {
            IsConnectedToServer = false;
            Instance.ConnectedToServer = false;
            // An empty player ID ends handling once the flags are cleared. Otherwise, a second
            // parameter other than 1 triggers a reconnect.
            var disPlayer = Instance.Messenger.ParseParam<Guid>(p, 0);

            Debug.Log("<color=green>Received Player Dis-Connected for Local Client</color>");
            Debug.Log(
                $"<color=teal>{ODD_EventManager.EventHandlerDelegates} Registered Event Delegates - After Exit ME</color>");
            Debug.Log(
                $"<color=teal>{ODD_EventManager.EventHandlersCount} Registered Event Handlers - After Exit ME</color>");

            if (disPlayer != Guid.Empty)
            {
                //this is not a local disconnect
                //as in the playerID item is empty
                if (Instance.Messenger.ParseParam<int>(p, 1) != 1)
                {
                    //Only try to re-establish the connection
                    ReEstablishConnectionToServer();
                }
            }
        }

        #endregion

        #region Client Proxy Objects RPC
        /// <summary>
        /// Missing IDs are instantiated from a prefab found by the object name with the clone
        /// suffix removed and the rest trimmed; for example, 'Crate(Clone) ' becomes 'Crate'. On
        /// clients the new broker takes the given ID so later updates find it. A server relays only
        /// when the ID is already registered.
        /// </summary>
        [ODD_RPC(IsServerBaseMethod = true, MethodID = 16)]
        public static void OnCreateProxyObject(Guid nodeIDToEnable, string objectPath)
        {
            if (!NetObjects.ContainsKey(nodeIDToEnable))
            {
                string newPath = PrefabManager.GetPrefabPath(objectPath.Replace("(Clone)", "").Trim());

                var obj = Resources.Load(newPath, typeof(GameObject));
                if (obj != null)
                {
                    var objtoenable = (Instantiate(obj) as GameObject);
                    if (objtoenable != null)
                    {
                        objtoenable.SetActive(true);
                        var t = objtoenable.GetComponent<BaseNetworkBroker>();
                        if (IsClient)
                        {
                            t.objectID = nodeIDToEnable;
                        }
                    }
                }
            }
            else if (IsServer)
            {
                ODD_NetworkRPC("OnCreateProxyObject", ODD_RPCMode.others, nodeIDToEnable, objectPath);
            }
        }


        /// <summary>
        /// Sets a registered object active. The null checks cover a broker whose object has already
        /// been destroyed.
        /// </summary>
        [ODD_RPC(IsServerBaseMethod = true, MethodID = 17)]
        public static void OnEnableProxyObject(Guid nodeIDToEnable, string rootPath)
        {
            if (!NetObjects.ContainsKey(nodeIDToEnable))
            {
                return; // objects are created during the sync phase...
            }
            {
                var t = NetObjects[nodeIDToEnable];
                if (t != null && t.gameObject != null)
                {
                    t.gameObject.SetActive(true);
                }
            }
        }

        [ODD_RPC(IsServerBaseMethod = true, MethodID = 18)]
        public static void OnDisableProxyObject(Guid nodeIDToDisable)
        {
            if (!NetObjects.ContainsKey(nodeIDToDisable))
            {
                return;
            }
            {
                var t = NetObjects[nodeIDToDisable];
                if (t != null && t.gameObject != null)
                {
                    t.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// The server keeps objects with interactive or server authority, returning before both
        /// removal and relay. Otherwise the object is unregistered and destroyed, and the server
        /// relays the request even for unknown IDs.
        /// </summary>
        [ODD_RPC(IsServerBaseMethod = true, MethodID = 19)]
        public static void OnDestroyProxyObject(Guid nodeID)
        {
            if (NetObjects.ContainsKey(nodeID))
            {
                var t = NetObjects[nodeID];

                if (IsServer
                    && (t.authorityContext == AuthorityContext.interactive
                        || t.authorityContext == AuthorityContext.server))
                {
                    return;
                }

                if (t != null && t.gameObject != null)
                {
                    NetObjects.Remove(nodeID);
                    Destroy(t.gameObject);
                }
            }

            if (IsServer)
            {
                ODD_NetworkRPC("OnDestroyProxyObject", ODD_RPCMode.others, nodeID);
            }
        }

        /// <summary>
        /// Receiver side of DoDispatchNetworkMessage: unpacks the nested parameter bytes and
        /// delivers the event locally through the messenger.
        /// </summary>
        [ODD_RPC(IsServerBaseMethod = true, MethodID = 20)]
        public static void OnDispatchNetworkMessage(string eventName, string eventType, string eventSender,
            byte[] eventParams)
        {
            using (var packet = new PacketSerializer(eventParams))
            {
                Instance.Messenger.SendMessage(eventName, eventType, eventSender, packet.DeserializeToParameterArray());
            }
        }

        public static void DispatchInitNetworkMessage(string eventName, string eventType, string eventSender,
            params object[] eventParams)
        {
            // Init messages go out whenever connected, even with nobody else registered; when not
            // connected they stay local.
            if (IsConnectedToServer)
            {
                Debug.Log(
                    $"<color=green>Send Init Network Message: {eventName} : {eventType} : {eventSender}</color>");
                DoDispatchNetworkMessage(true, eventName, eventType, eventSender, eventParams);
            }
            else
            {
                BasicContext.EventManager.BroadcastEvent(eventName, eventType, eventSender, eventParams);
            }
        }

        public static void DispatchNetworkMessage(string eventName, string eventType, string eventSender,
            params object[] eventParams)
        {
            // When an event goes over the network it is not also broadcast locally here; the local
            // broadcast happens only on the offline or solo path.
            if (IsConnectedToServer && MoreThanMeOnNetwork)
            {
                DoDispatchNetworkMessage(false, eventName, eventType, eventSender, eventParams);
            }
            else
            {
                BasicContext.EventManager.BroadcastEvent(eventName, eventType, eventSender, eventParams);
            }
        }

        //This one Broadcasts to the Local Host First
        public static void DispatchNetworkMessageImmediate(string eventName, string eventType, string eventSender,
            params object[] eventParams)
        {
            // Local listeners always run first and synchronously; the network copy follows only
            // when others are present.
            BasicContext.EventManager.BroadcastEventImmediate(eventName, eventType, eventSender, eventParams);
            if (IsConnectedToServer && MoreThanMeOnNetwork)
            {
                DoDispatchNetworkMessage(false, eventName, eventType, eventSender, eventParams);
            }
        }

        protected static void DoDispatchNetworkMessage(bool isInit, string eventName, string eventType,
            string eventSender, params object[] eventParams)
        {
            using (var packet = new PacketSerializer())
            {
                // Event parameters are packed into their own byte array, a count byte followed by
                // typed values, and sent as a single argument. This limits an event to at most 255
                // parameters.
                packet.Serialize((byte)eventParams.Length);
                foreach (var param in eventParams)
                {
                    packet.SerializeWithTypeIndex(param);
                }

                if (isInit)
                {
                    ODD_InitNetworkRPC("OnDispatchNetworkMessage", "", eventName, eventType, eventSender,
                        packet.GetBytes(false));
                }
                else
                {
                    ODD_NetworkRPC("OnDispatchNetworkMessage", "", eventName, eventType, eventSender,
                        packet.GetBytes(false));
                }
            }
        }
        #endregion
        private static ulong m_GeneratedObjectIDCounter = 0;

        private static Guid GenerateObjectID()
        {
            return Guid.Empty;
        }
        #endregion
    }
}
