using System;

namespace RestService
{
    /// <summary>
    /// Stores info about the client and its environment
    /// </summary>
    [Serializable]
    public sealed class ClientInfo
    {
        /// <summary>
        /// Name of the client
        /// </summary>
        public string Client;

        /// <summary>
        /// Version of the client
        /// </summary>
        public string Version;

        /// <summary>
        /// Client environment
        /// </summary>
        public ClientEnv Environment;

        /// <summary>
        /// The environments that callers compare against
        /// </summary>
        public static class EnvironmentType
        {
            public const ClientEnv Debug = ClientEnv.debug;
        }
    }
}
