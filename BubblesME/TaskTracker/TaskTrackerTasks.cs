/*
 * Loads and shows the task list for one node, retrying failed or slow requests. The node id and
 * type come from TaskTrackerTask_SetNode or from the open message. TaskTrackerTask_OnTasksOpen
 * sends a GetTasks request and schedules GetTaskRetry as a timeout. TaskTracker_OnGetTaskResult
 * either rebuilds the task rows from the JSON reply or sends the open message again. Both failure
 * paths share RetryCount, which picks the next wait and is reset to zero on success or after the
 * last try.
 */
using Newtonsoft.Json;
using DraraVel.Eventing;
using RestIntegration;
using UnityEngine;
using UnityEngine.UI;

namespace TaskTracker
{
    public class TaskTrackerTasks : MyMonoBehaviour
    {

        /// <summary>
        /// Total attempts allowed. With 3, tries run at RetryCount 0, 1 and 2, and the third
        /// failure gives up.
        /// </summary>
        [SerializeField] private int GetTaskMaxRetry;
        /// <summary>
        /// Seconds to wait before an attempt counts as timed out, indexed by RetryCount, so it
        /// needs an entry for every count below GetTaskMaxRetry.
        /// </summary>
        [SerializeField] private float[] GetTasksRetryWait;
        [SerializeField] private GameObject TaskContent;
        [SerializeField] private GameObject TaskPrefab;
        [SerializeField] private GameObject NoTasks;
        [SerializeField] private Button ButtonNewTask;
        private string NodeId;
        private NodeType NodeType;
        private int RetryCount;

        private void Start()
        {
            DesignWithBubblesService.Instance.ShowLoadingMessage = true;
            DesignWithBubblesService.Instance.ProgressLoadingMesssge = "Loading...";
            aja.AddMessageListener(TaskTracker_OnGetTaskResult, "TaskTracker_OnGetTaskResult");
            aja.AddMessageListener(TaskTrackerTask_SetNode, "TaskTrackerTask_SetNode");
            aja.AddMessageListener(TaskTrackerTask_OnTasksOpen, "TaskTrackerTask_OnTasksOpen");
            aja.AddMessageListener(DeleteTasks, "DeleteTasks");
            NoTasks.SetActive(false);
            // The button stays disabled until a request succeeds.
            ButtonNewTask.interactable = false;
        }

        public void TaskTrackerTask_SetNode(string filter, object[] p)
        {
            NodeId = aja.ParseParam<string>(p, 0);
            NodeType = aja.ParseParam<NodeType>(p, 1);
        }

        public void TaskTracker_OnGetTaskResult(string filter, object[] p)
        {
            RestService.SimpleWebResult wr = aja.ParseParam<RestService.SimpleWebResult>(p, 0);
            if (wr.isSuccess)
            {
                RetryCount = 0;
                // Stops the pending GetTaskRetry timeout so that a late timer does not start
                // another request after success.
                CancelInvoke();
                // The message body is the JSON of a TasksModel. A null result shows the
                // empty-state object instead of rows.
                TasksModel task = JsonConvert.DeserializeObject<TasksModel>(wr.Message);
                Debug.Log($"<color=white>Get Tasks - Try Count [{RetryCount}] - SUCCESS</color>");
                ButtonNewTask.interactable = true;

                if(task != null)
                {
                    NoTasks.SetActive(task.tasks.Count == 0);
                    CreateTasks(task);
                }
                else
                {
                    NoTasks.SetActive(true);
                }
                
            }
            else
            {
                Debug.Log($"<color=white>Get Tasks FAILED - Try [{RetryCount}], {wr.Message}");
                // Cancels the timeout before any new attempt, so only one retry timer is pending
                // at a time.
                CancelInvoke();
                RetryCount++;
                if(RetryCount < GetTaskMaxRetry)
                {
                    DesignWithBubblesService.Instance.ProgressLoadingMesssge = $"Loading...\nRetry {RetryCount} ";
                    // Sending the open message issues a new request and arms the next timeout with
                    // GetTasksRetryWait[RetryCount].
                    aja.SendMessage("TaskTrackerTask_OnTasksOpen", "", "",NodeId, NodeType);
                }
                else
                {
                    aja.SendMessage("HidePopup", "", "", "ProgressBar");
                    Debug.Log("<color=white>Get Tasks - Asset Id " + NodeId + " - FAILED</color>");

                    RetryCount = 0;
                }
            }
            

            // Runs after every result, whether it succeeded or failed.
            aja.SendMessage("HidePopup", "", "", "ProgressBar");
        }

        public void OnTasksOpen()
        {
            aja.SendMessage("GetTasks", "", "", "GetTasksResult", NodeId);
        }

        public void TaskTrackerTask_OnTasksOpen(string filter, object[] p)
        {
            // An id already set by TaskTrackerTask_SetNode or by an earlier try takes precedence
            // over the message parameters.
            if (string.IsNullOrEmpty(NodeId))
            {
                NodeId = aja.ParseParam<string>(p, 0);
                NodeType = aja.ParseParam<NodeType>(p, 1);
            }

            Debug.Log($"<color=white>Get Tasks - Try [{RetryCount}]</color>");

            aja.SendMessage("GetTasks", "", "", "GetTasksResult", NodeId);
            Invoke("GetTaskRetry", GetTasksRetryWait[RetryCount]);
        }

        public void OnNewTask()
        {
            aja.SendMessage("ShowPopup", "", "", "TaskTracker_EditTask", "Create", NodeId, NodeType);
        }

        private void CreateTasks(TasksModel tasks)
        {
            // Clears the existing rows first, so repeated results do not duplicate tasks.
            DeleteTasks();

            foreach (TaskModelGet task in tasks.tasks)
            {
                CreateTask(task);
            }
        }

        private void CreateTask(TaskModelGet task)
        {
            // Each row is a TaskPrefab instance under TaskContent and must carry a TaskTrackerTask
            // component.
            GameObject go = Instantiate(TaskPrefab, TaskContent.transform);
            go.name = task.name;
            TaskTrackerTask taskVal = go.GetComponent<TaskTrackerTask>();
            taskVal.Init(task);
        }

        public void DeleteTasks(string filter, object[] p)
        {
            DeleteTasks();
        }

        private void DeleteTasks()
        {
            // Unity's Destroy takes effect at the end of the frame, so childCount stays fixed
            // while this loop runs.
            for (int i = 0; i < TaskContent.transform.childCount; i++)
            {
                Destroy(TaskContent.transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Runs when no result arrived within the wait, and counts that as a failed try, just like
        /// a failed reply does.
        /// </summary>
        private void GetTaskRetry()
        {
            RetryCount++;
            if(RetryCount < GetTaskMaxRetry)
            {
                DesignWithBubblesService.Instance.ProgressLoadingMesssge = $"Loading...\nRetry {RetryCount} ";
                aja.SendMessage("TaskTrackerTask_OnTasksOpen", "", "", NodeId, NodeType);
            }
            else
            {
                aja.SendMessage("HidePopup", "", "", "ProgressBar");
                Debug.Log("<color=white>Get Tasks - Asset Id " + NodeId + " - FAILED</color>");

                RetryCount = 0;
                // Drops any timer still pending so that no further attempt starts after giving up.
                CancelInvoke();
            }
        }
    }
}
