// Local replacement of the app's backend server (CAPI): the in-memory store of users, sessions, nodes, members, files and the other records.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Capi
{
    public sealed class User
    {
        public string Id;
        public string Email;
        public string Salt;
        public string PasswordHash;
        public bool Confirmed;
        public string Code;
        public string ResetCode;
        public JsonObject Profile = new JsonObject();
    }

    public sealed class Session
    {
        public string Access;
        public string Refresh;
        public string UserId;
        public DateTime AccessExpires;
        public bool Ended;
        public string RealtimeKey;
    }

    /// <summary>A role held on one node; the role id is worked out per node type from the level.</summary>
    public sealed class Assignment
    {
        public string Id;
        public string NodeId;
        public string UserId;
        public string Email;
        public string LevelId;
        public bool Pending;
        public string CreateDate;
    }

    public sealed class StoredFile
    {
        public byte[] Bytes;
        public string ContentType;
    }

    public sealed class Store
    {
        public static readonly string[] NodeKinds = { "workspaces", "folders", "projects", "floors", "floorPlans", "assets", "smartIcons", "rooms", "competitions" };
        static readonly string[] TypeNames = { "Workspace", "Folder", "Project", "Floor", "FloorPlan", "Asset", "SmartIcon", "Room", "Competition" };

        public readonly object Gate = new object();
        public readonly JsonObject Metadata;
        public readonly Dictionary<string, User> Users = new Dictionary<string, User>();
        public readonly Dictionary<string, Session> ByAccess = new Dictionary<string, Session>();
        public readonly Dictionary<string, Session> ByRefresh = new Dictionary<string, Session>();
        public readonly Dictionary<string, string> HandoverTokens = new Dictionary<string, string>();
        /// <summary>Set by a test: the app's routes answer 503, as a server behind a gateway that lost it.</summary>
        public bool Unavailable;
        public readonly Dictionary<string, Dictionary<string, JsonObject>> Nodes = new Dictionary<string, Dictionary<string, JsonObject>>();
        public readonly List<Assignment> Assignments = new List<Assignment>();
        public readonly Dictionary<string, StoredFile> Files = new Dictionary<string, StoredFile>();
        public readonly Dictionary<string, Dictionary<string, JsonObject>> Records = new Dictionary<string, Dictionary<string, JsonObject>>();
        public readonly List<JsonObject> RequestLog = new List<JsonObject>();
        /// <summary>The camera cloud that projects are connected to (its stand-in shares this host).</summary>
        public readonly EagleEye.CameraCloud Cameras = new EagleEye.CameraCloud();

        public Store()
        {
            foreach (var kind in NodeKinds)
            {
                Nodes[kind] = new Dictionary<string, JsonObject>();
            }
            using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Capi.metadata.json");
            using var reader = new StreamReader(stream);
            Metadata = JsonNode.Parse(reader.ReadToEnd(), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip }).AsObject();
        }

        public static string NewId() => Guid.NewGuid().ToString();

        public static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();

        public static string Now() => DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");

        public static string HashPassword(string password, string salt) =>
            Convert.ToHexString(Rfc2898DeriveBytes.Pbkdf2(password ?? "", Convert.FromHexString(salt), 10000, HashAlgorithmName.SHA256, 32));

        public static string Str(JsonObject o, string key)
        {
            if (o == null || !o.TryGetPropertyValue(key, out var n) || n == null) return null;
            return n is JsonValue v && v.TryGetValue(out string s) ? s : n.ToJsonString();
        }

        public User UserByEmail(string email) =>
            Users.Values.FirstOrDefault(u => string.Equals(u.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));

        // ---- metadata lookups ----

        public JsonObject Table(string name) => Metadata["tables"][name].AsObject();

        public string NodeTypeId(string typeName) =>
            Table("NodeType").FirstOrDefault(kv => Str(kv.Value.AsObject(), "name") == typeName).Key;

        public string TypeNameOfId(string nodeTypeId) =>
            nodeTypeId != null && Table("NodeType").TryGetPropertyValue(nodeTypeId, out var n) ? Str(n.AsObject(), "name") : null;

        public static string TypeName(string kind) => TypeNames[Array.IndexOf(NodeKinds, kind)];

        public static string KindOfTypeName(string typeName)
        {
            int i = Array.FindIndex(TypeNames, t => string.Equals(t, typeName, StringComparison.OrdinalIgnoreCase));
            return i < 0 ? null : NodeKinds[i];
        }

        public string LevelId(string levelName) =>
            Table("RoleLevel").First(kv => Str(kv.Value.AsObject(), "name") == levelName).Key;

        /// <summary>A role on a node reaches the nodes below it, but a Member's: that one is shared node by node.</summary>
        public bool Passes(string levelId) => levelId != LevelId("Member");

        public int Rank(string levelId) => (int)Table("RoleLevel")[levelId]["rank"].GetValue<int>();

        public string LevelOfRole(string roleId) =>
            roleId != null && Table("Role").TryGetPropertyValue(roleId, out var r) ? Str(r.AsObject(), "roleLevelId") : null;

        /// <summary>The role of this level for the node type of the kind, or for the nearest kind that has roles.</summary>
        public string RoleId(string kind, string levelId)
        {
            string typeId = NodeTypeId(TypeName(kind));
            foreach (var kv in Table("Role"))
            {
                if (Str(kv.Value.AsObject(), "nodeTypeId") == typeId && Str(kv.Value.AsObject(), "roleLevelId") == levelId)
                {
                    return kv.Key;
                }
            }
            return kind == "workspaces" ? null : RoleId("workspaces", levelId);
        }

        // ---- nodes ----

        public (string kind, JsonObject node) Find(string id)
        {
            if (string.IsNullOrEmpty(id)) return (null, null);
            foreach (var kind in NodeKinds)
            {
                if (Nodes[kind].TryGetValue(id, out var node)) return (kind, node);
            }
            return (null, null);
        }

        public JsonObject Get(string kind, string id) =>
            kind != null && id != null && Nodes.TryGetValue(kind, out var d) && d.TryGetValue(id, out var n) ? n : null;

        /// <summary>The parent of a node as the tree holds it: folders and projects under a folder or the workspace, floors under projects, the rest under floors.</summary>
        public (string kind, JsonObject node) Parent(string kind, JsonObject node)
        {
            switch (kind)
            {
                case "folders":
                case "projects":
                    var folder = Get("folders", Str(node, "parentFolderId"));
                    return folder != null ? ("folders", folder) : ("workspaces", Get("workspaces", Str(node, "workspaceId")));
                case "floors":
                    return ("projects", Get("projects", Str(node, "parentProjectId")));
                case "floorPlans":
                case "assets":
                case "rooms":
                    return ("floors", Get("floors", Str(node, "floorId")));
                case "smartIcons":
                    var asset = Get("assets", Str(node, "assetId"));
                    return asset != null ? ("assets", asset) : ("floors", Get("floors", Str(node, "floorId")));
                case "competitions":
                    return ("workspaces", Get("workspaces", Str(node, "workspaceId")));
            }
            return (null, null);
        }

        public List<(string kind, JsonObject node)> Chain(string kind, JsonObject node)
        {
            var chain = new List<(string, JsonObject)>();
            while (node != null && chain.Count < 64)
            {
                chain.Add((kind, node));
                (kind, node) = Parent(kind, node);
            }
            return chain;
        }

        public string WorkspaceIdOf(string kind, JsonObject node)
        {
            var chain = Chain(kind, node);
            var top = chain.LastOrDefault();
            return top.kind == "workspaces" ? Str(top.node, "id") : Str(node, "workspaceId");
        }

        /// <summary>The best (lowest rank) role level the user holds on the node or above it; null when none.</summary>
        public string LevelFor(string userId, string kind, JsonObject node)
        {
            string best = null;
            foreach (var (k, n) in Chain(kind, node))
            {
                string id = Str(n, "id");
                foreach (var a in Assignments.Where(a => !a.Pending && a.NodeId == id && a.UserId == userId && (n == node || Passes(a.LevelId))))
                {
                    if (best == null || Rank(a.LevelId) < Rank(best)) best = a.LevelId;
                }
            }
            return best;
        }

        public bool CanSee(string userId, string kind, JsonObject node) => node != null && LevelFor(userId, kind, node) != null;

        public IEnumerable<(string kind, JsonObject node)> Children(string kind, string id)
        {
            foreach (var k in NodeKinds)
            {
                foreach (var n in Nodes[k].Values.ToList())
                {
                    var (pk, p) = Parent(k, n);
                    if (p != null && pk == kind && Str(p, "id") == id) yield return (k, n);
                }
            }
        }

        public void RemoveTree(string kind, string id)
        {
            foreach (var (k, n) in Children(kind, id).ToList())
            {
                RemoveTree(k, Str(n, "id"));
            }
            Nodes[kind].Remove(id);
            Assignments.RemoveAll(a => a.NodeId == id);
        }

        // ---- output ----

        public JsonObject MemberJson(Assignment a, string kind, string nodeId, string workspaceId)
        {
            var u = a.UserId != null && Users.TryGetValue(a.UserId, out var user) ? user : null;
            return new JsonObject
            {
                ["UserNameFirst"] = Str(u?.Profile, "given_name"),
                ["UserNameLast"] = Str(u?.Profile, "family_name"),
                ["EmailAddress"] = u?.Email ?? a.Email,
                ["IsExplicit"] = a.NodeId == nodeId,
                ["RoleAssignmentID"] = a.Id,
                ["UserID"] = a.UserId,
                ["RoleID"] = RoleId(kind, a.LevelId),
                ["CreateDate"] = a.CreateDate,
                ["WorkspaceID"] = workspaceId,
                ["NodeID"] = a.NodeId,
                ["workspaceRoleID"] = RoleId("workspaces", a.LevelId),
                ["ImageId"] = Str(u?.Profile, "imageId"),
                ["Image"] = u?.Profile["image"]?.DeepClone(),
                ["BackgroundColor"] = Str(u?.Profile, "backgroundColor") ?? ""
            };
        }

        public (JsonArray members, JsonArray pending) Members(string kind, JsonObject node)
        {
            var members = new List<(int, JsonObject)>();
            var pending = new JsonArray();
            string nodeId = Str(node, "id");
            string workspaceId = WorkspaceIdOf(kind, node);
            foreach (var (k, n) in Chain(kind, node))
            {
                string id = Str(n, "id");
                foreach (var a in Assignments.Where(a => a.NodeId == id))
                {
                    if (a.Pending)
                    {
                        if (id == nodeId) pending.Add(MemberJson(a, kind, nodeId, workspaceId));
                    }
                    else if (id == nodeId || Passes(a.LevelId))
                    {
                        members.Add((Rank(a.LevelId), MemberJson(a, kind, nodeId, workspaceId)));
                    }
                }
            }
            var array = new JsonArray();
            foreach (var m in members.OrderBy(m => m.Item1)) array.Add(m.Item2);
            return (array, pending);
        }

        /// <summary>A node as the entity bag carries it: what was stored, plus the fields the server keeps (members, workspace type, parents).</summary>
        public JsonObject Out(string kind, JsonObject node)
        {
            var o = node.DeepClone().AsObject();
            string workspaceId = WorkspaceIdOf(kind, node);
            var workspace = Get("workspaces", workspaceId);
            if (kind != "workspaces")
            {
                o["workspaceId"] = workspaceId;
                o["workspaceType"] = Str(workspace, "type");
                o["isSubscriptionActive"] = workspace?["isSubscriptionActive"]?.DeepClone() ?? false;
                if (kind != "rooms") o["type"] = TypeName(kind);
                var (pk, p) = Parent(kind, node);
                bool nested = p != null && pk != "workspaces";
                o["parentNodeId"] = nested ? Str(p, "id") : null;
                o["parentNodeTypeId"] = nested ? NodeTypeId(TypeName(pk)) : null;
            }
            if (kind == "workspaces" || kind == "folders" || kind == "projects" || kind == "floors")
            {
                var (members, pending) = Members(kind, node);
                o["members"] = members;
                o["pendingMembers"] = pending;
            }
            if (o["image"] is JsonObject image && image["fileDupes"] == null)
            {
                image["fileDupes"] = new JsonArray();
            }
            if (kind == "floorPlans" && o["otherImages"] == null)
            {
                o["otherImages"] = new JsonArray();
            }
            if (kind == "floors")
            {
                var plans = new JsonArray();
                foreach (var fp in Nodes["floorPlans"].Values.Where(fp => Str(fp, "floorId") == Str(node, "id")))
                {
                    plans.Add(Out("floorPlans", fp));
                }
                o["FloorPlans"] = plans;
            }
            return o;
        }

        public JsonObject Bag(params (string kind, IEnumerable<JsonObject> nodes)[] lists)
        {
            var bag = new JsonObject();
            foreach (var (kind, nodes) in lists)
            {
                var array = bag[kind] as JsonArray ?? new JsonArray();
                foreach (var n in nodes) array.Add(Out(kind, n));
                bag[kind] = array;
            }
            return bag;
        }

        // ---- files ----

        public JsonObject SaveImage(byte[] bytes, string purpose, string baseUrl)
        {
            string type = bytes.Length > 3 && bytes[0] == 0x89 && bytes[1] == 0x50 ? "image/png"
                : bytes.Length > 2 && bytes[0] == 0xFF && bytes[1] == 0xD8 ? "image/jpeg" : "application/octet-stream";
            string id = NewId();
            Files[id] = new StoredFile { Bytes = bytes, ContentType = type };
            var dupes = new JsonArray();
            foreach (var size in new[] { "small", "medium", "large" })
            {
                string dupeId = NewId();
                Files[dupeId] = Files[id];
                dupes.Add(new JsonObject { ["id"] = dupeId, ["url"] = baseUrl + "/files/" + dupeId, ["purpose"] = size });
            }
            return new JsonObject { ["id"] = id, ["url"] = baseUrl + "/files/" + id, ["purpose"] = purpose, ["fileDupes"] = dupes };
        }

        // ---- plain records (products, layers, tasks, run types ...) ----

        public Dictionary<string, JsonObject> Rec(string collection)
        {
            if (!Records.TryGetValue(collection, out var d))
            {
                Records[collection] = d = new Dictionary<string, JsonObject>();
            }
            return d;
        }
    }
}
