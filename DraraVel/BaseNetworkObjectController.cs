/*
 * Keeps the [NetSyncField]-marked public fields of a Unity component in step between peers,
 * sending only values that differ from the last sent or received copy. BindDTO gives each marked
 * field a byte index, a type code and a reflection accessor, and caches its value. SerializeDTO
 * compares live values with that cache and builds a packet of the object's Guid followed by
 * index/value pairs, which the Notify methods route by server or client role. Incoming packets are
 * queued unless this peer holds authority. SharedLateUpdate drains the queue through
 * DeSerializeDTO, DataUpdate and Clear, which re-caches the values. A sibling BaseNetworkBroker
 * supplies the object ID, force-update counter and routing data.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using DraraVel.Eventing;
using DraraVel.Management;
using DraraVel.Network;
using static DraraVel.Network.NetUtility;
using UnityEngine;

namespace DraraVel {
    /// <summary>
    ///     Base class for objects whose marked fields are synchronized over the network.
    /// </summary>
    public abstract class BaseNetworkObjectController<T> : ODD_Behaviour where T : BaseNetworkObjectController<T>, new() {
        /// <summary>
        /// Synced flag that Clear sets back to false after every send and every applied packet, so
        /// a true value lasts for one packet cycle.
        /// </summary>
        [HideInInspector]
        [NetSyncField]
        public bool Net_Reset;

        /// <summary>
        /// Synced copy of the lock holder's network ID; DataUpdate reconciles it with NetLock after
        /// each received packet, and Guid.Empty means no holder.
        /// </summary>
        [HideInInspector]
        [NetSyncField]
        public Guid Net_LockID;

        /// <summary>
        /// Set by the Notify methods to true when SerializeDTO produced a packet, and reset to
        /// false at the start of each send attempt.
        /// </summary>
        protected bool DTOChanged;
        private TimeSpan pingDelta;
        private PacketSerializer outPacketSerializer;
        private PacketSerializer inPacketSerializer;
        private bool DTO_Initialized;
        private T _DTO;
        protected bool IgnoreSyncIndex;
        /// <summary>
        /// Assigned once in SharedInit from the shared creation counter, so it alternates 0 and 1
        /// across successive objects.
        /// </summary>
        protected int SyncIndex;
        protected int NetSyncIndex;
        private BaseNetworkBroker localNOB;
        private AudioSource m_VOXAudioSource;
        public bool m_isPlayerObject;
        private bool m_isPlayerControlled;
        private string m_ObjectName;

        [Tooltip("Automatically create a network proxy object when this object is created. If set to false then explicit network create call must be made to create network proxy.")]
        public bool autoCreateProxy;

        [Tooltip("Automatically destroy network proxy object when this object is destroyed. If set to false then explicit network destroy call must be made to destroy network proxy.")]
        public bool autoDestroyProxy;

        [HideInInspector]
        public Behaviour[] m_ServerDisabledBehaviours;

        [HideInInspector]
        public GameObject[] m_ServerDisabledObjects;

        private I_ODD_EventManager m_EventManager;

        /// <summary>
        /// The next five maps are keyed by the byte index BindDTO assigns and must all hold the
        /// same keys.
        /// </summary>
        private IDictionary<byte, FieldAccessor> fieldAccessors = new Dictionary<byte, FieldAccessor>();
        private IDictionary<byte, string> fieldNames = new Dictionary<byte, string>();
        private IDictionary<byte, byte> fieldTypes = new Dictionary<byte, byte>();
        /// <summary>
        /// Last value sent or received per field, used by serializeAlteredValue to detect change.
        /// </summary>
        private IDictionary<byte, object> cachedFieldValues = new Dictionary<byte, object>();
        private IDictionary<byte, bool> alwaysSerializeField = new Dictionary<byte, bool>();
        private DateTime ping = DateTime.Now;
        protected bool NetCommActive = true;
        public bool broadcastDTO = true;
        public bool m_SyncOnNewPlayerConnect = true;
        /// <summary>
        /// Seconds that isTimeToSync must accumulate between syncs.
        /// </summary>
        private float m_syncDelay = 0.03f;
        /// <summary>
        /// Raw packets waiting for SharedLateUpdate, filled by WrappedOnUpdateFromServer, guarded
        /// by NetPacketLock.
        /// </summary>
        protected Queue<byte[]> packetQueue = new Queue<byte[]>();

        private static int ObjectCount = 0;
        /// <summary>
        /// Static, so one lock serializes queue access for every instance of the same T.
        /// </summary>
        private static object NetPacketLock = new object();

        protected BaseNetworkObjectController() {
        }

        /// <summary>
        /// Re-caching here makes the cache match the values just sent or just applied, so they are
        /// not detected as changes and sent again.
        /// </summary>
        public virtual void Clear() {
            Net_Reset = false;
            CacheFieldValues();
        }

        public bool IsNetCommActive() {
            // Sending needs the local flag and at least one other peer on the network.
            return NetCommActive && BaseServerAbstractionLayer.MoreThanMeOnNetwork;
        }

        /// <summary>
        /// Must run before any serialize or deserialize call, because it creates both serializers
        /// and fills the index maps they read.
        /// </summary>
        private void BindDTO() {
            _DTO = (T)this;
            outPacketSerializer = new PacketSerializer();
            inPacketSerializer = new PacketSerializer();

            // Indices follow the order GetFields returns the public fields, so sender and receiver
            // must run the same type definition for index 0, 1, 2 and so on to name the same field
            // on both sides.
            FieldInfo[] fields = typeof(T).GetFields();
            byte fieldIndex = 0;
            foreach (FieldInfo fieldInfo in fields) {
                if (fieldInfo.IsDefined(typeof(NetSyncField), false)) {
                    NetSyncField syncField = (NetSyncField)fieldInfo.GetCustomAttributes(typeof(NetSyncField), false)[0];
                    alwaysSerializeField[fieldIndex] = syncField.AlwaysSerialize;
                    fieldAccessors.Add(fieldIndex, new FieldAccessor(typeof(T), fieldInfo.Name));
                    fieldNames.Add(fieldIndex, fieldInfo.Name);
                    fieldTypes.Add(fieldIndex, PacketSerializer.GetFieldTypeIndex(fieldInfo.FieldType));
                    fieldIndex++;
                }
            }
            // Caching the starting values means the first SerializeDTO call sees no differences
            // unless a field was changed after binding.
            CacheFieldValues();
        }

        private void CacheFieldValue(byte fieldIndex) {
            cachedFieldValues[fieldIndex] = fieldAccessors[fieldIndex].Get(_DTO);
        }

        private void CacheFieldValues() {
            foreach (KeyValuePair<byte, FieldAccessor> entry in fieldAccessors) {
                cachedFieldValues[entry.Key] = entry.Value.Get(_DTO);
            }
        }

        /// <summary>
        /// Returns true when the field must be written: its value differs from the cache, it is
        /// marked AlwaysSerialize, or the broker's ForceUpdate counter is above zero; the cache is
        /// updated on true. A null value (string or array) is never written and leaves the cache
        /// untouched.
        /// </summary>
        private bool serializeAlteredValue<_T>(FieldAccessor field, byte fieldIndex, out _T fieldValue) {
            fieldValue = (_T)field.Get(_DTO);
            if ((object)fieldValue == null) {
                return false;
            }

            _T cachedValue = (_T)cachedFieldValues[fieldIndex];
            // Equals on arrays compares references, so an array field counts as changed only when
            // a different array instance is assigned.
            if (!fieldValue.Equals(cachedValue) || alwaysSerializeField[fieldIndex] || NOB.ForceUpdate > 0) {
                cachedFieldValues[fieldIndex] = fieldValue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Packet layout is the object's Guid, then for each field to send its byte index and its
        /// value. Returns null when nothing is to be sent, and the type code chosen in BindDTO
        /// picks the typed branch below.
        /// </summary>
        public byte[] SerializeDTO() {
            bool anyChanged = false;

            outPacketSerializer.Clear();
            // The Guid is written even when no field follows; the buffer is only returned if some
            // field changed.
            outPacketSerializer.Serialize(NOB.objectID);

            foreach (KeyValuePair<byte, FieldAccessor> entry in fieldAccessors) {
                bool changed = false;
                switch (fieldTypes[entry.Key]) {
                    case 1: {
                        bool value;
                        if (changed = serializeAlteredValue(entry.Value, entry.Key, out value)) {
                            outPacketSerializer.Serialize(entry.Key);
                            outPacketSerializer.Serialize(value);
                        }
                        break;
                    }
                    case 2: {
                        byte value;
                        if (changed = serializeAlteredValue(entry.Value, entry.Key, out value)) {
                            outPacketSerializer.Serialize(entry.Key);
                            outPacketSerializer.Serialize(value);
                        }
                        break;
                    }
                    case 3: {
                        byte[] value;
                        if (changed = serializeAlteredValue(entry.Value, entry.Key, out value)) {
                            outPacketSerializer.Serialize(entry.Key);
                            outPacketSerializer.Serialize(value);
                        }
                        break;
                    }
                    case 4: {
                        short value;
                        if (changed = serializeAlteredValue(entry.Value, entry.Key, out value)) {
                            outPacketSerializer.Serialize(entry.Key);
                            outPacketSerializer.Serialize(value);
                        }
                        break;
                    }
                    case 6: {
                        int value;
                        if (changed = serializeAlteredValue(entry.Value, entry.Key, out value)) {
                            outPacketSerializer.Serialize(entry.Key);
                            outPacketSerializer.Serialize(value);
                        }
                        break;
                    }
                    case 7: {
                        int[] value;
                        if (changed = serializeAlteredValue(entry.Value, entry.Key, out value)) {
                            outPacketSerializer.Serialize(entry.Key);
                            outPacketSerializer.Serialize(value);
                        }
                        break;
                    }
                    case 8: {
                        long value;
                        if (changed = serializeAlteredValue(entry.Value, entry.Key, out value)) {
                            outPacketSerializer.Serialize(entry.Key);
                            outPacketSerializer.Serialize(value);
                        }
                        break;
                    }
                    case 9: {
                        ulong value;
                        if (changed = serializeAlteredValue(entry.Value, entry.Key, out value)) {
                            outPacketSerializer.Serialize(entry.Key);
                            outPacketSerializer.Serialize(value);
                        }
                        break;
                    }
                    case 10: {
                        float value;
                        if (changed = serializeAlteredValue(entry.Value, entry.Key, out value)) {
                            outPacketSerializer.Serialize(entry.Key);
                            outPacketSerializer.Serialize(value);
                        }
                        break;
                    }
                    case 11: {
                        float[] value;
                        if (changed = serializeAlteredValue(entry.Value, entry.Key, out value)) {
                            outPacketSerializer.Serialize(entry.Key);
                            outPacketSerializer.Serialize(value);
                        }
                        break;
                    }
                    case 12: {
                        double value;
                        if (changed = serializeAlteredValue(entry.Value, entry.Key, out value)) {
                            outPacketSerializer.Serialize(entry.Key);
                            outPacketSerializer.Serialize(value);
                        }
                        break;
                    }
                    case 14: {
                        string value;
                        if (changed = serializeAlteredValue(entry.Value, entry.Key, out value)) {
                            outPacketSerializer.Serialize(entry.Key);
                            outPacketSerializer.Serialize(value);
                        }
                        break;
                    }
                    case 15: {
                        Vector2 value;
                        if (changed = serializeAlteredValue(entry.Value, entry.Key, out value)) {
                            outPacketSerializer.Serialize(entry.Key);
                            outPacketSerializer.Serialize(value);
                        }
                        break;
                    }
                    case 16: {
                        Vector3 value;
                        if (changed = serializeAlteredValue(entry.Value, entry.Key, out value)) {
                            outPacketSerializer.Serialize(entry.Key);
                            outPacketSerializer.Serialize(value);
                        }
                        break;
                    }
                    case 17: {
                        Quaternion value;
                        if (changed = serializeAlteredValue(entry.Value, entry.Key, out value)) {
                            outPacketSerializer.Serialize(entry.Key);
                            outPacketSerializer.Serialize(value);
                        }
                        break;
                    }
                    case 18: {
                        long[] value;
                        if (changed = serializeAlteredValue(entry.Value, entry.Key, out value)) {
                            outPacketSerializer.Serialize(entry.Key);
                            outPacketSerializer.Serialize(value);
                        }
                        break;
                    }
                    case 19: {
                        NetUUID value;
                        if (changed = serializeAlteredValue(entry.Value, entry.Key, out value)) {
                            outPacketSerializer.Serialize(entry.Key);
                            outPacketSerializer.Serialize(value);
                        }
                        break;
                    }
                    case 20: {
                        Guid value;
                        if (changed = serializeAlteredValue(entry.Value, entry.Key, out value)) {
                            outPacketSerializer.Serialize(entry.Key);
                            outPacketSerializer.Serialize(value);
                        }
                        break;
                    }
                }

                if (changed) {
                    anyChanged = true;
                }
            }

            // The first call after binding never returns data; it only marks the DTO initialized.
            // Example: with ForceUpdate at 4 and the DTO initialized, Net_Reset is a non-null
            // bool, so each of the next four calls sends every non-null field and the counter goes
            // 4, 3, 2, 1, 0.
            if (anyChanged && DTO_Initialized) {
                if (NOB.ForceUpdate > 0) {
                    NOB.ForceUpdate--;
                }
                // Resets Net_Reset and re-caches every field after building the packet.
                _DTO.Clear();
                return outPacketSerializer.ByteArray;
            }

            // A call with nothing to send cancels any pending forced update.
            NOB.ForceUpdate = 0;
            DTO_Initialized = true;
            return null;
        }

        /// <summary>
        /// Applies a packet built by SerializeDTO to this object's fields. Returns false when the
        /// Guid names another object or an entry has an unknown index or no value after it; fields
        /// already set before that point keep their new values. An empty packet skips the Guid
        /// check and returns true.
        /// </summary>
        public bool DeSerializeDTO(byte[] packet) {
            inPacketSerializer.Clear();
            inPacketSerializer.Init(packet);
            if (inPacketSerializer.next && inPacketSerializer.Deserialize<Guid>() != NOB.objectID) {
                return false;
            }

            // Clears Net_Reset before applying, so it ends up true only if this packet carries it
            // as true.
            _DTO.Clear();
            while (inPacketSerializer.next) {
                byte fieldIndex = inPacketSerializer.DeserializeByte();
                // A field index with nothing after it means a truncated packet.
                if (!fieldAccessors.ContainsKey(fieldIndex) || !fieldTypes.ContainsKey(fieldIndex) || !inPacketSerializer.next) {
                    return false;
                }
                byte fieldType = fieldTypes[fieldIndex];

                FieldAccessor accessor = fieldAccessors[fieldIndex];
                object value;
                switch (fieldType) {
                    case 1: value = inPacketSerializer.DeserializeBool(); break;
                    case 2: value = inPacketSerializer.DeserializeByte(); break;
                    case 3: value = inPacketSerializer.DeserializeByteArray(); break;
                    case 4: value = inPacketSerializer.DeserializeShort(); break;
                    case 6: value = inPacketSerializer.DeserializeInt(); break;
                    case 7: value = inPacketSerializer.DeserializeIntArray(); break;
                    case 8: value = inPacketSerializer.DeserializeLong(); break;
                    case 9: value = inPacketSerializer.DeserializeuLong(); break;
                    case 10: value = inPacketSerializer.DeserializeFloat(); break;
                    case 11: value = inPacketSerializer.DeserializeFloatArray(); break;
                    case 12: value = inPacketSerializer.DeserializeDouble(); break;
                    case 14: value = inPacketSerializer.DeserializeString(); break;
                    case 15: value = inPacketSerializer.DeserializeVector2(); break;
                    case 16: value = inPacketSerializer.DeserializeVector3(); break;
                    case 17: value = inPacketSerializer.DeserializeQuaternion(); break;
                    case 18: value = inPacketSerializer.DeserializeLongArray(); break;
                    case 19: value = inPacketSerializer.DeserializeNetUUID(); break;
                    case 20: value = inPacketSerializer.DeserializeGuid(); break;
                    // An unlisted type code leaves the field unset and reads no value for it.
                    default: continue;
                }
                accessor.Set(_DTO, value);
            }
            return true;
        }

        /// <summary>
        /// Same walk as DeSerializeDTO, also applying the values, but also returns a text trace of
        /// what was read. Example: a packet with Net_Reset gives "Net_UniqueID:int:~Net_Reset:"
        /// plus the type name and a trailing colon. Returns an empty string on a Guid mismatch.
        /// </summary>
        public string DeserializeWithMetaData(byte[] packet) {
            string metaData = "";
            string fieldName = "";

            inPacketSerializer.Clear();
            inPacketSerializer.Init(packet);
            if (inPacketSerializer.next) {
                if (inPacketSerializer.Deserialize<Guid>() != NOB.objectID) {
                    return "";
                }
                fieldName = "Net_UniqueID";
                metaData = metaData + fieldName + ":int:";
            }

            _DTO.Clear();
            while (inPacketSerializer.next) {
                byte fieldIndex = inPacketSerializer.DeserializeByte();
                // Unlike DeSerializeDTO, a bad entry here does not end the walk; the loop goes on
                // reading the next byte as an index.
                if (fieldAccessors.ContainsKey(fieldIndex) && fieldTypes.ContainsKey(fieldIndex) && inPacketSerializer.next) {
                    byte fieldType = fieldTypes[fieldIndex];
                    Type type = PacketSerializer.GetFieldType(fieldType);
                    fieldName = fieldNames[fieldIndex];
                    // The null-conditional yields an empty type name when the type code has no
                    // mapped Type.
                    metaData = metaData + "~" + fieldName + ":" + type?.ToString() + ":";

                    FieldAccessor accessor = fieldAccessors[fieldIndex];
                    object value;
                    switch (fieldType) {
                        case 1: value = inPacketSerializer.DeserializeBool(); break;
                        case 2: value = inPacketSerializer.DeserializeByte(); break;
                        case 3: value = inPacketSerializer.DeserializeByteArray(); break;
                        case 4: value = inPacketSerializer.DeserializeShort(); break;
                        case 6: value = inPacketSerializer.DeserializeInt(); break;
                        case 7: value = inPacketSerializer.DeserializeIntArray(); break;
                        case 8: value = inPacketSerializer.DeserializeLong(); break;
                        case 9: value = inPacketSerializer.DeserializeuLong(); break;
                        case 10: value = inPacketSerializer.DeserializeFloat(); break;
                        case 11: value = inPacketSerializer.DeserializeFloatArray(); break;
                        case 12: value = inPacketSerializer.DeserializeDouble(); break;
                        case 14: value = inPacketSerializer.DeserializeString(); break;
                        case 15: value = inPacketSerializer.DeserializeVector2(); break;
                        case 16: value = inPacketSerializer.DeserializeVector3(); break;
                        case 17: value = inPacketSerializer.DeserializeQuaternion(); break;
                        case 18: value = inPacketSerializer.DeserializeLongArray(); break;
                        case 19: value = inPacketSerializer.DeserializeNetUUID(); break;
                        case 20: value = inPacketSerializer.DeserializeGuid(); break;
                        default: continue;
                    }
                    accessor.Set(_DTO, value);
                }
            }
            return metaData;
        }

        /// <summary>
        /// Takes the lock only when no one holds it, writing the local player ID into both the
        /// local and the synced copy.
        /// </summary>
        public void SetLock() {
            if (NetLock == Guid.Empty) {
                NetLock = Net_LockID = BaseServerAbstractionLayer.LocalPlayerNetworkID;
                HasNetworkAuthority();
            }
        }

        /// <summary>
        /// Meaning depends on authorityContext: interactive needs this player to be the non-empty
        /// lock holder, client is true on any client, server is true on the server, and any other
        /// context gives false.
        /// </summary>
        public bool GetLock() {
            bool hasLock = false;
            if (authorityContext == AuthorityContext.interactive) {
                hasLock = NetLock == BaseServerAbstractionLayer.LocalPlayerNetworkID && NetLock != Guid.Empty;
            } else if (authorityContext == AuthorityContext.client) {
                hasLock = BaseServerAbstractionLayer.IsClient;
            } else if (authorityContext == AuthorityContext.server) {
                hasLock = BaseServerAbstractionLayer.IsServer;
            }
            return hasLock;
        }

        /// <summary>
        /// Only the holder in interactive mode can release. Only the synced field is cleared;
        /// NET_OBJ's AuthorityLateUpdate then copies it into NetLock, recomputes authority and
        /// sends the release.
        /// </summary>
        public void ReleaseLock() {
            // OnDestroy calls this, so a destroyed object that held the lock clears its synced
            // holder field.
            if (NetLock == BaseServerAbstractionLayer.LocalPlayerNetworkID && authorityContext == AuthorityContext.interactive) {
                Net_LockID = Guid.Empty;
            }
        }

        /// <summary>
        /// Shares one counter across all instances of T; the modulo splits objects into two groups
        /// by creation order.
        /// </summary>
        private static int GetNetSyncIndex() {
            ObjectCount++;
            return ObjectCount % 2;
        }

        /// <summary>
        /// Lazily finds the sibling BaseNetworkBroker, adding one to the GameObject when none
        /// exists, so reads never return null while the GameObject exists.
        /// </summary>
        public BaseNetworkBroker NOB {
            get {
                if (localNOB == null) {
                    localNOB = GetComponent<BaseNetworkBroker>();
                    if (localNOB == null) {
                        localNOB = gameObject.AddComponent<BaseNetworkBroker>();
                    }
                }
                return localNOB;
            }
            set {
                localNOB = value;
            }
        }

        /// <summary>
        /// Looks up the AudioSource only while the cached reference is null; a missing component
        /// gives null.
        /// </summary>
        public AudioSource VOXAudioSource {
            get {
                if (m_VOXAudioSource == null) {
                    m_VOXAudioSource = gameObject.GetComponent<AudioSource>();
                }
                return m_VOXAudioSource;
            }
            set {
                m_VOXAudioSource = value;
            }
        }

        public bool isPlayerObject {
            get { return m_isPlayerObject; }
            set { m_isPlayerObject = value; }
        }

        public bool isPlayerControlled {
            get { return m_isPlayerControlled; }
            set { m_isPlayerControlled = value; }
        }

        public bool isProxyObject {
            get { return NOB.isProxyObject; }
            set { NOB.isProxyObject = value; }
        }

        public Guid playerOwner {
            get { return NOB.playerOwner; }
            set { NOB.playerOwner = value; }
        }

        public string objectName {
            get { return m_ObjectName; }
            set { m_ObjectName = value; }
        }

        public string objectType { get; set; }

        public ServerSyncDelegate DeltaCheck { get; set; }

        public byte[] lastPacket { get; set; }

        public BaseODDPlayer basePlayer {
            get { return NOB.basePlayer; }
            set { NOB.basePlayer = value; }
        }

        public Behaviour[] ServerDisabledBehaviours {
            get { return m_ServerDisabledBehaviours; }
            set { m_ServerDisabledBehaviours = value; }
        }

        public GameObject[] ServerDisabledObjects {
            get { return m_ServerDisabledObjects; }
            set { m_ServerDisabledObjects = value; }
        }

        public float syncDelay {
            get { return m_syncDelay; }
            set { m_syncDelay = value; }
        }

        public float lastSyncTime { get; set; }

        protected bool notifyNetwork { get; set; }

        public bool isLocalPlayer() {
            // True for the player's own object or any object whose broker names the local player
            // as owner.
            return isPlayerObject || playerOwner == BaseServerAbstractionLayer.LocalPlayerNetworkID;
        }

        /// <summary>
        /// Fetched from ODD_Manager on first use and cached.
        /// </summary>
        public I_ODD_EventManager EventManager {
            get {
                if (m_EventManager == null) {
                    m_EventManager = ODD_Manager.getManager<I_ODD_EventManager>();
                }
                return m_EventManager;
            }
        }

        /// <summary>
        /// BindDTO runs first so the field maps exist before anything can serialize. A non-empty
        /// BehaviourId becomes the object's network ID through Guid.Parse, which throws
        /// FormatException if it is not a Guid string.
        /// </summary>
        protected override void SharedInit() {
            NetSyncIndex = GetNetSyncIndex();
            BindDTO();

            if (ObjectRoot == null) {
                ObjectRoot = transform.root.gameObject;
            }
            if (ObjectRoot != null) {
                NOB = GetComponent<BaseNetworkBroker>();
                if (NOB == null) {
                    NOB = gameObject.AddComponent<BaseNetworkBroker>();
                }
            }

            if (!string.IsNullOrEmpty(BehaviourId)) {
                NOB.objectID = Guid.Parse(BehaviourId);
            }
            NOB.authorityContext = authorityContext;

            if (isPlayerObject || objectType == "PC") {
                NOB.objectName = "LocalPlayer";
            }
            lastSyncTime = 0f;

            // Registers the local player's name and type once; later player objects see
            // LocalPlayerType set and skip this.
            if (BaseODDPlayer.IsLocalPlayerContext(gameObject) && isPlayerObject && string.IsNullOrEmpty(BaseServerAbstractionLayer.LocalPlayerType)) {
                BaseServerAbstractionLayer.LocalPlayerName = NOB.objectName;
                BaseServerAbstractionLayer.LocalPlayerType = "PC";
            }

            if (NOB != null) {
                NOB.isPlayerObject = isPlayerObject;
                NOB.VOXAudioSource = VOXAudioSource;
                NOB.ServerDisabledBehaviours = ServerDisabledBehaviours;
                NOB.ServerDisabledObjects = ServerDisabledObjects;
                // Subscribes to new-player messages so this object can push its full state to the
                // new player.
                if (m_SyncOnNewPlayerConnect) {
                    Messenger.AddMessageListener(new ODD_EventManager.ManagedEventDelegate(OnNewPlayerConnect), "newplayerconnected", "", "");
                }
            }
        }

        /// <summary>
        /// Runs after initialization so the broker already has the object ID that
        /// InitNetworkHandler registers under.
        /// </summary>
        protected override void SystemInitComplete() {
            base.SystemInitComplete();
            InitNetworkHandler();
            BaseServerAbstractionLayer.OnServerSyncCompleted += new ServerStatusDelegate(LocalConnectedToServer);
        }

        /// <summary>
        /// With an empty object ID nothing is registered and no proxy is created. The proxy is
        /// created when this peer has authority or is the server, and autoCreateProxy is set.
        /// </summary>
        protected void InitNetworkHandler() {
            if (NOB.objectID != Guid.Empty) {
                NOB.AddServerUpdateHandler(NOB.objectID, new ServerEventDelegate(WrappedOnUpdateFromServer));
                if ((HasNetworkAuthorityCheck != null && HasNetworkAuthorityCheck()) || BaseServerAbstractionLayer.IsServer) {
                    if (autoCreateProxy) {
                        BaseServerAbstractionLayer.CreateProxyObject(NOB.objectID, ObjectRootName ?? "");
                    }
                }
            }
        }

        /// <summary>
        /// The old handler must be removed while the broker still holds the old ID, since handlers
        /// are keyed by ID; InitNetworkHandler then registers under the new one.
        /// </summary>
        protected void SetNet_UniqueID(Guid newID) {
            NOB.RemoveServerUpdateHandler(NOB.objectID);
            NOB.SetObjectID(newID);
            InitNetworkHandler();
        }

        /// <summary>
        /// A status of 0 sets the counter to 1, so the next SerializeDTO call sends every non-null
        /// field once.
        /// </summary>
        public void LocalConnectedToServer(int status) {
            if (status == 0) {
                NOB.ForceUpdate = 1;
            }
        }

        /// <summary>
        /// p[0] must be the new player's Guid, or the cast throws InvalidCastException. Setting the
        /// counter to 4 forces the next four serializations to carry every field; the server also
        /// sends one such packet to the new player at once.
        /// </summary>
        protected virtual void OnNewPlayerConnect(string name, params object[] p) {
            if (m_SyncOnNewPlayerConnect && p.Length != 0) {
                Guid playerID = (Guid)p[0];
                NOB.ForceUpdate = 4;
                if (BaseServerAbstractionLayer.IsServer) {
                    NotifyClient(true, playerID);
                }
            }
        }

        /// <summary>
        /// Proxies are toggled only when an authority check delegate is set and returns true.
        /// </summary>
        private void OnEnable() {
            if (HasNetworkAuthorityCheck != null && HasNetworkAuthorityCheck() && autoCreateProxy) {
                BaseServerAbstractionLayer.EnableProxyObject(NOB.objectID, ObjectRootName ?? "");
            }
        }

        private void OnDisable() {
            if (HasNetworkAuthorityCheck != null && HasNetworkAuthorityCheck() && autoDestroyProxy) {
                BaseServerAbstractionLayer.DisableProxyObject(NOB.objectID);
            }
        }

        /// <summary>
        /// Unsubscribing with a new delegate instance works because delegate equality compares
        /// target and method. Any exception is caught and discarded, which also skips the cleanup
        /// steps after the one that threw.
        /// </summary>
        protected override void OnDestroy() {
            base.OnDestroy();
            try {
                BaseServerAbstractionLayer.OnServerSyncCompleted -= new ServerStatusDelegate(LocalConnectedToServer);
                ObjectCount = 0;
                ReleaseLock();
                NOB.RemoveServerUpdateHandler(NOB.objectID);
                if (HasNetworkAuthorityCheck != null && HasNetworkAuthorityCheck() && autoDestroyProxy) {
                    BaseServerAbstractionLayer.DestroyProxyObject(NOB.objectID);
                }
                if (BaseServerAbstractionLayer.NetObjects.ContainsKey(NOB.objectID)) {
                    BaseServerAbstractionLayer.NetObjects.Remove(NOB.objectID);
                }
            } catch (Exception) {
            }
        }

        protected override void SharedLateUpdate() {
            base.SharedLateUpdate();
            // Holds the shared lock while draining, so packets enqueued meanwhile wait until the
            // drain finishes. Only packets that pass DeSerializeDTO trigger DataUpdate and the
            // re-caching Clear.
            lock (NetPacketLock) {
                while (packetQueue.Count > 0) {
                    byte[] packet = packetQueue.Dequeue();
                    if (DeSerializeDTO(packet)) {
                        DataUpdate();
                        Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Reconciles the received Net_LockID with the local NetLock. Example with local holder A
        /// and received B: the server writes A back into Net_LockID, a client takes B as its
        /// NetLock. A local empty holder always adopts the received value, and a received empty
        /// value always releases.
        /// </summary>
        protected override void DataUpdate() {
            base.DataUpdate();
            if (NetLock == Guid.Empty) {
                NetLock = Net_LockID;
                return;
            }
            if (Net_LockID == Guid.Empty) {
                NetLock = Guid.Empty;
                return;
            }
            if (BaseServerAbstractionLayer.IsServer) {
                Net_LockID = NetLock;
                return;
            }
            NetLock = Net_LockID;
        }

        /// <summary>
        /// Accumulates frame time and returns true once it reaches syncDelay, then restarts the
        /// count. Example with syncDelay 0.03 and 0.016-second frames: 0.016 gives false, 0.032
        /// gives true and resets to 0. Passing true also resets the count.
        /// </summary>
        public virtual bool isTimeToSync(bool ignoreSyncDelay = false) {
            bool timeToSync = false;
            lastSyncTime += Time.deltaTime;
            if (lastSyncTime >= syncDelay | ignoreSyncDelay) {
                lastSyncTime = 0f;
                timeToSync = true;
            }
            return timeToSync;
        }

        /// <summary>
        /// Client-to-server path. SerializeDTO runs, consuming changes and forced updates, whenever
        /// server init is complete, but the packet goes out only from a client with a non-empty
        /// object ID.
        /// </summary>
        public void NotifyServer(bool ignoreSyncWait, bool broadcast = true) {
            if (!IsNetCommActive()) {
                return;
            }
            DTOChanged = false;
            if (!BaseServerAbstractionLayer.IsServerInitComplete) {
                return;
            }
            notifyNetwork = false;
            byte[] data = SerializeDTO();
            if (data != null) {
                DTOChanged = true;
                if (BaseServerAbstractionLayer.IsClient && NOB.objectID != Guid.Empty) {
                    BaseServerAbstractionLayer.NetUpdate(NOB.objectID, data, broadcast, null, -1);
                }
            }
        }

        /// <summary>
        /// Server path to every client with broadcast on; as in NotifyServer, serializing runs
        /// before the role check.
        /// </summary>
        public void NotifyClients(bool ignoreSyncWait) {
            if (!IsNetCommActive()) {
                return;
            }
            DTOChanged = false;
            if (!BaseServerAbstractionLayer.IsConnectedToServer && !BaseServerAbstractionLayer.IsServerInitialized) {
                return;
            }
            notifyNetwork = false;
            byte[] data = SerializeDTO();
            if (data != null) {
                DTOChanged = true;
                if (BaseServerAbstractionLayer.IsServer && NOB.objectID != Guid.Empty) {
                    BaseServerAbstractionLayer.NetUpdate(NOB.objectID, data, true, null, -1);
                }
            }
        }

        /// <summary>
        /// Returns quietly when the player ID is not in the registry; otherwise reuses the list
        /// overload with that player's BaseODDPlayer as the only target.
        /// </summary>
        public void NotifyClient(bool ignoreSyncWait, Guid playerID) {
            if (!IsNetCommActive()) {
                return;
            }
            if (!BaseServerAbstractionLayer.IsConnectedToServer && !BaseServerAbstractionLayer.IsServerInitialized) {
                return;
            }
            if (!BaseServerAbstractionLayer.NetworkPlayerRegistry.ContainsKey(playerID)) {
                return;
            }
            PlayerInfo playerInfo = BaseServerAbstractionLayer.NetworkPlayerRegistry[playerID];
            IList<BaseODDPlayer> playerList = new List<BaseODDPlayer>();
            playerList.Add(playerInfo.playerBasePlayer);
            NotifyClients(ignoreSyncWait, playerList);
        }

        /// <summary>
        /// Sends to the listed players only, with broadcast off.
        /// </summary>
        public void NotifyClients(bool ignoreSyncWait, IList<BaseODDPlayer> playerList) {
            if (!IsNetCommActive()) {
                return;
            }
            DTOChanged = false;
            if (!BaseServerAbstractionLayer.IsConnectedToServer && !BaseServerAbstractionLayer.IsServerInitialized) {
                return;
            }
            notifyNetwork = false;
            byte[] data = SerializeDTO();
            if (data != null) {
                DTOChanged = true;
                if (BaseServerAbstractionLayer.IsServer && NOB.objectID != Guid.Empty) {
                    BaseServerAbstractionLayer.NetUpdate(NOB.objectID, data, false, playerList, -1);
                }
            }
        }

        /// <summary>
        /// Sends to the given team only, with broadcast off and no player list.
        /// </summary>
        public void NotifyClients(bool ignoreSyncWait, short team) {
            if (!IsNetCommActive()) {
                return;
            }
            DTOChanged = false;
            if (!BaseServerAbstractionLayer.IsConnectedToServer && !BaseServerAbstractionLayer.IsServerInitialized) {
                return;
            }
            notifyNetwork = false;
            byte[] data = SerializeDTO();
            if (data != null) {
                DTOChanged = true;
                if (BaseServerAbstractionLayer.IsServer && NOB.objectID != Guid.Empty) {
                    BaseServerAbstractionLayer.NetUpdate(NOB.objectID, data, false, null, team);
                }
            }
        }

        /// <summary>
        /// Chooses the direction by role: the server sends to the listed players or, with no list,
        /// to all clients; anyone else sends to the server, using broadcastDTO as the broadcast
        /// flag.
        /// </summary>
        public void NotifyNetwork(bool ignoreSyncWait = false, IList<BaseODDPlayer> playerList = null) {
            if (!IsNetCommActive()) {
                return;
            }
            if (!BaseServerAbstractionLayer.IsConnectedToServer && !BaseServerAbstractionLayer.IsServerInitialized) {
                return;
            }
            notifyNetwork = false;
            if (BaseServerAbstractionLayer.IsServer) {
                if (playerList != null) {
                    NotifyClients(ignoreSyncWait, playerList);
                    return;
                }
                NotifyClients(ignoreSyncWait);
                return;
            }
            NotifyServer(ignoreSyncWait, broadcastDTO);
        }

        /// <summary>
        /// Same routing as the other overload, but on the server the team decides the recipients.
        /// </summary>
        public void NotifyNetwork(bool ignoreSyncWait, short team) {
            if (!IsNetCommActive()) {
                return;
            }
            if (!BaseServerAbstractionLayer.IsConnectedToServer && !BaseServerAbstractionLayer.IsServerInitialized) {
                return;
            }
            notifyNetwork = false;
            if (BaseServerAbstractionLayer.IsServer) {
                NotifyClients(ignoreSyncWait, team);
                return;
            }
            NotifyServer(ignoreSyncWait, broadcastDTO);
        }

        /// <summary>
        /// Packets are dropped while this peer holds authority, so remote updates never overwrite
        /// state it controls; others wait in the queue for SharedLateUpdate.
        /// </summary>
        public void WrappedOnUpdateFromServer(byte[] packet) {
            if (!GetLock()) {
                lock (NetPacketLock) {
                    packetQueue.Enqueue(packet);
                }
            }
        }

        /// <summary>
        /// Prefixes the metadata with the Unity object name and a caret, as in
        /// "Name^Net_UniqueID:int:~...".
        /// </summary>
        public string UnpackWithMetaData(byte[] packet) {
            string metaData = DeserializeWithMetaData(packet);
            return name + "^" + metaData;
        }

        /// <summary>
        ///     Reflection based getter and setter for a synchronized field.
        /// </summary>
        public class FieldAccessor {
            public Func<T, object> Get;
            public Action<T, object> Set;

            public FieldAccessor(Type type, string fieldName) {
                // Looks up public and non-public instance fields, so a name that matches only a
                // static field is not found and throws ArgumentException.
                FieldInfo fieldInfo = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (fieldInfo == null) {
                    throw new ArgumentException();
                }

                // Get and Set stay null for a field type not listed below.
                Type fieldType = fieldInfo.FieldType;
                if (fieldType == typeof(byte)) {
                    CreateAccessors<byte>(fieldInfo);
                    return;
                }
                if (fieldType == typeof(byte[])) {
                    CreateAccessors<byte[]>(fieldInfo);
                    return;
                }
                if (fieldType == typeof(bool)) {
                    CreateAccessors<bool>(fieldInfo);
                    return;
                }
                if (fieldType == typeof(short)) {
                    CreateAccessors<short>(fieldInfo);
                    return;
                }
                if (fieldType == typeof(int)) {
                    CreateAccessors<int>(fieldInfo);
                    return;
                }
                if (fieldType == typeof(long)) {
                    CreateAccessors<long>(fieldInfo);
                    return;
                }
                if (fieldType == typeof(ulong)) {
                    CreateAccessors<ulong>(fieldInfo);
                    return;
                }
                if (fieldType == typeof(int[])) {
                    CreateAccessors<int[]>(fieldInfo);
                    return;
                }
                if (fieldType == typeof(long[])) {
                    CreateAccessors<long[]>(fieldInfo);
                    return;
                }
                if (fieldType == typeof(double)) {
                    CreateAccessors<double>(fieldInfo);
                    return;
                }
                if (fieldType == typeof(float)) {
                    CreateAccessors<float>(fieldInfo);
                    return;
                }
                if (fieldType == typeof(float[])) {
                    CreateAccessors<float[]>(fieldInfo);
                    return;
                }
                if (fieldType == typeof(string)) {
                    CreateAccessors<string>(fieldInfo);
                    return;
                }
                if (fieldType == typeof(Vector2)) {
                    CreateAccessors<Vector2>(fieldInfo);
                    return;
                }
                if (fieldType == typeof(Vector3)) {
                    CreateAccessors<Vector3>(fieldInfo);
                    return;
                }
                if (fieldType == typeof(Quaternion)) {
                    CreateAccessors<Quaternion>(fieldInfo);
                    return;
                }
                if (fieldType == typeof(NetUUID)) {
                    CreateAccessors<NetUUID>(fieldInfo);
                    return;
                }
                if (fieldType == typeof(Guid)) {
                    CreateAccessors<Guid>(fieldInfo);
                }
            }

            /// <summary>
            /// Get wraps FieldInfo.GetValue, boxing value-type fields, and Set wraps
            /// FieldInfo.SetValue, which accepts the boxed value back.
            /// </summary>
            public void CreateAccessors<TField>(FieldInfo field) {
                Get = new Func<T, object>(field.GetValue);
                Set = new Action<T, object>(field.SetValue);
            }
        }
    }
}
