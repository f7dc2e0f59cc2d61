// Stand-in for the IO.Ably realtime SDK (no registry serves it): client, options, messages, results and the in-process hub every client shares unless a relay is set (Relay.cs).
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IO.Ably.Realtime;

namespace IO.Ably
{
    public class ClientOptions
    {
        public string ClientId { get; set; }
        public string Key { get; set; }
        public string Token { get; set; }
        public bool UseTokenAuth { get; set; }
        /// <summary>
        /// Read nowhere in this stub, whereas Ably uses it to follow the system's network
        /// availability.
        /// </summary>
        public bool AutomaticNetworkStateMonitoring { get; set; } = true;
        public bool AutoConnect { get; set; } = true;
        public SynchronizationContext CustomContext { get; set; }
    }

    public class Message
    {
        public string Name { get; set; }
        public object Data { get; set; }
        public string ClientId { get; set; }
        public DateTimeOffset? Timestamp { get; set; }

        // Each receiver gets its own copy, as it would off the wire.
        internal Message Copy()
        {
            byte[] bytes = Data as byte[];
            return new Message
            {
                Name = Name,
                Data = bytes != null ? (byte[])bytes.Clone() : Data,
                ClientId = ClientId,
                Timestamp = Timestamp
            };
        }
    }

    public class ErrorInfo
    {
        public ErrorInfo(string message)
        {
            Message = message;
        }

        public string Message { get; }

        public override string ToString()
        {
            return Message;
        }
    }

    public class Result
    {
        internal Result(ErrorInfo error)
        {
            Error = error;
        }

        public bool IsSuccess
        {
            get { return Error == null; }
        }

        public ErrorInfo Error { get; }
    }

    // Everything comes back as a single page.
    public class PaginatedResult<T>
    {
        internal PaginatedResult(List<T> items)
        {
            Items = items;
        }

        public List<T> Items { get; }

        public bool IsLast
        {
            get { return true; }
        }

        /// <summary>
        /// Always an empty last page here, whereas Ably fetches the next page from the service when
        /// there is one.
        /// </summary>
        public Task<PaginatedResult<T>> NextAsync()
        {
            return Task.FromResult(new PaginatedResult<T>(new List<T>()));
        }
    }

    public class AblyRealtime
    {
        private readonly object dispatchLock = new object();
        private Task dispatchTail = Task.CompletedTask;

        public AblyRealtime(ClientOptions options)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            Options = options;
            Relay = Relay.For(this);
            Connection = new Connection(this);
            Channels = new RealtimeChannels(this);

            if (options.AutoConnect)
            {
                Connect();
            }
        }

        internal ClientOptions Options { get; }

        internal Relay Relay { get; }

        public Connection Connection { get; }

        public RealtimeChannels Channels { get; }

        public void Connect()
        {
            Connection.Connect();
        }

        public void Close()
        {
            Connection.Close();
        }

        // Callbacks run off the caller's thread, one after another in the order they were raised:
        // on the thread pool, or posted to CustomContext when one is set.
        internal void Dispatch(Action action)
        {
            lock (dispatchLock)
            {
                dispatchTail = dispatchTail.ContinueWith(_ => Run(action), TaskScheduler.Default).Unwrap();
            }
        }

        private Task Run(Action action)
        {
            SynchronizationContext context = Options.CustomContext;
            if (context == null)
            {
                Invoke(action);
                return Task.CompletedTask;
            }

            TaskCompletionSource<bool> done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            context.Post(_ =>
            {
                Invoke(action);
                done.SetResult(true);
            }, null);
            return done.Task;
        }

        private static void Invoke(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Ably: exception in a handler: " + e);
            }
        }
    }

    // The "service" when no relay is set: channel history and the channel instances of every client in the process.
    internal static class Hub
    {
        private static readonly object hubLock = new object();
        private static readonly Dictionary<string, List<Message>> history = new Dictionary<string, List<Message>>();
        private static readonly Dictionary<string, List<RealtimeChannel>> members = new Dictionary<string, List<RealtimeChannel>>();

        internal static void Join(RealtimeChannel channel)
        {
            lock (hubLock)
            {
                List<RealtimeChannel> list;
                if (!members.TryGetValue(channel.Name, out list))
                {
                    list = new List<RealtimeChannel>();
                    members[channel.Name] = list;
                }

                if (!list.Contains(channel))
                {
                    list.Add(channel);
                }
            }
        }

        internal static void Leave(RealtimeChannel channel)
        {
            lock (hubLock)
            {
                List<RealtimeChannel> list;
                if (members.TryGetValue(channel.Name, out list))
                {
                    list.Remove(channel);
                }
            }
        }

        internal static void Publish(string channelName, Message message)
        {
            RealtimeChannel[] receivers;
            lock (hubLock)
            {
                List<Message> stored;
                if (!history.TryGetValue(channelName, out stored))
                {
                    stored = new List<Message>();
                    history[channelName] = stored;
                }
                // Messages are kept for the life of the process here, whereas Ably keeps channel
                // history only for a limited time unless persistence is enabled.
                stored.Add(message.Copy());

                List<RealtimeChannel> list;
                receivers = members.TryGetValue(channelName, out list) ? list.ToArray() : new RealtimeChannel[0];
            }

            foreach (RealtimeChannel receiver in receivers)
            {
                receiver.Deliver(message);
            }
        }

        // Newest first.
        internal static List<Message> History(string channelName)
        {
            List<Message> result = new List<Message>();
            lock (hubLock)
            {
                List<Message> stored;
                if (history.TryGetValue(channelName, out stored))
                {
                    for (int i = stored.Count - 1; i >= 0; i--)
                    {
                        result.Add(stored[i].Copy());
                    }
                }
            }
            return result;
        }
    }
}
