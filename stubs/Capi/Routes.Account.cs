// Local replacement of the app's backend server (CAPI): start-up, sign-up, sign-in, tokens, users, metadata and the test-only admin routes.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Logging;
using static Capi.CapiServer;

namespace Capi
{
    public static partial class Routes
    {
        public static void Map(Table t)
        {
            MapAccount(t);
            MapNodes(t);
            MapRecords(t);
            MapVendors(t);
        }

        static void MapAccount(Table t)
        {
            t.Map("GET - CAPIAppSchema", "GET", "/app-schema", null, Auth.None);
            t.Map("GET - CAPIGetAppVersion", "GET", "/app-version", AppVersion, Auth.None);
            t.Map("GET - CAPIExternalUrls", "GET", "/external-urls", c => Json(new JsonArray(new JsonObject { ["Name"] = "LineZ", ["URL"] = c.BaseUrl + "/" })), Auth.None);
            t.Map("GET - CAPIGetMetaDataTables", "GET", "/metadata", c => Json(c.S.Metadata["tables"].DeepClone()), Auth.None);
            t.Map(null, "GET", "/metadata/{category}", Taxonomy, Auth.None);
            t.Map("GET - CAPIGetAllAssetTypes", "GET", "/asset-types", c => Json(c.S.Metadata["assetTypes"].DeepClone()));
            t.Map("POST - CAPIReportLogs", "POST", "/logs", ReportLogs);

            t.Map("POST - CAPISignUp", "POST", "/auth/sign-up", SignUp, Auth.None, new[] { "email", "password" });
            t.Map("POST - CAPIVerify", "POST", "/auth/verify", Verify, Auth.None, new[] { "email", "password", "code" });
            t.Map("POST - CAPIResendConfirmationCode", "POST", "/auth/resend-code", ResendCode, Auth.None, new[] { "email" });
            t.Map("POST - CAPIAuthLogIn", "POST", "/auth/login", LogIn, Auth.None, new[] { "email", "password" });
            t.Map("POST - CAPIRefreshToken", "POST", "/auth/refresh-token", RefreshToken, Auth.Refresh, new[] { "userId" });
            t.Map("POST - CAPILogOut", "POST", "/auth/logout", LogOut, Auth.User, null, new[] { "accessToken", "refreshToken" });
            t.Map("POST - CAPIForgotPassword", "POST", "/auth/forgot-password", ForgotPassword, Auth.None, new[] { "email" });
            t.Map(null, "POST", "/auth/reset-password", ResetPassword, Auth.None);
            t.Map("POST - CAPIChangePassword", "POST", "/auth/change-password", ChangePassword, Auth.User, new[] { "email", "oldPassword", "newPassword" });
            t.Map("POST - CAPIChangeEmail", "POST", "/auth/change-email", ChangeEmail, Auth.User, new[] { "email", "password" });
            t.Map("POST - CAPIAccountDelete", "POST", "/auth/delete-account", DeleteAccount, Auth.User, new[] { "password" });

            t.Map("GET - CAPIGetHandoverToken", "GET", "/users/{user_uuid}/handover-token", HandoverToken);
            t.Map("GET - CAPIGetUserInfo", "GET", "/users/{user_uuid}", GetUser);
            t.Map("PATCH - CAPIUpdateUser", "PATCH", "/users/{user_uuid}", PatchUser);
        }

        static Reply AppVersion(Ctx c)
        {
            var o = new JsonObject();
            foreach (var platform in new[] { "ios", "Android", "MacOS", "Windows" })
            {
                o[platform] = c.Config["AppVersion:" + platform] ?? "";
            }
            return Json(o);
        }

        static Reply Taxonomy(Ctx c)
        {
            var taxonomy = c.S.Metadata["taxonomies"][c.R("category")];
            return taxonomy == null ? Error(404, "Unknown taxonomy " + c.R("category"), "taxonomies", c.R("category")) : Json(taxonomy.DeepClone());
        }

        static Reply ReportLogs(Ctx c)
        {
            var items = c.Body["items"] as JsonArray;
            c.Log?.LogInformation("Client logs from {User}: {Count} entries", c.User.Email, items?.Count ?? 1);
            return Ok();
        }

        static string NewCode() => RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");

        static bool ValidEmail(string email)
        {
            int at = email?.IndexOf('@') ?? -1;
            return at > 0 && email.IndexOf('.', at) > at + 1 && !email.EndsWith(".") && !email.Contains(' ');
        }

        static void SetPassword(User u, string password)
        {
            u.Salt = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            u.PasswordHash = Store.HashPassword(password, u.Salt);
        }

        static bool PasswordMatches(User u, string password) =>
            password != null && CryptographicOperations.FixedTimeEquals(Convert.FromHexString(u.PasswordHash), Convert.FromHexString(Store.HashPassword(password, u.Salt)));

        static Reply SignUp(Ctx c)
        {
            string email = c.B("email")?.Trim(), password = c.B("password");
            if (!ValidEmail(email)) return Error(400, "Invalid request body");
            if (string.IsNullOrEmpty(password)) return Error(400, "Invalid request body");
            var user = c.S.UserByEmail(email);
            if (user != null && user.Confirmed) return Error(409, "An account with the given email already exists.");
            if (user == null)
            {
                user = new User { Id = Store.NewId(), Email = email };
                user.Profile = new JsonObject
                {
                    ["given_name"] = "", ["family_name"] = "", ["phone_number"] = "", ["attributesString"] = "",
                    ["isInitialized"] = false, ["imageId"] = "", ["backgroundColor"] = ""
                };
                c.S.Users[user.Id] = user;
            }
            SetPassword(user, password);
            user.Code = NewCode();
            c.Log?.LogInformation("Verification code for {Email}: {Code}", email, user.Code);
            return Json(new JsonObject { ["message"] = "A verification code was sent to " + email });
        }

        static Reply Verify(Ctx c)
        {
            var user = c.S.UserByEmail(c.B("email"));
            if (user == null) return Error(400, "Username/client id combination not found.");
            if (user.Confirmed) return Error(400, "User cannot be confirmed. Current status is CONFIRMED");
            if (string.IsNullOrEmpty(user.Code) || c.B("code")?.Trim() != user.Code) return Error(400, "Invalid verification code provided, please try again.");
            user.Confirmed = true;
            user.Code = null;
            CreatePersonalWorkspace(c.S, user);
            foreach (var a in c.S.Assignments.Where(a => a.Pending && string.Equals(a.Email, user.Email, StringComparison.OrdinalIgnoreCase)))
            {
                a.Pending = false;
                a.UserId = user.Id;
            }
            var reply = Json(new JsonObject { ["message"] = "Your account is verified", ["user_id"] = null });
            if (PasswordMatches(user, c.B("password")))
            {
                var session = NewSession(c, user);
                reply = Json(new JsonObject { ["message"] = "Your account is verified", ["user_id"] = user.Id });
                SetSessionCookies(reply, session);
            }
            return reply;
        }

        static void CreatePersonalWorkspace(Store s, User user)
        {
            string id = Store.NewId();
            s.Nodes["workspaces"][id] = new JsonObject
            {
                ["id"] = id, ["workspaceId"] = id, ["name"] = "Personal", ["type"] = "Personal", ["lastSync"] = Store.Now(), ["imageId"] = "",
                ["attributesString"] = "", ["isInitialized"] = false, ["subscriptionId"] = null, ["isSubscriptionActive"] = false,
                ["backgroundColor"] = "", ["ownerId"] = user.Id, ["storageUsed"] = 0
            };
            s.Assignments.Add(new Assignment { Id = Store.NewId(), NodeId = id, UserId = user.Id, LevelId = s.LevelId("Owner"), CreateDate = Store.Now() });
        }

        static Reply ResendCode(Ctx c)
        {
            var user = c.S.UserByEmail(c.B("email"));
            if (user == null) return Error(400, "Username/client id combination not found.");
            if (user.Confirmed) return Error(400, "User is already confirmed.");
            user.Code = NewCode();
            c.Log?.LogInformation("Verification code for {Email}: {Code}", user.Email, user.Code);
            return Json(new JsonObject { ["message"] = "A new verification code was sent to " + user.Email });
        }

        static Session NewSession(Ctx c, User user)
        {
            var session = new Session { Access = Store.NewToken(), Refresh = Store.NewToken(), UserId = user.Id, AccessExpires = DateTime.UtcNow.AddSeconds(AccessSeconds(c)) };
            c.S.ByAccess[session.Access] = session;
            c.S.ByRefresh[session.Refresh] = session;
            return session;
        }

        static int AccessSeconds(Ctx c) => int.TryParse(c.Config["AccessTokenSeconds"], out var s) ? s : 3600;

        static void SetSessionCookies(Reply reply, Session session)
        {
            reply.Cookies.Add(Cookie("accessToken", session.Access));
            reply.Cookies.Add(Cookie("refreshToken", session.Refresh));
        }

        static Reply LogIn(Ctx c)
        {
            var user = c.S.UserByEmail(c.B("email"));
            if (user == null) return Error(400, "UserNotFoundException: User does not exist.");
            if (!PasswordMatches(user, c.B("password"))) return Error(400, "NotAuthorizedException: Incorrect username or password.");
            if (!user.Confirmed) return Error(400, "UserNotConfirmedException: User is not confirmed.");
            var session = NewSession(c, user);
            var reply = Json(new JsonObject { ["access_token"] = session.Access, ["user_id"] = user.Id });
            SetSessionCookies(reply, session);
            return reply;
        }

        static Reply RefreshToken(Ctx c)
        {
            if (c.B("userId") != c.User.Id) return Error(401, "Unauthorized: the refresh token belongs to another user");
            c.S.ByAccess.Remove(c.Session.Access);
            c.Session.Access = Store.NewToken();
            c.Session.AccessExpires = DateTime.UtcNow.AddSeconds(AccessSeconds(c));
            c.S.ByAccess[c.Session.Access] = c.Session;
            var reply = Json(new JsonObject { ["access_token"] = c.Session.Access, ["user_id"] = c.User.Id });
            SetSessionCookies(reply, c.Session);
            return reply;
        }

        static void EndSessions(Store s, Func<Session, bool> which)
        {
            foreach (var session in s.ByRefresh.Values.Where(which).ToList())
            {
                s.ByAccess.Remove(session.Access);
                s.ByRefresh.Remove(session.Refresh);
            }
        }

        static Reply LogOut(Ctx c)
        {
            EndSessions(c.S, s => s == c.Session);
            return Json(new JsonObject { ["message"] = "Logged out" });
        }

        static Reply ForgotPassword(Ctx c)
        {
            var user = c.S.UserByEmail(c.B("email"));
            if (user == null) return Error(400, "Username/client id combination not found.");
            user.ResetCode = NewCode();
            c.Log?.LogInformation("Password reset code for {Email}: {Code}", user.Email, user.ResetCode);
            return Json(new JsonObject { ["message"] = "A password reset code was sent to " + user.Email });
        }

        /// <summary>The web page's part of a reset (the app has none): {email, code, password}.</summary>
        static Reply ResetPassword(Ctx c)
        {
            var user = c.S.UserByEmail(c.B("email"));
            if (user == null || user.ResetCode == null || user.ResetCode != c.B("code")) return Error(400, "Invalid code provided, please request a code again.");
            SetPassword(user, c.B("password"));
            user.ResetCode = null;
            EndSessions(c.S, s => s.UserId == user.Id);
            return Json(new JsonObject { ["message"] = "Password changed" });
        }

        static Reply ChangePassword(Ctx c)
        {
            if (!string.Equals(c.B("email"), c.User.Email, StringComparison.OrdinalIgnoreCase) || !PasswordMatches(c.User, c.B("oldPassword")))
            {
                return Error(400, "NotAuthorizedException: Incorrect username or password.");
            }
            SetPassword(c.User, c.B("newPassword"));
            return Json(new JsonObject { ["message"] = "Password changed" });
        }

        static Reply ChangeEmail(Ctx c)
        {
            string email = c.B("email")?.Trim();
            if (!PasswordMatches(c.User, c.B("password"))) return Error(400, "NotAuthorizedException: Incorrect username or password.");
            if (!ValidEmail(email)) return Error(400, "Invalid request body");
            var other = c.S.UserByEmail(email);
            if (other != null && other != c.User) return Error(409, "An account with the given email already exists.");
            c.User.Email = email;
            return Json(new JsonObject { ["message"] = "Email changed" });
        }

        static Reply DeleteAccount(Ctx c)
        {
            if (!PasswordMatches(c.User, c.B("password"))) return Error(400, "NotAuthorizedException: Incorrect password.");
            string owner = c.S.LevelId("Owner");
            foreach (var a in c.S.Assignments.Where(a => a.UserId == c.User.Id && a.LevelId == owner).ToList())
            {
                var (kind, node) = c.S.Find(a.NodeId);
                if (kind == "workspaces") c.S.RemoveTree(kind, a.NodeId);
            }
            c.S.Assignments.RemoveAll(a => a.UserId == c.User.Id);
            EndSessions(c.S, s => s.UserId == c.User.Id);
            c.S.Users.Remove(c.User.Id);
            return Json(new JsonObject { ["message"] = "Account deleted" });
        }

        static Reply HandoverToken(Ctx c)
        {
            string token = Store.NewToken();
            c.S.HandoverTokens[token] = c.User.Id;
            return Json(new JsonObject { ["token"] = token });
        }

        static JsonObject UserJson(User u, bool full)
        {
            var o = full ? u.Profile.DeepClone().AsObject() : new JsonObject
            {
                ["given_name"] = u.Profile["given_name"]?.DeepClone(), ["family_name"] = u.Profile["family_name"]?.DeepClone(),
                ["imageId"] = u.Profile["imageId"]?.DeepClone(), ["image"] = u.Profile["image"]?.DeepClone(),
                ["backgroundColor"] = u.Profile["backgroundColor"]?.DeepClone()
            };
            o["id"] = u.Id;
            o["email"] = u.Email;
            return o;
        }

        static Reply GetUser(Ctx c)
        {
            string id = c.R("user_uuid");
            if (id == c.User.Id) return Json(UserJson(c.User, true));
            return c.S.Users.TryGetValue(id, out var other) ? Json(UserJson(other, false)) : NotFound("users", id);
        }

        static Reply PatchUser(Ctx c)
        {
            if (c.R("user_uuid") != c.User.Id) return Error(403, "A user can only change their own profile");
            foreach (var kv in c.Body.ToList())
            {
                if (kv.Key == "id" || kv.Key == "email" || kv.Key == "image" || kv.Key == "imageId") continue;
                c.User.Profile[kv.Key] = kv.Value?.DeepClone();
            }
            return Json(UserJson(c.User, true));
        }

        // ---- test-only admin routes, mapped only with the setting TestAdmin=true ----

        public static void MapTestAdmin(Table t)
        {
            t.Map(null, "GET", "/test-admin/codes", c =>
            {
                var u = c.S.UserByEmail(c.Q("email"));
                return u == null ? NotFound("users", c.Q("email")) : Json(new JsonObject { ["code"] = u.Code, ["resetCode"] = u.ResetCode });
            }, Auth.None);
            t.Map(null, "POST", "/test-admin/expire-access-tokens", c =>
            {
                foreach (var s in c.S.ByAccess.Values) s.AccessExpires = DateTime.UtcNow.AddSeconds(-1);
                return Ok();
            }, Auth.None);
            t.Map(null, "POST", "/test-admin/end-sessions", c =>
            {
                foreach (var s in c.S.ByRefresh.Values) s.Ended = true;
                return Ok();
            }, Auth.None);
            t.Map(null, "POST", "/test-admin/workspaces/{id}/pro", c =>
            {
                var w = c.S.Get("workspaces", c.R("id"));
                if (w == null) return NotFound("workspaces", c.R("id"));
                w["type"] = "Pro";
                w["subscriptionId"] = "test-subscription-" + Store.NewId();
                w["isSubscriptionActive"] = true;
                return Json(c.S.Bag(("workspaces", new[] { w })));
            }, Auth.None);
            t.Map(null, "POST", "/test-admin/unavailable", c => { c.S.Unavailable = c.Q("on") == "true"; return Ok(); }, Auth.None);
            // A project connected to the camera cloud (done on the web app): an account with the named cameras, and its token for the project.
            t.Map(null, "POST", "/test-admin/projects/{id}/cameras", c =>
            {
                var p = c.S.Get("projects", c.R("id"));
                if (p == null) return NotFound("projects", c.R("id"));
                var names = (c.Body["names"] as JsonArray ?? new JsonArray()).Select(n => n.ToString());
                var token = new JsonObject { ["id"] = Store.NewId(), ["workspaceId"] = Store.Str(p, "workspaceId"), ["projectId"] = c.R("id"), ["url"] = c.Http.Request.Host.Value,
                    ["port"] = c.Http.Request.Host.Port ?? 443, ["access_token"] = c.S.Cameras.AddAccount(names), ["expires_in"] = 3600 };
                c.S.Rec("cameraTokens")[Store.Str(token, "id")] = token;
                return Json(token.DeepClone());
            }, Auth.None);
            t.Map(null, "GET", "/test-admin/requests", c => Json(new JsonArray(c.S.RequestLog.Select(r => (JsonNode)r.DeepClone()).ToArray())), Auth.None);
            t.Map(null, "DELETE", "/test-admin/requests", c => { c.S.RequestLog.Clear(); return Ok(); }, Auth.None);
        }
    }
}
