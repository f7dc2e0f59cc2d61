/*
 * Resolves video feed URLs for security cameras, either a public demo stream or the EagleEye
 * cameras of the current user's project. GetFeedURL and GetInitFeedURL are the entry points. They
 * fall through to one of two paths. GetPublicInitFeedURL reads the demo URL from camera metadata
 * and caches it. FetchEagleEyeCameras and GetEagleEyeCameraFeedURLs turn REST responses into
 * camera records and stream URLs. Results are tuples led by an HTTP-style status code, with the
 * preview URL before the main URL. InitSource and InitCameraName are static state that Awake
 * resets and that GetInitFeedURL updates when it resolves the startup camera.
 */
using System.Threading.Tasks;

using EvnoTra.SecuritySystems.Cameras;
using EvnoTra.SecuritySystems.ExternalAPI;
using EvnoTra.SecuritySystems.EagleEye;

using Newtonsoft.Json.Linq;
using RestService;
using Newtonsoft.Json;
using UnityEngine;

namespace EvnoTra.SecuritySystems
{
    public class SecuritySystemManager : MyMonoBehaviour
    {
        /// <summary>
        /// Source used when no camera id is given; GetInitFeedURL switches it to Demo when the
        /// EagleEye path fails and the demo feed succeeds.
        /// </summary>
        public static SecuritySystemType InitSource;
        public static string InitCameraName;

        [SerializeField] private static string demoURL;
        private static string publicFeedURL;

        /// <summary>
        /// Resets the startup source and camera name to the demo defaults and passes this component
        /// to EagleEyeAPI.Init.
        /// </summary>
        void Awake()
        {
            InitSource = SecuritySystemType.Demo;
            InitCameraName = "Factory Camera";
            EagleEyeAPI.Init(this);
        }

        /// <summary>
        /// A null or empty camera id means the startup camera. For EagleEye, the fetched list is
        /// searched by DeviceName rather than DeviceId, and the first match wins. A camera not
        /// found, or a source with no case, yields (0, null, null).
        /// </summary>
        public static async Task<(int, string, string)> GetFeedURL(SecuritySystemType source, string cameraId, FeedFormat feedFormat = FeedFormat.rtsp)
        {
            if (string.IsNullOrEmpty(cameraId))
                return await GetInitFeedURL(feedFormat);

            switch (source)
            {
                case SecuritySystemType.Demo:
                    // Demo ignores cameraId and feedFormat and returns the public feed in the
                    // third slot with no preview.
                    var (code, url) = await GetPublicInitFeedURL();
                    return (code, null, url);

                case SecuritySystemType.EagleEye:

                    var (asyncCode, cameras) = await FetchEagleEyeCameras();
                    if (asyncCode != 200)
                    {
                        Debug.LogError($"Couldn't fetch eagle eye cameras [{asyncCode}]");
                        return (asyncCode, null, null);
                    }

                    if (cameras != null)
                    foreach (var c in cameras)
                        if (c.DeviceName == cameraId)
                            return await GetEagleEyeCameraFeedURLs(c, feedFormat);

                    break;
            }

            return (0, null, null);
        }

        /// <summary>
        /// Uses demoURL only if a GET to it answers 200. Otherwise an EagleEye startup source picks
        /// a camera, falling back to the public demo feed on any fetch failure or an empty list.
        /// </summary>
        public static async Task<(int, string, string)> GetInitFeedURL(FeedFormat feedFormat = FeedFormat.rtsp)
        {
            if (!string.IsNullOrEmpty(demoURL))
            {
                var webResult = await RestSharpService.AsyncWebRequest(new RequestData(demoURL, Method.GET));
                if (webResult.Code == 200)
                    return (200, "", demoURL);
            }

            if (InitSource == SecuritySystemType.EagleEye)
            {
                var (responseCode, cameras) = await FetchEagleEyeCameras();
                if (responseCode != 200 || cameras == null || cameras.Length == 0)
                {
                    var (code, url) = await GetPublicInitFeedURL();
                    // If the demo fallback also fails, the EagleEye status code is reported rather
                    // than the demo one.
                    if (code != 200)
                        return (responseCode, "", "");

                    InitSource = SecuritySystemType.Demo;
                    return (code, "", url);
                }

                // The startup camera is the second entry of the fetched list, or the only one.
                var initCamera = cameras[cameras.Length > 1 ? 1 : 0];
                InitCameraName = initCamera.DeviceName;
                return await GetEagleEyeCameraFeedURLs(initCamera, feedFormat);
            }

            InitCameraName = "Factory Camera";
            var (rtspCode, rtspURL) = await GetPublicInitFeedURL();
            return (rtspCode, null, rtspURL);
        }

        /// <summary>
        /// A cached URL is returned only while demoURL is non-null and the cache is non-empty.
        /// Otherwise the URL is read from camera metadata, and a failed metadata call leaves the
        /// cache untouched.
        /// </summary>
        public static async Task<(int, string)> GetPublicInitFeedURL()
        {
            if (demoURL != null && !string.IsNullOrEmpty(publicFeedURL))
                return (200, publicFeedURL);

            var (code, metadata) = await GetCameraMetadata();
            if (metadata == null)
                return (code, null);

            publicFeedURL = metadata.demoFeedURL;
            return (code, publicFeedURL);
        }

        public static async Task<(int, string, string)> GetEagleEyeCameraFeedURLs(SecurityCameraData camera, FeedFormat feedFormat = FeedFormat.rtsp)
        {
            var previewURL = "";
            var (code, hdURL) = await GetEagleEyeCameraFeedURL(camera.DeviceId, feedFormat, FeedType.main);

            // For rtsp the preview request runs after the main one and overwrites code, so the
            // returned status is the preview call's. For hls the preview URL stays empty.
            if (feedFormat == FeedFormat.rtsp)
                (code, previewURL) = await GetEagleEyeCameraFeedURL(camera.DeviceId, feedFormat, FeedType.preview);

            return (code, previewURL, hdURL);
        }

        private static async Task<(int, CameraMetadata)> GetCameraMetadata()
        {
            var webResult = await CAPI.GetCameraMetaData(BuildData.GetClientInfo, 0);
            if (!webResult.isSuccess)
            {
                Debug.LogError("Couldn't get camera metadata!");
                return (webResult.Code, null);
            }

            // Only the first element of the metadata array is used.
            var cameraMetadata = JsonConvert.DeserializeObject<CameraMetadata[]>(webResult.Message)[0];
            return (webResult.Code, cameraMetadata);
        }

        public static async Task<(int, SecurityCameraData[])> FetchEagleEyeCameras()
        {
            var webResult = await EagleEyeAPI.FetchCameras(RestIntegration.UserData.User.id, RestIntegration.UserData.CurrentProjectNode.UuId);

            if (webResult.isSuccess)
            {
                // A successful response can still give a null array when the body is empty or
                // totalSize is 0.
                var availableCameras = GenerateCameraArray(webResult.Message);
                return (webResult.Code, availableCameras);
            }
            else
                return (webResult.Code, null);
        }

        private static async Task<(int, string)> GetEagleEyeCameraFeedURL(string cameraId, FeedFormat feedFormat, FeedType feedType)
        {
            string feedURL = "";
            var webResult = await EagleEyeAPI.GetCameraFeedURL(RestIntegration.UserData.User.id, RestIntegration.UserData.CurrentProjectNode.UuId, cameraId, feedFormat, feedType);
            if (webResult.Code == 200)
            {
                var result = JsonConvert.DeserializeObject<EagleEyeRTSPResult>(webResult.Message);
                // A 200 response with no results is reported as 404 with an empty URL, so callers
                // treat the feed as missing.
                if(result.results == null || result.results.Length == 0)
                    return (404,string.Empty);

                switch (feedFormat)
                {
                    case FeedFormat.hls:
                        feedURL = result.results[0].hlsUrl;
                        break;
                    case FeedFormat.rtsp:
                        // RTSP URLs get the current EagleEye access token appended as a query
                        // parameter; HLS URLs are returned as given.
                        feedURL = result.results[0].rtspUrl + "&access_token=" + EagleEyeAPI.AccessToken;
                        break;
                }
            }

            // On a non-200 response the code is passed through with an empty URL.
            return (webResult.Code, feedURL);
        }

        private static SecurityCameraData[] GenerateCameraArray(string responseBody)
        {
            if(string.IsNullOrEmpty(responseBody))
            {
                return null;
            }

            var json = JObject.Parse(responseBody);

            // A zero totalSize gives null rather than an empty array, which is what the callers'
            // null checks expect.
            if (json["totalSize"].Value<int>() == 0)
            {
                return null;
            }

            var availableCameras = new System.Collections.Generic.List<SecurityCameraData>();

            // Builds one SecurityCameraData per entry in results from its id and name fields,
            // keeping the response order that GetInitFeedURL relies on when it picks an index.
            foreach (var cameraInfo in json["results"])
                availableCameras.Add(new SecurityCameraData(
                        cameraInfo["id"].Value<string>(),
                        cameraInfo["name"].Value<string>())
                );

            return availableCameras.ToArray();
        }

        /// <summary>
        /// Instance wrappers around Unity's Debug logging.
        /// </summary>
        public void Log(string msg)
        {
            Debug.Log(msg);
        }
        public void LogError(string msg)
        {
            Debug.LogError(msg);
        }
        /// <summary>
        /// Forwards the event and its arguments to aja.SendMessage unchanged.
        /// </summary>
        public void SendMessage(string eventName, string eventType = "", string eventSender = "", params object[] p)
        {
            aja.SendMessage(eventName, eventType, eventSender, p);
        }
    }
}
