/*
 * Keeps a Unity object's transform, a selected-user id and a string-keyed property bag in step
 * across the network. On the authority side, AuthorityLateUpdate copies changed position, rotation
 * and scale into the sync fields and calls NotifyNetwork. On the receiving side, DataUpdate writes
 * those fields back to the transform and announces selection changes through Messenger. Every
 * local property edit goes through SerializeObjectProperties, so objectProperties and its cache
 * match PropertyDictionary, while incoming bytes replace the dictionary wholesale. dataReceived is
 * set in DataUpdate and cleared at the start of SharedLateUpdate, and it stops a late update from
 * overwriting state that just arrived.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace DraraVel.Network
{
	/// <summary>
	/// A NET_OBJ is a NetObj or Network Object in ODD terms
	/// </summary>
	public class NET_OBJ<T> : BaseNetworkObjectController<T> where T : BaseNetworkObjectController<T>, new()
	{
		/* Public Instance Fields */

		[Header("Debug Switches")]
		public bool GetObjectLock;
		/// <summary>
		/// These inspector switches are read only when running in the Windows or macOS editor.
		/// SharedLateUpdate resets each one to false before calling SetLock or ReleaseLock, so one
		/// tick of a switch makes exactly one call.
		/// </summary>
		public bool ReleaseObjectLock;

        /// <summary>
        /// This transform snapshot is written from the transform by the authority and applied back
        /// to it in DataUpdate. Each part is gated by its own track flag.
        /// </summary>
        [HideInInspector, NetSyncField]
		public Vector3 pos;
		[HideInInspector, NetSyncField]
		public Quaternion rot;
		[HideInInspector, NetSyncField]
		public Vector3 scale;
		[HideInInspector, NetSyncField]
		public Guid selectedUserId;
		/// <summary>
		/// Serialized form of PropertyDictionary. It is rebuilt on every local change and set to
		/// null by ClearObjectProperties.
		/// </summary>
		[HideInInspector]
		public byte[] objectProperties;

		/// <summary>
		/// When a flag is false, that part of the transform is neither copied out by the authority
		/// nor overwritten by incoming data. If all three flags are false, SharedInit sets
		/// IgnoreSyncIndex to false.
		/// </summary>
		public bool trackposition = true;
		public bool trackRotation = true;
		public bool trackScale = true;

		/* Private Instance Fields */

		[SerializeField]
		private Dictionary<string, object> PropertyDictionary = new Dictionary<string, object>();
		private byte[] objectPropertiesCache;
		/// <summary>
		/// Last selected user id announced through Messenger. SetAssetUserId compares against it so
		/// that each change is sent once.
		/// </summary>
		private Guid orgId;
		private Guid myUserId;
		/// <summary>
		/// Set by DataUpdate and cleared at the start of SharedLateUpdate. AuthorityLateUpdate
		/// skips its pass while it is true.
		/// </summary>
		protected bool dataReceived;

		

		/* Public Instance Methods */

		/// <summary>
		// Returns a read only dictionary
		/// </summary>
		public ReadOnlyDictionary<string, object> GetPropertyDictionary()
		{
			// The wrapper shows later edits because it wraps the live dictionary. However,
			// DeSerializeObjectProperties assigns a new dictionary, and a wrapper taken before
			// that keeps pointing at the old one.
			return new ReadOnlyDictionary<string, object>(PropertyDictionary);
		}
		/// <summary>
		// Clears the properties.
		/// </summary>
		public virtual void ClearObjectProperties()
		{
			PropertyDictionary.Clear();
			objectProperties = null;
			objectPropertiesCache = null;
		}
		/// <summary>
		// Sets the object the properties.
		/// </summary>
		/// <param name="props">Props.</param>
		public virtual void SetObjectProperties(byte[] props, bool broadcast = true)
		{
			// Replaces the whole dictionary, so keys absent from props are dropped. The same array
			// is stored as both objectProperties and cache before it is parsed.
			objectProperties = props;
			objectPropertiesCache = objectProperties;
			DeSerializeObjectProperties();
		}
		/// <summary>
		// Sets the object the properties.
		/// </summary>
		/// <param name="propertyDictionary">Property dictionary.</param>
		public virtual void SetObjectProperties(Dictionary<string, object> propertyDictionary, bool broadcast = true)
		{
			SetObjectProperties(SerializeObjectProperties(propertyDictionary), broadcast);
		}
		/// <summary>
		// Appends the object the properties.
		/// </summary>
		/// <param name="propertyDictionary">Property dictionary.</param>
		public virtual void AppendObjectProperties(Dictionary<string, object> propertyDictionary, bool broadcast = true)
		{
			// Merges by key: existing keys are overwritten and the others are kept. For example,
			// {a:1,b:2} appended with {b:3,c:4} gives {a:1,b:3,c:4}. The byte form is rebuilt
			// once, after the loop.
			foreach (KeyValuePair<string, object> kvp in propertyDictionary)
			{
				PropertyDictionary[kvp.Key] = kvp.Value;
			}

			SerializeObjectProperties();
		}
		/// <summary>
		// Appends the object the properties.
		/// </summary>
		/// <param name="propertyDictionary">Serialized property dictionary.</param>
		public virtual void AppendObjectProperties(byte[] propertyDictionary, bool broadcast = true)
		{
			// Parses the bytes into a separate dictionary first, so they merge with
			// PropertyDictionary instead of replacing it.
			Dictionary<string, object> _propertyDictionary = DeSerializeObjectProperties(propertyDictionary);
			AppendObjectProperties(_propertyDictionary, broadcast);
		}
		/// <summary>
		// Sets an object's properties. Adds it if it is not already there.
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="value">Value.</param>
		protected virtual bool SetObjectProperty<Tt>(string key, Tt value)
		{
			// Returns true only when the dictionary changed and was reserialized. For an existing
			// key, a null value removes the key. For a new key, any value, null included, is
			// stored.
			if (PropertyDictionary.ContainsKey(key))
			{
				if (value == null)
				{
					PropertyDictionary.Remove(key);
					SerializeObjectProperties();
					return true;
				}

				// A collection changed in place is the stored object itself: it counts as changed.
				if (value is System.Collections.ICollection || !object.Equals(PropertyDictionary[key], value))
				{
					PropertyDictionary[key] = value;
					SerializeObjectProperties();
					return true;
				}
			}
			else
			{
				PropertyDictionary[key] = value;
				SerializeObjectProperties();
				return true;
			}

			// Reached only for an existing key whose stored value equals the new one, for example
			// stored 5 and new 5. Nothing is reserialized in that case.
			return false;
		}
		/// <summary>
		// Gets an object's properties.
		/// </summary>
		/// <param name="key">Key.</param>
		protected virtual Tt GetObjectProperty<Tt>(string key, Tt defaultValue = default(Tt))
		{
			Tt value = defaultValue;

			if (PropertyDictionary.ContainsKey(key))
			{
				// The direct cast throws InvalidCastException when the stored type differs, and
				// that includes a boxed int read as long.
				value = (Tt)PropertyDictionary[key];
			}

			// A key stored with a null value also falls back to defaultValue.
			if (value == null)
			{
				value = defaultValue;
			}
			return value;
		}
		/// <summary>
		// Gets an object's properties.
		/// </summary>
		/// <param name="key">Key.</param>
		protected virtual object PeekObjectProperty(string key)
		{
			if (PropertyDictionary.ContainsKey(key))
			{
				return PropertyDictionary[key];
			}
			// Null here means either a missing key or a key stored with null; the caller cannot
			// tell the two apart.
			return null;
		}
		/// <summary>
		// Removes the object properties.
		/// </summary>
		/// <param name="key">Key.</param>
		public virtual void RemoveObjectProperty(string key)
		{
			if (PropertyDictionary.ContainsKey(key))
			{
				PropertyDictionary.Remove(key);
				SerializeObjectProperties();
			}
		}

		public List<String> PropertyKeys
		{
			// Returns a copy, so callers may change properties while iterating the list.
			get { return new List<String>(PropertyDictionary.Keys); }
		}

		/// <summary>
		// Serializes the object properties.
		/// </summary>
		/// <returns>The object properties.</returns>
		/// <param name="propertyDictionary">Property dictionary.</param>
		static byte[] SerializeObjectProperties(Dictionary<string, object> propertyDictionary)
		{
			// Keys and Values enumerate in the same order, so keys[i] pairs with objects[i] in the
			// hash handed to the serializer.
			String[] keys = new string[propertyDictionary.Keys.Count];
			object[] objects = new object[propertyDictionary.Values.Count];

			propertyDictionary.Keys.CopyTo(keys, 0);
			propertyDictionary.Values.CopyTo(objects, 0);

			return NetUtility.PacketSerializer.SerializeKeyValueHash(keys, objects);
		}
		/// <summary>
		// Serializes the object properties.
		/// </summary>
		void SerializeObjectProperties()
		{
			String[] keys = new string[PropertyDictionary.Keys.Count];
			object[] objects = new object[PropertyDictionary.Values.Count];

			PropertyDictionary.Keys.CopyTo(keys, 0);
			PropertyDictionary.Values.CopyTo(objects, 0);

			objectProperties = NetUtility.PacketSerializer.SerializeKeyValueHash(keys, objects);
			objectPropertiesCache = objectProperties;
		}
		/// <summary>
		// De serializes the object properties.
		/// </summary>
		protected void DeSerializeObjectProperties()
		{
			// Assigns a new dictionary instance rather than filling the existing one.
			PropertyDictionary = NetUtility.PacketSerializer.DeSerializeKeyValueHash(objectProperties);
		}
		/// <summary>
		// De serializes the object properties.
		/// </summary>
		/// <returns>The object properties.</returns>
		/// <param name="properties">Properties.</param>
		public static Dictionary<string, object> DeSerializeObjectProperties(byte[] properties)
		{
			return NetUtility.PacketSerializer.DeSerializeKeyValueHash(properties);
		}

		
		/// <summary>
		// Unique Id.
		/// </summary>
		/// <value>The unique identifier is the standard access method to the uid.</value>
		public string UniqueId
		{
			get
			{
				// Assigns an id from NetIDGen on first read. If no NetIDGen instance exists,
				// BehaviourId stays null and the next read tries again.
				if (string.IsNullOrEmpty(BehaviourId))
				{
					BehaviourId = NetIDGen.Instance()?.nextId().ToString();
				}
				return BehaviourId;
			}
			set { BehaviourId = value; }
		}

		/// <summary>
		///     Shared Initialize Call
		/// </summary>
		protected override void SharedInit()
		{
			// Captured before base.SharedInit so that the first sync values match the object's
			// starting transform.
			pos = transform.position;
			rot = transform.rotation;
			scale = transform.localScale;

			base.SharedInit();
			// True when any part of the transform is tracked.
			IgnoreSyncIndex = (trackposition || trackRotation || trackScale);
		}

		protected override void SystemInitComplete()
		{
			base.SystemInitComplete();

			// An id already held in BehaviourId is registered as the sync id. The string overload
			// forwards it to the network only if it parses as a GUID.
			if (!string.IsNullOrEmpty(BehaviourId))
			{
				SetSyncID(BehaviourId);
			}

			// Captured again so the snapshot matches the transform at the moment initialisation
			// completes.
			pos = transform.position;
			rot = transform.rotation;
			scale = transform.localScale;
		}

		/// <summary>
		///     Shared LateUpdate Call
		/// </summary>
		protected override void SharedLateUpdate()
		{
			dataReceived = false;
			base.SharedLateUpdate();
			if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
			{
				if (GetObjectLock)
				{
                    GetObjectLock = false;
					SetLock();
				}
				if (ReleaseObjectLock)
				{
                    ReleaseObjectLock = false;
					ReleaseLock();
				}
			}
		}

		/// <summary>
		///     Authority Late Update - Late Update for Authority
		/// </summary>
		protected override void AuthorityLateUpdate()
		{
			// Skips the pass while data arrived this frame or packets are still queued, so local
			// transform values do not overwrite incoming state.
			if (dataReceived || packetQueue.Count > 0)
				return;

			base.AuthorityLateUpdate();

			// Each part is copied only when it is tracked and has changed.
			if (trackposition && pos != transform.position)
			{
				pos = transform.position;
			}

			if (trackRotation && rot != transform.rotation)
			{
				rot = transform.rotation;
			}

			if (trackScale && scale != transform.localScale)
			{
				scale = transform.localScale;
			}

			// When the lock id changes, NetLock takes the new value and HasNetworkAuthority runs
			// once for it.
			if (NetLock != Net_LockID)
			{
				NetLock = Net_LockID;

				HasNetworkAuthority();
			}

            // Runs on every pass that gets this far, whether or not anything changed.
            NotifyNetwork();
		}

		/// <summary>
		/// Data Update Call
		/// </summary>
		protected override void DataUpdate()
		{
            dataReceived = true;
            base.DataUpdate();

			if (trackposition)
			{
				transform.position = pos;
			}

			if (trackRotation)
			{
				transform.rotation = rot;
			}

			if (trackScale)
			{
				transform.localScale = scale;
			}

			// Runs after the fields are applied, so a selectedUserId received with the data is
			// announced.
			SetAssetUserId();
		}

		virtual protected void UpdateProperties()
		{
		}

		/// <summary>
		/// Sets the sync Id
		/// </summary>
		/// <param name="newID">New ID.</param>
		public void SetSyncID(byte[] newID)
		{
			try
			{
				// new Guid(byte[]) throws unless the array has exactly 16 bytes. That case, and
				// Guid.Empty, both leave the sync id unchanged.
				Guid nodeId = new Guid(newID);
				if (nodeId != Guid.Empty) SetSyncID(nodeId);
			}
			catch (System.Exception) {
			}
		}

		/// <summary>
		/// Sets the sync Id
		/// </summary>
		/// <param name="newID">New ID.</param>
		public void SetSyncID(string newID)
		{
			try
			{
				// UniqueId is set even when the string is not a GUID. For example, "abc" becomes
				// the UniqueId, but no network id is set.
				UniqueId = newID;
				Guid nodeId;
				if (Guid.TryParse(newID, out nodeId)) SetSyncID(nodeId);
			}
			catch (System.Exception) {
			}
		}

		/// <summary>
		/// Sets the sync Id
		/// </summary>
		/// <param name="newID">New ID.</param>
		public void SetSyncID(Guid newID)
		{
			SetNet_UniqueID(newID);
			UniqueId = newID.ToString();
		}

		/// <summary>
		/// Sets assets User Id
		/// </summary>
		/// <param name="id">Identifier.</param>
		public void SetSelectedUserId(Guid id)
		{
			try
			{
				// Order matters: the fields are set first, then NotifyNetwork runs, then
				// SetAssetUserId, which sends only if the id differs from orgId.
				myUserId = id;
				selectedUserId = myUserId;
				NotifyNetwork();
				SetAssetUserId();
			}
			catch (Exception e)
			{
				Debug.LogWarning(e.Message + " - Probable Shutdown Condition");
			}
		}

		/// <summary>
		/// Unsets assets User Id
		/// </summary>
		/// <param name="id">Identifier.</param>
		public void UnsetSelectedUserId(Guid id)
		{
			try
			{
				// Only the currently selected id clears the selection. orgId is reset too, so a
				// later SetAssetUserId sends nothing more.
				if (id == selectedUserId)
				{
					selectedUserId = Guid.Empty;
					myUserId = Guid.Empty;
					orgId = Guid.Empty;

					Messenger.SendMessage("UnsetUserIdSelectObject");

					NotifyNetwork();
				}
			}
			catch (Exception e)
			{
				Debug.LogWarning(e.Message + " - Probable Shutdown Condition");
			}
		}

		/// <summary>
		/// Network the sync.
		/// </summary>
		public virtual void NetworkSync()
		{
			NOB.ForceUpdate = 4;
		}

		/// <summary>
		/// Sets the asset user identifier.
		/// </summary>
		void SetAssetUserId()
		{
			// Sends only on change. For example, with orgId empty and selectedUserId X, it sends
			// SetUserIdSelectObject with UniqueId, X and the game object, then stores X so that
			// repeat calls send nothing.
			if (orgId != selectedUserId)
			{
				if (selectedUserId != Guid.Empty)
				{
					Messenger.SendMessage("SetUserIdSelectObject", UniqueId, selectedUserId, this.gameObject);
				}
				else
				{
					Messenger.SendMessage("UnsetUserIdSelectObject", UniqueId);
				}
				orgId = selectedUserId;
			}
		}
	}
}
