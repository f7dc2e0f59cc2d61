// Stand-in for the IO.Ably realtime SDK (no registry serves it): connection states, channels, publish/subscribe and history over the in-process hub, or the relay PROGRAM_REALTIME_URL names.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IO.Ably.Realtime
{
    public enum ConnectionState
    {
        Initialized,
        Connecting,
        Connected,
        Disconnected,
        Suspended,
        Closing,
        Closed,
        Failed
    }

    /// <summary>
    /// Ably's Attaching, Detaching and Suspended states are missing here, so a channel moves
    /// straight between the states shown.
    /// </summary>
    public enum ChannelState
    {
        Initialized,
        Attached,
        Detached,
        Failed
    }

    public class ConnectionStateChange
    {
        internal ConnectionStateChange(ConnectionState current, ErrorInfo reason)
        {
            Current = current;
            Reason = reason;
        }

        public ConnectionState Current { get; }

        public ErrorInfo Reason { get; }

        public bool HasError
        {
            get { return Reason != null; }
        }
    }

    public class Connection
    {
        private readonly AblyRealtime client;
        private readonly object stateLock = new object();
        private readonly List<Action<ConnectionStateChange>> handlers = new List<Action<ConnectionStateChange>>();
        private ConnectionState state = ConnectionState.Initialized;

        internal Connection(AblyRealtime client)
        {
            this.client = client;
        }

        /// <summary>
        /// This is internal here, whereas Ably exposes the connection state publicly.
        /// </summary>
        internal ConnectionState State
        {
            get
            {
                lock (stateLock)
                {
                    return state;
                }
            }
        }

        public void On(Action<ConnectionStateChange> handler)
        {
            lock (stateLock)
            {
                handlers.Add(handler);
            }
        }

        internal void Connect()
        {
            lock (stateLock)
            {
                if (state == ConnectionState.Connecting || state == ConnectionState.Connected)
                {
                    return;
                }

                SetState(ConnectionState.Connecting, null);

                ClientOptions options = client.Options;
                bool hasToken = !string.IsNullOrEmpty(options.Token);
                // Key and token are only checked for being present, whereas Ably checks them with
                // the service and fails the connection on bad credentials.
                if (options.UseTokenAuth && !hasToken)
                {
                    SetState(ConnectionState.Failed, new ErrorInfo("Token auth requested but no token given"));
                }
                else if (!hasToken && string.IsNullOrEmpty(options.Key))
                {
                    SetState(ConnectionState.Failed, new ErrorInfo("No key or token given"));
                }
                else if (client.Relay != null)
                {
                    client.Relay.Open();
                }
                else
                {
                    // With no relay the connection is Connected at once, whereas Ably reaches
                    // Connected only after the service answers.
                    SetState(ConnectionState.Connected, null);
                }
            }
        }

        // The relay's news of its socket, taken while the connection is still in the state it was sent from.
        internal void Relayed(ConnectionState from, ConnectionState to, ErrorInfo reason)
        {
            lock (stateLock)
            {
                if (state == from)
                {
                    SetState(to, reason);
                }
            }
        }

        internal void Close()
        {
            lock (stateLock)
            {
                if (state == ConnectionState.Closing || state == ConnectionState.Closed)
                {
                    return;
                }

                SetState(ConnectionState.Closing, null);
                client.Relay?.Close();
                // Closed follows Closing straight away, whereas Ably waits for the service to
                // confirm the close.
                SetState(ConnectionState.Closed, null);
            }
        }

        // Called with stateLock held, so the handlers see the changes in order.
        private void SetState(ConnectionState newState, ErrorInfo reason)
        {
            state = newState;

            Action<ConnectionStateChange>[] current = handlers.ToArray();
            ConnectionStateChange change = new ConnectionStateChange(newState, reason);
            client.Dispatch(() =>
            {
                foreach (Action<ConnectionStateChange> handler in current)
                {
                    handler(change);
                }
            });

            client.Channels.ConnectionStateChanged(newState);
        }
    }

    public class RealtimeChannels
    {
        private readonly AblyRealtime client;
        private readonly Dictionary<string, RealtimeChannel> channels = new Dictionary<string, RealtimeChannel>();

        internal RealtimeChannels(AblyRealtime client)
        {
            this.client = client;
        }

        public RealtimeChannel Get(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Channel name is empty", nameof(name));
            }

            RealtimeChannel channel;
            lock (channels)
            {
                if (!channels.TryGetValue(name, out channel))
                {
                    channel = new RealtimeChannel(client, name);
                    channels[name] = channel;
                }
            }

            channel.Join();
            return channel;
        }

        public bool Exists(string name)
        {
            if (name == null)
            {
                return false;
            }

            lock (channels)
            {
                return channels.ContainsKey(name);
            }
        }

        internal void ConnectionStateChanged(ConnectionState state)
        {
            RealtimeChannel[] all;
            lock (channels)
            {
                all = new RealtimeChannel[channels.Count];
                channels.Values.CopyTo(all, 0);
            }

            foreach (RealtimeChannel channel in all)
            {
                channel.ConnectionStateChanged(state);
            }
        }
    }

    public class RealtimeChannel
    {
        private readonly AblyRealtime client;
        private readonly object channelLock = new object();
        private readonly List<KeyValuePair<string, Action<Message>>> subscriptions = new List<KeyValuePair<string, Action<Message>>>();
        private ChannelState state = ChannelState.Initialized;

        internal RealtimeChannel(AblyRealtime client, string name)
        {
            this.client = client;
            Name = name;
        }

        /// <summary>
        /// The name is internal here, whereas Ably's channel name is public.
        /// </summary>
        internal string Name { get; }

        public ChannelState State
        {
            get
            {
                lock (channelLock)
                {
                    return state;
                }
            }
        }

        public void Subscribe(string eventName, Action<Message> handler)
        {
            bool connected = client.Connection.State == ConnectionState.Connected;
            lock (channelLock)
            {
                subscriptions.Add(new KeyValuePair<string, Action<Message>>(eventName, handler));
                if (connected && state != ChannelState.Failed)
                {
                    // Attached is set at once on subscribing, whereas Ably passes through
                    // Attaching and waits for the service.
                    state = ChannelState.Attached;
                }
            }
        }

        public void Unsubscribe()
        {
            lock (channelLock)
            {
                subscriptions.Clear();
            }
        }

        public Task<Result> PublishAsync(string eventName, object data)
        {
            // Queued while connecting, as Ably does (only the relay's connection is ever seen connecting).
            ConnectionState connectionState = client.Connection.State;
            // Ably also queues publishes while the connection is Initialized or Disconnected, but
            // here those states fail the publish.
            if (connectionState != ConnectionState.Connected && connectionState != ConnectionState.Connecting)
            {
                return Task.FromResult(new Result(new ErrorInfo("Cannot publish while the connection is " + connectionState)));
            }

            lock (channelLock)
            {
                if (state == ChannelState.Failed)
                {
                    return Task.FromResult(new Result(new ErrorInfo("Channel " + Name + " has failed")));
                }
                state = ChannelState.Attached;
            }

            Message message = new Message
            {
                Name = eventName,
                Data = data,
                ClientId = client.Options.ClientId,
                Timestamp = DateTimeOffset.UtcNow
            };
            if (client.Relay != null)
            {
                return client.Relay.Publish(Name, message);
            }
            Hub.Publish(Name, message);

            return Task.FromResult(new Result(null));
        }

        public async Task<PaginatedResult<Message>> HistoryAsync()
        {
            return new PaginatedResult<Message>(client.Relay != null ? await client.Relay.History(Name) : Hub.History(Name));
        }

        internal void Join()
        {
            if (client.Relay != null)
            {
                client.Relay.Join(this);
            }
            else
            {
                Hub.Join(this);
            }
        }

        private void Leave()
        {
            if (client.Relay != null)
            {
                client.Relay.Leave(this);
            }
            else
            {
                Hub.Leave(this);
            }
        }

        // Runs on the publisher's thread (the relay's receiving one); the handlers themselves run through the client's dispatcher.
        internal void Deliver(Message message)
        {
            if (client.Connection.State != ConnectionState.Connected)
            {
                return;
            }

            List<Action<Message>> matching = new List<Action<Message>>();
            lock (channelLock)
            {
                foreach (KeyValuePair<string, Action<Message>> subscription in subscriptions)
                {
                    if (string.Equals(subscription.Key, message.Name, StringComparison.Ordinal))
                    {
                        matching.Add(subscription.Value);
                    }
                }
            }

            if (matching.Count == 0)
            {
                return;
            }

            Message received = message.Copy();
            client.Dispatch(() =>
            {
                foreach (Action<Message> handler in matching)
                {
                    handler(received);
                }
            });
        }

        internal void ConnectionStateChanged(ConnectionState connectionState)
        {
            switch (connectionState)
            {
                case ConnectionState.Connected:
                    Join();
                    lock (channelLock)
                    {
                        state = subscriptions.Count > 0 ? ChannelState.Attached : ChannelState.Initialized;
                    }
                    break;
                case ConnectionState.Closed:
                    Leave();
                    lock (channelLock)
                    {
                        state = ChannelState.Detached;
                    }
                    break;
                case ConnectionState.Failed:
                    Leave();
                    lock (channelLock)
                    {
                        state = ChannelState.Failed;
                    }
                    break;
            }
        }
    }
}
