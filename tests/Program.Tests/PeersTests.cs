using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Bubbles_ME;
using DraraVel;
using DraraVel.Context;
using DraraVel.Network;
using FendaTo.Framework;
using IO.Ably;
using IO.Ably.Realtime;
using Newtonsoft.Json;
using RestIntegration;
using UnityEngine;
using Xunit;
using static DraraVel.Network.NetUtility;

namespace Program.Tests
{
    /// <summary>
    /// Two devices on one floor of a Pro workspace: the other device is played here by its own realtime client on the floor's
    /// channel, through the server's relay, speaking the framework's binary RPC packets as its network layer would.
    /// </summary>
    public class PeersTests : ToolsFloor, IClassFixture<AppHost>
    {
        public PeersTests(AppHost app) : base(app) { }

        /// <summary>The other device: its client on the floor's channel, and the RPCs it heard there, decoded (method, parameters).</summary>
        sealed class Peer
        {
            public readonly Guid Id = Guid.NewGuid();
            public readonly ConcurrentQueue<(string method, object[] p)> Heard = new();
            readonly AblyRealtime m_Client;
            readonly RealtimeChannel m_Channel;

            /// <summary>The RPC ids the layer mapped from its methods' names, copied when first read, once the app is on the channel: the
            /// other device keeps its own, while the app's layer clears this one as the floor closes, before the app's last message arrives.</summary>
            Dictionary<string, int> Ids => m_Ids ??= new((Dictionary<string, int>)typeof(BaseServerAbstractionLayer).GetField("m_RPCMethodMap", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));
            Dictionary<string, int> m_Ids;

            public Peer(string key, string floor)
            {
                m_Client = new AblyRealtime(new ClientOptions { Key = key, ClientId = Id.ToString() });
                m_Channel = m_Client.Channels.Get(floor + ":NETCOMM");
                m_Channel.Subscribe("net", m =>
                {
                    using var packet = new PacketSerializer((byte[])m.Data);
                    packet.DeserializeInt();
                    int method = packet.DeserializeByte();
                    packet.DeserializeByte();
                    Heard.Enqueue((Ids.Single(i => i.Value == method).Key, packet.DeserializeToParameterArray()));
                });
            }

            /// <summary>The messages dispatched to the floor's devices that the peer heard: name, type, sender and parameters.</summary>
            public IEnumerable<(string name, string type, string sender, object[] p)> Messages(string name) =>
                Heard.Where(h => h.method == "OnDispatchNetworkMessage" && (string)h.p[0] == name)
                    .Select(h => ((string)h.p[0], (string)h.p[1], (string)h.p[2], new PacketSerializer((byte[])h.p[3]).DeserializeToParameterArray()));

            /// <summary>A call of the layer's RPC method on the floor's other devices.</summary>
            public void Call(string method, params object[] args)
            {
                using var packet = new PacketSerializer();
                packet.Serialize((byte)Ids[method]);
                packet.Serialize((byte)0);
                packet.Serialize((byte)args.Length);
                foreach (var arg in args) packet.SerializeWithTypeIndex(arg);
                m_Channel.PublishAsync("net", packet.GetSizedByteArray());
            }

            /// <summary>A message dispatched to the floor's other devices under the peer's id.</summary>
            public void Send(string name, string type, params object[] p)
            {
                using var packet = new PacketSerializer();
                packet.Serialize((byte)p.Length);
                foreach (var arg in p) packet.SerializeWithTypeIndex(arg);
                Call("OnDispatchNetworkMessage", name, type, Id.ToString(), packet.GetBytes());
            }

            public void Close() => m_Client.Close();
        }

        /// <summary>
        /// A new user's floor in a Pro workspace, open, and the other device on its channel, announced once the app is on it (and
        /// the app's own announcement gone out).
        /// </summary>
        Peer Joined()
        {
            var floor = OpenFloor(true);
            var peer = new Peer((string)m_App.Get("/realtime/key", Token)["ablyApiKey"], floor.UuId);
            Host.Run(() => BaseServerAbstractionLayer.IsConnectedToServer);
            EngineLoop.RunUntil(() => false, 1);
            peer.Heard.Clear();
            peer.Send("NetworkPlayerConnected", "", peer.Id, "", 0, Vector3.zero, Quaternion.identity);
            Host.Run(() => BaseServerAbstractionLayer.NetworkPlayerRegistry.ContainsKey(peer.Id));
            return peer;
        }

        [Fact]
        public void APeerAnnouncingItselfOnTheFloorsChannelIsRegisteredAndAnswered()
        {
            var peer = Joined();
            Assert.True(BaseServerAbstractionLayer.MoreThanMeOnNetwork);
            Host.Run(() => peer.Messages("NetworkPlayerConnected").Any(m => BasicContext.LocalClientID.Equals(m.p[0])));
            // Both went through the server's relay: its history of the channel holds the peer's and the app's messages.
            var relayed = m_App.Get($"/realtime/channels/{UserData.CurrentFloorNode.UuId}:NETCOMM/messages?key={m_App.Get("/realtime/key", Token)["ablyApiKey"]}").AsArray().Select(m => (string)m["clientId"]);
            Assert.Contains(peer.Id.ToString(), relayed);
            Assert.Contains("NORMETO-local", relayed);

            // The floor closed: the app leaves under the same id.
            EditorTests.CloseFloor();
            Host.Run(() => peer.Heard.Any(h => h.method == "unRegisterPlayerNode" && BasicContext.LocalClientID.Equals(h.p[0])));
            peer.Close();
        }

        [Fact]
        public void ANodeCreatedMovedAndDeletedHereReachesThePeer()
        {
            var peer = Joined();
            var chair = PlaceChair(new Vector3(2, 0, 3));
            var id = chair.UniqueId;
            Host.Run(() => peer.Messages("NetworkSyncAndCreateAssetNode").Any(m => JsonConvert.DeserializeObject<NetworkNodeModel>((string)m.p[0]).id == id));
            Host.Run(() => !chair.NodeSyncComponent.Node.IsLocal, 20);
            // The app heard its own message come back, and built nothing again.
            Assert.Single(UnityEngine.Object.FindObjectsOfType<BaseNodeController>(), n => n.UniqueId == id);

            // Dragged: the layer's update of its synced fields, under its id.
            Touch(chair, new Vector3(5, 0, 1));
            Host.Run(() => peer.Heard.Any(h => h.method == "OnServerUpdate" && Guid.Parse(id).Equals(h.p[0])));
            Touch(chair);
            UnityEngine.Object.FindObjectOfType<MenuBar>().OnClickedDelete();
            Host.Run(() => peer.Messages("NetworkNodeDeleted").Any(m => m.type == id));
            peer.Close();
        }

        [Fact]
        public void ANodeThePeerCreatesMovesAndDeletesShowsOnTheFloor()
        {
            var peer = Joined();
            var wall = new NodeModel { UuId = Guid.NewGuid().ToString(), Title = "Peer wall", PrefabName = "Wall", Type = NodeType.Asset,
                Position = new Point3(1, 1, 1), Rotation = Point4.identity, Scale = new Point3(2, 2.7f, 0.15f),
                ParentUuId = UserData.CurrentFloorNode.UuId, ParentType = NodeType.Floor, LinkedFloorUUID = UserData.CurrentFloorNode.UuId };
            peer.Send("NetworkSyncAndCreateAssetNode", "Furnishing", JsonConvert.SerializeObject(new NetworkNodeModel(wall)));
            GameObject made = null;
            Host.Run(() => (made = GameObject.Find(wall.UuId)) != null && made.activeInHierarchy);
            Assert.True(UserData.GetNode(NodeType.Asset, wall.UuId)?.IsNetworkCreated);

            // Its layer's update of the node's synced fields: the node's id, then the position's index and value.
            using (var update = new PacketSerializer())
            {
                update.Serialize(Guid.Parse(wall.UuId));
                update.Serialize((byte)typeof(BaseNodeController).GetFields().Where(f => f.IsDefined(typeof(NetSyncField), false)).ToList().FindIndex(f => f.Name == "pos"));
                update.Serialize(new Vector3(3, 1, 4));
                peer.Call("OnServerUpdate", Guid.Parse(wall.UuId), peer.Id, update.ByteArray);
            }
            Host.Run(() => made.transform.position == new Vector3(3, 1, 4));

            peer.Send("NetworkNodeDeleted", wall.UuId);
            Host.Run(() => made == null);
            Assert.Null(UserData.GetNode(NodeType.Asset, wall.UuId));
            peer.Close();
        }

        [Fact]
        public void ADoorAPeerSnapsToAWallIsLinkedToItKeepsItOnTheServerAndIsUnsnapped()
        {
            var peer = Joined();
            var wall = FurnishingFactory.Instance.Create("Wall", new Point3(new Vector3(0, 0, 6)), Quaternion.identity, new Vector3(4, 2.7f, 0.15f)).GetComponent<BaseNodeController>();
            var door = FurnishingFactory.Instance.Create("Door", new Point3(new Vector3(1, 0, 5)), Quaternion.identity, Vector3.zero).GetComponent<BaseDoorController>();
            Host.Run(() => !door.NodeSyncComponent.Node.IsLocal && !wall.NodeSyncComponent.Node.IsLocal, 20);

            peer.Send("SnapTo", door.UniqueId, wall.UniqueId, new Vector3(1, 0, 6), Vector3.forward);
            Host.Run(() => door.IsSnapped && wall.ObjectConnected(door));
            OnServerSoon(() => Attributes(m_App, Token, door).Contains(wall.UniqueId));
            peer.Send("UnSnap", door.UniqueId);
            Host.Run(() => !door.IsSnapped && !wall.ObjectConnected(door));
            peer.Close();
        }
    }
}
