/*
 * Runs a replacement server on loopback and the app in this same process, then tests start-up and
 * account flows through the app's own popups. AppHost builds the server, writes a BuildData.json
 * and environment variables that point the app at it, clears the static state an earlier fixture
 * left, loads the start scene and waits for the login popup. Its helpers make confirmed accounts
 * straight on the server, log in through PopupLogin, find popups and children by name, and read
 * the requests the server recorded from the app. StartTests covers sign-up, login, resuming in a
 * child process, logout, token refresh, forced logout and request headers. Dispose logs out before
 * stopping the server.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using DraraVel.Context;
using DraraVel.Management;
using FendaTo.Framework;
using Microsoft.AspNetCore.Builder;
using RestIntegration;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Program.Tests.AppHost;

namespace Program.Tests
{
    /// <summary>
    /// The server replacement on a loopback port, and the app started as the start starts it (its own scenes), once per class:
    /// the app's statics live for the process.
    /// </summary>
    public class AppHost : IDisposable
    {
        public readonly WebApplication Server;
        /// <summary>
        /// Url is the plain http address the app is given; Data is the app's data folder; Settings
        /// is the temp folder holding BuildData.json and the certificate.
        /// </summary>
        public readonly string Url, Data, Settings;
        /// <summary>
        /// The User-Agent of the fixture's own calls, so Requests() can leave them out and keep
        /// only the app's.
        /// </summary>
        const string Me = "program-tests";
        /// <summary>
        /// Cookies are off, so a request carries only the accessToken cookie Send sets and never
        /// one kept from an earlier reply.
        /// </summary>
        readonly HttpClient m_Http = new HttpClient(new HttpClientHandler { UseCookies = false });

        public AppHost() : this(null) { }

        /// <summary>The app of a build whose `ProductKey` setting names the product given.</summary>
        protected AppHost(string productKey)
        {
            // A new folder for every fixture, so no settings file from an earlier class applies.
            Settings = Path.Combine(Path.GetTempPath(), "program-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Settings);
            // The server's https certificate, installed on the device as a root.
            var certificate = Path.Combine(Settings, "capi.cer");
            // Port 0 lets the system pick free http and https ports; TestAdmin turns on the
            // /test-admin routes the tests use for codes, recorded requests and failures on
            // demand.
            Server = Capi.CapiServer.Build(new[] { "--urls", "http://127.0.0.1:0;https://127.0.0.1:0", "--CertificateFile", certificate, "--TestAdmin", "true", "--Logging:LogLevel:Default", "Warning" });
            // Started on the thread pool and blocked on, as every async call in this class is, so
            // no continuation needs the calling thread.
            Task.Run(() => Server.StartAsync()).Wait();
            // The bound addresses are known only after start; the http one is the app's base URL.
            Url = Server.Urls.First(u => u.StartsWith("http:"));
            Environment.SetEnvironmentVariable("PROGRAM_TRUSTED_CERT", certificate);
            File.WriteAllText(Path.Combine(Settings, "BuildData.json"), "{\"EnvironmentVariables\":[{\"Name\":\"CAPIBaseURL\",\"Value\":\"" + Url +
                "\"},{\"Name\":\"Environment\",\"Value\":\"local\"},{\"Name\":\"Version\",\"Value\":\"3.2.1\"},{\"Name\":\"CAPI_Version\",\"Value\":\"7\"}" +
                (productKey == null ? "" : ",{\"Name\":\"ProductKey\",\"Value\":\"" + productKey + "\"}") + "]}");
            // The app reads its resources, BuildData.json among them, from this folder.
            Environment.SetEnvironmentVariable("PROGRAM_RESOURCES", Settings);
            // Realtime channels go through the server's relay, as between two devices.
            Environment.SetEnvironmentVariable("PROGRAM_REALTIME_URL", Url);
            // The data folder is kept in Data for checks on saved files and for the child process
            // of the resume test.
            Data = Host.NewDataFolder();
            // A fresh process would load BuildData anew: drop what an earlier test class cached.
            foreach (var f in typeof(BuildData).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                if (f.Name.StartsWith("Local") && !f.IsInitOnly) f.SetValue(null, null);
            // and take its popups and metadata from its own start.
            typeof(PopupManager).GetField("LocalInstance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            // Every mutable static of the endpoints class is set back to its type's default, zero
            // or null; readonly and const fields are skipped.
            foreach (var f in typeof(RestService.NORMETOEndpoints).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
                if (!f.IsInitOnly && !f.IsLiteral) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
            // A fresh process starts with an empty user record, whatever an earlier class's logout left, and messengers on its own event manager.
            UserData.User = new RestService.UserEntity();
            UserData.UINodes?.Clear();
            UserData.MENodes?.Clear();
            // The dictionary keeps its keys with every value set to null; the keys are copied to a
            // list first, so the dictionary is not changed while its own key collection is
            // enumerated.
            var current = (System.Collections.IDictionary)typeof(UserData).GetField("currentNodes", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            foreach (var key in current.Keys.Cast<object>().ToList()) current[key] = null;
            Renew(typeof(BasicContext).GetField("m_ContextMessenger", BindingFlags.Static | BindingFlags.NonPublic), null);
            // Nor does it carry an earlier class's open floor and queued sync.
            Bubbles_ME.FloorManager.FloorLoadedAndReady = false;
            // A new empty batch queue and no batch task, so sync queued under an earlier fixture
            // is never sent to this server.
            typeof(REST).GetField("BatchQueue", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new Queue<REST.BatchType>());
            typeof(REST).GetField("BatchTask", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);

            // The engine loop is attached and the start's scenes registered before the first scene
            // loads, in the start's order.
            EngineLoop.Attach();
            Start.Scenes.Register();
            SceneManager.LoadScene(Start.Scenes.First);
            // REST's static constructor listens for the logout on that event manager: do what it does.
            if (s_Started)
            {
                // Only from the second fixture on: the first start leaves the subscription to
                // REST's static constructor, and every later one replays it on a new messenger.
                var messenger = new DraraVel.Eventing.ODD_Messenger();
                Renew(typeof(REST).GetField("Messenger", BindingFlags.Static | BindingFlags.NonPublic), messenger);
                messenger.AddMessageListener(REST.LogOut_RunAllBatchRoutes, "LOGOUT_RUN_ALL_BATCH_ROUTES", "", "");
            }
            // Process-wide, so every AppHost after the first replays the subscription.
            s_Started = true;
            // Start-up counts as done when the login popup is up, within 30 seconds.
            Host.Run(() => LoginShown, 30);
        }

        /// <summary>
        /// Whether any fixture in this process has already started the app.
        /// </summary>
        static bool s_Started;

        /// <summary>A static messenger replaced; the old one's finalizer must not unsubscribe its (static) listeners from the new manager.</summary>
        static void Renew(FieldInfo field, object messenger)
        {
            if (field.GetValue(null) is object old) GC.SuppressFinalize(old);
            field.SetValue(null, messenger);
        }

        /// <summary>
        /// Shown only when the instance exists and is both active and enabled.
        /// </summary>
        public static bool LoginShown => PopupLogin.Instance != null && PopupLogin.Instance.isActiveAndEnabled;

        public JsonNode Get(string path, string token = null) => Send(HttpMethod.Get, path, null, token);

        public JsonNode Post(string path, string json = "{}", string token = null) => Send(HttpMethod.Post, path, json, token);

        public JsonNode Delete(string path, string token = null) => Send(HttpMethod.Delete, path, null, token);

        public JsonNode Patch(string path, string json, string token = null) => Send(HttpMethod.Patch, path, json, token);

        /// <summary>
        /// Empties the server's request log, so later Requests() calls see only what follows.
        /// </summary>
        public void ClearRequests() => Send(HttpMethod.Delete, "/test-admin/requests", null, null);

        JsonNode Send(HttpMethod method, string path, string json, string token)
        {
            // The path is appended to the base URL, the body goes as UTF-8 JSON, and a token
            // travels as the accessToken cookie.
            var request = new HttpRequestMessage(method, Url + path);
            if (json != null) request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            request.Headers.Add("User-Agent", Me);
            if (token != null) request.Headers.Add("Cookie", "accessToken=" + token);
            // The response is parsed as JSON whatever its status, which is why callers read a
            // status field, such as 400 or 401, from the body.
            var response = Task.Run(() => m_Http.SendAsync(request)).Result;
            return JsonNode.Parse(Task.Run(() => response.Content.ReadAsStringAsync()).Result);
        }

        /// <summary>The requests the server received from the app (oldest first).</summary>
        public JsonObject[] Requests(string method = null, string path = null) =>
            Get("/test-admin/requests").AsArray().Select(r => r.AsObject())
                .Where(r => (string)r["headers"]["User-Agent"] != Me && (method == null || (string)r["method"] == method) && (path == null || (string)r["path"] == path)).ToArray();

        /// <summary>
        /// The password every NewAccount gets; it holds no quote or backslash, so it can sit in
        /// JSON text unescaped.
        /// </summary>
        public const string Password = "Corr3ct!horse";
        /// <summary>
        /// "u", then the first 12 hex digits of a new Guid, at example.test: unique per call and
        /// free of characters JSON would need to escape.
        /// </summary>
        public static string NewEmail() => "u" + Guid.NewGuid().ToString("N").Substring(0, 12) + "@example.test";

        /// <summary>What a popup's inspector reference points at, found on screen by its name.</summary>
        public static T Field<T>(Component owner, string name) where T : Component => owner.transform.Find(name).GetComponent<T>();

        /// <summary>
        /// The named child's own active flag, not whether its parents let it show; like Field, a
        /// missing name fails with a null reference.
        /// </summary>
        public static bool Shown(Component owner, string name) => owner.transform.Find(name).gameObject.activeSelf;

        /// <summary>The help's page named is the only one of its three pages shown.</summary>
        public static bool OnlyPageShown(Component help, string page) => new[] { "Page1", "Page2", "Page3" }.All(p => Shown(help, p) == (p == page));

        /// <summary>
        /// Sets the text straight on the input field and returns it, so a caller can hand it on to
        /// a setter such as SetEmail.
        /// </summary>
        public static TMP_InputField Type(Component owner, string field, string text)
        {
            var input = Field<TMP_InputField>(owner, field);
            input.text = text;
            return input;
        }

        public static T Popup<T>() where T : Component
        {
            T popup = null;
            // FindObjectOfType skips inactive objects, so this waits for a popup that is actually
            // up; one more frame runs before it is returned.
            Host.Run(() => (popup = UnityEngine.Object.FindObjectOfType<T>()) != null);
            EngineLoop.Step();
            return popup;
        }

        /// <summary>
        /// The raw Cookie header of a recorded request, or null when none was sent.
        /// </summary>
        public static string Cookie(JsonObject request) => (string)request["headers"]["Cookie"];

        /// <summary>The navigator shows the user's own workspace: the end of the login routine.</summary>
        public static bool Loaded(string email) => UserData.User?.email == email && !string.IsNullOrEmpty(UserData.User.id) &&
            NavUI.Instance.GetComponentsInChildren<NavUIButton>().Any(b => b.Node?.Members?.Any(m => m.UserID == UserData.User.id) == true);

        /// <summary>The Login popup, after the app's own logout (the accounts menu's message) when a session is open.</summary>
        public static PopupLogin ShowLogin()
        {
            // The app's own logout runs only while a session is open; otherwise the login popup
            // already up is returned as it is.
            if (!LoginShown)
            {
                BasicContext.SendMessageImmediate("LOGOUT_RUN_ALL_BATCH_ROUTES");
                // The next login's workspaces wait for no sync still running: the app drops that request meanwhile.
                Host.Run(() => LoginShown && (DesignWithBubblesService.Instance == null || !Shown(DesignWithBubblesService.Instance, "BatchSyncIcon")));
            }
            return PopupLogin.Instance;
        }

        /// <summary>A confirmed account, made straight on the server.</summary>
        public string NewAccount()
        {
            // Sign-up, the code the server holds for the address, and verification all go over the
            // fixture's client, so the app sees nothing until it logs in.
            var email = NewEmail();
            Post("/auth/sign-up", $"{{\"email\":\"{email}\",\"password\":\"{Password}\"}}");
            var code = (string)Get("/test-admin/codes?email=" + email)["code"];
            Post("/auth/verify", $"{{\"email\":\"{email}\",\"code\":\"{code}\"}}");
            return email;
        }

        /// <summary>
        /// Fills both fields of the login popup and calls its request handler, then returns without
        /// waiting, leaving each caller to choose what to wait for.
        /// </summary>
        public static PopupLogin LogIn(string email, string password)
        {
            var login = ShowLogin();
            Type(login, "UsernameInputField", email);
            Type(login, "PasswordInputField", password);
            login.LoginWebRequest();
            return login;
        }

        /// <summary>A new account logged in through PopupLogin, once the login routine has run.</summary>
        public string SignedIn()
        {
            var email = NewAccount();
            LogIn(email, Password);
            // The login routine gets up to 20 seconds to reach the navigator.
            Host.Run(() => Loaded(email), 20);
            return email;
        }

        public void Dispose()
        {
            // The app's own logout, so this session's nodes don't reach the next class's start.
            if (!LoginShown) ShowLogin();
            // The variables this fixture set are removed, so the next fixture sets its own.
            Environment.SetEnvironmentVariable("PROGRAM_RESOURCES", null);
            Environment.SetEnvironmentVariable("PROGRAM_REALTIME_URL", null);
            // The engine loop and the event managers are reset before the server stops and the
            // client is disposed.
            EngineLoop.Reset();
            ODD_Manager.ClearManagers();
            Task.Run(() => Server.StopAsync()).Wait();
            m_Http.Dispose();
        }
    }

    /// <summary>
    /// Start-up and the account, through the app's own popups and services joined as the start joins them; each test
    /// with an account of its own.
    /// </summary>
    public class StartTests : IClassFixture<AppHost>
    {
        readonly AppHost m_App;

        public StartTests(AppHost app) { m_App = app; }

        [Fact]
        public void SignUpAndTheCodeFromTheServerVerifyTheAccountAndSignIn()
        {
            // SignUpPopup(false) opens sign-up from the login popup; SetEmail and SetPassword take
            // the input fields Type returns.
            ShowLogin().SignUpPopup(false);
            var signUp = Popup<PopupSignUp>();
            var email = NewEmail();
            signUp.SetEmail(Type(signUp, "CreateEmailInput", email));
            signUp.SetPassword(Type(signUp, "CreatePasswordInput", Password));
            Type(signUp, "ConfirmPasswordInput", Password);
            signUp.SignUp();
            // The wait needs the sign-up page hidden and the confirmation page shown together.
            Host.Run(() => !Shown(signUp, "SignUpPage") && Shown(signUp, "ConfirmationPage"));

            var code = (string)m_App.Get("/test-admin/codes?email=" + email)["code"];
            // Codes are exactly six digits.
            Assert.Matches("^[0-9]{6}$", code);
            Type(signUp, "ConfirmationCodeInput", code);
            signUp.ConfirmAccount();

            Host.Run(() => Loaded(email), 20);
            // After confirmation the server holds no code for the address, and the app must have
            // signed in without any /auth/login carrying the email.
            Assert.Null((string)m_App.Get("/test-admin/codes?email=" + email)["code"]);
            Assert.False(PopupManager.IsPopupVisible("SignUp"));
            Assert.DoesNotContain(m_App.Requests("POST", "/auth/login"), r => ((string)r["body"]).Contains(email));
        }

        [Fact]
        public void APasswordWithAQuoteAndABackslashLogsIn()
        {
            var email = NewEmail();
            // A quote and a backslash: the sign-up body is built with JsonObject so they are
            // escaped, and the app's own login must escape them too to get in.
            const string password = "Corr3ct\"horse\\1";
            m_App.Post("/auth/sign-up", new JsonObject { ["email"] = email, ["password"] = password }.ToJsonString());
            var code = (string)m_App.Get("/test-admin/codes?email=" + email)["code"];
            m_App.Post("/auth/verify", $"{{\"email\":\"{email}\",\"code\":\"{code}\"}}");

            LogIn(email, password);
            Host.Run(() => Loaded(email), 20);
        }

        [Fact]
        public void LogInRunsTheLoginRoutineUpToTheNavigator()
        {
            var email = m_App.NewAccount();
            // Server-side data is set up first: the account's first workspace and a folder named
            // Plans in it, for the login routine to load.
            var server = m_App.Post("/auth/login", $"{{\"email\":\"{email}\",\"password\":\"{Password}\"}}");
            string id = (string)server["user_id"], token = (string)server["access_token"];
            var workspace = (string)m_App.Get($"/users/{id}/workspaces", token)["workspaces"][0]["id"];
            var folder = (string)m_App.Post($"/workspaces/{workspace}/folders", $"{{\"id\":\"{Guid.NewGuid()}\",\"name\":\"Plans\",\"workspaceId\":\"{workspace}\"}}", token)["folders"][0]["id"];

            LogIn(email, Password);
            Host.Run(() => Loaded(email), 20);

            Assert.False(AppHost.LoginShown);
            Assert.Equal(id, UserData.User.id);
            // The current workspace must be the Personal one owned by the user, and the folder
            // must be known by its title.
            Assert.Equal(workspace, UserData.CurrentWorkspaceNode.UuId);
            Assert.Equal("Personal", UserData.CurrentWorkspaceNode.type);
            Assert.Equal(id, RoleData.GetOwnerMembership(UserData.CurrentWorkspaceNode.Members).UserID);
            Assert.Equal("Plans", UserData.GetNode(NodeType.Folder, folder).Title);
            Assert.NotEmpty(TaskTracker.TaskTrackerModel.TaskStatus);
            // The navigator labels the workspace Home.
            Assert.Equal("Home", Field<TextMeshProUGUI>(NavUI.Instance.GetComponentsInChildren<NavUIButton>().Single(b => b.Node.UuId == workspace), "text").text);
            // The session is saved as CAPIData.bin under the data folder's bin directory.
            Assert.True(File.Exists(Path.Combine(m_App.Data, "bin", "CAPIData.bin")));
        }

        [Fact]
        public void AWrongPasswordShowsPopupLoginsMessage()
        {
            var login = LogIn(m_App.NewAccount(), "Wr0ng!password");
            var error = Field<TextMeshProUGUI>(login, "ErrorMessageText");
            // The message text stays empty until the reply arrives, so it is polled before it is
            // compared.
            Host.Run(() => error.text != "");
            Assert.Equal("Invalid login information. Please try again or click Forgot Password", error.text);
            Assert.True(Shown(login, "ErrorMessage"));
            Assert.True(AppHost.LoginShown);
        }

        [Fact]
        public void StartedAgainOnTheSameDataTheAppResumesTheSessionWithoutLoggingIn()
        {
            m_App.SignedIn();
            var id = UserData.User.id;
            var rootNodes = $"/workspaces/{UserData.CurrentWorkspaceNode.UuId}/root-nodes";
            // The cookie of the app's last user read is kept and the request log cleared, so only
            // the child process's requests remain.
            var cookie = Cookie(m_App.Requests("GET", "/users/" + id).Last());
            m_App.ClearRequests();

            // A second copy of the app runs as its own process on the same data and resources
            // folders, for at most 60 seconds.
            var start = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Start.dll"));
            start.ArgumentList.Add("--seconds");
            start.ArgumentList.Add("60");
            start.Environment["PROGRAM_DATA_PATH"] = m_App.Data;
            start.Environment["PROGRAM_RESOURCES"] = m_App.Settings;
            start.Environment["PROGRAM_LOG"] = "0";
            using var child = Process.Start(start);
            // Both output streams are read asynchronously, so a full pipe cannot stall the child.
            child.BeginOutputReadLine();
            child.BeginErrorReadLine();
            try
            {
                // Waits up to 30 seconds, until the child has read the workspace's root nodes or
                // has exited.
                var until = DateTime.Now.AddSeconds(30);
                while (m_App.Requests("GET", rootNodes).Length == 0 && !child.HasExited && DateTime.Now < until) Thread.Sleep(100);
            }
            finally
            {
                // The child is killed whether or not it got there, and waited for before the
                // checks.
                child.Kill();
                child.WaitForExit();
            }

            // One user read and one root-nodes read, both with the first session's own cookie, and
            // no POST at all: neither a login nor a refresh ran.
            Assert.Equal(cookie, Cookie(m_App.Requests("GET", "/users/" + id).Single()));
            Assert.Equal(cookie, Cookie(m_App.Requests("GET", rootNodes).Single()));
            Assert.Empty(m_App.Requests("POST"));
        }

        [Fact]
        public void ForgotPasswordSendsTheEmailAndShowsTheSecondPage()
        {
            var email = m_App.NewAccount();
            // Sending moves the reset popup from its first page to its second, and the server then
            // holds a six-digit resetCode for the address.
            ShowLogin().ForgotPassword();
            var reset = Popup<PopupResetPassword>();
            Type(reset, "InputEmail", email);
            reset.Send();
            Host.Run(() => Shown(reset, "Page2Container") && !Shown(reset, "Page1Container"));
            Assert.Matches("^[0-9]{6}$", (string)m_App.Get("/test-admin/codes?email=" + email)["resetCode"]);
            // Back to sign-in, so the login popup is up again for the next test.
            reset.BackToSignIn_Response();
        }

        [Fact]
        public void LogOutEndsTheSessionOnTheServerAndClearsItLocally()
        {
            m_App.SignedIn();
            var id = UserData.User.id;
            // The token is the cookie value after "accessToken=".
            var token = Cookie(m_App.Requests("GET", "/users/" + id).Last()).Substring("accessToken=".Length);

            BasicContext.SendMessageImmediate("LOGOUT_RUN_ALL_BATCH_ROUTES");
            Host.Run(() => AppHost.LoginShown);

            // The logout request carries both the access and the refresh token cookies, joined by
            // a semicolon with no space.
            Assert.Matches("^accessToken=[^;]+;refreshToken=[^;]+$", Cookie(m_App.Requests("POST", "/auth/logout").Last()));
            // The old token is refused with 401 once the session has ended.
            Assert.Equal(401, (int)m_App.Get("/users/" + id, token)["status"]);
            // Locally the session file, the NORMETOUser key and the UI nodes are all gone.
            Assert.False(File.Exists(Path.Combine(m_App.Data, "bin", "CAPIData.bin")));
            Assert.False(PlayerPrefs.HasKey("NORMETOUser"));
            Assert.Empty(UserData.UINodes);
        }

        [Fact]
        public void A401IsAnsweredByATokenRefreshAndAReplay()
        {
            var email = m_App.SignedIn();
            var id = UserData.User.id;
            var old = Cookie(m_App.Requests("GET", "/users/" + id).Last());
            // Every access token expires on the server, so the next call from the app gets a 401.
            m_App.Post("/test-admin/expire-access-tokens");
            m_App.ClearRequests();

            // A navigator button from before the rerun; Unity's == reports a destroyed object as
            // null, so its turning null marks the navigator rebuilt.
            var crumb = NavUI.Instance.GetComponentInChildren<NavUIButton>();
            DesignWithBubblesService.Instance.LoginRoutine();
            Host.Run(() => crumb == null && Loaded(email));

            var sent = m_App.Requests();
            // The expected order: the user read with the old cookie, a refresh posted with a
            // refreshToken cookie and the user id in its body, then the same read replayed with
            // the new cookie; every later request with a cookie must use that new one.
            Assert.Equal(new[] { "GET /users/" + id, "POST /auth/refresh-token", "GET /users/" + id }, sent.Take(3).Select(r => r["method"] + " " + r["path"]));
            Assert.Equal(old, Cookie(sent[0]));
            Assert.StartsWith("refreshToken=", Cookie(sent[1]));
            Assert.Contains(id, (string)sent[1]["body"]);
            Assert.NotEqual(old, Cookie(sent[2]));
            Assert.Equal(Cookie(sent[2]), Cookie(sent.Last(r => r["headers"]["Cookie"] != null)));
            Assert.False(AppHost.LoginShown);
        }

        [Fact]
        public void A423ForcesLogoutAndTellsTheSessionEnded()
        {
            m_App.SignedIn();
            // Every session ends on the server, so the app's next request is refused.
            m_App.Post("/test-admin/end-sessions");

            // Any request serves; a workspace list is asked for through the message bus.
            BasicContext.SendMessage("GetUserWorkspaces", "", "", "GetUserWorkspacesResult");
            Host.Run(() => AppHost.LoginShown && PopupManager.IsPopupVisible("SessionEnded"));

            Assert.False(PlayerPrefs.HasKey("NORMETOUser"));
            Assert.Empty(UserData.UINodes);
        }

        [Fact]
        public void RequestsReachTheServerTemplatedWithTheClientHeadersAndTheSessionCookie()
        {
            // Cleared first, so every request checked below was sent during this test.
            m_App.ClearRequests();
            m_App.SignedIn();
            var id = UserData.User.id;
            var workspace = UserData.CurrentWorkspaceNode.UuId;
            // GetEntity is called directly with the client info from BuildData and polled until
            // its task completes.
            var reply = RestService.CAPI.GetEntity(id, workspace, workspace, "Workspace", BuildData.GetClientInfo);
            Host.Run(() => reply.IsCompleted);
            Assert.True(reply.Result.isSuccess);

            var sent = m_App.Requests();
            var paths = sent.Select(r => (string)r["path"]).ToArray();
            Assert.Contains($"/users/{id}/workspaces", paths);
            Assert.Contains($"/workspaces/{workspace}/root-nodes", paths);
            // No path may still hold a brace, so every template placeholder was filled.
            Assert.DoesNotContain(paths, p => p.Contains('{') || p.Contains('}'));

            // Whatever GUID the first request carried as device id, every request must repeat it,
            // along with the client headers built from BuildData: local, unity/3.2.1, capi-version
            // 7.
            var device = (string)sent[0]["headers"]["device-id"];
            Assert.True(Guid.TryParse(device, out _));
            foreach (var headers in sent.Select(r => r["headers"]))
            {
                Assert.Equal(("local", "unity/3.2.1", "7", "latest", device),
                    ((string)headers["client-env"], (string)headers["bubbles-client"], (string)headers["capi-version"], (string)headers["linez-api-version"], (string)headers["device-id"]));
            }

            var login = sent.Single(r => (string)r["path"] == "/auth/login");
            // The login itself goes without a cookie.
            Assert.Null(login["headers"]["Cookie"]);
            // The four session reads must share a single cookie holding only the access token, and
            // the server must accept that token for the same user.
            var session = new[] { $"/users/{id}", $"/users/{id}/workspaces", $"/workspaces/{workspace}/root-nodes", "/workspaces/" + workspace }
                .Select(p => Cookie(sent.Single(r => (string)r["path"] == p))).Distinct().Single();
            Assert.Matches("^accessToken=[^;]+$", session);
            Assert.Equal(id, (string)m_App.Get("/users/" + id, session.Substring("accessToken=".Length))["id"]);
        }
    }
}
