/*
 * Holds one player's details as settable properties with no logic of its own: identity and
 * connection strings, the network and scene objects tied to that player, and numeric mode, team,
 * avatar and item values.
 */
using DraraVel.Network;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace DraraVel
{
    public class PlayerInfo
    {
        public string playerIP { get; set; }
        public string playerName { get; set; }
        public string playerType { get; set; }
        public ODD_NetworkPlayer ODD_player { get; set; }
        public GameObject playerGameObject { get; set; }
        public BaseODDPlayer playerBasePlayer { get; set; }
        public BaseNetworkBroker networkBroker { get; set; }
        public int playerMode { get; set; }
        public string levelState { get; set; }
        public bool clientReconnecting { get; set; }
        public int teamNumber { get; set; }
        public int avatarNumber { get; set; }
        public int itemNumber { get; set; }
        /// <summary>
        /// One string rather than a collection, so any list inside it is encoded by whoever sets
        /// it.
        /// </summary>
        public string characterList { get; set; }
    }
}
