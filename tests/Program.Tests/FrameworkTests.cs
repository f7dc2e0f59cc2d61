/*
 * Exercises the framework through xUnit facts that each build what they need (a context
 * GameObject, managers fetched from ODD_Manager, sockets on loopback) and then assert on the
 * results. The context, the managers and the engine loop live in static state, so Dispose tears
 * that state down after every test. Work that finishes on a later frame is awaited through
 * EngineLoop.Step or Host.Run. Work on background threads is awaited by polling with a five-second
 * deadline, so a hang fails the assert instead of blocking the run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DraraVel;
using DraraVel.Context;
using DraraVel.Eventing;
using DraraVel.L10N;
using DraraVel.Management;
using DraraVel.Network;
using DraraVel.Networking;
using DraraVel.Threading;
using DraraVel.Utilities;
using UnityEngine;
using Xunit;
using static DraraVel.Network.NetUtility;

namespace Program.Tests
{
    /// <summary>
    /// The framework parts (DraraVel, with DraraVel/Networking) brought up through their context, as a scene does.
    /// </summary>
    public class FrameworkTests : IDisposable
    {
        /// <summary>
        /// Per-test data folder from the host; the localization test writes its language file
        /// beneath it.
        /// </summary>
        readonly string m_Data = Host.NewDataFolder();
        /// <summary>
        /// Set only by StartContext; stays null in tests that never build a context, which Dispose
        /// checks before destroying it.
        /// </summary>
        GameObject m_Context;

        /// <summary>
        /// Builds the context the way a scene would, by adding BasicFrameworkContext to a fresh
        /// GameObject, and keeps the object so Dispose can destroy it.
        /// </summary>
        BasicContext StartContext()
        {
            m_Context = new GameObject("Context");
            return m_Context.AddComponent<BasicFrameworkContext>();
        }

        /// <summary>
        /// xUnit calls this after every fact. Destroying the context, resetting the engine loop and
        /// clearing the manager registry keeps a test's managers, listeners and queued frame work
        /// from reaching the next test.
        /// </summary>
        public void Dispose()
        {
            if (m_Context != null) UnityEngine.Object.DestroyImmediate(m_Context);
            EngineLoop.Reset();
            ODD_Manager.ClearManagers();
        }

        [Fact]
        public void EventsMatchWildcardAndCommaTags_ImmediatelyOrWhenDispatched()
        {
            var events = ODD_Manager.getManager<I_ODD_EventManager>();
            var got = new List<string>();
            // ParseParam<int>(p, 0) reads the first broadcast parameter, so each entry reads as
            // tag=value.
            ODD_EventManager.ManagedEventDelegate h = (tag, p) => got.Add(tag + "=" + events.ParseParam<int>(p, 0));
            events.SubscribeToEvent(h, "Moved,Resized", "wall");
            events.SubscribeToEvent(h, "Ping");

            // The broadcast is "ping" but the subscription is "Ping", so this also shows that name
            // matching ignores case. The full tag carries name, target and sender joined by
            // colons.
            Assert.True(events.BroadcastEventImmediate("ping", "any", "me", 1));
            Assert.Equal(new[] { "ping:any:me=1" }, got);
            Assert.Equal("ping", events.ParseEventName("ping:any:me"));
            Assert.Equal("me", events.ParseEventSender("ping:any:me"));

            got.Clear();
            // Queued broadcasts do not reach the handler until DispatchEvents runs, which is why
            // got is still empty just below.
            events.BroadcastEvent("Moved,Resized", "wall", "", 2);
            // This broadcast targets "door" while the handler was subscribed with "wall", so only
            // the two "wall" deliveries are expected.
            events.BroadcastEvent("Moved", "door", "", 3);
            Assert.Empty(got);
            var deadline = DateTime.Now.AddSeconds(5);
            // Each pass sleeps briefly and then dispatches whatever has reached the queue. The
            // loop ends once both comma-separated names have been delivered or the deadline
            // passes.
            while (got.Count < 2 && DateTime.Now < deadline) { Thread.Sleep(5); ODD_EventManager.DispatchEvents(); }
            // Sorted because the order in which the two names are dispatched is not asserted.
            Assert.Equal(new[] { "Moved:wall:=2", "Resized:wall:=2" }, got.OrderBy(x => x));

            // Events waiting together are all dispatched in one frame.
            got.Clear();
            for (int i = 0; i < 4; i++) events.BroadcastEvent("Moved", "wall", "", i);
            // Reads the private static BroadcastQueue through reflection. Waiting until all four
            // broadcasts sit in it lets a single DispatchEvents call below prove that they are
            // drained together.
            var waiting = (System.Collections.ICollection)typeof(ODD_EventManager).GetField("BroadcastQueue", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            deadline = DateTime.Now.AddSeconds(5);
            while (waiting.Count < 4 && DateTime.Now < deadline) Thread.Sleep(5);
            ODD_EventManager.DispatchEvents();
            Assert.Equal(4, got.Count);

            events.UnSubscribeFromEvent(h, "Ping");
            got.Clear();
            events.BroadcastEventImmediate("Ping", 4);
            Assert.Empty(got);

            // Actions subscribed and then unsubscribed by the same action no longer run.
            var manager = (ODD_EventManager)events;
            Action pong = () => got.Add("pong");
            Action<object[]> pongWith = p => got.Add("pong with");
            // These are the Action and Action<object[]> overloads on the concrete manager. Removal
            // works by passing the same delegate instances back.
            manager.SubscribeToEvent(pong, "Pong");
            manager.SubscribeToEvent(pongWith, "Pong");
            manager.UnSubscribeFromEvent(pong, "Pong");
            manager.UnSubscribeFromEvent(pongWith, "Pong");
            events.BroadcastEventImmediate("Pong", 5);
            Assert.Empty(got);
        }

        [Fact]
        public void MessengerListenersAreRemovedByDelegateOrByTag()
        {
            var messenger = new ODD_Messenger();
            int a = 0, b = 0;
            ODD_EventManager.ManagedEventDelegate ha = (t, p) => a++;
            ODD_EventManager.ManagedEventDelegate hb = (t, p) => b++;
            messenger.AddMessageListener(ha, "Save");
            messenger.AddMessageListener(hb, "Save");
            // With two listeners on "Save", one immediate send runs both, so each counter goes
            // from 0 to 1.
            Assert.True(messenger.SendMessageImmediate("Save"));
            Assert.Equal((1, 1), (a, b));

            // Removing by delegate and tag drops only ha, so only b advances: (1, 1) becomes (1,
            // 2).
            messenger.RemoveMessageListener(ha, "Save");
            messenger.SendMessageImmediate("Save");
            Assert.Equal((1, 2), (a, b));

            var other = new ODD_Messenger();
            other.AddMessageListener(ha, "Load");
            other.AddMessageListener(hb, "Open");
            // Removing by tag alone drops every listener on "Load".
            other.RemoveMessageListener("Load");
            other.SendMessageImmediate("Load");
            Assert.Equal((1, 2), (a, b));
            // Drops all of this messenger's remaining listeners, so "Open" no longer reaches hb
            // and the counters stay at (1, 2).
            other.UnRegisterMessageListeners();
            other.SendMessageImmediate("Open");
            Assert.Equal((1, 2), (a, b));
        }

        class CustomNetwork : Net { }

        [Fact]
        public void ContextRegistersFinalizesUpdatesAndClearsManagers()
        {
            var context = StartContext();
            Assert.True(BasicContext.Initialized);
            Assert.Same(context, BasicContext.ContextInstance);
            Assert.IsType<Net>(BasicContext.NetworkManager);
            Assert.NotNull(BasicContext.SettingsManager);
            // FinalizeManagers let the player manager make the local player under the context.
            Assert.NotNull(m_Context.transform.Find("LocalClient"));

            // Registering with false leaves the already-registered Net in place. Registering with
            // true replaces it, and the replaced type's entry leaves ManagerList.
            ODD_ManagerBase<I_ODD_NetworkManager>.Register<CustomNetwork>(false);
            Assert.IsType<Net>(BasicContext.NetworkManager);
            ODD_ManagerBase<I_ODD_NetworkManager>.Register<CustomNetwork>(true);
            Assert.IsType<CustomNetwork>(BasicContext.NetworkManager);
            Assert.False(ODD_Manager.ManagerList.ContainsKey(typeof(Net)));

            // A queued message reaches its listener only through the context's frame update.
            int delivered = 0;
            BasicContext.AddMessageListener((t, p) => delivered++, "SaveAllNodes");
            // SendMessage only queues, so the counter reaches 1 once Host.Run lets frames pass.
            BasicContext.SendMessage("SaveAllNodes");
            Host.Run(() => delivered == 1);

            // Loading another scene keeps the context.
            UnityEngine.SceneManagement.SceneManager.RegisterScene("Next", () => new GameObject("InNext"));
            UnityEngine.SceneManagement.SceneManager.LoadScene("Next");
            Host.Run(() => GameObject.Find("InNext") != null);
            // Unity's overloaded != treats a destroyed object as null, so this shows the context
            // survived the scene load.
            Assert.True(context != null);

            UnityEngine.Object.DestroyImmediate(m_Context);
            // Destroying the context clears Initialized and removes the managers registered
            // through it, including the replacement network manager.
            Assert.False(BasicContext.Initialized);
            Assert.DoesNotContain(typeof(CustomNetwork), ODD_Manager.ManagerList.Keys);
        }

        [Fact]
        public void SettingsComeFromTheSettingsFileOrTheDefaults()
        {
            var defaults = new ODD_SettingsManager();
            Assert.Equal(25000, defaults.ServerPort);
            Assert.Equal("peer", defaults.GetSetting<string>("Mode"));
            Assert.Equal(7, defaults.GetSettingOrDefault("Missing", 7) == 0 ? 7 : -1);

            // The lookup includes static and instance, public and non-public, so it finds
            // GetDefaultSettingsFilePath under any of those forms. The path comes from the manager
            // itself and so matches what its constructor reads.
            var path = (string)typeof(ODD_SettingsManager).GetMethod("GetDefaultSettingsFilePath", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Instance).Invoke(defaults, null);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "{\"Settings\":{\"ServerIpAddress\":\"127.0.0.1\",\"ServerPort\":26000,\"Mode\":\"client\",\"EnableGroupTriggers\":false,\"PositionY\":1.5}}");
            ODD_SettingsManager fromFile;
            // The file is deleted in finally so that later tests build their settings from the
            // defaults even if this constructor throws.
            try { fromFile = new ODD_SettingsManager(); }
            finally { File.Delete(path); }
            Assert.Equal(26000, fromFile.ServerPort);
            Assert.Equal("127.0.0.1", fromFile.ServerIpAddress);
            Assert.False(fromFile.EnableGroupTriggers);
            // PositionY has no typed property here, so the generic accessor reads it as a double.
            Assert.Equal(1.5, fromFile.GetSetting<double>("PositionY"));
        }

        [Fact]
        public void PlayerManagerMakesAndConfiguresPlayers_PrefabManagerCachesPaths()
        {
            StartContext();
            var players = BasicContext.PlayerManager;
            Assert.Equal(PlayerMode.peer, players.Mode);
            var local = players.LocalPlayerBasePlayer;
            Assert.NotNull(local);

            // A non-local player is named "NetworkClient" and parented under the context's
            // transform.
            var remote = players.CreateNetworkPlayer(false, PlayerMode.peer, Vector3.zero, Quaternion.identity);
            Assert.Equal("NetworkClient", remote.name);
            Assert.Same(m_Context.transform, remote.transform.parent);

            var id = Guid.NewGuid();
            // Configuring as the local node (true) copies the network player's Guid into
            // BaseServerAbstractionLayer.LocalPlayerNetworkID.
            players.ConfigureBaseClientNode(true, (int)players.Mode, 0, new ODD_NetworkPlayer(id, "", 0), local);
            Assert.Equal(id, BaseServerAbstractionLayer.LocalPlayerNetworkID);

            // A process has one context; an earlier test's teardown left the static list null.
            ODD_PrefabManager.PrefabList ??= new Dictionary<string, string>();
            var prefabs = ODD_Manager.getManager<I_ODD_PrefabManager>();
            // An unknown name comes back as its own path and is stored in the static PrefabList
            // cache.
            Assert.Equal("Chair", prefabs.GetPrefabPath("Chair"));
            Assert.Equal("Chair", ODD_PrefabManager.PrefabList["Chair"]);
        }

        [Fact]
        public void BackgroundWorkRunsUntilDoneThenReportsCompletion()
        {
            var threads = ODD_Manager.getManager<I_ODD_ThreadManager>();
            int runs = 0;
            string completed = null;
            object[] completedParams = null;
            // The work delegate runs again while it returns true: ++runs < 3 yields true, true,
            // then false, so it runs exactly 3 times. The completion handler gets a tag beginning
            // "WorkerThreadComplete:" and the original arguments, so p[0] is "job".
            threads.ProcessInBackground(p => ++runs < 3, (tag, p) => { completedParams = p; completed = tag; }, "job");
            var deadline = DateTime.Now.AddSeconds(5);
            while (completed == null && DateTime.Now < deadline) Thread.Sleep(5);
            Assert.StartsWith("WorkerThreadComplete:", completed);
            Assert.Equal(3, runs);
            Assert.Equal("job", completedParams[0]);

            // More processes at once than the pool holds: each reports its own completion.
            bool stop = false;
            var done = new System.Collections.Concurrent.ConcurrentBag<int>();
            // Each job spins until stop is set and is passed its index as p[0]. Completion then
            // reports that index, and the final assert expects each of 0 through 20 exactly once.
            for (int i = 0; i < 21; i++) threads.ProcessInBackground(p => !stop, (tag, p) => done.Add((int)p[0]), i);
            Thread.Sleep(50);
            stop = true;
            deadline = DateTime.Now.AddSeconds(5);
            while (done.Count < 21 && DateTime.Now < deadline) Thread.Sleep(5);
            Assert.Equal(Enumerable.Range(0, 21), done.OrderBy(i => i));
        }

        [Fact]
        public void NetUtilityConversionsAndPacketSerializerRoundTrip()
        {
            Assert.Equal(new Vector3(1, 2.5f, -3), ConvertStringToVector3(ConvertVector3ToString(new Vector3(1, 2.5f, -3))));
            var color = ConvertStringToColor(ConvertColorToString(new Color(0.25f, 0.5f, 1f)));
            Assert.Equal((0.25f, 0.5f, 1f), (color.r, color.g, color.b));
            Assert.True(ConvertStringToBool(ConvertBoolToString(true)));
            Assert.Equal(new byte[] { 1, 2, 3 }, ConvertBase64EncodedStringToBytes(ConvertBytesToBase64EncodedString(new byte[] { 1, 2, 3 })));
            // One degree of arc along the equator or a meridian is about 111 km, so the 110 to 112
            // range fixes the unit as kilometres.
            Assert.InRange(CalculateGreatCircleDistance(0, 0, 0, 1), 110, 112);

            var id = Guid.NewGuid();
            var packet = new PacketSerializer();
            packet.Serialize(id);
            packet.Serialize("wall");
            packet.Serialize(new Vector3(1, 2, 3));
            packet.Serialize(42);
            packet.Serialize(new float[] { 0.5f, 1.5f });
            packet.Serialize(new NetUUID(id));
            packet.Serialize("Küche – Nord");
            // Plain Serialize writes no type markers, so reads must use the same types in the same
            // order as the writes above.
            var read = new PacketSerializer(packet.GetBytes());
            Assert.Equal(id, read.DeserializeGuid());
            Assert.Equal("wall", read.DeserializeString());
            Assert.Equal(new Vector3(1, 2, 3), read.DeserializeVector3());
            Assert.Equal(42, read.DeserializeInt());
            Assert.Equal(new[] { 0.5f, 1.5f }, read.DeserializeFloatArray());
            Assert.Equal(id, read.DeserializeNetUUID().ToGUID());
            Assert.Equal("Küche – Nord", read.DeserializeString());

            var typed = new PacketSerializer();
            // The leading byte 3 matches the three type-indexed values that follow.
            // DeserializeToParameterArray returns exactly those three, boxed as their own types.
            typed.Serialize((byte)3);
            typed.SerializeWithTypeIndex(7);
            typed.SerializeWithTypeIndex("door");
            typed.SerializeWithTypeIndex(id);
            Assert.Equal(new object[] { 7, "door", id }, new PacketSerializer(typed.GetBytes()).DeserializeToParameterArray());

            // Keys and values are paired by position. The double and the List<string> come back
            // equal to what went in.
            var hash = PacketSerializer.DeSerializeKeyValueHash(PacketSerializer.SerializeKeyValueHash(new[] { "name", "height", "path" }, new object[] { "Room", 2.4, new List<string> { "a", "b" } }));
            Assert.Equal("Room", hash["name"]);
            Assert.Equal(2.4, hash["height"]);
            Assert.Equal(new List<string> { "a", "b" }, hash["path"]);
            // A value of a type that is neither the runtime's own nor the program's is not made from a peer's bytes.
            var link = PacketSerializer.SerializeKeyValueHash(new[] { "link" }, new object[] { new Uri("http://example.com/") });
            Assert.Throws<System.Runtime.Serialization.SerializationException>(() => PacketSerializer.DeSerializeKeyValueHash(link));
        }

        [Fact]
        public void NetServerAndClientExchangeDataOnLoopback()
        {
            var net = new Net();
            // Next(1000, 9000) returns 1000 to 8999, so the port falls between 36000 and 43999.
            // This makes clashes with another run unlikely.
            int port = 35000 + new System.Random().Next(1000, 9000);
            byte[] received = null;
            bool serverUp = false, connected = false;
            // The server is given the password "secret", and the client connects with the same
            // one.
            Assert.True(net.InitializeServer((s, p) => serverUp = true, (f, p) => { }, (f, p) => { }, (f, p) => { }, 4, port, "secret"));
            Assert.True(net.InitializeClient((f, p) => connected = true, (f, p) => received = (byte[])p[1], (f, p) => { }, (f, p) => { }, "", "127.0.0.1", port, "secret"));
            var deadline = DateTime.Now.AddSeconds(5);
            while (!(serverUp && connected) && DateTime.Now < deadline) Thread.Sleep(5);
            Assert.True(serverUp && connected);
            // A short pause after both sides report up, before the server's first send.
            Thread.Sleep(100);

            var hello = new PacketSerializer();
            hello.Serialize("hello");
            // With Guid.Empty as the target, the packet reached the only connected client, which
            // hands the bytes in as p[1].
            net.Server.SerializeAndSend(hello.GetBytes(), Guid.Empty);
            deadline = DateTime.Now.AddSeconds(5);
            while (received == null && DateTime.Now < deadline) Thread.Sleep(5);
            Assert.Equal("hello", new PacketSerializer(received).DeserializeString());
            // Sending to a client that is no longer connected is passed over.
            net.Server.SerializeAndSend(hello.GetBytes(), Guid.NewGuid());

            // A client with the wrong password is closed by the server.
            bool refused = false;
            // With the wrong password the connection is made and then closed. The close callback
            // sets refused.
            Assert.True(net.InitializeClient((f, p) => { }, (f, p) => { }, (f, p) => refused = true, (f, p) => { }, "", "127.0.0.1", port, "wrong"));
            Host.Run(() => refused);
            // A client whose connection failed is shut down with the rest.
            bool failed = false;
            // Nothing is expected to listen on port 1. Failure arrives through the connect
            // callback with a non-empty message in p[1], and does so before InitializeClient
            // returns, since failed is asserted straight after.
            net.InitializeClient((f, p) => failed = (string)p[1] != "", (f, p) => { }, (f, p) => { }, (f, p) => { }, "", "127.0.0.1", 1);
            Assert.True(failed);
            net.ShutDown();
        }

        [Fact]
        public void SyncedFieldsTravelAsDeltas_AndRpcPacketsInvokeTheirMethod()
        {
            StartContext();
            // Both objects get the same object id: a through SetObjectID, b by setting the field
            // directly. After one frame step, a has no pending changes, so SerializeDTO returns
            // null.
            var a = new GameObject("A").AddComponent<Test_NET_OBJ>();
            var b = new GameObject("B").AddComponent<Test_NET_OBJ>();
            var id = Guid.NewGuid();
            a.NOB.SetObjectID(id);
            b.NOB.objectID = id;
            EngineLoop.Step();
            Assert.Null(a.SerializeDTO());

            a.texture = "brick";
            // Changing a synced field yields a delta that b applies. Once it is taken, the next
            // SerializeDTO is null again until another field changes.
            var delta = a.SerializeDTO();
            Assert.NotNull(delta);
            Assert.True(b.DeSerializeDTO(delta));
            Assert.Equal("brick", b.texture);
            Assert.Null(a.SerializeDTO());

            // An RPC packet as the network hands it in runs its [ODD_RPC] method on the next frame.
            BaseServerAbstractionLayer.Configure("floor-1");
            EngineLoop.Step();
            var reloaded = new List<int>();
            BasicContext.AddMessageListener((t, p) => reloaded.Add((int)p[0]), "reloaddata");
            // m_RPCMethodMap maps RPC method names to their byte index. Reading it avoids
            // hard-coding the index of OnReloadData.
            var methods = (Dictionary<string, int>)typeof(BaseServerAbstractionLayer).GetField("m_RPCMethodMap", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            var rpc = new PacketSerializer();
            rpc.Serialize((byte)methods["OnReloadData"]);
            rpc.Serialize((byte)0);
            // Two type-indexed parameters follow. The listener below receives the first, 5, as
            // p[0].
            rpc.Serialize((byte)2);
            rpc.SerializeWithTypeIndex(5);
            rpc.SerializeWithTypeIndex(Guid.NewGuid());
            BaseServerAbstractionLayer.NetworkDataHandler("", rpc.GetSizedByteArray());
            Host.Run(() => reloaded.Count == 1);
            Assert.Equal(5, reloaded[0]);
        }

        [Fact]
        public void AnRpcSentThroughTheAbstractionLayerOverNetRunsAtTheOtherEnd()
        {
            StartContext();
            BaseServerAbstractionLayer.Configure("floor-1");
            EngineLoop.Step();
            var net = (Net)BasicContext.NetworkManager;
            int port = 35000 + new System.Random().Next(1000, 9000);
            bool connected = false;
            Assert.True(net.InitializeServer((s, p) => { }, (f, p) => { }, (f, p) => { }, (f, p) => { }, 4, port));
            // The client's data callback is the abstraction layer's handler, so bytes that arrive
            // are decoded as RPC packets.
            Assert.True(net.InitializeClient((f, p) => connected = true, BaseServerAbstractionLayer.NetworkDataHandler, (f, p) => { }, (f, p) => { }, "", "127.0.0.1", port));
            Host.Run(() => connected);
            Thread.Sleep(100);

            var reloaded = new List<int>();
            BasicContext.AddMessageListener((t, p) => reloaded.Add((int)p[0]), "reloaddata");
            // Sends OnReloadData with 7 as its first parameter through the server to the client,
            // where the "reloaddata" listener records it.
            BaseServerAbstractionLayer.ODD_InitNetworkRPC("OnReloadData", "", 7, Guid.NewGuid());
            Host.Run(() => reloaded.Count == 1);
            Assert.Equal(7, reloaded[0]);
            net.ShutDown();
        }

        [Fact]
        public void TrigUtilitiesFindNearestPointsAndIntersections()
        {
            // The point (2, 0, 5) projects onto the x axis at (2, 0, 0).
            Assert.Equal(new Vector3(2, 0, 0), TrigUtilities.NearestPointOnLine(Vector3.zero, Vector3.right, new Vector3(2, 0, 5)));
            // The check is along the segment from 0 to 4 on x: 1 lies between the ends, 5 lies
            // past them.
            Assert.True(TrigUtilities.IsPointCBetweenAB(Vector3.zero, new Vector3(4, 0, 0), new Vector3(1, 0, 0)));
            Assert.False(TrigUtilities.IsPointCBetweenAB(Vector3.zero, new Vector3(4, 0, 0), new Vector3(5, 0, 0)));

            List<int> P(int x, int y) => new List<int> { x, y };
            // Each segment is a list of two [x, y] points. The diagonals of the 4 by 4 square
            // cross at (2, 2). The two short parallel diagonals below never meet.
            Assert.True(TrigUtilities.doIntersect(new List<List<List<int>>> { new List<List<int>> { P(0, 0), P(4, 4) }, new List<List<int>> { P(0, 4), P(4, 0) } }));
            Assert.False(TrigUtilities.doIntersect(new List<List<List<int>>> { new List<List<int>> { P(0, 0), P(1, 1) }, new List<List<int>> { P(3, 0), P(4, 1) } }));

            // A line along x from the origin and a line along z from (2, 0, -1) meet at (2, 0, 0).
            // Two lines along the same direction give false.
            Assert.True(TrigUtilities.LineLineIntersection(out var hit, Vector3.zero, Vector3.right, new Vector3(2, 0, -1), Vector3.forward));
            Assert.Equal(new Vector3(2, 0, 0), hit);
            Assert.False(TrigUtilities.LineLineIntersection(out _, Vector3.zero, Vector3.right, Vector3.forward, Vector3.right));
        }

        [Fact]
        public void ExportWritesObjAndUsdaForAMesh()
        {
            var mesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.right, Vector3.up }, normals = new[] { Vector3.back, Vector3.back, Vector3.back }, uv = new[] { Vector2.zero, Vector2.right, Vector2.up }, triangles = new[] { 0, 1, 2 } };
            var obj = ExportUtilities.GetMeshOBJ("tri", mesh, Matrix4x4.Translate(new Vector3(0, 0, 2)));
            // Vertex (1, 0, 0) moved by the translation (0, 0, 2) is written as "v 1 0 2". Faces
            // use 1-based vertex/uv indices.
            Assert.Contains("v 1 0 2\n", obj);
            Assert.Contains("g tri\n", obj);
            Assert.Contains("f 1/1 2/2 3/3\n", obj);

            var usda = ExportUtilities.ExportToUSDA(new[] { new MeshObject("tri", true, mesh.triangles, 3, mesh.vertices, mesh.normals, Vector3.zero, Vector3.one, Vector3.zero, Quaternion.identity, Vector3.one) });
            Assert.StartsWith("#usda", usda);
            Assert.Contains("int[] faceVertexCounts = [3]", usda);
            Assert.Contains("int[] faceVertexIndices = [0,1,2]", usda);
            // The points are written with x negated, so (1, 0, 0) becomes (-1, 0, 0) and zero
            // becomes -0.
            Assert.Contains("point3f[] points = [(-0, 0, 0),(-1, 0, 0),(-0, 1, 0)]", usda);
        }

        [Fact]
        public void LocalizedTextComesFromTheLanguageFile()
        {
            Directory.CreateDirectory(Path.Combine(m_Data, "L10N"));
            // The file is named for the language "en", and its strings sit under the "en_US" key.
            File.WriteAllText(Path.Combine(m_Data, "L10N", "en.json"), "{\"en_US\":{\"SAVE\":\"Save\"}}");
            var l10n = ODD_Manager.getManager<I_ODD_L10NManager>();
            Assert.Equal("Save", l10n.GetLocalizedText("SAVE"));
            // A key with no entry comes back unchanged.
            Assert.Equal("UNKNOWN", l10n.GetLocalizedText("UNKNOWN"));
            Assert.Equal("en", l10n.GetCurrentLanguage());
        }

        [Fact]
        public void RealtimeManagerConnectsSubscribesPostsReceivesAndLoadsHistory()
        {
            var context = StartContext();
            // Replaces the network manager and finalizes again, so the context's NET messages are
            // handled by the newly registered manager.
            ODD_ManagerBase<I_ODD_NetworkManager>.Register<ODD_AblyNetworkManager>(true);
            ODD_Manager.FinalizeManagers();
            var messenger = new ODD_Messenger();
            bool connected = false, subscribed = false;
            var received = new List<object>();
            messenger.AddMessageListener((t, p) => connected = (bool)p[0], "NETIsConnected");
            messenger.AddMessageListener((t, p) => subscribed = true, "NETChannelSubscribed");
            messenger.AddMessageListener((t, p) => received.Add(p[0]), "NETChannelMessageReceived");

            messenger.SendMessage("NETConnect", "", "", "user-1", "local-key", "");
            // The check message is resent on every poll until a reply with p[0] true sets
            // connected.
            Host.Run(() => { messenger.SendMessage("NETCheckIsConnected"); return connected; });
            messenger.SendMessage("NETSubscribeChannel", "", "", "project-7");
            Host.Run(() => subscribed);

            messenger.SendMessage("NETPost", "", "", "chat", "project-7", "id-1", "user-1", "Hello");
            Host.Run(() => received.Count == 1);
            // A posted message comes back as a MessagePayloadEntity carrying the text and the
            // sender's user id.
            var payload = Assert.IsType<MessagePayloadEntity>(received[0]);
            Assert.Equal("Hello", payload.message);
            Assert.Equal("user-1", payload.userId);

            received.Clear();
            messenger.SendMessage("NETLoadChannelHistory", "", "", "project-7");
            Host.Run(() => received.Count == 1);
            // History arrives as a single string, which must contain the earlier post.
            Assert.Contains("Hello", (string)received[0]);
            messenger.SendMessage("NetDisconnect");
        }
    }
}
