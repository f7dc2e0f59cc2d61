// Local replacement of the app's backend server (CAPI): workspaces, members, folders, projects, floors, floor plans, editor nodes, images and wall detection.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using StbImageSharp;
using static Capi.CapiServer;

namespace Capi
{
    public static partial class Routes
    {
        static void MapNodes(Table t)
        {
            t.Map("GET - CAPIGetUsersWorkspaces", "GET", "/users/{user_uuid}/workspaces", Workspaces);
            t.Map("GET - CAPIGetWorkspaceList", "GET", "/workspaces", Workspaces);
            t.Map("GET - CAPIGetWorkspace", "GET", "/workspaces/{object_uuid}", c => One(c, "workspaces", c.R("object_uuid")));
            t.Map("PATCH - CAPIPatchWorkspace", "PATCH", "/workspaces/{workspace_uuid}", c => Patch(c, "workspaces", c.R("workspace_uuid")));

            t.Map("GET - CAPIGetNodeRoles", "GET", "/nodes/{{nodeId}}/members", NodeMembers);
            t.Map("POST - CAPIInviteUserNode", "POST", "/role-assignments", Invite);
            t.Map("PATCH - CAPIChangeRoleAssignment", "PATCH", "/role-assignments/{{assignmentId}}", c => ChangeRole(c, c.R("assignmentId"), false));
            t.Map("PATCH - CAPIChangeRoleAssignmentPending", "PATCH", "/nodes/{{nodeId}}/pending-role-assignments", c => ChangeRole(c, c.B("id"), true));
            t.Map("DELETE - CAPIDeleteRoleAssignment", "DELETE", "/role-assignments/{{assignmentId}}", c => DeleteRole(c, c.R("assignmentId"), false));
            t.Map("DELETE - CAPIDeleteRoleAssignmentPending", "DELETE", "/pending-role-assignments/{{pendingRoleAssignmentId}}", c => DeleteRole(c, c.R("pendingRoleAssignmentId"), true));
            t.Map("POST - CAPIChangeNodeOwner", "POST", "/nodes/change-owner", ChangeOwner);
            t.Map("GET - CAPIGetSharedWithMeGlobal", "GET", "/shared-with-me", SharedWithMe);

            t.Map("GET - CAPIGetRootNodes", "GET", "/workspaces/{{CAPI_WorkspaceID}}/root-nodes", c => RootNodes(c, c.R("CAPI_WorkspaceID")));
            t.Map("GET - CAPINavRootNodesUser", "GET", "/workspaces/{{CAPI_WorkspaceID}}/nav-root-nodes", c => RootNodes(c, c.R("CAPI_WorkspaceID")));
            t.Map("GET - CAPIGetFolderChildNodes", "GET", "/workspaces/{{CAPI_WorkspaceID}}/folders/{{CAPI_FolderID}}/children", c => NodeChildren(c, "folders", c.R("CAPI_FolderID")));
            t.Map("GET - CAPINodeСhildren", "GET", "/nodes/{{CAPI_NodeTypeID}}/{{CAPI_NodeID}}/children", c => NodeChildren(c, KindOfTypeId(c, c.R("CAPI_NodeTypeID")), c.R("CAPI_NodeID")));
            t.Map("GET - CAPIGetProjectFloors", "GET", "/projects/{{projectId}}/floors", ProjectFloors);
            t.Map("GET - CAPIGetNavigatorNodes", "GET", "/workspaces/{workspace_uuid}/navigator", Navigator);
            t.Map("GET - CAPIGetWorkspaceProjectsUser", "GET", "/workspaces/{{workspaceId}}/projects", WorkspaceProjects);
            t.Map("GET - CAPIGetObject", "GET", "/workspaces/{workspace_uuid}/objects/{object_type}/{object_uuid}", c => One(c, Store.KindOfTypeName(c.R("object_type")), c.R("object_uuid")));
            t.Map("GET - CAPIProjectById", "GET", "/projects/{project_uuid}", c => One(c, "projects", c.R("project_uuid")));
            t.Map("GET - CAPIFloorById", "GET", "/floors/{floor_uuid}", c => One(c, "floors", c.R("floor_uuid")));
            t.Map("POST - CAPIMoveNode", "POST", "/nodes/move", MoveNode);
            t.Map("POST - CAPINodeExistForUser", "POST", "/nodes/exists", NodeExists);
            t.Map("POST - CAPICreateCopy", "POST", "/nodes/copy", CopyNode, Auth.User, new[] { "nodeId", "nodeTypeId", "name" });

            t.Map("POST - CAPICreateFolder", "POST", "/workspaces/{{CAPI_WorkspaceID}}/folders", c => Create(c, "folders", c.Body));
            t.Map("PATCH - CAPIUpdateFolder", "PATCH", "/workspaces/{{CAPI_WorkspaceID}}/folders/{{CAPI_FolderID}}", c => Patch(c, "folders", c.R("CAPI_FolderID")));
            t.Map("DELETE - CAPIDeleteFolder", "DELETE", "/workspaces/{{CAPI_WorkspaceID}}/folders/{{CAPI_FolderID}}", c => Delete(c, "folders", c.R("CAPI_FolderID")));
            t.Map("POST - CAPICreateProject", "POST", "/workspaces/{{CAPI_WorkspaceID}}/projects", c => Create(c, "projects", c.Body));
            t.Map("PATCH - CAPIPatchProject", "PATCH", "/workspaces/{{CAPI_WorkspaceID}}/projects/{{CAPI_ProjectID}}", c => Patch(c, "projects", c.R("CAPI_ProjectID")));
            t.Map("DELETE - CAPIDeleteProject", "DELETE", "/workspaces/{{CAPI_WorkspaceID}}/projects/{{CAPI_ProjectID}}", c => Delete(c, "projects", c.R("CAPI_ProjectID")));
            t.Map("POST - CAPICreateFloor", "POST", "/workspaces/{{CAPI_WorkspaceID}}/floors", c => Create(c, "floors", c.Body));
            t.Map("PATCH - CAPIPatchFloor", "PATCH", "/workspaces/{{CAPI_WorkspaceID}}/floors/{{CAPI_FloorID}}", c => Patch(c, "floors", c.R("CAPI_FloorID")));
            t.Map("DELETE - CAPIDeleteFloor", "DELETE", "/workspaces/{{CAPI_WorkspaceID}}/floors/{{CAPI_FloorID}}", c => Delete(c, "floors", c.R("CAPI_FloorID")));
            t.Map("POST - CAPICreateFloorPlan", "POST", "/workspaces/{{CAPI_WorkspaceID}}/floors/{{CAPI_FloorID}}/floor-plans", c => { c.Body["floorId"] = c.R("CAPI_FloorID"); return Create(c, "floorPlans", c.Body); });
            t.Map("PATCH - CAPIPatchFloorPlan", "PATCH", "/workspaces/{{CAPI_WorkspaceID}}/floors/{{CAPI_FloorID}}/floor-plans/{{CAPI_FloorPlanID}}", c => Patch(c, "floorPlans", c.R("CAPI_FloorPlanID")));
            t.Map("DELETE - CAPIDeleteFloorPlan", "DELETE", "/workspaces/{{CAPI_WorkspaceID}}/floors/{{CAPI_FloorID}}/floor-plans/{{CAPI_FloorPlanID}}", c => Delete(c, "floorPlans", c.R("CAPI_FloorPlanID")));
            t.Map("GET - CAPIExportDesignBoard", "GET", "/workspaces/{workspace_uuid}/floors/{object_uuid}/design-board", DesignBoard);

            t.Map("GET - CAPIGetMENodes", "GET", "/workspaces/{workspace_uuid}/floors/{object_uuid}/descendants", MENodes);
            t.Map("BATCH - CAPIBatchCreate", "POST", "/workspaces/{workspace_uuid}/batch", BatchCreate);
            t.Map("BATCH - CAPIBatchPatch", "PATCH", "/workspaces/{workspace_uuid}/batch", BatchPatch);
            t.Map("BATCH - CAPIBatchDelete", "POST", "/workspaces/{workspace_uuid}/batch-delete", BatchDelete);
            t.Map("POST - CAPICreateAsset", "POST", "/workspaces/{{WorkspaceID}}/floors/{{FloorID}}/assets", c => { c.Body["floorId"] = c.R("FloorID"); return Create(c, "assets", c.Body); });
            t.Map("GET - CAPIGetAssets", "GET", "/workspaces/{{WorkspaceID}}/floors/{{FloorID}}/assets", Assets);
            t.Map("PATCH - CAPIPatchAsset", "PATCH", "/workspaces/{{WorkspaceID}}/floors/{{FloorID}}/assets/{{AssetID}}", c => Patch(c, "assets", c.R("AssetID")));
            t.Map("DELETE - CAPIDeleteAsset", "DELETE", "/workspaces/{{WorkspaceID}}/floors/{{FloorID}}/assets/{{AssetID}}", c => Delete(c, "assets", c.R("AssetID")));
            t.Map("POST - CAPICopyAssetProperties", "POST", "/assets/copy-properties", CopyAssetProperties);

            t.Map("POST - CAPIWorkspaceImage", "POST", "/workspaces/{workspace_uuid}/images/{object_type}/{object_uuid}", Upload);
            t.Map("POST - CAPIMEImage", "POST", "/workspaces/{workspace_uuid}/me-images/{object_type}/{object_uuid}", Upload);
            t.Map("POST - CAPINavigatorImage", "POST", "/workspaces/{workspace_uuid}/navigator-images/{object_type}/{object_uuid}", Upload);
            t.Map("POST - CAPIFloorPlanOtherImage", "POST", "/workspaces/{workspace_uuid}/floors/{floor_uuid}/other-images/{object_type}/{object_uuid}/{image_purpose}", UploadOther);
            t.Map("GET - CAPIWorkspaceImage", "GET", "/files/{workspace_image_uuid}", File, Auth.None);
            t.Map("POST - LineZ", "POST", "/linez/extrude", LineZ, Auth.None);
        }

        static readonly string[] Protected = { "id", "workspaceId", "members", "Members", "pendingMembers", "image", "imageId", "workspaceType", "isSubscriptionActive", "subscriptionId", "ownerId", "parentNodeId", "parentNodeTypeId", "FloorPlans", "otherImages" };

        static string KindOfTypeId(Ctx c, string nodeTypeId) => Store.KindOfTypeName(c.S.TypeNameOfId(nodeTypeId));

        static JsonObject Visible(Ctx c, string kind, string id)
        {
            var node = c.S.Get(kind, id);
            return c.S.CanSee(c.User.Id, kind, node) ? node : null;
        }

        static Reply Bag(Ctx c, string kind, IEnumerable<JsonObject> nodes) => Json(c.S.Bag((kind, nodes)));

        static Reply Workspaces(Ctx c) =>
            Json(c.S.Bag(("workspaces", c.S.Nodes["workspaces"].Values.Where(w => c.S.CanSee(c.User.Id, "workspaces", w)).ToList()), ("competitions", Competitions(c))));

        static Reply One(Ctx c, string kind, string id)
        {
            var node = kind == null ? null : Visible(c, kind, id);
            return node == null ? NotFound(kind ?? c.R("object_type"), id) : Bag(c, kind, new[] { node });
        }

        static void Merge(JsonObject target, JsonObject patch, bool workspace)
        {
            foreach (var kv in patch.ToList())
            {
                if (Protected.Contains(kv.Key) || (workspace && (kv.Key == "type" || kv.Key == "typeId"))) continue;
                target[kv.Key] = kv.Value?.DeepClone();
            }
        }

        /// <summary>The parent a new or patched node names must exist and be visible; returns the error or null.</summary>
        static Reply CheckParent(Ctx c, string kind, JsonObject node)
        {
            (string key, string parentKind, bool required) = kind switch
            {
                "folders" => ("parentFolderId", "folders", false),
                "projects" => ("parentFolderId", "folders", false),
                "floors" => ("parentProjectId", "projects", true),
                _ => ("floorId", "floors", true)
            };
            string parentId = Store.Str(node, key);
            if (string.IsNullOrEmpty(parentId) && !required) return null;
            return Visible(c, parentKind, parentId) == null ? Error(422, $"The parent {parentKind} {parentId} does not exist", parentKind, parentId, null, 404) : null;
        }

        static Reply Insert(Ctx c, string kind, JsonObject body, string workspaceId, out JsonObject node)
        {
            node = null;
            string id = Store.Str(body, "id");
            if (string.IsNullOrEmpty(id)) id = Store.NewId();
            if (c.S.Find(id).node != null) return Error(409, $"{kind} {id} already exists", kind, id);
            if (kind == "folders" || kind == "projects")
            {
                var workspace = Visible(c, "workspaces", workspaceId);
                if (workspace == null) return NotFound("workspaces", workspaceId);
                var folder = c.S.Get("folders", Store.Str(body, "parentFolderId"));
                if (folder != null && Store.Str(folder, "workspaceId") != workspaceId) return Error(422, "The parent folder is in another workspace", "folders", Store.Str(folder, "id"));
            }
            var error = CheckParent(c, kind, body);
            if (error != null) return error;
            node = new JsonObject();
            Merge(node, body, false);
            node["id"] = id;
            if (node["lastSync"] == null) node["lastSync"] = Store.Now();
            if (kind == "folders" || kind == "projects") node["workspaceId"] = workspaceId;
            c.S.Nodes[kind][id] = node;
            return null;
        }

        static Reply Create(Ctx c, string kind, JsonObject body)
        {
            string workspaceId = c.R("CAPI_WorkspaceID") ?? c.R("WorkspaceID");
            return Insert(c, kind, body, workspaceId, out var node) ?? Bag(c, kind, new[] { node });
        }

        static Reply Patch(Ctx c, string kind, string id)
        {
            var node = Visible(c, kind, id);
            if (node == null) return NotFound(kind, id);
            Merge(node, c.Body, kind == "workspaces");
            return Bag(c, kind, new[] { node });
        }

        static Reply Delete(Ctx c, string kind, string id)
        {
            if (Visible(c, kind, id) == null) return NotFound(kind, id);
            c.S.RemoveTree(kind, id);
            return Json(new JsonObject { ["id"] = id });
        }

        // ---- members ----

        static Reply NodeMembers(Ctx c)
        {
            var (kind, node) = c.S.Find(c.R("nodeId"));
            if (node == null || !c.S.CanSee(c.User.Id, kind, node)) return NotFound(kind ?? "nodes", c.R("nodeId"));
            var (members, pending) = c.S.Members(kind, node);
            return Json(new JsonObject { ["nodeMembers"] = new JsonObject { ["members"] = members, ["pendingMembers"] = pending } });
        }

        static Reply Invite(Ctx c)
        {
            var (kind, node) = c.S.Find(c.B("nodeId"));
            if (node == null || !c.S.CanSee(c.User.Id, kind, node)) return NotFound(kind ?? "nodes", c.B("nodeId"));
            string level = c.S.LevelOfRole(c.B("roleId"));
            if (level == null) return Error(400, "Unknown role " + c.B("roleId"));
            var user = c.B("userId") != null && c.S.Users.TryGetValue(c.B("userId"), out var byId) ? byId : c.S.UserByEmail(c.B("emailAddress"));
            if (user == null && !ValidEmail(c.B("emailAddress"))) return Error(400, "An invite needs a known userId or an email address");
            string nodeId = Store.Str(node, "id");
            var existing = c.S.Assignments.FirstOrDefault(a => a.NodeId == nodeId && (user != null ? a.UserId == user.Id : string.Equals(a.Email, c.B("emailAddress"), StringComparison.OrdinalIgnoreCase)));
            if (existing != null) return Error(409, "This user already has a role on the node");
            var assignment = new Assignment
            {
                Id = Store.NewId(), NodeId = nodeId, UserId = user?.Id, Email = user?.Email ?? c.B("emailAddress"),
                LevelId = level, Pending = user == null || !user.Confirmed, CreateDate = Store.Now()
            };
            c.S.Assignments.Add(assignment);
            return Json(c.S.MemberJson(assignment, kind, nodeId, c.S.WorkspaceIdOf(kind, node)));
        }

        static Reply ChangeRole(Ctx c, string assignmentId, bool pending)
        {
            var a = c.S.Assignments.FirstOrDefault(x => x.Id == assignmentId && x.Pending == pending && (!pending || x.NodeId == c.R("nodeId")));
            if (a == null) return NotFound("roleAssignments", assignmentId);
            var (kind, node) = c.S.Find(a.NodeId);
            if (!c.S.CanSee(c.User.Id, kind, node)) return NotFound("roleAssignments", assignmentId);
            string level = c.S.LevelOfRole(c.B("roleId"));
            if (level == null) return Error(400, "Unknown role " + c.B("roleId"));
            a.LevelId = level;
            return Json(c.S.MemberJson(a, kind, a.NodeId, c.S.WorkspaceIdOf(kind, node)));
        }

        static Reply DeleteRole(Ctx c, string assignmentId, bool pending)
        {
            var a = c.S.Assignments.FirstOrDefault(x => x.Id == assignmentId && x.Pending == pending);
            if (a == null) return NotFound("roleAssignments", assignmentId);
            var (kind, node) = c.S.Find(a.NodeId);
            if (!c.S.CanSee(c.User.Id, kind, node)) return NotFound("roleAssignments", assignmentId);
            if (kind == "workspaces" && a.LevelId == c.S.LevelId("Owner")) return Error(400, "The owner of a workspace cannot be removed");
            c.S.Assignments.Remove(a);
            return Json(new JsonObject { ["id"] = assignmentId });
        }

        static Reply ChangeOwner(Ctx c)
        {
            var (kind, node) = c.S.Find(c.B("nodeId"));
            if (node == null || !c.S.CanSee(c.User.Id, kind, node)) return NotFound(kind ?? "nodes", c.B("nodeId"));
            if (!c.S.Users.ContainsKey(c.B("userId") ?? "")) return NotFound("users", c.B("userId"));
            string nodeId = Store.Str(node, "id"), owner = c.S.LevelId("Owner");
            foreach (var a in c.S.Assignments.Where(a => a.NodeId == nodeId && a.LevelId == owner))
            {
                a.LevelId = c.S.LevelId("Admin");
            }
            var target = c.S.Assignments.FirstOrDefault(a => a.NodeId == nodeId && a.UserId == c.B("userId"));
            if (target == null)
            {
                target = new Assignment { Id = Store.NewId(), NodeId = nodeId, UserId = c.B("userId"), Email = c.S.Users[c.B("userId")].Email, CreateDate = Store.Now() };
                c.S.Assignments.Add(target);
            }
            target.LevelId = owner;
            target.Pending = false;
            if (kind == "workspaces") node["ownerId"] = target.UserId;
            return Bag(c, kind, new[] { node });
        }

        static Reply SharedWithMe(Ctx c)
        {
            var lists = new List<(string, IEnumerable<JsonObject>)>();
            foreach (var kind in new[] { "folders", "projects", "floors" })
            {
                var shared = c.S.Nodes[kind].Values.Where(n =>
                {
                    string id = Store.Str(n, "id");
                    var (pk, p) = c.S.Parent(kind, n);
                    return c.S.Assignments.Any(a => !a.Pending && a.NodeId == id && a.UserId == c.User.Id) && (p == null || !c.S.CanSee(c.User.Id, pk, p));
                }).ToList();
                lists.Add((kind, shared));
            }
            return Json(c.S.Bag(lists.ToArray()));
        }

        // ---- navigation ----

        static Reply RootNodes(Ctx c, string workspaceId)
        {
            if (c.S.Get("workspaces", workspaceId) == null) return NotFound("workspaces", workspaceId);
            bool Root(string kind, JsonObject n) =>
                Store.Str(n, "workspaceId") == workspaceId && c.S.Parent(kind, n).kind == "workspaces" && c.S.CanSee(c.User.Id, kind, n);
            return Json(c.S.Bag(("folders", c.S.Nodes["folders"].Values.Where(n => Root("folders", n)).ToList()),
                                ("projects", c.S.Nodes["projects"].Values.Where(n => Root("projects", n)).ToList())));
        }

        static Reply NodeChildren(Ctx c, string kind, string id)
        {
            var node = kind == null ? null : Visible(c, kind, id);
            if (node == null) return NotFound(kind ?? "nodes", id);
            var children = c.S.Children(kind, id).ToList();
            var lists = new List<(string, IEnumerable<JsonObject>)>();
            foreach (var k in kind == "projects" ? new[] { "floors" } : new[] { "folders", "projects" })
            {
                lists.Add((k, children.Where(x => x.kind == k).Select(x => x.node).ToList()));
            }
            return Json(c.S.Bag(lists.ToArray()));
        }

        static Reply ProjectFloors(Ctx c)
        {
            var project = Visible(c, "projects", c.R("projectId"));
            // The client reads a success with an empty body as "no such project".
            if (project == null) return new Reply { Text = "" };
            return Bag(c, "floors", c.S.Nodes["floors"].Values.Where(f => Store.Str(f, "parentProjectId") == c.R("projectId")).ToList());
        }

        static Reply Navigator(Ctx c)
        {
            string workspaceId = c.R("workspace_uuid");
            // An entrant sees a competition's workspace with only their own entry in it.
            var workspace = Visible(c, "workspaces", workspaceId) ?? (Competitions(c).Any(n => Store.Str(n, "workspaceId") == workspaceId && n["entry"] != null) ? c.S.Get("workspaces", workspaceId) : null);
            if (workspace == null) return NotFound("workspaces", workspaceId);
            IEnumerable<JsonObject> In(string kind) =>
                c.S.Nodes[kind].Values.Where(n => c.S.WorkspaceIdOf(kind, n) == workspaceId && c.S.CanSee(c.User.Id, kind, n)).ToList();
            return Json(c.S.Bag(("workspaces", new[] { workspace }), ("folders", In("folders")), ("projects", In("projects")), ("floors", In("floors"))));
        }

        static Reply WorkspaceProjects(Ctx c)
        {
            string workspaceId = c.R("workspaceId");
            if (c.S.Get("workspaces", workspaceId) == null) return NotFound("workspaces", workspaceId);
            return Bag(c, "projects", c.S.Nodes["projects"].Values.Where(p => Store.Str(p, "workspaceId") == workspaceId && c.S.CanSee(c.User.Id, "projects", p)).ToList());
        }

        static Reply NodeExists(Ctx c)
        {
            string kind = KindOfTypeId(c, c.B("nodeTypeId"));
            var node = kind == null ? c.S.Find(c.B("nodeId")).node : c.S.Get(kind, c.B("nodeId"));
            kind ??= c.S.Find(c.B("nodeId")).kind;
            return Json(new JsonObject { ["userCanAccess"] = node != null && c.S.CanSee(c.User.Id, kind, node) });
        }

        static Reply MoveNode(Ctx c)
        {
            string kind = KindOfTypeId(c, c.B("nodeTypeId")) ?? c.S.Find(c.B("nodeId")).kind;
            var node = kind == null ? null : Visible(c, kind, c.B("nodeId"));
            if (node == null) return NotFound(kind ?? "nodes", c.B("nodeId"));
            string targetKind = "workspaces";
            JsonObject target;
            if (string.IsNullOrEmpty(c.B("parentNodeId")))
            {
                target = c.S.Get("workspaces", c.S.WorkspaceIdOf(kind, node));
            }
            else
            {
                targetKind = KindOfTypeId(c, c.B("parentNodeTypeId")) ?? c.S.Find(c.B("parentNodeId")).kind;
                target = targetKind == null ? null : Visible(c, targetKind, c.B("parentNodeId"));
            }
            if (target == null) return Error(422, "The new parent does not exist", targetKind ?? "nodes", c.B("parentNodeId"));
            var types = c.S.Table("NodeType");
            var moved = types[c.S.NodeTypeId(Store.TypeName(kind))];
            var parentType = types[c.S.NodeTypeId(Store.TypeName(targetKind))];
            int allowed = moved["parentNodePermissionINT"]?.GetValue<int>() ?? 0, bit = parentType["parentNodeTypeBitPosition"]?.GetValue<int>() ?? 31;
            if ((allowed & (1 << bit)) == 0) return Error(400, $"A {Store.TypeName(kind)} cannot be moved into a {Store.TypeName(targetKind)}");
            if (c.S.Chain(targetKind, target).Any(x => x.node == node)) return Error(400, "A node cannot be moved into itself");
            if (kind == "floors")
            {
                node["parentProjectId"] = Store.Str(target, "id");
            }
            else
            {
                node["parentFolderId"] = targetKind == "folders" ? Store.Str(target, "id") : null;
                string workspaceId = c.S.WorkspaceIdOf(targetKind, target);
                foreach (var (k, n) in Subtree(c.S, kind, node))
                {
                    if (k == "folders" || k == "projects") n["workspaceId"] = workspaceId;
                }
            }
            node["lastSync"] = Store.Now();
            return Bag(c, kind, new[] { node });
        }

        static List<(string kind, JsonObject node)> Subtree(Store s, string kind, JsonObject node)
        {
            var all = new List<(string, JsonObject)> { (kind, node) };
            foreach (var (k, n) in s.Children(kind, Store.Str(node, "id")).ToList())
            {
                all.AddRange(Subtree(s, k, n));
            }
            return all;
        }

        static readonly string[] References = { "parentFolderId", "parentProjectId", "floorId", "assetId", "roomId", "selectedFloorPlanId" };

        static Reply CopyNode(Ctx c)
        {
            string kind = KindOfTypeId(c, c.B("nodeTypeId"));
            var node = kind == null ? null : Visible(c, kind, c.B("nodeId"));
            if (node == null) return NotFound(kind ?? "nodes", c.B("nodeId"));
            var all = Subtree(c.S, kind, node);
            var ids = all.ToDictionary(x => Store.Str(x.node, "id"), x => Store.NewId());
            JsonObject top = null;
            foreach (var (k, n) in all)
            {
                var copy = n.DeepClone().AsObject();
                copy["id"] = ids[Store.Str(n, "id")];
                copy["lastSync"] = Store.Now();
                foreach (var key in References)
                {
                    if (Store.Str(copy, key) is string old && ids.TryGetValue(old, out var renamed)) copy[key] = renamed;
                }
                foreach (var key in new[] { "assets", "smartIcons" })
                {
                    if (copy[key] is JsonArray list && k == "rooms")
                    {
                        copy[key] = new JsonArray(list.Select(x => (JsonNode)(ids.TryGetValue(x?.ToString() ?? "", out var r) ? r : x?.ToString())).ToArray());
                    }
                }
                if (top == null)
                {
                    top = copy;
                    if (!string.IsNullOrEmpty(c.B("name"))) copy["name"] = c.B("name");
                }
                c.S.Nodes[k][Store.Str(copy, "id")] = copy;
            }
            return Bag(c, kind, new[] { top });
        }

        // ---- editor nodes ----

        static Reply MENodes(Ctx c)
        {
            string floorId = c.R("object_uuid");
            var floor = Visible(c, "floors", floorId);
            if (floor == null) return NotFound("floors", floorId);
            IEnumerable<JsonObject> On(string kind) => c.S.Nodes[kind].Values.Where(n => Store.Str(n, "floorId") == floorId).ToList();
            return Json(c.S.Bag(("floors", new[] { floor }), ("floorPlans", On("floorPlans")), ("rooms", On("rooms")), ("assets", On("assets")), ("smartIcons", On("smartIcons"))));
        }

        static readonly string[] BatchKinds = { "folders", "projects", "floors", "floorPlans", "rooms", "assets", "smartIcons" };

        static Reply BatchCreate(Ctx c)
        {
            string workspaceId = c.R("workspace_uuid");
            if (Visible(c, "workspaces", workspaceId) == null) return NotFound("workspaces", workspaceId);
            var created = new List<(string, IEnumerable<JsonObject>)>();
            var errors = new JsonArray();
            foreach (var kind in BatchKinds)
            {
                var done = new List<JsonObject>();
                foreach (var item in (c.Body[kind] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                {
                    string id = Store.Str(item, "id");
                    var existing = c.S.Get(kind, id);
                    if (existing != null && c.S.CanSee(c.User.Id, kind, existing))
                    {
                        Merge(existing, item, false);
                        done.Add(existing);
                        continue;
                    }
                    var error = Insert(c, kind, item, workspaceId, out var node);
                    if (error != null)
                    {
                        foreach (var e in error.Text.StartsWith("[") ? JsonNode.Parse(error.Text).AsArray() : new JsonArray(JsonNode.Parse(error.Text)))
                        {
                            errors.Add(e.DeepClone());
                        }
                        continue;
                    }
                    done.Add(node);
                }
                created.Add((kind, done));
            }
            return errors.Count > 0 ? Json(errors, 422) : Json(c.S.Bag(created.ToArray()));
        }

        static Reply BatchPatch(Ctx c)
        {
            string workspaceId = c.R("workspace_uuid");
            if (Visible(c, "workspaces", workspaceId) == null) return NotFound("workspaces", workspaceId);
            var patched = new List<(string, IEnumerable<JsonObject>)>();
            var errors = new JsonArray();
            foreach (var kind in BatchKinds)
            {
                var done = new List<JsonObject>();
                foreach (var item in (c.Body[kind] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                {
                    string id = Store.Str(item, "id");
                    var node = Visible(c, kind, id);
                    if (node == null)
                    {
                        errors.Add(new JsonObject { ["status"] = 404, ["message"] = $"{kind} {id} not found", ["detail"] = new JsonObject(), ["source"] = new JsonObject { ["id"] = id, ["type"] = kind, ["path"] = null } });
                        continue;
                    }
                    Merge(node, item, false);
                    done.Add(node);
                }
                patched.Add((kind, done));
            }
            return errors.Count > 0 ? Json(errors, 404) : Json(c.S.Bag(patched.ToArray()));
        }

        static Reply BatchDelete(Ctx c)
        {
            var deleted = new JsonArray();
            foreach (var kind in BatchKinds)
            {
                foreach (var item in (c.Body[kind] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                {
                    string id = Store.Str(item, "id");
                    if (Visible(c, kind, id) == null) continue;
                    c.S.RemoveTree(kind, id);
                    deleted.Add(id);
                }
            }
            return Json(new JsonObject { ["deleted"] = deleted });
        }

        static Reply Assets(Ctx c)
        {
            if (Visible(c, "floors", c.R("FloorID")) == null) return NotFound("floors", c.R("FloorID"));
            var types = (c.Q("assetTypeIds") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
            return Bag(c, "assets", c.S.Nodes["assets"].Values.Where(a => Store.Str(a, "floorId") == c.R("FloorID") && (types.Length == 0 || types.Contains(Store.Str(a, "assetTypeId")))).ToList());
        }

        static Reply CopyAssetProperties(Ctx c)
        {
            var from = Visible(c, "assets", c.B("originalAssetId"));
            var to = Visible(c, "assets", c.B("copyTargetAssetId"));
            if (from == null) return NotFound("assets", c.B("originalAssetId"));
            if (to == null) return NotFound("assets", c.B("copyTargetAssetId"));
            to["attributesString"] = from["attributesString"]?.DeepClone();
            return Bag(c, "assets", new[] { to });
        }

        // ---- images and files ----

        static Reply Upload(Ctx c)
        {
            string type = c.R("object_type"), id = c.R("object_uuid");
            if (c.Raw.Length == 0) return Error(400, "The image is empty");
            if (id == c.User.Id && (type == "workspace" || type == "user"))
            {
                var picture = c.S.SaveImage(c.Raw, "userIcon", c.BaseUrl);
                c.User.Profile["image"] = picture;
                c.User.Profile["imageId"] = Store.Str(picture, "id");
                return Json(new JsonObject());
            }
            string kind = Store.KindOfTypeName(type);
            var node = kind == null ? null : Visible(c, kind, id);
            if (node == null) return NotFound(kind ?? type, id);
            var image = c.S.SaveImage(c.Raw, "original", c.BaseUrl);
            node["image"] = image;
            node["imageId"] = Store.Str(image, "id");
            return Bag(c, kind, new[] { node });
        }

        static Reply UploadOther(Ctx c)
        {
            string id = c.R("object_uuid"), purpose = c.R("image_purpose");
            if (c.Raw.Length == 0) return Error(400, "The image is empty");
            var plan = Visible(c, "floorPlans", id);
            if (plan == null) return NotFound("floorPlans", id);
            var image = c.S.SaveImage(c.Raw, purpose, c.BaseUrl);
            var others = plan["otherImages"] as JsonArray ?? new JsonArray();
            var kept = others.OfType<JsonObject>().Where(o => Store.Str(o, "purpose") != purpose).Select(o => (JsonNode)o.DeepClone()).ToList();
            kept.Add(image);
            plan["otherImages"] = new JsonArray(kept.ToArray());
            return Bag(c, "floorPlans", new[] { plan });
        }

        static Reply File(Ctx c)
        {
            string id = c.R("workspace_image_uuid");
            return c.S.Files.TryGetValue(id, out var f) ? new Reply { Bytes = f.Bytes, ContentType = f.ContentType } : NotFound("files", id);
        }

        /// <summary>The walls of a clean floor-plan drawing: each straight horizontal or vertical dark stroke, answered as its centre line in the image's pixels; no doors or windows.</summary>
        static Reply LineZ(Ctx c)
        {
            ImageResult image;
            try { image = ImageResult.FromMemory(c.Raw, ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return Error(422, "The body is not a PNG or JPEG image"); }
            int w = image.Width, h = image.Height;
            byte[] d = image.Data;
            bool Dark(int x, int y) { int i = (y * w + x) * 4; return d[i + 3] >= 128 && d[i] + d[i + 1] + d[i + 2] < 3 * 128; }
            var walls = new JsonArray();
            foreach (var (x0, y0, x1, y1) in Strokes(w, h, Dark).Concat(Strokes(h, w, (y, x) => Dark(x, y)).Select(s => (s.y0, s.x0, s.y1, s.x1))))
            {
                walls.Add(new JsonObject { ["WallPair"] = new JsonObject { ["Points"] = new JsonArray(new JsonObject { ["x"] = x0, ["y"] = y0 }, new JsonObject { ["x"] = x1, ["y"] = y1 }) } });
            }
            return Json(new JsonObject
            {
                ["ImgWidth"] = w, ["ImgHeight"] = h, ["ScaleFactor"] = 1,
                ["WallPosition"] = walls, ["DoorPosition"] = new JsonArray(), ["WindowPosition"] = new JsonArray(),
                ["Ext"] = false, ["TotalTime"] = 0, ["Rotation"] = 0
            });
        }

        const int MinStroke = 24;

        /// <summary>
        /// The strokes along the first axis: runs of at least MinStroke dark pixels, joined with the overlapping runs of the
        /// lines next to them. Each gives its centre line, its ends half its thickness in from the stroke's, so that strokes
        /// meeting at a corner share the end; one whose line is shorter than MinStroke (a blot) gives none.
        /// </summary>
        static IEnumerable<(float x0, float y0, float x1, float y1)> Strokes(int length, int lines, Func<int, int, bool> dark)
        {
            var strokes = new List<int[]>();
            for (int y = 0; y < lines; y++)
            {
                for (int x = 0; x < length; x++)
                {
                    if (!dark(x, y)) continue;
                    int start = x;
                    while (x + 1 < length && dark(x + 1, y)) x++;
                    if (x - start + 1 < MinStroke) continue;
                    var stroke = strokes.FirstOrDefault(s => s[3] == y - 1 && s[0] <= x && start <= s[1]);
                    if (stroke == null) strokes.Add(new[] { start, x, y, y });
                    else { stroke[0] = Math.Min(stroke[0], start); stroke[1] = Math.Max(stroke[1], x); stroke[3] = y; }
                }
            }
            foreach (var s in strokes)
            {
                float half = (s[3] - s[2]) / 2f, centre = (s[2] + s[3]) / 2f;
                if (s[1] - s[0] - 2 * half >= MinStroke) yield return (s[0] + half, centre, s[1] - half, centre);
            }
        }

        /// <summary>A one-page PDF listing what the floor holds.</summary>
        static Reply DesignBoard(Ctx c)
        {
            string floorId = c.R("object_uuid");
            var floor = Visible(c, "floors", floorId);
            if (floor == null) return NotFound("floors", floorId);
            var lines = new List<string> { "Design board: " + Store.Str(floor, "name") };
            foreach (var room in c.S.Nodes["rooms"].Values.Where(r => Store.Str(r, "floorId") == floorId))
            {
                lines.Add($"Room {Store.Str(room, "name")} ({Store.Str(room, "type")}), budget {Store.Str(room, "budget")}");
            }
            foreach (var group in c.S.Nodes["assets"].Values.Where(a => Store.Str(a, "floorId") == floorId).GroupBy(a => Store.Str(a, "name") ?? ""))
            {
                lines.Add($"{group.Count()} x {group.Key}");
            }
            lines.Add($"{c.S.Nodes["smartIcons"].Values.Count(s => Store.Str(s, "floorId") == floorId)} smart icons");
            return new Reply { Bytes = Pdf(lines), ContentType = "application/pdf" };
        }

        static byte[] Pdf(List<string> lines)
        {
            var text = new StringBuilder("BT /F1 12 Tf 50 800 Td 16 TL\n");
            foreach (var line in lines)
            {
                string safe = new string(line.Select(ch => ch < 32 || ch > 126 ? '?' : ch).ToArray()).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
                text.Append('(').Append(safe).Append(") Tj T*\n");
            }
            text.Append("ET");
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                $"<< /Length {text.Length} >>\nstream\n{text}\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (var o in offsets) pdf.Append(o.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }
    }
}
