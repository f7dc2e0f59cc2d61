/*
 * Interfaces for the framework's settings, player, prefab and network managers, plus the
 * PlayerMode enum. Players are created and configured through I_ODD_PlayerManager, and the network
 * manager reports connection, data, disconnection and player-connection events through the event
 * manager's delegate type.
 */
using System;
using UnityEngine;
using DraraVel.Network;
using ODD_Eventing = DraraVel.Eventing;

namespace DraraVel.Management
{
    /// <summary>
    /// The mode the local player runs in; the settings file names it ("Mode": "peer").
    /// </summary>
    public enum PlayerMode
    {
        /// <summary>
        /// Values are implicit, 0 for standalone through 4 for spectator, so reordering members
        /// renumbers them.
        /// </summary>
        standalone,
        server,
        client,
        peer,
        spectator
    }

    public interface I_ODD_SettingsManager
    {
        T GetSetting<T>(string settingName);
        /// <summary>
        /// Unlike GetSetting, this one takes the value to fall back on.
        /// </summary>
        T GetSettingOrDefault<T>(string settingName, T def);
        string ServerIpAddress { get; set; }
        int ServerPort { get; set; }
        string ServerPassword { get; set; }
        int TeamNumber { get; set; }
    }

    public interface I_ODD_PlayerManager
    {
        PlayerMode Mode { get; }
        BaseODDPlayer LocalPlayerBasePlayer { get; set; }
        BaseODDPlayer CreateNetworkPlayer(bool isLocalPlayer, PlayerMode pMode, Vector3 pos, Quaternion rot, string characterList = "", int characterIndex = 0);
        /// <summary>
        /// playerMode is an int here, while CreateNetworkPlayer takes a PlayerMode.
        /// </summary>
        PlayerInfo ConfigureBaseClientNode(bool isLocalClient, int playerMode, int teamNumber, ODD_NetworkPlayer clientNode, BaseODDPlayer netClient);
    }

    public interface I_ODD_PrefabManager
    {
        string GetPrefabPath(string prefabName);
        GameObject GetPrefab(string p);
        GameObject GetPrefab(int p);
    }

    public interface I_ODD_NetworkManager
    {
        /// <summary>
        /// Events come back through four event-manager handlers; left out, commID, ip and password
        /// are empty and port is 35000.
        /// </summary>
        bool InitializeClient(ODD_Eventing.ODD_EventManager.ManagedEventDelegate connectCallback,
            ODD_Eventing.ODD_EventManager.ManagedEventDelegate dataCallback, ODD_Eventing.ODD_EventManager.ManagedEventDelegate disconnectCallback,
            ODD_Eventing.ODD_EventManager.ManagedEventDelegate playerConnectCallback, string commID = "", string ip = "", int port = 35000, string password = "");
        bool CheckClientConnectionActive(Guid clientID);
        void DisconnectClient(Guid clientID);
        void ClientDisconnect();
        /// <summary>
        /// target may be left empty here, but NetSendImmediate requires one.
        /// </summary>
        void NetSend(byte[] data, String target = "");
        void NetSendImmediate(byte[] data, String target);
        void ShutDown();
    }
}
