// Local replacement of the app's backend server (CAPI): wiring, products, layers, tasks, chat, realtime keys, competitions and cameras.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using static Capi.CapiServer;

namespace Capi
{
    public static partial class Routes
    {
        static void MapRecords(Table t)
        {
            const string node = "/by-node/{{NodeTypeID}}/{{CAPI_NodeID}}";

            t.Map("GET - CAPIGetAssetAssignmentByAssetId", "GET", "/workspaces/{{WorkspaceID}}/floors/{{FloorID}}/assets/{{AssetID}}/assignments",
                c => List(c, "assetAssignments", r => Store.Str(r, "asset1Id") == c.R("AssetID") || Store.Str(r, "asset2Id") == c.R("AssetID")));
            t.Map("POST - CAPICreateAssetAssignment", "POST", "/workspaces/{{WorkspaceID}}/floors/{{FloorID}}/asset-assignments",
                c => { c.Body["floorId"] = c.R("FloorID"); return Add(c, "assetAssignments"); });
            t.Map("DELETE - CAPIDeleteAssetAssignment", "DELETE", "/workspaces/{{WorkspaceID}}/floors/{{FloorID}}/asset-assignments/{{AssetAssignmentID}}", c => Remove(c, "assetAssignments", c.R("AssetAssignmentID")));

            t.Map("GET - CAPIGetRunTypeByNodeId", "GET", "/run-types" + node, c => List(c, "runTypes", r => OnNode(c, r) && !Archived(r)));
            t.Map("POST - CAPICreateRunType", "POST", "/run-types", c => Add(c, "runTypes"));
            t.Map("PATCH - CAPIUpdateRunType", "PATCH", "/run-types/{{RunTypeID}}", c => Update(c, "runTypes", c.R("RunTypeID")));
            t.Map("DELETE - CAPIDeleteRunType", "DELETE", "/run-types/{{RunTypeID}}", c => Remove(c, "runTypes", c.R("RunTypeID")));
            t.Map("DELETE - CAPIArchiveRunType", "DELETE", "/run-types/{{RunTypeID}}/archive", c => Archive(c, "runTypes", c.R("RunTypeID")));
            t.Map("GET - CAPIGetRunTypeAssignmentByNodeId", "GET", "/run-type-assignments" + node, c => List(c, "runTypeAssignments", r => OnNode(c, r)));
            t.Map("POST - CAPICreateRunTypeAssignment", "POST", "/run-type-assignments", c => Add(c, "runTypeAssignments"));
            t.Map("PATCH - CAPIUpdateRunTypeAssignment", "PATCH", "/run-type-assignments/{{AssignmentID}}", c => Update(c, "runTypeAssignments", c.R("AssignmentID")));
            t.Map("DELETE - CAPIDeleteRunTypeAssignment", "DELETE", "/run-type-assignments/{{AssignmentID}}", c => Remove(c, "runTypeAssignments", c.R("AssignmentID")));

            t.Map("GET - CAPIGetProductByNodeId", "GET", "/products" + node, c => Products(c, r => OnNode(c, r) && !Archived(r)));
            t.Map("GET - CAPIGetProductsByIds", "GET", "/products", c => Products(c, r => Ids(c, "productIds").Contains(Store.Str(r, "id"))));
            t.Map("POST - CAPICreateProduct", "POST", "/products", c => Add(c, "products"));
            t.Map("PATCH - CAPIUpdateProduct", "PATCH", "/products/{{ProductID}}", c => Update(c, "products", c.R("ProductID")));
            t.Map("DELETE - CAPIArchiveProduct", "DELETE", "/products/{{ProductID}}/archive", c => Archive(c, "products", c.R("ProductID")));
            t.Map("DELETE - CAPIDeleteProduct", "DELETE", "/products/{{ProductID}}", c => Remove(c, "products", c.R("ProductID")));
            t.Map("POST - CAPIAddProductToFavorite", "POST", "/products/{{ProductID}}/favorite", c => Favorite(c, true));
            t.Map("PATCH - CAPIUnfavoriteProduct", "PATCH", "/products/{{ProductID}}/favorite", c => Favorite(c, false));
            t.Map("GET - CAPIGetProductCategoryByNodeId", "GET", "/product-categories" + node, c => Wrapped(c, "productCategories", "Categories", r => OnNode(c, r) && !Archived(r)));
            t.Map("POST - CAPICreateProductCategory", "POST", "/product-categories", c => Add(c, "productCategories"));
            t.Map("PATCH - CAPIUpdateProductCategory", "PATCH", "/product-categories/{{ProductCategoryID}}", c => Update(c, "productCategories", c.R("ProductCategoryID")));
            t.Map("DELETE - CAPIArchiveProductCategory", "DELETE", "/product-categories/{{ProductCategoryID}}/archive", c => Archive(c, "productCategories", c.R("ProductCategoryID")));
            t.Map("DELETE - CAPIDeleteProductCategory", "DELETE", "/product-categories/{{ProductCategoryID}}", c => Remove(c, "productCategories", c.R("ProductCategoryID")));
            t.Map("GET - CAPIGetProductAssignmentByNodeId", "GET", "/product-assignments" + node, c => ProductAssignments(c, r => OnNode(c, r)));
            t.Map("GET - CAPIGetProductAssignmentByFloorId", "GET", "/product-assignments/by-floor/{{CAPI_FloorID}}", c => ProductAssignments(c, r => OnFloor(c, r, c.R("CAPI_FloorID"))));
            t.Map("POST - CAPICreateProductAssignment", "POST", "/product-assignments", c => Add(c, "productAssignments"));
            t.Map("PATCH - CAPIUpdateProductAssignment", "PATCH", "/product-assignments/{{ProductAssignmentID}}", c => Update(c, "productAssignments", c.R("ProductAssignmentID")));
            t.Map("DELETE - CAPIDeleteProductAssignment", "DELETE", "/product-assignments/{{ProductAssignmentID}}", c => Remove(c, "productAssignments", c.R("ProductAssignmentID")));
            t.Map("GET - CAPIGetProductSetByNodeId", "GET", "/product-sets" + node, c => Wrapped(c, "productSets", "productSets", r => OnNode(c, r) && !Archived(r)));
            t.Map("GET - CAPIGetProductSetsByIds", "GET", "/product-sets", c => Wrapped(c, "productSets", "productSets", r => Ids(c, "productSetIds").Contains(Store.Str(r, "id"))));
            t.Map("GET - CAPIGetProductSetById", "GET", "/product-sets/{{ProductSetID}}", c => Single(c, "productSets", c.R("ProductSetID")));
            t.Map("GET - CAPIGetAllProductSetsInWorkspaceId", "GET", "/workspaces/{{WorkspaceId}}/product-sets", ProductSetsInWorkspace);
            t.Map("POST - CAPICreateProductSet", "POST", "/product-sets", c => Add(c, "productSets"));
            t.Map("PATCH - CAPIUpdateProductSet", "PATCH", "/product-sets/{{ProductSetID}}", c => Update(c, "productSets", c.R("ProductSetID")));
            t.Map("DELETE - CAPIArchiveProductSet", "DELETE", "/product-sets/{{ProductSetID}}/archive", c => Archive(c, "productSets", c.R("ProductSetID")));
            t.Map("DELETE - CAPIDeleteProductSet", "DELETE", "/product-sets/{{ProductSetID}}", c => Remove(c, "productSets", c.R("ProductSetID")));
            t.Map("POST - CAPICopyProductSet", "POST", "/product-sets/{{productSetId}}/copy", CopyProductSet);
            t.Map("GET - CAPIGetProductSetAssignmentByNodeId", "GET", "/product-set-assignments" + node, c => Wrapped(c, "productSetAssignments", "productSetAssignments", r => OnNode(c, r)));
            t.Map("GET - CAPIGetProductSetAssignmentById", "GET", "/product-set-assignments/{{AssignmentID}}", c => Single(c, "productSetAssignments", c.R("AssignmentID")));
            t.Map("POST - CAPICreateProductSetAssignment", "POST", "/product-set-assignments", c => Add(c, "productSetAssignments"));
            t.Map("PATCH - CAPIUpdateProductSetAssignment", "PATCH", "/product-set-assignments/{{AssignmentID}}", c => Update(c, "productSetAssignments", c.R("AssignmentID")));
            t.Map("DELETE - CAPIDeleteProductSetAssignment", "DELETE", "/product-set-assignments/{{AssignmentID}}", c => Remove(c, "productSetAssignments", c.R("AssignmentID")));
            t.Map("GET - CAPIGetProductCatalogsByWorkspaceId", "GET", "/workspaces/{{workspaceId}}/product-catalogs", c => List(c, "productCatalogs", r => Store.Str(r, "workspaceId") == c.R("workspaceId")));
            t.Map("GET - CAPIGetPublicProductCatalogsWorkspaceSubscribedTo", "GET", "/workspaces/{{workspaceId}}/product-catalogs/subscribed", c => List(c, "productCatalogs", r => r["subscribedWorkspaceIds"] is JsonArray a && a.Any(x => x?.ToString() == c.R("workspaceId"))));
            t.Map("GET - CAPIGetPublicProductCatalogs", "GET", "/product-catalogs", c => List(c, "productCatalogs", r => r["isPublic"]?.GetValue<bool>() == true));
            t.Map("GET - CAPIGetProductCatalogById", "GET", "/product-catalogs/{{productCatalogId}}", c => Single(c, "productCatalogs", c.R("productCatalogId")));

            t.Map("GET - CAPIGetLayerRulesetByWorkspaceId", "GET", "/workspaces/{{workspaceId}}/layer-rulesets", c => List(c, "layerRulesets", r => Store.Str(r, "workspaceId") == c.R("workspaceId")));
            t.Map("GET - CAPIGetLayerRuleSetById", "GET", "/layer-rulesets/{{layerRuleSetId}}", c => Single(c, "layerRulesets", c.R("layerRuleSetId")));
            t.Map("POST - CAPICreateLayerRuleSet", "POST", "/layer-rulesets", c => Add(c, "layerRulesets"));
            t.Map("PATCH - CAPIUpdateLayerRuleSet", "PATCH", "/layer-rulesets/{{layerRuleSetId}}", c => Update(c, "layerRulesets", c.R("layerRuleSetId")));
            t.Map("DELETE - CAPIDeleteLayerRuleSet", "DELETE", "/layer-rulesets/{{layerRuleSetId}}", c => Remove(c, "layerRulesets", c.R("layerRuleSetId")));
            t.Map("GET - CAPIGetLayerByRulesetId", "GET", "/layer-rulesets/{{rulesetId}}/layers", c => List(c, "layers", r => Store.Str(r, "layerRulesetId") == c.R("rulesetId")));
            t.Map("GET - CAPIGetLayerById", "GET", "/layers/{{layerId}}", c => Single(c, "layers", c.R("layerId")));
            t.Map("GET - CAPIGetLayerByNodeAndNodeType", "GET", "/layers/by-node/{{nodeTypeId}}/{{nodeId}}", c => List(c, "layers", r => Store.Str(r, "nodeId") == c.R("nodeId")));
            t.Map("POST - CAPICreateLayer", "POST", "/layers", c => Add(c, "layers"));
            t.Map("PATCH - CAPIUpdateLayer", "PATCH", "/layers/{{layerId}}", c => Update(c, "layers", c.R("layerId")));
            t.Map("DELETE - CAPIDeleteLayer", "DELETE", "/layers/{{layerId}}", c => Remove(c, "layers", c.R("layerId")));
            t.Map("GET - CAPIGetLayerAssetMappingsByLayerId", "GET", "/layers/{{layerId}}/asset-mappings", c => List(c, "layerAssetMappings", r => Store.Str(r, "layerId") == c.R("layerId")));
            t.Map("POST - CAPICreateLayerAssetMapping", "POST", "/layer-asset-mappings", c => Add(c, "layerAssetMappings"));
            t.Map("DELETE - CAPIDeleteLayerAssetMappingsById", "DELETE", "/layer-asset-mappings/{{assetMappingId}}", c => Remove(c, "layerAssetMappings", c.R("assetMappingId")));

            t.Map("GET - CAPITasksNode", "GET", "/tasks/by-node/{{CAPI_nodeId}}", c => Tasks(c, r => Store.Str(r, "nodeId") == c.R("CAPI_nodeId")));
            t.Map("GET - CAPITasksFloorIncludeDescendants", "GET", "/tasks/by-floor/{{CAPI_floorId}}/descendants", TasksOnFloor);
            t.Map("POST - CAPICreateTask", "POST", "/tasks", CreateTask);
            t.Map("PATCH - CAPIUpdateTask", "PATCH", "/tasks/{{CAPI_TaskID}}", c => Update(c, "tasks", c.R("CAPI_TaskID")));
            t.Map("DELETE - CAPIDeleteTask", "DELETE", "/tasks/{{CAPI_TaskID}}", c => Remove(c, "tasks", c.R("CAPI_TaskID")));

            // The key is made up locally in the appId.keyId:secret shape of an Ably API key,
            // unlike a real Ably key, which Ably issues and which its service alone accepts.
            t.Map("GET - CAPIAblyAPIKey", "GET", "/realtime/key", c => Json(new JsonObject { ["ablyApiKey"] = RealtimeKey(c) }));
            t.Map("GET - CAPIAblyToken", "GET", "/realtime/token", c => new Reply { Text = RealtimeKey(c) + "." + Store.NewToken().Substring(0, 16), ContentType = "text/plain" });
            t.Map("GET - CAPIChatArchive", "GET", "/chat/{channel_uuid}/messages/{startIndex}/{maxLimit}", ChatHistory);
            t.Map("POST - CAPIChatArchive", "POST", "/chat/messages", ChatPost, Auth.User, new[] { "channel", "message" });

            t.Map("GET - CAPIGetCompetitions", "GET", "/competitions", c => Json(c.S.Bag(("competitions", Competitions(c)))["competitions"].DeepClone()));
            t.Map("POST - CAPIJoinCompetitions", "POST", "/competitions/{comp_uuid}/join", c => Competition(c, "joined"));
            t.Map("POST - CAPISubmitCompetitions", "POST", "/competitions/{comp_uuid}/submit", c => Competition(c, "submitted"));

            t.Map("GET - CAPICameraCredentials", "GET", "/security-cameras/credentials", c => Json(new JsonArray(new JsonObject { ["id"] = "public", ["demoFeedURL"] = EagleEye.CameraCloud.DemoFeedURL(c.Http.Request) })));
            t.Map("GET - CAPIEagleEyeAccessToken", "GET", "/projects/{{CAPI_ProjectID}}/camera-token", c =>
                c.S.Rec("cameraTokens").Values.FirstOrDefault(r => Store.Str(r, "projectId") == c.R("CAPI_ProjectID")) is JsonObject token
                    ? Json(token.DeepClone()) : NotFound("cameraTokens", c.R("CAPI_ProjectID")));
        }

        /// <summary>A realtime key issued once per session; the in-process realtime stand-in accepts any key.</summary>
        static string RealtimeKey(Ctx c) => c.Session.RealtimeKey ??= "local." + Store.NewToken().Substring(0, 8) + ":" + Store.NewToken().Substring(0, 24);

        static bool Archived(JsonObject r) => r["isArchived"] is JsonValue v && v.TryGetValue(out bool b) && b;

        static bool OnNode(Ctx c, JsonObject r) => Store.Str(r, "nodeId") == c.R("CAPI_NodeID");

        static bool OnFloor(Ctx c, JsonObject r, string floorId)
        {
            var (kind, node) = c.S.Find(Store.Str(r, "nodeId"));
            return node != null && c.S.Chain(kind, node).Any(x => Store.Str(x.node, "id") == floorId);
        }

        static string[] Ids(Ctx c, string query) => (c.Q(query) ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);

        /// <summary>
        /// The id a route names; an id placeholder the client left unfilled (it arrives as "{layerId}")
        /// falls back to the id in the body.
        /// </summary>
        static string IdOf(Ctx c, string routeId) => string.IsNullOrEmpty(routeId) || routeId.StartsWith("{") ? c.B("id") : routeId;

        static JsonArray Array(IEnumerable<JsonObject> records) => new JsonArray(records.Select(r => (JsonNode)r.DeepClone()).ToArray());

        static Reply List(Ctx c, string collection, Func<JsonObject, bool> which) => Json(Array(c.S.Rec(collection).Values.Where(which)));

        static Reply Wrapped(Ctx c, string collection, string key, Func<JsonObject, bool> which) =>
            Json(new JsonObject { [key] = Array(c.S.Rec(collection).Values.Where(which)) });

        static Reply Single(Ctx c, string collection, string id) =>
            c.S.Rec(collection).TryGetValue(IdOf(c, id) ?? "", out var r) ? Json(r.DeepClone()) : NotFound(collection, id);

        static JsonObject NewRecord(Ctx c, string collection)
        {
            var r = new JsonObject();
            foreach (var kv in c.Body.ToList()) r[kv.Key] = kv.Value?.DeepClone();
            string id = Store.Str(r, "id");
            if (string.IsNullOrEmpty(id) || c.S.Rec(collection).ContainsKey(id)) id = Store.NewId();
            r["id"] = id;
            r["createdBy"] = c.User.Id;
            r["createDate"] ??= Store.Now();
            c.S.Rec(collection)[id] = r;
            return r;
        }

        static Reply Add(Ctx c, string collection) => Json(NewRecord(c, collection).DeepClone(), 201);

        static Reply Update(Ctx c, string collection, string routeId)
        {
            string id = IdOf(c, routeId);
            if (id == null || !c.S.Rec(collection).TryGetValue(id, out var r)) return NotFound(collection, routeId);
            foreach (var kv in c.Body.ToList())
            {
                if (kv.Key != "id") r[kv.Key] = kv.Value?.DeepClone();
            }
            return Json(r.DeepClone());
        }

        static Reply Remove(Ctx c, string collection, string routeId)
        {
            string id = IdOf(c, routeId);
            return id != null && c.S.Rec(collection).Remove(id) ? Json(new JsonObject { ["id"] = id }) : NotFound(collection, routeId);
        }

        static Reply Archive(Ctx c, string collection, string id)
        {
            if (!c.S.Rec(collection).TryGetValue(id, out var r)) return NotFound(collection, id);
            r["isArchived"] = true;
            r["archiveDate"] = Store.Now();
            return Json(r.DeepClone());
        }

        // ---- products ----

        static bool IsFavorite(Ctx c, string productId, string nodeId) =>
            c.S.Rec("productFavorites").Values.Any(f => Store.Str(f, "productId") == productId && Store.Str(f, "nodeId") == nodeId && Store.Str(f, "userId") == c.User.Id);

        static Reply Products(Ctx c, Func<JsonObject, bool> which)
        {
            string favoritesOn = c.Q("favNodeId") ?? c.R("CAPI_NodeID");
            var list = Array(c.S.Rec("products").Values.Where(which));
            foreach (var p in list.OfType<JsonObject>()) p["isFavorite"] = IsFavorite(c, Store.Str(p, "id"), favoritesOn);
            return Json(new JsonObject { ["products"] = list });
        }

        /// <summary>The POST makes the product a favorite on the node; the PATCH removes it.</summary>
        static Reply Favorite(Ctx c, bool favorite)
        {
            string productId = c.R("ProductID");
            if (!c.S.Rec("products").ContainsKey(productId)) return NotFound("products", productId);
            var favorites = c.S.Rec("productFavorites");
            var existing = favorites.Values.FirstOrDefault(f => Store.Str(f, "productId") == productId && Store.Str(f, "nodeId") == c.B("nodeId") && Store.Str(f, "userId") == c.User.Id);
            if (existing != null && !favorite) favorites.Remove(Store.Str(existing, "id"));
            if (existing == null && favorite)
            {
                string id = Store.NewId();
                favorites[id] = new JsonObject { ["id"] = id, ["productId"] = productId, ["nodeId"] = c.B("nodeId"), ["nodeTypeId"] = c.B("nodeTypeId"), ["userId"] = c.User.Id };
            }
            return Json(new JsonObject { ["productId"] = productId, ["isFavorite"] = favorite });
        }

        static Reply ProductAssignments(Ctx c, Func<JsonObject, bool> which)
        {
            var list = Array(c.S.Rec("productAssignments").Values.Where(which));
            foreach (var a in list.OfType<JsonObject>())
            {
                if (c.S.Rec("products").TryGetValue(Store.Str(a, "productId") ?? "", out var product)) a["product"] = product.DeepClone();
            }
            return Json(new JsonObject { ["productAssignments"] = list });
        }

        static Reply ProductSetsInWorkspace(Ctx c)
        {
            string workspaceId = c.R("WorkspaceId");
            bool archived = c.Q("withArchived") == "true", contents = c.Q("withProductSetContents") == "true";
            int limit = int.TryParse(c.Q("limit"), out var l) && l > 0 ? l : 100, page = int.TryParse(c.Q("page"), out var p) && p > 0 ? p : 1;
            var all = c.S.Rec("productSets").Values.Where(r =>
            {
                var (kind, n) = c.S.Find(Store.Str(r, "nodeId"));
                return n != null && c.S.WorkspaceIdOf(kind, n) == workspaceId && (archived || !Archived(r));
            }).ToList();
            var data = Array(all.Skip((page - 1) * limit).Take(limit));
            if (!contents)
            {
                foreach (var s in data.OfType<JsonObject>()) s.Remove("productSetContents");
            }
            return Json(new JsonObject
            {
                ["data"] = data,
                ["pagination"] = new JsonObject { ["page"] = page, ["limit"] = limit, ["count"] = all.Count, ["totalPages"] = (all.Count + limit - 1) / limit }
            });
        }

        static Reply CopyProductSet(Ctx c)
        {
            string id = c.R("productSetId");
            if (!c.S.Rec("productSets").TryGetValue(id, out var set)) return NotFound("productSets", id);
            var copy = set.DeepClone().AsObject();
            copy["id"] = Store.NewId();
            copy["nodeId"] = c.B("nodeId");
            copy["nodeTypeId"] = c.B("nodeTypeId");
            copy["isArchived"] = false;
            c.S.Rec("productSets")[Store.Str(copy, "id")] = copy;
            return Json(copy.DeepClone(), 201);
        }

        // ---- tasks ----

        static Reply Tasks(Ctx c, Func<JsonObject, bool> which)
        {
            var categories = c.S.Table("TaskCategory");
            var list = Array(c.S.Rec("tasks").Values.Where(which));
            foreach (var task in list.OfType<JsonObject>())
            {
                var expanded = new JsonArray();
                foreach (var id in (task["categories"] as JsonArray ?? new JsonArray()).Select(x => x?.ToString()))
                {
                    var category = categories[id ?? ""]?.DeepClone().AsObject() ?? new JsonObject { ["name"] = id };
                    category["id"] = id;
                    expanded.Add(category);
                }
                task["categories"] = expanded;
            }
            return Json(new JsonObject { ["tasks"] = list });
        }

        static Reply TasksOnFloor(Ctx c)
        {
            string floorId = c.R("CAPI_floorId");
            if (c.S.Get("floors", floorId) == null) return NotFound("floors", floorId);
            return Tasks(c, r =>
            {
                var (kind, node) = c.S.Find(Store.Str(r, "nodeId"));
                return node != null && c.S.Chain(kind, node).Any(x => Store.Str(x.node, "id") == floorId);
            });
        }

        static Reply CreateTask(Ctx c)
        {
            var task = NewRecord(c, "tasks");
            if (string.IsNullOrEmpty(Store.Str(task, "key"))) task["key"] = "T-" + c.S.Rec("tasks").Count;
            task["requesterId"] ??= c.User.Id;
            return Json(task.DeepClone(), 201);
        }

        // ---- chat and competitions ----

        static Reply ChatHistory(Ctx c)
        {
            string channel = c.R("channel_uuid");
            int start = int.TryParse(c.R("startIndex"), out var s) ? Math.Max(0, s) : 0, max = int.TryParse(c.R("maxLimit"), out var m) ? Math.Max(0, m) : 50;
            // Newest first: the chat popup puts each history message above the ones before it and counts startIndex back from the newest.
            var newestFirst = c.S.Rec("chat").Values.Where(r => Store.Str(r, "channel") == channel).Reverse().Skip(start).Take(max);
            return Json(new JsonArray(newestFirst.Select(r => (JsonNode)new JsonObject { ["id"] = r["id"]?.DeepClone(), ["channel"] = r["channel"]?.DeepClone(), ["message"] = r["message"]?.DeepClone() }).ToArray()));
        }

        static Reply ChatPost(Ctx c)
        {
            if (string.IsNullOrEmpty(c.B("channel")) || string.IsNullOrEmpty(c.B("message"))) return Error(400, "A chat message needs a channel and a message");
            var r = NewRecord(c, "chat");
            return Json(new JsonObject { ["id"] = r["id"]?.DeepClone(), ["channel"] = r["channel"]?.DeepClone(), ["message"] = r["message"]?.DeepClone() }, 201);
        }

        /// <summary>The competitions, each with the user's own entry (null until they join).</summary>
        static List<JsonObject> Competitions(Ctx c) => c.S.Nodes["competitions"].Values.Select(n =>
        {
            var o = n.DeepClone().AsObject();
            o.Remove("entries");
            o["entry"] = n["entries"]?[c.User.Id]?.DeepClone();
            return o;
        }).ToList();

        /// <summary>Joining makes the user's entry: a copy of the template project (with its floors and plans) in the competition's workspace, owned by the user. Submitting marks it and keeps the entrant's name and phone.</summary>
        static Reply Competition(Ctx c, string what)
        {
            string id = c.R("comp_uuid");
            var competition = c.S.Get("competitions", id);
            if (competition == null) return NotFound("competitions", id);
            var entries = competition["entries"] as JsonObject ?? new JsonObject();
            competition["entries"] = entries;
            var entry = entries[c.User.Id] as JsonObject;
            if (entry == null && what == "submitted") return Error(409, "Join the competition before submitting");
            if (entry == null)
            {
                var template = c.S.Get("projects", Store.Str(competition, "templateId"));
                if (template == null) return NotFound("projects", Store.Str(competition, "templateId"));
                var project = template.DeepClone().AsObject();
                project["id"] = Store.NewId();
                c.S.Nodes["projects"][Store.Str(project, "id")] = project;
                foreach (var floor in c.S.Nodes["floors"].Values.Where(f => Store.Str(f, "parentProjectId") == Store.Str(template, "id")).ToList())
                {
                    var copy = floor.DeepClone().AsObject();
                    copy["id"] = Store.NewId();
                    copy["parentProjectId"] = project["id"]?.DeepClone();
                    c.S.Nodes["floors"][Store.Str(copy, "id")] = copy;
                    foreach (var plan in c.S.Nodes["floorPlans"].Values.Where(fp => Store.Str(fp, "floorId") == Store.Str(floor, "id")).ToList())
                    {
                        var planCopy = plan.DeepClone().AsObject();
                        planCopy["id"] = Store.NewId();
                        planCopy["floorId"] = copy["id"]?.DeepClone();
                        if (Store.Str(copy, "selectedFloorPlanId") == Store.Str(plan, "id")) copy["selectedFloorPlanId"] = planCopy["id"]?.DeepClone();
                        c.S.Nodes["floorPlans"][Store.Str(planCopy, "id")] = planCopy;
                    }
                }
                c.S.Assignments.Add(new Assignment { Id = Store.NewId(), NodeId = Store.Str(project, "id"), UserId = c.User.Id, LevelId = c.S.LevelId("Owner"), CreateDate = Store.Now() });
                entries[c.User.Id] = entry = new JsonObject { ["submitted"] = false, ["projectId"] = project["id"]?.DeepClone() };
            }
            else if (what == "submitted")
            {
                entry["submitted"] = true;
                // The entrant's name and phone, as the submit form sends them.
                foreach (var field in new[] { "given_name", "family_name", "phone_number" }) entry[field] = c.B(field);
            }
            return Json(Competitions(c).First(n => Store.Str(n, "id") == id));
        }
    }
}
