using System.Collections.Generic;

namespace RestService
{
    /// <summary>
    /// Error data structure returned from the CAPI
    /// </summary>
    public class CAPIError
    {
        /// <summary>
        /// Status of the error received
        /// </summary>
        public int status;

        /// <summary>
        /// Message received from the CAPI
        /// </summary>
        public string message;

        /// <summary>
        /// Detailed information about the error in a map. This object can contain the stack trace.
        /// </summary>
        public Dictionary<string, string> detail;

        /// <summary>
        /// Reference to the error source. Null if error occured the CAPI
        /// </summary>
        public CAPIErrorSource source;

        /// <summary>
        /// The detail map is left out on purpose, since it can hold a stack trace; source prints
        /// via its own ToString and shows as empty when null.
        /// </summary>
        public override string ToString()
        {
            return $"(status: {status}, message: {message}, source: {source})";
        }
    }

    /// <summary>
    /// References to the error source
    /// </summary>
    public class CAPIErrorSource
    {
        /// <summary>
        /// The source ID of the error
        /// </summary>
        public string id;

        /// <summary>
        /// The REST endpoint type of the error
        /// </summary>
        public string type;

        /// <summary>
        /// The REST endpoint path of the source
        /// </summary>
        public string path;

        /// <summary>
        /// Any null field prints as an empty value.
        /// </summary>
        public override string ToString()
        {
            return $"(id: {id}, type: {type}, path: {path})";
        }
    }
}
