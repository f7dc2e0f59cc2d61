using Bubbles_ME;
using Newtonsoft.Json;
using DraraVel.Eventing;
using PhoneNumbers;
using RestService;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace RestIntegration
{
    public static class REST
    {
        public static ClientInfo BubblesClientInfo => BuildData.GetClientInfo;

        public enum BatchType
        {
            Create,
            Patch,
            Delete
        }

        static ODD_Messenger Messenger;
        static Task ForceLogoutTask;

        /// <summary> Counter to modify while tasks are pending. Will be checked to know if some important task is running prior removing floor node and his children. </summary>
        static int _TasksPending = 0;

        public static bool useBatchCreate = true;
        public static bool useBatchPatch = true;
        public static bool useBatchDelete = true;

        private static Queue<BatchType> BatchQueue = new Queue<BatchType>();
        private static Task BatchTask;

        #region Events

        /// <summary>
        /// Waits at most about 3 seconds, polling every second, for _TasksPending to reach zero.
        /// After the third delay it returns whether or not work is still running, so callers cannot
        /// rely on everything having finished.
        /// </summary>
        public static async Task TasksPending()
        {
            if (_TasksPending > 0)
            {
                // Waits for any tasks to finish before running clean up process. For now, waits 3 seconds otherwise it is assumed that it is done.
                await Task.Delay(1000);
                if (_TasksPending <= 0) return;
                await Task.Delay(1000);
                if (_TasksPending <= 0) return;
                await Task.Delay(1000);
            }
        }

        static REST()
        {
            Messenger = new ODD_Messenger();
            Messenger.AddMessageListener(LogOut_RunAllBatchRoutes, "LOGOUT_RUN_ALL_BATCH_ROUTES", "", "");
        }

        #endregion Events

        public static async Task PerformNodeTask(NodeModel node)
        {
            if (node.PendingTasks == null || node.PendingTasks.Count == 0) return;

            // Raised before dispatch so TasksPending sees work in progress while a task for this
            // node runs.
            _TasksPending++;

            // Only the first pending task is handled per call. Create, patch and delete just
            // schedule a batch route; they send nothing directly.
            switch (node.PendingTasks[0])
            {
                case RequestType.GetEntity:
                    await GetEntity(node);
                    break;

                case RequestType.CreateEntity:
                    // Workspace creates are not batched here.
                    if (useBatchCreate && node.Type != NodeType.Workspace)
                    {
                        RunBatchCreate();
                    }
                    break;

                case RequestType.PatchEntity:
                    if (useBatchPatch)
                    {
                        RunBatchPatch();
                    }
                    break;

                case RequestType.UploadEntityImage:
                    await UploadEntityImage(node);
                    return;

                case RequestType.UploadOtherImages:
                    await UploadEntityOtherImages(node);
                    return;

                case RequestType.FloorPlanExtrusion:
                    await PostExtrusionImage(node);
                    return;

                case RequestType.DeleteEntity:
                    if (useBatchDelete)
                    {
                        RunBatchDelete();
                    }
                    break;
            }

            _TasksPending--;
        }

        #region API Methods

        /// <summary>
        /// Standardized handling of requests
        /// Use if you don't need a return value
        /// </summary>
        /// <param name="requestAction"></param>
        /// <param name="taskType"></param>
        /// <param name="passThruObj"></param>
        /// <returns></returns>
        private static async Task APIPerformRequest(Func<Task<SimpleWebResult>> requestAction, RequestType taskType, object passThruObj = null)
        {
            SimpleWebResult result = await requestAction();
            var processTask = ProcessWebResult(result, requestAction, taskType, passThruObj);
            await processTask;
        }

        /// <summary>
        /// Standardized handling of requests
        /// For request conditions when you need return return values: e.g. <code>ResendConfirmationCode</code>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="requestAction"></param>
        /// <param name="taskType"></param>
        /// <param name="passThruObj"></param>
        /// <returns></returns>
        private static async Task<T> APIPerformRequest<T>(Func<Task<SimpleWebResult>> requestAction, RequestType taskType,
            object passThruObj = null, string collectionName = "")
        {

            SimpleWebResult result = await requestAction();
            var processTask = ProcessWebResult(result, requestAction, taskType, passThruObj);
            result = await processTask;

            // Only bool and SimpleWebResult are supported for T. Any other type yields default(T)
            // after the request and its processing still run.
            if (typeof(T) == typeof(bool))
            {
                // For bool the answer is isSuccess of the final, possibly retried, result.
                return (T)Convert.ChangeType(result.isSuccess, typeof(T));
            }
            else if (typeof(T) == typeof(SimpleWebResult))
            {
                return (T)Convert.ChangeType(result, typeof(T));
            }

            return default;
        }

        /// <summary>
        /// Async method for verifying the result of an API Request for Success / Failed and performing the associated tasks.
        /// </summary>
        /// <param name="result"></param>
        /// <param name="requestAction"></param>
        /// <param name="requestType"></param>
        /// <param name="passThruObj"></param>
        /// <returns></returns>
        private static async Task<SimpleWebResult> ProcessWebResult(SimpleWebResult result, Func<Task<SimpleWebResult>> requestAction, RequestType requestType, object passThruObj)
        {
            /// Second exception here is related to direct sibling selection when we are trying to access the linez from a different renderer
            /// As the linez are children of the workspace node, that should trigger the `descendents` call to retrieve all sibling nodes. 
            /// However this condition showcases a time based issue in which the server hasnt updated yet and we need to trigger the descendents call
            if (result.isSuccess || result.Uri.ToString().Contains("linez"))
            {
                await ProcessResult(result, requestType, passThruObj);
            }
            else if (result.Code == 404 && result.Uri.ToString().Contains("descendants"))
            {
                await ProcessResult(result, requestType, passThruObj);
            }
            else
            {
                // ProcessFail may return a different result when the lost-connection popup re-ran
                // the request. Any other branch returns the original result unchanged.
                SimpleWebResult result2 = await ProcessFail(result, requestAction);

                // If by chance even after ProcessFail, if the result changed then new request was made and succeeded, so set the result accordingly.
                // Removing this condition/early return will cause bug scenario.
                //  If a Patch was failed and an event timeout popup is displayed to user, if the user logged out prior to this popup then unity editor is restarted,
                //  then upon re launch the node will be ready to reload into workspace but will fail due to the token being expired.
                if (result2.Code != result.Code)
                {
                    return await ProcessWebResult(result2, requestAction, requestType, passThruObj); 
                }
            }

            // Returns the original result even on failure, so callers see isSuccess false and the
            // original code.
            return result;
        }

        /// <summary>
        /// Processes the result of a valid API request based on its given RequestType. Will also return the NodeModels affected.
        /// </summary>
        /// <param name="result"></param>
        /// <param name="requestType"></param>
        /// <param name="passThruObj"></param>
        /// <returns></returns>
        public static async Task<NodeModel[]> ProcessResult(SimpleWebResult result, RequestType requestType, object passThruObj = null)
        {
            NodeModel[] effectedModels = null;

            switch (requestType)
            {
                case RequestType.CreateEntity:
                case RequestType.PatchEntity:
                case RequestType.GetEntity:
                    effectedModels = await ProcessEntities(result);
                    break;
                case RequestType.DeleteEntity:
                    (NodeType type, List<string> delList) = ((NodeType, List<string>))passThruObj;
                    foreach (string nodeUuId in delList)
                    {
                        await ProcessDeletedEntity(type, nodeUuId);
                    }
                    break;
                case RequestType.FloorPlanExtrusion:
                    NodeModel floorNode = (NodeModel)passThruObj;
                    ProcessExtrusionData(result, floorNode);
                    break;
                case RequestType.UploadEntityImage:
                    await ProcessUploadEntityImage(result);
                    break;
                case RequestType.UploadOtherImages:
                    await ProcessUploadEntityImageOther(result);
                    break;
                case RequestType.GetExportDesignBoard:
                    ProcessExportedDesignBoard(result);
                    break;
            }
            // Only create, patch and get return affected models. Every other request type returns
            // null.
            return effectedModels;
        }

        /// <summary>
        /// Handle failed API requests. 
        /// </summary>
        /// <param name="result"></param>
        /// <param name="failedRequestAction"></param>
        /// <returns></returns>
        private static async Task<SimpleWebResult> ProcessFail(SimpleWebResult result, Func<Task<SimpleWebResult>> failedRequestAction)
        {
            // 404 already deleted, 422 linked to deleted parent (or other related errors in json.source)
            if (result.Code == 404 || result.Code == 422)
            {
                // The error handler swallows malformed JSON, so capiErrs can be null and the
                // per-error cleanup is then skipped.
                List<CAPIError> capiErrs = JsonConvert.DeserializeObject<List<CAPIError>>(result.Message, new JsonSerializerSettings
                {
                    Error = (sender, error) =>
                    {
                        error.ErrorContext.Handled = true;
                        Debug.LogError("Failed to json deserialize error response from server!");
                    }
                });
                if (capiErrs != null)
                {
                    foreach (CAPIError capiErr in capiErrs)
                    {
                        switch (capiErr.status)
                        {
                            case 404:
                                // source.type arrives as a lowercase plural, for example "floors".
                                // It becomes "Floor" by uppercasing the first letter and dropping
                                // one trailing 's'. It must be non-empty, or indexing [0] throws.
                                StringBuilder nodeName = new StringBuilder(capiErr.source.type);
                                nodeName[0] = char.ToUpper(capiErr.source.type[0]);

                                if (nodeName[nodeName.Length - 1] == 's')
                                {
                                    nodeName.Remove(nodeName.Length - 1, 1);
                                }

                                // Enum.Parse throws if the singularized name is not a NodeType
                                // member.
                                NodeType nodeType = (NodeType)Enum.Parse(typeof(NodeType), nodeName.ToString());

                                NodeModel nodeToDelete = UserData.GetNode(nodeType, capiErr.source.id);
                                if (nodeToDelete != null && nodeToDelete.NodeSync != null)
                                {
                                    // The scene object goes first, then the model is removed from
                                    // UserData, because the server says the entity no longer
                                    // exists.
                                    nodeToDelete.NodeSync.DeleteMe();
                                }

                                UserData.RemoveNode(nodeType, capiErr.source.id);
                                break;
                            // A conflict leaves the node in place. It is marked as neither local
                            // nor pending patch, and a copy is re-added, so it is not re-sent as a
                            // create or patch.
                            case 409:
                                nodeName = new StringBuilder(capiErr.source.type);
                                nodeName[0] = char.ToUpper(capiErr.source.type[0]);

                                if (nodeName[nodeName.Length - 1] == 's')
                                {
                                    nodeName.Remove(nodeName.Length - 1, 1);
                                }

                                NodeModel failedNode = UserData.GetNode((NodeType)Enum.Parse(typeof(NodeType), nodeName.ToString()), capiErr.source.id);
                                if (failedNode != null)
                                {
                                    failedNode.IsLocal = false;
                                    failedNode.IsPatch = false;
                                    UserData.AddLocalNode(failedNode.Copy());
                                }
                                break;
                        }
                    }
                }
            }
            else if (!CAPI.IsConnected(result.Code))
            {
                string noConnectionCode = $"{result.Code}";
                SimpleWebResult dsResult = await DesignWithBubblesService.Instance.ShowLostConnectionPopup(failedRequestAction, noConnectionCode);
                if (dsResult != null)
                    return dsResult;
            }
            else if (result.Code == 423) // Session ended
            {
                await ForceLogout();
                Messenger.SendMessage("ShowPopup", "SessionEnded");
            }
            else if (result.Code == 401) // Session no longer authenticated
            {
                await ForceLogout();
            }
            return result;
        }

        /// <summary>
        /// async void, so callers cannot await it and exceptions are not returned to them. The
        /// server logout runs only when a user exists, and the local user is cleared either way.
        /// </summary>
        public static async void LogOut_RunAllBatchRoutes(string filter, object[] parameters)
        {
            if (UserData.User != null)
            {
                await LogOut(UserData.User.id);
            }

            UserData.User = null;

            Messenger.SendMessage("HidePopup", "WorkspacesMenu");

            await ForceLogout();
        }


        /// <summary>
        /// Forces to logout from ongoing session. Handles scene transition (MECleanup) and HomeScreen reset (with no internet connection).
        /// </summary>
        public static Task ForceLogout()
        {
            if (ForceLogoutTask == null || ForceLogoutTask.IsCompleted)
            {
                ForceLogoutTask = LogoutRoutine();
            }
            return ForceLogoutTask;
        }

        /// <summary>
        /// Runs synchronously and returns an already completed task. The ME is closed first, when a
        /// FloorManager exists, so the scene is torn down before LOGOUT and the login popup.
        /// </summary>
        private static Task LogoutRoutine()
        {
            if (FloorManager.Instance)
            {
                Messenger.SendMessage("CloseMEOnDisconnect");
                // Clearing the instance keeps a second logout from sending CloseMEOnDisconnect
                // again.
                FloorManager.Instance = null;
            }

            Messenger.SendMessage("LOGOUT");
            Messenger.SendMessage("HidePopup", "ProgressBar");
            Messenger.SendMessage("ShowPopup", "Login");
            return Task.CompletedTask;
        }

        public static async Task<SimpleWebResult> SignUp(string email, string password)
        {
            return await APIPerformRequest<SimpleWebResult>(
                async () => await CAPI.SignUp(email, password, BubblesClientInfo), RequestType.SignUp);
        }

        public static async Task<SimpleWebResult> LogIn(string email, string password, bool storeUserLoginData = true)
        {
            return await APIPerformRequest<SimpleWebResult>(
                async () => await CAPI.LogIn(
                    email: email,
                    password: password,
                    clientInfo: BubblesClientInfo,
                    storeUserLoginData: storeUserLoginData), RequestType.LogIn);
        }

        public static async Task<SimpleWebResult> VerifyUser(string email, string password, string confirmationCode, bool storeUserLoginData = true)
        {
            SimpleWebResult result = await APIPerformRequest<SimpleWebResult>(
                async () => await CAPI.VerifyUser(
                    email: email,
                    password: password,
                    confirmationCode: confirmationCode,
                    clientInfo: BubblesClientInfo, 
                    storeUserLoginData: storeUserLoginData),
                RequestType.VerifyUser, 0);

            return result;
        }

        public static async Task<bool> ResetEmail(string userUUID, string email, string password)
        {
            bool result = await APIPerformRequest<bool>(
                async () => await CAPI.ResetEmail(userUUID, email, password, BubblesClientInfo),
                RequestType.ResetEmail);

            return result;
        }

        public static async Task<bool> ChangePassword(string userUUID, string email, string currentPassword, string newPassword)
        {
            bool result = await APIPerformRequest<bool>(
                async () => await CAPI.ChangePassword(userUUID, email, currentPassword, newPassword, BubblesClientInfo),
                RequestType.ChangePassword);

            return result;
        }

        public static async Task<SimpleWebResult> ForgotPassword(string email)
        {
            SimpleWebResult result = await APIPerformRequest<SimpleWebResult>(
                async () => await CAPI.ForgotPassword(email, BubblesClientInfo), RequestType.ForgotPassword);

            return result;
        }

        public static async Task<SimpleWebResult> ResendConfirmationCode(string email)
        {
            SimpleWebResult result = await APIPerformRequest<SimpleWebResult>(
                async () => await CAPI.ResendConfirmationCode(email, BubblesClientInfo), RequestType.ResendConfirmationCode);

            return result;
        }

        public static async Task<SimpleWebResult> GetHandoverToken(string userUUID)
        {
            return await APIPerformRequest<SimpleWebResult>(
                () => CAPI.GetHandoverToken(userUUID, BubblesClientInfo), RequestType.GetHandoverToken);
        }

        public static async Task<bool> LogOut(string userUUID)
        {
            return await APIPerformRequest<bool>(
                () => CAPI.LogOut(userUUID, BubblesClientInfo), RequestType.LogOut);
        }

        public static async Task<bool> OpenAuthorizedURL(string userUUID, string redirectPath)
        {
            // With no user id, or when the handover token request fails, the URL is opened without
            // a token and false is returned.
            if (!string.IsNullOrEmpty(userUUID))
            {
                SimpleWebResult uuidResult = await GetHandoverToken(userUUID);
                if (uuidResult.isSuccess)
                {
                    CAPIToken token = JsonConvert.DeserializeObject<CAPIToken>(uuidResult.Message, JSONHelper.GetDefaultJSONSetting);
                    Uri capiURL = CAPI.GenerateCAPIAppURL(redirectPath, token, BubblesClientInfo);
                    Application.OpenURL(capiURL.AbsoluteUri);
                    return true;
                }
            }

            // User is not logged in or they logged out while viewing URL
            Application.OpenURL(CAPI.GenerateCAPIAppURL(redirectPath, BubblesClientInfo).AbsoluteUri);
            return false;
        }

        /// <summary>
        /// Run the create loop - Added to queue and starts coroutine if necessary
        /// </summary>
        public static void RunBatchCreate()
        {
            RunBatchRoute(BatchType.Create);
        }

        /// <summary>
        /// Run the patch loop - Added to queue and starts coroutine if necessary
        /// </summary>
        public static void RunBatchPatch()
        {
            RunBatchRoute(BatchType.Patch);
        }

        /// <summary>
        /// Run the delete loop - Added to queue and starts coroutine if necessary
        /// </summary>
        public static void RunBatchDelete()
        {
            RunBatchRoute(BatchType.Delete);
        }

        /// <summary>
        /// Run all batch loops - Added to queue and starts coroutine if necessary
        /// </summary>
        public static void RunAllBatchRoutes()
        {
            RunBatchCreate();
            RunBatchPatch();
            RunBatchDelete();
        }

        /// <summary>
        /// Adds route to the queue and starts each action - if needed
        /// </summary>
        /// <param name="batchType"></param>
        public static void RunBatchRoute(BatchType batchType)
        {
            AddBatchRouteToQueue(batchType);
            if (BatchTask == null || BatchTask.IsCompleted)
            {
                BatchTask = BatchProcessNodes();
            }
        }

        public static void AddBatchRouteToQueue(BatchType batchType)
        {
            // Duplicate routes are dropped, so repeated calls before processing collapse into one
            // pass.
            if (!BatchQueue.Contains(batchType))
            {
                BatchQueue.Enqueue(batchType);
            }
        }

        /// <summary>
        /// Drains the route queue for up to 30 seconds. Routes still queued afterwards stay there
        /// until the next RunBatchRoute call starts a new task.
        /// </summary>
        private static async Task BatchProcessNodes()
        {
            if (BatchQueue == null || BatchQueue.Count == 0) return;

            // BatchTaskStarted is sent before the delay, and the finally block guarantees a
            // matching BatchTaskEnded. If the queue is empty at entry, neither is sent.
            Messenger.SendMessage("BatchTaskStarted");

            // A one-second pause lets rapid edits pile up so they go out together in one batch.
            await Task.Delay(1000);

            try
            {
                long batchStartTimeStamp = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                long batchCurrTimeStamp = DateTimeOffset.Now.ToUnixTimeMilliseconds();

                // The time check comes before the refresh, so a route already dequeued can overrun
                // the 30 s window by its own request time.
                while ((batchCurrTimeStamp - batchStartTimeStamp) < 30000)
                {
                    batchCurrTimeStamp = DateTimeOffset.Now.ToUnixTimeMilliseconds();

                    if (BatchQueue == null || BatchQueue.Count == 0)
                    {
                        break;
                    }

                    BatchType currentRoute = BatchQueue.Dequeue();

                    bool doBatchCreate = false;
                    bool doBatchPatch = false;
                    bool doBatchDelete = false;
                    Dictionary<NodeType, List<string>> routeNodesBatchDict = null;

                    // make sure all our batch workloads are updated before creating our batch routes
                    switch (currentRoute)
                    {
                        case BatchType.Create:
                            (doBatchPatch, doBatchDelete, routeNodesBatchDict) = await UserData.GetCreateBatch();
                            break;
                        case BatchType.Patch:
                            (doBatchPatch, doBatchDelete, routeNodesBatchDict) = await UserData.GetPatchBatch();
                            break;
                        case BatchType.Delete:
                            (doBatchPatch, doBatchDelete, routeNodesBatchDict) = await UserData.GetDeleteBatch();
                            break;
                    }

                    // With nothing to send for this route, the flagged routes are queued, followed
                    // by this route again, so it is retried after them.
                    if (routeNodesBatchDict == null || routeNodesBatchDict.Count == 0)
                    {
                        if (doBatchCreate)
                        {
                            AddBatchRouteToQueue(BatchType.Create);
                            AddBatchRouteToQueue(currentRoute);
                        }

                        if (doBatchPatch)
                        {
                            AddBatchRouteToQueue(BatchType.Patch);
                            AddBatchRouteToQueue(currentRoute);
                        }

                        if (doBatchDelete)
                        {
                            AddBatchRouteToQueue(BatchType.Delete);
                            AddBatchRouteToQueue(currentRoute);
                        }
                    }
                    else
                    {
                        // Casting the loop index to NodeType assumes the enum values run 0..n-1 in
                        // declaration order.
                        string[] types = Enum.GetNames(typeof(NodeType));

                        bool shouldRequeueBatchRoute = false;

                        for (int i = 0; i < types.Length; i++)
                        {
                            NodeType nodeType = (NodeType)i;
                            if (routeNodesBatchDict.ContainsKey(nodeType))
                            {
                                long startTimeStamp = DateTimeOffset.Now.ToUnixTimeMilliseconds();

                                switch (currentRoute)
                                {
                                    case BatchType.Create:
                                        shouldRequeueBatchRoute = await APIRequest_BatchCreate(nodeType, routeNodesBatchDict[nodeType]);
                                        break;
                                    case BatchType.Patch:
                                        shouldRequeueBatchRoute = await APIRequest_BatchPatch(nodeType, routeNodesBatchDict[nodeType]);
                                        break;
                                    case BatchType.Delete:
                                        shouldRequeueBatchRoute = await APIRequest_BatchDelete(nodeType, routeNodesBatchDict[nodeType]);
                                        break;
                                }

                                long currentTimeStamp = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                                Debug.Log($"{LogManager.LogFilter}[BATCH][BATCH-{currentRoute}]-{nodeType} - Ended after {currentTimeStamp - startTimeStamp} ms");

                                // Only the first type with pending nodes is sent per dequeue. The
                                // route is requeued when that type produced a request, so the
                                // remaining types go out on later passes.
                                break; //only patch one type per path
                            }
                        }

                        // A route whose request was built goes back on the queue to handle any
                        // further types. False, meaning an empty batch, ends this route.
                        if (shouldRequeueBatchRoute && !BatchQueue.Contains(currentRoute))
                        {
                            BatchQueue.Enqueue(currentRoute);
                        }
                    }
                }
            }
            finally
            {
                Messenger.SendMessage("BatchTaskEnded"); //send event for when tasks have ended.
            }
        }


        /// <summary>
        /// Creates a Batch APIRequest via POST - Does not post limit violations
        /// </summary>
        /// <param name="type"></param>
        /// <param name="newNodeList"></param>
        private static async Task<bool> APIRequest_BatchCreate(NodeType type, List<string> newNodeList)
        {
            BaseEntity batchBaseEntity = new BaseEntity();

            int nodeCount = 0;
            NodeModel node = null;
            foreach (string newNodeId in newNodeList)
            {
                // The indexer throws if a listed id is missing from MENodes for this type.
                node = UserData.MENodes[type][newNodeId];

                // Check for extrusion data
                if (node != null && node.PendingTasks.Contains(RequestType.CreateEntity))
                {
                    // A floor may not be created without extrusion data. It is switched to an
                    // extrusion task instead and left out of this batch.
                    if (node.Type == NodeType.Floor && node.ExtrusionData == null)
                    {
                        node.PendingTasks = new List<RequestType> { RequestType.FloorPlanExtrusion };
                        Debug.LogError("Extrusion Data was missing on floor node [" + node.UuId + ". Re-extruding floorplan!]");
                        await PerformNodeTask(node);
                        continue;
                    }

                    CAPIHelper.GetEntityData(node.PatchFields, node, ref batchBaseEntity);
                    // Sent: a change made from here on is a patch.
                    node.IsLocal = false;
                    nodeCount++;
                }
            }

            // An empty entity, for example when every node was skipped, sends nothing and returns
            // false so the route is not requeued.
            if (batchBaseEntity.IsEmpty()) return false;

            // Chunks run in parallel. Each response is merged through ProcessResult on its own.
            List<BaseEntity> businessRuleCompliantEntities = GetValidBaseEntities(batchBaseEntity);

            List<Task> taskPool = new List<Task>();
            foreach (var entity in businessRuleCompliantEntities)
            {
                Func<Task<SimpleWebResult>> batchAction = async () =>
                {
                    return await CAPI.CreateEntities(UserData.User.id, UserData.CurrentWorkspaceNode.UuId, entity, BubblesClientInfo);
                };

                Debug.Log($"{LogManager.LogFilter}[BATCH][BATCH-CREATE]-{type}: {nodeCount} Nodes - Started");
                taskPool.Add(APIPerformRequest(batchAction, RequestType.CreateEntity));
            }
            await Task.WhenAll(taskPool);

            return true;
        }

        /// <summary>
        /// Creates a Batch APIRequest via PATCH - Does not patch limit violations
        /// </summary>
        /// <param name="type"></param>
        /// <param name="editNodeList"></param>
        private static async Task<bool> APIRequest_BatchPatch(NodeType type, List<string> editNodeList)
        {
            BaseEntity entityForBatch = new BaseEntity();

            int nodeCount = 0;
            NodeModel node;
            foreach (string uuid in editNodeList)
            {
                node = UserData.GetNode(type, uuid);

                /// Responsible for sorting the `IsPatch` state of the models based on the 
                /// PendingTasks - performed for all model types for consistency, but can be refactored if necessary.
                if(node != null)
                {
                    // Brings IsPatch in line with PendingTasks before deciding whether the node
                    // has fields to send.
                    NodeTaskScheduler.UpdatePendingNodeTasks(node); 
                }
                
                if (node != null)
                {
                    // Nothing to send, so the node is no longer treated as pending patch.
                    if (node.PatchFields == null || node.PatchFields.Count == 0)
                    {
                        node.IsPatch = false;
                        continue;
                    }
                    // The UUID must be among the patch fields so the server can identify which
                    // entity each patch targets.
                    if (!node.PatchFields.Contains(NodeField.UUID)) node.PatchFields.Add(NodeField.UUID);
                    CAPIHelper.GetEntityData(node.PatchFields, node, ref entityForBatch);
                    // Sent: a change made from here on marks the node again.
                    node.IsPatch = false;
                    nodeCount++;
                }
            }

            if (entityForBatch.IsEmpty()) return false;

            // Workspaces are patched one at a time through their own route, in sequence, and are
            // not split.
            if (type == NodeType.Workspace)
            {
                foreach (NodeModel wData in entityForBatch.workspaces)
                {
                    Func<Task<SimpleWebResult>> batchAction = async () => {
                        return await CAPI.PatchWorkspace(UserData.User.id, UserData.CurrentWorkspaceNode.UuId, wData, BubblesClientInfo);
                    };
                    Debug.Log($"{LogManager.LogFilter}[BATCH][BATCH-PATCH]-{type}: {nodeCount} Nodes - Started");
                    await APIPerformRequest(batchAction, RequestType.PatchEntity);
                }
            }
            else
            {
                List<BaseEntity> businessRuleCompliantEntities = GetValidBaseEntities(entityForBatch);
                
                List<Task> taskPool = new List<Task>();

                foreach (var entity in businessRuleCompliantEntities)
                {
                    Func<Task<SimpleWebResult>> batchAction = async () =>
                    {
                        return await CAPI.PatchEntities(UserData.User.id, UserData.CurrentWorkspaceNode.UuId, entity, BubblesClientInfo);
                    };

                    Debug.Log($"{LogManager.LogFilter}[BATCH][BATCH-PATCH]-{type}: {nodeCount} Nodes - Started");
                    taskPool.Add(APIPerformRequest(batchAction, RequestType.PatchEntity));
                }

                await Task.WhenAll(taskPool);
            }

            return true;
        }

        /// <summary>
        /// Creates a Batch APIRequest via DELETE - Does not Delete limit violations
        /// </summary>
        /// <param name="type"></param>
        /// <param name="delList"></param>
        private static async Task<bool> APIRequest_BatchDelete(NodeType type, List<string> delList)
        {
            BaseEntity entityForBatch = new BaseEntity();

            // Only ids are sent. The node models are removed locally after the response in
            // ProcessDeletedEntity.
            foreach (string uuid in delList)
            {
                CAPIHelper.GetEntityData(uuid, type, ref entityForBatch);
            }

            if (entityForBatch.IsEmpty()) return false;

            Debug.Log($"{LogManager.LogFilter}[BATCH][BATCH-DELETE]-{type}: {delList.Count} Nodes - Started");

            await APIPerformRequest(async () =>
            {
                return await CAPI.DeleteEntities(UserData.User.id, UserData.CurrentWorkspaceNode.UuId, entityForBatch, BubblesClientInfo);
            }, RequestType.DeleteEntity, (type, delList));
            return true;
        }

        private static List<BaseEntity> GetValidBaseEntities(BaseEntity entity)
        {
            int nodeAvgSize = 30000;
            // 2^20 is 1048576 bytes, and integer division by 30000 gives 34, so each request
            // carries at most 34 nodes in total across all types.
            int maxCount = ((int)Math.Round(Math.Pow(2, 20))) / nodeAvgSize;
            return GetSplitEntities(entity, maxCount);
        }

        /// <summary>
        /// Splits one BaseEntity into several, none holding more than maxCount nodes summed across
        /// all lists. With maxCount 34, 10 floors and 40 rooms give [10 floors + 24 rooms], then
        /// [16 rooms]. The first entity is created up front, so the result always has at least one
        /// element, even for empty input.
        /// </summary>
        public static List<BaseEntity> GetSplitEntities(BaseEntity entity, int maxCount)
        {
            List<BaseEntity> entityArr = new List<BaseEntity> { new BaseEntity() };

            // e indexes the entity that currently takes overflow-free nodes, and o counts how many
            // nodes that entity already holds.
            int e = 0;
            int o = 0;
            // Types are visited in enum declaration order. That order decides which types share
            // the first entity and which spill into later ones.
            var nodeTypes = Enum.GetValues(typeof(NodeType)).Cast<NodeType>().ToList();

            bool complyWithMaxNodeSize = false;
            int leftoverCount = 0;
            foreach (var type in nodeTypes)
            {
                // Reset per type. For a null list GetLeftoverCount returns (false, 0), so the type
                // adds nothing and o is unchanged.
                leftoverCount = 0;
                // use of tuple here avoids use of ref params (not allowed with out variables) and removes all duplicated code
                switch (type)
                {
                    case NodeType.Competition:
                        (complyWithMaxNodeSize, leftoverCount) = GetLeftoverCount(entity.competitions, o, maxCount);
                        break;
                    case NodeType.Workspace:
                        (complyWithMaxNodeSize, leftoverCount) = GetLeftoverCount(entity.workspaces, o, maxCount);
                        break;
                    case NodeType.Folder:
                        (complyWithMaxNodeSize, leftoverCount) = GetLeftoverCount(entity.folders, o, maxCount);
                        break;
                    case NodeType.Project:
                        (complyWithMaxNodeSize, leftoverCount) = GetLeftoverCount(entity.projects, o, maxCount);
                        break;
                    case NodeType.Floor:
                        (complyWithMaxNodeSize, leftoverCount) = GetLeftoverCount(entity.floors, o, maxCount);
                        break;
                    case NodeType.FloorPlan:
                        (complyWithMaxNodeSize, leftoverCount) = GetLeftoverCount(entity.floorPlans, o, maxCount);
                        break;
                    case NodeType.Asset:
                        (complyWithMaxNodeSize, leftoverCount) = GetLeftoverCount(entity.assets, o, maxCount);
                        break;
                    case NodeType.SmartIcon:
                        (complyWithMaxNodeSize, leftoverCount) = GetLeftoverCount(entity.smartIcons, o, maxCount);
                        break;
                    case NodeType.Room:
                        (complyWithMaxNodeSize, leftoverCount) = GetLeftoverCount(entity.rooms, o, maxCount);
                        break;
                    // Types without a list on BaseEntity are skipped entirely and never appear in
                    // any split entity.
                    default:
                        continue;
                }

                // Puts the first leftoverCount nodes of this type into the current entity, filling
                // it up to maxCount. ReplaceList overwrites, so each type's list is written at
                // most once per entity.
                if (leftoverCount > 0)
                {
                    var actionNodes = entity.GetList(type).GetRange(0, leftoverCount);
                    entityArr[e].ReplaceList(type, actionNodes);
                }

                // Once the limit is hit, the remaining nodes of this type go into fresh entities
                // of up to maxCount each. With 40 rooms and 24 already placed, startActionIndex is
                // 16, so one extra entity takes rooms 24 to 39.
                if (complyWithMaxNodeSize)
                {
                    var actionNodeList = entity.GetList(type);
                    // startActionIndex counts the nodes of this type still unplaced. leftoverCount
                    // is reused as the read offset into the list.
                    int startActionIndex = actionNodeList.Count - leftoverCount;
                    while (startActionIndex > 0)
                    {
                        List<NodeModel> actionNodes;
                        if (startActionIndex > maxCount)
                        {
                            actionNodes = actionNodeList.GetRange(leftoverCount, maxCount);
                            leftoverCount += maxCount;
                        }
                        else
                        {
                            actionNodes = actionNodeList.GetRange(leftoverCount, startActionIndex);
                            leftoverCount += startActionIndex;
                        }

                        // Subtracting maxCount even on the final partial chunk takes the counter
                        // to zero or below, which ends the loop.
                        startActionIndex -= maxCount;
                        BaseEntity tmpBaseEntity = new BaseEntity();
                        tmpBaseEntity.ReplaceList(type, actionNodes);
                        entityArr.Add(tmpBaseEntity);
                        e++;

                    }

                    // Nodes of the next type keep filling the last entity, so the running total
                    // is the size of that entity's final chunk.
                    o = startActionIndex + maxCount;
                }
                else
                {
                    // The limit was not hit, so the next type keeps filling the same entity after
                    // these nodes.
                    o += leftoverCount;
                }
            }

            return entityArr;
        }

        /// <summary>
        /// Returns whether adding this list to objCount already-placed nodes would exceed maxCount,
        /// and how many of its nodes still fit. With objCount 10, 40 items and max 34 the result is
        /// (true, 24); with 20 items it is (false, 20).
        /// </summary>
        private static (bool, int) GetLeftoverCount<T>(List<T> list, int objCount, int maxCount)
        {
            bool isLimitHit = false;
            int leftoverCount = 0;

            if (list == null) return (isLimitHit, leftoverCount);

            isLimitHit = objCount + list.Count > maxCount;
            // An exact fit, objCount + Count == maxCount, is not a hit, so the whole list is
            // taken.
            leftoverCount = isLimitHit ? maxCount - objCount : list.Count;

            return (isLimitHit, leftoverCount);
        }

        /// <summary>
        /// Request for a specific entity of a single node
        /// </summary>
        /// <returns></returns>
        private static async Task GetEntity(NodeModel node)
        {
            await APIPerformRequest(async () =>
            {
                return await CAPI.GetEntity(UserData.User.id, UserData.CurrentWorkspaceNode.UuId, node.UuId, node.Type.ToString().ToLower(), BubblesClientInfo);
            }, RequestType.GetEntity);
        }

        /// <summary>
        /// Upload the other images associated to the node
        /// </summary>
        /// <returns></returns>
        private static async Task UploadEntityOtherImages(NodeModel node)
        {
            // One upload is made per other image, all running in parallel. Each carries the parent
            // floor uuid and its own image_purpose.
            List<Task> taskList = new List<Task>();
            // create dict for floor uuid to send with the request for additional image
            Dictionary<string, string> otherParams = new Dictionary<string, string>();
            // add floor uuid to dict
            otherParams.Add("floor_uuid", node.ParentUuId);

            Task<Sprite> readSprite;
            foreach (var image in node.MyOtherImages)
            {
                // TextureManager.Read runs synchronously, so awaiting the FromResult task adds no
                // real asynchrony.
                readSprite = Task.FromResult(TextureManager.Read(image.ImageUUID));
                Sprite otherImageSprite = await readSprite;
                // copy the base params so that the underlying params are not modified
                Dictionary<string, string> otherImageParams = new Dictionary<string, string>();
                // loop over the base params
                foreach (var param in otherParams)
                {
                    otherImageParams.Add(param.Key, param.Value);
                }
                // add the purpose to the shallow copy not base to ensure it does not show in a request it should not
                otherImageParams.Add("image_purpose", image.ImagePurpose);
                Func<Task<SimpleWebResult>> requestAction = async () =>
                {
                    return await CAPI.UploadImage(UserData.User.id, UserData.CurrentWorkspaceNode.UuId, node.UuId, "otherimage", otherImageSprite.texture.EncodeToPNG(), BubblesClientInfo, 0, otherImageParams);
                };
                // Create the task for the additional image using the dict we populated earlier this function
                taskList.Add(APIPerformRequest(requestAction, RequestType.UploadOtherImages));
            }
            await Task.WhenAll(taskList);
        }

        /// <summary>
        /// Upload the image of an entity associated to the node
        /// </summary>
        /// <returns></returns>
        public static async Task UploadEntityImage(NodeModel node)
        {
            byte[] imageBytes = node.GetNewImage();

            // A null image means no new image is waiting, so nothing is uploaded.
            if (imageBytes == null) return;

            Dictionary<string, string> otherParams = null;
            // adding this condition to add the floor UUID to the request
            if (node.Type == NodeType.FloorPlan)
            {
                otherParams = new Dictionary<string, string>();
                otherParams.Add("floor_uuid", node.ParentUuId);
            }

            await APIPerformRequest(async () =>
            {
                return await CAPI.UploadImage(UserData.User.id, UserData.CurrentWorkspaceNode.UuId, node.UuId, node.Type.ToString().ToLower(), imageBytes, BubblesClientInfo, 0, otherParams);
            }, RequestType.UploadEntityImage);

            // Floor plans also upload their other images, after the main image request has
            // finished.
            if (node.Type == NodeType.FloorPlan)
            {
                await UploadEntityOtherImages(node);

                Messenger.SendMessage("AddFloorPlans");
            }

            if (node.Type == NodeType.SmartIcon)
            {
                Messenger.SendMessage("HidePopup", "ProgressBar");
            }

            if (node.Type == NodeType.Project)
            {
                Messenger.SendMessage("HidePopup", "", "", "ProgressBar");
                Messenger.SendMessage("OnCreateUpdateImage", node.id, "", node.id);
            }
        }

        private static async Task PostExtrusionImage(NodeModel node)
        {
            // Floors that already have extrusion data are not re-extruded.
            if (!string.IsNullOrEmpty(node.ExtrusionData)) return;

            Sprite floorImage = TextureManager.Read(node.ImageUUID);
            // Without a stored floor image there is nothing to extrude, so the request is skipped.
            if (floorImage == null) return;

            byte[] imageBytes = floorImage.texture.EncodeToPNG();

            await APIPerformRequest(async () =>
            {
                return await CAPI.UploadExtrusionImage(imageBytes, BubblesClientInfo);
            }, RequestType.FloorPlanExtrusion, node);
            return;
        }

        public static async Task<SimpleWebResult> GetURLImage(string imageURL)
        {
            SimpleWebResult result = await APIPerformRequest<SimpleWebResult>(
                async () => await CAPI.GetImage(imageURL, BubblesClientInfo),
                RequestType.GetUrlImage);
            return result;
        }

        /// <summary>
        /// Requests all entities associated with a user.
        /// </summary>
        /// <param name="userUUID"></param>
        /// <returns></returns>
        public static async Task<bool> GetWorkspaceEntities(string userUUID)
        {
            return await APIPerformRequest<bool>(() => CAPI.GetWorkspaces(userUUID, BubblesClientInfo), RequestType.GetEntity);
        }

        /// <summary>
        /// Triggers the ME HTTP request to load its nodes (local and cloud).
        /// </summary>
        /// <param name="userUUID"></param>
        /// <param name="workspaceUUID"></param>
        /// <param name="floorUUID"></param>
        /// <returns></returns>
        public static async Task<bool> GetMEEntities(string userUUID, string workspaceUUID, string floorUUID)
        {
            return await APIPerformRequest<bool>(() => CAPI.GetMENodes(userUUID, workspaceUUID, floorUUID, BubblesClientInfo), RequestType.GetEntity);
        }

        /// get SVG from the server
        public static async Task<SimpleWebResult> GetExportDesignBoard(string userUUID, string workspaceUUID, string floorUUID)
        {
            return await APIPerformRequest<SimpleWebResult>(async () => await CAPI.GetExportDesignBoard(userUUID, workspaceUUID, floorUUID, BubblesClientInfo), RequestType.GetExportDesignBoard);
        }

        /// <summary>
        /// Request an API (not user specific) key used for decrypting the AblyClient
        /// </summary>
        /// <returns>An API key used for decrypting the Access Ably Token that is needed for the AblyClient</returns>
        public static async Task<SimpleWebResult> GetAblyAPIKey()
        {
            return await APIPerformRequest<SimpleWebResult>(async () => await CAPI.GetAblyAPIKey(BubblesClientInfo), RequestType.GetAblyToken);
        }

        /// <summary>
        /// Request an Ably token that is required to access the AblyClient
        /// </summary>
        /// <returns>An Ably token</returns>
        public static async Task<SimpleWebResult> GetAblyToken()
        {
            return await APIPerformRequest<SimpleWebResult>(async () => await CAPI.GetAblyToken(BubblesClientInfo), RequestType.GetAblyToken);
        }

        /// <summary>
        /// Posts a Chat Message to a specific node's encoded ID via HTTP
        /// </summary>
        /// <param name="chatId"></param>
        /// <returns></returns>
        public static async Task<SimpleWebResult> PostChatHistoryById(string chatId, string message)
        {
            return await APIPerformRequest<SimpleWebResult>(async () => await CAPI.PostChatHistoryById(BubblesClientInfo, chatId, message), RequestType.GetProjectChatHistory);
        }

        public static async Task<SimpleWebResult> GetChatHistoryById(string chatId, int startIndex, int limit)
        {
            return await APIPerformRequest<SimpleWebResult>(async () => await  CAPI.GetChatHistoryById(BubblesClientInfo, chatId, startIndex, limit), RequestType.GetProjectChatHistory);
        }


        public static async Task<SimpleWebResult> GetUserImage(string imageUuId)
        {
            SimpleWebResult result = await APIPerformRequest<SimpleWebResult>(
                async () => await CAPI.GetUserImage(BubblesClientInfo, imageUuId),
                RequestType.GetUserImage);
            return result;
        }

        #endregion API Methods

        #region Process API Result Methods
        /// <summary>
        /// Deserializes the image data from an API Response and then sets it to the corresponding nodes of the models list in the order given.
        /// Unlike <code>ProcessResult</code> method, this version does not alter any UserData storage.
        /// </summary>
        /// <param name="result"></param>
        /// <param name="baseModel"></param>
        private static void ProcessImageData(string result, BaseModel baseModel)
        {
            CAPIBaseEntity capiBaseEntity = JsonConvert.DeserializeObject<CAPIBaseEntity>(result, JSONHelper.GetDefaultJSONSetting);
            if (baseModel.competitions != null)
                for (int i = 0; i < baseModel.competitions.Count; i++)
                {
                    baseModel.competitions[i].image = capiBaseEntity.competitions[i].image;
                    // The user's entry, if any: joined, submitted and the entry's project.
                    var entry = capiBaseEntity.competitions[i].entry;
                    baseModel.competitions[i].IsJoined = entry != null;
                    baseModel.competitions[i].IsSubmitted = entry != null && entry.submitted;
                    baseModel.competitions[i].CompetitonProjectId = entry?.projectId;
                    baseModel.competitions[i].Terms = capiBaseEntity.competitions[i].terms;
                }
            if (baseModel.workspaces != null)
                for (int i = 0; i < baseModel.workspaces.Count; i++)
                    baseModel.workspaces[i].image = capiBaseEntity.workspaces[i].image;
            if (baseModel.folders != null)
                for (int i = 0; i < baseModel.folders.Count; i++)
                    baseModel.folders[i].image = capiBaseEntity.folders[i].image;
            if (baseModel.projects != null)
                for (int i = 0; i < baseModel.projects.Count; i++)
                    baseModel.projects[i].image = capiBaseEntity.projects[i].image;
            if (baseModel.floors != null)
                for (int i = 0; i < baseModel.floors.Count; i++)
                {
                    baseModel.floors[i].image = capiBaseEntity.floors[i].image;
                    // store the floor plans data to the floor node for future ref
                    if (capiBaseEntity.floors[i].FloorPlans != null && capiBaseEntity.floors[i].FloorPlans.Length > 0)
                    {
                        baseModel.floors[i].myFloorPlansData = new List<FloorPlanData>();
                        for (int j = 0; j < capiBaseEntity.floors[i].FloorPlans.Length; j++)
                        {
                            baseModel.floors[i].myFloorPlansData.Add(capiBaseEntity.floors[i].FloorPlans[j]);
                        }
                    }
                }

            if (baseModel.smartIcons != null)
                for (int i = 0; i < baseModel.smartIcons.Count; i++)
                    baseModel.smartIcons[i].image = capiBaseEntity.smartIcons[i].image;
            if (baseModel.floorPlans != null)
                for (int i = 0; i < baseModel.floorPlans.Count; i++)
                {
                    baseModel.floorPlans[i].image = capiBaseEntity.floorPlans[i].image;
                    // otherImages is read without a null check, so a floor plan response must
                    // include that array.
                    if (capiBaseEntity.floorPlans[i].otherImages.Length > 0)
                    {
                        baseModel.floorPlans[i].otherImagesData = new List<ImageEntityData>();
                        for (int j = 0; j < capiBaseEntity.floorPlans[i].otherImages.Length; j++)
                        {
                            baseModel.floorPlans[i].otherImagesData.Add(capiBaseEntity.floorPlans[i].otherImages[j]);
                        }
                    }
                }
        }

        /// <summary>
        /// Merges a create, patch or get response into UserData and returns the affected nodes once
        /// each has been marked as synced.
        /// </summary>
        private static async Task<NodeModel[]> ProcessEntities(SimpleWebResult result)
        {
            if (string.IsNullOrEmpty(result.Message))
            {
                return null;
            }

            // Reaches here through ProcessWebResult's descendants-404 path. It reports the current
            // floor as not found and merges nothing.
            if (result.Code == 404 && result.Uri.ToString().Contains("descendants"))
            {
                Messenger.SendMessage("FloorNotFound", UserData.CurrentFloorNode.UuId);
                return null;
            }

            BaseModel baseModel = JsonConvert.DeserializeObject<BaseModel>(result.Message, JSONHelper.GetDefaultJSONSetting);
            ProcessImageData(result.Message, baseModel);

            List<NodeModel> remoteNodes = await baseModel.GetNodeModelsAsync();

            if (remoteNodes == null || remoteNodes.Count == 0)
            {
                return null;
            }

            List<Task<NodeModel>> createTasks = new List<Task<NodeModel>>();

            // Nodes are merged into UserData and linked to their parents before CreateLocalNode
            // runs, so its lookups find the merged state.
            await ProcessNodes(remoteNodes);

            foreach (NodeModel node in remoteNodes)
            {
                var createTask = CreateLocalNode(node);
                createTasks.Add(createTask);
            }

            /// When conditions are met, FloorManager Instance will be created
            /// We need to wait for the Instance to have all data in place before creating rooms.
            if (baseModel.assets != null && UserData.MENodes?.ContainsKey(NodeType.Room) != true)
            {
                Messenger.SendMessage("FloorManagerCreateRooms");
            }

            // Overriding the user.json custom library here if we are processing a new json from workspaces
            if (baseModel.workspaces != null)
            {
                UserData.SetCustomLibrary(result.Message);
            }

            return await Task.WhenAll(createTasks);
        }

        public static async Task<NodeModel[]> ProcessSharedWithMeEntities(SimpleWebResult result)
        {
            if (string.IsNullOrEmpty(result.Message)) return null;

            // The shared list is rebuilt from scratch on every call, so nodes missing from this
            // response drop off it.
            if (UserData.SharedWithMeUINodes == null) UserData.SharedWithMeUINodes = new List<string>();
            else UserData.SharedWithMeUINodes.Clear();

            BaseModel baseModel = JsonConvert.DeserializeObject<BaseModel>(result.Message, JSONHelper.GetDefaultJSONSetting);
            ProcessImageData(result.Message, baseModel);

            List<NodeModel> remoteNodes = await baseModel.GetNodeModelsAsync();

            if (remoteNodes == null || remoteNodes.Count == 0)
            {
                return null;
            }

            List<Task<NodeModel>> createTasks = new List<Task<NodeModel>>();

            await ProcessNodesSharedWithMe(remoteNodes);

            foreach (NodeModel node in remoteNodes)
            {
                var createTask = CreateLocalNode(node);
                createTasks.Add(createTask);
            }

            return await Task.WhenAll(createTasks);
        }

        /// <summary>
        /// Processes the deleted nodes from any user request. Simply looks up the node and its parent node and removes it from storage.
        /// </summary>
        /// <param name="nodeType"></param>
        /// <param name="nodeUuId"></param>
        /// <returns></returns>
        public static Task ProcessDeletedEntity(NodeType nodeType, string nodeUuId)
        {
            NodeModel deleteNode = UserData.GetNode(nodeType, nodeUuId);
            if (deleteNode != null)
            {
                var parentNode = UserData.GetNode(deleteNode.ParentType, deleteNode.ParentUuId);
                if (parentNode != null)
                {
                    parentNode.RemoveChild(deleteNode.UuId);
                }

                UserData.RemoveNode(deleteNode);
                
                if (deleteNode.NodeSync != null)
                {
                    UnityEngine.Object.Destroy(deleteNode.NodeSync.gameObject);
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Processes the API result of a valid extrude API request.
        /// </summary>
        /// <param name="result"></param>
        /// <param name="floorNode"></param>
        public static void ProcessExtrusionData(SimpleWebResult result, NodeModel floorNode)
        {

            // On success the raw response body becomes the floor's extrusion data and is converted
            // to assets. A floor with no scene object is marked as no longer local.
            if (result.isSuccess)
            {
                floorNode.ExtrusionData = result.Message;
                ExtrusionToAssets.ConvertExtrusionToAssets(floorNode, null);
                
                if (floorNode.NodeSync != null)
                {
                    NodeSync.UpdateNodeData(floorNode);
                }
                else
                { 
                    floorNode.isLocal = false; 
                }
            }
            else
            {
                Messenger.SendMessage("ShowPopup", "ExtrusionError", result, floorNode);
            }

        }

        /// <summary>
        /// Process API response for exported design board requests
        /// </summary>
        /// <param name="result"></param>
        public static void ProcessExportedDesignBoard(SimpleWebResult result)
        {
            Debug.Log($"ProcessExportedDesignBoard");
        }

        /// <summary>
        /// Method to use if the user has gone offline after sending an image to the API, but prior to it converting to a client-side texture.
        ///</summary>
        public static async Task ProcessUploadEntityImage(SimpleWebResult result)
        {
            if (string.IsNullOrEmpty(result.Message)) return;

            BaseModel baseModel = JsonConvert.DeserializeObject<BaseModel>(result.Message, JSONHelper.GetDefaultJSONSetting);
            ProcessImageData(result.Message, baseModel);

            List<NodeModel> remoteNodes = await baseModel.GetNodeModelsAsync();

            if (remoteNodes == null || remoteNodes.Count == 0) return;
            // Only the first returned node is treated as the uploaded one.
            NodeModel node = remoteNodes[0];
            NodeModel localNode = UserData.GetNode(node);

            await ProcessNodes(remoteNodes);

            // Throws if the uploaded node is not known locally.
            localNode.ClearTempImage();            
        }

        /// <summary>
        /// Method to process additional images
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public static async Task ProcessUploadEntityImageOther(SimpleWebResult result)
        {
            if (string.IsNullOrEmpty(result.Message)) 
                return;
            // Deserialize the server response
            BaseModel baseModel = JsonConvert.DeserializeObject<BaseModel>(result.Message, JSONHelper.GetDefaultJSONSetting);
            // Process base model: this method picks up all available data from the server call coming back to update internal models
            ProcessImageData(result.Message, baseModel);
            // Process Remote Node: this method only permits updating a single node at a time
            List<NodeModel> remoteNodes = await baseModel.GetNodeModelsAsync();
            if (remoteNodes == null || remoteNodes.Count == 0) return;
            // The response node is added or replaced in UserData before the local node is looked
            // up, so the lookup returns this stored node.
            await ProcessRemoteNodes(remoteNodes);
            NodeModel node = remoteNodes[0];
            // Serialize My Other Images --> Writes to response node (escape string json)
            node.otherImages = JsonConvert.SerializeObject(node.MyOtherImages);
            // Create Equivalent Local Node 
            NodeModel localNode = UserData.GetNode(node);
            List<ImageEntity> empty;
            if (localNode.MyOtherImages == null)
                // Create a an empty list for the local node: Caches to json in user
                localNode.MyOtherImages = empty = new List<ImageEntity>();
            if (node.MyOtherImages == null)
                // Create a an empty list for server responses if for some reason we missed it: Caches to json in user
                node.MyOtherImages = empty = new List<ImageEntity>();
            // Rename any existing textures where they now hold a new uuid because of a REPLACE action on the current image
            for (int i = 0; i < node.MyOtherImages.Count; i++)
            {
                for (int j = 0; j < localNode.MyOtherImages.Count; j++)
                {
                    // if the existing texture uuid has been updated for a specific image purpose
                    // swap the texture on the local node then update the local node json member
                    if (localNode.MyOtherImages[j].ImagePurpose == node.MyOtherImages[i].ImagePurpose &&
                        localNode.MyOtherImages[j].ImageUUID != node.MyOtherImages[i].ImageUUID)
                    {
                        // Rename the texture so that no duplicates are used
                        TextureManager.DestroyRenameTexturesLocal(localNode.MyOtherImages[j].ImageUUID, node.MyOtherImages[i].ImageUUID);
                        localNode.MyOtherImages[j] = node.MyOtherImages[i];
                        localNode.otherImages = JsonConvert.SerializeObject(localNode.MyOtherImages);
                    }
                }
            }
            UserData.ReplaceLocalNode(localNode);
        }

        /// <summary>
        /// Processes a workspace query request from a server response JSON to the users local model.
        /// Populates user data and sets each user node model. Should not be invoked for a local user, instead login to get remote nodes.
        /// </summary>
        /// <param name="responseNodes"></param>
        /// <returns></returns>
        public static Task ProcessNodes(List<NodeModel> responseNodes)
        {
            if (responseNodes == null) return Task.CompletedTask;

            foreach (NodeModel node in responseNodes)
            {
                if (!string.IsNullOrEmpty(node.ParentUuId))
                {
                    NodeModel parentNode = UserData.GetNode(node.ParentType, node.ParentUuId);
                    if (parentNode != null)
                    {
                        parentNode.AddChild(node);
                    }
                }

                NodeModel localNode = UserData.GetNode(node);

                if (localNode == null)
                {
                    UserData.AddLocalNode(node);
                }
                // A node changed after its request was sent keeps its newer state and its pending
                // patch.
                else if (!localNode.isPatch)
                {
                    // A value the reply holds at the model's default ("0" for a budget) is one it didn't carry.
                    var blank = new NodeModel();
                    // Walk down field members
                    foreach (var field in node.GetType().GetFields())
                    {
                        var responseValue = field.GetValue(node);
                        if (!(responseValue is bool) || (bool)responseValue == true)
                        {
                            if(responseValue != null && !Equals(responseValue, field.GetValue(blank)))
                                // If of type boolean then it will not be deserialized if false
                                field.SetValue(localNode, responseValue);
                        }
                    }

                    // Walk down properties
                    foreach (var property in node.GetType().GetProperties())
                    {
                        if (property.CanRead)
                        {
                            var responseValue = property.GetValue(node);
                            if (responseValue != null && property.CanWrite && !Equals(responseValue, property.GetValue(blank)))
                            {
                                property.SetValue(localNode, responseValue);
                            }
                        }
                    }
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Processes a shared-with-me query request from a server response JSON to the users local model.
        /// Populates user data and records each node as a shared-with-me UI node.
        /// </summary>
        /// <param name="responseNodes"></param>
        /// <returns></returns>
        public static Task ProcessNodesSharedWithMe(List<NodeModel> responseNodes)
        {
            if (responseNodes == null) return Task.CompletedTask;
            
            foreach (NodeModel node in responseNodes)
            {
                if (!string.IsNullOrEmpty(node.ParentUuId))
                {
                    var parentNode = UserData.GetNode(node.ParentType, node.ParentUuId);
                    if (parentNode != null)
                    {
                        parentNode.AddChild(node);
                    }
                }
                UserData.AddLocalNode(node);

                UserData.SharedWithMeUINodes.Add(node.id);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Marks a node as synced with the server and refreshes its image and sync data
        /// </summary>
        /// <param name="localNode"></param>
        /// <returns></returns>
        public static async Task<NodeModel> CreateLocalNode(NodeModel localNode)
        {
            localNode.IsLocal = false;
            localNode.IsPatch = false;

            //download the image for future use
            UpdateImage(localNode);

            if (localNode.NodeSync != null)
            {
                NodeSync.UpdateNodeData(localNode);
            }

            return localNode;
        }

        /// <summary>
        /// Marks a node as synced with the server and refreshes its image and sync data
        /// </summary>
        /// <param name="localNode"></param>
        /// <returns></returns>
        public static async Task<NodeModel> CreateLocalNodeSharedWithMe(NodeModel localNode)
        {
            localNode.IsLocal = false;
            localNode.IsPatch = false;

            //download the image for future use
            UpdateImage(localNode);

            if (localNode.NodeSync != null)
            {
                NodeSync.UpdateNodeData(localNode);
            }

            return localNode;
        }

        /// <summary>
        /// Processes the nodes as is. This is used in scenarios where we want to get a json result from the server and there are no non-local user nodes.
        /// Assumes that all provided nodes are true REST/Server nodes. Ensuring all direct children are associated with the parent node if any exist.
        /// </summary>
        /// <param name="responseNodes"></param>
        /// <returns></returns>
        public static Task ProcessRemoteNodes(List<NodeModel> responseNodes)
        {
            if (responseNodes == null) return Task.CompletedTask;

            foreach (NodeModel node in responseNodes)
            {
                if (!string.IsNullOrEmpty(node.ParentUuId))
                {
                    NodeModel parentNode = UserData.GetNode(node.ParentType, node.ParentUuId);
                    if (parentNode != null)
                    {
                        parentNode.AddChild(node);
                    }
                }

                UserData.AddLocalNode(node);
            }

            return Task.CompletedTask;
        }

        public static async void UpdateImage(NodeModel localNode)
        {
            // if local node does not use images
            if (!UserData.IsImageNode(localNode)) return;

            // ignore image loading for floorplans, floor and other images
            if (localNode.Type == NodeType.Floor) return;
            if (localNode.Type == NodeType.FloorPlan) return;

            //test is there is no image uuid or url or already local or uploading new one
            if (string.IsNullOrEmpty(localNode.ImageURL) || string.IsNullOrEmpty(localNode.ImageUUID)
            || TextureManager.FileExistsInDataFolder(localNode.ImageUUID)
            || (localNode.PendingTasks != null && localNode.PendingTasks.Contains(RequestType.UploadEntityImage))) return;

            // If texture exist locally, we leave it
            // Unless we have a upload task - we assume that the image uuid may have changed over the upload process
            UserData.RemoveFile(localNode.ImageUUID);

            TextureManager.FileDeleteFromDataFolder(localNode.imageId);
            SimpleWebResult result = await GetURLImage(localNode.ImageURL);

            // An empty download leaves no file, since the old one was already deleted above.
            if (result.RawData == null || result.RawData.Length == 0) return;

            TextureManager.Write(localNode.ImageUUID, result.RawData);
            //store new imageUuId in local node
            localNode.ImageUUID = localNode.ImageUUID;

            Messenger.SendMessage("NodeImageUpdated", localNode);
        }

        public static async void UpdateJoinImage(NodeModel localNode)
        {
            // if local node does not use images
            if (!UserData.IsImageNode(localNode)) return;

            // Throws if the node is not in UserData.
            NodeModel remoteNode = UserData.GetNode(localNode);

            //test is there is no image uuid or url or already local or uploading new one
            if (string.IsNullOrEmpty(remoteNode.JoinImageURL) || string.IsNullOrEmpty(remoteNode.JoinImageUUID)
            || FileHelper.FileExists(remoteNode.JoinImageUUID) //Checks if a file exists in the local application folder
            || (localNode.PendingTasks != null && localNode.PendingTasks.Contains(RequestType.UploadEntityImage))) return;

            // If texture exist locally, we leave it
            // Unless we have a upload task - we assume that the image uuid may have changed over the upload process
            UserData.RemoveFile(localNode.JoinImageUUID);

            //delete the old data from folder
            TextureManager.FileDeleteFromDataFolder(localNode.JoinImageUUID);

            SimpleWebResult result = await GetURLImage(remoteNode.JoinImageURL);

            if (result.RawData == null || result.RawData.Length == 0) return;

            TextureManager.Write(remoteNode.JoinImageUUID, result.RawData);
            //store new imageUuId in local node
            localNode.JoinImageUUID = remoteNode.JoinImageUUID;
        }

        //this is used when cached templates have new nodes from other users and we need to update those nodes if we do not have them locally
        public static async Task<NodeModel> CreateLocalNodeFromRemote(NodeModel remoteNode)
        {
            NodeModel parentNode = UserData.GetNode(remoteNode.ParentType, remoteNode.ParentUuId);

            if (parentNode == null)
            {
                NodeModel remoteParentNode = UserData.GetNode(remoteNode.ParentType, remoteNode.ParentUuId);
                if (remoteParentNode != null)
                {
                    await CreateLocalNodeFromRemote(remoteParentNode);
                    parentNode = UserData.GetNode(remoteParentNode);
                }
            }

            if (remoteNode.Type != NodeType.Workspace && remoteNode.Type != NodeType.Competition && parentNode == null)
            {
                return null;
            }

            NodeModel node = remoteNode.Copy();

            //if this is true we set the local node in user data and store it accordingly
            if (UserData.AddLocalNode(node))
            {
                // Poles and walls skip the image download and are not added as children here.
                if (remoteNode.Type != NodeType.Pole && remoteNode.Type != NodeType.Wall)
                {
                    UpdateImage(node);
                    if (parentNode != null)
                    {
                        parentNode.AddChild(node);
                    }
                }

                return node;
            }
            else
            {

                NodeModel localNode = UserData.GetNode(remoteNode.Type, remoteNode.UuId);

                localNode.IsLocal = false;
                localNode.IsPatch = false;

                //download the image for future use
                UpdateImage(localNode);

                if (localNode.NodeSync != null)
                {
                    NodeSync.UpdateNodeData(localNode);
                }

                // Returns the fresh copy, not the stored localNode that was updated.
                return node;
            }
        }

        //this is used when cached templates have new nodes from other users and we need to update those nodes if we do not have them locally
        public static async Task<NodeModel> CreateLocalNodeFromRemoteSharedWithMe(NodeModel remoteNode)
        {
            NodeModel parentNode = UserData.GetNode(remoteNode.ParentType, remoteNode.ParentUuId);

            if (parentNode == null)
            {
                NodeModel remoteParentNode = UserData.GetNode(remoteNode.ParentType, remoteNode.ParentUuId);
                if (remoteParentNode != null)
                {
                    await CreateLocalNodeFromRemote(remoteParentNode);
                    parentNode = UserData.GetNode(remoteParentNode);
                }
            }

            NodeModel node = remoteNode.Copy();

            //if this is true we set the local node in user data and store it accordingly
            if (UserData.AddLocalNode(node))
            {
                if (remoteNode.Type != NodeType.Pole && remoteNode.Type != NodeType.Wall)
                {
                    UpdateImage(node);
                    if (parentNode != null)
                    {
                        parentNode.AddChild(node);
                    }
                }

                return node;
            }
            else
            {

                NodeModel localNode = UserData.GetNode(remoteNode.Type, remoteNode.UuId);

                localNode.IsLocal = false;
                localNode.IsPatch = false;

                //download the image for future use
                UpdateImage(localNode);

                NodeSync.UpdateNodeData(localNode);

                return node;
            }
        }
        #endregion Process API Result Methods

        public static async Task<SimpleWebResult> GetCoOpProjectById(string projectId)
        {
            return await APIPerformRequest<SimpleWebResult>(async () => await CAPI.GetCoOpProjectNodeById(projectId, BubblesClientInfo), RequestType.GetCoOpProject);
        }

        public static async Task<SimpleWebResult> GetCoOpFloorById(string floorId)
        {
            return await APIPerformRequest<SimpleWebResult>(async () => await CAPI.GetCoOpFloorNodeById(floorId, BubblesClientInfo), RequestType.GetCoOpFloor);
        }

        #region Log Reporting

        public static async Task<SimpleWebResult> GetUser(string userUUID)
        {
            SimpleWebResult result = await APIPerformRequest<SimpleWebResult>(
                async () => await CAPI.GetUser(userUUID, BubblesClientInfo),
                RequestType.GetUser);
            return result;
        }

        public static async Task<SimpleWebResult> PatchUser(CAPIUser user)
        {
            SimpleWebResult result = await APIPerformRequest<SimpleWebResult>(
                async () => await CAPI.PatchUser(user, BubblesClientInfo),
                RequestType.PatchUser);
            return result;
        }

        #endregion

        public static async Task<bool> ReportLogs(string userUUID, string logData)
        {
            return await APIPerformRequest<bool>(() => CAPI.ReportLogs(userUUID, logData, BubblesClientInfo), RequestType.ReportLogs);
        }
    }
}
