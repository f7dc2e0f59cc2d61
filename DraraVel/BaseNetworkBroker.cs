using UnityEngine;
using System;
using System.Collections.Generic;
using DraraVel.Network;
using static DraraVel.Network.NetUtility;

namespace DraraVel
{
	public class BaseNetworkBroker : MonoBehaviour
	{
		private BaseODDPlayer 	m_BasePlayer;
		public BaseODDPlayer basePlayer
		{
			get
			{
				if (m_BasePlayer == null && transform != null)
				{
					m_BasePlayer = transform.root.GetComponent<BaseODDPlayer>();
				}
				return m_BasePlayer;
			}
			set
			{
				m_BasePlayer = value;
			}
		}

		private string m_ObjectNAme = "";

		private PacketSerializer inPacketSerializer = new PacketSerializer();

		private IDictionary< Guid, ServerEventDelegate > m_UpdateHandlers = new Dictionary< Guid, ServerEventDelegate >();

		public Guid objectID = Guid.Empty;

		public Behaviour[] ServerDisabledBehaviours { get; set; }
		public GameObject[] ServerDisabledObjects { get; set; }

		public AuthorityContext authorityContext { get; set; }
		//indicates if this is a proxy character or an actual player
		public bool isProxyObject { get; set; }
		//indicates if this is a player avatar object
		public bool isPlayerObject { get; set; }

		public Guid playerOwner { get; set; }

		//this forces this object to update severside next update. Should only be used if needed to be updated ASAP due to an event or something
		public int ForceUpdate { get; set; }

		//this is the objects unique name. Serialized scene objects will default to the serialized instance id
		public string objectName
		{
			get
			{
				// The name is built once and cached. An empty string means not yet computed, and
				// SetObjectID replaces it with the id string.
				if (m_ObjectNAme == "")
				{
					Transform parLoop = gameObject.transform;
					m_ObjectNAme += gameObject.transform.root.name + "_";
					while(parLoop != gameObject.transform.root)
					{
						m_ObjectNAme += parLoop.name + "_";
						parLoop = parLoop.parent;
					}
				}
				return m_ObjectNAme;
			}
			set
			{
				m_ObjectNAme = value;
			}
		}

		private INetworkVOXController 	m_NetworkVOXController;
		public INetworkVOXController	networkVOXController
		{
			get
			{
				if (m_NetworkVOXController == null)
				{
					m_NetworkVOXController = gameObject.GetComponent< NetworkVOXController >();
					if (m_NetworkVOXController == null)
					{
						m_NetworkVOXController = gameObject.AddComponent< NetworkVOXController >();
					}

					if (m_NetworkVOXController != null)
					{
						m_NetworkVOXController.InitNetworkVOXController(this);
					}
				}
				return m_NetworkVOXController;
			}
			set
			{
				m_NetworkVOXController = value;
			}
		}

		public AudioSource VOXAudioSource { get; set; }

		public bool isLocalPlayer()
		{
			// Returns true for a player avatar, or for any object owned by the local player.
			return isPlayerObject || playerOwner == BaseServerAbstractionLayer.LocalPlayerNetworkID;
		}

		public bool isNetPlayer { get; set; }

		public void GetNetworkActiveState()
		{
			//will result in the status listener receiving a callback from the network when the state is true
			BaseServerAbstractionLayer.GetNetworkActiveState(this.objectID);
		}

		public void AddServerUpdateHandler( Guid id, ServerEventDelegate d  )
		{
			if ( !m_UpdateHandlers.ContainsKey( id) )
			{
				m_UpdateHandlers.Add( id, d );

				// The object is registered in NetObjects with its first handler, unless it is a
				// net player or its id is already present.
				if (!isNetPlayer && !BaseServerAbstractionLayer.NetObjects.ContainsKey(objectID))
				{
					BaseServerAbstractionLayer.NetObjects[objectID] = this;
				}
			}
		}

		public void RemoveServerUpdateHandler( Guid id )
		{
			m_UpdateHandlers.Remove( id );
		}

		public void SetObjectID(Guid _id)
		{
			// If the new id is already taken, nothing changes and objectID keeps its old value.
			if (!BaseServerAbstractionLayer.NetObjects.ContainsKey(_id))
			{
				if (BaseServerAbstractionLayer.NetObjects.ContainsKey(objectID))
				{
					BaseServerAbstractionLayer.NetObjects.Remove(objectID);
				}

				BaseServerAbstractionLayer.NetObjects[_id] = this;
				objectID = _id;
				m_ObjectNAme = objectID.ToString();
			}
		}

		/// <summary>
		/// The leading Guid picks the handler, and the whole packet, Guid included, is passed on.
		/// An unknown Guid or unreadable packet throws, is caught, and the update is dropped.
		/// </summary>
		public void OnServerUpdate( byte[] packet )
		{
			try
			{
				// One serializer is reused for every packet on this broker, so it is cleared
				// before each one.
				inPacketSerializer.Clear();
				inPacketSerializer.Init(packet);
				Guid guid = inPacketSerializer.Deserialize<Guid>();
				m_UpdateHandlers[guid](packet);
			}
			catch
			{

			}
		}

		public ExtractMetaDelegate 				OnExtractMeta { get; set; }
	}
}
