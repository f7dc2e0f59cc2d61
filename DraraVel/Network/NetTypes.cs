using System;
using System.Threading;
using UnityEngine;

namespace DraraVel
{
    /// <summary>
    /// Where an object has authority to update.
    /// </summary>
    public enum AuthorityContext
    {
        interactive,
        client,
        server,
        Local,
        Networked
    }

    /// <summary>
    /// Who receives a network RPC.
    /// </summary>
    public enum ODD_RPCMode
    {
        server,
        others,
        all
    }

    public delegate void ServerEventDelegate(byte[] packet);
    public delegate void ServerStatusDelegate(int status);
    public delegate bool ServerSyncDelegate();
    public delegate void ExtractMetaDelegate(byte[] packet);

    /// <summary>
    /// The voice channel of a networked object.
    /// </summary>
    public interface INetworkVOXController
    {
        void InitNetworkVOXController(BaseNetworkBroker broker);
    }

    /// <summary>
    /// Holds the broker of a networked object for its voice channel; no voice device is driven here.
    /// </summary>
    public class NetworkVOXController : MonoBehaviour, INetworkVOXController
    {
        public BaseNetworkBroker Broker { get; private set; }

        public void InitNetworkVOXController(BaseNetworkBroker broker)
        {
            Broker = broker;
        }
    }
}

namespace DraraVel.Network
{
    /// <summary>
    /// Hands out ids that are unique within the process.
    /// </summary>
    public class NetIDGen
    {
        private static NetIDGen m_Instance;
        private long m_LastId;

        public static NetIDGen Instance()
        {
            if (m_Instance == null)
            {
                Interlocked.CompareExchange(ref m_Instance, new NetIDGen(), null);
            }
            return m_Instance;
        }

        public ulong nextId()
        {
            return (ulong)Interlocked.Increment(ref m_LastId);
        }
    }
}
