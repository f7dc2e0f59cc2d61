/*
 * Turns task messages into web requests and relays their results as further messages. Every
 * request handler reads the name of a reply message and an id or model from its parameters, looks
 * up an endpoint by name, fills its path placeholders, builds the request with the current user's
 * id and client info, and hands it to the background API processor together with that reply name.
 * The Result handlers registered here answer only when a caller names them as the reply. Most of
 * them forward only successful results. Patches raised from a task row or from the floor view end
 * by asking the filter manager to reload the floor tasks.
 */
using Newtonsoft.Json;
using DraraVel;
using DraraVel.Eventing;
using RestService;
using RestIntegration;
using FendaTo.Services;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace TaskTracker
{
    /// <summary>
    /// Maps task messages to web requests. Each request takes the name of the message to send with
    /// the result, and the matching Result handlers relay the outcome.
    /// </summary>
    public class TaskTrackerService : MyMonoBehaviour
    {
        //Events
        public override void Awake()
        {
            base.Awake();
            aja.AddMessageListener(GetTasks, "GetTasks");
            aja.AddMessageListener(GetTasksWithEventType, "GetTasksWithEventType");
            // Result handlers are ordinary listeners, so each runs only when a request was sent
            // with its message name as the reply event.
            aja.AddMessageListener(GetTasksResult, "GetTasksResult");
            aja.AddMessageListener(GetFloorTasks, "GetFloorTasks");
            aja.AddMessageListener(GetFloorTasksResult, "GetFloorTasksResult");
            aja.AddMessageListener(CreateTask, "CreateTask");
            aja.AddMessageListener(CreateTaskResult, "CreateTaskResult");
            aja.AddMessageListener(PatchTask, "PatchTask");
            aja.AddMessageListener(PatchTaskResult, "PatchTaskResult");
            aja.AddMessageListener(PatchTaskFromTaskResult, "PatchTaskFromTaskResult");
            aja.AddMessageListener(PatchFloorTaskResult, "PatchFloorTaskResult");
            aja.AddMessageListener(DeleteTask, "DeleteTask");
            aja.AddMessageListener(DeleteTaskResult, "DeleteTaskResult");
        }
        /*
         * Get Task
         */
        public void GetTasks(string filter, object[] p)
        {
            // The progress bar is only shown here; hiding it is left to whoever handles the reply
            // message.
            aja.SendMessage("ShowPopup", "", "", new object[]
            {
                "ProgressBar"
            });
            // Parameter 0 is the reply message name and parameter 1 the node id; the direct casts
            // throw if either is not a string.
            string successEvent = (string)p[0];
            string nodeID = (string)p[1];
            JSONEndPoint endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("GET - CAPITasksNode");
            // The key includes its braces, so it must match the placeholder text of the named
            // endpoint exactly.
            Dictionary<string, string> parameters = new Dictionary<string, string>() { { "{CAPI_nodeId}", nodeID } };
            var data = CAPINA.BuildWebRequest(endpoint, RestService.Method.GET, UserData.User.id, parameters, BuildData.GetClientInfo);
            APIService.BackgroundProcessAPIRequest(data, successEvent);
        }
        /// <summary>
        /// Same request as GetTasks, without the progress bar; the map id is passed through so the
        /// result can be matched to its map.
        /// </summary>
        public void GetTasksWithEventType(string filter, object[] p)
        {
            string successEvent = (string)p[0];
            string mapId = (string)p[1];
            JSONEndPoint endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("GET - CAPITasksNode");
            Dictionary<string, string> parameters = new Dictionary<string, string>() { { "{CAPI_nodeId}", mapId } };
            var data = CAPINA.BuildWebRequest(endpoint, RestService.Method.GET, UserData.User.id, parameters, BuildData.GetClientInfo);
            // The extra mapId argument is the only difference from the request built by GetTasks.
            APIService.BackgroundProcessAPIRequest(data, successEvent, mapId);
        }
        public void GetTasksResult(string filter, object[] p)
        {
            // Every result handler expects the web result at parameter 0 of the reply message.
            SimpleWebResult resultData = aja.ParseParam<SimpleWebResult>(p, 0);
            GetTasksResultProcess(resultData);
        }
        public void GetTasksResultProcess(SimpleWebResult result)
        {
            // Unlike the other result handlers, this one forwards failures as well, so
            // TaskTracker_OnGetTaskResult listeners must check isSuccess themselves.
            aja.SendMessage("TaskTracker_OnGetTaskResult", "", "", new object[]
            {
                result
            });
        }
        /// <summary>
        /// Fetches tasks of the floor and its descendant nodes; the progress bar it shows is hidden
        /// by the filter manager once the load succeeds or finally fails.
        /// </summary>
        public void GetFloorTasks(string filter, object[] p)
        {
            aja.SendMessage("ShowPopup", "", "", new object[]
            {
                "ProgressBar"
            });
            string successEvent = (string)p[0];
            string floorID = (string)p[1];
            // This endpoint covers the floor and all nodes beneath it, so one response can hold
            // tasks from many nodes.
            JSONEndPoint endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("GET - CAPITasksFloorIncludeDescendants");
            Dictionary<string, string> parameters = new Dictionary<string, string>() { { "{CAPI_floorId}", floorID } };
            var data = CAPINA.BuildWebRequest(endpoint, RestService.Method.GET, UserData.User.id, parameters, BuildData.GetClientInfo);
            // The filter manager names OnTasksFilterGetFloorTasksResponse as the reply, so its own
            // retry logic sees both failures and successes.
            APIService.BackgroundProcessAPIRequest(data, successEvent); 
        }
        /// <summary>
        /// Failed results are dropped silently here; only successes are forwarded.
        /// </summary>
        public void GetFloorTasksResult(string filter, object[] p)
        {
            SimpleWebResult resultData = aja.ParseParam<SimpleWebResult>(p, 0);
            if (resultData.isSuccess)
            {
                GetFloorTasksResultProcess(resultData);
            }
        }
        public void GetFloorTasksResultProcess(SimpleWebResult result)
        {
            aja.SendMessage("TaskTracker_OnGetFloorTaskResult", "", "", new object[]
            {
                result
            });
        }
        //Post
        public void CreateTask(string filter, object[] p)
        {
            // Parameter 0 is the reply name and parameter 1 the task model to create; the model
            // goes in the request body.
            string successEvent = aja.ParseParam<string>(p, 0);
            TaskModelPost newTask = aja.ParseParam<TaskModelPost>(p, 1);

            JSONEndPoint endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("POST - CAPICreateTask");
            // Default JSON settings decide which fields are sent, so unset optional fields follow
            // those settings.
            string serializedTask = JsonConvert.SerializeObject(newTask, Formatting.Indented, JSONHelper.GetDefaultJSONSetting);
            // There are no path parameters here (null); the serialized task is passed as the
            // request body.
            var data = CAPINA.BuildWebRequest(endpoint, RestService.Method.POST, UserData.User.id, null, BuildData.GetClientInfo, 0, null, serializedTask);
            APIService.BackgroundProcessAPIRequest(data, successEvent);
        }
        public void CreateTaskResult(string filter, object[] p)
        {
            SimpleWebResult resultData = aja.ParseParam<SimpleWebResult>(p, 0);
            if(resultData.isSuccess)
            {
                CreateTaskResultProcess(resultData);
            }
        }
        public void CreateTaskResultProcess(SimpleWebResult result)
        {
            // Listeners receive no parameters, so they cannot tell which task was created and must
            // reload to see it.
            aja.SendMessage("OnTaskCreated");
        }
        //Patch
        public void PatchTask(string filter, object[] p)
        {
            string successEvent = aja.ParseParam<string>(p, 0);
            string taskID = aja.ParseParam<string>(p, 1);
            // Parameter 2 holds the patch model; only the fields the caller set, such as statusId
            // or dueDate from a task row, are meant to change.
            TaskModelPatch taskPatch = aja.ParseParam<TaskModelPatch>(p, 2);

            JSONEndPoint endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("PATCH - CAPIUpdateTask");
            string serializedTask = JsonConvert.SerializeObject(taskPatch, Formatting.Indented, JSONHelper.GetDefaultJSONSetting);
            // The task id goes into the path, while the body carries only the changed fields.
            Dictionary<string, string> parameters = new Dictionary<string, string>() { { "{CAPI_TaskID}", taskID } };
            var data = CAPINA.BuildWebRequest(endpoint, RestService.Method.PATCH, UserData.User.id, parameters, BuildData.GetClientInfo, 0, null, serializedTask);
            APIService.BackgroundProcessAPIRequest(data, successEvent);
        }
        public void PatchTaskResult(string filter, object[] p)
        {
            SimpleWebResult resultData = aja.ParseParam<SimpleWebResult>(p, 0);
            if (resultData.isSuccess)
            {
                PatchTaskResultProcess(resultData);
            }
        }
        /// <summary>
        /// Sends the same message as a create, so listeners refresh the same way for both.
        /// </summary>
        public void PatchTaskResultProcess(SimpleWebResult result)
        {
            aja.SendMessage("OnTaskCreated");
        }
        public void PatchTaskFromTaskResult(string filter, object[] p)
        {
            SimpleWebResult resultData = aja.ParseParam<SimpleWebResult>(p, 0);
            if (resultData.isSuccess)
            {
                PatchTaskFromTaskResultProcess(resultData);
            }
        }
        /// <summary>
        /// Reloads floor tasks without opening the filter popup, so filter highlights reflect the
        /// change.
        /// </summary>
        public void PatchTaskFromTaskResultProcess(SimpleWebResult result)
        {
            // Passing false keeps the filter popup closed, but the reload still sends
            // FilterTaskUpdate and refreshes the smart icon data.
            aja.SendMessage("OnFilterManagerGetTasks", "", "", new object[] { false });
        }
        public void PatchFloorTaskResult(string filter, object[] p)
        {
            SimpleWebResult resultData = aja.ParseParam<SimpleWebResult>(p, 0);
            if (resultData.isSuccess)
            {
                PatchFloorTaskResultProcess(resultData);
            }
            else
            {
                // A failed floor patch is only logged; no reload or confirmation message is sent,
                // and nothing retries it.
                Debug.LogError($"Patch Floor Task Result - Error Message [{resultData.Message}]");
            }
        }
        /// <summary>
        /// Order matters: the patch is announced, the floor tasks are reloaded without the popup,
        /// then the save is confirmed.
        /// </summary>
        public void PatchFloorTaskResultProcess(SimpleWebResult result)
        {
            aja.SendMessage("TaskTracker_OnTaskPatched");
            // Only the request for a reload is sent here; the filter manager handles it and may
            // retry, so this step can still fail after the save message that follows.
            aja.SendMessage("OnFilterManagerGetTasks", "", "", new object[] { false });
            aja.SendMessage("OnTaskFromFilterSaved");
        }
        //Delete
        public void DeleteTask(string filter, object[] p)
        {
            // Parameter 0 is the reply name and parameter 1 the task id; as in GetTasks, the
            // direct casts throw on non-string values.
            string successEvent = (string)p[0];
            string taskID = (string)p[1];
            JSONEndPoint endpoint = NORMETOEndpoints.GetEndpointByNameNonAsyn("DELETE - CAPIDeleteTask");
            Dictionary<string, string> parameters = new Dictionary<string, string>() { { "{CAPI_TaskID}", taskID } };
            var data = CAPINA.BuildWebRequest(endpoint, RestService.Method.DELETE, UserData.User.id, parameters, BuildData.GetClientInfo);
            APIService.BackgroundProcessAPIRequest(data, successEvent);
        }
        public void DeleteTaskResult(string filter, object[] p)
        {
            SimpleWebResult resultData = aja.ParseParam<SimpleWebResult>(p, 0);
            if(resultData.isSuccess)
            {
                DeleteTaskResultProcess(resultData);
            }
        }
        public void DeleteTaskResultProcess(SimpleWebResult result)
        {
            // Listeners get no task id, so they learn only that some deletion succeeded.
            aja.SendMessage("OnDeletedTask");
        }
    }
}
