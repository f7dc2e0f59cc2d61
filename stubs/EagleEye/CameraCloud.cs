// Stand-in for the EagleEye camera cloud API (v3.0), the calls the app makes: an account's cameras and their feed URLs, behind a Bearer token.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace EagleEye
{
    public sealed class CameraCloud
    {
        sealed class Camera { public string Id, Name; }

        readonly Dictionary<string, List<Camera>> m_Accounts = new Dictionary<string, List<Camera>>();
        readonly object m_Gate = new object();

        /// <summary>An account holding cameras of these names; returns the account's access token.</summary>
        public string AddAccount(IEnumerable<string> cameraNames)
        {
            string token = Convert.ToHexString(Guid.NewGuid().ToByteArray()).ToLowerInvariant();
            lock (m_Gate) m_Accounts[token] = cameraNames.Select(n => new Camera { Id = Guid.NewGuid().ToString("N").Substring(0, 8), Name = n }).ToList();
            return token;
        }

        /// <summary>The public demo feed, served as the feed of a camera with the ESN "demo".</summary>
        public static string DemoFeedURL(HttpRequest request) => FeedURL(request, "main", "rtsp", "demo");

        /// <summary>
        /// Feed URLs are built on the host and scheme this request reached, with the camera id as
        /// the esn, so a client asking for a feed is sent back to this same server for the stream.
        /// </summary>
        static string FeedURL(HttpRequest request, string type, string format, string esn) => format == "rtsp"
            ? $"rtsp://{request.Host}/media/streams/{type}/rtsp?esn={esn}"
            : $"{request.Scheme}://{request.Host}/media/streams/{type}/hls/getPlaylist?esn={esn}";

        public void Map(WebApplication app)
        {
            app.MapGet("/api/v3.0/cameras", (HttpContext http) =>
            {
                var cameras = Account(http);
                if (cameras == null) return Results.Json(new { code = 401, message = "Unauthorized" }, statusCode: 401);
                return Results.Text(new JsonObject
                {
                    ["totalSize"] = cameras.Count,
                    ["results"] = new JsonArray(cameras.Select(c => (JsonNode)new JsonObject { ["id"] = c.Id, ["name"] = c.Name }).ToArray())
                }.ToJsonString(), "application/json");
            });
            app.MapGet("/api/v3.0/feeds", (HttpContext http) =>
            {
                var cameras = Account(http);
                if (cameras == null) return Results.Json(new { code = 401, message = "Unauthorized" }, statusCode: 401);
                string deviceId = http.Request.Query["deviceId"], type = http.Request.Query["type"], include = http.Request.Query["include"];
                if (type != "main" && type != "preview" || include != "rtspUrl" && include != "hlsUrl")
                    return Results.Json(new { code = 400, message = "type must be main or preview, include rtspUrl or hlsUrl" }, statusCode: 400);
                var results = new JsonArray();
                var camera = cameras.FirstOrDefault(c => c.Id == deviceId);
                if (camera != null)
                {
                    var feed = new JsonObject { ["id"] = camera.Id + "-" + type, ["type"] = type, ["deviceId"] = camera.Id, ["mediaType"] = "video" };
                    feed[include] = FeedURL(http.Request, type, include == "rtspUrl" ? "rtsp" : "hls", camera.Id);
                    results.Add(feed);
                }
                // Paging is not modelled: the reply holds at most one feed, and both page tokens
                // are always empty.
                return Results.Text(new JsonObject { ["nextPageToken"] = "", ["prevPageToken"] = "", ["results"] = results }.ToJsonString(), "application/json");
            });
        }

        List<Camera> Account(HttpContext http)
        {
            string header = http.Request.Headers.Authorization.ToString();
            if (!header.StartsWith("Bearer ")) return null;
            lock (m_Gate) return m_Accounts.TryGetValue(header.Substring(7), out var cameras) ? cameras.ToList() : null;
        }
    }
}
