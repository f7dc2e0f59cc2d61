using UnityEngine;

namespace Utilities
{
    public static class DebugUtil
    {
        /// <summary>
        /// Writes the message to the console log.
        /// </summary>
        public static void LogConsoleMessage(string message)
        {
            Debug.Log(message);
        }
    }
}
