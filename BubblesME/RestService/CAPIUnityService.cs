using UnityEngine;

namespace RestService
{
    /// <summary>
    /// CAPI class for Unity services like logs
    /// </summary>
    public class CAPIUnityService : MonoBehaviour
    {
        /// <summary>
        /// Initilizes this CAPI instance
        /// </summary>
        public void Awake()
        {
            // Registers this component with CAPI as soon as it loads, so CAPI is ready before any
            // Start method runs.
            CAPI.Init(this);
        }

        /// <summary>
        /// Invokes Unity standard log (Debug.Log)
        /// </summary>
        /// <param name="msg"></param>
        public void Log(string msg)
        {
            Debug.Log(msg);
        }

        /// <summary>
        /// Invokes Unity standard error (Debug.LogError)
        /// </summary>
        /// <param name="msg"></param>
        public void LogError(string msg)
        {
            Debug.LogError(msg);
        }
    }
}
