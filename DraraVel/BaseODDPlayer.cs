/*
 * Represents a networked player as a Unity component, either the local client or a remote one.
 * CreateOddPlayer builds a new GameObject, attaches this component, activates it, calls
 * InitializePlayer and then parents it under the shared BasicContext instance. InitializePlayer
 * sets the inherited authority context and the player-object flag from a single local-or-remote
 * choice, so the two always agree. Team checks go through the player manager, which is fetched
 * from ODD_Manager on first use and then cached.
 */
using UnityEngine;
using DraraVel.Network;
using DraraVel.Management;
using DraraVel.Context;
using System;

namespace DraraVel
{
    [AddComponentMenu("ODD/Server Abstraction Layer/Character/Base Network Player")]
    public class BaseODDPlayer : NET_OBJ<BaseODDPlayer>
    {

        private Vector3 OldOffset = Vector3.zero;
        private Vector3 NewOffset = Vector3.zero;

        public bool IsLocalPlayer;
        public Vector3 CurrentAbsolutePosition { get; set; }
        public Vector3 CurrentVirtualPosition { get; set; }
        public Quaternion CurrentRotation { get; set; }
        public short CurrentTeam { get; set; }

        /// <summary>
        /// True when this player's CurrentTeam equals the local player's team, as read from the
        /// player manager, so the local player always counts as being on its own team.
        /// </summary>
        public bool IsOnLocalPlayersTeam => PlayerManager.LocalPlayerBasePlayer.CurrentTeam == CurrentTeam;

        public GameObject[] PlayerModeTypes;

        private BaseNetworkBroker m_ThePlayerObjectBrokerCache;
        public float LastNetworkPing;
        //Average network latency for this client
        public float NetworkLatency;

        /// <summary>
        /// Uses the root of the object's hierarchy, so any child object of a player counts; returns
        /// false when that root has no BaseODDPlayer.
        /// </summary>
        public static bool IsLocalPlayerContext( GameObject o ) {
            BaseODDPlayer P = o.transform.root.GetComponent<BaseODDPlayer>();
            return (P != null && P.IsLocalPlayer);
        }

        public bool transitioning {
            get;
            set;
        }

        public PlayerMode playerMode {
            get;
            set;
        }

        public BaseNetworkBroker ThePlayerObjectBroker => NOB;

        public PlayerInfo PlayerInfo { get; set; }

        public float PlayerHeight { get; set; }
        public float PlayerWidth { get; set; }

        private I_ODD_PlayerManager m_PlayerManager;
        private I_ODD_PlayerManager PlayerManager {
			get {
                // Caches the result of the first lookup; a null result is looked up again on the
                // next access.
                if (m_PlayerManager == null) {
                    m_PlayerManager = ODD_Manager.getManager<I_ODD_PlayerManager>();  
                }

                return m_PlayerManager;
            }
		}

        public void InitializePlayer( bool isLocalPlayer, PlayerMode pMode, Vector3 pos, Quaternion rot, string characterList = "", int characterIndex = 0 )
        {

            authorityContext = (isLocalPlayer ? AuthorityContext.Local : AuthorityContext.Networked);
            this.IsLocalPlayer = isPlayerObject = isLocalPlayer;
            this.playerMode = pMode;

        }
		
        /// <summary>
        /// Virtual so subclasses can react to an offset change; this base version only records the
        /// old and new offsets.
        /// </summary>
        protected virtual void OffsetTransform(Vector3 oldOffset, Vector3 newOffset, float oldRotation, float newRotation) {
			OldOffset = oldOffset;
			NewOffset = newOffset;
        }

        public void setPlayerConfig()
        {

            if( ThePlayerObjectBroker == null ) {
                return;
            }

        }

        public static BaseODDPlayer CreateOddPlayer( bool isLocalPlayer, PlayerMode pMode ) {
            //Create Players new Object
            GameObject go = new GameObject((isLocalPlayer? "LocalClient" : "NetworkClient"));
            BaseODDPlayer op = go.AddComponent<BaseODDPlayer>();

            if (op != null)
            {   
                op.gameObject.SetActive(true);

                // The new player starts at the origin with no rotation, before it is placed under
                // the context object.
                op.InitializePlayer(isLocalPlayer, pMode, Vector3.zero, Quaternion.identity, "", 0);

                //Since we're "Unity3d Regular Client" . . .
                //. . . I don't want to make this a part of an ODD Control mechanism, as this is incode per a Regular Client.
                go.transform.parent = BasicContext.ContextInstance.transform;
            }

            return op;
        }

	}
}
