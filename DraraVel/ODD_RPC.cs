using System;
using System.Reflection;

using UnityEngine;


using DraraVel;
using DraraVel.Network;
using DraraVel.Context;
using DraraVel.Management;


namespace DraraVel {
	/// <summary>
	/// A decorator class that tells the ODD Server down the line that a particular method 
	/// needs to be marked as read so that the server may be able to make the appropriate Remote Procedure Call (RPC).
	/// </summary>
	[AttributeUsage( AttributeTargets.Method )]
	public class ODD_RPC : Attribute {
		public bool IsServerBaseMethod { get; set; }
		
		//This allows us to Loop Back to the the RPC on the Server
		public bool AlwaysHandleOnServer { get; set; }
		
		//The ID Assigned to this RPC Procedure
		public int MethodID { get; set; }
		
		//RPC to Communicate Between Clients
		public bool PeerHandler { get; set; }
		
	}

	
	/// <summary>
	/// Identifies a connected peer by its id, IP address and port.
	/// </summary>
	public struct ODD_NetworkPlayer {
		public ODD_NetworkPlayer( Guid _id, string _ip, int _port ) {
			ipAddress = _ip;
			port = _port;
			id = _id;
		}
		public string ipAddress{get;}
		public int port{get;}
		public Guid id{get;}

		/// <summary>
		/// Two players are equal only when all three fields match. The IP address strings are
		/// compared by value.
		/// </summary>
		public static bool operator == (ODD_NetworkPlayer lhs, ODD_NetworkPlayer rhs) {
			return ( lhs.id == rhs.id && lhs.port == rhs.port && lhs.ipAddress == rhs.ipAddress);
        }
		
		public static bool operator != (ODD_NetworkPlayer lhs, ODD_NetworkPlayer rhs) {
			return ( lhs.id != rhs.id || lhs.port != rhs.port || lhs.ipAddress != rhs.ipAddress);
        }

		public override bool Equals( object obj ) {
			if (!(obj is ODD_NetworkPlayer)) {
				return false;
			}
			return ((ODD_NetworkPlayer)obj).id == this.id && ((ODD_NetworkPlayer)obj).port == this.port && ((ODD_NetworkPlayer)obj).ipAddress == this.ipAddress;
		}

		/// <summary>
		/// Every value returns the same hash, so equal players always share a hash code. Hashed
		/// collections therefore rely on Equals for every lookup.
		/// </summary>
		public override int GetHashCode()
		{
			return 0;
		}
	}

	/// <summary>
	/// Pairs a method with its argument array. The arguments must be in the method's parameter
	/// order to be invoked.
	/// </summary>
	public struct ODD_RPCCall {
		public MethodInfo m;
		public object[] args;

		public ODD_RPCCall( MethodInfo _m, object[] _args ) {
			m = _m;
			args = _args;
		}
	}
}
