// Local replacement of the realtime service the app's IO.Ably client reaches (when PROGRAM_REALTIME_URL names this server): channels relayed between clients, and their history.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Capi
{
    /// <summary>
    /// One WebSocket per client at /realtime/connect?key=K (a key this server issued, or a token made from it), carrying JSON
    /// frames: {"action":"attach"|"detach","channel"} and {"action":"publish","channel","name","data","encoding","clientId"}
    /// ("base64" bytes). A message published is kept in its channel's history and sent, with its timestamp, to every client
    /// attached to the channel, the publisher too. GET /realtime/channels/{channel}/messages?key=K answers the history, newest first.
    /// </summary>
    public sealed class Relay
    {
        sealed class Client
        {
            public WebSocket Socket;
            public readonly HashSet<string> Channels = new HashSet<string>();
            readonly object m_SendLock = new object();
            Task m_Tail = Task.CompletedTask;

            /// <summary>Queued behind the frames before it, so each client gets a channel's messages in order.</summary>
            public Task Send(Func<Task> write)
            {
                lock (m_SendLock) return m_Tail = m_Tail.ContinueWith(_ => write(), TaskScheduler.Default).Unwrap();
            }
        }

        readonly Store m_Store;
        readonly object m_Gate = new object();
        readonly List<Client> m_Clients = new List<Client>();
        readonly Dictionary<string, List<JsonObject>> m_History = new Dictionary<string, List<JsonObject>>();
        CancellationToken m_Stopping;

        public Relay(Store store) { m_Store = store; }

        public void Map(WebApplication app)
        {
            m_Stopping = app.Lifetime.ApplicationStopping;
            app.UseWebSockets();
            app.Map("/realtime/connect", Connect);
            app.MapGet("/realtime/channels/{channel}/messages", (HttpContext http, string channel) =>
            {
                if (!Issued(http)) return Results.Json(new { message = "Unknown key" }, statusCode: 401);
                lock (m_Gate) return Results.Text(new JsonArray((m_History.GetValueOrDefault(channel) ?? new List<JsonObject>())
                    .AsEnumerable().Reverse().Select(m => (JsonNode)m.DeepClone()).ToArray()).ToJsonString(), "application/json");
            });
        }

        bool Issued(HttpContext http)
        {
            string key = http.Request.Query["key"];
            lock (m_Store.Gate) return !string.IsNullOrEmpty(key) && m_Store.ByAccess.Values.Any(s => s.RealtimeKey != null && key.StartsWith(s.RealtimeKey));
        }

        async Task Connect(HttpContext http)
        {
            if (!http.WebSockets.IsWebSocketRequest || !Issued(http))
            {
                http.Response.StatusCode = http.WebSockets.IsWebSocketRequest ? 401 : 400;
                return;
            }
            var client = new Client { Socket = await http.WebSockets.AcceptWebSocketAsync() };
            lock (m_Gate) m_Clients.Add(client);
            try
            {
                for (string text; (text = await Receive(client.Socket, m_Stopping)) != null;) Handle(client, JsonNode.Parse(text).AsObject());
            }
            // The client gone, or the server stopping.
            catch (Exception e) when (e is WebSocketException || e is OperationCanceledException) { }
            finally
            {
                lock (m_Gate) m_Clients.Remove(client);
            }
            await client.Send(() => client.Socket.State == WebSocketState.CloseReceived ? client.Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None) : Task.CompletedTask);
        }

        static async Task<string> Receive(WebSocket socket, CancellationToken stopping)
        {
            var buffer = new byte[8192];
            var text = new MemoryStream();
            while (true)
            {
                var got = await socket.ReceiveAsync(buffer, stopping);
                if (got.MessageType == WebSocketMessageType.Close) return null;
                text.Write(buffer, 0, got.Count);
                if (got.EndOfMessage) return Encoding.UTF8.GetString(text.ToArray());
            }
        }

        void Handle(Client client, JsonObject frame)
        {
            string channel = (string)frame["channel"], action = (string)frame["action"];
            lock (m_Gate)
            {
                if (action == "attach") client.Channels.Add(channel);
                else if (action == "detach") client.Channels.Remove(channel);
                else if (action == "publish")
                {
                    frame.Remove("action");
                    frame["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                    if (!m_History.TryGetValue(channel, out var history)) m_History[channel] = history = new List<JsonObject>();
                    history.Add(frame);
                    var bytes = Encoding.UTF8.GetBytes(frame.ToJsonString());
                    foreach (var to in m_Clients.Where(c => c.Channels.Contains(channel)))
                        to.Send(() => to.Socket.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None));
                }
            }
        }
    }
}
