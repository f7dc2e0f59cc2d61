/*
 * Runs a TCP messaging layer in which a process either listens for clients or connects to one
 * server, exchanging packets framed as a 4-byte Int32 length followed by that many payload bytes.
 * Net is the entry point: it builds a NetServer (a Listener accepting sockets) or a NetClient (a
 * Connector dialing out) and routes sends through whichever role was set up. Every live
 * connection, on either side, becomes a ClientComm kept in the static ClientController list,
 * pairing a SendPacket for blocking writes with a ReceivePacket that reads one framed packet per
 * asynchronous receive and raises OnDataReceived. Sends with no target id go to every entry in
 * that list, which is locked on itself for each access. When a server password is set, each
 * client's first packet must carry it before any of its data is delivered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Net;
using DraraVel.Eventing;

namespace DraraVel.Network
{

    public class Net : DraraVel.Management.ODD_NetworkManager
    {
        /// <summary>
        /// Set by each constructor, so the last Net created wins; ShutDown works through this field
        /// rather than through this.
        /// </summary>
        public static Net Instance;

		public NetServer Server;

		public NetClient Client;

		bool IsServer;

		/// <summary>
		/// Counts ids handed out since the last ShutDown; the ids themselves are random Guids and
		/// do not depend on it.
		/// </summary>
		public static ulong uIDCounter = 0;

		public Net()
        {
            Instance = this;
		}

		/// <summary>
		///     Generates a Network Id
		/// </summary>
		public override Guid GenerateNetworkID()
		{
			uIDCounter++;
			return Guid.NewGuid();
		}

		public override bool InitializeServer(ODD_EventManager.ManagedEventDelegate serverInitCallback, ODD_EventManager.ManagedEventDelegate dataCallback, ODD_EventManager.ManagedEventDelegate playerConnectCallback, ODD_EventManager.ManagedEventDelegate disconnectCallback, int concurrentConnectionMax = 32, int port = 35000, string password = "")
        {
            // A second call while a server exists returns false and changes nothing; ShutDown
            // nulls Server so a new one can be created.
            if (Server != null)
                return false;

            // The NetServer constructor starts listening at once; concurrentConnectionMax becomes
            // the listen backlog, the queue length of pending connections, not a limit on
            // connected clients.
            Server = new NetServer(serverInitCallback, dataCallback, port, concurrentConnectionMax, password);
            // These are assigned only after the constructor has returned and listening has begun,
            // so a client accepted in that gap finds OnClientConnect null and raises no connect
            // event.
            Server.OnClientConnect = playerConnectCallback;
            Server.OnClientDisConnect = disconnectCallback;

			// Selects Server as the target of Comm for all later sends.
			IsServer = true;

			return true;
        }

		/// <summary>
		/// Initializes the client.
		/// </summary>
		/// <param name="connectCallback">Managed Event Connect Callback Delegate</param>
		/// <param name="dataCallback">Managed Event Data Callback Delegate</param>
		/// <param name="disconnectCallback">Managed Event Disconnect Callback Delegate</param>
		/// <param name="commID">Comm identifier.</param>
		/// <param name="ip">Ip.</param>
		/// <param name="port">Port.</param>
		/// <param name="password">Password.</param>
		public override bool InitializeClient(ODD_EventManager.ManagedEventDelegate connectCallback, ODD_EventManager.ManagedEventDelegate dataCallback, ODD_EventManager.ManagedEventDelegate disconnectCallback, ODD_EventManager.ManagedEventDelegate playerConnectCallback, string commID = "", string ip = "", int port = 35000, string password = "")
        {
            Console.WriteLine("InitializeClient");
            // An empty ip returns false and leaves any existing client untouched.
            if (ip != "")
			{
				// if a client exists shut it down
				if (Client != null) ClientDisconnect();
                // The NetClient constructor connects synchronously, sleeping 500 ms before the
                // attempt and 250 ms after success; a failed connect is reported through
                // connectCallback while this method still returns true.
                Client = new NetClient(connectCallback, dataCallback, ip, port, password);
				Client.OnClientDisConnect = disconnectCallback;
				return true;
			}
            return false;
		}
        public override bool CheckClientConnectionActive(Guid clientID)
        {
            // The dictionary indexer throws KeyNotFoundException for an id with no recorded ping;
            // for example, a last ping 179 s ago returns true and one 180 s ago returns false.
            if ((DateTime.Now - ClientController.ClientsLastPing[clientID]).TotalSeconds >= 180)
                return false;

            return true;
        }

		public override void DisconnectFromServer()
        {
            ClientDisconnect();
		}

        public override void DisconnectClient(Guid clientID)
        {
            try
            {
                // An unknown id gives index -1, the list indexer throws
                // ArgumentOutOfRangeException, the catch logs it and RemoveClient is not reached.
                lock (ClientController.Clients) ClientController.Clients[ClientController.Clients.FindIndex(x => x.Id == clientID)].Shutdown();
                ClientController.RemoveClient(clientID);
            }
            catch (Exception ex)
            {
                Console.WriteLine("DisconnectClient: " + ex.Message);
            }
        }

        public override void ClientDisconnect()
		{
			if (Client != null)
				Client.Disconnect();
			// Client is cleared even when Disconnect returned early because no connection was ever
			// made.
			Client = null;
		}

        /// <summary>
        /// Server.ShutDown closes only the listening socket; connections already accepted stay in
        /// ClientController.
        /// </summary>
        public override void ShutDown()
        {
            if (Net.Instance.Server != null)
                Net.Instance.Server.ShutDown();

            if (Net.Instance.Client != null)
                Net.Instance.Client.ShutDown();

            Net.Instance.Server = null;
            Net.Instance.Client = null;

            uIDCounter = 0;
        }



        // The server sends to one client by its id, or to all; a client sends to the server.
        NetComm Comm => IsServer ? Server : Client;

        /// <summary>
        /// An empty or unparsable target, such as "" or "abc", becomes Guid.Empty, which
        /// NetComm.NetSend treats as send to all.
        /// </summary>
        static Guid TargetID(string target) => Guid.TryParse(target, out Guid id) ? id : Guid.Empty;

        /// <summary>
        /// The string is serialized first, then NetSend(byte[]) adds the sized framing through
        /// Comm.SerializeAndSend.
        /// </summary>
        public override void NetSend(string data, string target = "")
        {
            using (NetUtility.PacketSerializer ps = new NetUtility.PacketSerializer())
            {
                ps.Serialize(data);
                NetSend(ps.ByteArray, target);
            }
        }

        public override void NetSend(byte[] data, string target = "")
        {
            // With neither a server nor a client set up, Comm is null and nothing is sent, with no
            // error.
            Comm?.SerializeAndSend(data, TargetID(target));
        }

        public override void NetSendImmediate(byte[] data, string target = "")
        {
            // Takes exactly the same path as NetSend; there is no separate immediate queue.
            NetSend(data, target);
        }

		public override void SerializeAndSend(byte[] data, string target = "")
        {
            using (NetUtility.PacketSerializer ps = new NetUtility.PacketSerializer(data))
            {
                // The already sized array goes to NetSend(byte[]), which passes it through
                // GetSizedByteArray again in Comm.SerializeAndSend.
                NetSend(ps.GetSizedByteArray(), target);
            }
        }

        /// <summary>
        /// Net Comm
        /// </summary>
        public class NetComm
        {
            /// <summary>
            /// Raised with the accepted client's id, ip and port by Listener.AcceptCallback.
            /// </summary>
            public ODD_EventManager.ManagedEventDelegate OnClientConnect;

			public ODD_EventManager.ManagedEventDelegate OnClientDisConnect;

			public ODD_EventManager.ManagedEventDelegate OnDataReceived;

			public ODD_EventManager.ManagedEventDelegate OnConnectedToServer;

			public ODD_EventManager.ManagedEventDelegate OnServerInitialized;

			/// <summary>
			/// Only the data, connect and init delegates are cleared; OnClientConnect and
			/// OnClientDisConnect keep their targets.
			/// </summary>
			~NetComm()
			{
				OnDataReceived = null;
				OnConnectedToServer = null;
				OnServerInitialized = null;
			}

            /// <summary>
            /// GetSizedByteArray gives the framed form that ReceivePacket.ReceiveCallback reads as
            /// header plus payload.
            /// </summary>
            public void SerializeAndSend(byte[] data, Guid ID)
			{
				using (NetUtility.PacketSerializer ps = new NetUtility.PacketSerializer(data))
				{
                    NetSend(ps.GetSizedByteArray(), ID);
				}
			}

            public void NetSend(byte[] data, Guid ID)
            {
                if (ID == Guid.Empty)
                {
                    // The lock is held for the whole broadcast, and each SendData sleeps 1 ms and
                    // blocks on the socket, so 20 clients keep the list locked for at least 20 ms,
                    // stalling AddClient and RemoveClient meanwhile.
                    lock (Net.ClientController.Clients)
                    foreach (ClientComm ct in Net.ClientController.Clients)
                    {
						if (ct != null) ct.SendData(data);
                    }
                }
                else
                {
                    lock (Net.ClientController.Clients)
                    {
                        // Find the Client
                        // send the packet to Connector state object
                        Net.ClientController.Clients.Find(x => x.Id == ID)?.SendData(data);
                    }
                }
            }

            /// <summary>
            /// Unlike SerializeAndSend, this sends ps.ByteArray as it is, without passing it
            /// through GetSizedByteArray.
            /// </summary>
            public void NetSend(string data, Guid ID)
            {
                using (NetUtility.PacketSerializer ps = new NetUtility.PacketSerializer())
                {
                    ps.Serialize(data);
                    if (ID == Guid.Empty)
                    {
                        lock (Net.ClientController.Clients)
                        foreach (ClientComm ct in Net.ClientController.Clients)
                        {
                            ct?.SendData(ps.ByteArray);
                        }
                    }
                    else
                    {
                        lock (Net.ClientController.Clients)
                        {
                            // Find the Client
                            // send the packet to Connector state object
                            ClientComm cc = Net.ClientController.Clients.Find(x => x.Id == ID);
							if (cc != null) cc.SendData(ps.ByteArray);
                        }
                    }
                }
            }
        }

        private static class ClientController
        {
            /// <summary>
            /// One static list serves both the server and client roles in the process; every read
            /// or change locks on the list itself.
            /// </summary>
            public static List<ClientComm> Clients = new List<ClientComm>();

            /// <summary>
            /// A concurrent dictionary, so ping updates from receive threads need no lock;
            /// RemoveClient leaves entries here in place.
            /// </summary>
            public static System.Collections.Concurrent.ConcurrentDictionary<Guid, DateTime> ClientsLastPing = new System.Collections.Concurrent.ConcurrentDictionary<Guid, DateTime>();


            public static ClientComm AddClient(Socket socket, NetComm netCom)
            {
                // The ClientComm constructor already starts receiving, before the connection is
                // added to the list.
                ClientComm cc = new ClientComm(socket, Net.Instance.GenerateNetworkID(), netCom);
                lock (ClientController.Clients) ClientController.Clients.Add(cc);
                // Seeding the ping here gives CheckClientConnectionActive an entry before the
                // first packet arrives.
                ClientsLastPing[cc.Id] = DateTime.Now;
                return cc;
            }

            public static void RemoveClient(Guid id)
            {
                try
                {
                    lock (ClientController.Clients)
                    if (ClientController.Clients.Count > 0)
                    {
                        // FindIndex returns -1 for an id not in the list, so the bounds check
                        // turns an unknown id into a no-op.
                        var ix = ClientController.Clients.FindIndex(x => x.Id == id);
                        if (ix >= 0 && ix < ClientController.Clients.Count)
                        {
                            ClientController.Clients.RemoveAt(ix);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("RemoveClient: " + ex.Message);
                }
            }

            public static void ShutDown()
            {
                // c stays 0: each pass shuts down and removes the head of the list until it is
                // empty.
                int c = 0;
                lock (ClientController.Clients)
                while(ClientController.Clients.Count > 0)
                {
                    ClientController.Clients[c].Shutdown();
                    ClientController.Clients.RemoveAt(c);
                }
            }
		}

        public class SendPacket
        {
            /// <summary>
            /// The same socket as the owning ClientComm and its ReceivePacket.
            /// </summary>
            Socket _sendSocket;

            public SendPacket(Socket sendSocket)
            {
                _sendSocket = sendSocket;
            }

            private void SendCallBack(IAsyncResult AR)
            {
                //check if the socket is connected with server
                Socket senderForBegin = (Socket)AR.AsyncState;
                if (senderForBegin != null && senderForBegin.Connected)
                    try
                    {
                        senderForBegin.EndSend(AR);
                    }
                    catch (Exception)
                    {
                    }
            }

            public int Send(byte[] data)
            {
                try
                {
                    // The 1 ms pause is taken on every send, so a burst of 100 sends takes at
                    // least 100 ms.
                    Thread.Sleep(1);
                    // Returns the byte count Socket.Send reports, or 0 when the socket is gone,
                    // disconnected or the send threw.
                    if (_sendSocket != null && _sendSocket.Connected)
                        return _sendSocket.Send(data);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Send: " + ex.Message);
                }
                return 0;
            }

            public int Send(string data)
            {
                try
                {
                    byte[] bytesSent = UTF8Encoding.Default.GetBytes(data);
                    return Send(bytesSent);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Send: " + ex.Message);
                }
                return 0;
            }

            public void ShutDown()
            {
                // Dropping the reference makes later Send calls return 0; closing the socket is
                // left to ClientComm.Shutdown.
                _sendSocket = null;
            }
        }

        public class ReceivePacket
        {

            /// <summary>
            /// Set by ShutDown; checked at the start of each callback and before each payload
            /// chunk.
            /// </summary>
            private bool m_ShuttingDown;
            /// <summary>
            /// Kept per connection, so each client's password is checked once, on its first packet.
            /// </summary>
            private bool m_PasswordChecked;
            /// <summary>
            /// Holds the 4-byte length header; reallocated by every StartReceiving and nulled once
            /// the header is parsed.
            /// </summary>
            private byte[] m_buffer;
            private Socket m_receiveSocket;
            private ClientComm m_OwnerClient;
			private NetComm m_NetComm;

			private NetComm NComm
			{
				get
				{
					if (m_NetComm != null) return m_NetComm;
					return m_OwnerClient?.NComm;
				}
			}

			public ReceivePacket(Socket receiveSocket, ClientComm owner)
			{
				m_receiveSocket = receiveSocket;
				m_OwnerClient = owner;
				// Captured once here; ClientComm assigns its NetComm before creating this object,
				// so the value is already set.
				m_NetComm = m_OwnerClient.NComm;
			}

            public void StartReceiving()
            {
                try
                {
                    // Only the header is read asynchronously; the payload is read with blocking
                    // calls inside ReceiveCallback.
                    m_buffer = new byte[4];
                    if (m_receiveSocket != null && m_receiveSocket.Connected) 
                        m_receiveSocket.BeginReceive(m_buffer, 0, m_buffer.Length, SocketFlags.None, new AsyncCallback(ReceiveCallback), null);
                }
                catch (Exception)
                {
                }
            }


            private void ReceiveCallback(IAsyncResult AR)
            {
				//Check how much bytes are recieved and call EndRecieve to finalize handshake
				try
				{
					if (m_ShuttingDown) return;

					if (m_receiveSocket == null || !m_receiveSocket.Connected) return;

					// EndReceive may return 1 to 4 header bytes; zero means the peer closed.
					int pSize = m_receiveSocket.EndReceive(AR);

					if (pSize > 0)
					{
						// For example, with pSize 1 this reads the remaining 3 bytes at offset 1
						// before the length is parsed.
						while (pSize < m_buffer.Length)
						{
							int headerRead = m_receiveSocket.Receive(m_buffer, pSize, m_buffer.Length - pSize, SocketFlags.None);
							if (headerRead <= 0)
							{
								Disconnect();
								return;
							}
							pSize += headerRead;
						}

						// BitConverter uses the machine's byte order, so a header of 40000 gives
						// tSize 40000 only when both ends share that order.
						int tSize = System.BitConverter.ToInt32(m_buffer, 0);
						m_buffer = null;

						// A negative length cannot be satisfied, so the connection is dropped.
						if (tSize < 0)
						{
							Disconnect();
							return;
						}

						// the packet grows only with the bytes that actually arrive
						byte[] rawPacket = new byte[Math.Min(tSize, Math.Max(m_receiveSocket.ReceiveBufferSize, 1))];
						byte[] pbuffer;
						int totalReceived = 0;
						// For tSize 40000 with a 16384-byte chunk buffer, reads ask for at most
						// 16384, 16384, then 7232 bytes, fewer if the socket returns less.
						int currentlyNeededSize = tSize;

						using (MemoryStream packetStream = new MemoryStream())
						{
							// A tSize of 0 skips the loop and delivers an empty payload.
							while (currentlyNeededSize > 0)
							{
								// enable other threads to work
								Thread.Sleep(1);

								// A ShutDown mid-packet returns without posting another receive.
								if (m_ShuttingDown) return;

								// Blocks the callback thread until some bytes arrive or the peer
								// closes.
								pSize = m_receiveSocket.Receive(rawPacket, Math.Min(rawPacket.Length, currentlyNeededSize), SocketFlags.None);

								if (pSize <= 0)
								{
									Disconnect();
									return;
								}

								packetStream.Write(rawPacket, 0, pSize);

								totalReceived += pSize;
								currentlyNeededSize = tSize - totalReceived;
							}

							pbuffer = packetStream.ToArray();
						}

						// Refreshed on every complete packet, the password packet included, which
						// keeps CheckClientConnectionActive true.
						ClientController.ClientsLastPing[m_OwnerClient.Id] = DateTime.Now;
						// Applies only on the server side with a non-empty password; the matching
						// password packet is consumed and never reaches OnDataReceived.
						if (m_NetComm is NetServer server && !string.IsNullOrEmpty(server.Password) && !m_PasswordChecked)
						{
							// A client's first packet is its password; a wrong one closes the connection.
							if (new NetUtility.PacketSerializer(pbuffer).DeserializeString() != server.Password)
							{
								Disconnect();
								return;
							}
							m_PasswordChecked = true;
						}
						else if( m_NetComm?.OnDataReceived != null) m_NetComm.OnDataReceived("", m_OwnerClient.Id, pbuffer);

						// The next header read is posted only after the whole packet is handled,
						// so packets on one connection are processed one at a time, in order.
						StartReceiving();
					}
					else
					{
						// A read of zero bytes means the peer closed the connection.
						Disconnect();
					}
				}
				catch(Exception ex)
				{
					Console.WriteLine("ReceiveCallback: " + ex.Message);
					// A still-connected socket treats the error as affecting just this packet and
					// restarts reading; otherwise the connection is dropped.
					if (m_receiveSocket != null && !m_receiveSocket.Connected)
					{
						Disconnect();
					}
					else
					{
						StartReceiving();
					}
				}
            }

            private void Disconnect()
            {
                // The socket is closed only if still connected, but removal and the disconnect
                // event happen either way.
                if (m_receiveSocket != null && m_receiveSocket.Connected)
                {
                    try
                    {
                        Console.WriteLine("Client Disconnected");
						m_receiveSocket.Shutdown(SocketShutdown.Both);
						Thread.Sleep(100);
						m_receiveSocket.Disconnect(false);
						m_receiveSocket.Close();
					}
					catch (Exception ex)
					{
						Console.WriteLine("Disconnect: " + ex.Message);
					}
                }
                ClientController.RemoveClient(m_OwnerClient.Id);
				// The event is raised with an empty string, the connection id and 1.
				if (m_OwnerClient?.NComm?.OnClientDisConnect != null) m_OwnerClient.NComm.OnClientDisConnect(string.Empty,  m_OwnerClient.Id, 1);
                m_OwnerClient = null;
            }

            public void ShutDown()
            {
                m_ShuttingDown = true;
                // The socket itself is not closed here; ClientComm.Shutdown does that.
                m_receiveSocket = null;
            }
        }

        public class ClientComm
        {
            private NetComm m_NetCom;

            private Socket _socket;

			public ReceivePacket m_ReceivePacket;

            public SendPacket m_SendPacket;

			/// <summary>
			/// Receiving starts before _socket, the buffer sizes and Id are assigned in the lines
			/// below.
			/// </summary>
			public ClientComm(Socket socket, Guid id, NetComm NetCom)
			{
				m_NetCom = NetCom;
				m_ReceivePacket = new ReceivePacket(socket, this);
				m_SendPacket = new SendPacket(socket);

				// start recieve thread
				m_ReceivePacket.StartReceiving();

				// load socket
				_socket = socket;

				// setup buffer
				_socket.ReceiveBufferSize = 16384;
				// ReceiveCallback sizes its chunk buffer from ReceiveBufferSize, so 16384 bounds
				// each payload read.
				_socket.SendBufferSize = 16384;

				// set client ID
                Id = id;
			}

            public int SendData(byte[] data)
            {
                return m_SendPacket.Send(data);
            }

            public int SendData(string data)
            {
                return m_SendPacket.Send(data);
            }

            /// <summary>
            /// The connection is not removed from ClientController here; callers do that with
            /// RemoveClient.
            /// </summary>
            internal void Shutdown()
            {
                // shut down the socket
                if (_socket.Connected)
                {
                    try
                    {
                        Console.WriteLine("Shutting socket down");
						_socket.Shutdown(SocketShutdown.Both);
						Thread.Sleep(100);
						// Linger enabled with a zero timeout makes Close reset the connection at
						// once, discarding unsent data.
						LingerOption tmpLing = new LingerOption(true, 0);
						_socket.LingerState = tmpLing;
						_socket.Close();
					}
					catch(Exception ex)
					{
						Console.WriteLine("Shutdown: " + ex.Message);
					}
				}

				// The send and receive wrappers are stopped even when the socket was no longer
				// connected.
				m_SendPacket.ShutDown();
				m_ReceivePacket.ShutDown();
				_socket.Dispose();
				_socket = null;
			}

            public NetComm NComm
            {
                get { return m_NetCom; }
                set { m_NetCom = value; }
            }

            public Guid Id { get; set; }

            /// <summary>
            /// Set only by Listener.AcceptCallback, from the accepted socket's remote endpoint.
            /// </summary>
            public int port { get; set; }

            public string ip { get; set; }
        }

        public class Connector
        {
            /// <summary>
            /// After a successful connect, the same socket is handed to the ClientComm in m_Client.
            /// </summary>
            Socket m_ConnectingSocket = null;
            public Socket clientSocket
            {
                get { return m_ConnectingSocket; }
			}

            string m_IP;

			int m_Port;

			string m_Password;

			private ClientComm m_Client;
			public ClientComm client
			{
				get { return m_Client; }
			}

            NetComm m_NetComm;
            public NetComm netComm
            {
                get { return m_NetComm; }
            }

            public Connector(NetComm netComm, string iP, int port, string password)
            {
                m_NetComm = netComm;
                m_IP = iP;
                m_Port = port;
                m_Password = password;
            }

            ~Connector()
            {
                m_NetComm = null;
			}

			public void Connect()
			{
				Console.WriteLine("ODD_NET.Connect - Creating Socket");

				// IPv4 TCP only; NoDelay disables Nagle's algorithm so small packets go out
				// without batching.
				m_ConnectingSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				m_ConnectingSocket.NoDelay = true;

				Console.WriteLine("ODD_NET.Connect - Socket Created");

				// IPAddress.Parse runs outside the try, so a string that is not an address, such
				// as a host name, throws FormatException out of Connect.
				IPEndPoint endpoint = new IPEndPoint(IPAddress.Parse(m_IP), m_Port);

                // Connect blocks, and the first failure returns, so each Connect call makes a
                // single attempt preceded by a 500 ms sleep.
                while (!m_ConnectingSocket.Connected)
                {
					Thread.Sleep(500);
                    try
                    {
						m_ConnectingSocket.Connect(endpoint);

						Console.WriteLine("ODD_NET.Connect - Socket Connect Called");
					}
					catch(Exception ex)
					{
						Console.WriteLine("Connect: " + ex.Message);
						// Failure is reported with the exception's hash code and message; m_Client
						// stays null.
						if (m_NetComm?.OnConnectedToServer != null) m_NetComm.OnConnectedToServer(string.Empty, ex.GetHashCode(), ex.Message, 0);
						return;
                    }
				}

				SetupForReceiveing();
			}

            private void SetupForReceiveing()
            {
                Thread.Sleep(250);
				// Success is reported with code 0 and an empty message, before the connection is
				// in ClientController and before Net.Client is assigned.
				if (m_NetComm?.OnConnectedToServer != null) m_NetComm.OnConnectedToServer(string.Empty, 0, string.Empty, 0);
				m_Client = ClientController.AddClient(m_ConnectingSocket, m_NetComm);
				// The password goes out as the first packet in sized framing, matching the
				// server's header-then-payload read and its first-packet check.
				if (!string.IsNullOrEmpty(m_Password))
				{
					using (NetUtility.PacketSerializer ps = new NetUtility.PacketSerializer())
					{
						ps.Serialize(m_Password);
						m_Client.SendData(ps.GetSizedByteArray());
					}
				}
            }

            internal void ShutDown()
            {
                m_Client.Shutdown();
                m_Client = null;
                m_ConnectingSocket = null;
            }
        }

        public class NetClient : NetComm
        {
			/// <summary>
			/// Replaced on every Connect call.
			/// </summary>
			protected Connector m_ClientConnector;

			public NetClient(ODD_EventManager.ManagedEventDelegate onConnectedToServer, ODD_EventManager.ManagedEventDelegate onDataReceived, string IP, int port = 35000, string password = "")
            {
                Connect(onConnectedToServer, onDataReceived, IP, port, password);
            }

			public void Connect(ODD_EventManager.ManagedEventDelegate onConnectedToServer, ODD_EventManager.ManagedEventDelegate onDataReceived, string IP, int port = 35000, string password = "")
            {
                Console.WriteLine("ODD_NET.Connect");
                // A connected connector is torn down before being replaced.
                if (m_ClientConnector != null && m_ClientConnector.clientSocket.Connected)
                {
                    Disconnect();
                }

                // The callbacks are set before connecting because Connector.Connect raises
                // OnConnectedToServer synchronously.
                OnDataReceived = onDataReceived;
                OnConnectedToServer = onConnectedToServer;

                m_ClientConnector = new Connector(this, IP, port, password);
                m_ClientConnector.Connect();
            }

            public void  Disconnect()
            {
                // A connection that never succeeded has no id, so this returns early and keeps all
                // callbacks.
                Guid id = m_ClientConnector.client?.Id ?? Guid.Empty;
                if (id == Guid.Empty)
                    return;

                // Cleared before closing, so no data or connect events reach the caller during
                // teardown.
                OnDataReceived = null;
				OnConnectedToServer = null;
                if (m_ClientConnector.clientSocket.Connected)
                {
                    try
                    {
                        m_ClientConnector.clientSocket.Shutdown(SocketShutdown.Both);
                        Thread.Sleep(100);
                        LingerOption TempLinger = new LingerOption(true, 0);
                        m_ClientConnector.clientSocket.LingerState = TempLinger;
                        m_ClientConnector.clientSocket.Close();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Disconnect: " + ex.Message);
                        m_ClientConnector.clientSocket.Dispose();
                    }
                }
                ClientController.RemoveClient(id);
				// client.NComm is this NetClient, so the OnClientDisConnect set by
				// InitializeClient receives an empty string, the id and 1.
				if (m_ClientConnector?.client?.NComm?.OnClientDisConnect != null) m_ClientConnector.client.NComm.OnClientDisConnect(string.Empty, id, 1);
				// Stops the ClientComm's send and receive wrappers and disposes the socket already
				// closed above.
				m_ClientConnector.ShutDown();
				m_ClientConnector = null;
				OnClientDisConnect = null;
            }

            internal void ShutDown()
            {
				Disconnect();
			}
        }

        public class Listener
        {
            public Socket ListenerSocket;

            public int port = 35000;

            int backLog;

            NetComm m_NetComm;

            /// <summary>
            /// Lets the accept callback that completes when the listener closes return without
            /// doing anything.
            /// </summary>
            bool shuttingDown;

            public Listener(NetComm ownerCommObject, int _port = 35000, int _connectionBacklog = 10)
            {
                m_NetComm = ownerCommObject;
                port = _port;
                backLog = _connectionBacklog;
                ListenerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            }

            public void StartListening()
            {
                try
                {
                    // Bind the socket to the local end point and listen for incoming connections
                    ListenerSocket.Bind(new IPEndPoint(IPAddress.Any, port));
                    ListenerSocket.Listen(backLog);
                    ListenerSocket.BeginAccept(new AsyncCallback(AcceptCallback), ListenerSocket);
                    Console.WriteLine(string.Format("Listening started on Port: {0} protocol type: {1}", port, ProtocolType.Tcp));
					// Raised only when bind and listen succeed; a failure such as a port already
					// in use is only logged.
					if (m_NetComm?.OnServerInitialized != null) m_NetComm.OnServerInitialized(string.Empty);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("StartListening: " + ex.Message);
                }
            }

            public void AcceptCallback(IAsyncResult ar)
            {
                try
                {
                    if (shuttingDown) return;
					Console.WriteLine(string.Format("Accept CallBack port: {0} protocol type: {1}", port, ProtocolType.Tcp));

					// The next accept is posted first, so a connection that fails here doesn't stop the listening.
					ListenerSocket.BeginAccept(new AsyncCallback(AcceptCallback), ListenerSocket);
                    Socket socket = ListenerSocket.EndAccept(ar);
                    // AddClient starts receiving on the new socket immediately, before the connect
                    // event is raised.
                    ClientComm CC = ClientController.AddClient(socket, m_NetComm);
                    CC.ip = ((IPEndPoint)socket.RemoteEndPoint).Address.ToString();
                    CC.port = ((IPEndPoint)socket.RemoteEndPoint).Port;
                    Console.WriteLine(string.Format("Client Connected - ConnectionID: {0}", CC.Id));
                    // The event carries an empty string, the new id, the remote ip and the remote
                    // port.
                    if (m_NetComm?.OnClientConnect != null) m_NetComm.OnClientConnect(string.Empty, CC.Id, CC.ip, CC.port);
				}
                catch (Exception ex)
                {
                    Console.WriteLine("AcceptCallback: " + ex.Message);
                }
            }

            internal void ShutDown()
            {
                // Set before closing so the pending accept that the close completes returns early.
                shuttingDown = true;
                try
                {
                    ListenerSocket.Shutdown(SocketShutdown.Both);
                    Thread.Sleep(100);
                    LingerOption TempLinger = new LingerOption(true, 0);
                    ListenerSocket.LingerState = TempLinger;
                    ListenerSocket.Close();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("ShutDown: " + ex.Message);
                    ListenerSocket.Close();
                }
            }
        }

        public class NetServer : NetComm
        {
            protected Listener m_listener;

			/// <summary>
			/// Set, each client's first packet must be this password before its data is taken.
			/// </summary>
			public string Password;

			/// <summary>
			/// The default port here is 25000, while InitializeServer always passes its own port,
			/// 35000 by default.
			/// </summary>
			public NetServer(ODD_EventManager.ManagedEventDelegate onServerInitialized, ODD_EventManager.ManagedEventDelegate onDataReceived,int port = 25000,int connectionBacklog = 10, string password = "")
            {
                Password = password;
                OnDataReceived = onDataReceived;
				// Password and callbacks must be set before the listener starts, since
				// StartListening raises OnServerInitialized synchronously and accepted clients
				// read Password.
				OnServerInitialized = onServerInitialized; 

                m_listener = new Listener(this, port, connectionBacklog);
                m_listener.StartListening();
            }

            internal void ShutDown()
            {
                // Only the listening socket is closed; accepted connections are left open in
                // ClientController.
                m_listener.ShutDown();
            }
        }
    }
}
