/*
 * Connects the app's named-message bus to the CAPI REST endpoints for users, workspaces, folders,
 * projects, floors, role assignments and asset types. Awake registers handlers by message name. A
 * request handler looks up an endpoint, builds a request with the current user's id and passes it
 * to APIService with a return message name. The matching ...Result handler reads a SimpleWebResult
 * from p[0], usually runs REST.ProcessResult, then sends follow-up messages. Login is a chain of
 * such messages from Start through GetUser, GetMetaDataTables, GetUserWorkspaces and
 * GetWorkspaceProjectsUser to InitUI. Shared state lives in the static UserData and in fields
 * carried from a request to its result.
 */
using FendaTo.Services;
using Newtonsoft.Json;
using DraraVel.Eventing;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using UnityEngine;
using System.Runtime.CompilerServices;
using Bubbles;
using RestService;
using Debug = UnityEngine.Debug;
using Bubbles.Helpers;
using BubblesPermissions;
using System;

namespace RestIntegration
{
    /// <summary>
    /// Unity component that is also reachable through the static Instance. Every message handler
    /// below receives the message name and an object[] of parameters, which it reads by position.
    /// </summary>
    public class DesignWithBubblesService : MyMonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake; if more than one instance wakes, the one whose Awake runs last is
        /// kept.
        /// </summary>
        public static DesignWithBubblesService Instance;
        public Color DefaultAssetSelectionColor;
        public Color DefaultLockedAssetSelectionColor;

        [Header("Subclass Fields")]
        public bool ShowLoadingMessage = false;
        public string ProgressLoadingMesssge;

        /// <summary>
        /// Used only by ShowLostConnectionPopup; when left unassigned, that method returns null
        /// instead of showing anything.
        /// </summary>
        [SerializeField] private PopupLostConnection LostConnectionPopup;
        /// <summary>
        /// Its active state doubles as a flag: while shown, between BatchTaskStarted and
        /// BatchTaskEnded, GetUserWorkspaces and GetWorkspaceProjectsUser return without sending a
        /// request.
        /// </summary>
        [SerializeField] private GameObject BatchSyncIcon;
        /// <summary>
        /// Shown by the GetUser handler. Hidden when login fails, when the workspace's root nodes
        /// are handled in GetWorkspaceProjectsUserResultProcess, or by StandaloneME.
        /// </summary>
        [SerializeField] private GameObject SplashScreenTransition;

        /// <summary>
        /// Carries the project id from GetProjectsUserPermissions to the later CheckPermissions and
        /// CheckProjectExists messages, so only the most recent request's id is remembered.
        /// </summary>
        private string ProjectPermissionId;

        /// <summary>
        /// Holds the floor being patched until PatchFloorResultProcess reports its id; a second
        /// PatchFloor sent before the first result arrives overwrites it.
        /// </summary>
        private NodeModel PatchFloorNode;

        /// <summary>
        /// Set by NetworkConnect to whether any workspace is of type Pro.
        /// GetSharedWithMeGlobalResultProcess reads it to decide whether shared items must force a
        /// connection.
        /// </summary>
        private bool ConnectToAbly;

        public override void Awake()
        {
            base.Awake();

            // Published only after the base setup has run.
            Instance = this;

            // Listeners are registered in Awake so they exist before Start sends GetUser and the
            // rest of the login chain. Most request messages are paired with a ...Result message
            // that this class also handles.
            aja.AddMessageListener(TurnOnSync, "BatchTaskStarted");
            aja.AddMessageListener(TurnOffSync, "BatchTaskEnded");
            aja.AddMessageListener(GetUser, "GetUser");
            aja.AddMessageListener(GetUserResult, "GetUserResult");
            aja.AddMessageListener(LogOut, "LOGOUT");
            aja.AddMessageListener(PatchUser, "PatchUser");
            aja.AddMessageListener(PatchUserResult, "PatchUserResult");
            aja.AddMessageListener(GetMetaDataTables, "GetMetaDataTables");
            aja.AddMessageListener(PatchWorkspace, "PatchWorkspace");
            aja.AddMessageListener(PatchWorkspaceResult, "PatchWorkspaceResult");
            aja.AddMessageListener(GetUserWorkspaces, "GetUserWorkspaces");
            aja.AddMessageListener(GetUserWorkspacesResult, "GetUserWorkspacesResult");
            aja.AddMessageListener(GetUserWorkspacesResultUpdate, "GetUserWorkspacesResultUpdate");
            aja.AddMessageListener(GetUserWorkspacesResultVerify, "GetUserWorkspacesResultVerify");
            aja.AddMessageListener(GetNodeMembers, "GetNodeMembers");
            aja.AddMessageListener(GetNodeMembersResponse, "GetNodeMembersResponse");
            aja.AddMessageListener(GetWorkspaceProjectsUser, "GetWorkspaceProjectsUser");
            aja.AddMessageListener(GetWorkspaceProjectsUserResult, "GetWorkspaceProjectsUserResult");
            aja.AddMessageListener(GetWorkspaceProjectsUserResultUpdate, "GetWorkspaceProjectsUserResultUpdate");
            aja.AddMessageListener(GetWorkspaceProjectsUserResultWorkspaceCard, "GetWorkspaceProjectsUserResultWorkspaceCard");
            aja.AddMessageListener(GetWorkspaceProjectsUserResultCopy, "GetWorkspaceProjectsUserResultCopy");
            aja.AddMessageListener(GetWorkspaceProjectsUserResultProjectCard, "GetWorkspaceProjectsUserResultProjectCard");
            aja.AddMessageListener(GetParentWorkspaceChildren, "GetParentWorkspaceChildren");
            aja.AddMessageListener(GetProjectsUserPermissions, "GetProjectsUserPermissions");
            aja.AddMessageListener(GetWorkspaceProjectsUserResultPermissions, "GetWorkspaceProjectsUserResultPermissions");
            aja.AddMessageListener(GetProjectCheckExists, "GetProjectCheckExists");
            aja.AddMessageListener(GetSharedWithMeGlobal, "GetSharedWithMeGlobal");
            aja.AddMessageListener(GetSharedWithMeGlobalResult, "GetSharedWithMeGlobalResult");

            aja.AddMessageListener(GetProjectFloors, "GetProjectFloors");
            aja.AddMessageListener(GetProjectFloorsResult, "GetProjectFloorsResult");
            aja.AddMessageListener(GetSharedWithMeProjectFloorsResult, "GetSharedWithMeProjectFloorsResult");
            aja.AddMessageListener(GetParentFolderChildren, "GetParentFolderChildren");
            aja.AddMessageListener(GetFolderChildren, "GetFolderChildren");
            aja.AddMessageListener(GetFolderChildrenResult, "GetFolderChildrenResult");
            aja.AddMessageListener(InviteUserNode, "InviteUserNode");
            aja.AddMessageListener(InviteUserNodeResult, "InviteUserNodeResult");
            aja.AddMessageListener(ChangeRoleAssignment, "ChangeRoleAssignment");
            aja.AddMessageListener(ChangeRoleAssignmentResult, "ChangeRoleAssignmentResult");
            aja.AddMessageListener(ChangeRoleAssignmentPending, "ChangeRoleAssignmentPending");
            aja.AddMessageListener(ChangeRoleAssignmentPendingResult, "ChangeRoleAssignmentPendingResult");
            aja.AddMessageListener(DeleteRoleAssignment, "DeleteRoleAssignment");
            aja.AddMessageListener(DeleteRoleAssignmentResult, "DeleteRoleAssignmentResult");
            aja.AddMessageListener(DeleteRoleAssignmentPending, "DeleteRoleAssignmentPending");
            aja.AddMessageListener(DeleteRoleAssignmentPendingResult, "DeleteRoleAssignmentPendingResult");
            aja.AddMessageListener(ChangeNodeOwner, "ChangeNodeOwner");
            aja.AddMessageListener(ChangeNodeOwnerResult, "ChangeNodeOwnerResult");
            aja.AddMessageListener(OnExportScene, "ExportScene");

            aja.AddMessageListener(PatchProject, "PatchProject");
            aja.AddMessageListener(PatchProjectResult, "PatchProjectResult");
            aja.AddMessageListener(PatchProjectImage, "PatchProjectImage");
            aja.AddMessageListener(DeleteProject, "DeleteProject");
            aja.AddMessageListener(DeleteProjectResult, "DeleteProjectResult");
            // The UpdateFolderCard message name is routed to PatchFolder, so senders must use that
            // name to patch a folder.
            aja.AddMessageListener(PatchFolder, "UpdateFolderCard");
            aja.AddMessageListener(PatchFolderResult, "PatchFolderResult");
            aja.AddMessageListener(DeleteFolder, "DeleteFolder");
            aja.AddMessageListener(DeleteFolderResult, "DeleteFolderResult");

            aja.AddMessageListener(GetParentProjectChildren, "GetParentProjectChildren");
            aja.AddMessageListener(PatchFloor, "PatchFloor");
            aja.AddMessageListener(PatchFloorResult, "PatchFloorResult");
            aja.AddMessageListener(DeleteFloor, "DeleteFloor");
            aja.AddMessageListener(DeleteFloorResult, "DeleteFloorResult");

            aja.AddMessageListener(PostNodeExists, "PostNodeExists");
            aja.AddMessageListener(InitUI, "InitUI");
            aja.AddMessageListener(GetNodeImageByUrl, "GetNodeImageByUrl");
            aja.AddMessageListener(GetAssetTypes, "GetAssetTypes");
            aja.AddMessageListener(GetAssetTypesResult, "GetAssetTypesResult");
            ShowLoadingMessage = false;
        }

        /// <summary>
        /// The export format is parsed from the message filter itself rather than from p. The
        /// progress bar is hidden as soon as the export call returns.
        /// </summary>
        private void OnExportScene(string eventFilter, object[] p)
        {
            var format = aja.ParseEventType(eventFilter);
            SceneExport.ExportSceneToExternalFormat(format);
            aja.SendMessage("HidePopup", "ProgressBar");
        }

        /// <summary>
        /// Starts the metadata and taxonomy fetches without waiting for them. When a user record
        /// exists, it continues the login chain by requesting the user's workspaces, with
        /// GetUserWorkspacesResult as the reply.
        /// </summary>
        private void GetMetaDataTables(string eventFilter, object[] p)
        {
            RestService.NORMETOEndpoints.GetMetaDataTables();
            RestService.NORMETOEndpoints.GetTaxonomyTables();
            if (UserData.User != null)
            {
                aja.SendMessage("GetUserWorkspaces", "", "", "GetUserWorkspacesResult");
            }
        }

        /// <summary>
        /// Decides at startup between resuming a session and showing login. A session is resumed
        /// only when a cached user record exists and CAPI.VerifyCAPIDataFolder succeeds.
        /// </summary>
        void Start()
        {
            UserData.User = UserData.GetUserRecord();
            // Both conditions are needed: a cached record whose data folder fails verification
            // still leads to the login screen.
            bool verifiedLogin = UserData.User != null && RestService.CAPI.VerifyCAPIDataFolder();
            if (UserData.User == null)
            {
                // An empty UserEntity replaces a missing record so later code can read
                // UserData.User.id without a null check; its id stays unset until login fills it.
                UserData.User = new RestService.UserEntity();
            }
            if (verifiedLogin)
            {
                LoginRoutine();
                ProgressLoadingMesssge = "Loading...";
                aja.SendMessage("ShowPopup", "", "", "ProgressBar");
            }
            else
            {
                // Without a verified login, all stored prefs are wiped before the Login popup
                // opens, so nothing from an earlier session is reused.
                Prefs.DeleteAllPrefs();
                aja.SendMessage("ShowPopup", "Login");
                aja.SendMessage("LOGIN");
                SplashScreenTransition.SetActive(false);
            }
        }

        /// <summary>
        /// Starts the login chain by sending GetUser with GetUserResult as the return message; also
        /// called after sign-in by AuthAPIResponse_SignIn.
        /// </summary>
        public void LoginRoutine()
        {
            aja.SendMessage("GetUser", "", "", "GetUserResult");
        }

        /// <summary>
        /// Returns the version string for the running platform: Windows for standalone builds,
        /// Android, or ios for iPhone and iPad. Returns an empty string when the request fails or
        /// the device matches none of these checks, so callers must treat empty as unknown.
        /// </summary>
        public async Task<string> ServerAPIRequest_GetAppVersion()
        {
            var result = await RestService.CAPI.GetAppVersion(BuildData.GetClientInfo);
            if (result.isSuccess)
            {
                var appVersionInfo = JsonConvert.DeserializeObject<RestService.AppVersionInfo>(result.Message);
                if (DeviceHelper.IsStandalone)
                {
                    return appVersionInfo.Windows;
                } else if (DeviceHelper.IsDeviceANDROID)
                {
                    return appVersionInfo.Android;
                } else if(DeviceHelper.IsDeviceIPHONE || DeviceHelper.IsDeviceIPAD)
                {
                    return appVersionInfo.ios;
                }
            }
            return "";
        }

        /// <summary>
        /// Parameters: p[0] is the return message name. The splash screen is shown before the
        /// request and hidden later by whichever step ends the chain.
        /// </summary>
        public void GetUser(string filter, object[] p)
        {

            SplashScreenTransition.SetActive(true);

            string returnMessage = aja.ParseParam<string>(p, 0);
            GetUser(returnMessage);
        }

        /// <summary>
        /// Uses the awaited endpoint lookup, unlike most requests here, which use
        /// GetEndpointByNameNonAsyn. The caller regains control at that await, before the request
        /// is queued.
        /// </summary>
        public async void GetUser(string returnMessage)
        {
            var endpoint = await NORMETOEndpoints.GetEndpointByName("GET - CAPIGetUserInfo");
            var requestData = CAPINA.BuildWebRequest(endpoint, RestService.Method.GET, UserData.User.id,
                BuildData.GetClientInfo);

            APIService.BackgroundProcessAPIRequest(requestData, returnMessage);
        }

        public void GetUserResult(string filter, object[] p)
        {
            SimpleWebResult result = aja.ParseParam<SimpleWebResult>(p, 0);
            GetUserResultProcessAsync(result);
        }

        /// <summary>
        /// Clears stored prefs, the cached UI node tables and stored image data; UserData.User
        /// itself is left as it is.
        /// </summary>
        public void LogOut(string filter, object[] p)
        {
            Prefs.DeleteAllPrefs();
            if (UserData.UINodes != null)
            {
                UserData.UINodes.Clear();
            }
            TextureManager.ImageDataDelete();
        }

        /// <summary>
        /// Copies the server's user fields onto the existing UserData.User object rather than
        /// replacing it, so references held elsewhere see the update. On failure it hides the
        /// splash and forces logout. In both cases the chain continues only while UserData.User has
        /// a non-empty id.
        /// </summary>
        public async void GetUserResultProcessAsync(SimpleWebResult result)
        {
            if (result.isSuccess)
            {
                var capiUser = JsonConvert.DeserializeObject<CAPIUser>(result.Message, JSONHelper.GetDefaultJSONSetting);

                UserData.User.id = capiUser.id;
                UserData.User.email = capiUser.email;
                UserData.User.phone_number = capiUser.phone_number;
                UserData.User.given_name = capiUser.given_name;
                UserData.User.family_name = capiUser.family_name;
                UserData.User.attributesString = capiUser.attributesString;
                UserData.User.isInitialized = capiUser.isInitialized;
                UserData.User.image = capiUser.image;
                UserData.User.backgroundColor = capiUser.backgroundColor;

                // When the server sent no attributesString but did send an attributes object, the
                // object is serialized and written back with PatchUser so the server also holds
                // the string form. With neither, the string is set to empty rather than left null.
                if (string.IsNullOrEmpty(capiUser.attributesString))
                {
                    if (capiUser.attributes != null)
                    {
                        string jsonAttr = JsonConvert.SerializeObject(capiUser.attributes);
                        if(UserData.User.attributesString != jsonAttr)
                        {
                            UserData.User.attributesString = jsonAttr;
                            capiUser.attributesString = UserData.User.attributesString;
                            aja.SendMessage("PatchUser", "", "", UserData.User, "PatchUserResult");
                        }
                    }
                    else
                    {
                        UserData.User.attributesString = "";
                    }
                }
                
                // The record is saved after the attribute fix-up, so the cached copy holds the
                // same attributesString that was patched.
                UserData.SetUserRecord();

                ProgressLoadingMesssge = "Loading...";
            }
            else
            {
                SplashScreenTransition.SetActive(false);
                REST.ForceLogout();
            }

            // Example: if the user record still has no id, the method stops here and neither
            // LoadPopupData nor GetMetaDataTables is sent.
            if (UserData.User == null || string.IsNullOrEmpty(UserData.User.id))
            {
                return;
            }
            aja.SendMessage("ShowPopup", "", "", "LoadPopupData");
            ProgressLoadingMesssge = "Loading...";

            // GetMetaDataTables carries the chain on to GetUserWorkspaces.
            aja.SendMessage("GetMetaDataTables");
        }

        /// <summary>
        /// Parameters: p[0] the UserEntity, p[1] the return message. The id serves as the request's
        /// user id, so it is cleared while serializing, then restored so the caller's object keeps
        /// it. Whether the body omits id or carries null depends on the default JSON settings.
        /// </summary>
        public void PatchUser(string filter, object[] p)
        {
            var user = aja.ParseParam<UserEntity>(p, 0);
            var returnMessage = aja.ParseParam<string>(p, 1);
            var endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("PATCH - CAPIUpdateUser");
            var modifyUser = user.id;
            user.id = null;
            var userJson = JsonConvert.SerializeObject(user, Formatting.Indented, JSONHelper.GetDefaultJSONSetting);
            user.id = modifyUser;
            var requestData = CAPINA.BuildWebRequest(endpoint, RestService.Method.PATCH, modifyUser, null, BuildData.GetClientInfo,
                default, null, userJson);

            APIService.BackgroundProcessAPIRequest(requestData, returnMessage);

            // The matching entry in the remote-user list, if any, gets the new names at once,
            // without waiting for the result.
            var remoteUser = UserData.GetRemoteUser(user.id);
            if (remoteUser != null)
            {
                remoteUser.given_name = user.given_name;
                remoteUser.family_name = user.family_name;
            }
        }

        /// <summary>
        /// Only failures are acted on, by logging the message; success needs no further step.
        /// </summary>
        public void PatchUserResult(string filter, object[] p)
        {
            var result = aja.ParseParam<SimpleWebResult>(p, 0);
            if (!result.isSuccess)
            {
                Debug.LogError("Patch User - ERROR " + result.Message);
                return;
            }
        }

        /// <summary>
        /// Parameters: p[0] the return message. Requests the workspace list for the current user;
        /// GetWorkspacesResultProcess continues to navigator nodes.
        /// </summary>
        public void GetWorkspaces(string filter, object[] p)
        {
            var returnMessage = aja.ParseParam<string>(p, 0);
            var endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("GET - CAPIGetWorkspaceList");
            var requestData = CAPINA.BuildWebRequest(endpoint, RestService.Method.GET, UserData.User.id, null, BuildData.GetClientInfo);

            APIService.BackgroundProcessAPIRequest(requestData, returnMessage);
        }

        public void GetWorkspacesResult(string filter, object[] p)
        {
            SimpleWebResult result = aja.ParseParam<SimpleWebResult>(p, 0);

            if (result.isSuccess)
            {
                GetWorkspacesResultProcess(result);
            }
        }

        /// <summary>
        /// Order matters: REST.ProcessResult must finish before SetCurrentWorkspace reads the
        /// workspace table, and the navigator request needs the chosen workspace's UuId.
        /// </summary>
        public async void GetWorkspacesResultProcess(SimpleWebResult result)
        {
            await REST.ProcessResult(result, RequestType.GetEntity);

            SetCurrentWorkspace();

            aja.SendMessage("GetNavigatorNodes", "", "", UserData.CurrentWorkspaceNode.UuId, "GetNavigatorNodesResult");
        }

        /// <summary>
        /// Parameters: p[0] workspace id, p[1] return message. The workspace id fills the
        /// endpoint's workspace_uuid placeholder.
        /// </summary>
        public void GetNavigatorNodes(string filter, object[] p)
        {
            string workspaceId = aja.ParseParam<string>(p, 0);
            string returnMessage = aja.ParseParam<string>(p, 1);

            var endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("GET - CAPIGetNavigatorNodes");
            var replacements = new Dictionary<string, string>
            {
                {"workspace_uuid", workspaceId}
            };

            var requestData = CAPINA.BuildWebRequest(endpoint, RestService.Method.GET, UserData.User.id, replacements, BuildData.GetClientInfo);

            APIService.BackgroundProcessAPIRequest(requestData, returnMessage);
        }

        public void GetNavigatorNodesResult(string filter, object[] p)
        {
            SimpleWebResult result = aja.ParseParam<SimpleWebResult>(p, 0);

            if (result.isSuccess)
            {
                GetNavigatorNodesResultProcess(result);
            }
        }

        /// <summary>
        /// After the nodes are processed, the UI is initialized and the external endpoint list is
        /// fetched.
        /// </summary>
        public async void GetNavigatorNodesResultProcess(SimpleWebResult result)
        {
            await REST.ProcessResult(result, RequestType.GetEntity);
            Debug.Log(string.Format("[WEB] {0}: <color=green>SUCCESS</color>", RequestType.GetEntity));
            InitUI(); 
            RestService.NORMETOEndpoints.GetExternalEndpoints();
        }

        /// <summary>
        /// Parameters: p[0] return message, read by direct cast, so it must be a string or null.
        /// HasProWorkspace is reset to false before the new list loads.
        /// </summary>
        void GetUserWorkspaces(string eventFilter, object[] p)
        {
            if (BatchSyncIcon.activeInHierarchy)
            {
                return;
            }

            aja.SendMessage("ShowPopup", "", "", "ProgressBar");
            UserData.HasProWorkspace = false;
            var returnMessage = (string)p[0];
            

            var endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("GET - CAPIGetUsersWorkspaces");
            
            var requestData = CAPINA.BuildWebRequest(endpoint, RestService.Method.GET, UserData.User.id,
                null, BuildData.GetClientInfo);

            APIService.BackgroundProcessAPIRequest(requestData, returnMessage);

        }

        void GetUserWorkspacesResult(string eventFilter, object[] p)
        {
            SimpleWebResult result = aja.ParseParam<SimpleWebResult>(p, 0);

            if (result.isSuccess)
            {
                GetUserWorkspacesResultProcess(result);
            }
        }

        /// <summary>
        /// Runs ProcessResult, then starts NetworkConnect without waiting for it, then picks the
        /// current workspace and asks for its root nodes. The next step is
        /// GetWorkspaceProjectsUserResult.
        /// </summary>
        public async void GetUserWorkspacesResultProcess(SimpleWebResult result)
        {
            await REST.ProcessResult(result, RequestType.GetEntity);

            Debug.Log(string.Format("[WEB] {0}: <color=green>SUCCESS</color>", RequestType.GetEntity));

            NetworkConnect();//Bugfix: 1338550

            SetCurrentWorkspace();

            aja.SendMessage("GetWorkspaceProjectsUser", "", "", UserData.CurrentWorkspaceNode.UuId, "GetWorkspaceProjectsUserResult");

        }

        /// <summary>
        /// The progress bar is hidden whether or not the refresh succeeded.
        /// </summary>
        void GetUserWorkspacesResultUpdate(string eventFilter, object[] p)
        {
            aja.SendMessage("HidePopup", "", "", "ProgressBar");

            SimpleWebResult result = aja.ParseParam<SimpleWebResult>(p, 0);

            if (result.isSuccess)
            {
                GetUserWorkspacesResultUpdateProcess(result);
            }
        }

        /// <summary>
        /// ManageNonOwnerProjects2 gets the freshly parsed workspace list before REST.ProcessResult
        /// handles the same response. UpdateWorkspaceItems is sent only after both finish.
        /// </summary>
        public async void GetUserWorkspacesResultUpdateProcess(SimpleWebResult result)
        {
            BaseModel jsonObj = JsonConvert.DeserializeObject<BaseModel>(result.Message, JSONHelper.GetDefaultJSONSetting);
            UserData.ManageNonOwnerProjects2(UserData.CurrentWorkspaceNode.UuId, NodeType.Workspace, jsonObj.workspaces, false);
            
            await REST.ProcessResult(result, RequestType.GetEntity);

            aja.SendMessage("UpdateWorkspaceItems");
        }


        void GetUserWorkspacesResultVerify(string eventFilter, object[] p)
        {
            SimpleWebResult result = aja.ParseParam<SimpleWebResult>(p, 0);

            if (result.isSuccess)
            {
                GetUserWorkspacesResultVerifyProcess(result);
            }
        }

        /// <summary>
        /// Same as the update path, but afterwards it checks whether the current workspace is still
        /// present. It sends the workspace id and that flag to SelectedWorkspaceButtonProcess, e.g.
        /// the id with false when the workspace was removed.
        /// </summary>
        public async void GetUserWorkspacesResultVerifyProcess(SimpleWebResult result)
        {
            BaseModel jsonObj = JsonConvert.DeserializeObject<BaseModel>(result.Message, JSONHelper.GetDefaultJSONSetting);
            UserData.ManageNonOwnerProjects2(UserData.CurrentWorkspaceNode.UuId, NodeType.Workspace, jsonObj.workspaces, false);
            
            await REST.ProcessResult(result, RequestType.GetEntity);

            var workspaceExists = UserData.NodeExists(UserData.CurrentWorkspaceNode);
            aja.SendMessage("SelectedWorkspaceButtonProcess", UserData.CurrentWorkspaceNode.id, workspaceExists);
        }

        /// <summary>
        /// Parameters: p[0] node id, which fills the {nodeId} placeholder; p[1] return message.
        /// </summary>
        void GetNodeMembers(string eventFilter, object[] p)
        {
            string nodeId = aja.ParseParam<string>(p, 0);
            string returnMessage = aja.ParseParam<string>(p, 1);

            var endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("GET - CAPIGetNodeRoles");

            var replacements = new Dictionary<string, string>
            {
                {"{nodeId}", nodeId},
            };

            var requestData = CAPINA.BuildWebRequest(endpoint, RestService.Method.GET, UserData.User.id,
                replacements, BuildData.GetClientInfo);

            APIService.BackgroundProcessAPIRequest(requestData, returnMessage);
        }

        public void GetNodeMembersResponse(string filter, object[] p)
        {
            SimpleWebResult result = aja.ParseParam<SimpleWebResult>(p, 0);
            GetNodeRolesResponse(result);
        }

        /// <summary>
        /// On success, replaces both the member and pending-member lists held in UserData; on
        /// failure, nothing changes.
        /// </summary>
        public void GetNodeRolesResponse(SimpleWebResult result)
        {
            if (result.isSuccess)
            {
                var response = JsonConvert.DeserializeObject<MemberResponse>(result.Message);

                UserData.SetRemoteUsers(response.nodeMembers.members);
                UserData.SetPendingRemoteUsers(response.nodeMembers.pendingMembers);
            }
        }

        /// <summary>
        /// Parameters: p[0] workspace id, p[1] return message. Skipped while a batch task is
        /// running, like GetUserWorkspaces.
        /// </summary>
        void GetWorkspaceProjectsUser(string eventFilter, object[] p)
        {
            if (BatchSyncIcon.activeInHierarchy)
            {
                return;
            }

            string CAPI_WorkspaceID = aja.ParseParam<string>(p, 0);
            string returnMessage = aja.ParseParam<string>(p, 1);

            var endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("GET - CAPIGetRootNodes");

            var replacements = new Dictionary<string, string>
            {
                {"{CAPI_WorkspaceID}", CAPI_WorkspaceID},
            };

            var requestData = CAPINA.BuildWebRequest(endpoint, RestService.Method.GET, UserData.User.id,
                replacements, BuildData.GetClientInfo);

            APIService.BackgroundProcessAPIRequest(requestData, returnMessage);
        }

        void GetWorkspaceProjectsUserResult(string eventFilter, object[] p)
        {
            SimpleWebResult result = aja.ParseParam<SimpleWebResult>(p, 0);
            GetWorkspaceProjectsUserResultProcess(result);
        }

        /// <summary>
        /// InitUI, the external endpoint fetch and hiding the splash and progress bar run even when
        /// the request failed, so the login chain always ends here. PersonalWorkspaceLoaded is
        /// recomputed and becomes false when the current workspace is not of type Personal.
        /// </summary>
        async void GetWorkspaceProjectsUserResultProcess(SimpleWebResult result)
        {
            if (result.isSuccess)
            {
                await REST.ProcessResult(result, RequestType.GetEntity);
                UserData.PersonalWorkspaceLoaded = UserData.CurrentWorkspaceNode.type == "Personal";
            }
            InitUI();
            RestService.NORMETOEndpoints.GetExternalEndpoints();
            SplashScreenTransition.SetActive(false);

            aja.SendMessage("HidePopup", "", "", "ProgressBar");
        }

        void GetWorkspaceProjectsUserResultUpdate(string eventFilter, object[] p)
        {
            SimpleWebResult result = aja.ParseParam<SimpleWebResult>(p, 0);
            GetWorkspaceProjectsUserResultProcessUpdate(result);
        }

        /// <summary>
        /// The current workspace's projects and folders go to ManageNonOwnerProjects2 ahead of the
        /// success check. The progress bar is hidden and NavButtonClickProcess is sent in every
        /// case.
        /// </summary>
        async void GetWorkspaceProjectsUserResultProcessUpdate(SimpleWebResult result)
        {
            BaseModel jsonObj = JsonConvert.DeserializeObject<BaseModel>(result.Message, JSONHelper.GetDefaultJSONSetting);
            UserData.ManageNonOwnerProjects2(UserData.CurrentWorkspaceNode.UuId, NodeType.Project, jsonObj.projects, true);
            UserData.ManageNonOwnerProjects2(UserData.CurrentWorkspaceNode.UuId, NodeType.Folder, jsonObj.folders, true);

            if (result.isSuccess)
            {
                await REST.ProcessResult(result, RequestType.GetEntity);
            }

            aja.SendMessage("HidePopup", "", "", "ProgressBar");

            aja.SendMessage("NavButtonClickProcess");
        }

        void GetWorkspaceProjectsUserResultWorkspaceCard(string eventFilter, object[] p)
        {
            SimpleWebResult result = aja.ParseParam<SimpleWebResult>(p, 0);
            GetWorkspaceProjectsUserResultProcessWorkspaceCard(result);
        }

        /// <summary>
        /// Unlike GetWorkspaceProjectsUserResultProcess, this only ever sets
        /// PersonalWorkspaceLoaded to true and hides the progress bar only on success; InitUI runs
        /// either way.
        /// </summary>
        async void GetWorkspaceProjectsUserResultProcessWorkspaceCard(SimpleWebResult result)
        {
            if (result.isSuccess)
            {
                var jsonObj = JsonConvert.DeserializeObject<BaseModel>(result.Message, JSONHelper.GetDefaultJSONSetting);
                UserData.ManageNonOwnerProjects2(UserData.CurrentWorkspaceNode.UuId, NodeType.Project, jsonObj.projects, true);
                await REST.ProcessResult(result, RequestType.GetEntity);
            
                if (UserData.CurrentWorkspaceNode.type == "Personal")
                {
                    UserData.PersonalWorkspaceLoaded = true;
                }

                aja.SendMessage("HidePopup", "", "", "ProgressBar");
            }
            InitUI();
        }

        void GetWorkspaceProjectsUserResultProjectCard(string eventFilter, object[] p)
        {
            SimpleWebResult result = aja.ParseParam<SimpleWebResult>(p, 0);
        }

        /// <summary>
        /// Parameters: p[0] workspace id, p[1] modify string, p[2] return message. Uses the same
        /// root-node endpoint as GetWorkspaceProjectsUser, but forwards the modify string with the
        /// request and has no batch-sync guard.
        /// </summary>
        void GetParentWorkspaceChildren(string eventFilter, object[] p)
        {
            string CAPI_WorkspaceID = aja.ParseParam<string>(p, 0);
            string modifyString = aja.ParseParam<string>(p, 1);
            string returnMessage = aja.ParseParam<string>(p, 2);

            var endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("GET - CAPIGetRootNodes");

            var replacements = new Dictionary<string, string>
            {
                {"{CAPI_WorkspaceID}", CAPI_WorkspaceID},
            };

            var requestData = CAPINA.BuildWebRequest(endpoint, RestService.Method.GET, UserData.User.id,
                replacements, BuildData.GetClientInfo);

            APIService.BackgroundProcessAPIRequest(requestData, returnMessage, modifyString);
        }

        /// <summary>
        /// Parameters: p[0] workspace id, p[1] project id kept in ProjectPermissionId, p[2] return
        /// message. Only the workspace id goes into the request.
        /// </summary>
        void GetProjectsUserPermissions(string eventFilter, object[] p)
        {
            string WorkspaceId = aja.ParseParam<string>(p, 0);
            ProjectPermissionId = aja.ParseParam<string>(p, 1);
            string returnMessage = aja.ParseParam<string>(p, 2);

            var endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("GET - CAPIGetWorkspaceProjectsUser");

            var replacements = new Dictionary<string, string>
            {
                {"{workspaceId}", WorkspaceId},
            };

            var requestData = CAPINA.BuildWebRequest(endpoint, RestService.Method.GET, UserData.User.id,
                replacements, BuildData.GetClientInfo);

            APIService.BackgroundProcessAPIRequest(requestData, returnMessage);
        }

        void GetWorkspaceProjectsUserResultPermissions(string eventFilter, object[] p)
        {
            SimpleWebResult result = aja.ParseParam<SimpleWebResult>(p, 0);
            GetWorkspaceProjectsUserResultProcessPermissions(result);
        }

        /// <summary>
        /// Only successful results are forwarded, together with the stored project id, to
        /// CheckPermissions.
        /// </summary>
        async void GetWorkspaceProjectsUserResultProcessPermissions(SimpleWebResult result)
        {
            if (result.isSuccess)
            {
                aja.SendMessage("CheckPermissions", ProjectPermissionId, result);
            }
        }

        /// <summary>
        /// Forwards the result whether or not it succeeded, relying on GetProjectsUserPermissions
        /// having set ProjectPermissionId earlier.
        /// </summary>
        void GetProjectCheckExists(string eventFilter, object[] p)
        {
            SimpleWebResult result = aja.ParseParam<SimpleWebResult>(p, 0);
            aja.SendMessage("CheckProjectExists", ProjectPermissionId, result);

        }

        void GetWorkspaceProjectsUserResultCopy(string eventFilter, object[] p)
        {
            SimpleWebResult result = aja.ParseParam<SimpleWebResult>(p, 0);
            GetWorkspaceProjectsUserResultProcessCopy(result);
        }

        /// <summary>
        /// Processes the copied nodes on success, then rebuilds the UI and sends CopyNodeUpdate in
        /// every case.
        /// </summary>
        async void GetWorkspaceProjectsUserResultProcessCopy(SimpleWebResult result)
        {
            if (result.isSuccess)
            {
                await REST.ProcessResult(result, RequestType.GetEntity);
            }
            InitUI();
            aja.SendMessage("CopyNodeUpdate");
        }

        /// <summary>
        /// Parameters: p[0] return message; the request carries only the user id.
        /// </summary>
        void GetSharedWithMeGlobal(string eventFilter, object[] p)
        {
            string returnMessage = aja.ParseParam<string>(p, 0);
            
            var endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("GET - CAPIGetSharedWithMeGlobal");

            var requestData = CAPINA.BuildWebRequest(endpoint, RestService.Method.GET, UserData.User.id,
                null, BuildData.GetClientInfo);

            APIService.BackgroundProcessAPIRequest(requestData, returnMessage);
        }

        void GetSharedWithMeGlobalResult(string eventFilter, object[] p)
        {
            SimpleWebResult result = aja.ParseParam<SimpleWebResult>(p, 0);
            if (result.isSuccess)
            {
                GetSharedWithMeGlobalResultProcess(result);
            }
            // The progress bar is hidden on failure as well as after the shared items are handled.
            aja.SendMessage("HidePopup", "", "", "ProgressBar");
        }

        /// <summary>
        /// When NetworkConnect found no Pro workspace, any shared project or folder forces a
        /// connection. Example: ConnectToAbly false with 2 shared projects and 0 folders calls
        /// NetworkConnect(true); 0 and 0 leaves it unconnected.
        /// </summary>
        async void GetSharedWithMeGlobalResultProcess(SimpleWebResult result)
        {
            if (!ConnectToAbly)//Bugfix: 1338550
            {
                var jsonObj = JsonConvert.DeserializeObject<BaseModel>(result.Message, JSONHelper.GetDefaultJSONSetting);
                if (jsonObj.projects.Count > 0 || jsonObj.folders.Count > 0)
                {
                    NetworkConnect(true);
                }
            }
            REST.ProcessSharedWithMeEntities(result);
            Debug.Log("Process Shared With Nodes");
            
            aja.SendMessage("CreateSharedCards");

            aja.SendMessage("CreateChatChannelsSharedWithMe");
        }

        /// <summary>
        /// Parameters: p[0] project id, which fills {projectId}; p[1] return message.
        /// </summary>
        void GetProjectFloors(string eventFilter, object[] p)
        {
            string projectId = aja.ParseParam<string>(p, 0);
            string returnMessage = aja.ParseParam<string>(p, 1);
            
            var endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("GET - CAPIGetProjectFloors");

            var replacements = new Dictionary<string, string>
            {
                {"{projectId}", projectId},
            };

            var requestData = CAPINA.BuildWebRequest(endpoint, RestService.Method.GET, UserData.User.id,
                replacements, BuildData.GetClientInfo);

            APIService.BackgroundProcessAPIRequest(requestData, returnMessage);
        }

        void GetProjectFloorsResult(string eventFilter, object[] p)
        {
            SimpleWebResult result = aja.ParseParam<SimpleWebResult>(p, 0);

            if (result.isSuccess)
            {
                if (!string.IsNullOrEmpty(result.Message))
                {
                    GetProjectFloorsResultProcess(result);
                }
                else //NodeId is wrong
                {
                    aja.SendMessage("HidePopup", "", "", "ProgressBar");
                }
            }
        }

        /// <summary>
        /// Floors are filed under UserData.CurrentProjectNode, so the current project must be set
        /// before GetProjectFloors is sent and must stay the same until this result arrives.
        /// </summary>
        async void GetProjectFloorsResultProcess(SimpleWebResult result)
        {
            BaseModel jsonObj = JsonConvert.DeserializeObject<BaseModel>(result.Message, JSONHelper.GetDefaultJSONSetting);
            UserData.ManageNonOwnerProjects2(UserData.CurrentProjectNode.UuId, NodeType.Floor, jsonObj.floors, true);

            await REST.ProcessResult(result, RequestType.GetEntity);

            aja.SendMessage("GetFloorsProjectProcess", UserData.CurrentProjectNode.id);
            aja.SendMessage("NavigatorUpdated", UserData.CurrentProjectNode);
            aja.SendMessage("HidePopup", "", "", "ProgressBar");
        }

        /// <summary>
        /// Parameters: p[0] workspace id, p[1] folder id, p[2] modify string forwarded with the
        /// request, p[3] return message.
        /// </summary>
        void GetParentFolderChildren(string eventFilter, object[] p)
        {
            string CAPI_WorkspaceID = aja.ParseParam<string>(p, 0);
            string CAPI_FolderID = aja.ParseParam<string>(p, 1);
            string modifyString = aja.ParseParam<string>(p, 2);
            string returnMessage = aja.ParseParam<string>(p, 3);

            var endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("GET - CAPIGetFolderChildNodes");

            var replacements = new Dictionary<string, string>
            {
                {"{CAPI_WorkspaceID}", CAPI_WorkspaceID},
                {"{CAPI_FolderID}", CAPI_FolderID}
            };
            var requestData = CAPINA.BuildWebRequest(endpoint, RestService.Method.GET, UserData.User.id,
                replacements, BuildData.GetClientInfo);

            APIService.BackgroundProcessAPIRequest(requestData, returnMessage, modifyString);
        }

        /// <summary>
        /// Takes a whole NodeModel in p[0] and uses its workspaceId and id for the two
        /// placeholders; p[1] is the return message.
        /// </summary>
        void GetFolderChildren(string eventFilter, object[] p)
        {
            NodeModel node = aja.ParseParam<NodeModel>(p, 0);
            var CAPI_FolderID = node.id;
            string returnMessage = aja.ParseParam<string>(p, 1);

            var endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("GET - CAPIGetFolderChildNodes");

            var replacements = new Dictionary<string, string>
            {
                {"{CAPI_WorkspaceID}", node.workspaceId},
                {"{CAPI_FolderID}", CAPI_FolderID}
            };
            var requestData = CAPINA.BuildWebRequest(endpoint, RestService.Method.GET, UserData.User.id,
                replacements, BuildData.GetClientInfo);

            APIService.BackgroundProcessAPIRequest(requestData, returnMessage);
        }

        void GetFolderChildrenResult(string eventFilter, object[] p)
        {
            SimpleWebResult result = aja.ParseParam<SimpleWebResult>(p, 0);

            if (result.isSuccess)
            {
                GetFolderChildreResultProcess(result);
            }
        }

        /// <summary>
        /// Child folders and projects are filed under UserData.CurrentFolderNode, so it must be the
        /// folder whose children were requested.
        /// </summary>
        async void GetFolderChildreResultProcess(SimpleWebResult result)
        {
            BaseModel jsonObj = JsonConvert.DeserializeObject<BaseModel>(result.Message, JSONHelper.GetDefaultJSONSetting);
            UserData.ManageNonOwnerProjects2(UserData.CurrentFolderNode.UuId, NodeType.Folder, jsonObj.folders, true);
            UserData.ManageNonOwnerProjects2(UserData.CurrentFolderNode.UuId, NodeType.Project, jsonObj.projects, true);

            await REST.ProcessResult(result, RequestType.GetEntity);
            
            aja.SendMessage("GetSharedWithMeFloorsProjectProcess", UserData.CurrentFolderNode.id);
            aja.SendMessage("NavigatorUpdated", UserData.CurrentFolderNode);
            aja.SendMessage("HidePopup", "ProgressBar");
        }

        void GetSharedWithMeProjectFloorsResult(string eventFilter, object[] p)
        {
            SimpleWebResult result = aja.ParseParam<SimpleWebResult>(p, 0);

            if (result.isSuccess)
            {
                GetSharedWithMeProjectFloorsResultProcess(result);
            }
        }

        /// <summary>
        /// Same shape as GetProjectFloorsResultProcess, but it sends
        /// GetSharedWithMeFloorsProjectProcess and no NavigatorUpdated.
        /// </summary>
        async void GetSharedWithMeProjectFloorsResultProcess(SimpleWebResult result)
        {
            BaseModel jsonObj = JsonConvert.DeserializeObject<BaseModel>(result.Message, JSONHelper.GetDefaultJSONSetting);
            UserData.ManageNonOwnerProjects2(UserData.CurrentProjectNode.UuId, NodeType.Floor, jsonObj.floors, true);

            await REST.ProcessResult(result, RequestType.GetEntity);

            aja.SendMessage("GetSharedWithMeFloorsProjectProcess", UserData.CurrentProjectNode.id);
            aja.SendMessage("HidePopup", "ProgressBar");
        }

        /// <summary>
        /// Parameters are read out of order: p[0] node id, p[1] email, p[2] user id, p[3] role id.
        /// The reply always goes to InviteUserNodeResult.
        /// </summary>
        void InviteUserNode(string eventFilter, object[] p)
        {
            string emailAddress = aja.ParseParam<string>(p, 1);
            string userId = aja.ParseParam<string>(p, 2);
            string nodeId = aja.ParseParam<string>(p, 0);
            string roleId = aja.ParseParam<string>(p, 3);
            var returnMessage = "InviteUserNodeResult";

            var endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("POST - CAPIInviteUserNode");
            var data = new InviteMessageBody()
            {
                nodeId = nodeId,
                roleId = roleId,
                userId = userId,
                emailAddress = emailAddress,
            };
            // Empty strings become null, so an invite by email with an empty user id sends userId
            // as null rather than an empty string; how nulls are written depends on the default
            // JSON settings.
            if (string.IsNullOrEmpty(data.userId))
            {
                data.userId = null;
            }
            if (string.IsNullOrEmpty(data.emailAddress))
            {
                data.emailAddress = null;
            }

            var requestMessageJson = JsonConvert.SerializeObject(data, Formatting.Indented, JSONHelper.GetDefaultJSONSetting);

            var requestData = CAPINA.BuildWebRequest(endpoint, RestService.Method.POST, UserData.User.id, null, BuildData.GetClientInfo,
                 default, null, requestMessageJson);

            APIService.BackgroundProcessAPIRequest(requestData, returnMessage);
        }

        /// <summary>
        /// Produces text such as "Error in ChangeNodeOwnerResult::" followed by the caller's line,
        /// a colon and the error's string form.
        /// </summary>
        private static string FormatErrorMessage(CAPIError error, int lineNum, string caller)
        {
            return $"Error in {caller}::{lineNum}: {error}";
        }

        /// <summary>
        /// Caller name and line are filled in at the call site by CallerMemberName and
        /// CallerLineNumber, so callers pass only the result. The body is first read as one
        /// CAPIError; if that throws, it is read as an array and each entry is logged.
        /// </summary>
        private static void LogError(SimpleWebResult result, [CallerLineNumber] int lineNumber = 0, [CallerMemberName] string caller = null)
        {
            try
            {
                var singleError = JsonConvert.DeserializeObject<CAPIError>(result.Message);
                Debug.LogError(FormatErrorMessage(singleError, lineNumber, caller));
            }
            catch
            {
                var errors = JsonConvert.DeserializeObject<CAPIError[]>(result.Message);
                foreach (var error in errors)
                {
                    Debug.LogError(FormatErrorMessage(error, lineNumber, caller));
                }
            }
        }

        void InviteUserNodeResult(string eventFilter, object[] p)
        {
            SimpleWebResult result = aja.ParseParam<SimpleWebResult>(p, 0);

            if (!result.isSuccess)
            {

                LogError(result);
            }
            // Listeners get only success or failure; the error details go to the log.
            aja.SendMessage("InviteResponse", result.isSuccess);
        }

        /// <summary>
        /// Parameters: p[0] assignment id for the {assignmentId} placeholder, p[1] new role id.
        /// InviteMessageBody is reused with only roleId set.
        /// </summary>
        void ChangeRoleAssignment(string eventFilter, object[] p)
        {
            string rollAssignmentId = aja.ParseParam<string>(p, 0);
            string rollId = aja.ParseParam<string>(p, 1);
            var returnMessage = "ChangeRoleAssignmentResult";

            var endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("PATCH - CAPIChangeRoleAssignment");
            var replacements = new Dictionary<string, string>
            {
                {"{assignmentId}", rollAssignmentId}
            };
            var data = new InviteMessageBody()
            {
                roleId = rollId,
            };
            var dataTwo = JsonConvert.SerializeObject(data, Formatting.Indented, JSONHelper.GetDefaultJSONSetting);

            var requestData = CAPINA.BuildWebRequest(endpoint, RestService.Method.PATCH, UserData.User.id, replacements, BuildData.GetClientInfo,
                default, null, dataTwo);

            APIService.BackgroundProcessAPIRequest(requestData, returnMessage);
        }

        void ChangeRoleAssignmentResult(string eventFilter, object[] p)
        {
            SimpleWebResult result = aja.ParseParam<SimpleWebResult>(p, 0);
            if (!result.isSuccess)
            {
                LogError(result);
            }
            aja.SendMessage("InviteResponse", result.isSuccess);
        }

        /// <summary>
        /// Pending assignments are addressed through the node: p[2] fills {nodeId}, and the
        /// assignment id p[0] travels in the body's id field with the role id p[1].
        /// </summary>
        void ChangeRoleAssignmentPending(string eventFilter, object[] p)
        {
            string assignmentId = aja.ParseParam<string>(p, 0);
            string rollId = aja.ParseParam<string>(p, 1);
            string nodeId = aja.ParseParam<string>(p, 2);
            var returnMessage = "ChangeRoleAssignmentPendingResult";

            var endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("PATCH - CAPIChangeRoleAssignmentPending");
            var replacements = new Dictionary<string, string>
            {
                {"{nodeId}", nodeId}
            };
            var data = new InviteMessageBody()
            {
                id = assignmentId,
                roleId = rollId,
            };
            var dataTwo = JsonConvert.SerializeObject(data, Formatting.Indented, JSONHelper.GetDefaultJSONSetting);

            var requestData = CAPINA.BuildWebRequest(endpoint, RestService.Method.PATCH, UserData.User.id, replacements, BuildData.GetClientInfo,
                 default, null, dataTwo);

            APIService.BackgroundProcessAPIRequest(requestData, returnMessage);
        }

        void ChangeRoleAssignmentPendingResult(string eventFilter, object[] p)
        {
            SimpleWebResult result = aja.ParseParam<SimpleWebResult>(p, 0);
            if (!result.isSuccess)
            {
                LogError(result);
            }
            aja.SendMessage("InviteResponse", result.isSuccess);
        }

        /// <summary>
        /// Parameters: p[0] assignment id for the {assignmentId} placeholder; there is no body.
        /// </summary>
        void DeleteRoleAssignment(string eventFilter, object[] p)
        {
            string rollAssignmentId = aja.ParseParam<string>(p, 0);
            var returnMessage = "DeleteRoleAssignmentResult";

            var endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("DELETE - CAPIDeleteRoleAssignment");
            var replacements = new Dictionary<string, string>
            {
                {"{assignmentId}", rollAssignmentId}
            };
            var requestData = CAPINA.BuildWebRequest(endpoint, RestService.Method.DELETE, UserData.User.id, replacements, BuildData.GetClientInfo);

            APIService.BackgroundProcessAPIRequest(requestData, returnMessage);
        }

        void DeleteRoleAssignmentResult(string eventFilter, object[] p)
        {
            SimpleWebResult result = aja.ParseParam<SimpleWebResult>(p, 0);
            if (!result.isSuccess)
            {
                LogError(result);
            }
            // Sends a two-element array, success first and true second, where the sibling handlers
            // send a single bool, so InviteResponse listeners see both shapes.
            aja.SendMessage("InviteResponse", new bool[] { result.isSuccess, true });
        }

        /// <summary>
        /// Parameters: p[0] pending assignment id for the {pendingRoleAssignmentId} placeholder.
        /// </summary>
        void DeleteRoleAssignmentPending(string eventFilter, object[] p)
        {
            string pendingRoleAssignmentId = aja.ParseParam<string>(p, 0);
            var returnMessage = "DeleteRoleAssignmentPendingResult";

            var endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("DELETE - CAPIDeleteRoleAssignmentPending");
            var replacements = new Dictionary<string, string>
            {
                {"{pendingRoleAssignmentId}", pendingRoleAssignmentId}
            };
            var requestData = CAPINA.BuildWebRequest(endpoint, RestService.Method.DELETE, UserData.User.id, replacements, BuildData.GetClientInfo);

            APIService.BackgroundProcessAPIRequest(requestData, returnMessage);
        }

        void DeleteRoleAssignmentPendingResult(string eventFilter, object[] p)
        {
            SimpleWebResult result = aja.ParseParam<SimpleWebResult>(p, 0);
            if (!result.isSuccess)
            {
                LogError(result);
            }
            aja.SendMessage("InviteResponse", result.isSuccess);
        }

        /// <summary>
        /// Parameters: p[0] node id, p[1] new owner's user id; both are sent in the body.
        /// </summary>
        void ChangeNodeOwner(string eventFilter, object[] p)
        {
            string nodeId = aja.ParseParam<string>(p, 0);
            string userOwnerId = aja.ParseParam<string>(p, 1);
            var returnMessage = "ChangeNodeOwnerResult";

            var endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("POST - CAPIChangeNodeOwner");
            var data = new InviteMessageBody()
            {
                nodeId = nodeId,
                userId = userOwnerId,
            };
            var requestMessage = JsonConvert.SerializeObject(data, Formatting.Indented, JSONHelper.GetDefaultJSONSetting);

            var requestData = CAPINA.BuildWebRequest(endpoint, RestService.Method.POST, UserData.User.id, null, BuildData.GetClientInfo,
                 default, null, requestMessage);

            APIService.BackgroundProcessAPIRequest(requestData, returnMessage);
        }

        void ChangeNodeOwnerResult(string eventFilter, object[] p)
        {
            SimpleWebResult result = aja.ParseParam<SimpleWebResult>(p, 0);
            if (!result.isSuccess)
            {
                LogError(result);
            }
            aja.SendMessage("InviteResponse", result.isSuccess);
        }

        /// <summary>
        /// Parameters: p[0] workspace NodeModel, p[1] return message. A fresh resolver drops the
        /// listed properties so only the remaining fields are sent; the id goes into the
        /// workspace_uuid placeholder instead of the body.
        /// </summary>
        void PatchWorkspace(string filter, object[] p)
        {
            NodeModel workspace = aja.ParseParam<NodeModel>(p, 0);
            string returnMessage = aja.ParseParam<string>(p, 1);

            var endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("PATCH - CAPIPatchWorkspace");

            var jsonResolver = new JsonContractResolver();
            jsonResolver.IgnoreProperty(typeof(BaseNodeModel), "id");
            jsonResolver.IgnoreProperty(typeof(BaseNodeModel), "imageId");
            jsonResolver.IgnoreProperty(typeof(BaseNodeModel), "budget");
            jsonResolver.IgnoreProperty(typeof(BaseNodeModel), "cost");
            jsonResolver.IgnoreProperty(typeof(BaseNodeModel), "scaleFactor");
            jsonResolver.IgnoreProperty(typeof(BaseNodeModel), "backgroundColor");
            jsonResolver.IgnoreProperty(typeof(BaseNodeModel), "description");
            jsonResolver.IgnoreProperty(typeof(BaseNodeModel), "notes");
            jsonResolver.IgnoreProperty(typeof(NodeModel), "Owner");
            jsonResolver.IgnoreProperty(typeof(BaseNodeModel), "type");
            jsonResolver.IgnoreProperty(typeof(BaseNodeModel), "members");
            jsonResolver.IgnoreProperty(typeof(BaseNodeModel), "pendingMembers");
            jsonResolver.IgnoreProperty(typeof(BaseNodeModel), "typeId");
            jsonResolver.IgnoreProperty(typeof(BaseNodeModel), "Members");
            jsonResolver.IgnoreProperty(typeof(BaseNodeModel), "CurrentUserRoleID");
            var serializationSettings = JSONHelper.GetDefaultJSONSetting;
            serializationSettings.ContractResolver = jsonResolver;
            var requestMessageJson = JsonConvert.SerializeObject(workspace, Formatting.Indented, serializationSettings);
            
            var replacements = new Dictionary<string, string>
            {
                {"workspace_uuid", workspace.id},
            };

            var requestData = CAPINA.BuildWebRequest(endpoint, RestService.Method.PATCH, UserData.User.id, replacements, BuildData.GetClientInfo,
                default, null, requestMessageJson);

            APIService.BackgroundProcessAPIRequest(requestData, returnMessage);
        }

        void PatchWorkspaceResult(string filter, object[] p)
        {
            SimpleWebResult result = aja.ParseParam<SimpleWebResult>(p, 0);
            if (result.isSuccess)
            {
                PatchWorkspaceResultProcess(result);
            }
        }

        /// <summary>
        /// After the patch is processed, a non-empty ImageUUID on the current workspace is copied
        /// into its UINodes entry, keyed by id, and then the image is uploaded. That entry must
        /// already exist, or the dictionary lookup throws.
        /// </summary>
        async void PatchWorkspaceResultProcess(SimpleWebResult result)
        {
            await REST.ProcessResult(result, RequestType.PatchEntity);

            if (UserData.CurrentWorkspaceNode != null && !string.IsNullOrEmpty(UserData.CurrentWorkspaceNode.ImageUUID))
            {
                UserData.UINodes[NodeType.Workspace][UserData.CurrentWorkspaceNode.id].ImageUUID = UserData.CurrentWorkspaceNode.ImageUUID;

                await REST.UploadEntityImage(UserData.CurrentWorkspaceNode);
            }
        }

        /// <summary>
        /// Parameters: p[0] project NodeModel, p[1] return message. Only name, parent folder id,
        /// attributes, lastSync and layerRulesetId are sent.
        /// </summary>
        public void PatchProject(string filter, object[] p)
        {
            NodeModel project = aja.ParseParam<NodeModel>(p, 0);
            string returnMessage = aja.ParseParam<string>(p, 1);

            var endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("PATCH - CAPIPatchProject");

            string projectId = project.id;

            var replacements = new Dictionary<string, string>
            {
                {"{CAPI_WorkspaceID}", project.workspaceId},
                {"{CAPI_ProjectID}", projectId}
            };

            // ProjectProperty and ProjectPurpose are converted to strings, wrapped in
            // ProjectAttributes, serialized, and passed through Encode.ToBase64Encode to form
            // attributesString.
            string cipherText = Encode.ToBase64Encode(
                JsonConvert.SerializeObject(new ProjectAttributes() { projectProperty = project.ProjectProperty.ToString(), projectPurpose = project.ProjectPurpose.ToString() }));

            var projectData = new ProjectData() { name = project.name, parentFolderId = project.folderId, attributesString = cipherText, lastSync = project.lastSync, layerRulesetId = project.layerRulesetId };
            var jsonResolver = new JsonContractResolver();
            // layerRulesetId is named explicitly so the resolver keeps it in the body.
            jsonResolver.IncludeProperty(typeof(RestService.ProjectData), "layerRulesetId");
            var serializationSettings = JSONHelper.GetDefaultJSONSetting;
            serializationSettings.ContractResolver = jsonResolver;
            var requestMessageJson = JsonConvert.SerializeObject(projectData, Formatting.Indented, serializationSettings);
            var requestData = CAPINA.BuildWebRequest(endpoint, RestService.Method.PATCH, UserData.User.id, replacements, BuildData.GetClientInfo,
                default, null, requestMessageJson);

            APIService.BackgroundProcessAPIRequest(requestData, returnMessage);
        }

        public void PatchProjectResult(string filter, object[] p)
        {
            SimpleWebResult result = aja.ParseParam<SimpleWebResult>(p, 0);
            if (result.isSuccess)
            {
                PatchProjectResultProcess(result);
            }
        }

        /// <summary>
        /// EditProjectPatched is sent only after ProcessResult finishes, so listeners see the
        /// updated data.
        /// </summary>
        async void PatchProjectResultProcess(SimpleWebResult result)
        {
            await REST.ProcessResult(result, RequestType.PatchEntity);

            aja.SendMessage("EditProjectPatched");
        }

        /// <summary>
        /// Order matters: the upload runs first. Local textures are then moved from the project's
        /// ImageUUID to the one in its UINodes entry, and finally the project takes that UUID so
        /// both copies agree.
        /// </summary>
        public async void PatchProjectImage(string filter, object[] p)
        {
            NodeModel project = aja.ParseParam<NodeModel>(p, 0);
            await REST.UploadEntityImage(project);
            TextureManager.DestroyRenameTexturesLocal(project.ImageUUID, UserData.UINodes[NodeType.Project][project.id].ImageUUID);
            project.ImageUUID = UserData.UINodes[NodeType.Project][project.id].ImageUUID;
        }

        /// <summary>
        /// Parameters: p[0] project NodeModel, p[1] return message; its workspace and project ids
        /// fill the placeholders.
        /// </summary>
        public void DeleteProject(string filter, object[] p)
        {
            NodeModel project = aja.ParseParam<NodeModel>(p, 0);
            string returnMessage = aja.ParseParam<string>(p, 1);
            
            var endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("DELETE - CAPIDeleteProject");

            var replacements = new Dictionary<string, string>
            {
                {"{CAPI_WorkspaceID}", project.workspaceId},
                {"{CAPI_ProjectID}", project.id}
            };
            var requestData = CAPINA.BuildWebRequest(endpoint, RestService.Method.DELETE, UserData.User.id, replacements, BuildData.GetClientInfo);

            APIService.BackgroundProcessAPIRequest(requestData, returnMessage);
        }

        public void DeleteProjectResult(string filter, object[] p)
        {
            SimpleWebResult result = aja.ParseParam<SimpleWebResult>(p, 0);
            if (result.isSuccess)
            {
                DeleteProjectProcess(result);
            }
        }

        /// <summary>
        /// The deleted entity is taken from UserData.CurrentNode, not from the result, so the
        /// current node must still be the deleted project when the result arrives.
        /// </summary>
        async void DeleteProjectProcess(SimpleWebResult result)
        {
            await REST.ProcessDeletedEntity(NodeType.Project, UserData.CurrentNode.UuId);
            
            aja.SendMessage("NodeDeleted");
        }

        /// <summary>
        /// Parameters: p[0] folder NodeModel, p[1] return message; its workspace and folder ids
        /// fill the placeholders.
        /// </summary>
        public void PatchFolder(string filter, object[] p)
        {
            NodeModel folder = aja.ParseParam<NodeModel>(p, 0);
            string returnMessage = aja.ParseParam<string>(p, 1);

            var endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("PATCH - CAPIUpdateFolder");

            var replacements = new Dictionary<string, string>
            {
                {"{CAPI_WorkspaceID}", folder.workspaceId},
                {"{CAPI_FolderID}", folder.id}
            };

            // parentFolderId is sent only when the folder's parent is another folder; a folder
            // directly under a workspace sends null.
            var folderData = new FolderData() { 
                                                name = folder.name, 
                                                parentFolderId = folder.ParentType == NodeType.Folder ? folder.parentFolderId : null,
                                                lastSync = folder.lastSync
                                            };
            string requestMessageBody = JsonConvert.SerializeObject(folderData, Formatting.Indented, JSONHelper.GetDefaultJSONSetting);
            var requestData = CAPINA.BuildWebRequest(endpoint, RestService.Method.PATCH, UserData.User.id, replacements, BuildData.GetClientInfo,
                default, null, requestMessageBody);

            APIService.BackgroundProcessAPIRequest(requestData, returnMessage);
        }

        public void PatchFolderResult(string filter, object[] p)
        {
            SimpleWebResult result = aja.ParseParam<SimpleWebResult>(p, 0);
            if (result.isSuccess)
            {
                PatchFolderResultProcess(result);
            }
        }

        async void PatchFolderResultProcess(SimpleWebResult result)
        {
            await REST.ProcessResult(result, RequestType.PatchEntity);
        }

        /// <summary>
        /// Parameters: p[0] folder NodeModel, p[1] return message.
        /// </summary>
        public void DeleteFolder(string filter, object[] p)
        {
            NodeModel folder = aja.ParseParam<NodeModel>(p, 0);
            string returnMessage = aja.ParseParam<string>(p, 1);
            
            var endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("DELETE - CAPIDeleteFolder");

            var replacements = new Dictionary<string, string>
            {
                {"{CAPI_WorkspaceID}", folder.workspaceId},
                {"{CAPI_FolderID}", folder.id}
            };
            var requestData = CAPINA.BuildWebRequest(endpoint, RestService.Method.DELETE, UserData.User.id, replacements, BuildData.GetClientInfo);

            APIService.BackgroundProcessAPIRequest(requestData, returnMessage);
        }

        public void DeleteFolderResult(string filter, object[] p)
        {
            SimpleWebResult result = aja.ParseParam<SimpleWebResult>(p, 0);

            if (result.isSuccess)
            {
                DeleteFolderProcess(result);
            }
        }

        /// <summary>
        /// Like DeleteProjectProcess, this relies on UserData.CurrentNode being the deleted folder.
        /// </summary>
        async void DeleteFolderProcess(SimpleWebResult result)
        {
            await REST.ProcessDeletedEntity(NodeType.Folder, UserData.CurrentNode.UuId);
            aja.SendMessage("NodeDeleted");
        }

        /// <summary>
        /// Parameters: p[0] project id, p[1] modify string, p[2] return message. Uses the project
        /// floors endpoint with the modify string forwarded.
        /// </summary>
        void GetParentProjectChildren(string eventFilter, object[] p)
        {
            string CAPI_ProjectID = aja.ParseParam<string>(p, 0);
            string modifyString = aja.ParseParam<string>(p, 1);
            string returnMessage = aja.ParseParam<string>(p, 2);

            var endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("GET - CAPIGetProjectFloors");

            var replacements = new Dictionary<string, string>
            {
                {"{projectId}", CAPI_ProjectID}
            };

            var requestData = CAPINA.BuildWebRequest(endpoint, RestService.Method.GET, UserData.User.id,
                replacements, BuildData.GetClientInfo);

            APIService.BackgroundProcessAPIRequest(requestData, returnMessage, modifyString);
        }

        /// <summary>
        /// Parameters: p[0] floor NodeModel, kept in PatchFloorNode, p[1] return message. Sends
        /// name, budget, cost, scale factor, selected floor plan, lastSync and attributesString.
        /// </summary>
        public void PatchFloor(string filter, object[] p)
        {
            PatchFloorNode = aja.ParseParam<NodeModel>(p, 0);
            string returnMessage = aja.ParseParam<string>(p, 1);

            var endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("PATCH - CAPIPatchFloor");

            var replacements = new Dictionary<string, string>
            {
                {"{CAPI_WorkspaceID}", PatchFloorNode.workspaceId},
                {"{CAPI_FloorID}", PatchFloorNode.id}
            };

            var floorData = new FloorData() 
            { 
                name = PatchFloorNode.name,
                budget = PatchFloorNode.budget,
                cost = PatchFloorNode.cost,
                scaleFactor = PatchFloorNode.scaleFactor,
                selectedFloorPlanId = PatchFloorNode.selectedFloorPlanId,
                lastSync = PatchFloorNode.lastSync,
                attributesString = PatchFloorNode.attributesString
            };
            string requestMessageBody = JsonConvert.SerializeObject(floorData, Formatting.Indented, JSONHelper.GetDefaultJSONSetting);
            var requestData = CAPINA.BuildWebRequest(endpoint, RestService.Method.PATCH, UserData.User.id, replacements, BuildData.GetClientInfo,
                default, null, requestMessageBody);

            APIService.BackgroundProcessAPIRequest(requestData, returnMessage);
        }

        public void PatchFloorResult(string filter, object[] p)
        {
            SimpleWebResult result = aja.ParseParam<SimpleWebResult>(p, 0);

            if (result.isSuccess)
            {
                PatchFloorResultProcess(result);
            }
        }

        async void PatchFloorResultProcess(SimpleWebResult result)
        {
            await REST.ProcessResult(result, RequestType.PatchEntity);
            aja.SendMessage("EditFloorPatched", PatchFloorNode.id);
        }

        /// <summary>
        /// Parameters: p[0] floor NodeModel, p[1] return message.
        /// </summary>
        public void DeleteFloor(string filter, object[] p)
        {
            NodeModel floor = aja.ParseParam<NodeModel>(p, 0);
            string returnMessage = aja.ParseParam<string>(p, 1);
            
            var endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("DELETE - CAPIDeleteFloor");

            var replacements = new Dictionary<string, string>
            {
                {"{CAPI_WorkspaceID}", floor.workspaceId},
                {"{CAPI_FloorID}", floor.id}
            };
            var requestData = CAPINA.BuildWebRequest(endpoint, RestService.Method.DELETE, UserData.User.id, replacements, BuildData.GetClientInfo);

            APIService.BackgroundProcessAPIRequest(requestData, returnMessage);
        }

        public void DeleteFloorResult(string filter, object[] p)
        {
            SimpleWebResult result = aja.ParseParam<SimpleWebResult>(p, 0);

            if (result.isSuccess)
            {
                DeleteFloorProcess(result);
            }
        }

        /// <summary>
        /// Local image files are removed before the entity: first the floor's own image, then each
        /// floor plan's image and its fileDupes. Plans without an image and images without
        /// duplicates are skipped. Every id comes from UserData.CurrentNode, which must be the
        /// deleted floor.
        /// </summary>
        async void DeleteFloorProcess(SimpleWebResult result)
        {
            TextureManager.FileDeleteFromDataFolder(UserData.CurrentNode.ImageUUID);
            if (UserData.CurrentNode.MyFloorPlans != null)
            {
                foreach (var floorPlan in UserData.CurrentNode.MyFloorPlans)
                {
                    if(floorPlan.image != null)
                    {
                        TextureManager.FileDeleteFromDataFolder(floorPlan.image.ImageUUID);
                        if (floorPlan.image.fileDupes != null)
                        {
                            foreach (var file in floorPlan.image.fileDupes)
                            {
                                TextureManager.FileDeleteFromDataFolder(file.ImageUUID);
                            }
                        }
                    }
                }
            }

            await REST.ProcessDeletedEntity(NodeType.Floor, UserData.CurrentNode.UuId);

            aja.SendMessage("NodeDeleted");
        }

        /// <summary>
        /// Parameters: p[0] node id, used as the key of the stored file; p[1] image URL.
        /// </summary>
        public void GetNodeImageByUrl(string filter, object[] p)
        {
            string id = aja.ParseParam<string>(p, 0);
            string url = aja.ParseParam<string>(p, 1);
            GetNodeImageByUrls(id, url);
        }

        /// <summary>
        /// Builds a bare GET request straight from the URL, bypassing the endpoint lookup and
        /// APIService, and awaits CAPI.PerformRequest itself.
        /// </summary>
        async void GetNodeImageByUrls(string id, string url)
        {
            RequestData requestData = new RequestData(
                    new Uri(url),
                    RestService.Method.GET,
                    "",
                    null,
                    null);

            var result = await CAPI.PerformRequest(null, requestData, BuildData.GetClientInfo);
            GetNodeImageByUrlResultProcess(id, result);
        }

        /// <summary>
        /// Writes the response's raw bytes under the node id, then sends GetImageFromUrl.
        /// </summary>
        public void GetNodeImageByUrlResultProcess(string id, SimpleWebResult result)
        {
            TextureManager.WriteToDataFolder(id, result.RawData);
            aja.SendMessage("GetImageFromUrl");
        }

        /// <summary>
        /// Parameters are read out of order: p[0] node id, p[1] node type id, p[2] modify string,
        /// p[3] return message. The replacement dictionary is empty; both ids go into the body.
        /// </summary>
        public void PostNodeExists(string filter, object[] p)
        {
            string nodeId = aja.ParseParam<string>(p, 0);
            string nodeTypeId = aja.ParseParam<string>(p, 1);
            string returnMessage = aja.ParseParam<string>(p, 3);
            string modifyString = aja.ParseParam<string>(p, 2);

            var endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("POST - CAPINodeExistForUser");
            var replacements = new Dictionary<string, string>
            {
            };

            var data = new NodeExitsBody()
            {
                nodeId = nodeId,
                nodeTypeId = nodeTypeId,
            };

            var requestMessageJson = JsonConvert.SerializeObject(data, Formatting.Indented, JSONHelper.GetDefaultJSONSetting);

            var requestData = CAPINA.BuildWebRequest(endpoint, RestService.Method.POST, UserData.User.id, replacements, BuildData.GetClientInfo,
                 default, null, requestMessageJson);

            APIService.BackgroundProcessAPIRequest(requestData, returnMessage, modifyString);
        }

        /// <summary>
        /// Request body for the node-exists check built in PostNodeExists.
        /// </summary>
        public class NodeExitsBody
        {
            public string nodeId { get; set; }
            public string nodeTypeId { get; set; }
        }

        /// <summary>
        /// Parameters: p[0] return message.
        /// </summary>
        private void GetAssetTypes(string eventFilter, object[] p)
        {
            var returnString = aja.ParseParam<string>(p, 0);
            var endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("GET - CAPIGetAllAssetTypes");

            var requestData = CAPINA.BuildWebRequest(endpoint, RestService.Method.GET, UserData.User.id, BuildData.GetClientInfo);

            APIService.BackgroundProcessAPIRequest(requestData, returnString);
        }

        void GetAssetTypesResult(string eventFilter, object[] p)
        {
            SimpleWebResult result = aja.ParseParam<SimpleWebResult>(p, 0);
            GetAssetTypesResultProcess(result);
        }

        /// <summary>
        /// On success, the asset type table is rebuilt. It is created if missing, otherwise cleared
        /// in place so existing references see the new contents, then filled keyed by id.
        /// Dictionary.Add throws on a repeated id and leaves the table partly filled. On failure,
        /// the old table stays.
        /// </summary>
        private void GetAssetTypesResultProcess(SimpleWebResult result)
        {
            if (result.isSuccess)
            {
                AssetTypeListModel assetTypes = new AssetTypeListModel();
                assetTypes.Assets = JsonConvert.DeserializeObject<List<AssetTypeModel>>(result.Message);

                if(UserData.AssetTypes == null)
                {
                    UserData.AssetTypes = new Dictionary<string, AssetTypeModel>();
                }
                else
                {
                    UserData.AssetTypes.Clear();
                }
                foreach (var item in assetTypes.Assets)
                {
                    UserData.AssetTypes.Add(item.id, item);
                }
            }
        }

        /// <summary>
        /// Stores the user id from the sign-in response, then starts the same login chain a resumed
        /// session uses.
        /// </summary>
        public void AuthAPIResponse_SignIn(string response)
        {
            ServerAPIResponse_RegisterUser(response);
            LoginRoutine();
        }

        /// <summary>
        /// Only user_id is taken from the response.
        /// </summary>
        public void ServerAPIResponse_RegisterUser(string response)
        {
            var userData = JsonConvert.DeserializeObject<LoginData>(response);
            UserData.User.id = userData.user_id;
        }

        /// <summary>
        /// Chooses the current workspace: the saved one if it exists and its subscription is
        /// active, else the first active one in dictionary order, else the first of all. Example:
        /// saved inactive, A inactive, B active gives B; none active gives A. The table must not be
        /// empty.
        /// </summary>
        private void SetCurrentWorkspace()
        {
            var currentWorkspaceUuId = UserData.User.CurrentWorkspaceUuId;
            var workspaceThisLoading = UserData.GetNode(NodeType.Workspace, currentWorkspaceUuId);
            var workspaceNodes = UserData.UINodes[NodeType.Workspace].Values;

            UserData.CurrentWorkspaceNode = workspaceThisLoading;
            if (workspaceThisLoading == null || !workspaceThisLoading.isSubscriptionActive)
            {
                foreach (var workspace in workspaceNodes)
                {
                    if (workspace.isSubscriptionActive)
                    {
                        UserData.CurrentWorkspaceNode = UserData.GetNode(workspace);
                        break;
                    }
                }

                if (UserData.CurrentWorkspaceNode == null)
                {
                    UserData.CurrentWorkspaceNode = UserData.UINodes[NodeType.Workspace].Values.First();
                }
            }
        }

        public void InitUI(string filter, object[] p)
        {
            InitUI();
        }
        /// <summary>
        /// Without a cached user or a given name, only the card view background is shown. Otherwise
        /// the navigator shows the current workspace and its id is saved in the user record, where
        /// SetCurrentWorkspace reads it next time. WorkspaceInit and LoadingCameraOff are sent in
        /// both cases.
        /// </summary>
        void InitUI()
        {
            var currentCachedUser = UserData.GetUserRecord();
            if (currentCachedUser == null || string.IsNullOrEmpty(currentCachedUser.given_name))
            {
                // Sent with SendMessageImmediate, while every other message here goes through
                // SendMessage.
                aja.SendMessageImmediate("ShowCardViewBackground");
            }
            else
            {
                aja.SendMessage("NavigatorUpdated", UserData.CurrentWorkspaceNode);
                UserData.User.CurrentWorkspaceUuId = UserData.CurrentWorkspaceNode.id;
                UserData.SetUserRecord();
            }

            aja.SendMessage("WorkspaceInit");
            aja.SendMessage("LoadingCameraOff");
        }

        /// <summary>
        /// The icon's active state gates workspace reloads; see BatchSyncIcon.
        /// </summary>
        public void TurnOnSync(string filter, params object[] p)
        {
            BatchSyncIcon.SetActive(true);
        }

        public void TurnOffSync(string filter, params object[] p)
        {
            BatchSyncIcon.SetActive(false);
        }

        /// <summary>
        /// Gives a failed request a retry path. With no popup assigned it returns null. If the
        /// popup is already open, the call waits for its retry task and then reruns its own
        /// request, so several failures share one popup. Otherwise it opens the popup and returns
        /// what Init yields.
        /// </summary>
        public async Task<SimpleWebResult> ShowLostConnectionPopup(Func<Task<SimpleWebResult>> failedRequestAction, string code)
        {
            if (LostConnectionPopup == null)
            {
                return null;
            }

            if (LostConnectionPopup.gameObject.activeInHierarchy)
            {
                await LostConnectionPopup.GetRetryTask();
                return await failedRequestAction.Invoke();
            }

            LostConnectionPopup.gameObject.SetActive(true);
            return await LostConnectionPopup.Init(failedRequestAction, code);
        }
        /// <summary>
        /// Without forceConnection, it connects only when some workspace is of type Pro and records
        /// that in ConnectToAbly. Key and token are fetched one after the other. A failed fetch
        /// leaves that value empty, and NetworkingInit is still sent.
        /// </summary>
        public async Task NetworkConnect(bool forceConnection = false)
        {
            SimpleWebResult result;
            if (!forceConnection) //Bugfix: 1338550
            {
                ConnectToAbly = false;
                // The scan stops at the first Pro workspace.
                foreach (var workspace in UserData.UINodes[NodeType.Workspace])
                {
                    if (workspace.Value.type == "Pro")
                    {
                        ConnectToAbly = true;
                        break;
                    }
                }
                if (!ConnectToAbly)
                {
                    return;
                }
            }
            // Example: an environment named Dev gives the client id NORMETO-Dev.
            var clientId = "NORMETO-" + BuildData.GetEnvironment;
            var apiKey = "";
            result = await REST.GetAblyAPIKey();
            if (result.isSuccess)
            {
                var keyResult = JsonConvert.DeserializeObject<AblyAPIKeyModel>(result.Message);
                apiKey = keyResult.ablyApiKey;
            }

            var tokenPackage = "";
            result = await REST.GetAblyToken();
            if (result.isSuccess)
            {
                tokenPackage = result.Message;
            }

            aja.SendMessage("NetworkingInit", "", "", clientId, apiKey, tokenPackage, false);
        }

        /// <summary>
        /// Reads workspace and floor ids from the FendaTo_StandaloneME_Settings pref, stored as
        /// workspace,floor; with no pref, both are empty. StandAloneOpenME is async void, so
        /// LoadingCameraOff and hiding the splash happen once it reaches its first await, before
        /// the entities arrive.
        /// </summary>
        public void StandaloneME()
        {
            string workspaceId = "";
            string floorId = "";
            string meOpenPreferences = PlayerPrefs.GetString("FendaTo_StandaloneME_Settings", "");
            if (!string.IsNullOrEmpty(meOpenPreferences))
            {
                string[] settings = meOpenPreferences.Split(',');
                workspaceId = settings[0];
                floorId = settings[1];
            }

            StandAloneOpenME(workspaceId, floorId);
            
            aja.SendMessage("LoadingCameraOff");
            
            SplashScreenTransition.SetActive(false);
        }

        /// <summary>
        /// Stops if REST.GetMEEntities reports failure. Otherwise the floor becomes the current
        /// node through both SetCurrentNode and CurrentNode before FloorEditME is sent.
        /// </summary>
        public async void StandAloneOpenME(string workspaceId, string floorId)
        {
            var success = await REST.GetMEEntities(UserData.User.id, workspaceId, floorId);
            if (!success)
            {
                return;
            }

            var node = UserData.GetNode(NodeType.Floor, floorId);
            UserData.SetCurrentNode(NodeType.Floor, node.UuId);
            UserData.CurrentNode = node;
            aja.SendMessage("FloorEditME");
        }

        /// <summary>
        /// Shared body for invites, role changes and ownership changes. Each caller fills only the
        /// fields its endpoint uses, and the rest stay null; id is set only by
        /// ChangeRoleAssignmentPending.
        /// </summary>
        public class InviteMessageBody
        {
            public string nodeId;
            public string roleId;
            public string emailAddress;
            public string userId;
            public string id;
        }
    }
}
