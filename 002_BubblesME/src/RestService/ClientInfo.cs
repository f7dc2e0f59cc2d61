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
    }
}
