using DraraVel.Eventing;
using RestService;
using Bubbles_ME.Wiring;
using System;
using UnityEngine;

namespace QuavoLio.Wiring
{
    /// <summary>
    /// This class controls all API wiring. This class should not have business logic. 
    /// 
    /// Any logic to handle errors, etc, should be handled by the consuming class.
    /// 
    /// This class is only responsible for delivering a webResult to the consuming class, whether Meditations/Runs/Path Properties handle the result is up to them.
    /// </summary>
    public class WiringService : MyMonoBehaviour
    {
        #region Events

        void Start()
        {
            // Awake is called explicitly here, so anything it sets up, including the message hub,
            // exists before the listeners below are registered.
            Awake();

            // Each handler is keyed by a message name string, and a sender must use exactly that
            // name to reach the handler. Renaming a handler does not change the key.
            aja.AddMessageListener(CreateRunAssignment, "CreateRunAssignment");
            aja.AddMessageListener(GetRunAssignmentsByAssetId, "GetRunAssignmentsByAssetId");
            aja.AddMessageListener(DeleteRunAssignment, "DeleteRunAssignment");

            aja.AddMessageListener(CreateRunTypeAssignment, "CreateRunTypeAssignment");
            aja.AddMessageListener(GetRunTypeAssignmentsByAssetId, "GetRunTypeAssignmentsByAssetId");
            aja.AddMessageListener(PatchRunTypeAssignment, "PatchRunTypeAssignment");
            aja.AddMessageListener(DeleteRunTypeAssignment, "DeleteRunTypeAssignment");

        }

        #endregion
        #region AssetAssignments

        /// <summary>
        /// This is async void, so an exception thrown after the await reaches no caller. Parameter
        /// 0 is the path node id and parameter 1 is the run node id.
        /// </summary>
        async void CreateRunAssignment(string filter, object[] p)
        {
            string pathNodeId      = aja.ParseParam<string>(p,     0);
            string runNodeId      = aja.ParseParam<string>(p,     1);
            SimpleWebResult result = await CreateRunAssignment(pathNodeId, runNodeId);

            // On success the completion message carries no parameters. On failure it carries the
            // result, so a listener waiting for completion can check isSuccess.
            if (result.isSuccess)
                aja.SendMessage("CreateRunAssignmentCompleted");
            else
                aja.SendMessage("CreateRunAssignmentCompleted", result);
        }

        ///<returns>
        ///SimpleWebResult result
        ///</returns>
        public static async System.Threading.Tasks.Task<SimpleWebResult> CreateRunAssignment(string pathNodeId, string runNodeId)
        {
            // This reads the current user, workspace and floor from RestIntegration.UserData, so
            // those must be set before any message arrives or the id lookups fail.
            SimpleWebResult result = await CAPI.CreateAssetAssignment(RestIntegration.UserData.User.id, RestIntegration.UserData.CurrentWorkspaceNode.id, RestIntegration.UserData.CurrentFloorNode.id, pathNodeId, runNodeId, BuildData.GetClientInfo);

            return result;
        }

        /// <summary>
        /// 
        /// Gets list of Asset Assignments linked to the given Run.  Each Run Assignment will return two asset nodes, one for the path and one for the target run.
        /// 
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="p"></param>
        async void GetRunAssignmentsByAssetId(string filter, object[] p)
        {
            string runNodeId       = aja.ParseParam<string>(p,        0);
            SimpleWebResult result = await CAPI.GetAssetAssignmentsByAssetId(RestIntegration.UserData.User.id, RestIntegration.UserData.CurrentWorkspaceNode.id, RestIntegration.UserData.CurrentFloorNode.id, runNodeId, BuildData.GetClientInfo);

            // Sent whether or not the request succeeded, with the result.
            aja.SendMessage("GetRunAssignmentsCompleted", result);
        }

        async void DeleteRunAssignment(string filter, object[] p)
        {
            string id              = aja.ParseParam<string>(p,     0);
            SimpleWebResult result = await CAPI.DeleteAssetAssignment(RestIntegration.UserData.User.id, RestIntegration.UserData.CurrentWorkspaceNode.id, RestIntegration.UserData.CurrentFloorNode.id, id, BuildData.GetClientInfo);

            if (result.isSuccess)
                aja.SendMessage("DeleteRunAssignmentCompleted");
            else
                aja.SendMessage("DeleteRunAssignmentCompleted", result);
        }
        #endregion AssetAssignments
        #region RunTypeAssignment

        async void CreateRunTypeAssignment(string filter, object[] p)
        {
            string runTypeId       = aja.ParseParam<string>(p,     0);
            string runNodeId       = aja.ParseParam<string>(p,     1);
            // The event type is parsed from the incoming filter and echoed in the completion
            // message, so listeners can tell which request the result answers.
            string eventType       = aja.ParseEventType(filter);
            SimpleWebResult result = await CreateRunTypeAssignment(runTypeId, runNodeId);

            // Sent whether or not the request succeeded, with the result.
            aja.SendMessage("CreateRunTypeAssignmentCompleted", eventType, result);
        }

        ///<returns>
        ///SimpleWebResult result
        ///</returns>
        public static async System.Threading.Tasks.Task<SimpleWebResult> CreateRunTypeAssignment(string runTypeId, string runNodeId)
        {
            // The node type id is always the one for the Asset node type name, whatever kind of
            // node runNodeId refers to.
            RunTypeAssignment data = new RunTypeAssignment()
            {
                runTypeId  = runTypeId,
                nodeId     = runNodeId,
                nodeTypeId = RestIntegration.RoleData.GetNodeTypeIdByName(RestIntegration.NodeType.Asset.ToString())
            };
            SimpleWebResult result = await CAPI.CreateRunTypeAssignment(RestIntegration.UserData.User.id, data, BuildData.GetClientInfo);

            return result;
        }

        /// <summary>
        /// Parameters are read in the order id, run type id, run node id. Senders must pass them in
        /// that order, since all three are strings and a swap is not caught here.
        /// </summary>
        async void PatchRunTypeAssignment(string filter, object[] p)
        {
            string id              = aja.ParseParam<string>(p,     0);
            string runTypeId       = aja.ParseParam<string>(p,     1);
            string runNodeId       = aja.ParseParam<string>(p,     2);
            string eventType       = aja.ParseEventType(filter);
            RunTypeAssignment data = new RunTypeAssignment()
            {
                id         = id,
                runTypeId  = runTypeId,
                nodeId     = runNodeId,
                nodeTypeId = RestIntegration.RoleData.GetNodeTypeIdByName(RestIntegration.NodeType.Asset.ToString())
            };
            SimpleWebResult result = await CAPI.PatchRunTypeAssignment(RestIntegration.UserData.User.id, data, BuildData.GetClientInfo);

            // Sent whether or not the request succeeded, with the result.
            aja.SendMessage("PatchRunTypeAssignmentCompleted", eventType, result);
        }

        /// <summary>
        /// Given an asset, the service will return Run Type Assignments Linked to that assset.
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="p"></param>
        async void GetRunTypeAssignmentsByAssetId(string filter, object[] p)
        {
            string runNodeId       = aja.ParseParam<string>(p,     0);
            string nodeTypeName    = RestIntegration.NodeType.Asset.ToString();
            string nodeTypeid      = RestIntegration.RoleData.GetNodeTypeIdByName(nodeTypeName);
            string eventType       = aja.ParseEventType(filter);
            // The lookup uses the user id and the asset node type id. Unlike the run assignment
            // calls, it does not pass the workspace or floor.
            SimpleWebResult result = await RestService.CAPI.GetRunTypeAssignmentByNodeId(RestIntegration.UserData.User.id, runNodeId, nodeTypeid, BuildData.GetClientInfo);

            // The completion message name is singular, unlike the listener name
            // GetRunTypeAssignmentsByAssetId. Listeners must subscribe to this exact string.
            aja.SendMessage("GetRunTypeAssignmentCompleted", eventType, result);
        }

        /// <summary>
        /// Given a run type assignment record id, this method attempts to delete that assignment
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="p"></param>
        async void DeleteRunTypeAssignment(string filter, object[] p)
        {
            string id              = aja.ParseParam<string>(p, 0);
            string eventType       = aja.ParseEventType(filter);
            SimpleWebResult result = await CAPI.DeleteRunTypeAssignment(RestIntegration.UserData.User.id, id, BuildData.GetClientInfo);

            // On success only the event type is sent, not the result, so listeners cannot read server details
            // from the delete response.
            if (result.isSuccess)
                aja.SendMessage("DeleteRunTypeAssignmentCompleted", eventType);
            else
                aja.SendMessage("DeleteRunTypeAssignmentCompleted", eventType, result);
        }
        #endregion
    }
}
