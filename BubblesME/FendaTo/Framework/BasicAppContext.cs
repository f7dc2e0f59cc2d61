/*
 * App context that registers the Ably network manager as a custom module and publishes itself, and
 * an optional popup database, as singletons. While a floor is loaded, it sends a "SaveAllNodes"
 * message each time DataSyncTimeRange seconds have accumulated.
 */
using Bubbles_ME;
using DraraVel.Context;
using DraraVel.Management;
using DraraVel.Networking;
using System;
using UnityEngine;

namespace FendaTo.Framework
{
    public class BasicAppContext : BasicContext
    {
        [SerializeField]
        private PopupManager PopupDB;

        [SerializeField]
        private int NetworkCallsDropped = 0;

        public float DataSyncTimeRange = 10f;
        public float DataSyncTime = 0;

        public static BasicAppContext Instance;

        protected override void SharedUpdate()
        {
            base.SharedUpdate();

            if (FloorManager.FloorLoadedAndReady)
            {
                // The timer only advances while the floor is ready, so it pauses instead of
                // resetting otherwise. Once the total exceeds DataSyncTimeRange, the message goes
                // out and counting restarts from zero.
                DataSyncTime += Time.deltaTime;

                if (DataSyncTime > DataSyncTimeRange)
                {
                    DataSyncTime = 0;
                    Messenger.SendMessage("SaveAllNodes");
                }
            }
        }

        protected override void InitializeCustomModules()
        {
            base.InitializeCustomModules();
            ODD_ManagerBase<I_ODD_NetworkManager>.Register<ODD_AblyNetworkManager>(true);
        }

        public override void Init()
        {
            base.Init();
            Instance = this;

            if (PopupDB != null)
            {
                // PopupManager's setter ignores this value if an instance already exists.
                PopupManager.Instance = PopupDB;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        public void ConsumeExternalEvent()
        {
            EventManager.BroadcastEvent("Name", "Type", "Sender");
        }

        public void BroadcastExternalMessage()
        {
        }
    }
}
