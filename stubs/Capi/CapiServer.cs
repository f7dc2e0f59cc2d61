// Local replacement of the app's backend server (CAPI): the host, the route table that also yields /app-schema, cookies and replies.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Capi
{
    public enum Auth { None, User, Refresh }

    /// <summary>One request as a handler sees it.</summary>
    public sealed class Ctx
    {
        public HttpContext Http;
        public Store S;
        public User User;
        public Session Session;
        public JsonObject Body;
        public byte[] Raw;
        public ILogger Log;
        public IConfiguration Config;

        public string R(string name) => Http.Request.RouteValues.TryGetValue(name, out var v) ? Uri.UnescapeDataString(v?.ToString() ?? "") : null;
        public string Q(string name) => Http.Request.Query.TryGetValue(name, out var v) ? v.ToString() : null;
        public string B(string name) => Store.Str(Body, name);
        public string BaseUrl => Http.Request.Scheme + "://" + Http.Request.Host;
    }

    public sealed class Reply
    {
        public int Status = 200;
        public string Text = "";
        public byte[] Bytes;
        public string ContentType = "application/json";
        public List<string> Cookies = new List<string>();
    }

    public static partial class CapiServer
    {
        static readonly JsonSerializerOptions Indented = new JsonSerializerOptions { WriteIndented = true };

        /// <summary>Builds the server; run it with RunAsync, or StartAsync from a test. Settings: --urls (http and https), CertificateFile, AccessTokenSeconds, TestAdmin, AppVersion:ios|Android|MacOS|Windows.</summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var certificate = Certificate(builder.Configuration["CertificateFile"]);
            builder.WebHost.ConfigureKestrel(k => k.ConfigureHttpsDefaults(h => h.ServerCertificate = certificate));
            builder.Logging.AddSimpleConsole(o => o.SingleLine = true);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var app = builder.Build();
            var table = new Table(app, new Store());
            Routes.Map(table);
            table.S.Cameras.Map(app);
            new Relay(table.S).Map(app);
            if (string.Equals(app.Configuration["TestAdmin"], "true", StringComparison.OrdinalIgnoreCase))
            {
                table.KeepRequests = true;
                Routes.MapTestAdmin(table);
            }
            app.MapGet("/app-schema", () => Results.Text(table.Schema.ToJsonString(Indented), "application/json"));
            return app;
        }

        /// <summary>
        /// The https addresses' certificate, self-signed for the loopback names and made at each start; its public part (DER)
        /// is written to the file named, for a device to trust as a root.
        /// </summary>
        static X509Certificate2 Certificate(string file)
        {
            using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName("localhost");
            names.AddIpAddress(IPAddress.Loopback);
            names.AddIpAddress(IPAddress.IPv6Loopback);
            request.CertificateExtensions.Add(names.Build());
            // Unlike a deployed server, which presents a certificate issued by a certificate
            // authority, this stub signs a new certificate itself at each start, so a device must
            // trust the DER file written here, and that again after every restart.
            using var made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            if (!string.IsNullOrEmpty(file)) File.WriteAllBytes(file, made.RawData);
            return X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
        }

        public sealed class Table
        {
            public readonly WebApplication App;
            public readonly Store S;
            public readonly JsonArray Schema = new JsonArray();
            public bool KeepRequests;
            readonly ILogger log;

            public Table(WebApplication app, Store store)
            {
                App = app;
                S = store;
                log = app.Services.GetService(typeof(ILoggerFactory)) is ILoggerFactory f ? f.CreateLogger("Capi") : null;
            }

            /// <summary>
            /// Maps one endpoint name: the client template (keys passed with braces as {{key}}, without as {key})
            /// becomes this server's route, and the schema entry names the params and cookies the client sends.
            /// </summary>
            public void Map(string name, string verb, string template, Func<Ctx, Reply> handler, Auth auth = Auth.User, string[] pars = null, string[] cookies = null)
            {
                if (name != null)
                {
                    var entry = new JsonObject { ["Name"] = name, ["Endpoint"] = template, ["Type"] = verb };
                    if (pars != null)
                    {
                        entry["Params"] = new JsonArray(pars.Select(p => (JsonNode)new JsonObject { ["Type"] = "STRING", ["Name"] = p }).ToArray());
                    }
                    cookies ??= auth == Auth.User ? new[] { "accessToken" } : auth == Auth.Refresh ? new[] { "refreshToken" } : null;
                    if (cookies != null)
                    {
                        entry["Cookies"] = new JsonArray(cookies.Select(c => (JsonNode)c).ToArray());
                    }
                    Schema.Add(entry);
                }
                if (handler == null) return;
                string route = template.Replace("{{", "{").Replace("}}", "}");
                if (route.Contains('?')) route = route.Substring(0, route.IndexOf('?'));
                if (!Mapped.Add(verb + " " + route)) return;
                App.MapMethods(route, new[] { verb }, http => Run(http, handler, auth));
            }

            readonly HashSet<string> Mapped = new HashSet<string>();

            async Task Run(HttpContext http, Func<Ctx, Reply> handler, Auth auth)
            {
                var ms = new MemoryStream();
                await http.Request.Body.CopyToAsync(ms);
                var c = new Ctx { Http = http, S = S, Raw = ms.ToArray(), Log = log, Config = App.Configuration };
                Reply reply;
                // All accounts, sessions and records live only in the in-memory Store of this
                // stub, and each request's handler runs under its single lock, one at a time, so
                // nothing survives a restart.
                lock (S.Gate)
                {
                    if (KeepRequests) Record(http, c.Raw);
                    reply = S.Unavailable && !http.Request.Path.StartsWithSegments("/test-admin") ? Error(503, "Service unavailable") : Prepare(c, auth) ?? Safe(handler, c);
                }
                http.Response.StatusCode = reply.Status;
                foreach (var cookie in reply.Cookies)
                {
                    http.Response.Headers.Append("Set-Cookie", cookie);
                }
                http.Response.ContentType = reply.ContentType;
                var bytes = reply.Bytes ?? Encoding.UTF8.GetBytes(reply.Text ?? "");
                await http.Response.Body.WriteAsync(bytes);
            }

            Reply Safe(Func<Ctx, Reply> handler, Ctx c)
            {
                try
                {
                    return handler(c);
                }
                catch (Exception e)
                {
                    log?.LogError(e, "Handler failed for {Path}", c.Http.Request.Path);
                    return Error(500, "Internal server error: " + e.Message);
                }
            }

            void Record(HttpContext http, byte[] raw)
            {
                var headers = new JsonObject();
                foreach (var h in http.Request.Headers) headers[h.Key] = h.Value.ToString();
                S.RequestLog.Add(new JsonObject
                {
                    ["method"] = http.Request.Method,
                    ["path"] = http.Request.Path.Value + http.Request.QueryString.Value,
                    ["headers"] = headers,
                    ["body"] = raw.Length > 0 && raw.Length < 65536 && !raw.Contains((byte)0) ? Encoding.UTF8.GetString(raw) : null
                });
                if (S.RequestLog.Count > 500) S.RequestLog.RemoveAt(0);
            }

            /// <summary>Checks the cookie the route needs and parses a JSON body; returns an error reply or null.</summary>
            Reply Prepare(Ctx c, Auth auth)
            {
                var cookies = RequestCookies(c.Http);
                if (auth == Auth.User)
                {
                    if (!cookies.TryGetValue("accessToken", out var token) || !S.ByAccess.TryGetValue(token, out var session))
                    {
                        return Error(401, "Unauthorized: missing or unknown access token");
                    }
                    if (session.Ended) return Error(423, "Session ended");
                    if (session.AccessExpires < DateTime.UtcNow) return Error(401, "Unauthorized: access token expired");
                    if (!S.Users.TryGetValue(session.UserId, out c.User)) return Error(401, "Unauthorized: user no longer exists");
                    c.Session = session;
                }
                else if (auth == Auth.Refresh)
                {
                    if (!cookies.TryGetValue("refreshToken", out var token) || !S.ByRefresh.TryGetValue(token, out var session))
                    {
                        return Error(401, "Unauthorized: missing or unknown refresh token");
                    }
                    if (session.Ended) return Error(423, "Session ended");
                    if (!S.Users.TryGetValue(session.UserId, out c.User)) return Error(401, "Unauthorized: user no longer exists");
                    c.Session = session;
                }
                c.Body = new JsonObject();
                string text = c.Raw.Length > 0 && (c.Raw[0] == (byte)'{' || c.Raw[0] == (byte)'[' || char.IsWhiteSpace((char)c.Raw[0])) ? Encoding.UTF8.GetString(c.Raw).Trim() : "";
                if (text.Length > 0)
                {
                    try
                    {
                        var node = JsonNode.Parse(text);
                        c.Body = node as JsonObject ?? new JsonObject { ["items"] = node };
                    }
                    catch (JsonException)
                    {
                        return Error(400, "Invalid request body");
                    }
                }
                return null;
            }
        }

        /// <summary>The Cookie header as the client writes it ("a=1;b=2").</summary>
        public static Dictionary<string, string> RequestCookies(HttpContext http)
        {
            var cookies = new Dictionary<string, string>();
            foreach (var header in http.Request.Headers.Cookie)
            {
                foreach (var part in (header ?? "").Split(';'))
                {
                    int eq = part.IndexOf('=');
                    if (eq > 0) cookies[part.Substring(0, eq).Trim()] = part.Substring(eq + 1).Trim();
                }
            }
            return cookies;
        }

        public static Reply Json(JsonNode node, int status = 200) => new Reply { Status = status, Text = node == null ? "{}" : node.ToJsonString(Indented) };

        public static Reply Ok() => Json(new JsonObject());

        /// <summary>A CAPIError; 404 and 422 answer a list of them, as the client's failure handling reads those codes (an item's own status may differ: 404 names a missing parent in a 422).</summary>
        public static Reply Error(int status, string message, string sourceType = null, string sourceId = null, string path = null, int itemStatus = 0)
        {
            var error = new JsonObject
            {
                ["status"] = itemStatus == 0 ? status : itemStatus,
                ["message"] = message,
                ["detail"] = new JsonObject(),
                ["source"] = sourceType == null ? null : new JsonObject { ["id"] = sourceId, ["type"] = sourceType, ["path"] = path }
            };
            return Json(status == 404 || status == 422 ? new JsonArray(error) : error, status);
        }

        public static Reply NotFound(string kind, string id) => Error(404, $"{kind} {id} not found", kind, id);

        public static string Cookie(string name, string value) => $"{name}={value}; path=/; httponly";
    }
}
