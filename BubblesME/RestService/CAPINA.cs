using System.Text;
using UnityEngine;
using Bubbles_ME;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Debug = UnityEngine.Debug;

namespace RestService
{
    /// <summary>
    /// Compilation of CAPI Native Android specific methods
    /// </summary>
    public static class CAPINA
    {
        /// <summary>
        /// Shorthand with no entity refs, no image and an empty body, so a CAPI endpoint builds its
        /// body from ep.Parse().
        /// </summary>
        internal static RequestData BuildWebRequest(JSONEndPoint ep, Method requestMethod, string userId, ClientInfo clientInfo, int maxRetryCount = 0)
        {
            return BuildWebRequest(ep, requestMethod, userId, null,clientInfo, maxRetryCount, null, "", "");
        }

        /// <summary>
        /// Builds web request intended to communicate with the REST API routes
        /// </summary>
        /// <param name="ep">Configurable end point for requests</param>
        /// <param name="requestMethod">REST method of the end point</param>
        /// <param name="userId">UWID of the user</param>
        /// <param name="entityRefs">Optional mapping of flagged URL parameters to be replaced by mapping
        /// values.  If null, entityRefs that may be defined by the end point will be used.</param>
        /// <param name="clientInfo">Information about the requesting application and client</param>
        /// <param name="maxRetryCount">Your maximum retries for timed-out requests</param>
        /// <param name="imageData">The data of the image to upload (if the end point is an an image end point</param>
        /// <param name="bodyData">The data body to use when making the request</param>
        /// <param name="collectionName">The name of the collection being surveyed in the current blob file.</param>
        /// <returns></returns>
        internal static RequestData BuildWebRequest(this JSONEndPoint ep, Method requestMethod, string userId, Dictionary<string, string> entityRefs = null, ClientInfo clientInfo = null, int maxRetryCount = 0, byte[] imageData = null, string bodyData = "", string collectionName = "")
        {
            Dictionary<string, string> headers = new Dictionary<string, string>();
            if (ep.Headers != null)
            {
                // Copied so the client headers added next never change the endpoint's shared
                // header map.
                headers = new Dictionary<string, string>(ep.Headers);
            }
            CAPI.SetClientSpecificHeaders(ref headers, clientInfo, userId);

            Dictionary<string, string> cookies = CAPI.GetEndpointCookies(ep.Cookies, userId);

            //build Uri
            System.Uri Url = null;

            // Checked before the CAPI branch, so a name containing both "LineZ" and "CAPI" always
            // goes to the LineZ server. Names that also contain "OtherImage" fall through to the
            // CAPI check.
            if (ep.Name.Contains("LineZ") && !ep.Name.Contains("OtherImage"))
            {
                #region For Admin Server 2.0
                Url = new Uri(NORMETOEndpoints.GetExternalURLNoAsync("LineZ"), ep.Endpoint);
                #endregion
            }
            else if (ep.Name.Contains("CAPI"))
            {
                // A caller's body wins; ep.Parse() is used only when none is given, and this must
                // happen before ClearParamValues below.
                if(string.IsNullOrEmpty(bodyData))
                    bodyData = ep.Parse();

                var endpoint = new StringBuilder(ep.Endpoint);

                if (entityRefs != null && entityRefs.Count > 0)
                {
                    foreach (var refMapping in entityRefs)
                    {
                        // Runs before the user placeholders, so an entityRefs key of "user_uuid"
                        // or "comp_uuid" takes priority. Placeholders with no mapping stay in the
                        // URL as literal braces.
                        endpoint.Replace("{" + refMapping.Key + "}", refMapping.Value);
                    }
                }

                if (!string.IsNullOrEmpty(userId))
                {
                    // Both placeholders take the user id. With an empty userId they are left
                    // unreplaced.
                    endpoint.Replace("{user_uuid}", userId);
                    endpoint.Replace("{comp_uuid}", userId);
                }

                Url = new Uri(BuildData.CAPIBaseURL, endpoint.ToString());

            }

            else 
                throw new System.MissingMemberException($"Trying to call an invalid endpoint", ep.Name);
            // Clears the endpoint's parameters so the next request built from the same endpoint
            // starts with none.
            ep.ClearParamValues();
            // A non-empty image takes over, and bodyData is then ignored; a null or zero-length
            // array sends the string body.
            return imageData==null || imageData.Length==0 ? new RequestData(Url, requestMethod, bodyData, headers, cookies, maxRetryCount)
                : new RequestData(Url, requestMethod, imageData, headers, cookies, maxRetryCount);
        }

        private static void SetDictValue(string key, string value, ref Dictionary<string, string> dict)
        {
            if(dict.ContainsKey(key))
            {
                dict[key] = value;
            }
            else
            {
                dict.Add(key, value);
            }
        }
    }
}
