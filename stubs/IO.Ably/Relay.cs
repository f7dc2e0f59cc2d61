// Stand-in for the IO.Ably realtime SDK (no registry serves it): the client's connection to the service that relays channels between processes, the local server's, when PROGRAM_REALTIME_URL names it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using IO.Ably.Realtime;

namespace IO.Ably
{
    // One WebSocket per client to /realtime/connect, with JSON frames: attach, detach and publish from here (bytes in base64),
    // each message of an attached channel back; a channel's history is asked over HTTP.
    internal sealed class Relay
    {
        private static readonly HttpClient http = new HttpClient();
        private readonly AblyRealtime client;
        private readonly string address;
        private readonly object sendLock = new object();
        private readonly Dictionary<string, RealtimeChannel> channels = new Dictionary<string, RealtimeChannel>();
        private ClientWebSocket socket;
        private Task sendTail = Task.CompletedTask;

        private Relay(AblyRealtime client, string address)
        {
            this.client = client;
            this.address = address;
        }

        // Host setting: PROGRAM_REALTIME_URL, the local server's http address; unset, channels stay in the process (Hub).
        internal static Relay For(AblyRealtime client)
        {
            string address = Environment.GetEnvironmentVariable("PROGRAM_REALTIME_URL");
            return string.IsNullOrEmpty(address) ? null : new Relay(client, address.TrimEnd('/'));
        }

        private string Credential
        {
            get
            {
                ClientOptions options = client.Options;
                return Uri.EscapeDataString(string.IsNullOrEmpty(options.Token) ? options.Key : options.Token);
            }
        }

        // Called while the connection is Connecting; frames sent meanwhile wait for the socket, as Ably queues them.
        internal void Open()
        {
            ClientWebSocket opening = new ClientWebSocket();
            // http://host becomes ws://host, https://host wss://host.
            Task connect = opening.ConnectAsync(new Uri("ws" + address.Substring(4) + "/realtime/connect?key=" + Credential), CancellationToken.None);
            lock (sendLock)
            {
                socket = opening;
                sendTail = connect.ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        // A failed connect puts the connection in Failed in this stub, and nothing
                        // tries again; Ably's client counts a failed first connect as Disconnected
                        // and retries.
                        client.Connection.Relayed(ConnectionState.Connecting, ConnectionState.Failed, new ErrorInfo("Realtime service: " + t.Exception.GetBaseException().Message));
                        return;
                    }
                    client.Connection.Relayed(ConnectionState.Connecting, ConnectionState.Connected, null);
                    Task.Run(() => Receive(opening));
                }, TaskScheduler.Default);
            }
        }

        // Sent behind the frames before it.
        internal void Close()
        {
            lock (sendLock)
            {
                ClientWebSocket closing = socket;
                socket = null;
                sendTail = sendTail.ContinueWith(_ => closing != null && closing.State == WebSocketState.Open
                    ? closing.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None) : Task.CompletedTask, TaskScheduler.Default).Unwrap();
            }
        }

        internal void Join(RealtimeChannel channel)
        {
            lock (channels)
            {
                channels[channel.Name] = channel;
            }
            Send(new JsonObject { ["action"] = "attach", ["channel"] = channel.Name });
        }

        internal void Leave(RealtimeChannel channel)
        {
            lock (channels)
            {
                channels.Remove(channel.Name);
            }
            Send(new JsonObject { ["action"] = "detach", ["channel"] = channel.Name });
        }

        internal Task<Result> Publish(string channelName, Message message)
        {
            byte[] bytes = message.Data as byte[];
            // Data that is neither bytes nor a string goes out as its ToString text with no
            // encoding here, while Ably sends objects and arrays as JSON text marked with the json
            // encoding.
            return Send(new JsonObject
            {
                ["action"] = "publish",
                ["channel"] = channelName,
                ["name"] = message.Name,
                ["data"] = bytes != null ? Convert.ToBase64String(bytes) : message.Data?.ToString(),
                ["encoding"] = bytes != null ? "base64" : null,
                ["clientId"] = message.ClientId
            });
        }

        // Newest first.
        internal async Task<List<Message>> History(string channelName)
        {
            string text = await http.GetStringAsync(address + "/realtime/channels/" + Uri.EscapeDataString(channelName) + "/messages?key=" + Credential);
            List<Message> result = new List<Message>();
            foreach (JsonNode item in JsonNode.Parse(text).AsArray())
            {
                result.Add(Read(item));
            }
            return result;
        }

        private Task<Result> Send(JsonObject frame)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(frame.ToJsonString());
            lock (sendLock)
            {
                ClientWebSocket target = socket;
                Task<Result> sent = sendTail.ContinueWith(_ => Write(target, bytes), TaskScheduler.Default).Unwrap();
                sendTail = sent;
                return sent;
            }
        }

        private static async Task<Result> Write(ClientWebSocket target, byte[] bytes)
        {
            try
            {
                await target.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None);
                return new Result(null);
            }
            catch (Exception e)
            {
                return new Result(new ErrorInfo("Not sent to the realtime service: " + (target == null ? "not connected" : e.Message)));
            }
        }

        private async Task Receive(ClientWebSocket from)
        {
            byte[] buffer = new byte[8192];
            MemoryStream text = new MemoryStream();
            try
            {
                while (true)
                {
                    WebSocketReceiveResult got = await from.ReceiveAsync(buffer, CancellationToken.None);
                    if (got.MessageType == WebSocketMessageType.Close)
                    {
                        break;
                    }

                    text.Write(buffer, 0, got.Count);
                    if (got.EndOfMessage)
                    {
                        JsonNode frame = JsonNode.Parse(Encoding.UTF8.GetString(text.ToArray()));
                        text.SetLength(0);
                        RealtimeChannel channel;
                        lock (channels)
                        {
                            channels.TryGetValue((string)frame["channel"], out channel);
                        }
                        channel?.Deliver(Read(frame));
                    }
                }
            }
            catch (WebSocketException)
            {
            }

            bool current;
            lock (sendLock)
            {
                current = socket == from;
            }
            if (current)
            {
                // Nothing reconnects after this in the stub; Ably's client leaves Disconnected by
                // reconnecting on its own.
                client.Connection.Relayed(ConnectionState.Connected, ConnectionState.Disconnected, new ErrorInfo("The realtime service closed the connection"));
            }
            from.Dispose();
        }

        private static Message Read(JsonNode frame)
        {
            string data = (string)frame["data"];
            return new Message
            {
                Name = (string)frame["name"],
                Data = (string)frame["encoding"] == "base64" ? Convert.FromBase64String(data) : data,
                ClientId = (string)frame["clientId"],
                Timestamp = DateTimeOffset.FromUnixTimeMilliseconds((long)frame["timestamp"])
            };
        }
    }
}
