/*
 * Sends GET requests to the camera service and, after each one, logs success, refreshes the token
 * and retries on 401, or retries other failures until the request's retry limit is reached. The
 * base URL and bearer token are shared static state that comes from a CAPI auth call and is filled
 * in lazily the first time a URI is built. One auth task at a time is shared, so concurrent
 * callers wait on the same fetch. The public fetch methods show a popup for any failure that is
 * left once retries are done. Init must run before any request, because logging and popups go
 * through the manager it stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvnoTra.SecuritySystems.Cameras;
using Newtonsoft.Json;
using RestService;
using System.Threading.Tasks;
using UnityEngine;
// ReSharper disable InconsistentNaming
namespace EvnoTra.SecuritySystems.ExternalAPI
{
    /// <summary>
    /// Static client for the camera service: holds the base URL and token, refreshes them on 401
    /// and retries other failures.
    /// </summary>
    public static class EagleEyeAPI
    {
        /// <summary>
        /// Written only by UpdateAuthData and null after Init until auth data arrives;
        /// UpdateAccessToken reads it through AccessToken when it builds the bearer header.
        /// </summary>
        private static string access_token;

        public static string AccessToken
        {
            get { return access_token; }
        }

        /// <summary>
        /// The pending or last auth fetch; GetAuthData replaces it only once it has completed.
        /// </summary>
        private static Task<SimpleWebResult> AuthDataRequestTask;

        /// <summary>
        /// Receives every log line and popup message; set by Init.
        /// </summary>
        private static SecuritySystemManager SecuritySystemManager;

        /// <summary>
        /// Clears base URL and token so the next call fetches new auth data.
        /// </summary>
        public static void Init(SecuritySystemManager securitySystemManager)
        {
            SecuritySystemManager = securitySystemManager;
            access_token = null;
            BaseURL = null;
        }

        /// <summary>
        /// Retries recurse through WebRequestPostProcessing back into this method, so the caller
        /// gets the result of the last attempt, handed back up through each earlier await.
        /// </summary>
        public static async Task<SimpleWebResult> PerformRequest(string userId, string projectId, RequestData requestData)
        {
            // The same RequestData object is sent again on every retry, so its headers and
            // RetryCount carry over between attempts.
            var webResult = await RestSharpService.AsyncWebRequest(requestData);
            webResult = await WebRequestPostProcessing(userId, projectId, webResult, requestData);
            return webResult;
        }

        /// <summary>
        /// Only 200 is logged as success and returned at once; for other codes, a URL outside
        /// BaseURL or an empty userId returns the result untouched and logs nothing.
        /// </summary>
        private static async Task<SimpleWebResult> WebRequestPostProcessing(string userId, string projectId, SimpleWebResult result, RequestData requestData)
        {
            // Success only on exactly 200; other 2xx codes take the error path.
            if (result.Code == 200)
            {
                string requestHeaders = "";
                // Without headers an empty header line is logged; entries are joined as key/value
                // pair text separated by commas.
                if (requestData.HeaderKeyValue != null)
                {
                    // The Authorization header is left out so the token is never logged.
                    requestHeaders = string.Join(",", requestData.HeaderKeyValue.Where(h => h.Key != "Authorization"));
                }
                string responseHeaders = "";
                if (result.Headers != null)
                {
                    responseHeaders = string.Join(",", result.Headers);
                }
                // The color tags are Unity rich text, so they render as colors only where rich
                // text is shown.
                var logMsg = "[WEB][EagleEye] Request <color=green>SUCCESS</color>:\n"
                             + $"Endpoint: [<color=orange>{requestData.RequestMethod}</color>] {requestData.EndpointURLData.AbsoluteUri}\n"
                             + $"Headers:\n{requestHeaders}\n"
                             + $"Body:\n{requestData.GetFormattedBodyData()}\n"
                             + $"--------------------------------------------------\n"
                             + $"Response:\n"
                             + $"Response Code: [{result.Code}]\n"
                             + $"Response Headers:\n{responseHeaders}\n"
                             + $"Response Body:\n{result.GetPrintableMsg()}\n"
                             + $"--------------------------------------------------\n";
                SecuritySystemManager.Log(logMsg);
                return result;
            }

            // Retry and refresh apply only to this service's own URLs and only when a user id is
            // known.
            if (requestData.EndpointURLData.AbsoluteUri.Contains(BaseURL) && !string.IsNullOrEmpty(userId))
            {
                if (result.Code == 401)
                {
                    // Several concurrent 401s share one auth request through GetAuthData.
                    var authResult = await GetAuthData(userId, projectId);
                    // The 401 path and the other-error path increment the same counter. For
                    // example, a 500 followed by a 401 has used two of three allowed sends when
                    // the limit is 3.
                    requestData.RetryCount++;
                    // A failed refresh or a reached limit falls through to the refresh-failure
                    // log. That log is written even when the refresh succeeded but the limit
                    // stopped the retry.
                    if (authResult.isSuccess && requestData.RetryCount < requestData.MaxRetryCount)
                    {
                        // GetAuthDataFromCAPI already applied these values on success; parsing
                        // again here makes every caller that shared the task re-apply the same URL
                        // and token.
                        var authData = JsonConvert.DeserializeObject<CameraAuthData>(authResult.Message);
                        UpdateAuthData(authData.url, authData.access_token);
                        // The stored request keeps its headers, so the new token must be written
                        // into it before retrying.
                        UpdateAccessToken(requestData);
                        // A new 401 after refresh refreshes again until the retry limit is reached.
                        return await PerformRequest(userId, projectId, requestData);
                    }

                    // The three header strings here are the auth response's, the original
                    // request's without Authorization, and the original response's.
                    string responseHeaders = "";
                    if (authResult.Headers != null)
                    {
                        responseHeaders = string.Join(",", authResult.Headers);
                    }

                    string requestHeaders = "";
                    if (requestData.HeaderKeyValue != null)
                    {
                        requestHeaders = string.Join(",", requestData.HeaderKeyValue.Where(h => h.Key != "Authorization"));
                    }
                    string respHeaders = "";
                    if (result.Headers != null)
                    {
                        respHeaders = string.Join(",", result.Headers);
                    }
                    var logMsg = "[WEB][EagleEye] RefreshToken: <color=red>FAILED</color>\n"
                                 + $"CODE: [{authResult.Code}]\n"
                                 + $"HEADERS: [{responseHeaders}]\n"
                                 + $"RESPONSE: [{authResult.GetPrintableMsg()}]\n"
                                 + $"--------------------------------------------------\n"
                                 + $"Original Request:\n"
                                 + $"Endpoint: [<color=orange>{requestData.RequestMethod}</color>] {requestData.EndpointURLData.AbsoluteUri}\n"
                                 + $"Headers:\n{requestHeaders}\n"
                                 + $"Body:\n{requestData.BodyData}\n"
                                 + $"--------------------------------------------------\n"
                                 + $"Original Response:\n"
                                 + $"Response Code: [{result.Code}]\n"
                                 + $"Response Headers:\n{respHeaders}\n"
                                 + $"Response Body:\n{result.GetPrintableMsg()}\n"
                                 + $"--------------------------------------------------\n";
                    // Falls through to return the 401 result; the public callers then show the
                    // default popup, which includes the code [401].
                    SecuritySystemManager.LogError(logMsg);
                }
                else //retry other errors
                {
                    // RetryCount persists on the request, so with MaxRetryCount 3 the request is
                    // sent 3 times in all.
                    requestData.RetryCount++;
                    if (requestData.RetryCount < requestData.MaxRetryCount)
                    {
                        return await PerformRequest(userId, projectId, requestData);
                    }

                    string requestHeaders = "";
                    if (requestData.HeaderKeyValue != null)
                    {
                        requestHeaders = string.Join(",", requestData.HeaderKeyValue.Where(h => h.Key != "Authorization"));
                    }
                    string responseHeaders = "";
                    if (result.Headers != null)
                    {
                        responseHeaders = string.Join(",", result.Headers);
                    }
                    var logMsg = "[WEB][EagleEye] Request <color=red>FAILED</color>:\n"
                                 + $"Endpoint: [<color=orange>{requestData.RequestMethod}</color>] {requestData.EndpointURLData.AbsoluteUri}\n"
                                 + $"Headers:\n{requestHeaders}\n"
                                 + $"Body:\n{requestData.GetFormattedBodyData()}\n"
                                 + $"--------------------------------------------------\n"
                                 + $"Response:\n"
                                 + $"Response Code: [{result.Code}]\n"
                                 + $"Response Headers:\n{responseHeaders}\n"
                                 + $"Response Body:\n{result.GetPrintableMsg()}\n"
                                 + $"--------------------------------------------------\n";
                    SecuritySystemManager.LogError(logMsg);
                }
            }
            // Reached for exhausted retries, for URLs outside the service, and for calls with no
            // userId.
            return result;
        }

        /// <summary>
        /// On success the Message carries the service's feed response; on failure a popup has
        /// already been raised by the time this returns.
        /// </summary>
        public static async Task<SimpleWebResult> GetCameraFeedURL(string userId, string projectId, string deviceId, FeedFormat feedFormat, FeedType feedType)
        {
            // feedFormat is appended with "Url", so it names which url field the service includes.
            var url = await BuildURI(userId, projectId, $"/api/v3.0/feeds?deviceId={deviceId}&type={feedType}&include={feedFormat}Url");
            if (url == null)
            {
                // A missing base URL means auth data could not be fetched and is reported as 404,
                // the no-credentials popup.
                var w = new SimpleWebResult
                {
                    Code = 404,
                };
                // Code 404 selects the "connect this project" popup in HandleErrors.
                HandleErrors(w);
                return w;
            }

            // The request starts without headers, so UpdateAccessToken creates a dictionary
            // holding only Authorization.
            var requestData = new RequestData()
            {
                EndpointURLData = url,
                RequestMethod = Method.GET
            };
            // Must follow BuildURI, because BuildURI may be the call that fetches the token this
            // header uses.
            UpdateAccessToken(requestData);
            var result = await PerformRequest(userId, projectId, requestData);
            // Called once per public call after all retries, so a request that fails first and
            // then succeeds shows no popup.
            HandleErrors(result);
            return result;
        }

        /// <summary>
        /// Same flow as GetCameraFeedURL; on success the Message holds the cameras response.
        /// </summary>
        public static async Task<SimpleWebResult> FetchCameras(string userId, string projectId)
        {
            var url = await BuildURI(userId, projectId, "/api/v3.0/cameras");
            if (url == null)
            {
                var w = new SimpleWebResult
                {
                    Code = 404,
                };
                HandleErrors(w);
                return w;
            }
            
            var requestData = new RequestData()
            {
                EndpointURLData = url,
                RequestMethod = Method.GET
            };
            UpdateAccessToken(requestData);
            var result = await PerformRequest(userId, projectId, requestData);
            HandleErrors(result);
            return result;
        }

        /// <summary>
        /// Raises exactly one popup per failed result and nothing for success.
        /// </summary>
        private static void HandleErrors(SimpleWebResult result)
        {
            if (result.isSuccess)
            {
                return;
            }

            // A value such as "qa" becomes "qa." and is placed before the host name in the popup
            // link; "prod" or empty gives the bare host.
            var env = BuildData.GetEnvironment;
            // Production and unset environments use the bare host; others prefix the environment
            // name and a dot.
            if (env == "prod" || string.IsNullOrEmpty(env))
            {
                env = "";
            }
            else
            {
                env += ".";
            }
            
            // Only 403 and 404 get specific instructions; every other code, 401 included, gets the
            // generic message with the code appended.
            switch (result.Code)
            {
                // Each code maps to a popup with instructions for the user.
                case 403: //invalid user credentials
                {
                    var msg =
                        $"Please contact your Project Administrator and ask them to re-connect this project to EagleEye at:\nhttps://www.{env}app.viewer.example/";
                    // The popup kind and text are passed as one object array to the ShowPopup
                    // message on the manager.
                    SecuritySystemManager.SendMessage("ShowPopup", "", "", new object[]{"CommonMessage", msg});
                }
                    break;
                case 404: //project has no credentials
                {
                    var msg =
                        $"Please contact your Project Administrator and ask them to connect this project to EagleEye at:\nhttps://www.{env}app.viewer.example/";
                    SecuritySystemManager.SendMessage("ShowPopup", "", "", new object[]{"CommonMessage", msg});
                }
                    break;
                default:
                {
                    var msg =
                        $"Something went wrong while authenticating with EagleEye. Please try again later. [{result.Code}]";
                    SecuritySystemManager.SendMessage("ShowPopup", "", "", new object[]{"CommonMessage", msg});
                }
                    break;
            }
        }

        /// <summary>
        /// Not async, so every caller gets the same Task instance. Two 401s that arrive while a
        /// fetch is pending await one CAPI call; a call made after it completes starts a new one.
        /// </summary>
        private static Task<SimpleWebResult> GetAuthData(string userId, string projectId)
        {
            // Reuses an auth request still in flight so parallel callers do not each fetch a
            // token.
            if (AuthDataRequestTask == null || AuthDataRequestTask.IsCompleted)
            {
                AuthDataRequestTask = GetAuthDataFromCAPI(userId, projectId);
            }

            return AuthDataRequestTask;
        }

        private static async Task<SimpleWebResult> GetAuthDataFromCAPI(string userId, string projectId)
        {
            // The call takes the client info from build data along with the user and project ids.
            var result = await CAPI.GetEagleEyeAccessToken(userId, projectId, BuildData.GetClientInfo);
            if (result.isSuccess)
            {
                var authData = JsonConvert.DeserializeObject<CameraAuthData>(result.Message);
                // Storing the values here, before the task completes, means BuildURI sees BaseURL
                // set as soon as its await returns.
                UpdateAuthData(authData.url, authData.access_token);
            }

            return result;
        }

        /// <summary>
        /// Holds a host without scheme, since BuildURI prepends the scheme and "://"; null after
        /// Init until auth data arrives.
        /// </summary>
        private static string BaseURL;

        private static async Task<Uri> BuildURI(string userId, string projectId, string uriPath)
        {
            // The base URL comes from auth data, so the first call must fetch it before any URI
            // can be built.
            if (string.IsNullOrEmpty(BaseURL))
            {
                // A successful result means GetAuthDataFromCAPI has already set BaseURL and the
                // token.
                var result = await GetAuthData(userId, projectId);
                if (!result.isSuccess)
                {
                    return null;
                }
            }

            return new Uri(BuildData.GetData("EagleEyeScheme") + "://" + BaseURL + uriPath);
        }

        /// <summary>
        /// Sets the bearer header only when there are no headers or one is already present; other
        /// headers without it are left untouched.
        /// </summary>
        private static void UpdateAccessToken(RequestData requestData)
        {
            // A null request is ignored rather than given headers.
            if (requestData == null)
            {
                return;
            }

            if (requestData.HeaderKeyValue == null)
            {
                requestData.HeaderKeyValue = new Dictionary<string, string>
                {
                    { "Authorization", "Bearer " + AccessToken }
                };
                return;
            }

            if (requestData.HeaderKeyValue.Count == 0)
            {
                requestData.HeaderKeyValue.Add("Authorization", "Bearer " + AccessToken);
                return;
            }

            if (requestData.HeaderKeyValue.ContainsKey("Authorization"))
            {
                // Overwriting the existing entry is what puts the refreshed token on a request
                // that is being retried after a 401.
                requestData.HeaderKeyValue["Authorization"] = "Bearer " + AccessToken;
            }
        }

        /// <summary>
        /// The only writer of both values, used by the auth fetch and by the 401 path. The URL and
        /// token are always set together from one auth response.
        /// </summary>
        private static void UpdateAuthData(string baseURL, string accessToken)
        {
            BaseURL = baseURL;
            access_token = accessToken;
        }
    }
}
