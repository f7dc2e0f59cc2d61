using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Bubbles_ME.Products;
using Bubbles_ME.Wiring;
using DraraVel.Context;
using RestSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NSubstitute.Core;
using UnityEngine;

namespace RestService
{
    /// <summary>
    /// Class that contains all the CAPI interactions by the Bubbles app.
    /// </summary>
    public static class CAPI
    {
        /// <summary>
        /// The layer endpoints and the debug save location below are not read by any of the code in
        /// this class.
        /// </summary>
        private static string _customLayersEndpoint = "Custom_Layers_Endpoint";

        private static string _autoLayersEndpoint = "Auto_Layers_Endpoint";

        private static string _debugSaveFileLocation = UnityEngine.Device.Application.streamingAssetsPath + "/Layers";

        private static string _debugSaveFileName = "layers.json";

        private static CAPIUnityService UnityService;

        private static Dictionary<string, object> CAPIData;

        private static Dictionary<string, object> AppData;

        private static Dictionary<string, SimpleWebCookie> LocalCookieCache = new Dictionary<string, SimpleWebCookie>();

        private static readonly string DefaultBinaryDirPath = Application.persistentDataPath + "/bin";
        
        private static readonly string DefaultCAPIDataPath = DefaultBinaryDirPath + "/CAPIData.bin";
        
        private static readonly string DefaultAppDataPath = DefaultBinaryDirPath + "/AppData.bin";

        private static readonly string AppDataEncryptionKey = "<APP_DATA_ENCRYPTION_KEY>";

        #region New Naming Convention

        public static async Task<SimpleWebResult> GetLayerRulesets()
        {
            var userId = RestIntegration.UserData.User.id;
            var clientInfo = BuildData.GetClientInfo;
            return await GetLayerRuleSetByWorkspaceId(userId, RestIntegration.UserData.User.CurrentWorkspaceUuId, clientInfo);
        }
        
        public static async Task<SimpleWebResult> GetLayerAssetMappingsByLayerId(string layerID)
        {
            var userId = RestIntegration.UserData.User.id;
            var clientInfo = BuildData.GetClientInfo;
            return await GetLayerAssetMappingsByLayerId(userId, layerID, clientInfo);
        }

        public static async Task<SimpleWebResult> GetLayerByRulesetId(string rulesetID)
        {
            var userId = RestIntegration.UserData.User.id;
            var clientInfo = BuildData.GetClientInfo;
            return await GetLayerByRuleSetId(userId, rulesetID, clientInfo);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Initialize the CAPI interfacing system
        /// </summary>
        /// <param name="unityService">The service that integrates the processing of the WebRequest in unity</param>
        public static void Init(CAPIUnityService unityService)
        {
            UnityService = unityService;
        }

        internal static Task<SimpleWebResult> BuildWebRequest(JSONEndPoint ep, Method requestMethod, string userId, ClientInfo clientInfo, int maxRetryCount = 0)
        {
            return BuildWebRequest(ep, requestMethod, userId, null, clientInfo, maxRetryCount);
        }

        internal static Task<SimpleWebResult> BuildWebRequest(JSONEndPoint ep, Method requestMethod, string userId, Dictionary<string, string> entityRefs, ClientInfo clientInfo, int maxRetryCount = 0)
        {
            return BuildWebRequest(ep, requestMethod, userId, entityRefs, clientInfo, maxRetryCount, null, "");
        }

        /// <summary>
        /// The main request builder: it merges the endpoint's headers with the client headers,
        /// attaches the cookies the endpoint asks for, resolves the URL, and sends. It works on a
        /// copy of the endpoint headers so that the client-specific values are not written back
        /// into the shared endpoint.
        /// </summary>
        internal static async Task<SimpleWebResult> BuildWebRequest(JSONEndPoint ep, Method requestMethod, string userId, Dictionary<string, string> entityRefs, ClientInfo clientInfo, int maxRetryCount, byte[] imageData, string bodyData)
        {
            var headerKeyValues = new Dictionary<string, string>();
            if (ep.Headers != null)
            {
                headerKeyValues = new Dictionary<string, string>(ep.Headers);
            }

            SetClientSpecificHeaders(ref headerKeyValues, clientInfo, userId);

            var cookies = GetEndpointCookies(ep.Cookies, userId);

            Uri urlData;
            // LineZ endpoints (other than the OtherImage one) get their base URL from the
            // external-URL table. Everything else must be a CAPI endpoint. Any other name throws,
            // so an endpoint's name also decides how it is routed.
            if (ep.Name.Contains("LineZ") && !ep.Name.Contains("OtherImage"))
            {
                var lineZExternalUrl = await NORMETOEndpoints.GetExternalURL("LineZ");
                urlData = new Uri(lineZExternalUrl, ep.GetFullURL());
            }
            else if (ep.Name.Contains("CAPI"))
            {
                // An explicit body from the caller wins. Only when it is empty are the endpoint's
                // own parameters turned into the body.
                if (string.IsNullOrEmpty(bodyData))
                    bodyData = ep.Parse();

                var fullURL = new StringBuilder(ep.GetFullURL());

                if (entityRefs != null && entityRefs.Count > 0)
                {
                    foreach (var entityKeyValue in entityRefs)
                    {
                        // Each entity key is wrapped in braces before it is replaced. A key passed
                        // as "{layerId}" therefore looks for "{{layerId}}" in the template, while
                        // a key passed as "object_uuid" looks for "{object_uuid}". The key style
                        // has to match the endpoint template.
                        fullURL.Replace("{" + entityKeyValue.Key + "}", entityKeyValue.Value);
                    }
                }

                // The user id fills both the user and the company placeholders. Calls made with a
                // null or empty user id leave those placeholders as they are.
                if (!string.IsNullOrEmpty(userId))
                {
                    fullURL.Replace("{user_uuid}", userId);
                    fullURL.Replace("{comp_uuid}", userId);
                }

                urlData = new Uri(BuildData.CAPIBaseURL, fullURL.ToString());
            }
            else
            {
                throw new MissingMemberException("Trying to call an invalid endpoint", ep.Name);
            }

            // Parameter values are cleared once the body has been built, because endpoints are
            // fetched by name and may be reused by the next call. Values set for this call must
            // not leak into the next one.
            ep.ClearParamValues();

            RequestData requestData;

            // A non-empty image takes the binary request path; otherwise the string body is sent.
            // Null and zero-length images are treated the same.
            if (imageData == null || imageData.Length == 0)
            {
                requestData = new RequestData(urlData, requestMethod, bodyData, headerKeyValues, cookies, maxRetryCount);
                return await PerformRequest(userId, requestData, clientInfo);
            }

            requestData = new RequestData(urlData, requestMethod, imageData, headerKeyValues, cookies, maxRetryCount);
            return await PerformRequest(userId, requestData, clientInfo);

        }

        /// <summary>
        /// Performs the request using the RestSharp library
        /// </summary>
        /// <param name="userId"> Current user ID</param>
        /// <param name="requestData"> Request Data</param>
        /// <param name="clientInfo"> information about the client</param>
        /// <returns>SimpleWebResult with the result of the calling the endpoint</returns>
        public static async Task<SimpleWebResult> PerformRequest(string userId, RequestData requestData, ClientInfo clientInfo)
        {
            var result = await RestSharpService.AsyncWebRequest(requestData);
            result = await WebRequestPostProcessing(userId, result, requestData, clientInfo);
            return result;
        }

        /// <summary>
        /// Leaves out headers that carry credentials, so cookies and authorization values never
        /// reach the log.
        /// </summary>
        private static bool IsPrintableHeader(KeyValuePair<string, string> header)
        {
            return !header.Key.Equals("Set-Cookie", StringComparison.OrdinalIgnoreCase)
                   && !header.Key.Equals("Cookie", StringComparison.OrdinalIgnoreCase)
                   && !header.Key.Equals("Authorization", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Any logged text that mentions a password or a token is replaced as a whole, not masked
        /// in part. A body such as {"email":"x","password":"y"} logs as "[REDACTED]".
        /// </summary>
        private static string RedactSecrets(object data)
        {
            var text = data?.ToString();
            if (!string.IsNullOrEmpty(text)
                && (text.IndexOf("password", StringComparison.OrdinalIgnoreCase) >= 0
                    || text.IndexOf("token", StringComparison.OrdinalIgnoreCase) >= 0))
            {
                return "[REDACTED]";
            }

            return text;
        }

        /// <summary>
        /// Decides what happens after every response. On success it stores any Set-Cookie header
        /// and logs the call. On 401 it tries one token refresh and replays the request. Otherwise
        /// it handles the special codes, retries up to the limit, and logs the failure. The result
        /// that comes back may belong to a replayed request.
        /// </summary>
        private static async Task<SimpleWebResult> WebRequestPostProcessing(string userId, SimpleWebResult result, RequestData requestData, ClientInfo clientInfo)
        {
            if (result.isSuccess)
            {
                //Store Cookies
                if (result.Headers.ContainsKey("Set-Cookie"))
                {
                    StoreCookieData(result.Headers["Set-Cookie"]);
                }

                var printableHeaders = "";
                if (requestData.HeaderKeyValue != null)
                {
                    printableHeaders = string.Join(",", requestData.HeaderKeyValue.Where(IsPrintableHeader));
                }

                var printableResponseHeaders = "";
                if (result.Headers != null)
                {
                    printableResponseHeaders = string.Join(",", result.Headers.Where(IsPrintableHeader));
                }

                UnityService.Log("[WEB] Request <color=green>SUCCESS</color>:\n" +
                                 $"Endpoint: [<color=orange>{requestData.RequestMethod}</color>] {requestData.EndpointURLData.AbsoluteUri}\n" +
                                 "Headers:\n" +
                                 printableHeaders + "\n" +
                                 "Body:\n" +
                                 RedactSecrets(requestData.GetFormattedBodyData()) + "\n" +
                                 "--------------------------------------------------\n" +
                                 "Response:\n" +
                                 $"Response Code: [{result.Code}]\n" +
                                 "Response Headers:\n" +
                                 printableResponseHeaders + "\n" +
                                 "Response Body:\n" +
                                 RedactSecrets(result.GetPrintableMsg()) + "\n" +
                                 "--------------------------------------------------\n");
            }
            else if (result.Code == HttpStatusCode.Unauthorized.GetHashCode())
            {
                var refreshToken = await NORMETOEndpoints.GetEndpointByName("POST - CAPIRefreshToken");
                // The refresh call itself is never refreshed-and-retried. A 401 from the refresh
                // endpoint falls through to the log below, so the two calls cannot loop into each
                // other. Without a user id there is nothing to refresh for.
                if (!requestData.EndpointURLData.AbsoluteUri.Contains(refreshToken.Endpoint) &&
                    !string.IsNullOrEmpty(userId))
                {
                    var tokenResult = await RefreshAuthToken(userId, clientInfo);
                    if (tokenResult.isSuccess)
                    {
                        // The cookies are read again by name after the refresh, so the retried
                        // request carries the new access token rather than the stale one captured
                        // when it was first built.
                        requestData.Cookies = GetEndpointCookies(requestData.Cookies.Keys.ToList(), userId);
                        // The request is replayed once. A second 401 is returned as it is, so no
                        // further refresh is attempted for this request.
                        var replayResult = await RestSharpService.AsyncWebRequest(requestData);
                        if (replayResult.Code == HttpStatusCode.Unauthorized.GetHashCode())
                        {
                            return replayResult;
                        }

                        return await WebRequestPostProcessing(userId, replayResult, requestData, clientInfo);
                    }

                    var printableTokenHeaders = "";
                    if (tokenResult.Headers != null)
                    {
                        printableTokenHeaders = string.Join(",", tokenResult.Headers.Where(IsPrintableHeader));
                    }

                    var printableHeaders = "";
                    if (requestData.HeaderKeyValue != null)
                    {
                        printableHeaders = string.Join(",", requestData.HeaderKeyValue.Where(IsPrintableHeader));
                    }

                    var printableResponseHeaders = "";
                    if (result.Headers != null)
                    {
                        printableResponseHeaders = string.Join(",", result.Headers.Where(IsPrintableHeader));
                    }

                    UnityService.LogError("[WEB] RefreshToken: <color=red>FAILED</color>\n" +
                                          $"CODE: [{tokenResult.Code}]\n" +
                                          "HEADERS: [" + printableTokenHeaders + "]\n" +
                                          "RESPONSE: [" + RedactSecrets(tokenResult.GetPrintableMsg()) + "]\n" +
                                          "--------------------------------------------------\n" +
                                          "Original Request:\n" +
                                          $"Endpoint: [<color=orange>{requestData.RequestMethod}</color>] {requestData.EndpointURLData.AbsoluteUri}\n" +
                                          "Headers:\n" +
                                          printableHeaders + "\n" +
                                          "Body:\n" +
                                          RedactSecrets(requestData.BodyData) + "\n" +
                                          "--------------------------------------------------\n" +
                                          "Original Response:\n" +
                                          $"Response Code: [{result.Code}]\n" +
                                          "Response Headers:\n" +
                                          printableResponseHeaders + "\n" +
                                          "Response Body:\n" +
                                          RedactSecrets(result.GetPrintableMsg()) + "\n" +
                                          "--------------------------------------------------\n");
                }
            }
            else
            {
                // A 404 from a "descendants" URL is handed straight back to the caller. It is not
                // retried and not logged as a failure.
                if (result.Code == HttpStatusCode.NotFound.GetHashCode() &&
                    requestData.EndpointURLData.AbsoluteUri.Contains("descendants")) // special case for error handling on descendants
                {
                    return result;
                }

                // Status 423 ends the session: the user is logged out, the session-ended popup is
                // shown, and no retry is made.
                if (result.Code == 423)
                {
                    await RestIntegration.REST.ForceLogout();
                    BasicContext.SendMessage("ShowPopup", new object[] { "SessionEnded" });
                    return result;
                }

                // The retry counter lives on the shared RequestData and goes up before the check.
                // With maxRetryCount 3 the request runs 3 times in total; with 0 or 1 it runs
                // once.
                requestData.RetryCount++;
                if (requestData.RetryCount < requestData.MaxRetryCount)
                {
                    return await PerformRequest(userId, requestData, clientInfo);
                }

                var printableHeaders = "";
                if (requestData.HeaderKeyValue != null)
                {
                    printableHeaders = string.Join(",", requestData.HeaderKeyValue.Where(IsPrintableHeader));
                }

                var printableResponseHeaders = "";
                if (result.Headers != null)
                {
                    printableResponseHeaders = string.Join(",", result.Headers.Where(IsPrintableHeader));
                }

                UnityService.LogError("[WEB] Request <color=red>FAILED</color>:\n" +
                                      $"Endpoint: [<color=orange>{requestData.RequestMethod}</color>] {requestData.EndpointURLData.AbsoluteUri}\n" +
                                      "Headers:\n" +
                                      printableHeaders + "\n" +
                                      "Body:\n" +
                                      RedactSecrets(requestData.GetFormattedBodyData()) + "\n" +
                                      "--------------------------------------------------\n" +
                                      "Response:\n" +
                                      $"Response Code: [{result.Code}]\n" +
                                      "Response Headers:\n" +
                                      printableResponseHeaders + "\n" +
                                      "Response Body:\n" +
                                      RedactSecrets(result.GetPrintableMsg()) + "\n" +
                                      "--------------------------------------------------\n");
            }

            return result;
        }

        /// <summary>
        /// Customizes the headers for this specific client only
        /// </summary>
        /// <param name="headers">Client's current headers</param>
        /// <param name="clientInfo">BUild infos from clients, such as 'dev-env','version', etc</param>
        /// <param name="userId">Current user id</param>
        public static void SetClientSpecificHeaders(ref Dictionary<string, string> headers, ClientInfo clientInfo, string userId)
        {
            // The client-env header is left out for Debug builds, so the server sees no
            // environment for them.
            if (clientInfo.Environment != ClientInfo.EnvironmentType.Debug)
            {
                SetDictValue("client-env", clientInfo.Environment.ToString(), ref headers);
            }
            SetDictValue("bubbles-client", clientInfo.Client + "/" + clientInfo.Version, ref headers);
            SetDictValue("capi-version", BuildData.GetCAPIVersion, ref headers);
            SetDictValue("linez-api-version", BuildData.GetLineZVersion, ref headers);
            // Reading the device id may create and save one on first use. The first request on a
            // fresh install therefore writes the app data file.
            SetDictValue("device-id", GetDeviceId(), ref headers);
        }

        /// <summary>
        /// Adds the key or overwrites it, so repeated calls on the same dictionary never throw on a
        /// duplicate key.
        /// </summary>
        private static void SetDictValue(string key, string value, ref Dictionary<string, string> dict)
        {
            if (dict.ContainsKey(key))
            {
                dict[key] = value;
                return;
            }

            dict.Add(key, value);
        }

        /// <summary>
        /// Verifies if the response code represents a common connection error
        /// </summary>
        /// <param name="responseCode">Code returned by the web call</param>
        /// <returns>Indication of connection error or not</returns>
        public static bool IsConnected(int responseCode)
        {
            // Status 0 (no response) and the 502, 503 and 504 gateway errors count as "not
            // connected". Every other code, including 4xx and 500, counts as connected.
            switch (responseCode)
            {
                case 0:
                case (int)HttpStatusCode.BadGateway:
                case (int)HttpStatusCode.ServiceUnavailable:
                case (int)HttpStatusCode.GatewayTimeout:
                    return false;
                default:
                    return true;
            }

        }

        /// <summary>
        /// Generates a URL for the web-app, using a handover token if one is given
        /// </summary>
        /// <param name="token">Handover token</param>
        /// <param name="redirectPath">Path to redirect to</param>
        /// <param name="clientInfo">Type of clients</param>
        /// <returns>URI with all the necessary parameters</returns>
        public static Uri GenerateCAPIAppURL(string redirectPath, CAPIToken token, ClientInfo clientInfo)
        {
            var uriQuery = new UriBuilder(new Uri(BuildData.CAPIBaseURL, "/web-app"));

            // With no handover token the redirect goes directly to the path. With a token, the web
            // app is asked to hand over first and is then sent on to the path.
            if (token == null || string.IsNullOrEmpty(token.token))
            {
                var requestData = new Dictionary<string, string>
                {
                    {"capi-redirect", redirectPath}
                };

                if (clientInfo.Environment != ClientInfo.EnvironmentType.Debug)
                {
                    requestData.Add("client-env", clientInfo.Environment.ToString());
                }

                AddQuery(ref uriQuery, requestData);

                return uriQuery.Uri;
            }

            var requestData1 = new Dictionary<string, string>
            {
                {"capi-redirect", "handover"},
                {"token", token.token},
                {"redirect", redirectPath}
            };

            if (clientInfo.Environment != ClientInfo.EnvironmentType.Debug)
            {
                requestData1.Add("client-env", clientInfo.Environment.ToString());
            }

            AddQuery(ref uriQuery, requestData1);

            return uriQuery.Uri;
        }

        private static void AddQuery(ref UriBuilder uri, Dictionary<string, string> urlQuery)
        {
            if (urlQuery == null || urlQuery.Count == 0)
                return;

            var componentBuilder = new StringBuilder(uri.Query);

            foreach (var item in urlQuery)
            {
                // A UriBuilder query string starts with "?", so a length above 1 means parameters
                // are already there and an "&" is needed. Keys and values are appended as they
                // are, with no URL escaping.
                if (componentBuilder.Length > 1)
                    componentBuilder.Append("&");

                componentBuilder.Append(item.Key + "=" + item.Value);
            }

            uri.Query = componentBuilder.ToString();
        }
        
        /// <summary>
        /// Generates a URL for the web-app
        /// </summary>
        /// <param name="redirectPath">URL path</param>
        /// <param name="clientInfo">Type of clients</param>
        /// <returns>URI without the cap info</returns>
        public static Uri GenerateCAPIAppURL(string redirectPath, ClientInfo clientInfo)
        {
            return GenerateCAPIAppURL(redirectPath, null, clientInfo);
        }


        /// <summary>
        /// Registers a new user in CAPI
        /// </summary>
        /// <param name="email">user email</param>
        /// <param name="password">user password</param>
        /// <param name="clientInfo">client information </param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns>SimpleWebResult with the result of the call</returns>
        public static async Task<SimpleWebResult> SignUp(string email, string password, ClientInfo clientInfo, int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("POST - CAPISignUp");
            endpoint.SetParamValue("email", email);
            endpoint.SetParamValue("password", password);

            return await BuildWebRequest(endpoint, Method.POST, null, clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Log in user in CAPI
        /// </summary>
        /// <param name="email">user email</param>
        /// <param name="password">user password</param>
        /// <param name="clientInfo">client information </param>
        /// <param name="storeUserLoginData">Should the WebService store the Login data?</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns>SimpleWebResult with the result of the call</returns>
        public static async Task<SimpleWebResult> LogIn(string email, string password, ClientInfo clientInfo, bool storeUserLoginData = false, int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("POST - CAPIAuthLogIn");
            endpoint.SetParamValue("email", email);
            endpoint.SetParamValue("password", password);

            var result = await BuildWebRequest(endpoint, Method.POST, null, clientInfo, maxRetryCount);

            // Cookies are written to the encrypted file only when the caller asks for it. Any
            // other outcome, including a failed login, deletes the stored session data.
            if (result.isSuccess && storeUserLoginData)
            {
                var loginInfo = JsonConvert.DeserializeObject<LoginData>(result.Message, JSONHelper.GetDefaultJSONSetting);
                // Stores the auth cookies under the user id from the response, because that id is
                // also the password for the encrypted session file.
                await StoreCookiesToFile(new[] { "accessToken", "refreshToken" }, loginInfo.user_id);
                return result;
            }

            ClearLocalCAPIData();
            return result;
        }

        /// <summary>
        /// Registers a new account using the verification information (Email and password)
        /// </summary>
        /// <param name="email">user email</param>
        /// <param name="password">user password</param>
        /// <param name="confirmationCode">Code to verify the account</param>
        /// <param name="clientInfo">client information </param>
        /// <param name="storeUserLoginData">Should the WebService store the Login data?</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns>SimpleWebResult with the result of the call</returns>
        public static async Task<SimpleWebResult> VerifyUser(string email, string password, string confirmationCode, ClientInfo clientInfo, bool storeUserLoginData = false, int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("POST - CAPIVerify");
            endpoint.SetParamValue("email", email);
            endpoint.SetParamValue("password", password);
            endpoint.SetParamValue("code", confirmationCode);

            var result = await BuildWebRequest(endpoint, Method.POST, null, clientInfo, maxRetryCount);

            if (result.isSuccess && storeUserLoginData)
            {
                var verificationData = JsonConvert.DeserializeObject<VerificationData>(result.Message, JSONHelper.GetDefaultJSONSetting);
                // Cookies are saved only when the response carries a user id, since the session
                // file cannot be encrypted without one. A successful result is still returned
                // either way.
                if (!string.IsNullOrEmpty(verificationData.user_id))
                {
                    await StoreCookiesToFile(new[] { "accessToken", "refreshToken" }, verificationData.user_id);
                }
                return result;
            }

            ClearLocalCAPIData();
            return result;
        }

        /// <summary>
        /// Resend a confirmation code to a specific email account.
        /// </summary>
        /// <param name="email">user email</param>
        /// <param name="clientInfo">client information </param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns>SimpleWebResult with the result of the call</returns>
        public static async Task<SimpleWebResult> ResendConfirmationCode(string email, ClientInfo clientInfo, int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("POST - CAPIResendConfirmationCode");
            endpoint.SetParamValue("email", email);

            return await BuildWebRequest(endpoint, Method.POST, null, clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Changes the password of a user.
        /// </summary>
        /// <param name="userUUID">user UUID</param>
        /// <param name="email">user email</param>
        /// <param name="currentPassword">Current Password</param>
        /// <param name="newPassword">New Password</param>
        /// <param name="clientInfo">client information </param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns>SimpleWebResult with the result of the call</returns>
        public static async Task<SimpleWebResult> ChangePassword(string userUUID,
                                                                 string email,
                                                                 string currentPassword,
                                                                 string newPassword,
                                                                 ClientInfo clientInfo,
                                                                 int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("POST - CAPIChangePassword");
            endpoint.SetParamValue("email", email);
            endpoint.SetParamValue("oldPassword", currentPassword);
            endpoint.SetParamValue("newPassword", newPassword);

            return await BuildWebRequest(endpoint, Method.POST, userUUID, clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Changes the email of a user.
        /// </summary>
        /// <param name="userUUID">user UUID</param>
        /// <param name="email">user email</param>
        /// <param name="password">password</param>
        /// <param name="clientInfo">client information </param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns>SimpleWebResult with the result of the call</returns>
        public static async Task<SimpleWebResult> ResetEmail(string userUUID, string email, string password, ClientInfo clientInfo, int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("POST - CAPIChangeEmail");
            endpoint.SetParamValue("email", email);
            endpoint.SetParamValue("password", password);

            return await BuildWebRequest(endpoint, Method.POST, userUUID, clientInfo, maxRetryCount);
        }            

        /// <summary>
        /// Requests a password reset for a specific email account.
        /// </summary>
        /// <param name="email">user email</param>
        /// <param name="clientInfo">client information </param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns>SimpleWebResult with the result of the call</returns>
        public static async Task<SimpleWebResult> ForgotPassword(string email, ClientInfo clientInfo, int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("POST - CAPIForgotPassword");
            endpoint.SetParamValue("email", email);

            // An empty user id means no placeholder is filled and a 401 is never refreshed,
            // because no one is logged in yet.
            return await BuildWebRequest(endpoint, Method.POST, "", clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Logout user from CAPI
        /// </summary>
        /// <param name="userUUID">user UUID</param>
        /// <param name="clientInfo">client information </param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns>SimpleWebResult with the result of the call</returns>
        public static async Task<SimpleWebResult> LogOut(string userUUID, ClientInfo clientInfo, int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("POST - CAPILogOut");

            var result = await BuildWebRequest(endpoint, Method.POST, userUUID, clientInfo, maxRetryCount);

            // Local session data is cleared whatever the server answered, so a failed logout still
            // signs the user out on this device.
            ClearLocalCAPIData();
            LocalCookieCache.Clear();

            return result;
        }

        /// <summary>
        /// Asks CAPI for a new handover token
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="clientInfo">client information </param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns>SimpleWebResult with the result of the call</returns>
        public static async Task<SimpleWebResult> GetHandoverToken(string userUUID, ClientInfo clientInfo, int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIGetHandoverToken");

            return await BuildWebRequest(endpoint, Method.GET, userUUID, clientInfo, maxRetryCount);
        }


        /// Callback Version of the Methods above
        ///
        /// This is only to make the access to the REST API easier from Unity's perspective.

        /// <summary>
        /// Registers a new user in CAPI
        /// </summary>
        /// <param name="email">user email</param>
        /// <param name="password">user password</param>
        /// <param name="successCallback">Code that is executed after a successful call</param>
        /// <param name="failCallback">Code that is executed after a failed call</param>
        /// <param name="clientInfo">client information </param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        public static async void SignUp(string email, string password, Action<string> successCallback, Action<int, string> failCallback, ClientInfo clientInfo, int maxRetryCount = 0)
        {
            HandleRequestCallbacks(await SignUp(email, password, clientInfo, maxRetryCount), successCallback, failCallback);
        }

        /// <summary>
        /// Log in user in CAPI
        /// </summary>
        /// <param name="email">user email</param>
        /// <param name="password">user password</param>
        /// <param name="clientInfo">client information </param>
        /// <param name="successCallback">Code that is executed after a successful call</param>
        /// <param name="failCallback">Code that is executed after a failed call</param>
        /// <param name="storeUserLoginData">Should the WebService store the Login data?</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        public static async void LogIn(string email, string password, ClientInfo clientInfo, Action<string> successCallback, Action<int, string> failCallback, bool storeUserLoginData = false, int maxRetryCount = 0)
        {
            HandleRequestCallbacks(await LogIn(email, password, clientInfo, storeUserLoginData, maxRetryCount), successCallback, failCallback);
        }

        /// <summary>
        /// Registers a new account using the verification information (Email and password)
        /// </summary>
        /// <param name="email">user email</param>
        /// <param name="password">user password</param>
        /// <param name="confirmationCode">Code to verify the account</param>
        /// <param name="clientInfo">client information </param>
        /// <param name="successCallback">Code that is executed after a successful call</param>
        /// <param name="failCallback">Code that is executed after a failed call</param>
        /// <param name="storeUserLoginData">Should the WebService store the Login data?</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        public static async void VerifyUser(string email, string password, string confirmationCode, ClientInfo clientInfo, Action<string> successCallback, Action<int, string> failCallback, bool storeUserLoginData = false, int maxRetryCount = 0)
        {
            HandleRequestCallbacks(await VerifyUser(email, password, confirmationCode, clientInfo, storeUserLoginData, maxRetryCount), successCallback, failCallback);
        }

        /// <summary>
        /// Resend a confirmation code to a specific email account.
        /// </summary>
        /// <param name="email">user email</param>
        /// <param name="successCallback">Code that is executed after a successful call</param>
        /// <param name="failCallback">Code that is executed after a failed call</param>
        /// <param name="clientInfo">client information </param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        public static async void ResendConfirmationCode(string email, Action<string> successCallback, Action<int, string> failCallback, ClientInfo clientInfo, int maxRetryCount = 0)
        {
            HandleRequestCallbacks(await ResendConfirmationCode(email, clientInfo, maxRetryCount), successCallback, failCallback);
        }

        /// <summary>
        /// Changes the password of a user.
        /// </summary>
        /// <param name="userUUID">user UUID</param>
        /// <param name="email">user email</param>
        /// <param name="currentPassword">Current Password</param>
        /// <param name="newPassword">New Password</param>
        /// <param name="successCallback">Code that is executed after a successful call</param>
        /// <param name="failCallback">Code that is executed after a failed call</param>
        /// <param name="clientInfo">client information </param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        public static async void ChangePassword(string userUUID,
                                                string email,
                                                string currentPassword,
                                                string newPassword,
                                                Action<string> successCallback,
                                                Action<int, string> failCallback,
                                                ClientInfo clientInfo,
                                                int maxRetryCount = 0)
        {
            HandleRequestCallbacks(await ChangePassword(userUUID, email, currentPassword, newPassword, clientInfo, maxRetryCount), successCallback, failCallback);
        }

        /// <summary>
        /// Changes the email of a user.
        /// </summary>
        /// <param name="userUUID">user UUID</param>
        /// <param name="email">user email</param>
        /// <param name="password">password</param>
        /// <param name="successCallback">Code that is executed after a successful call</param>
        /// <param name="failCallback">Code that is executed after a failed call</param>
        /// <param name="clientInfo">client information </param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        public static async void ResetEmail(string userUUID, string email, string password, Action<string> successCallback, Action<int, string> failCallback, ClientInfo clientInfo, int maxRetryCount = 0)
        {
            HandleRequestCallbacks(await ResetEmail(userUUID, email, password, clientInfo, maxRetryCount), successCallback, failCallback);
        }

        /// <summary>
        /// Requests a password reset for a specific email account.
        /// </summary>
        /// <param name="email">user email</param>
        /// <param name="successCallback">Code that is executed after a successful call</param>
        /// <param name="failCallback">Code that is executed after a failed call</param>
        /// <param name="clientInfo">client information </param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        public static async void ForgotPassword(string email, Action<string> successCallback, Action<int, string> failCallback, ClientInfo clientInfo, int maxRetryCount = 0)
        {
            HandleRequestCallbacks(await ForgotPassword(email, clientInfo, maxRetryCount), successCallback, failCallback);
        }

        /// <summary>
        /// Logout user from CAPI
        /// </summary>
        /// <param name="userUUID">user UUID</param>
        /// <param name="successCallback">Code that is executed after a successful call</param>
        /// <param name="failCallback">Code that is executed after a failed call</param>
        /// <param name="clientInfo">client information </param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        public static async void LogOut(string userUUID, Action<string> successCallback, Action<int, string> failCallback, ClientInfo clientInfo, int maxRetryCount = 0)
        {
            HandleRequestCallbacks(await LogOut(userUUID, clientInfo, maxRetryCount), successCallback, failCallback);
        }

        /// <summary>
        /// Asks CAPI for a new handover token
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="successCallback">Code that is executed after a successful call</param>
        /// <param name="failCallback">Code that is executed after a failed call</param>
        /// <param name="clientInfo">client information </param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        public static async void GetHandoverToken(string userUUID, Action<string> successCallback, Action<int, string> failCallback, ClientInfo clientInfo, int maxRetryCount = 0)
        {
            HandleRequestCallbacks(await GetHandoverToken(userUUID, clientInfo, maxRetryCount), successCallback, failCallback);
        }

        /// <summary>
        /// Validates a result and executes the needed callback for Success or Fail
        /// </summary>
        /// <param name="result">Result of a REST call</param>
        /// <param name="successCallback">Code that is executed after a successful call</param>
        /// <param name="failCallback">Code that is executed after a failed call</param>
        private static void HandleRequestCallbacks(SimpleWebResult result, Action<string> successCallback, Action<int, string> failCallback)
        {
            if (result.isSuccess)
            {
                successCallback?.Invoke(result.Message);
            }
            else
            {
                failCallback?.Invoke(result.Code, result.Message);
            }
        }

        private static void HandleRequestCallbacks(SimpleWebResult result, Action<string, object> successCallback, Action<int, string, object> failCallback, object repeatData)
        {
            if (result.isSuccess)
            {
                successCallback?.Invoke(result.Message, repeatData);
            }
            else
            {
                failCallback?.Invoke(result.Code, result.Message, repeatData);
            }
        }

        private static void HandleRequestCallbacks(SimpleWebResult result, Action<byte[], object> successCallback, Action<int, string, object> failCallback, object repeatData)
        {
            if (result.isSuccess)
            {
                successCallback?.Invoke(result.RawData, repeatData);
            }
            else
            {
                failCallback?.Invoke(result.Code, result.Message, repeatData);
            }
        }

        /// <summary>
        /// Upload an image to CAPI
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="workspaceId">The workspace ID</param>
        /// <param name="objectId">The current node ID for MarinaEdit OR the user ID of the current user</param>
        /// <param name="objectType">The current node type for MarinaEdit OR the type "workspace" for the Navigator</param>
        /// <param name="imageBytes">byted data for the image</param>
        /// <param name="clientInfo">client information </param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <param name="otherParams">Any additional parameters that may be needed</param>
        /// <returns>SimpleWebResult with the result of the call</returns>
        public static async Task<SimpleWebResult> UploadImage(string userUUID,
                                                              string workspaceId,
                                                              string objectId,
                                                              string objectType,
                                                              byte[] imageBytes,
                                                              ClientInfo clientInfo,
                                                              int maxRetryCount = 0,
                                                              Dictionary<string, string> otherParams = null)
        {
            objectType = objectType.ToLower();
            var dict = new Dictionary<string, string>
            {
                { "workspace_uuid", workspaceId },
                { "object_uuid", objectId },
                { "object_type", objectType }
            };

            JSONEndPoint endpoint;

            switch (objectType)
            {
                case "workspace":
                    endpoint = await NORMETOEndpoints.GetEndpointByName("POST - CAPIWorkspaceImage");
                    break;
                case "smarticon":
                case "floorplan":
                    endpoint = await NORMETOEndpoints.GetEndpointByName("POST - CAPIMEImage");
                    break;
                case "otherimage":
                    endpoint = await NORMETOEndpoints.GetEndpointByName("POST - CAPIFloorPlanOtherImage");
                    break;
                default:
                    endpoint = await NORMETOEndpoints.GetEndpointByName("POST - CAPINavigatorImage");
                    break;
            }

            if (otherParams != null)
            {
                foreach (var kvp in otherParams)
                {
                    dict.Add(kvp.Key, kvp.Value);
                }
            }

            return await BuildWebRequest(endpoint, Method.POST, userUUID, dict, clientInfo, maxRetryCount, imageBytes, "");
        }

        public static async Task<SimpleWebResult> GetImage(string imageURL, ClientInfo clientInfo, int maxRetryCount = 0)
        {
            var requestData = new RequestData(new Uri(imageURL), Method.GET, "", null, null, maxRetryCount);
            return await PerformRequest(null, requestData, clientInfo);
        }

        /// <summary>
        /// Uploads an image using the LineZ Service.This method does the extrusion of the walls using the given image
        /// </summary>
        /// <param name="imageBytes">byte data for the image</param>
        /// <param name="clientInfo">client information </param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns>SimpleWebResult with the JSON result of the call</returns>
        public static async Task<SimpleWebResult> UploadExtrusionImage(byte[] imageBytes, ClientInfo clientInfo, int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("POST - LineZ");
            return await BuildWebRequest(endpoint, Method.POST, "", null, clientInfo, maxRetryCount, imageBytes, "");
        }
        
        
        /// Callback Version of the Methods above.
        /// 
        /// This is only to make the access to the REST API easier from Unity's perspective.

        /// <summary>
        /// Upload an image to CAPI
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="workspaceId">The workspace ID</param>
        /// <param name="objectId">The current node ID for MarinaEdit OR the user ID of the current user</param>
        /// <param name="objectType">The current node type for MarinaEdit OR the type "workspace" for the Navigator</param>
        /// <param name="imageBytes">byted data for the image</param>
        /// <param name="repeatData">Any additional data that may be needed in the callback HAS TO BE A CLASS, "var" DOES NOT WORK</param>
        /// <param name="successCallback">Code that is executed after a successful call</param>
        /// <param name="failCallback">Code that is executed after a failed call</param>
        /// <param name="clientInfo">client information </param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        public static async void UploadImage(string userUUID,
                                             string workspaceId,
                                             string objectId,
                                             string objectType,
                                             byte[] imageBytes,
                                             object repeatData,
                                             Action<string, object> successCallback,
                                             Action<int, string, object> failCallback,
                                             ClientInfo clientInfo,
                                             int maxRetryCount = 0)
        {
            HandleRequestCallbacks(await UploadImage(userUUID, workspaceId, objectId, objectType, imageBytes, clientInfo, maxRetryCount), successCallback, failCallback, repeatData);
        }

        public static async void GetImage(string imageURL, object repeatData, Action<byte[], object> successCallback, Action<int, string, object> failCallback, ClientInfo clientInfo, int maxRetryCount = 0)
        {
            HandleRequestCallbacks(await GetImage(imageURL, clientInfo, maxRetryCount), successCallback, failCallback, repeatData);
        }

        /// <summary>
        /// Uploads an image using the LineZ Service.This method does the extrusion of the walls using the given image
        /// </summary>
        /// <param name="imageBytes">byte data for the image</param>
        /// <param name="repeatData">Any additional data that may be needed in the callback HAS TO BE A CLASS, "var" DOES NOT WORK</param>
        /// <param name="successCallback">Code that is executed after a successful call</param>
        /// <param name="failCallback">Code that is executed after a failed call</param>
        /// <param name="clientInfo">client information </param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        public static async void UploadExtrusionImage(byte[] imageBytes, object repeatData, Action<string, object> successCallback, Action<int, string, object> failCallback, ClientInfo clientInfo, int maxRetryCount = 0)
        {
            HandleRequestCallbacks(await UploadExtrusionImage(imageBytes, clientInfo, maxRetryCount), successCallback, failCallback, repeatData);
        }

        #endregion

        #region CAPI Layers

        /// <summary>
        /// Gets a layer by its ID
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="layerId"> id of the layer to Get </param>
        /// <param name="clientInfo">information about the client</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns>SimpleWebResult with the result of the call</returns>
        public static async Task<SimpleWebResult> GetLayerById(string userUUID, string layerId, ClientInfo clientInfo,
            int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIGetLayerById");
            var dict = new Dictionary<string, string>
            {
                { "{layerId}", layerId }
            };

            return await BuildWebRequest(endpoint, Method.GET, userUUID, dict, clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Gets the layers in a LayerRuleset by Id.
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="layerRuleSetId"> id of the LayerRuleset to Get</param>
        /// <param name="clientInfo">information about the client</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns>SimpleWebResult with the result of the call</returns>
        public static async Task<SimpleWebResult> GetLayerByRuleSetId(string userUUID, string layerRuleSetId, ClientInfo clientInfo,
            int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIGetLayerByRulesetId");
            var dict = new Dictionary<string, string>
            {
                { "{rulesetId}", layerRuleSetId }
            };

            return await BuildWebRequest(endpoint, Method.GET, userUUID, dict, clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Gets the Layers containing a given Node by ID
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="nodeTypeId">type of the node to Get the layers for</param>
        /// <param name="nodeId"> id of the node to Get the layers for</param>
        /// <param name="clientInfo">information about the client</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns>SimpleWebResult with the result of the call</returns>
        public static async Task<SimpleWebResult> GetLayerByNodeAndNodeType(string userUUID, string nodeTypeId, string nodeId,
            ClientInfo clientInfo,
            int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIGetLayerByNodeAndNodeType");
            var dict = new Dictionary<string, string>
            {
                {"{nodeTypeId}", nodeTypeId},
                { "{nodeId}", nodeId }
            };

            return await BuildWebRequest(endpoint, Method.GET, userUUID, dict, clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Creates a new Layer
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="name">name of the layer</param>
        /// <param name="nodeTypeId">node type for which the Layer will be create for</param>
        /// <param name="nodeId">node Id for which the Layer will be create for</param>
        /// <param name="parentLayerId">is required if we want a sub layer, should be the id of the parent layer we want the sub layer to be created to</param>
        /// <param name="layerRulesetId">layer Ruleset id of the layer to be created</param>
        /// <param name="clientInfo">information about the client</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns>SimpleWebResult with the result of the call</returns>
        public static async Task<SimpleWebResult> CreateLayer(string userUUID, string name, string nodeTypeId,
            string nodeId, ClientInfo clientInfo,
            string parentLayerId = null,
            string layerRulesetId = null,
            int maxRetryCount = 0)
        {
            var layerData = new RestLayerModel
            {
                name = name,
                nodeId = nodeId,
                nodeTypeId = nodeTypeId,
                parentLayerId = parentLayerId,
                layerRulesetId = layerRulesetId
            };

            return await CreateLayer(userUUID, layerData, clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Creates a new Layer
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="layerData">the Layer to be created</param>
        /// <param name="clientInfo">information about the client</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns>SimpleWebResult with the result of the call</returns>
        public static async Task<SimpleWebResult> CreateLayer(string userUUID, RestLayerModel layerData, ClientInfo clientInfo,
            int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("POST - CAPICreateLayer");

            var jsonSettings = JSONHelper.PopulateDefaultValuesJSONSetting;

            var contractResolver = new JsonContractResolver();
            // The id is left out of the create body because the server assigns it.
            contractResolver.IgnoreProperty(typeof(RestLayerModel), "id");
            jsonSettings.ContractResolver = contractResolver;

            string parsedJson = JsonConvert.SerializeObject(layerData, Formatting.Indented,
                jsonSettings);

            return await BuildWebRequest(endpoint, Method.POST, userUUID, null, clientInfo, maxRetryCount, null, parsedJson);
        }

        /// <summary>
        /// Updates the Layers Properties
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="layerData">the Layer with updated properties</param>
        /// <param name="clientInfo">information about the client</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns>SimpleWebResult with the result of the call</returns>
        public static async Task<SimpleWebResult> UpdateLayer(string userUUID, RestLayerModel layerData, ClientInfo clientInfo,
            int maxRetryCount = 0)
        {
            if (layerData == null || string.IsNullOrEmpty(layerData.id))
            {
                Debug.LogError("Please make sure the 'layerData' is not empty and the 'id' field is not missing!");
                // A missing layer or layer id returns null rather than a result, so callers must
                // check for null before reading the result.
                return null;
            }

            var endpoint = await NORMETOEndpoints.GetEndpointByName("PATCH - CAPIUpdateLayer");

            var dict = new Dictionary<string, string>
            {
                { "{layerId}", layerData.id }
            };

            var jsonSettings = JSONHelper.PopulateDefaultValuesJSONSetting;

            var contractResolver = new JsonContractResolver();
            // Only the editable fields go into the PATCH body. The id travels in the URL, and the
            // node and parent links are not changed by an update.
            contractResolver.IgnoreProperty(typeof(RestLayerModel), "id");
            contractResolver.IgnoreProperty(typeof(RestLayerModel), "nodeId");
            contractResolver.IgnoreProperty(typeof(RestLayerModel), "nodeTypeId");
            contractResolver.IgnoreProperty(typeof(RestLayerModel), "parentLayerId");
            contractResolver.IgnoreProperty(typeof(RestLayerModel), "layerRulesetId");
            jsonSettings.ContractResolver = contractResolver;

            string parsedJson = JsonConvert.SerializeObject(layerData, Formatting.Indented,
                jsonSettings);

            return await BuildWebRequest(endpoint, Method.PATCH, userUUID, null, clientInfo, maxRetryCount, null, parsedJson);
        }

        /// <summary>
        /// Deletes a Layer by its ID
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="layerId">the ID of the layer to delete</param>
        /// <param name="clientInfo">information about the client</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns>SimpleWebResult with the result of the call</returns>
        public static async Task<SimpleWebResult> DeleteLayer(string userUUID, string layerId, ClientInfo clientInfo,
            int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("DELETE - CAPIDeleteLayer");

            var dict = new Dictionary<string, string>
            {
                { "{layerId}", layerId }
            };

            return await BuildWebRequest(endpoint, Method.DELETE, userUUID, dict, clientInfo, maxRetryCount);
        }

        #region LayerRuleSet

        /// <summary>
        /// Gets a LayerRuleSet by its ID
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="layerRuleSetId">the ID of the LayerRuleset to Get</param>
        /// <param name="clientInfo">information about the client</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns>SimpleWebResult with the result of the call</returns>
        public static async Task<SimpleWebResult> GetLayerRuleSetById(string userUUID,
                                                                      string layerRuleSetId,
                                                                      ClientInfo clientInfo,
                                                                      int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIGetLayerRuleSetById");

            var dict = new Dictionary<string, string>
            {
                {"{layerRuleSetId}", layerRuleSetId}
            };

            return await BuildWebRequest(endpoint, Method.GET, userUUID, dict, clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Gets a LayerRuleset by the Workspace it belongs to
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="workspaceId">the ID of the Workspace the LayerRuleSet to Get belongs</param>
        /// <param name="clientInfo">information about the client</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns>SimpleWebResult with the result of the call</returns>
        public static async Task<SimpleWebResult> GetLayerRuleSetByWorkspaceId(string userUUID,
                                                                               string workspaceId,
                                                                               ClientInfo clientInfo,
                                                                               int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIGetLayerRulesetByWorkspaceId");

            var dict = new Dictionary<string, string>
            {
                {"{workspaceId}", workspaceId}
            };

            return await BuildWebRequest(endpoint, Method.GET, userUUID, dict, clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Creates a LayerRuleSet
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="name">name of the layerRuleSet</param>
        /// <param name="workspaceId">the ID of the Workspace the LayerRuleSet to Get belongs</param>
        /// <param name="clientInfo">information about the client</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns>SimpleWebResult with the result of the call</returns>
        public static async Task<SimpleWebResult> CreateLayerRuleSet(string userUUID,
                                                              string name,
                                                              string workspaceId,
                                                              ClientInfo clientInfo,
                                                              int maxRetryCount = 0)
        {
            var layerRuleSet = new LayerRuleset
            {
                name = name,
                workspaceId = workspaceId
            };

            return await CreateLayerRuleSet(userUUID, layerRuleSet, clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Creates a LayerRuleSet
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="layerRuleSetData">the LayerRuleSet to be created</param>
        /// <param name="clientInfo">information about the client</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns>SimpleWebResult with the result of the call</returns>
        public static async Task<SimpleWebResult> CreateLayerRuleSet(string userUUID, LayerRuleset layerRuleSetData, ClientInfo clientInfo,
            int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("POST - CAPICreateLayerRuleSet");

            var jsonSettings = JSONHelper.PopulateDefaultValuesJSONSetting;

            var contractResolver = new JsonContractResolver();
            // These ignore rules are registered on RestLayerModel, while the object being
            // serialized is a LayerRuleset. They apply only where the resolver matches that type.
            contractResolver.IgnoreProperty(typeof(RestLayerModel), "id");
            contractResolver.IgnoreProperty(typeof(RestLayerModel), "isDefault");
            jsonSettings.ContractResolver = contractResolver;

            string parsedJson = JsonConvert.SerializeObject(layerRuleSetData, Formatting.Indented,
                jsonSettings);

            return await BuildWebRequest(endpoint, Method.POST, userUUID, null, clientInfo, maxRetryCount, null, parsedJson);
        }

        /// <summary>
        /// Updates the LayerRuleSets Properties
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="layerRuleSetData"> the LayerRuleSet with updated properties</param>
        /// <param name="clientInfo">information about the client</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns>SimpleWebResult with the result of the call</returns>
        public static async Task<SimpleWebResult> UpdateLayerRuleSet(string userUUID, LayerRuleset layerRuleSetData, ClientInfo clientInfo,
            int maxRetryCount = 0)
        {
            if (layerRuleSetData == null || string.IsNullOrEmpty(layerRuleSetData.id))
            {
                Debug.LogError("Please make sure the 'layerRuleSetData' is not empty and the 'id' field is not missing!");
                return null;
            }

            var endpoint = await NORMETOEndpoints.GetEndpointByName("PATCH - CAPIUpdateLayerRuleSet");

            var dict = new Dictionary<string, string>
            {
                { "{layerRuleSetId}", layerRuleSetData.id }
            };

            var jsonSettings = JSONHelper.PopulateDefaultValuesJSONSetting;

            var contractResolver = new JsonContractResolver();
            contractResolver.IgnoreProperty(typeof(RestLayerModel), "id");
            jsonSettings.ContractResolver = contractResolver;

            string parsedJson = JsonConvert.SerializeObject(layerRuleSetData, Formatting.Indented,
                jsonSettings);

            return await BuildWebRequest(endpoint, Method.PATCH, userUUID, null, clientInfo, maxRetryCount, null, parsedJson);
        }

        /// <summary>
        /// Deletes a LayerRuleSet by its ID
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="layerRuleSetId">the ID of the LayerRuleSet to delete</param>
        /// <param name="clientInfo">information about the client</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns>SimpleWebResult with the result of the call</returns>
        public static async Task<SimpleWebResult> DeleteLayerRuleSet(string userUUID,
                                                                     string layerRuleSetId,
                                                                     ClientInfo clientInfo,
                                                                     int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("DELETE - CAPIDeleteLayerRuleSet");

            var dict = new Dictionary<string, string>
            {
                {"{layerRuleSetId}", layerRuleSetId}
            };

            return await BuildWebRequest(endpoint, Method.DELETE, userUUID, dict, clientInfo, maxRetryCount);
        }

        #endregion

        #region LayerAssetMapping

        /// <summary>
        /// Gets all the LayerAssestMappings by the Layer ID
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="layerId">Layer ID of the LayerAssestMapping to Get</param>
        /// <param name="clientInfo">information about the client</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns>SimpleWebResult with the result of the call</returns>
        public static async Task<SimpleWebResult> GetLayerAssetMappingsByLayerId(string userUUID,
                                                                                 string layerId,
                                                                                 ClientInfo clientInfo,
                                                                                 int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIGetLayerAssetMappingsByLayerId");

            var dict = new Dictionary<string, string>
            {
                {"{layerId}", layerId}
            };

            return await BuildWebRequest(endpoint, Method.GET, userUUID, dict, clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Creates a LayerAssestMapping
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="assetTypeId">the asset type ID</param>
        /// <param name="layerId">the Layer ID</param>
        /// <param name="clientInfo">information about the client</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns>SimpleWebResult with the result of the call</returns>
        public static async Task<SimpleWebResult> CreateLayerAssetMapping(string userUUID,
                                                                          string assetTypeId,
                                                                          string layerId,
                                                                          ClientInfo clientInfo,
                                                                          int maxRetryCount = 0)
        {
            var layerAssetMappingData = new LayerAssetMapping
            {
                assetTypeId = assetTypeId,
                layerId = layerId
            };

            return await CreateLayerAssetMapping(userUUID, layerAssetMappingData, clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Creates a LayerAssestMapping
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="layerAssetMappingData">the LayerAssestMapping data</param>
        /// <param name="clientInfo">information about the client</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns>SimpleWebResult with the result of the call</returns>
        public static async Task<SimpleWebResult> CreateLayerAssetMapping(string userUUID, LayerAssetMapping layerAssetMappingData, ClientInfo clientInfo,
            int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("POST - CAPICreateLayerAssetMapping");
            
            var jsonSettings = JSONHelper.PopulateDefaultValuesJSONSetting;

            var contractResolver = new JsonContractResolver();
            contractResolver.IgnoreProperty(typeof(RestLayerModel), "id");
            jsonSettings.ContractResolver = contractResolver;

            string parsedJson = JsonConvert.SerializeObject(layerAssetMappingData, Formatting.Indented,
                jsonSettings);

            return await BuildWebRequest(endpoint, Method.POST, userUUID, null, clientInfo, maxRetryCount, null, parsedJson);
        }

        /// <summary>
        /// Deletes a LayerAssestMapping by its ID
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="assetMappingId">the ID of the LayerAssestMapping to delete</param>
        /// <param name="clientInfo">information about the client</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns>SimpleWebResult with the result of the call</returns>
        public static async Task<SimpleWebResult> DeleteLayerAssetMappingsById(string userUUID,
                                                                               string assetMappingId,
                                                                               ClientInfo clientInfo,
                                                                               int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("DELETE - CAPIDeleteLayerAssetMappingsById");

            var dict = new Dictionary<string, string>
            {
                {"{assetMappingId}", assetMappingId}
            };

            return await BuildWebRequest(endpoint, Method.DELETE, userUUID, dict, clientInfo, maxRetryCount);
        }

        #endregion

        #endregion

        public static async Task<SimpleWebResult> ExternalURLs(ClientInfo clientInfo, int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIExternalUrls");
            return await BuildWebRequest(endpoint, Method.GET, null, clientInfo, maxRetryCount);
        }

        public static async Task<SimpleWebResult> GetAppSchema(ClientInfo clientInfo, int maxRetryCount = 0)
        {
            var endpoint = new JSONEndPoint
            {
                Name = "GET - CAPIAppSchema",
                Endpoint = "/app-schema",
            };
            return await BuildWebRequest(endpoint, Method.GET, null, clientInfo, maxRetryCount);
        }

        public static async Task<SimpleWebResult> GetRoleMetaData(ClientInfo clientInfo, int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIGetMetaDataTables");
            return await BuildWebRequest(endpoint, Method.GET, null, clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Gets the latest Taxonomy Tables
        /// </summary>
        /// <param name="clientInfo">The Type of clients</param>
        /// <param name="category">The specific category we want to Build</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> GetTaxonomy(ClientInfo clientInfo, string category, int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIGetMetaDataTables");

            // The category is appended to the endpoint's path only for this call and the path is
            // restored as soon as the URL has been built, so that other lookups of the same
            // endpoint see the plain path.
            var originalEP = endpoint.Endpoint;
            endpoint.Endpoint += "/" + category;
            
            var request = BuildWebRequest(endpoint, Method.GET, null, clientInfo, maxRetryCount);
            
            endpoint.Endpoint = originalEP;
            
            var result = await request;
            
            return result;
        }
        
        public static async Task<SimpleWebResult> GetCameraMetaData(ClientInfo clientInfo, int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPICameraCredentials");
            return await BuildWebRequest(endpoint, Method.GET, null, clientInfo, maxRetryCount);
        }

        public static async Task<SimpleWebResult> GetEagleEyeAccessToken(string userId, string projectId, ClientInfo clientInfo, int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIEagleEyeAccessToken");

            var dict = new Dictionary<string, string>
            {
                {"{CAPI_ProjectID}", projectId}
            };

            return await BuildWebRequest(endpoint, Method.GET, userId, dict, clientInfo, maxRetryCount, null, null);
        }

        /// <summary>
        /// Fetches a workspace by id. The key is given without braces, so it fills the
        /// "{object_uuid}" placeholder.
        /// </summary>
        private static async Task<SimpleWebResult> GetEntity(string userUUID, string workspaceId, ClientInfo clientInfo, int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIGetWorkspace");
            var dict = new Dictionary<string, string>
            {
                { "object_uuid", workspaceId }
            };

            return await BuildWebRequest(endpoint, Method.GET, userUUID, dict, clientInfo, maxRetryCount);
        }

        public static async Task<SimpleWebResult> GetEntity(string userUUID,
                                                            string workspaceId,
                                                            string objectId,
                                                            string objectType,
                                                            ClientInfo clientInfo,
                                                            int maxRetryCount = 0)
        {
            objectType = objectType.ToLower();

            // Workspaces have their own endpoint, and their id is passed as the object id.
            if (objectType == "workspace")
            {
                return await GetEntity(userUUID, objectId, clientInfo, maxRetryCount);
            }

            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIGetObject");
            var dict = new Dictionary<string, string>
            {
                { "workspace_uuid", workspaceId },
                { "object_uuid", objectId },
                { "object_type", objectType }
            };

            return await BuildWebRequest(endpoint, Method.GET, userUUID, dict, clientInfo, maxRetryCount);
        }

        public static async Task<SimpleWebResult> GetWorkspaces(string userUUID, ClientInfo clientInfo, int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIGetWorkspaceList");
            return await BuildWebRequest(endpoint, Method.GET, userUUID, clientInfo, maxRetryCount);
        }

        public static async Task<SimpleWebResult> CreateAsset(string userUUID, string workspaceId, AssetData assetData, ClientInfo clientInfo, int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("POST - CAPICreateAsset");

            var dict = new Dictionary<string, string>
            {
                {"{WorkspaceID}", workspaceId},
                {"{FloorID}", assetData.floorId}
            };

            var jsonSettings = JSONHelper.PopulateDefaultValuesJSONSetting;

            var contractResolver = new JsonContractResolver();
            contractResolver.IgnoreProperty(typeof(BaseData), "id");
            contractResolver.IncludeProperty(typeof(AssetData), "assetTypeId");
            jsonSettings.ContractResolver = contractResolver;

            string asset = JsonConvert.SerializeObject(assetData, Formatting.Indented,
                jsonSettings);
            return await BuildWebRequest(endpoint, Method.POST, userUUID, dict, clientInfo, maxRetryCount, null, asset);
        }

        public static async Task<SimpleWebResult> GetAssets(string userUUID, string workspaceId, string floorId, string[] assetTypeIds, ClientInfo clientInfo,
            int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIGetAssets");

            if(assetTypeIds != null)
            {
                // Query values are set on the endpoint object itself, and they stay there until
                // they are overwritten or removed. Updating the value in place avoids a duplicate-key
                // exception when the same endpoint is used again.
                endpoint.Queries ??= new Dictionary<string, string>();
                if (endpoint.Queries.ContainsKey("assetTypeIds"))
                {
                    endpoint.Queries["assetTypeIds"] = string.Join(",", assetTypeIds);
                }
                else
                {
                    endpoint.Queries.Add("assetTypeIds", string.Join(",", assetTypeIds));
                }
            }
            else
            {
                endpoint.Queries?.Remove("assetTypeIds");
            }

            var dict = new Dictionary<string, string>
            {
                {"{WorkspaceID}", workspaceId},
                {"{FloorID}", floorId}
            };

            return await BuildWebRequest(endpoint, Method.GET, userUUID, dict, clientInfo, maxRetryCount, null, null);
        }

        public static async Task<SimpleWebResult> PatchAsset(string userUUID, string workspaceId, string floorId, AssetData assetData, ClientInfo clientInfo,
            int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("PATCH - CAPIPatchAsset");

            var dict = new Dictionary<string, string>
            {
                {"{WorkspaceID}", workspaceId},
                {"{FloorID}", floorId},
                {"{AssetID}", assetData.id}
            };

            var jsonSettings = JSONHelper.PopulateDefaultValuesJSONSetting;

            var contractResolver = new JsonContractResolver();
            contractResolver.IgnoreProperty(typeof(BaseData), "id");
            jsonSettings.ContractResolver = contractResolver;

            string asset = JsonConvert.SerializeObject(assetData, Formatting.Indented,
                jsonSettings);
            return await BuildWebRequest(endpoint, Method.PATCH, userUUID, dict, clientInfo, maxRetryCount, null, asset);
        }

        public static async Task<SimpleWebResult> DeleteAsset(string userUUID, string workspaceId, string floorId, string assetId, ClientInfo clientInfo, int maxRetryCount = 0)
        {
            var endpoint = new JSONEndPoint
            {
                Name = "DELETE - CAPIDeleteAsset",
                Endpoint = "/workspaces/{{WorkspaceID}}/floors/{{FloorID}}/assets/{{AssetID}}",
                Cookies = new List<string> { "accessToken" }
            };

            var dict = new Dictionary<string, string>
            {
                {"{WorkspaceID}", workspaceId},
                {"{FloorID}", floorId},
                {"{AssetID}", assetId}
            };

            return await BuildWebRequest(endpoint, Method.DELETE, userUUID, dict, clientInfo, maxRetryCount, null, null);
        }

        public static async Task<SimpleWebResult> CopyAssetProperties(string userUUID, string originalAssetId, string copyAssetId, ClientInfo clientInfo, int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("POST - CAPICopyAssetProperties");

            var copyProperties = new Dictionary<string, string>
            {
                { "originalAssetId", originalAssetId },
                { "copyTargetAssetId", copyAssetId }
            };

            var parsedJson = JsonConvert.SerializeObject(copyProperties, Formatting.Indented,
                JSONHelper.GetDefaultJSONSetting);

            return await BuildWebRequest(endpoint, Method.POST, userUUID, null, clientInfo, maxRetryCount, null, parsedJson);
        }

        public static async Task<SimpleWebResult> GetCompetitionNodes(string userUUID, ClientInfo clientInfo,
            int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIGetCompetitions",
                "GetCompetition");

            var dict = new Dictionary<string, string>
            {
                {"competition_uuid", userUUID}
            };

            var result = await BuildWebRequest(endpoint, Method.GET, userUUID, dict, clientInfo, maxRetryCount);
            // The bare response body is wrapped in a "competitions" object so it can be read as a
            // single JSON object. This happens even when the call failed.
            result.Message = "{ \"competitions\":" + result.Message + "}";
            return result;
        }

        public static async Task<SimpleWebResult> GetMENodes(string userUUID,
                                                             string workspaceId,
                                                             string objectId,
                                                             ClientInfo clientInfo,
                                                             int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIGetMENodes");
            var dict = new Dictionary<string, string>
            {
                { "workspace_uuid", workspaceId },
                { "object_uuid", objectId }
            };

            return await BuildWebRequest(endpoint, Method.GET, userUUID, dict, clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Gets the nodes used in DesignBoard
        /// </summary>
        /// <param name="userUUID">user's UUID</param>
        /// <param name="workspaceId">WorkspaceId</param>
        /// <param name="floorId">FloorId</param>
        /// <param name="clientInfo">client info</param>
        /// <param name="maxRetryCount">the amount of retries</param>
        /// <returns>Simple webResult of the REST call</returns>
        public static async Task<SimpleWebResult> GetExportDesignBoard(string userUUID,
                                                                       string workspaceId,
                                                                       string floorId ,
                                                                       ClientInfo clientInfo,
                                                                       int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIExportDesignBoard");
            var dict = new Dictionary<string, string>
            {
                { "workspace_uuid", workspaceId },
                { "object_uuid", floorId }
            };

            return await BuildWebRequest(endpoint, Method.GET, userUUID, dict, clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Creates new entities from a BaseEntity object
        /// </summary>
        /// <param name="userUUID">User UUID</param>
        /// <param name="workspaceId">Workspace ID</param>
        /// <param name="baseEntity">The Collections that will be used for the creating</param>
        /// <param name="clientInfo">Client Info</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> CreateEntities(string userUUID, string workspaceId, BaseEntity baseEntity, ClientInfo clientInfo, int maxRetryCount = 0)
        {
            // An empty entity set throws before any request is made. The async-void callback
            // versions check it too, so the exception surfaces at the call site and not inside the
            // task.
            if (baseEntity.IsEmpty())
                throw new ArgumentException("Parameter 'BaseEnity' cannot be null", nameof(baseEntity));

            var endpoint =
                await NORMETOEndpoints.GetEndpointByName("BATCH - CAPIBatchCreate");

            var contractResolver = new JsonContractResolver();
            contractResolver.IncludeProperty(typeof(AssetData), "roomId"); //This is required
            contractResolver.IncludeProperty(typeof(SmartIconData), "roomId"); //This is required
            contractResolver.IncludeProperty(typeof(AssetData), "assetTypeId");
            contractResolver.IncludeProperty(typeof(AssetData), "layerId");
            contractResolver.IncludeProperty(typeof(ProjectData), "layerRulesetId");
            // The settings object is changed in place by setting the contract resolver. This only
            // stays local if the helper returns a fresh instance each time.
            var jsonSettings = JSONHelper.GetDefaultJSONSetting;
            jsonSettings.ContractResolver = contractResolver;

            string parsedJson = FormatEntityJson(baseEntity, jsonSettings, true);

            var dict = new Dictionary<string, string>
            {
                { "workspace_uuid", workspaceId }
            };

            return await BuildWebRequest(endpoint, Method.POST, userUUID, dict, clientInfo, maxRetryCount, null, parsedJson);
        }

        /// <summary>
        /// Patches existing entities from a BaseEntity object
        /// </summary>
        /// <param name="userUUID">User UUID</param>
        /// <param name="workspaceId">Workspace ID</param>
        /// <param name="baseEntity">The Collections that will be used for the creating</param>
        /// <param name="clientInfo">Client Info</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public static async Task<SimpleWebResult> PatchEntities(string userUUID, string workspaceId, BaseEntity baseEntity, ClientInfo clientInfo,
            int maxRetryCount = 0)
        {
            if (baseEntity.IsEmpty())
                throw new ArgumentException("Parameter 'BaseEnity' cannot be null", nameof(baseEntity));

            var contractResolver = new JsonContractResolver();
            contractResolver.IncludeProperty(typeof(AssetData), "roomId"); //This is required
            contractResolver.IncludeProperty(typeof(SmartIconData), "roomId"); //This is required
            contractResolver.IncludeProperty(typeof(AssetData), "assetTypeId");
            contractResolver.IncludeProperty(typeof(AssetData), "layerId");
            contractResolver.IgnoreProperty(typeof(RestIntegration.NodeModel), "backgroundColor");
            contractResolver.IgnoreProperty(typeof(RestIntegration.NodeModel), "workspaceId");
            contractResolver.IncludeProperty(typeof(AssetData), "autoLayerId");
            contractResolver.IncludeProperty(typeof(AssetData), "overrideLayerId");
            contractResolver.IncludeProperty(typeof(ProjectData), "layerRulesetId");
            
            var jsonSettings = JSONHelper.GetDefaultJSONSetting;
            jsonSettings.ContractResolver = contractResolver;

            var endpoint =
                await NORMETOEndpoints.GetEndpointByName("BATCH - CAPIBatchPatch");

            string parsedJson = FormatEntityJson(baseEntity, jsonSettings, false);
            
            var dict = new Dictionary<string, string>
            {
                { "workspace_uuid", workspaceId }
            };

            return await BuildWebRequest(endpoint, Method.PATCH, userUUID, dict, clientInfo, maxRetryCount, null, parsedJson);
        }

        /// <summary>
        /// Copies each entity into a new object holding only the fields the batch API accepts.
        /// Every list is created empty, so a missing collection is sent as [] and not as null.
        /// </summary>
        private static string FormatEntityJson(BaseEntity baseEntity, JsonSerializerSettings jsonSettings, bool create = true)
        {
            var parsedJson = "";
            if (string.IsNullOrEmpty(parsedJson))
            {
                var nodesToPost = new CAPIBaseEntity
                {
                    folders = new List<FolderData>(),
                    projects = new List<ProjectData>(),
                    floors = new List<FloorData>(),
                    assets = new List<AssetData>(),
                    smartIcons = new List<SmartIconData>(),
                    floorPlans = new List<FloorPlanData>(),
                    rooms = new List<RoomData>()
                };

                if (baseEntity.folders != null)
                {
                    foreach (var innerFolder in baseEntity.folders)
                    {
                        var folder = new FolderData()
                        {
                            id = innerFolder.id,
                            lastSync = innerFolder.lastSync,
                            name = innerFolder.name,
                            parentFolderId = innerFolder.parentFolderId,
                            workspaceId = innerFolder.workspaceId,
                            attributesString = innerFolder.attributesString
                        };
                        nodesToPost.folders.Add(folder);
                    }
                }

                if (baseEntity.projects != null)
                {
                    foreach (var innerProject in baseEntity.projects)
                    {
                        var project = new ProjectData()
                        {
                            id = innerProject.id,
                            lastSync = innerProject.lastSync,
                            name = innerProject.name,
                            budget = innerProject.budget,
                            workspaceId = innerProject.workspaceId,
                            parentFolderId = innerProject.folderId,
                            attributesString = innerProject.attributesString,
                            layerRulesetId = innerProject.layerRulesetId
                        };
                        nodesToPost.projects.Add(project);
                    }
                }

                if (baseEntity.floors != null)
                {
                    foreach (var innerFloor in baseEntity.floors)
                    {
                        // LineZ geometry is sent only when a floor is created. Patches leave out
                        // lineZJson, so an update cannot overwrite the stored geometry.
                        if (create)
                        {
                            var floor = new FloorData()
                            {
                                id = innerFloor.id,
                                lastSync = innerFloor.lastSync,
                                name = innerFloor.name,
                                lineZJson = innerFloor.lineZJson,
                                scaleFactor = innerFloor.scaleFactor,
                                budget = innerFloor.budget,
                                cost = innerFloor.cost,
                                parentProjectId = innerFloor.parentProjectId,
                                attributesString = innerFloor.attributesString,
                                selectedFloorPlanId = innerFloor.selectedFloorPlanId
                            };
                            nodesToPost.floors.Add(floor);
                        }
                        else
                        {
                            var floor = new FloorData()
                            {
                                id = innerFloor.id,
                                lastSync = innerFloor.lastSync,
                                name = innerFloor.name,
                                scaleFactor = innerFloor.scaleFactor,
                                budget = innerFloor.budget,
                                cost = innerFloor.cost,
                                parentProjectId = innerFloor.parentProjectId,
                                attributesString = innerFloor.attributesString,
                                selectedFloorPlanId = innerFloor.selectedFloorPlanId
                            };
                            nodesToPost.floors.Add(floor);
                        }
                    }
                }

                if (baseEntity.floorPlans != null)
                {
                    foreach (var innerFloorPlan in baseEntity.floorPlans)
                    {
                        var floorPlan = new FloorPlanData()
                        {
                            id = innerFloorPlan.id,
                            name = innerFloorPlan.name,
                            uploadTime = innerFloorPlan.uploadTime,
                            widthSpacing = innerFloorPlan.widthSpacing,
                            heightSpacing = innerFloorPlan.heightSpacing,
                            floorId = innerFloorPlan.floorId
                        };
                        nodesToPost.floorPlans.Add(floorPlan);
                    }
                }

                if (baseEntity.assets != null)
                {
                    foreach (var innerAsset in baseEntity.assets)
                    {
                        var asset = new AssetData()
                        {
                            id = innerAsset.id,
                            name = innerAsset.name,
                            lastSync = innerAsset.lastSync,
                            prefabName = innerAsset.prefabName,
                            position = innerAsset.position,
                            rotation = innerAsset.rotation,
                            scale = innerAsset.scale,
                            floorId = innerAsset.floorId,
                            roomId = innerAsset.roomId,
                            attributesString = innerAsset.attributesString,
                            assetTypeId = innerAsset.assetTypeId,
                            autoLayerId = innerAsset.autoLayerId,
                            overrideLayerId = innerAsset.overrideLayerId,
                            layerState = innerAsset.layerState
                        };
                        nodesToPost.assets.Add(asset);
                    }
                }

                if (baseEntity.smartIcons != null)
                {
                    foreach (var innerSmartIcon in baseEntity.smartIcons)
                    {
                        var smarticon = new SmartIconData()
                        {
                            id = innerSmartIcon.id,
                            name = innerSmartIcon.name,
                            lastSync = innerSmartIcon.lastSync,
                            position = innerSmartIcon.position,
                            rotation = innerSmartIcon.rotation,
                            floorId = innerSmartIcon.floorId,
                            roomId = innerSmartIcon.roomId,
                            assetId = innerSmartIcon.assetId,
                            notes = innerSmartIcon.notes,
                            description = innerSmartIcon.description,
                            cost = innerSmartIcon.cost
                        };
                        nodesToPost.smartIcons.Add(smarticon);
                    }
                }

                if (baseEntity.rooms != null)
                {
                    foreach (var innerRoom in baseEntity.rooms)
                    {
                        var room = new RoomData()
                        {
                            id = innerRoom.id,
                            name = innerRoom.name,
                            lastSync = innerRoom.lastSync,
                            floorId = innerRoom.floorId,
                            budget = innerRoom.budget,
                            color = innerRoom.color,
                            type = innerRoom.type,
                            assets = null,
                            smartIcons = null,
                            borderWalls = innerRoom.borderWalls,
                            attributesString = innerRoom.attributesString
                        };
                        nodesToPost.rooms.Add(room);
                    }
                }

                parsedJson = JsonConvert.SerializeObject(nodesToPost, Formatting.Indented,
                    jsonSettings);
            }

            return parsedJson;
        }

        /// <summary>
        /// Deletes new entities from a BaseEntity object
        /// </summary>
        /// <param name="userUUID">User UUID</param>
        /// <param name="workspaceId">Workspace ID</param>
        /// <param name="baseEntity">The Collections that will be used for the creating</param>
        /// <param name="clientInfo">Client Info</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> DeleteEntities(string userUUID, string workspaceId, BaseEntity baseEntity, ClientInfo clientInfo, int maxRetryCount = 0)
        {
            if (baseEntity.IsEmpty())
                throw new ArgumentException("Parameter 'BaseEnity' cannot be null", nameof(baseEntity));

            var endpoint =
                await NORMETOEndpoints.GetEndpointByName("BATCH - CAPIBatchDelete");

            var contractResolver = new JsonContractResolver();
            // A delete needs only ids, so every entity type is reduced to its id.
            contractResolver.IgnoreAllPropertiesExcept(typeof(FolderData), "id");
            contractResolver.IgnoreAllPropertiesExcept(typeof(ProjectData), "id");
            contractResolver.IgnoreAllPropertiesExcept(typeof(FloorData), "id");
            contractResolver.IgnoreAllPropertiesExcept(typeof(PoleData), "id");
            contractResolver.IgnoreAllPropertiesExcept(typeof(WallData), "id");
            contractResolver.IgnoreAllPropertiesExcept(typeof(RoomData), "id");
            contractResolver.IgnoreAllPropertiesExcept(typeof(AssetData), "id");
            contractResolver.IgnoreAllPropertiesExcept(typeof(SmartIconData), "id");
            contractResolver.IgnoreAllPropertiesExcept(typeof(RestIntegration.BaseNodeModel), "id");
            var jsonSettings = JSONHelper.GetDefaultJSONSetting;
            jsonSettings.ContractResolver = contractResolver;

            var parsedJson = JsonConvert.SerializeObject(baseEntity, Formatting.Indented,
                jsonSettings);

            var dict = new Dictionary<string, string>
            {
                { "workspace_uuid", workspaceId }
            };

            // Batch delete is sent as a POST with a body, not as an HTTP DELETE.
            return await BuildWebRequest(endpoint, Method.POST, userUUID, dict, clientInfo, maxRetryCount, null, parsedJson);
        }

        public static async Task<SimpleWebResult> PatchWorkspace(string userUUID,
                                                                 string workspaceId,
                                                                 WorkspaceData workspaceData,
                                                                 ClientInfo clientInfo,
                                                                 int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("PATCH - CAPIPatchWorkspace");
            string parsedJson = JsonConvert.SerializeObject(workspaceData, Formatting.Indented,
                JSONHelper.GetDefaultJSONSetting);

            var dict = new Dictionary<string, string>
            {
                { "workspace_uuid", workspaceId }
            };

            return await BuildWebRequest(endpoint, Method.PATCH, userUUID, dict, clientInfo, maxRetryCount, null, parsedJson);
        }

        public static async Task<SimpleWebResult> PatchWorkspace(string userUUID,
                                                                 string workspaceId,
                                                                 RestIntegration.NodeModel workspaceData,
                                                                 ClientInfo clientInfo,
                                                                 int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("PATCH - CAPIPatchWorkspace");
            var contractResolver = new JsonContractResolver();
            contractResolver.IgnoreProperty(typeof(RestIntegration.BaseNodeModel), "id");
            contractResolver.IgnoreProperty(typeof(RestIntegration.BaseNodeModel), "imageId");
            contractResolver.IgnoreProperty(typeof(RestIntegration.BaseNodeModel), "budget");
            contractResolver.IgnoreProperty(typeof(RestIntegration.BaseNodeModel), "cost");
            contractResolver.IgnoreProperty(typeof(RestIntegration.BaseNodeModel), "scaleFactor");
            contractResolver.IgnoreProperty(typeof(RestIntegration.BaseNodeModel), "backgroundColor");
            contractResolver.IgnoreProperty(typeof(RestIntegration.BaseNodeModel), "description");
            contractResolver.IgnoreProperty(typeof(RestIntegration.BaseNodeModel), "notes");
            
            var jsonSettings = JSONHelper.GetDefaultJSONSetting;
            jsonSettings.ContractResolver = contractResolver;
            
            var parsedJson = JsonConvert.SerializeObject(workspaceData, Formatting.Indented,
                jsonSettings);
        
            var dict = new Dictionary<string, string>
            {
                { "workspace_uuid", workspaceId }
            };

            return await BuildWebRequest(endpoint, Method.PATCH, userUUID, dict, clientInfo, maxRetryCount, null, parsedJson);
        }

        /// <summary>
        /// Gets APP version from the server
        /// </summary>
        /// <param name="clientInfo">Client Information</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> GetAppVersion(ClientInfo clientInfo, int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIGetAppVersion");
            return await BuildWebRequest(endpoint, Method.GET, "", clientInfo, maxRetryCount);
        }

        public static async Task<SimpleWebResult> GetAblyAPIKey(ClientInfo clientInfo, int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIAblyAPIKey");
            return await BuildWebRequest(endpoint, Method.GET, "", clientInfo, maxRetryCount);
        }
        
        public static async Task<SimpleWebResult> GetAblyToken(ClientInfo clientInfo, int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIAblyToken");
            return await BuildWebRequest(endpoint, Method.GET, "", clientInfo, maxRetryCount);
        }
        
        public static async Task<SimpleWebResult> PostChatHistoryById(ClientInfo clientInfo, string chatId, string message, int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("POST - CAPIChatArchive");
            endpoint.SetParamValue("channel", chatId);
            endpoint.SetParamValue("message", message);
            
            return await BuildWebRequest(endpoint, Method.POST, "", null, clientInfo, 
                maxRetryCount, null, "");
        }
        
        public static async Task<SimpleWebResult> GetChatHistoryById(ClientInfo clientInfo, string chatId, int startIndex, int limit, int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIChatArchive");
            
            var dict = new Dictionary<string, string>
            {
                { "channel_uuid", chatId },
                { "startIndex", startIndex.ToString() },
                { "maxLimit", limit.ToString() }
            };
            
            return await BuildWebRequest(endpoint, Method.GET, "", dict, clientInfo, 
                maxRetryCount, null, "");
        }
        
        public static async Task<SimpleWebResult> GetUserImage(ClientInfo clientInfo, string imageUuId, int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIWorkspaceImage");
            var dict = new Dictionary<string, string>
            {
                { "workspace_image_uuid", imageUuId }
            };
                        
            return await BuildWebRequest(endpoint, Method.GET, "", dict, clientInfo, maxRetryCount, null, "");
        }

        /// <summary>
        /// Creates a project from a json file
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="workspaceId">The workspace ID</param>
        /// <param name="projectData">The project data</param>
        /// <param name="clientInfo">Client Information</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> CreateProject(string userUUID, string workspaceId, ProjectData projectData, ClientInfo clientInfo,
            int maxRetryCount = 0)
        {
            if (projectData == null)
                throw new ArgumentException("Parameter 'projectData' cannot be null", nameof(projectData));

            var endpoint = await NORMETOEndpoints.GetEndpointByName("POST - CAPICreateProject");

            var contractResolver = new JsonContractResolver();
            contractResolver.IncludeProperty(typeof(ProjectData), "layerRulesetId");
            var jsonSettings = JSONHelper.GetDefaultJSONSetting;
            jsonSettings.ContractResolver = contractResolver;

            var parsedJson = JsonConvert.SerializeObject(projectData, Formatting.Indented,
                jsonSettings);

            var dict = new Dictionary<string, string>
            {
                { "{CAPI_WorkspaceID}", workspaceId }
            };

            return await BuildWebRequest(endpoint, Method.POST, userUUID, dict, clientInfo, maxRetryCount, null, parsedJson);
        }

        /// <summary>
        /// Creates a folder from a json file
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="workspaceId">The workspace ID</param>
        /// <param name="folderData">The folder data</param>
        /// <param name="clientInfo">Client Information</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> CreateFolder(string userUUID, string workspaceId, FolderData folderData, ClientInfo clientInfo,
            int maxRetryCount = 0)
        {
            if (folderData == null)
                throw new ArgumentException("Parameter 'folderData' cannot be null", nameof(folderData));

            var endpoint = await NORMETOEndpoints.GetEndpointByName("POST - CAPICreateFolder");

            var parsedJson = JsonConvert.SerializeObject(folderData, Formatting.Indented,
                JSONHelper.GetDefaultJSONSetting);

            var dict = new Dictionary<string, string>
            {
                { "{CAPI_WorkspaceID}", workspaceId }
            };

            return await BuildWebRequest(endpoint, Method.POST, userUUID, dict, clientInfo, maxRetryCount, null, parsedJson);
        }

        /// <summary>
        /// Creates a floor from a json file
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="workspaceId">The workspace ID</param>
        /// <param name="floorData">The floor data</param>
        /// <param name="clientInfo">Client Information</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> CreateFloor(string userUUID, string workspaceId, FloorData floorData, ClientInfo clientInfo,
            int maxRetryCount = 0)
        {
            if (floorData == null)
                throw new ArgumentException("Parameter 'floorData' cannot be null", nameof(floorData));

            var endpoint = await NORMETOEndpoints.GetEndpointByName("POST - CAPICreateFloor");

            var parsedJson = JsonConvert.SerializeObject(floorData, Formatting.Indented,
                JSONHelper.GetDefaultJSONSetting);

            var dict = new Dictionary<string, string>
            {
                { "{CAPI_WorkspaceID}", workspaceId }
            };

            return await BuildWebRequest(endpoint, Method.POST, userUUID, dict, clientInfo, maxRetryCount, null, parsedJson);
        }

        /// <summary>
        /// Creates a LineZ stack by uploading an image
        /// </summary>
        /// <param name="imageData">Byte data for the image</param>
        /// <param name="clientInfo">Client Information</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> PostLineZ(byte[] imageData, ClientInfo clientInfo, int maxRetryCount = 0)
        {
            if(imageData == null)
                throw new ArgumentException("Parameter 'imageData' cannot be null", nameof(imageData));

            var endpoint = await NORMETOEndpoints.GetEndpointByName("POST - LineZ");
            return await BuildWebRequest(endpoint, Method.POST, null, null, clientInfo, maxRetryCount, imageData, null);
        }

        /// <summary>
        /// Returns project node by its ID
        /// </summary>
        /// <param name="projectId">The project ID</param>
        /// <param name="clientInfo">client information</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> GetCoOpProjectNodeById(string projectId, ClientInfo clientInfo, int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIProjectById");
            var dict = new Dictionary<string, string>
            {
                { "project_uuid", projectId }
            };

            return await BuildWebRequest(endpoint, Method.GET, "", dict, clientInfo, maxRetryCount, null, "");
        }

        public static async Task<SimpleWebResult> GetCoOpFloorNodeById(string floorId, ClientInfo clientInfo, int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIFloorById");
            var dict = new Dictionary<string, string>
            {
                { "floor_uuid", floorId }
            };

            return await BuildWebRequest(endpoint, Method.GET, "", dict, clientInfo, maxRetryCount, null, "");
        }

        public static async void GetEntity(string userUUID,
                                           string workspaceId,
                                           string objectId,
                                           string objectType,
                                           object repeatData,
                                           Action<string, object> successCallback,
                                           Action<int, string, object> failCallback,
                                           ClientInfo clientInfo,
                                           int maxRetryCount = 0)
        {
            HandleRequestCallbacks(await GetEntity(userUUID, workspaceId, objectId, objectType, clientInfo, maxRetryCount), successCallback, failCallback, repeatData);
        }

        public static async void GetWorkspaces(string userUUID,
                                               Action<string> successCallback,
                                               Action<int, string> failCallback,
                                               ClientInfo clientInfo,
                                               int maxRetryCount = 0)
        {
            HandleRequestCallbacks(await GetWorkspaces(userUUID, clientInfo, maxRetryCount), successCallback, failCallback);
        }

        public static async void GetMENodes(string userUUID,
                                            string workspaceId,
                                            string objectId,
                                            Action<string> successCallback,
                                            Action<int, string> failCallback,
                                            ClientInfo clientInfo,
                                            int maxRetryCount = 0)
        {
            HandleRequestCallbacks(await GetMENodes(userUUID, workspaceId, objectId, clientInfo, maxRetryCount), successCallback, failCallback);
        }

        /// <summary>
        /// Creates new entities from a BaseEntity object
        /// </summary>
        /// <param name="userUUID">User UUID</param>
        /// <param name="workspaceId">Workspace ID</param>
        /// <param name="baseEntity">The Collections that will be used for the creating</param>
        /// <param name="repeatData">CCallback extraData</param>
        /// <param name="successCallback">Code that is executed after a successful call</param>
        /// <param name="failCallback">Code that is executed after a failed call</param>
        /// <param name="clientInfo">Client Info</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <exception cref="ArgumentException"></exception>
        public static async void CreateEntities(string userUUID, string workspaceId, BaseEntity baseEntity,
            object repeatData, Action<string, object> successCallback, Action<int, string, object> failCallback,
            ClientInfo clientInfo,
            int maxRetryCount = 0)
        {
            if (baseEntity.IsEmpty())
                throw new ArgumentException("Parameter 'BaseEnity' cannot be null", nameof(baseEntity));

            HandleRequestCallbacks(await CreateEntities(userUUID, workspaceId, baseEntity, clientInfo, maxRetryCount), successCallback, failCallback, repeatData);
        }

        /// <summary>
        /// Patches existing entities from a BaseEntity object
        /// </summary>
        /// <param name="userUUID">User UUID</param>
        /// <param name="workspaceId">Workspace ID</param>
        /// <param name="baseEntity">The Collections that will be used for the creating</param>
        /// <param name="repeatData">CCallback extraData</param>
        /// <param name="successCallback">Code that is executed after a successful call</param>
        /// <param name="failCallback">Code that is executed after a failed call</param>
        /// <param name="clientInfo">Client Info</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <exception cref="ArgumentException"></exception>
        public static async void PatchEntities(string userUUID, string workspaceId, BaseEntity baseEntity,
            object repeatData, Action<string, object> successCallback, Action<int, string, object> failCallback,
            ClientInfo clientInfo,
            int maxRetryCount = 0)
        {
            if (baseEntity.IsEmpty())
                throw new ArgumentException("Parameter 'BaseEnity' cannot be null", nameof(baseEntity));

            HandleRequestCallbacks(await PatchEntities(userUUID, workspaceId, baseEntity, clientInfo, maxRetryCount), successCallback, failCallback, repeatData);
        }

        /// <summary>
        /// Deletes new entities from a BaseEntity object
        /// </summary>
        /// <param name="userUUID">User UUID</param>
        /// <param name="workspaceId">Workspace ID</param>
        /// <param name="baseEntity">The Collections that will be used for the creating</param>
        /// <param name="repeatData">CCallback extraData</param>
        /// <param name="successCallback">Code that is executed after a successful call</param>
        /// <param name="failCallback">Code that is executed after a failed call</param>
        /// <param name="clientInfo">Client Info</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <exception cref="ArgumentException"></exception>
        public static async void DeleteEntities(string userUUID, string workspaceId, BaseEntity baseEntity,
            object repeatData, Action<string, object> successCallback, Action<int, string, object> failCallback,
            ClientInfo clientInfo,
            int maxRetryCount = 0)
        {
            if (baseEntity.IsEmpty())
                throw new ArgumentException("Parameter 'BaseEnity' cannot be null", nameof(baseEntity));

            HandleRequestCallbacks(await DeleteEntities(userUUID, workspaceId, baseEntity, clientInfo, maxRetryCount), successCallback, failCallback, repeatData);
        }

        public static async void PatchWorkspace(string userUUID,
                                                string workspaceId,
                                                WorkspaceData workspaceData,
                                                object repeatData,
                                                Action<string, object> successCallback,
                                                Action<int, string, object> failCallback,
                                                ClientInfo clientInfo,
                                                int maxRetryCount = 0)
        {
            HandleRequestCallbacks(await PatchWorkspace(userUUID, workspaceId, workspaceData, clientInfo, maxRetryCount), successCallback, failCallback, repeatData);
        }

        public static async void CopyAssetProperties(string userUUID,
                                                     string originalAssetId,
                                                     string copyAssetId,
                                                     object repeatData,
                                                     Action<string, object> successCallback,
                                                     Action<int, string, object> failCallback,
                                                     ClientInfo clientInfo,
                                                     int maxRetryCount = 0)
        {
            HandleRequestCallbacks(await CopyAssetProperties(userUUID, originalAssetId, copyAssetId, clientInfo, maxRetryCount), successCallback, failCallback, repeatData);
        }

        #region API CALLS FOR FAV

        /// <summary>
        /// to call CAPI and check the product(favorite or being used)
        /// if we need to check in favorite also, favNodeId and favNodeTypeId need to be passed in params
        /// </summary>
        ///  <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="nodeId"> node Id of the node which is using the product</param>
        /// <param name="nodeTypeId">Node Type of the Node</param>
        /// <param name="clientInfo">The Type of clients</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <param name="favNodeId">In case of not same nodeId,send favNodeId, else send empty string</param>
        /// <param name="favNodeTypeId">In case of not same nodeTypeId,send favNodeTypeId, else send empty string</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> GetProductByNodeId(string userUUID,
                                                                     string nodeId,
                                                                     string nodeTypeId,
                                                                     ClientInfo clientInfo,
                                                                     int maxRetryCount = 0,
                                                                     string favNodeId = "",
                                                                     string favNodeTypeId = "")
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIGetProductByNodeId");
            var dict = new Dictionary<string, string>
            {
                { "{CAPI_NodeID}", nodeId },
                { "{NodeTypeID}", nodeTypeId }
            };

            // The favourite query is added only when both the favourite node id and its type are
            // given. If just one is set, neither is sent.
            if (!string.IsNullOrEmpty(favNodeId) && !string.IsNullOrEmpty(favNodeTypeId))
            {
                endpoint.Queries ??= new Dictionary<string, string>();

                if (endpoint.Queries.ContainsKey("favNodeId"))
                {
                    endpoint.Queries["favNodeId"] = favNodeId;
                }
                else
                {
                    endpoint.Queries.Add("favNodeId", favNodeId);
                }

                if (endpoint.Queries.ContainsKey("favNodeTypeId"))
                {
                    endpoint.Queries["favNodeTypeId"] = favNodeTypeId;
                }
                else
                {
                    endpoint.Queries.Add("favNodeTypeId", favNodeTypeId);
                }
            }
            else
            {
                endpoint.Queries?.Remove("favNodeId");
                endpoint.Queries?.Remove("favNodeTypeId");
            }
            return await BuildWebRequest(endpoint, Method.GET, userUUID, dict, clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Gets all Products by product Ids
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="productIds">ids of all the products to be retrieved</param>
        /// <param name="clientInfo">The Type of clients</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> GetProductsByProductIds(string userUUID,
                                                                          List<string> productIds,
                                                                          ClientInfo clientInfo,
                                                                          int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIGetProductsByIds");
            // The ids are joined with commas into a single query value, for example ["a","b"]
            // becomes "a,b".
            endpoint.Queries ??= new Dictionary<string, string>();

            if (endpoint.Queries.ContainsKey("productIds"))
            {
                endpoint.Queries["productIds"] = productIds.Join(",");
            }
            else
            {
                endpoint.Queries.Add("productIds", productIds.Join(","));
            }

            return await BuildWebRequest(endpoint, Method.GET, userUUID, null, clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Creates a Product from ProductModel
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="productEntity">Product record containing new product's details</param>
        /// <param name="clientInfo">The Type of clients</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> CreateProduct(string userUUID,
                                                                ProductModel productEntity,
                                                                ClientInfo clientInfo,
                                                                int maxRetryCount = 0)
        {
            if (productEntity == null)
                throw new ArgumentException("Parameter 'ProductModel' cannot be null", nameof(productEntity));

            var endpoint = await NORMETOEndpoints.GetEndpointByName("POST - CAPICreateProduct");
            var jsonSettings = JSONHelper.PopulateDefaultValuesJSONSetting;
            var contractResolver = new JsonContractResolver();
            contractResolver.IgnoreProperty(typeof(ProductModel), "id");
            contractResolver.IgnoreProperty(typeof(ProductModel), "isArchived");
            contractResolver.IgnoreProperty(typeof(ProductModel), "productCategory");
            jsonSettings.ContractResolver = contractResolver;

            string productJson = JsonConvert.SerializeObject(productEntity, Formatting.Indented,
                jsonSettings);

            return await BuildWebRequest(endpoint, Method.POST, userUUID, null, clientInfo, maxRetryCount, null, productJson);
        }

        /// <summary>
        /// Updates a Product from ProductModel
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="productEntity">Product record containing updated product's details</param>
        /// <param name="clientInfo">The Type of clients</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> PatchProduct(string userUUID,
                                                               ProductModel productEntity,
                                                               ClientInfo clientInfo,
                                                               int maxRetryCount = 0)
        {
            if (productEntity == null)
                throw new ArgumentException("Parameter 'ProductModel' cannot be null", nameof(productEntity));

            var endpoint = await NORMETOEndpoints.GetEndpointByName("PATCH - CAPIUpdateProduct");
            var jsonSettings = JSONHelper.PopulateDefaultValuesJSONSetting;
            var contractResolver = new JsonContractResolver();
            contractResolver.IgnoreProperty(typeof(ProductModel), "id");
            contractResolver.IgnoreProperty(typeof(ProductModel), "isArchived");
            contractResolver.IgnoreProperty(typeof(ProductModel), "productCategory");
            contractResolver.IncludeProperty(typeof(ProductModel), "productCategoryId");
            jsonSettings.ContractResolver = contractResolver;

            string productJson = JsonConvert.SerializeObject(productEntity, Formatting.Indented,
                jsonSettings);

            var dict = new Dictionary<string, string>
            {
                { "{ProductID}", productEntity.id }
            };

            return await BuildWebRequest(endpoint, Method.PATCH, userUUID, dict, clientInfo, maxRetryCount, null, productJson);
        }

        /// <summary>
        /// Archives a product 
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="productId">id of the product to be archived</param>
        /// <param name="clientInfo">The Type of clients</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> ArchiveProduct(string userUUID,
                                                                 string productId,
                                                                 ClientInfo clientInfo,
                                                                 int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("DELETE - CAPIArchiveProduct");
            var dict = new Dictionary<string, string>
            {
                { "{ProductID}", productId }
            };

            return await BuildWebRequest(endpoint, Method.DELETE, userUUID, dict, clientInfo, maxRetryCount);
        }
        
        /// <summary>
        /// Deletes a product 
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="productId">id of the product to be deleted</param>
        /// <param name="clientInfo">The Type of clients</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> DeleteProduct(string userUUID,
                                                                 string productId,
                                                                 ClientInfo clientInfo,
                                                                 int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("DELETE - CAPIDeleteProduct");
            var dict = new Dictionary<string, string>
            {
                { "{ProductID}", productId }
            };

            return await BuildWebRequest(endpoint, Method.DELETE, userUUID, dict, clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Gets all product categories by node
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="nodeId">node id to which P.Category is assigned</param>
        /// <param name="nodeTypeId">node type to which P.Category is assigned</param>
        /// <param name="clientInfo">The Type of clients</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> GetProductCategoriesByNodeId(string userUUID,
                                                                               string nodeId,
                                                                               string nodeTypeId,
                                                                               ClientInfo clientInfo,
                                                                               int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIGetProductCategoryByNodeId");
            var dict = new Dictionary<string, string>
            {
                { "{CAPI_NodeID}", nodeId },
                { "{NodeTypeID}", nodeTypeId }
            };

            return await BuildWebRequest(endpoint, Method.GET, userUUID, dict, clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Creates new product category
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="productCategoryEntity">product category entity containing all new details</param>
        /// <param name="clientInfo">The Type of clients</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> CreateProductCategory(string userUUID,
                                                                        ProductCategoryModel productCategoryEntity,
                                                                        ClientInfo clientInfo,
                                                                        int maxRetryCount = 0)
        {
            if (productCategoryEntity == null)
                throw new ArgumentException("Parameter 'ProductCategoryModel' cannot be null",
                    nameof(productCategoryEntity));

            var endpoint =
                await NORMETOEndpoints.GetEndpointByName("POST - CAPICreateProductCategory");
            var jsonSettings = JSONHelper.PopulateDefaultValuesJSONSetting;
            var contractResolver = new JsonContractResolver();
            contractResolver.IgnoreProperty(typeof(ProductCategoryModel), "id");
            contractResolver.IgnoreProperty(typeof(ProductCategoryModel), "isArchived");
            jsonSettings.ContractResolver = contractResolver;

            string productCategoryJson = JsonConvert.SerializeObject(productCategoryEntity, Formatting.Indented,
                jsonSettings);

            return await BuildWebRequest(endpoint, Method.POST, userUUID, null, clientInfo, maxRetryCount, null, productCategoryJson);
        }

        /// <summary>
        /// Updates a product category
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="productCategoryEntity">product category entity containing all updated details</param>
        /// <param name="clientInfo">The Type of clients</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> PatchProductCategory(string userUUID,
                                                                       ProductCategoryModel productCategoryEntity,
                                                                       ClientInfo clientInfo,
                                                                       int maxRetryCount = 0)
        {
            if (productCategoryEntity == null)
                throw new ArgumentException("Parameter 'ProductCategoryModel' cannot be null",
                    nameof(productCategoryEntity));

            var endpoint = await NORMETOEndpoints.GetEndpointByName("PATCH - CAPIUpdateProductCategory");
            var jsonSettings = JSONHelper.PopulateDefaultValuesJSONSetting;
            var contractResolver = new JsonContractResolver();
            contractResolver.IgnoreProperty(typeof(ProductCategoryModel), "id");
            contractResolver.IgnoreProperty(typeof(ProductCategoryModel), "isArchived");
            jsonSettings.ContractResolver = contractResolver;

            string productCategoryJson = JsonConvert.SerializeObject(productCategoryEntity, Formatting.Indented,
                jsonSettings);

            var dict = new Dictionary<string, string>
            {
                { "{ProductCategoryID}", productCategoryEntity.id }
            };

            return await BuildWebRequest(endpoint, Method.PATCH, userUUID, dict, clientInfo, maxRetryCount, null, productCategoryJson);
        }

        /// <summary>
        /// Archives the product category
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="productCategoryId">the id of the product category to be archived</param>
        /// <param name="clientInfo">The Type of clients</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> ArchiveProductCategory(string userUUID,
                                                                         string productCategoryId,
                                                                         ClientInfo clientInfo,
                                                                         int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("DELETE - CAPIArchiveProductCategory");
            var dict = new Dictionary<string, string>
            {
                { "{ProductCategoryID}", productCategoryId }
            };

            return await BuildWebRequest(endpoint, Method.DELETE, userUUID, dict, clientInfo, maxRetryCount);
        }
        /// <summary>
        /// Deletes the product category
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="productCategoryId">the id of the product category to be deleted</param>
        /// <param name="clientInfo">The Type of clients</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> DeleteProductCategory(string userUUID,
                                                                         string productCategoryId,
                                                                         ClientInfo clientInfo,
                                                                         int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("DELETE - CAPIDeleteProductCategory");
            var dict = new Dictionary<string, string>
            {
                { "{ProductCategoryID}", productCategoryId }
            };

            return await BuildWebRequest(endpoint, Method.DELETE, userUUID, dict, clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Gets product assignments by nodeId
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="nodeId">consider nodeId as floor/workspace/folder</param>
        /// <param name="nodeTypeId">consider as floor/workspace/folder</param>
        /// <param name="clientInfo">The Type of clients</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> GetProductAssignmentByNodeId(string userUUID,
                                                                               string nodeId,
                                                                               string nodeTypeId,
                                                                               ClientInfo clientInfo,
                                                                               int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIGetProductAssignmentByNodeId");
            var dict = new Dictionary<string, string>
            {
                { "{CAPI_NodeID}", nodeId },
                { "{NodeTypeID}", nodeTypeId }
            };

            return await BuildWebRequest(endpoint, Method.GET, userUUID, dict, clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Gets the product model assignments by floorId
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="floorId">Floor id which is getting passed to CAPI</param>
        /// <param name="clientInfo">The Type of clients</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> GetProductAssignmentByFloorId(string userUUID,
                                                                                string floorId,
                                                                                ClientInfo clientInfo,
                                                                                int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIGetProductAssignmentByFloorId");
            var dict = new Dictionary<string, string>
            {
                { "{CAPI_FloorID}", floorId }
            };

            return await BuildWebRequest(endpoint, Method.GET, userUUID, dict, clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Creates a product model assignment
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="productAssignedModel">product model assignment to be created</param>
        /// <param name="clientInfo">The Type of clients</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> CreateProductAssignment(string userUUID,
                                                                          ProductAssignmentModel productAssignedModel,
                                                                          ClientInfo clientInfo,
                                                                          int maxRetryCount = 0)
        {
            if (productAssignedModel == null)
                throw new ArgumentException("Parameter 'ProductAssignedModel' cannot be null",
                    nameof(ProductAssignmentModel));

            var endpoint = await NORMETOEndpoints.GetEndpointByName("POST - CAPICreateProductAssignment");
            var jsonSettings = JSONHelper.PopulateDefaultValuesJSONSetting;
            var contractResolver = new JsonContractResolver();
            contractResolver.IgnoreProperty(typeof(ProductAssignmentModel), "id");
            jsonSettings.ContractResolver = contractResolver;

            string productAssignedJson = JsonConvert.SerializeObject(productAssignedModel, Formatting.Indented,
                jsonSettings);

            return await BuildWebRequest(endpoint, Method.POST, userUUID, null, clientInfo, maxRetryCount, null, productAssignedJson);
        }

        /// <summary>
        /// Updates the product model assignment
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="productAssignedModel">updated product model assignment to be updated</param>
        /// <param name="clientInfo">The Type of clients</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> PatchProductAssignment(string userUUID,
                                                                         ProductAssignmentModel productAssignedModel,
                                                                         ClientInfo clientInfo,
                                                                         int maxRetryCount = 0)
        {
            if (productAssignedModel == null)
                throw new ArgumentException("Parameter 'ProductAssignedModel' cannot be null",
                    nameof(productAssignedModel));

            var endpoint = await NORMETOEndpoints.GetEndpointByName("PATCH - CAPIUpdateProductAssignment");
            var jsonSettings = JSONHelper.PopulateDefaultValuesJSONSetting;
            var contractResolver = new JsonContractResolver();
            contractResolver.IgnoreProperty(typeof(ProductAssignmentModel), "id");
            jsonSettings.ContractResolver = contractResolver;

            string productAssignedJson = JsonConvert.SerializeObject(productAssignedModel, Formatting.Indented,
                jsonSettings);

            var dict = new Dictionary<string, string>
            {
                { "{ProductAssignmentID}", productAssignedModel.id }
            };

            return await BuildWebRequest(endpoint, Method.PATCH, userUUID, dict, clientInfo, maxRetryCount, null, productAssignedJson);
        }

        /// <summary>
        /// Delete a product model assignment
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="productAssignmentId"> id of the product model assignment to be deleted</param>
        /// <param name="clientInfo">The Type of clients</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> DeleteProductAssignment(string userUUID,
                                                                          string productAssignmentId,
                                                                          ClientInfo clientInfo,
                                                                          int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("DELETE - CAPIDeleteProductAssignment");
            var dict = new Dictionary<string, string>
            {
                { "{ProductAssignmentID}", productAssignmentId }
            };

            return await BuildWebRequest(endpoint, Method.DELETE, userUUID, dict, clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Gets a product set by node id.
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="nodeId">Node id to which we need to get the product set</param>
        /// <param name="nodeTypeId">Node type to which we need to get the product set</param>
        /// <param name="clientInfo">The Type of clients</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> GetProductSetByNodeId(string userUUID,
                                                                        string nodeId,
                                                                        string nodeTypeId,
                                                                        ClientInfo clientInfo,
                                                                        int maxRetryCount = 0)
        {

            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIGetProductSetByNodeId");
            var dict = new Dictionary<string, string>
            {
                { "{CAPI_NodeID}", nodeId },
                { "{NodeTypeID}", nodeTypeId }
            };

            return await BuildWebRequest(endpoint, Method.GET, userUUID, dict, clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Gets a product set by its id
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="productSetId">The Id of the productSet that needs to be fetched</param>
        /// <param name="clientInfo">The Type of clients</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> GetProductSetByProductSetId(string userUUID,
                                                                              string productSetId,
                                                                              ClientInfo clientInfo,
                                                                              int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIGetProductSetById");
            var dict = new Dictionary<string, string>
            {
                { "{ProductSetID}", productSetId }
            };
            return await BuildWebRequest(endpoint, Method.GET, userUUID, dict, clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Gets all product sets by workspace Id
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="workspaceId">The id of the workspace for which we need to get the ProductSet</param>
        /// <param name="includeArchived">should archived productSets be included</param>
        /// <param name="includeProductSetContents">should productSet contents be included</param>
        /// <param name="clientInfo">The Type of clients</param>
        /// <param name="page">Pagination key </param>
        /// <param name="limit">Pagination limit</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> GetAllProductSetByWorkspaceId(string userUUID,
                                                                                string workspaceId,
                                                                                bool includeArchived,
                                                                                bool includeProductSetContents,
                                                                                ClientInfo clientInfo,
                                                                                int page = 1,
                                                                                int limit = 100,
                                                                                int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIGetAllProductSetsInWorkspaceId");
            var dict = new Dictionary<string, string>
            {
                { "{WorkspaceId}", workspaceId }
            };

            // Paging is always sent, with page 1 and limit 100 by default. The archived and
            // contents flags are added only when true. The archived flag is removed when false,
            // while a contents flag set to true by an earlier call stays on the shared endpoint.
            endpoint.Queries ??= new Dictionary<string, string>();

            if (endpoint.Queries.ContainsKey("limit"))
            {
                endpoint.Queries["limit"] = limit.ToString();
            }
            else
            {
                endpoint.Queries.Add("limit", limit.ToString());
            }

            if (endpoint.Queries.ContainsKey("page"))
            {
                endpoint.Queries["page"] = page.ToString();
            }
            else
            {
                endpoint.Queries.Add("page", page.ToString());
            }

            if (includeArchived)
            {
                if (endpoint.Queries.ContainsKey("withArchived"))
                {
                    endpoint.Queries["withArchived"] = "true";
                }
                else
                {
                    endpoint.Queries.Add("withArchived", "true");
                }
            }
            else
            {
                endpoint.Queries.Remove("withArchived");
            }

            if (includeProductSetContents)
            {
                if (endpoint.Queries.ContainsKey("withProductSetContents"))
                {
                    endpoint.Queries["withProductSetContents"] = "true";
                }
                else
                {
                    endpoint.Queries.Add("withProductSetContents", "true");
                }
            }
            return await BuildWebRequest(endpoint, Method.GET, userUUID, dict, clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Gets a productset(s) by productSet Ids
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="productSetIds">list of ids of all the productSets to be retrieved</param>
        /// <param name="clientInfo">The Type of clients</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> GetProductSetsByProductSetIds(string userUUID,
                                                                                List<string> productSetIds,
                                                                                ClientInfo clientInfo,
                                                                                int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIGetProductSetsByIds");
            endpoint.Queries ??= new Dictionary<string, string>();

            if (endpoint.Queries.ContainsKey("productSetIds"))
            {
                endpoint.Queries["productSetIds"] = productSetIds.Join(",");
            }
            else
            {
                endpoint.Queries.Add("productSetIds", productSetIds.Join(","));
            }

            return await BuildWebRequest(endpoint, Method.GET, userUUID, null, clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Creates a new productSet
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="productSetModel">productSet to be created</param>
        /// <param name="clientInfo">The Type of clients</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> CreateProductSet(string userUUID,
                                                                   ProductSetModel productSetModel,
                                                                   ClientInfo clientInfo,
                                                                   int maxRetryCount = 0)
        {
            if (productSetModel == null)
                throw new ArgumentException("Parameter 'productSetModel' cannot be null", nameof(ProductSetModel));

            var endpoint = await NORMETOEndpoints.GetEndpointByName("POST - CAPICreateProductSet");
            var jsonSettings = JSONHelper.PopulateDefaultValuesJSONSetting;
            var contractResolver = new JsonContractResolver();
            contractResolver.IgnoreProperty(typeof(ProductSetModel), "id");
            contractResolver.IgnoreProperty(typeof(ProductSetModel), "isArchived");
            contractResolver.IncludeProperty(typeof(ProductSetModel), "productSetContents");
            jsonSettings.ContractResolver = contractResolver;

            string productSetJson = JsonConvert.SerializeObject(productSetModel, Formatting.Indented,
                jsonSettings);

            return await BuildWebRequest(endpoint, Method.POST, userUUID, null, clientInfo, maxRetryCount, null, productSetJson);
        }

        /// <summary>
        /// Updates the productSet
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="productSetModel">updated productSet</param>
        /// <param name="clientInfo">The Type of clients</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> PatchProductSet(string userUUID,
                                                                  ProductSetModel productSetModel,
                                                                  ClientInfo clientInfo,
                                                                  int maxRetryCount = 0)
        {
            if (productSetModel == null)
                throw new ArgumentException("Parameter 'productSetModel' cannot be null", nameof(ProductSetModel));

            var endpoint = await NORMETOEndpoints.GetEndpointByName("PATCH - CAPIUpdateProductSet");
            var jsonSettings = JSONHelper.PopulateDefaultValuesJSONSetting;
            var contractResolver = new JsonContractResolver();
            contractResolver.IgnoreProperty(typeof(ProductSetModel), "id");
            contractResolver.IncludeProperty(typeof(ProductSetModel), "productSetContents");
            jsonSettings.ContractResolver = contractResolver;

            string productSetJson = JsonConvert.SerializeObject(productSetModel, Formatting.Indented,
                jsonSettings);

            var dict = new Dictionary<string, string>
            {
                { "{ProductSetID}", productSetModel.id }
            };

            return await BuildWebRequest(endpoint, Method.PATCH, userUUID, dict, clientInfo, maxRetryCount, null, productSetJson);
        }

        /// <summary>
        /// Archives a productSet
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="productSetId">id of the productSet to be archived</param>
        /// <param name="clientInfo">The Type of clients</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> ArchiveProductSet(string userUUID,
                                                                    string productSetId,
                                                                    ClientInfo clientInfo,
                                                                    int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("DELETE - CAPIArchiveProductSet");
            var dict = new Dictionary<string, string>
            {
                { "{ProductSetID}", productSetId }
            };

            return await BuildWebRequest(endpoint, Method.DELETE, userUUID, dict, clientInfo, maxRetryCount);
        }
        /// <summary>
        /// Deletes a productSet
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="productSetId">id of the productSet to be deleted</param>
        /// <param name="clientInfo">The Type of clients</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> DeleteProductSet(string userUUID,
                                                                    string productSetId,
                                                                    ClientInfo clientInfo,
                                                                    int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("DELETE - CAPIDeleteProductSet");
            var dict = new Dictionary<string, string>
            {
                { "{ProductSetID}", productSetId }
            };

            return await BuildWebRequest(endpoint, Method.DELETE, userUUID, dict, clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Duplicates the product set to another node
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="originalProductSetId">Original productSet Id</param>
        /// <param name="copyNodeId">NodeId to which the productSet should copied</param>
        /// <param name="copyNodeTypeId">NodeType to which the productSet should copied</param>
        /// <param name="clientInfo">The Type of clients</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> CopyProductSet(string userUUID,
                                                                 string originalProductSetId,
                                                                 string copyNodeId,
                                                                 string copyNodeTypeId,
                                                                 ClientInfo clientInfo,
                                                                 int maxRetryCount = 0)
        {
            var endpoint =
                await NORMETOEndpoints.GetEndpointByName("POST - CAPICopyProductSet");

            var dict = new Dictionary<string, string>
            {
                { "{productSetId}", originalProductSetId }
            };

            var copyNode = new ProductSetModel()
            {
                nodeId = copyNodeId,
                nodeTypeId = copyNodeTypeId
            };

            var jsonSettings = JSONHelper.PopulateDefaultValuesJSONSetting;
            var contractResolver = new JsonContractResolver();
            // A copy request carries only the target node; the source set is named in the URL.
            contractResolver.IgnoreAllPropertiesExcept(typeof(ProductSetModel), "nodeId", "nodeTypeId");
            jsonSettings.ContractResolver = contractResolver;

            var parsedJson = JsonConvert.SerializeObject(copyNode, Formatting.Indented, jsonSettings);

            return await BuildWebRequest(endpoint, Method.POST, userUUID, dict, clientInfo, maxRetryCount, null, parsedJson);
        }

        /// <summary>
        /// gets productSet assignment by nodeId and nodeTypeId
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="nodeId">NodeId to which the productSet assignment can be returned</param>
        /// <param name="nodeTypeId">NodeType to which the productSet assignment can be returned</param>
        /// <param name="clientInfo">The Type of clients</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> GetProductSetAssignmentByNodeId(string userUUID,
                                                                                  string nodeId,
                                                                                  string nodeTypeId,
                                                                                  ClientInfo clientInfo,
                                                                                  int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIGetProductSetAssignmentByNodeId");
            var dict = new Dictionary<string, string>
            {
                { "{CAPI_NodeID}", nodeId},
                { "{NodeTypeID}", nodeTypeId}

            };

            return await BuildWebRequest(endpoint, Method.GET, userUUID, dict, clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Gets product assignment by productSetAssignmentID
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="productSetAssignmentId">Id of the ProductSetAssignment</param>
        /// <param name="clientInfo">The Type of clients</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> GetProductSetAssignmentById(string userUUID,
                                                                              string productSetAssignmentId,
                                                                              ClientInfo clientInfo,
                                                                              int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIGetProductSetAssignmentById");
            var dict = new Dictionary<string, string>
            {
                { "{AssignmentID}", productSetAssignmentId }
            };
            return await BuildWebRequest(endpoint, Method.GET, userUUID, dict, clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Creates a new ProductSet assignment
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="productSetAssignmentModel">product set assignment to be created</param>
        /// <param name="clientInfo">The Type of clients</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> CreateProductSetAssignment(string userUUID,
                                                                             ProductSetAssignmentModel productSetAssignmentModel,
                                                                             ClientInfo clientInfo,
                                                                             int maxRetryCount = 0)
        {
            if (productSetAssignmentModel == null)
                throw new ArgumentException("Parameter 'productSetAssignmentModel' cannot be null",
                    nameof(ProductSetAssignmentModel));

            var endpoint = await NORMETOEndpoints.GetEndpointByName("POST - CAPICreateProductSetAssignment");
            var jsonSettings = JSONHelper.PopulateDefaultValuesJSONSetting;
            var contractResolver = new JsonContractResolver();
            contractResolver.IgnoreProperty(typeof(ProductSetAssignmentModel), "id");
            jsonSettings.ContractResolver = contractResolver;

            string productSetAssignmentJson = JsonConvert.SerializeObject(productSetAssignmentModel, Formatting.Indented,
                jsonSettings);

            return await BuildWebRequest(endpoint, Method.POST, userUUID, null, clientInfo, maxRetryCount, null, productSetAssignmentJson);
        }

        /// <summary>
        /// Updates the ProductSet assignment
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="productSetAssignmentModel">updated product set assignment which has to be updated</param>
        /// <param name="clientInfo">The Type of clients</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> PatchProductSetAssignment(string userUUID,
                                                                            ProductSetAssignmentModel productSetAssignmentModel,
                                                                            ClientInfo clientInfo,
                                                                            int maxRetryCount = 0)
        {
            if (productSetAssignmentModel == null)
                throw new ArgumentException("Parameter 'productSetAssignmentModel' cannot be null",
                    nameof(productSetAssignmentModel));

            var endpoint = await NORMETOEndpoints.GetEndpointByName("PATCH - CAPIUpdateProductSetAssignment");
            var jsonSettings = JSONHelper.PopulateDefaultValuesJSONSetting;
            var contractResolver = new JsonContractResolver();
            contractResolver.IgnoreProperty(typeof(ProductSetAssignmentModel), "id");
            jsonSettings.ContractResolver = contractResolver;

            string productSetAssignmentJson = JsonConvert.SerializeObject(productSetAssignmentModel, Formatting.Indented,
                jsonSettings);

            var dict = new Dictionary<string, string>
            {
                { "{AssignmentID}", productSetAssignmentModel.id }
            };

            return await BuildWebRequest(endpoint, Method.PATCH, userUUID, dict, clientInfo, maxRetryCount, null, productSetAssignmentJson);



        }
        /// <summary>
        /// Deletes a ProductSet assignment
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="productSetAssignmentId">id of the product set assignment to be deleted</param>
        /// <param name="clientInfo">The Type of clients</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> DeleteProductSetAssignment(string userUUID,
                                                                             string productSetAssignmentId,
                                                                             ClientInfo clientInfo,
                                                                             int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("DELETE - CAPIDeleteProductSetAssignment");
            var dict = new Dictionary<string, string>
            {
                { "{AssignmentID}", productSetAssignmentId }
            };

            return await BuildWebRequest(endpoint, Method.DELETE, userUUID, dict, clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Gets productCatalogModel by workspace Id
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="workspaceId">Id of the workspace to which all the productCatalogModel should be returned</param>
        /// <param name="includeSubscribed">should include Subscribed product catalogs also</param>
        /// <param name="clientInfo">The Type of clients</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> GetProductCatalogByWorkspaceId(string userUUID,
                                                                                  string workspaceId,
                                                                                  bool includeSubscribed,
                                                                                  ClientInfo clientInfo,
                                                                                  int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIGetProductCatalogsByWorkspaceId");
            var dict = new Dictionary<string, string>
            {
                { "{workspaceId}", workspaceId }
            };

            if (includeSubscribed)
            {
                endpoint.Queries ??= new Dictionary<string, string>();

                if (endpoint.Queries.ContainsKey("includeSubscribed"))
                {
                    endpoint.Queries["includeSubscribed"] = "true";
                }
                else
                {
                    endpoint.Queries.Add("includeSubscribed", "true");
                }
            }
            else
            {
                endpoint.Queries?.Remove("includeSubscribed");
            }

            return await BuildWebRequest(endpoint, Method.GET, userUUID, dict, clientInfo, maxRetryCount);

        }

        public static async Task<SimpleWebResult> GetSubscribedProductCatalogByWorkspaceId(string userUUID,
                                                                                 string workspaceId,
                                                                                 ClientInfo clientInfo,
                                                                                 int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIGetPublicProductCatalogsWorkspaceSubscribedTo");
            var dict = new Dictionary<string, string>
            {
                { "{workspaceId}", workspaceId }
            };

            return await BuildWebRequest(endpoint, Method.GET, userUUID, dict, clientInfo, maxRetryCount);

        }

        /// <summary>
        /// Gets all public product catalogs
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="clientInfo">The Type of clients</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> GetAllPublicProductCatalogs(string userUUID,
                                                                              ClientInfo clientInfo,
                                                                              int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIGetPublicProductCatalogs");
            return await BuildWebRequest(endpoint, Method.GET, userUUID, null, clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Gets the productCatalogModel By Id
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="productCatalogId">the Id of the productCatalogModel which needs to be fetched</param>
        /// <param name="clientInfo">The Type of clients</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> GetProductCatalogById(string userUUID,
                                                                        string productCatalogId,
                                                                        ClientInfo clientInfo,
                                                                        int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIGetProductCatalogById");
            var dict = new Dictionary<string, string>
            {
                { "{productCatalogId}", productCatalogId }
            };
            return await BuildWebRequest(endpoint, Method.GET, userUUID, dict, clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Adds the product to favorite
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="productId">productId which should be favorited</param>
        /// <param name="nodeId">NodeId where the product should be saved as favorite</param>
        /// <param name="nodeTypeId">Node type where the product should be saved as favorite</param>
        /// <param name="clientInfo">The Type of clients</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> AddProductToFavorite(string userUUID,
                                                                       string productId,
                                                                       string nodeId,
                                                                       string nodeTypeId,
                                                                       ClientInfo clientInfo,
                                                                       int maxRetryCount = 0)
        {
            // All three ids are required. An empty one throws before any network call.
            if (string.IsNullOrEmpty(productId))
                throw new ArgumentException("Parameter 'productId' cannot be empty", nameof(productId));

            if (string.IsNullOrEmpty(nodeId))
                throw new ArgumentException("Parameter 'nodeId' cannot be empty", nameof(nodeId));

            if (string.IsNullOrEmpty(nodeTypeId))
                throw new ArgumentException("Parameter 'nodeTypeId' cannot be empty", nameof(nodeTypeId));

            var endpoint = await NORMETOEndpoints.GetEndpointByName("POST - CAPIAddProductToFavorite");
            var dict = new Dictionary<string, string>
            {
                { "{ProductID}", productId }
            };

            var favoriteModel = new ProductFavoriteModel
            {
                nodeId = nodeId,
                nodeTypeId = nodeTypeId
            };

            var jsonSettings = JSONHelper.PopulateDefaultValuesJSONSetting;
            var parsedJson = JsonConvert.SerializeObject(favoriteModel, Formatting.Indented, jsonSettings);

            return await BuildWebRequest(endpoint, Method.POST, userUUID, dict, clientInfo, maxRetryCount, null, parsedJson);

        }

        /// <summary>
        /// unfavorite the product to exclude from the favorite list
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="productId">productId which should be unfavorited</param>
        /// <param name="nodeId">NodeId where the product is saved as favorite</param>
        /// <param name="nodeTypeId">Node type where the product is saved as favorite</param>
        /// <param name="clientInfo">The Type of clients</param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> UnfavoriteProduct(string userUUID,
                                                                    string productId,
                                                                    string nodeId,
                                                                    string nodeTypeId,
                                                                    ClientInfo clientInfo,
                                                                    int maxRetryCount = 0)
        {
            if (string.IsNullOrEmpty(productId))
                throw new ArgumentException("Parameter 'productId' cannot be empty", nameof(productId));

            if (string.IsNullOrEmpty(nodeId))
                throw new ArgumentException("Parameter 'nodeId' cannot be empty", nameof(nodeId));

            if (string.IsNullOrEmpty(nodeTypeId))
                throw new ArgumentException("Parameter 'nodeTypeId' cannot be empty", nameof(nodeTypeId));

            var endpoint = await NORMETOEndpoints.GetEndpointByName("PATCH - CAPIUnfavoriteProduct");
            var dict = new Dictionary<string, string>
            {
                { "{ProductID}", productId }
            };

            var favoriteModel = new ProductFavoriteModel
            {
                nodeId = nodeId,
                nodeTypeId = nodeTypeId
            };

            var jsonSettings = JSONHelper.PopulateDefaultValuesJSONSetting;
            string parsedJson = JsonConvert.SerializeObject(favoriteModel, Formatting.Indented, jsonSettings);

            return await BuildWebRequest(endpoint, Method.PATCH, userUUID, dict, clientInfo, maxRetryCount, null, parsedJson);
        }

        #endregion

        #region Cookies and Local Data

        /// <summary>
        /// Returns the message of the given CAPI cookie.
        /// </summary>
        /// <param name="cookie"> The name of the cookie needed </param>
        /// <returns>A SimpleWebCookie</returns>
        public static SimpleWebCookie GetCookie(string cookie)
        {
            // Reads only the in-memory cache. Returns null when the cookie is not present.
            if (LocalCookieCache.ContainsKey(cookie))
            {
                return LocalCookieCache[cookie];
            }

            return null;
        }


        /// <summary>
        /// Saves a Cookie to the SimpleWebCookie Dictionary
        /// </summary>
        /// <param name="cookie"> SimpleWebCookie to be added to the local cache</param>
        public static void StoreCookieData(SimpleWebCookie cookie)
        {
            // Adds the cookie if it is new, otherwise replaces the cached one with the same name.
            if (cookie == null || !LocalCookieCache.ContainsKey(cookie.Name))
            {
                LocalCookieCache.Add(cookie.Name, cookie);
                return;
            }

            LocalCookieCache[cookie.Name] = cookie;
        }

        /// <summary>
        /// Interprets the given rawCookie into SimpleWebCookies and stores them in the local cache
        /// </summary>
        /// <param name="rawCookie"> string of the cookie to be stored in the local cache </param>
        public static void StoreCookieData(string rawCookie)
        {
            if (string.IsNullOrEmpty(rawCookie)) return;

            //Split multiple cookie data
            var cookies = rawCookie.Split(char.Parse(","));

            for (var i = 0; i < cookies.Length; i++)
            {
                var cookieLine = cookies[i];

                //Check if the cookie is split in the middle of the data
                if (cookies[i].Contains("expires"))
                {
                    // A Set-Cookie header can hold several cookies joined by commas, and an expiry
                    // date also contains a comma (for example "expires=Wed, 21 Oct"). So a piece
                    // that mentions "expires" is joined back to the next piece before it is
                    // parsed, which keeps the date whole.
                    cookieLine += "," + cookies[++i];
                }

                SimpleWebCookie cookie = null;

                //Split cookie data and Properties
                var cookieDetails = cookieLine.Split(char.Parse(";"));
                for (var j = 0; j < cookieDetails.Length; j++)
                {
                    //Split details
                    var detailpair = cookieDetails[j].Split(new[] { char.Parse("=") }, 2);
                    var key = detailpair[0];
                    // Attributes with no '=' (like "secure" or "HttpOnly") get an empty value, so
                    // only their presence counts.
                    var value = detailpair.Length > 1 ? detailpair[1] : "";
                    // The first name=value pair of each cookie line is the cookie itself. The
                    // pairs after it are attributes such as path, expires, secure and httponly.
                    if (j == 0)
                    {
                        cookie = new SimpleWebCookie();
                        cookie.Name = key.Trim();
                        cookie.Value = value;
                        continue;
                    }

                    if (key.Contains("path"))
                    {
                        cookie.Path = value;
                    }
                    else if (key.Contains("expires"))
                    {
                        cookie.Expires = DateTime.Parse(value);
                    }
                    else if (key.Contains("secure"))
                    {
                        cookie.Secure = true;
                    }
                    else if (key.Contains("httponly"))
                    {
                        cookie.HttpOnly = true;
                    }
                }

                //Don't save empty cookies
                if (string.IsNullOrEmpty(cookie.Value)) continue;

                StoreCookieData(cookie);
            }
        }


        /// <summary>
        /// Gets all the cookies related to an Endpoint from the local cache, or from the file cache
        /// </summary>
        /// <param name="cookieNames"> Cookies necessary to call the endpoint </param>
        /// <param name="userId">The unique user uuid from CAPI</param>
        /// <returns>The cookies in a Dictionary as added to the EndPoint cookies</returns>
        public static Dictionary<string, string> GetEndpointCookies(List<string> cookieNames, string userId)
        {
            // Each named cookie is looked up in memory first, then in the encrypted session file,
            // and a cookie found on disk is cached in memory. Names found in neither place are
            // skipped, so the request goes out without them.
            var cookies = new Dictionary<string, string>();

            if (cookieNames != null && cookieNames.Count > 0)
            {
                foreach (var cookieName in cookieNames)
                {
                    var simpleWebCookie = GetCookie(cookieName);
                    if (simpleWebCookie == null)
                    {
                        simpleWebCookie = GetCAPIData(cookieName, userId) as SimpleWebCookie;
                        if (simpleWebCookie == null)
                        {
                            continue;
                        }

                        StoreCookieData(simpleWebCookie);
                    }

                    cookies.Add(cookieName, simpleWebCookie.Value);
                }
            }

            return cookies;
        }

        /// <summary>
        /// Stores a cookie into a file
        /// </summary>
        /// <param name="cookieNames"> The cookies to be saved </param>
        /// <param name="userId">The unique user uuid from CAPI</param>
        public static Task StoreCookiesToFile(string[] cookieNames, string userId)
        {
            foreach (var cookieName in cookieNames)
            {
                var cookie = GetCookie(cookieName);
                AddCAPIData(cookieName, cookie);
            }

            return SaveCAPIDataToFile(userId);
        }

        private static string GenerateAndSaveNewDeviceId()
        {
            var uuid = Encode.GetNewUUID();
            AddAppData("device-id", uuid);
            SaveAppDataToFile();
            return uuid;
        }

        /// <summary>
        /// The device id is created once and kept in the app data file, so it stays the same across
        /// sessions until the app data is cleared.
        /// </summary>
        public static string GetDeviceId()
        {
            var id = GetAppData("device-id") as string;
            if (string.IsNullOrEmpty(id))
            {
                id = GenerateAndSaveNewDeviceId();
            }

            return id;
        }

        public static async Task<SimpleWebResult> RefreshAuthToken(string userUUID, ClientInfo clientInfo)
        {
            // Refreshing needs the user id both for the request and to re-encrypt the session
            // file.
            if (string.IsNullOrEmpty(userUUID))
                throw new MissingFieldException(
                    "No userUUID available. The user has either logged out or has never logged in.");

            var endpoint = await NORMETOEndpoints.GetEndpointByName("POST - CAPIRefreshToken");
            endpoint.SetParamValue("userId", userUUID);

            // The new tokens arrive as Set-Cookie headers and are cached during post-processing.
            // Only after that can they be copied to the file.
            var result = await BuildWebRequest(endpoint, Method.POST, userUUID, clientInfo);
            if (result.isSuccess)
            {
                await StoreCookiesToFile(new[] { "accessToken", "refreshToken" }, userUUID);
            }

            return result;
        }

        private static object GetAppData(string key)
        {
            // An empty or unloaded dictionary triggers a read from disk, so the file is loaded
            // lazily the first time a key is requested.
            if (AppData == null || AppData.Count == 0)
            {
                LoadAppDataFromFile();
            }

            if (AppData == null || !AppData.ContainsKey(key))
                return null;
            return AppData[key];
        }

        private static void AddAppData(string key, object data)
        {
            if (string.IsNullOrEmpty(key) || data == null)
                return;

            if (AppData == null)
            {
                AppData = new Dictionary<string, object>();
            }

            if (!AppData.ContainsKey(key))
            {
                AppData.Add(key, data);
                return;
            }

            AppData[key] = data;
        }

        private static Task SaveAppDataToFile()
        {
            // Nothing is written while the data is empty, which leaves any existing file
            // untouched.
            if (AppData == null || AppData.Count == 0)
                return Task.CompletedTask;

            // Type names are written with each object, so stored cookies can be told apart from
            // plain values. ParseStoredData does not use those type names when it reads the file
            // back.
            var parsedJson = JsonConvert.SerializeObject(AppData, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Objects });
            var encryptedData = CryptoService.Encrypt.EncryptWithPassword(parsedJson, AppDataEncryptionKey);

            if (!Directory.Exists(DefaultBinaryDirPath))
            {
                Directory.CreateDirectory(DefaultBinaryDirPath);
            }

            return File.WriteAllBytesAsync(DefaultAppDataPath, encryptedData);
        }

        private static void LoadAppDataFromFile()
        {
            if (!Directory.Exists(DefaultBinaryDirPath)
                || !File.Exists(DefaultAppDataPath))
                return;

            var encryptedData = File.ReadAllBytes(DefaultAppDataPath);
            var decryptedData = CryptoService.Decrypt.DecryptWithPassword(encryptedData, AppDataEncryptionKey);
            AppData = ParseStoredData(decryptedData);
        }

        private static Dictionary<string, object> ParseStoredData(string json)
        {
            // Stored type names are not used to create objects. Keys beginning with "$" (the type
            // markers) are dropped, any JSON object is read as a cookie, and every other value
            // becomes a plain value.
            var settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.None };
            var stored = JsonConvert.DeserializeObject<Dictionary<string, JToken>>(json, settings);
            if (stored == null)
                return null;

            var serializer = JsonSerializer.Create(settings);
            var data = new Dictionary<string, object>();
            foreach (var entry in stored)
            {
                if (entry.Key.StartsWith("$") || entry.Value == null)
                    continue;

                data[entry.Key] = entry.Value is JObject cookie
                    ? cookie.ToObject<SimpleWebCookie>(serializer)
                    : entry.Value.ToObject<object>(serializer);
            }

            return data;
        }

        /// <summary>
        /// Clearing app data also drops the device id, and a new id is generated on the next
        /// request.
        /// </summary>
        public static void ClearLocalAppData()
        {
            AppData = null;
            if (!Directory.Exists(DefaultBinaryDirPath)
                || !File.Exists(DefaultAppDataPath))
                return;

            File.Delete(DefaultAppDataPath);
        }


        private static object GetCAPIData(string key, string userId)
        {
            // The session file is encrypted with the user id, so it can only be loaded once that
            // id is known. Without one, or without the file, the data stays null.
            if (CAPIData == null || CAPIData.Count == 0)
            {
                LoadCAPIDataFromFile(userId);
            }

            if (CAPIData == null || !CAPIData.ContainsKey(key))
                return null;
            return CAPIData[key];
        }

        private static void AddCAPIData(string key, object data)
        {
            if (string.IsNullOrEmpty(key) || data == null)
                return;

            if (CAPIData == null)
            {
                CAPIData = new Dictionary<string, object>();
            }

            if (!CAPIData.ContainsKey(key))
            {
                CAPIData.Add(key, data);
                return;
            }

            CAPIData[key] = data;
        }

        private static Task SaveCAPIDataToFile(string userId)
        {
            // Nothing is saved without a user id, since the id is the encryption password.
            if (CAPIData == null || CAPIData.Count == 0 || string.IsNullOrEmpty(userId))
                return Task.CompletedTask;

            var parsedJson = JsonConvert.SerializeObject(CAPIData, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Objects });
            var encryptedData = CryptoService.Encrypt.EncryptWithPassword(parsedJson, userId);

            if (!Directory.Exists(DefaultBinaryDirPath))
            {
                Directory.CreateDirectory(DefaultBinaryDirPath);
            }

            return File.WriteAllBytesAsync(DefaultCAPIDataPath, encryptedData);
        }

        private static void LoadCAPIDataFromFile(string userId)
        {
            if (string.IsNullOrEmpty(userId)
                || !Directory.Exists(DefaultBinaryDirPath)
                || !File.Exists(DefaultCAPIDataPath))
                return;

            var encryptedData = File.ReadAllBytes(DefaultCAPIDataPath);
            var decryptedData = CryptoService.Decrypt.DecryptWithPassword(encryptedData, userId);
            CAPIData = ParseStoredData(decryptedData);
        }

        public static void ClearLocalCAPIData()
        {
            // The memory copy is cleared first, so later reads cannot see old tokens even if the
            // file delete is skipped.
            CAPIData = null;
            if (!Directory.Exists(DefaultBinaryDirPath)
                || !File.Exists(DefaultCAPIDataPath))
                return;

            File.Delete(DefaultCAPIDataPath);
        }

        public static bool VerifyCAPIDataFolder()
        {
            return Directory.Exists(DefaultBinaryDirPath);
        }

        public static async Task<SimpleWebResult> GetUser(string userUUID, ClientInfo clientInfo, int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIGetUserInfo");
            return await BuildWebRequest(endpoint, Method.GET, userUUID, clientInfo, maxRetryCount);
        }

        public static async Task<SimpleWebResult> PatchUser(CAPIUser user, ClientInfo clientInfo, int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("PATCH - CAPIUpdateUser");
            var parsedUserId = user.id;
            // The id is taken off the user before serialization, so it goes in the URL and not in
            // the body. This also changes the caller's object: user.id stays null after the call.
            user.id = null;

            var parsedJson = JsonConvert.SerializeObject(user, Formatting.Indented, JSONHelper.GetDefaultJSONSetting);

            return await BuildWebRequest(endpoint, Method.PATCH, parsedUserId, null, clientInfo, maxRetryCount, null,
                parsedJson);
        }
        
        /// <summary>
        /// Uploads the log files of User CAPI activity
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="logData">The file's data</param>
        /// <param name="clientInfo"></param>
        /// <param name="maxRetryCount"></param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> ReportLogs(string userUUID, string logData, ClientInfo clientInfo, int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("POST - CAPIReportLogs");
            return await BuildWebRequest(endpoint, Method.POST, userUUID, null, clientInfo, maxRetryCount, null, logData);
        }
        
        #region Callback Version
        public static async void GetUser(string userUUID, Action<string> successCallback, Action<int, string> failCallback, 
            ClientInfo clientInfo,int maxRetryCount = 0)
        {
            HandleRequestCallbacks(await GetUser(userUUID, clientInfo, maxRetryCount), successCallback, failCallback);
        }

        public static async void PatchUser(CAPIUser user, Action<string> successCallback, Action<int, string> failCallback, 
            ClientInfo clientInfo,
            int maxRetryCount = 0)
        {
            HandleRequestCallbacks(await PatchUser(user, clientInfo, maxRetryCount), successCallback, failCallback);
        }

        /// <summary>
        /// Uploads the log files of User CAPI activity
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="logData">The file's data</param>
        /// <param name="successCallback">Code that is executed after a successful call</param>
        /// <param name="failCallback">Code that is executed after a failed call</param>
        /// <param name="clientInfo"></param>
        /// <param name="maxRetryCount"></param>
        /// <returns></returns>
        public static async void ReportLogs(string userUUID, string logData, Action<string> successCallback, Action<int, string> failCallback, 
            ClientInfo clientInfo, int maxRetryCount = 0)
        {
	        HandleRequestCallbacks(await ReportLogs(userUUID, logData, clientInfo, maxRetryCount), successCallback, failCallback);
        }
        #endregion

        /// <summary>
        /// Gets all AssetAssignments by asset Id
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="workspaceId">The workspace ID</param>
        /// <param name="floorId">The floor ID</param>
        /// <param name="assetId">The asset ID</param>
        /// <param name="clientInfo"></param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> GetAssetAssignmentsByAssetId(string userUUID, string workspaceId, string floorId, string assetId,
            ClientInfo clientInfo, int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIGetAssetAssignmentByAssetId");
            var dict = new Dictionary<string, string>
            {
                { "{WorkspaceID}", workspaceId },
                { "{FloorID}", floorId },
                { "{AssetID}", assetId }
            };

            return await BuildWebRequest(endpoint, Method.GET, userUUID, dict, clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Creates a new Assest assignments between two assets
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="workspaceId">The workspace ID</param>
        /// <param name="floorId">The floor ID</param>
        /// <param name="asset1Id">The asset ID of user asset 1</param>
        /// <param name="asset2Id">The asset ID of user asset 2</param>
        /// <param name="clientInfo"></param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> CreateAssetAssignment(string userUUID, string workspaceId, string floorId, string asset1Id, string asset2Id,
            ClientInfo clientInfo, int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("POST - CAPICreateAssetAssignment");
            var assetAssignment = new AssetAssignment
            {
                asset1Id = asset1Id,
                asset2Id = asset2Id
            };

            var dict = new Dictionary<string, string>
            {
                {"{WorkspaceID}", workspaceId},
                {"{FloorID}", floorId}
            };

            var jsonSettings = JSONHelper.PopulateDefaultValuesJSONSetting;

            var contractResolver = new JsonContractResolver();
            contractResolver.IgnoreProperty(typeof(AssetData), "id");
            jsonSettings.ContractResolver = contractResolver;

            var parsedJson = JsonConvert.SerializeObject(assetAssignment, Formatting.Indented,
                jsonSettings);

            return await BuildWebRequest(endpoint, Method.POST, userUUID, dict, clientInfo, maxRetryCount, null, parsedJson);
        }

        /// <summary>
        /// Deletes a AssetAssignment by its ID
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="workspaceId">The workspace ID</param>
        /// <param name="floorId">The floor ID</param>
        /// <param name="assetAssignmentId">The Assignment ID</param>
        /// <param name="clientInfo"></param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> DeleteAssetAssignment(string userUUID, string workspaceId, string floorId, string assetAssignmentId,
            ClientInfo clientInfo, int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("DELETE - CAPIDeleteAssetAssignment");
            var dict = new Dictionary<string, string>
            {
                { "{WorkspaceID}", workspaceId },
                { "{FloorID}", floorId },
                { "{AssetAssignmentID}", assetAssignmentId }
            };

            return await BuildWebRequest(endpoint, Method.DELETE, userUUID, dict, clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Gets RunType by nodeId
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="nodeId">NodeId to assign the Run Type</param>
        /// <param name="nodeTypeId">NodeType to assign the Run Type</param>
        /// <param name="clientInfo"></param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> GetRunTypeByNodeId(string userUUID,
                                                                     string nodeId,
                                                                     string nodeTypeId,
                                                                     ClientInfo clientInfo,
                                                                     int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIGetRunTypeByNodeId");
            var dict = new Dictionary<string, string>
            {
                { "{CAPI_NodeID}", nodeId },
                { "{NodeTypeID}", nodeTypeId }
            };

            return await BuildWebRequest(endpoint, Method.GET, userUUID, dict, clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Creates a RunType
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="runType">RunType to be created</param>
        /// <param name="clientInfo"></param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> CreateRunType(string userUUID, RunType runType, ClientInfo clientInfo,
            int maxRetryCount = 0)
        {
            if (runType == null)
                throw new ArgumentException("Parameter 'RunType' cannot be null", nameof(runType));

            var endpoint = await NORMETOEndpoints.GetEndpointByName("POST - CAPICreateRunType");
            var jsonSettings = JSONHelper.PopulateDefaultValuesJSONSetting;
            var contractResolver = new JsonContractResolver();
            contractResolver.IgnoreProperty(typeof(RunType), "id");
            contractResolver.IgnoreProperty(typeof(RunType), "isArchived");
            jsonSettings.ContractResolver = contractResolver;

            string runTypeJson = JsonConvert.SerializeObject(runType, Formatting.Indented,
                jsonSettings);

            return await BuildWebRequest(endpoint, Method.POST, userUUID, null, clientInfo, maxRetryCount, null, runTypeJson);
        }

        /// <summary>
        /// Updates the RunType
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="runType">RunType with the updated properties</param>
        /// <param name="clientInfo"></param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> PatchRunType(string userUUID, RunType runType, ClientInfo clientInfo,
            int maxRetryCount = 0)
        {
            if (runType == null)
                throw new ArgumentException("Parameter 'RunType' cannot be null", nameof(runType));

            var endpoint = await NORMETOEndpoints.GetEndpointByName("PATCH - CAPIUpdateRunType");
            var jsonSettings = JSONHelper.PopulateDefaultValuesJSONSetting;
            var contractResolver = new JsonContractResolver();
            contractResolver.IgnoreProperty(typeof(RunType), "id");
            contractResolver.IgnoreProperty(typeof(RunType), "isArchived");
            jsonSettings.ContractResolver = contractResolver;

            string runTypeJson = JsonConvert.SerializeObject(runType, Formatting.Indented,
                jsonSettings);

            var dict = new Dictionary<string, string>
            {
                { "{RunTypeID}", runType.id }
            };

            return await BuildWebRequest(endpoint, Method.PATCH, userUUID, dict, clientInfo, maxRetryCount, null, runTypeJson);
        }

        /// <summary>
        /// Archives a RunType
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="runTypeId">RunType to be archived</param>
        /// <param name="clientInfo"></param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> ArchiveRunType(string userUUID, string runTypeId, ClientInfo clientInfo,
            int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("DELETE - CAPIArchiveRunType");
            var dict = new Dictionary<string, string>
            {
                { "{RunTypeID}", runTypeId }
            };

            return await BuildWebRequest(endpoint, Method.DELETE, userUUID, dict, clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Deletes a RunType
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="runTypeId">RunType to be deleted</param>
        /// <param name="clientInfo"></param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> DeleteRunType(string userUUID, string runTypeId, ClientInfo clientInfo,
            int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("DELETE - CAPIDeleteRunType");
            var dict = new Dictionary<string, string>
            {
                { "{RunTypeID}", runTypeId }
            };

            return await BuildWebRequest(endpoint, Method.DELETE, userUUID, dict, clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Gets a RunTypeAssingment by its node
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="nodeId">NodeId of the RunTypeAssingment to return</param>
        /// <param name="nodeTypeId">NodeType of the RunTypeAssingment to return</param>
        /// <param name="clientInfo"></param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> GetRunTypeAssignmentByNodeId(string userUUID,
                                                                               string nodeId,
                                                                               string nodeTypeId,
                                                                               ClientInfo clientInfo,
                                                                               int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIGetRunTypeAssignmentByNodeId");
            var dict = new Dictionary<string, string>
            {
                { "{CAPI_NodeID}", nodeId },
                { "{NodeTypeID}", nodeTypeId }
            };

            return await BuildWebRequest(endpoint, Method.GET, userUUID, dict, clientInfo, maxRetryCount);
        }

        /// <summary>
        /// Creates a RunTypeAssingment
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="runTypeAssignment">RunTypeAssingment to create</param>
        /// <param name="clientInfo"></param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> CreateRunTypeAssignment(string userUUID,
                                                                          RunTypeAssignment runTypeAssignment,
                                                                          ClientInfo clientInfo,
                                                                          int maxRetryCount = 0)
        {
            if (runTypeAssignment == null)
                throw new ArgumentException("Parameter 'RunTypeAssignment' cannot be null", nameof(runTypeAssignment));

            var endpoint = await NORMETOEndpoints.GetEndpointByName("POST - CAPICreateRunTypeAssignment");
            var jsonSettings = JSONHelper.PopulateDefaultValuesJSONSetting;
            var contractResolver = new JsonContractResolver();
            contractResolver.IgnoreProperty(typeof(RunTypeAssignment), "id");
            jsonSettings.ContractResolver = contractResolver;

            string runTypeAssignmentJson = JsonConvert.SerializeObject(runTypeAssignment, Formatting.Indented,
                jsonSettings);

            return await BuildWebRequest(endpoint, Method.POST, userUUID, null, clientInfo, maxRetryCount, null, runTypeAssignmentJson);
        }

        /// <summary>
        /// Updates the properties of a RunTypeAssingment
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="runTypeAssignment">RunTypeAssingment with the updated properties</param>
        /// <param name="clientInfo"></param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> PatchRunTypeAssignment(string userUUID,
                                                                         RunTypeAssignment runTypeAssignment,
                                                                         ClientInfo clientInfo,
                                                                         int maxRetryCount = 0)
        {
            if (runTypeAssignment == null)
                throw new ArgumentException("Parameter 'RunTypeAssignment' cannot be null", nameof(runTypeAssignment));

            var endpoint = await NORMETOEndpoints.GetEndpointByName("PATCH - CAPIUpdateRunTypeAssignment");
            var jsonSettings = JSONHelper.PopulateDefaultValuesJSONSetting;
            var contractResolver = new JsonContractResolver();
            contractResolver.IgnoreProperty(typeof(RunTypeAssignment), "id");
            jsonSettings.ContractResolver = contractResolver;

            string runTypeAssignmentJson = JsonConvert.SerializeObject(runTypeAssignment, Formatting.Indented,
                jsonSettings);

            var dict = new Dictionary<string, string>
            {
                { "{AssignmentID}", runTypeAssignment.id }
            };

            return await BuildWebRequest(endpoint, Method.PATCH, userUUID, dict, clientInfo, maxRetryCount, null, runTypeAssignmentJson);
        }

        /// <summary>
        /// Deletes a RunTypeAssingment
        /// </summary>
        /// <param name="userUUID">The unique user uuid from CAPI</param>
        /// <param name="runTypeAssignmentId">ID of the RunTypeAssingment to Delete</param>
        /// <param name="clientInfo"></param>
        /// <param name="maxRetryCount">The amount of retries a Request can perform</param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> DeleteRunTypeAssignment(string userUUID, string runTypeAssignmentId, ClientInfo clientInfo,
            int maxRetryCount = 0)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("DELETE - CAPIDeleteRunTypeAssignment");
            var dict = new Dictionary<string, string>
            {
                { "{AssignmentID}", runTypeAssignmentId }
            };

            return await BuildWebRequest(endpoint, Method.DELETE, userUUID, dict, clientInfo, maxRetryCount);
        }

        #endregion
    }
}
