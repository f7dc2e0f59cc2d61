/*
 * The tests exercise the core's static state directly. The constructor gives each test a new data
 * folder, loads a small node-type and role table into RoleData, and resets the UserData statics;
 * Dispose then resets the engine loop. Entity bags are read as JSON through BaseModel into
 * NodeModels. Local edits go through NodeTaskScheduler into drained create, patch and delete
 * batches. Scene walls built as GameObjects feed RoomsUtils and RoomsModule. Private members of
 * RoomsFactory, EstimateMaterials and WallTracing are reached by reflection. Within each test,
 * nodes are added to UserData before they are scheduled, and metadata is loaded before any role or
 * estimate query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Bubbles_ME;
using Estimates;
using Newtonsoft.Json;
using RestIntegration;
using RestIntegration.Metadata;
using RestService;
using UnityEngine;
using Xunit;
using static Bubbles_ME.RoomsUtils;
using static DraraVel.Network.NetUtility;
using NodeMember = BubblesPermissions.NodeMember;

namespace Program.Tests
{
    /// <summary>
    /// The app's core (BubblesME) through its own code: the entity bag, sync batches, roles, rooms,
    /// estimates, the user record, cookies and endpoint templates.
    /// </summary>
    public class CoreTests : IDisposable
    {
        /// <summary>
        /// These three role-level ids replace the OWN, EDT and VWR placeholders in the metadata
        /// JSON, so every role's roleLevelId points at a real RoleLevel entry.
        /// </summary>
        const string Owner = "8b738728-d1fb-4bc8-b188-9b70cc130f15", Editor = "96ef4ac4-f934-4874-9959-d2999bc4e22a", Viewer = "e9bd7886-2dc8-4479-8853-18a20dcbd4fe";

        public CoreTests()
        {
            // Runs before anything is stored, so each test starts from an empty data folder,
            // including the user record that SetUserRecord writes.
            Host.NewDataFolder();
            // Lower RoleLevel ranks rank higher: Owner 0, Editor 2, Viewer 4. The move results in
            // the tests fit reading parentNodePermissionINT as a mask of 1 <<
            // parentNodeTypeBitPosition. Project's 6 = 2 | 4 covers workspace (1 << 1) and folder
            // (1 << 2), but not project (1 << 3 = 8). Folder's 2 covers only workspace, and
            // workspace has no mask at all.
            RoleData.Init(JsonConvert.DeserializeObject<MetadataTable>("""
                {"NodeType":{"nw":{"name":"Workspace","parentNodeTypeBitPosition":1},"nf":{"name":"Folder","parentNodeTypeBitPosition":2,"parentNodePermissionINT":2},
                  "np":{"name":"Project","parentNodeTypeBitPosition":3,"parentNodePermissionINT":6}},
                 "RoleLevel":{"OWN":{"name":"Owner","rank":0},"EDT":{"name":"Editor","rank":2},"VWR":{"name":"Viewer","rank":4}},
                 "Role":{"wo":{"nodeTypeId":"nw","roleLevelId":"OWN","permissionINT":2047},"wv":{"nodeTypeId":"nw","roleLevelId":"VWR","permissionINT":8},
                  "pe":{"nodeTypeId":"np","roleLevelId":"EDT","permissionINT":1028},"po":{"nodeTypeId":"np","roleLevelId":"OWN","permissionINT":2047}}}
                """.Replace("OWN", Owner).Replace("EDT", Editor).Replace("VWR", Viewer)));
            // u1 is the signed-in user whose memberships decide Owner in the bag tests. The other
            // statics are cleared so nodes, workspaces and the pro flag from one test never reach
            // the next.
            UserData.User = new UserEntity { id = "u1" };
            UserData.UINodes = null;
            UserData.MENodes = new Dictionary<NodeType, Dictionary<string, NodeModel>>();
            UserData.WorkspaceUuIds = new List<string>();
            UserData.DeleteAssets = new List<NodeModel>();
            UserData.CurrentWorkspaceNode = null;
            UserData.HasProWorkspace = false;
        }

        /// <summary>
        /// xUnit builds a new CoreTests for every test and disposes it afterwards, so the engine
        /// loop is reset between every pair of tests.
        /// </summary>
        public void Dispose() => EngineLoop.Reset();

        /// <summary>
        /// A byte array is encoded as it is; any other object is first serialised to JSON and
        /// UTF-8. That is how attributesString and the packed Vector3 position are written into the
        /// bag.
        /// </summary>
        static string B64(object o) => Convert.ToBase64String(o as byte[] ?? System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(o)));

        /// <summary>
        /// Parses with the app's default JSON settings into a BaseModel, then flattens it into
        /// NodeModels in the order workspaces, folders, projects, floors, rooms, assets.
        /// </summary>
        static Task<List<NodeModel>> Read(string bag) => JsonConvert.DeserializeObject<BaseModel>(bag, JSONHelper.GetDefaultJSONSetting).GetNodeModelsAsync();

        /// <summary>
        /// Checks that each entity's parent comes from its most specific id field. The project has
        /// both workspaceId and folderId, and its parent is the folder. Owner is true only where u1
        /// holds an owner-level role on that node.
        /// </summary>
        [Fact]
        public async Task EntityBagBecomesNodeModelsWithParentsOwnersAndRoomLinks()
        {
            // The attributes object is base64 JSON. Its strings must parse into the
            // ProjectProperty and ProjectPurpose enums.
            var attrs = B64(new { projectProperty = "Commercial", projectPurpose = "Remodel", isSample = true });
            // The position travels as base64 of PacketSerializer bytes and has to come back as
            // exactly (1, 2, 3).
            var pos = B64(PacketSerializer.SerializeData(new Vector3(1, 2, 3)));
            // The floor's lineZJson is URL-encoded; the floor's assertion below expects it decoded
            // to {"walls":[]}.
            var models = await Read($$"""
                {"workspaces":[{"id":"w1","type":"Personal","members":[{"UserID":"u1","RoleID":"wo"}]}],
                 "folders":[{"id":"f1","workspaceId":"w1","members":[{"UserID":"u9","RoleID":"wv"}]}],
                 "projects":[{"id":"p1","workspaceId":"w1","folderId":"f1","attributesString":"{{attrs}}","members":[{"UserID":"u2","RoleID":"pe"},{"UserID":"u1","RoleID":"po"}]}],
                 "floors":[{"id":"fl1","parentProjectId":"p1","scaleFactor":2,"lineZJson":"%7B%22walls%22%3A%5B%5D%7D"}],
                 "rooms":[{"id":"r1","floorId":"fl1","name":"Kitchen","budget":"12","type":"Kitchen","assets":["a1"],"smartIcons":["s1"]}],
                 "assets":[{"id":"a1","floorId":"fl1","name":"Chair","position":"{{pos}}"}]}
                """);
            Assert.Equal(new[] { "w1", "f1", "p1", "fl1", "r1", "a1" }, models.Select(m => m.UuId));
            var (w, f, p, fl, r, a) = (models[0], models[1], models[2], models[3], models[4], models[5]);
            Assert.True(w.Owner);
            Assert.Equal(("nw", NodeType.Workspace), (w.typeId, w.Type));
            // The folder's only member is u9, so it is not owned by u1, and its typeId is the
            // folder's nf key from the metadata.
            Assert.Equal((NodeType.Workspace, "w1", false, "nf"), (f.ParentType, f.ParentUuId, f.Owner, f.typeId));
            // The project is owned because u1's po membership counts, even though it is listed
            // after u2's editor membership.
            Assert.Equal((NodeType.Folder, "f1", true), (p.ParentType, p.ParentUuId, p.Owner));
            Assert.Equal((ProjectProperty.Commercial, ProjectPurpose.Remodel, true), (p.ProjectProperty, p.ProjectPurpose, p.IsSample));
            Assert.Equal((NodeType.Project, "p1", "{\"walls\":[]}", 2f), (fl.ParentType, fl.ParentUuId, fl.lineZJson, fl.MEScaleFactor));
            // The string budget "12" becomes the number 12, and the type string becomes
            // RoomsFactory.RoomType.Kitchen.
            Assert.Equal((NodeType.Room, NodeType.Floor, "fl1", "Kitchen", 12, RoomsFactory.RoomType.Kitchen), (r.Type, r.ParentType, r.ParentUuId, r.Title, r.Budget, r.roomType));
            // The room's assets and smartIcons lists merge into one map from id to NodeType.
            Assert.Equal(new Dictionary<string, NodeType> { { "a1", NodeType.Asset }, { "s1", NodeType.SmartIcon } }, r.ConnectedAssets);
            Assert.Equal((NodeType.Floor, "fl1", "Chair"), (a.ParentType, a.ParentUuId, a.capiName));
            Assert.Equal(new Vector3(1, 2, 3), a.Position.ToVector3());
        }

        /// <summary>
        /// A pro workspace with no subscriptionId is dropped even when u1 owns it. A subscribed one
        /// is kept, but only an owned one sets HasProWorkspace.
        /// </summary>
        [Fact]
        public async Task ProWorkspaceWithoutSubscriptionIsDropped_OnlyAnOwnedProOneMarksPro()
        {
            var models = await Read("""
                {"workspaces":[{"id":"free","type":"Pro","members":[{"UserID":"u1","RoleID":"wo"}]},
                 {"id":"shared","type":"Pro","subscriptionId":"s1","members":[{"UserID":"u1","RoleID":"wv"}]}]}
                """);
            // Only shared is left; u1 is merely a viewer there, so the pro flag stays false.
            Assert.Equal(new[] { "shared" }, models.Select(m => m.UuId));
            Assert.False(models[0].Owner);
            Assert.False(UserData.HasProWorkspace);

            // u1's owner membership is the second member of this workspace, so the owner check
            // looks past the first entry.
            models = await Read("""{"workspaces":[{"id":"paid","type":"Pro","subscriptionId":"s2","members":[{"UserID":"u2","RoleID":"wo"},{"UserID":"u1","RoleID":"wo"}]}]}""");
            Assert.True(models.Single().Owner);
            Assert.True(UserData.HasProWorkspace);
        }

        /// <summary>
        /// A local node is scheduled for creation and a loaded node for patching. The batch getters
        /// return node ids grouped by NodeType and empty the queue they read.
        /// </summary>
        [Fact]
        public async Task LocalEditsBecomeCreatePatchAndDeleteBatches()
        {
            // CreateLocalNode gives the node a fresh UuId and links it to floor fl1; that link is
            // why FloorUUID shows up among its patch fields.
            var created = NodeFactory.CreateLocalNode(NodeType.Asset, "Chair", "fl1", NodeType.Floor);
            var edited = new NodeModel { Type = NodeType.Asset, UuId = "a2", Title = "Lamp" };
            UserData.AddNode(created);
            UserData.AddNode(edited);
            NodeTaskScheduler.UpdatePendingNodeTasks(created);
            NodeTaskScheduler.UpdatePendingNodeTasks(edited);

            Assert.Equal(new[] { RequestType.CreateEntity }, created.PendingTasks);
            // UUID is the last patch field of a created node.
            Assert.Equal(NodeField.UUID, created.PatchFields.Last());
            Assert.Contains(NodeField.FloorUUID, created.PatchFields);
            Assert.Equal(new[] { RequestType.PatchEntity }, edited.PendingTasks);
            Assert.Contains(NodeField.Position, edited.PatchFields);
            Assert.True(edited.IsPatch);
            Assert.Equal(new[] { created.UuId }, (await UserData.GetCreateBatch()).nodesToBatch[NodeType.Asset]);
            Assert.Equal(new[] { "a2" }, (await UserData.GetPatchBatch()).nodesToBatch[NodeType.Asset]);

            // IsDelete has to be set and the node removed from UserData before rescheduling; only
            // then is the pending task replaced by DeleteEntity.
            edited.IsDelete = true;
            UserData.RemoveNode(edited);
            NodeTaskScheduler.UpdatePendingNodeTasks(edited);
            Assert.Equal(new[] { RequestType.DeleteEntity }, edited.PendingTasks);
            Assert.Equal(new[] { "a2" }, (await UserData.GetDeleteBatch()).nodesToBatch[NodeType.Asset]);
            // A second read of the delete batch is empty because the first read drained it. The
            // patch batch was drained earlier, and the delete adds nothing to it.
            Assert.Empty((await UserData.GetDeleteBatch()).nodesToBatch);
            Assert.Empty((await UserData.GetPatchBatch()).nodesToBatch);
        }

        /// <summary>
        /// The icon's parent asset is local and not yet created on the server. Scheduling the icon
        /// therefore records a dependency on the asset's id.
        /// </summary>
        [Fact]
        public void ANodeUnderALocalParentWaitsForItsCreation()
        {
            var asset = NodeFactory.CreateLocalNode(NodeType.Asset, "Chair", "fl1", NodeType.Floor);
            var icon = NodeFactory.CreateLocalNode(NodeType.SmartIcon, "Note", asset.UuId, NodeType.Asset);
            UserData.AddNode(asset);
            UserData.AddNode(icon);
            NodeTaskScheduler.UpdatePendingNodeTasks(icon);
            Assert.Equal(NodeType.Asset, icon.Dependencies[asset.UuId]);
            Assert.Equal(asset.UuId, icon.assetId);
        }

        [Fact]
        public void RolesGrantAnyOfTheRequestedPermissions()
        {
            // IsPermitted is an any-of check. pe's mask passes with DELETE_NODE or MOVE_NODE, but
            // not with DELETE_NODE or CHAT_NODE.
            Assert.True(RoleData.IsPermitted("pe", Permissions.DELETE_NODE, Permissions.MOVE_NODE));
            Assert.False(RoleData.IsPermitted("pe", Permissions.DELETE_NODE, Permissions.CHAT_NODE));
            Assert.True(RoleData.IsPermitted("wv", Permissions.CHAT_NODE));
            // An empty role id grants nothing, and so does a call that names no permissions.
            Assert.False(RoleData.IsPermitted("", Permissions.CHAT_NODE));
            Assert.False(RoleData.IsPermitted("wo"));
            // The table defines no folder roles, so looking one up by level returns null. A null
            // role id has the display name None.
            Assert.Null(RoleData.GetRoleIdByName("Folder", RoleData.eRoleLevel.Owner));
            Assert.Equal(("Editor", "None"), (RoleData.GetRoleLevelDisplayName("pe"), RoleData.GetRoleLevelDisplayName(null)));
        }

        [Fact]
        public void RanksPickTheHighestMembership_MovesFollowParentBits()
        {
            // A role's rank is its level's rank; a role id not in the table ranks int.MaxValue,
            // below every real role.
            Assert.Equal((0, 2, int.MaxValue), (RoleData.GetRoleRank("po"), RoleData.GetRoleRank("pe"), RoleData.GetRoleRank("gone")));
            // UserID is filled with the role id only so that every member has one.
            NodeMember M(string mail, string role, bool expl) => new NodeMember { EmailAddress = mail, RoleID = role, IsExplicit = expl, UserID = role };
            var members = new[] { M("a@x", "wv", true), M("b@x", "wo", true), M("a@x", "pe", false), M("a@x", "wo", false), M("a@x", "po", true) };
            // a@x holds wv (rank 4), pe (2), wo (0) and po (0). The two rank-0 roles tie, and the
            // expected pick is po, the explicit one of the pair.
            Assert.Equal("po", RoleData.FindHighestRankingRole("a@x", members).RoleID);
            Assert.Null(RoleData.FindHighestRankingRole("c@x", members));
            Assert.Equal("wo", RoleData.GetOwnerMembership(members).RoleID);

            // A move is allowed only under a parent type that the moved type's mask includes; the
            // table's comment shows the bit arithmetic.
            Assert.True(RoleData.IsMovePermitted("np", "nf"));
            Assert.True(RoleData.IsMovePermitted("np", "nw"));
            Assert.False(RoleData.IsMovePermitted("np", "np"));
            Assert.False(RoleData.IsMovePermitted("nw", "nf"));
            Assert.False(RoleData.IsMovePermitted("nf", ""));
        }

        /// <summary>
        /// The record keeps id, CurrentWorkspaceUuId, FTUX and isInitialized. given_name reads back
        /// null, and FTUXME keeps its default false.
        /// </summary>
        [Fact]
        public void UserRecordIsWrittenToPrefsAndReadBack()
        {
            UserData.User = new UserEntity { id = "u7", CurrentWorkspaceUuId = "w9", FTUX = true, isInitialized = true, given_name = "Ann" };
            UserData.SetUserRecord();
            UserData.User = new UserEntity();
            var user = UserData.GetUserRecord();
            Assert.Equal(("u7", "w9", true, false, true, null), (user.id, user.CurrentWorkspaceUuId, user.FTUX, user.FTUXME, user.isInitialized, user.given_name));

            // When the current user has an id, GetUserRecord returns that user. It does not copy
            // the stored w9 workspace onto it.
            UserData.User = new UserEntity { id = "signed-in" };
            Assert.Equal(("signed-in", null), (UserData.GetUserRecord().id, UserData.User.CurrentWorkspaceUuId));
        }

        [Fact]
        public void SetCookieHeadersAreParsedAndTheEndpointsCookiesPicked()
        {
            // Cookies are split on commas, but the comma inside the expires date does not start a
            // new cookie. Attributes follow each cookie after semicolons.
            CAPI.StoreCookieData("accessToken=abc123; path=/; expires=Wed, 21 Oct 2037 07:28:00 GMT; secure; httponly, refreshToken=r9; path=/auth, empty=; path=/");
            var access = CAPI.GetCookie("accessToken");
            Assert.Equal(("abc123", "/", 2037, true, true), (access.Value, access.Path, access.Expires.Year, access.Secure, access.HttpOnly));
            Assert.Equal(("r9", "/auth", false), (CAPI.GetCookie("refreshToken").Value, CAPI.GetCookie("refreshToken").Path, CAPI.GetCookie("refreshToken").Secure));
            // A cookie with an empty value is not stored.
            Assert.Null(CAPI.GetCookie("empty"));
            // Storing the same name again replaces its value.
            CAPI.StoreCookieData("accessToken=def456; path=/");
            // Only names that hold a stored cookie appear in the result; missing is skipped.
            Assert.Equal(new Dictionary<string, string> { { "accessToken", "def456" } }, CAPI.GetEndpointCookies(new List<string> { "accessToken", "missing" }, "u1"));
        }

        /// <summary>
        /// Single braces take plain keys from the map, with user_uuid filled from the user
        /// argument. Double braces take keys that themselves contain braces.
        /// </summary>
        [Fact]
        public void EndpointTemplatesTakePlainKeysInBracesAndBracedKeysInDoubleBraces()
        {
            // GetClientInfo reads BuildData.Instance, so an instance must exist before a request
            // is built.
            BuildData.Instance = ScriptableObject.CreateInstance<BuildData>();
            var ep = new JSONEndPoint { Name = "GET - CAPIGetObject", Endpoint = "/workspaces/{workspace_uuid}/{object_type}s/{object_uuid}?user={user_uuid}" };
            // {object_type}s with floor gives floors, because the s after the closing brace is
            // plain text.
            var req = ep.BuildWebRequest(RestService.Method.GET, "u1", new Dictionary<string, string> { { "workspace_uuid", "w1" }, { "object_type", "floor" }, { "object_uuid", "f1" } }, BuildData.GetClientInfo);
            Assert.Equal("/workspaces/w1/floors/f1?user=u1", req.EndpointURLData.PathAndQuery);

            ep = new JSONEndPoint { Name = "DELETE - CAPIDeleteAsset", Endpoint = "/workspaces/{{WorkspaceID}}/floors/{{FloorID}}/assets/{{AssetID}}/{user_uuid}" };
            // The user is empty and FloorID has no entry, so those slots keep their template text.
            req = ep.BuildWebRequest(RestService.Method.DELETE, "", new Dictionary<string, string> { { "{WorkspaceID}", "w1" }, { "{AssetID}", "a1" } }, BuildData.GetClientInfo);
            // The leftover braces are percent-encoded by Uri, so the path is unescaped before
            // comparing.
            Assert.Equal("/workspaces/w1/floors/{{FloorID}}/assets/a1/{user_uuid}", Uri.UnescapeDataString(req.EndpointURLData.AbsolutePath));
        }

        /// <summary>
        /// Builds a wall from (x1, z1) to (x2, z2) the way scene walls are laid out: centred at the
        /// midpoint, 2.4 high and 0.1 thick. Its length is the X scale, and its yaw is the negated
        /// atan2 angle. For example, Wall(0, 0, 4, 0) sits at (2, 1.2, 0) with no rotation and an X
        /// scale of 4.
        /// </summary>
        static void Wall(float x1, float z1, float x2, float z2)
        {
            var go = new GameObject("Wall");
            go.transform.localPosition = new Vector3((x1 + x2) / 2, 1.2f, (z1 + z2) / 2);
            go.transform.localRotation = Quaternion.Euler(0, -Mathf.Atan2(z2 - z1, x2 - x1) * Mathf.Rad2Deg, 0);
            go.transform.localScale = new Vector3(Vector2.Distance(new Vector2(x1, z1), new Vector2(x2, z2)), 2.4f, 0.1f);
            go.AddComponent<NodeSync>().Node = new NodeModel { Type = NodeType.Wall, UuId = Guid.NewGuid().ToString() };
            go.AddComponent<BaseWallController>().Init(null, "", "Wall", false);
        }

        /// <summary>
        /// Builds a 4 by 3 outline with a divider at x = 2, two short walls on its left half, and
        /// one start corner slightly off at (0.02, 0.03).
        /// </summary>
        [Fact]
        public async Task SceneWallsJoinAtCornersAndSplitWhereTheyCross_ClosedRoomsHaveTheirArea()
        {
            Wall(0, 0, 4, 0);
            Wall(0, 3, 4, 3);
            // This wall starts a few centimetres from the corner (0, 0) and must still join it, or
            // the left rooms would not close.
            Wall(0.02f, 0.03f, 0, 3);
            Wall(4, 0, 4, 3);
            // The divider runs 0.5 past the outline at both ends, so it is split where it crosses
            // the top and bottom walls.
            Wall(2, -0.5f, 2, 3.5f);
            Wall(0, 1, 2, 1);
            Wall(0, 2, 2, 2);
            var (walls, ends) = await RoomsUtils.GenerateWallEndsAsync();
            // Ends: the four corners, the two crossings at x = 2, the divider's two overhanging
            // tips and the four ends of the short walls, which makes 12. Pieces: bottom 2, top 2,
            // left 3, right 1, divider 5, short walls 1 each, which makes 15.
            Assert.Equal((15, 12), (walls.Count, ends.Count));
            var rooms = RoomsModule.GetClosedSpaces(ref ends);
            // The left half is cut into three 2 by 1 rooms, each with centroid x near 1 and an
            // area of 2 m². The right half is one 2 by 3 room with centroid x near 3 and an area
            // of 6 m².
            Assert.Equal(new[] { (1f, 2f), (1f, 2f), (1f, 2f), (3f, 6f) }, rooms.Select(r => ((float)Math.Round(r.GetRoomCentroid().x), (float)Math.Round(r.GetRoomAreaInMeters(), 1))).OrderBy(x => x));
            var large = rooms.Single(r => r.GetRoomAreaInMeters() > 5);
            large.UpdateBorderWalls(walls);
            Assert.Equal(4, large.BorderWalls.Count);
        }

        /// <summary>
        /// Quantity = (room_area + waste) / coverage, where waste is 20 and coverage is the
        /// unitValue of the room's paint option. A room with no estimate_config uses the
        /// attribute's default, thin.
        /// </summary>
        [Fact]
        public async Task RoomQuantitiesComeFromTheChosenOptionsFormula()
        {
            EstimateData.Init(JsonConvert.DeserializeObject<MetadataTable>("""
                {"SettingsMode":[{"id":"7bdaa990-b65c-4b02-bfd1-79db245b2f44"}],
                 "SettingsModeAttribute":[{"id":"paint","parentIds":["7bdaa990-b65c-4b02-bfd1-79db245b2f44"],"defaultId":"thin"}],
                 "SettingsModeAttributeOption":[{"id":"thin","parentIds":["paint"],"formulaId":"gal","unitValue":2},{"id":"thick","parentIds":["paint"],"formulaId":"gal","unitValue":5}],
                 "MaterialEstimationFormulas":[{"id":"gal","formulas":["room_area + waste","/","coverage"],"variablesCategoryIds":{"coverage":"paint"},"constants":{"waste":20}}],
                 "SummaryMode":[],"SummaryModeAttributeSettingGroup":[],"SummaryModeAttributeSettingItem":[],"SummaryModeCategoryAttributes":[],"SummaryModeAttributeSettingGroupSKUs":[]}
                """));
            NodeModel AddRoom(string id, float w, float d, string attrs)
            {
                // Four corners listed in order, so the room's area is simply w × d.
                var ends = new[] { (0f, 0f), (w, 0f), (w, d), (0f, d) }.Select(p => new WallEnd { Position3D = new Vector3(p.Item1, 0, p.Item2) }).ToList();
                var node = new NodeModel { Type = NodeType.Room, UuId = id, attributesString = attrs, RoomData = new Room { BorderWallEnds = ends, BorderWalls = new List<string>() } };
                UserData.AddNode(node);
                return node;
            }
            var small = AddRoom("r1", 3, 4, null).RoomData.GetRoomAreaInFt();
            var large = AddRoom("r2", 5, 6, """{"estimate_config":{"paint":"thick"}}""").RoomData.GetRoomAreaInFt();
            // 3 m × 4 m = 12 m², and 12 × 10.7639 gives about 129.17 ft².
            Assert.Equal(129.17f, small, 0.01f);

            // The rooms are already up to date; a fresh RoomsFactory would recompute them from scene walls.
            typeof(RoomsFactory).GetField("WallsMoved", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(new GameObject().AddComponent<RoomsFactory>(), false);
            var estimate = new GameObject().AddComponent<EstimateMaterials>();
            var quantity = typeof(EstimateMaterials).GetMethod("CalculateAllCategoryQuantities", BindingFlags.NonPublic | BindingFlags.Instance);
            // Each option counts only the rooms that chose it. thin takes r1 alone: (129.17 + 20)
            // / 2 ≈ 74.58.
            Assert.Equal((small + 20) / 2, await (Task<float>)quantity.Invoke(estimate, new object[] { EstimateData.GetOptionData("thin") }), 0.01f);
            // thick takes only r2: 30 m² is about 322.92 ft², and (322.92 + 20) / 5 ≈ 68.58.
            Assert.Equal((large + 20) / 5, await (Task<float>)quantity.Invoke(estimate, new object[] { EstimateData.GetOptionData("thick") }), 0.01f);
        }

        /// <summary>
        /// Poles a (0,0), b (4,0) and c (2,0); the wall a–b is split at c. Then d and f2, both
        /// within a few centimetres of c, are merged into c.
        /// </summary>
        [Fact]
        public void WallTracingSplitsAWallAtAPole_MergingAPoleMovesItsWallsOrDropsDuplicates()
        {
            var floor = new NodeModel { Type = NodeType.Floor, UuId = "fl1", MEScaleFactor = 1 };
            UserData.AddNode(floor);
            UserData.CurrentFloorNode = floor;
            // Edits stay local: nodes are not synced while a floor edit starts.
            new GameObject().AddComponent<FloorManager>().OnFloorEditInit = true;
            new GameObject().AddComponent<TouchManager>().Two_D = false;
            // The wall-tracing component works against the floor and scene objects set up just
            // above it.
            var tracing = new GameObject().AddComponent<WallTracing>();
            // The scene sets these prefab fields.
            var (prefab, parent) = (new GameObject("Prefab"), new GameObject("Parent"));
            // One prefab serves as both pole and wall model, so every instantiated wall or pole
            // carries a NodeSync.
            prefab.AddComponent<NodeSync>();
            foreach (var (field, value) in new[] { ("PoleModel", prefab), ("WallModel", prefab), ("PolesParent", parent), ("WallsParent", parent) })
                typeof(WallTracing).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(tracing, value);
            NodeModel Node(NodeType t, float x = 0, float z = 0)
            {
                var n = NodeFactory.CreateLocalNode(t, t.ToString(), "fl1", NodeType.Floor);
                (n.Position, n.WallHeight) = (new Point3(x, 0, z), 2.4f);
                return n;
            }
            NodeModel Drawn(NodeModel from, NodeModel to) { var w = Node(NodeType.Wall); tracing.AddWallWithData(w, from, to); return w; }
            // ConnectedWallsandPoles maps each wall id to the pole at its other end, so sorted
            // values list a pole's neighbours.
            string[] Links(NodeModel pole) => pole.ConnectedWallsandPoles.Values.OrderBy(v => v).ToArray();

            var (a, b, c) = (Node(NodeType.Pole, 0, 0), Node(NodeType.Pole, 4, 0), Node(NodeType.Pole, 2, 0));
            var ab = Drawn(a, b);
            tracing.StartNewPole(c);
            tracing.SplitWall(ab, c);
            Assert.Equal(new[] { c.UuId }, Links(a));
            Assert.Equal(new[] { a.UuId, b.UuId }.OrderBy(v => v), Links(c));
            // The split removes a–b and replaces it with a–c and c–b.
            Assert.Null(UserData.GetNode(NodeType.Wall, ab.UuId));
            var ac = UserData.GetNode(NodeType.Wall, a.ConnectedWallsandPoles.Keys.Single());
            // The new wall a–c is 2 long along its local Z and centred at x = 1.
            Assert.Equal(2f, ac.NodeSync.transform.localScale.z, 0.001f);
            Assert.Equal(1f, ac.NodeSync.transform.position.x, 0.001f);

            var (d, e, f2) = (Node(NodeType.Pole, 2, 0.02f), Node(NodeType.Pole, 2, 3), Node(NodeType.Pole, 2, 0.01f));
            var de = Drawn(d, e);
            var fa = Drawn(f2, a);
            // Close poles are found through physics overlaps (no hits in this build), so the merge is called directly.
            var merge = typeof(WallTracing).GetMethod("MergePoles", BindingFlags.NonPublic | BindingFlags.Instance);
            // After merging d into c, wall d–e starts at c and d is removed.
            merge.Invoke(tracing, new object[] { c, d, false });
            // Merging f2 into c would turn f2–a into a second c–a, duplicating the existing wall,
            // so that wall is dropped and a still links only to c.
            merge.Invoke(tracing, new object[] { c, f2, false });
            Assert.Equal((c.UuId, e.UuId), (de.StartPole, de.EndPole));
            Assert.Equal(new[] { a.UuId, b.UuId, e.UuId }.OrderBy(v => v), Links(c));
            Assert.Equal(c.UuId, e.ConnectedWallsandPoles[de.UuId]);
            Assert.Null(UserData.GetNode(NodeType.Wall, fa.UuId));
            Assert.Equal(new[] { c.UuId }, Links(a));
            Assert.Null(UserData.GetNode(NodeType.Pole, d.UuId));
        }
    }
}
