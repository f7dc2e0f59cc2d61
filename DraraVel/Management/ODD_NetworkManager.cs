using System;
using ODD_Eventing = DraraVel.Eventing;

namespace DraraVel.Management {
/// <summary>
/// Base for the network transport manager; a concrete subclass supplies every transport call and is
/// registered under I_ODD_NetworkManager.
/// </summary>
public abstract class ODD_NetworkManager : ODD_ManagerBase<I_ODD_NetworkManager>, I_ODD_NetworkManager {
	public ODD_NetworkManager () { }
	/// <summary>
	/// The messenger is torn down only when the garbage collector finalizes this object, not when
	/// the manager is cleared, so listeners can outlive Teardown.
	/// </summary>
	~ODD_NetworkManager () {
		Messenger.Destroy ();
	}

	/// <summary>
	/// Each manager instance owns its own messenger; it is created with the object, before
	/// Initialize runs.
	/// </summary>
	protected ODD_Eventing.ODD_Messenger Messenger = new ODD_Eventing.ODD_Messenger ();

	/// <summary>
	/// Returns whatever is registered under I_ODD_NetworkManager, or null when no network manager
	/// has been registered; no default is created for this interface.
	/// </summary>
	public static I_ODD_NetworkManager RegisteredInstance {
		get {
			return ODD_Manager.getManager<I_ODD_NetworkManager>();
		}
	}

	/// <summary>
	/// Sets the static Manager shortcut; if a later registration replaces this instance, Manager
	/// points at the newest one.
	/// </summary>
	public override void Initialize () {
		Manager = this;
	}

	/// <summary>
	/// Kept as an override point so subclasses can add start-up work after all managers are
	/// registered.
	/// </summary>
	public override void InitComplete () {
		base.InitComplete ();
	}

	/// <summary>
	/// Generates the network ID.
	/// </summary>
	/// <returns>The network ID.</returns>
	public abstract Guid GenerateNetworkID ();

	/// <summary>
	/// If true, networking traffic will not be sent out.
	/// </summary>
	/// <value><c>true</c> if suppress network traffic; otherwise, <c>false</c>.</value>
	protected static bool SuppressNetTraffic { get; set; }

    /// <summary>
    /// Initializes the server.
    /// </summary>
    /// <param name="serverInitCallback">Callback for when a server process is started.</param>
    /// <param name="dataCallback">Callback for when data has been received.</param>
    /// <param name="playerConnectCallback">Callback for when a player has connected.</param>
    /// <param name="disconnectCallback">Callback for when a player has disconnected.</param>
    /// <param name="concurrentConnectionMax">Max Client count supported before ignoring incoming packets.</param>
    /// <param name="port">Connection port.</param>
    /// <param name="password">Connection password.</param>
    /// 
    /// <returns>True if successful; false otherwise.</returns>
    public abstract bool InitializeServer(ODD_Eventing.ODD_EventManager.ManagedEventDelegate serverInitCallback,
		ODD_Eventing.ODD_EventManager.ManagedEventDelegate dataCallback, ODD_Eventing.ODD_EventManager.ManagedEventDelegate playerConnectCallback,
		ODD_Eventing.ODD_EventManager.ManagedEventDelegate disconnectCallback, 
		int concurrentConnectionMax = 32, int port = 35000, string password = "");

     /// <summary>
     /// Initializes the client.
     /// </summary>
     /// <param name="connectCallback">Callback for connection success.</param>
     /// <param name="dataCallback">Callback for when data has been received.</param>
     /// <param name="disconnectCallback">Callback for when disconnected.</param>
     /// <param name="playerConnectCallback">Listener for a callback for received connection notifications from other clients.</param>
     /// <param name="commID">(Optional) ID of the comms object to connect to.</param>
     /// <param name="ip">IP address of the server to connect to.</param>
     /// <param name="port">Connection port.</param>
     /// <param name="password">Connection password.</param>
     /// <returns>True if successful; false otherwise.</returns>
     public abstract bool InitializeClient(ODD_Eventing.ODD_EventManager.ManagedEventDelegate connectCallback,
		ODD_Eventing.ODD_EventManager.ManagedEventDelegate dataCallback, ODD_Eventing.ODD_EventManager.ManagedEventDelegate disconnectCallback,
		ODD_Eventing.ODD_EventManager.ManagedEventDelegate playerConnectCallback, string commID = "", string ip = "", int port = 35000, string password = "");

	/// <summary>
	/// Checks the client connection.
	/// </summary>
	/// <returns><c>true</c>, if client connection is active, <c>false</c> otherwise.</returns>
	/// <param name="clientID">Client identifier.</param>
	public abstract bool CheckClientConnectionActive (Guid clientID);

	/// <summary>
	/// Disconnects from the server.
	/// </summary>
	public abstract void DisconnectFromServer ();

	/// <summary>
	/// Disconnects the client.
	/// </summary>
	/// <param name="clientID">Client identifier.</param>
	public abstract void DisconnectClient (Guid clientID);

	/// <summary>
	/// Disconnects the client from the server.
	/// </summary>
	public abstract void ClientDisconnect ();

    /// <summary>
    /// Sends data to a target or global.
    /// </summary>
    /// <param name="data">Data to send.</param>
    /// <param name="target">Gather target address for packet.</param>
    public abstract void NetSend (string data, String target = "");

    /// <summary>
    /// Sends data to a target or global.
    /// </summary>
    /// <param name="data">Data to send.</param>
     /// <param name="target">Gather target address for packet.</param>
    public abstract void NetSend (byte[] data, String target = "");

	/// <summary>
	/// Sends data to a client, or gathers data and sends to all.
	/// </summary>
	/// <param name="data">Data to be sent.</param>
    public abstract void NetSendImmediate(byte[] data, String target);
	
	/// <summary>
    /// Pushes data onto the queue object. Meant for skipping a serialize step.
    /// </summary>
    /// <param name="data">Data to queue.</param>
    public abstract void SerializeAndSend (byte[] data, string target = "");

	/// <summary>
	/// Shuts down the network and this manager.
	/// </summary>
	public abstract void ShutDown ();
}
}
