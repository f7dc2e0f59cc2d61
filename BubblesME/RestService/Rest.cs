/*
 * Sends HTTP requests described by a RequestData and returns the status, text, bytes and headers
 * of the reply as a SimpleWebResult. AsyncWebRequest picks a backend from the private static
 * ServiceType: RestSharp or UnityWebRequest. The RestSharp path passes each response cookie to
 * CAPI.StoreCookieData. The Unity path clears Unity's cookie cache and sends only the request's
 * own cookies, as a Cookie header built by SetUnityWRHeaders. Helpers on RequestData and
 * SimpleWebResult pretty-print JSON text for logging and fall back to the raw string when parsing
 * fails.
 */
using System;
using System.Threading.Tasks;
using System.Text;
using RestSharp;
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using System.Net;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading;

namespace RestService
{
    /// <summary>
    /// Carries everything one call needs: target, verb, either a text body or image bytes, headers
    /// and cookies. The backends read BodyData or ImageData depending on the verb and the content
    /// type.
    /// </summary>
    public class RequestData
    {
        public Uri EndpointURLData;
        public Method RequestMethod;
        public byte[] ImageData;
        public string BodyData = null;
        public Dictionary<string, string> HeaderKeyValue = null;
        /// <summary>
        /// Unix time in milliseconds, set only by the two full constructors; the parameterless and
        /// URL-only constructors leave it at 0.
        /// </summary>
        public long StartTime;
        public int MaxRetryCount = 0;
        public int RetryCount = 0;
        public Dictionary<string, string> Cookies = null;

        public RequestData()
        {

        }

        /// <summary>
        /// Parses the string into a Uri, so a malformed URL throws UriFormatException here rather
        /// than at send time.
        /// </summary>
        public RequestData(string url, Method requestMethod)
        {
            EndpointURLData = new Uri(url);
            RequestMethod = requestMethod;
        }
        
        public RequestData(Uri endpointURL, Method requestMethod, string bodyData, 
            Dictionary<string, string> headerKeyValues, Dictionary<string, string> cookies, int maxRetryCount = 0)
        {
            EndpointURLData = endpointURL;
            RequestMethod = requestMethod;
            BodyData = bodyData;
            HeaderKeyValue = headerKeyValues;
            StartTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            MaxRetryCount = maxRetryCount;
            Cookies = cookies;
        }
        
        /// <summary>
        /// Image variant: BodyData stays null. The Unity backend checks ImageData first and sends
        /// these bytes instead of any text.
        /// </summary>
        public RequestData(Uri endpointURL, Method requestMethod, byte[] imageData, Dictionary<string, string> headerKeyValues, 
            Dictionary<string, string> cookies, int maxRetryCount)
        {
            EndpointURLData = endpointURL;
            RequestMethod = requestMethod;
            ImageData = imageData;
            HeaderKeyValue = headerKeyValues;
            StartTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            Cookies = cookies;
            MaxRetryCount = maxRetryCount;
        }

        /// <summary>
        /// Re-indents a JSON body for display. For example, {"a":1} becomes a multi-line block,
        /// while a body such as a=1 that JToken.Parse rejects is returned unchanged by the catch.
        /// </summary>
        public string GetFormattedBodyData()
        {
            // Null and empty bodies both yield an empty string, so callers can print the result
            // without a null check.
            if (string.IsNullOrEmpty(BodyData))
            {
                return "";
            }

            try
            {
                var json = JToken.Parse(BodyData);
                return json.ToString(Formatting.Indented);
            }
            catch
            {
                return BodyData;
            }
        }
    }

    /// <summary>
    /// Simplify RestSharp Cookie class to avoid reference on it everywhere
    /// </summary>
    public class SimpleWebCookie
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Path { get; set; }
        public DateTime Expires { get; set; }
        public bool Secure { get; set; }
        public bool HttpOnly { get; set; }
    }

    public class SimpleWebResult
    {
        /// <summary>
        /// URI ofthe requested endpoint
        /// </summary>
        public Uri Uri { get; set; }
        /// <summary>
        /// Only 200, 201 and 204 count as success; any other code, such as 202 or a redirect 302,
        /// reports false.
        /// </summary>
        public bool isSuccess
        {
            get
            {
                return Code == 204 || Code == 200 || Code == 201;
            }
        }
        public Int32 Code { get; set; } // The json returns this, do not change it
        public string Message { get; set; } // The json returns this, do not change it
        public byte[] RawData { get; set; }
        public Dictionary<string, string> Headers { get; set; }

        /// <summary>
        /// For debug, parse and slim json for clear print in console
        /// </summary>
        /// <returns></returns>
        public string GetPrintableMsg()
        {
            if (string.IsNullOrEmpty(Message))
            {
                return "";
            }

            try
            {
                var json = JToken.Parse(Message);
                var formattedString = json.ToString(Formatting.Indented);
                
                // Below 10000 the whole text is returned. At 10000 or more both 5000-character
                // Substring calls are in range, so neither can throw.
                if (formattedString.Length < 10000)
                {
                    return formattedString;
                }
                var first = formattedString.Substring(0, 5000);
                var second = "\n...\n";
                var third = formattedString.Substring(formattedString.Length - 5000, 5000);
                
                return first + second + third;
            }
            catch
            {
                return Message;
            }
        }
    }

    public static class RestSharpService
    {
        /// <summary>
        /// Backend choices for AsyncWebRequest. Offline has no case there, so it falls to the
        /// default branch.
        /// </summary>
        private enum RESTServiceType
        {
            AsyncRestSharp,
            UnityWebRequest,
            Offline
        }
        
        // Change service type here
        private static RESTServiceType ServiceType = RESTServiceType.UnityWebRequest; 

        public const int MAX_RETRY_COUNT = 0;
        
        #region Async Web Call
        /// <summary>
        /// Dispatches on ServiceType. Any value other than the two wired backends returns a null
        /// Task rather than a completed one, so awaiting the result would throw.
        /// </summary>
        public static Task<SimpleWebResult> AsyncWebRequest(RequestData requestData)
        {
            switch (ServiceType)
            {
                case RESTServiceType.AsyncRestSharp:
                    return AsyncRestSharpRequest(requestData);
                case RESTServiceType.UnityWebRequest:
                    return AsyncUnityWebRequest(requestData);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Simple async web request that will first init request on the main thread and await the async part.
        /// The await part will be in the background and then get back to the main thread to continue the code execution.
        /// This will be mandatory to interact with any other unity object (text, images, sprites, ...).
        ///
        /// Encapsulate everything related to the web request so that it can externalize details and will make it easier to change it in the future
        /// </summary>
        /// <param name="requestData"></param>
        /// <returns></returns>
        private static async Task<SimpleWebResult> AsyncRestSharpRequest(RequestData requestData)
        {
            // Init request and CancellationTokenSource must process on the main thread
            var client = new RestClient(requestData.EndpointURLData);
            client.Timeout = -1;
            var request = new RestRequest((RestSharp.Method)requestData.RequestMethod);
            var cancellationTokenSource = new CancellationTokenSource();

            // Construct request
            if (requestData.HeaderKeyValue != null)
            {
                if (requestData.Cookies != null && requestData.Cookies.Count > 0)
                {
                    foreach (var cookie in requestData.Cookies)
                    {
                        request.AddCookie(cookie.Key, cookie.Value);
                    }
                }
                
                // Headers whose value is null or empty are skipped, so passing an empty value
                // leaves that header out instead of sending it blank.
                foreach (var keyValue in requestData.HeaderKeyValue)
                {
                    if (!string.IsNullOrEmpty(keyValue.Value))
                    {
                        request.AddHeader(keyValue.Key, keyValue.Value);
                    }
                }
                
                // The content-type value is also used as the body parameter's name. The key is
                // matched with the dictionary's own comparer, so with the default comparer a key
                // spelled "Content-Type" selects no body at all.
                if (requestData.HeaderKeyValue.ContainsKey("content-type"))
                {
                    string contentTypeValue = requestData.HeaderKeyValue["content-type"];

                    // JPEG and octet-stream requests send ImageData as the raw body; any other
                    // content type sends BodyData, but only when it is non-empty.
                    if (contentTypeValue == "image/jpeg" || contentTypeValue == "application/octet-stream")
                    {
                        request.AddParameter(contentTypeValue, requestData.ImageData, ParameterType.RequestBody);
                    }
                    else if (!string.IsNullOrEmpty(requestData.BodyData))
                    {
                        request.AddParameter(contentTypeValue, requestData.BodyData, ParameterType.RequestBody);
                    }
                }
                
            }
            
            // Execute request on the main thread with a cancel token option
            var responseTask = client.ExecuteAsync(request, cancellationTokenSource.Token);
            var response = await responseTask;

            // Get the response headers as a Dictionary
            Dictionary<string, string> responseHeaders = new Dictionary<string, string>();
            // Flattens the response headers into a dictionary. Dictionary.Add throws if the same
            // header name appears twice.
            foreach (var header in response.Headers)
            {
                responseHeaders.Add(header.Name, (string)header.Value);
            }
            
            // Get the response cookie and save it as a SimpleWebCookie to avoid dependency to RestSharp.Cookie everywhere
            if (response.Cookies != null && response.Cookies.Count > 0)
            {
                foreach (RestResponseCookie cookie in response.Cookies)
                {
                    // Trims the name in place before it is stored, so a cookie name with stray
                    // whitespace is stored under the trimmed name.
                    cookie.Name = cookie.Name.Trim();
                    CAPI.StoreCookieData(new SimpleWebCookie
                    {
                        Name = cookie.Name, Value = cookie.Value, Path = cookie.Path, Expires = cookie.Expires, 
                        Secure = cookie.Secure, HttpOnly = cookie.HttpOnly
                    });  
                }   
            }
            
            // Add custom fields needed to this service
            var simpleWebResult = new SimpleWebResult
            {
                Uri = requestData.EndpointURLData, Code = (int)response.StatusCode, Message = response.Content, 
                RawData = response.RawBytes, Headers = responseHeaders
            };
            
            return simpleWebResult;
        }
        
        private static async Task<SimpleWebResult> AsyncUnityWebRequest(RequestData requestData)
        {
            // Removes cookies Unity remembers from earlier responses, so only the cookies in
            // requestData are sent with this call.
            UnityWebRequest.ClearCookieCache();
            
            SimpleWebResult simpleWebResult = null;
            
            switch (requestData.RequestMethod)
            {
                // Prepare all request to return a Task<UnityWebRequest> with a SendWebRequest()
                case Method.GET:
                    using (var www = UnityWebRequest.Get(requestData.EndpointURLData))
                    {
                        // Buffers the whole response, so both the text and the raw bytes can be
                        // copied into the result after the await.
                        www.downloadHandler = new DownloadHandlerBuffer();
                        SetUnityWRHeaders(www, requestData.HeaderKeyValue, requestData.Cookies);
                        
                        var webRequest = await www.SendWebRequest();
                        simpleWebResult = new SimpleWebResult
                        {
                            Uri = requestData.EndpointURLData, Code = (int)webRequest.responseCode, Message = webRequest.downloadHandler == null ? "" : www.downloadHandler.text, 
                            RawData = webRequest.downloadHandler.data, Headers = webRequest.GetResponseHeaders()
                        };
                    }
                    break;
                case Method.POST:
                case Method.PUT:
                case Method.DELETE:
                case Method.PATCH:
                    // check image vs other
                    UnityWebRequest putRequest;
                    // Non-GET verbs start from UnityWebRequest.Put because it attaches an upload
                    // body. If ImageData is set it wins over BodyData, and a null BodyData becomes
                    // an empty string.
                    if (requestData.ImageData != null)
                    {
                        putRequest = UnityWebRequest.Put(requestData.EndpointURLData, requestData.ImageData);
                    }
                    else
                    {
                        putRequest = UnityWebRequest.Put(requestData.EndpointURLData, requestData.BodyData ?? "");
                    }
                       
                    // Send Task using UnityWebRequest
                    using (var putRequestTask = putRequest)
                    {
                        putRequest.downloadHandler = new DownloadHandlerBuffer();
                        SetUnityWRHeaders(putRequest, requestData.HeaderKeyValue, requestData.Cookies);
                        // Overrides PUT with the real verb name from the enum: POST, PUT, DELETE
                        // or PATCH.
                        putRequest.method = requestData.RequestMethod.ToString();
                
                        var webRequest = await putRequest.SendWebRequest();
                        simpleWebResult = new SimpleWebResult
                        {
                            Uri = requestData.EndpointURLData, Code = (int)webRequest.responseCode, Message = webRequest.downloadHandler == null ? "" : putRequest.downloadHandler.text, 
                            RawData = webRequest.downloadHandler.data, Headers = webRequest.GetResponseHeaders()
                        };
                    }
                    break;
                // Other verbs send nothing and the method returns null, so callers must handle a
                // null result.
                default:
                    Console.WriteLine("<color=red>Request is not a GET or PUT or PATCH or POST or DELETE</color>");
                    break;
            }
            return simpleWebResult;
        }

        /// <summary>
        /// Writes the Cookie header first and then the explicit headers. A "Cookie" entry in
        /// headerData therefore replaces the one built from cookies.
        /// </summary>
        private static void SetUnityWRHeaders(UnityWebRequest request, Dictionary<string, string> headerData, Dictionary<string, string> cookies)
        {
            // Add cookie before header to make it get override if in both
            if (cookies != null && cookies.Count > 0)
            {
                var cookieData = new StringBuilder();
                    
                foreach (var cookie in cookies)
                {
                    // Each pair gets a trailing semicolon; for {a:1, b:2} the builder holds
                    // "a=1;b=2;" before the trim below.
                    cookieData.Append($"{cookie.Key}={cookie.Value};");
                }
                // Drops the final semicolon, giving "a=1;b=2". The Count > 0 check keeps this from
                // running on an empty builder, where a length of -1 would throw.
                cookieData.Remove(cookieData.Length - 1, 1);
                request.SetRequestHeader("Cookie", cookieData.ToString());
            }
            
            if (headerData != null)
            {
                foreach (var keyValue in headerData)
                {
                    // As in the RestSharp path, entries with a null or empty value are not sent.
                    if (!string.IsNullOrEmpty(keyValue.Value))
                    {
                        request.SetRequestHeader(keyValue.Key, keyValue.Value);
                    }
                }
            }
        }
        #endregion
    }
}
