using System;
using UnityEngine;
using DraraVel.Eventing;
using DraraVel.L10N;
using DraraVel.Management;
using DraraVel.Network;
using DraraVel.Threading;

namespace DraraVel.Context
{
    /// <summary>
    /// The context behaviour that brings the framework up: on Awake it registers the settings, player,
    /// prefab and network managers, lets a subclass add its own (InitializeCustomModules), finalizes
    /// them and marks the context initialized. It survives scene loads, updates the managers every
    /// frame (which delivers queued messages) and clears them when destroyed.
    /// </summary>
    public class BasicContext : ODD_Behaviour
    {
        public static BasicContext ContextInstance { get; private set; }
        public static bool Initialized { get; private set; }

        public static readonly Guid LocalClientID = Guid.NewGuid();
        public static string LocalClientIDString => LocalClientID.ToString();

        [Header("Editor Settings")]
        public static PlayerMode EditorPlayerMode = PlayerMode.peer;
        public static string EditorServerIP = "";
        public static string EditorPassword = "";
        public static string EditorPlayerPrefab = "";

        public string serverIP = "";
        public string password = "";

        private static ODD_Messenger m_ContextMessenger;
        private static ODD_Messenger ContextMessenger => m_ContextMessenger ??= new ODD_Messenger();

        public static I_ODD_EventManager EventManager => ODD_Manager.getManager<I_ODD_EventManager>();
        public static I_ODD_NetworkManager NetworkManager => ODD_Manager.getManager<I_ODD_NetworkManager>();
        public static I_ODD_ThreadManager ThreadManager => ODD_Manager.getManager<I_ODD_ThreadManager>();
        public static I_ODD_PlayerManager PlayerManager => ODD_Manager.getManager<I_ODD_PlayerManager>();
        public static I_ODD_SettingsManager SettingsManager => ODD_Manager.getManager<I_ODD_SettingsManager>();

        protected override void SharedInit()
        {
            base.SharedInit();
            Init();
        }

        public virtual void Init()
        {
            ContextInstance = this;
            DontDestroyOnLoad(gameObject);

            ODD_ManagerBase<I_ODD_SettingsManager>.Register<ODD_SettingsManager>(false);
            ODD_ManagerBase<I_ODD_PlayerManager>.Register<ODD_PlayerManager>(false);
            ODD_ManagerBase<I_ODD_PrefabManager>.Register<ODD_PrefabManager>(false);
            ODD_ManagerBase<I_ODD_NetworkManager>.Register<Net>(false);
            // The managers otherwise made on first request come up now, so that no request made
            // during an update changes the registry while it is being walked.
            ODD_Manager.getManager<I_ODD_EventManager>();
            ODD_Manager.getManager<I_ODD_L10NManager>();
            ODD_Manager.getManager<I_ODD_ThreadManager>();

            InitializeCustomModules();
            ODD_Manager.FinalizeManagers();

            Initialized = true;
        }

        /// <summary>
        /// Registers the managers of a subclass, after the framework's own and before they are finalized.
        /// </summary>
        protected virtual void InitializeCustomModules() { }

        protected override void SharedUpdate()
        {
            base.SharedUpdate();
            ODD_Manager.UpdateManagers();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (ContextInstance == this)
            {
                ODD_Manager.ClearManagers();
                ContextInstance = null;
                Initialized = false;
            }
        }

        public static bool IsMessageSenderMe(string sender)
        {
            return sender == LocalClientIDString;
        }

        /// <summary>
        /// Joins the floor's realtime session: the floor id names the channel.
        /// </summary>
        public static void ConnectToNetwork(string floorUuid, string userId)
        {
            BaseServerAbstractionLayer.LocalPlayerName = userId;
            BaseServerAbstractionLayer.Configure(floorUuid);
        }

        public static void DisConnectFromNetwork()
        {
            if (BaseServerAbstractionLayer.IsAlive)
            {
                BaseServerAbstractionLayer.DisconnectLocalPlayerFromNetwork();
            }
        }

        public static void AddMessageListener(ODD_EventManager.ManagedEventDelegate a, string messageName, string messageType = "", string messageSender = "")
        {
            ContextMessenger.AddMessageListener(a, messageName, messageType, messageSender);
        }

        public static void SendMessage(string eventName, params object[] p)
        {
            ContextMessenger.SendMessage(eventName, p);
        }

        public static void SendMessage(string eventName, string eventType = "", params object[] p)
        {
            ContextMessenger.SendMessage(eventName, eventType, p);
        }

        public static void SendMessage(string eventName, string eventType = "", string eventSender = "", params object[] p)
        {
            ContextMessenger.SendMessage(eventName, eventType, eventSender, p);
        }

        public static bool SendMessageImmediate(string eventName, params object[] p)
        {
            return ContextMessenger.SendMessageImmediate(eventName, p);
        }

        public static bool SendMessageImmediate(string eventName, string eventType = "", params object[] p)
        {
            return ContextMessenger.SendMessageImmediate(eventName, eventType, p);
        }

        public static bool SendMessageImmediate(string eventName, string eventType = "", string eventSender = "", params object[] p)
        {
            return ContextMessenger.SendMessageImmediate(eventName, eventType, eventSender, p);
        }
    }
}
