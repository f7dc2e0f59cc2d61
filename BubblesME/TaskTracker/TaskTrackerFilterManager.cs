/*
 * Fetches the current floor's tasks, groups them by assignee, and answers filter requests by
 * showing smart icons and a task list for the tasks that match. OnFilterManagerGetTasks sends the
 * request and starts a timeout. The response handler then either processes the result or retries
 * through the same message, and GetFloorTaskRetry does the same when the timeout fires first.
 * RetryCount and UpdateFilterPopupTasks are shared across these attempts. OnTaskFilterShowSITasks
 * works only on the tasks loaded by the last successful response.
 */
using System.Collections.Generic;
using DraraVel;
using DraraVel.Eventing;
using Newtonsoft.Json;
using RestService;
using RestIntegration;
using UnityEngine;

namespace TaskTracker
{

    public class TaskTrackerFilterManager : MyMonoBehaviour
    {
        /// <summary>
        /// Number of attempts allowed. With 3, tries 0, 1 and 2 are made, and the third failure
        /// ends the cycle.
        /// </summary>
        [SerializeField] private int GetFloorTaskMaxRetry;
        /// <summary>
        /// Wait in seconds for each attempt, indexed by RetryCount, so it needs an entry for every
        /// count below GetFloorTaskMaxRetry.
        /// </summary>
        [SerializeField] private float[] GetTasksRetryWait;
        /// <summary>
        /// Tasks grouped by assigneeId, rebuilt on each request.
        /// </summary>
        private Dictionary<string, List<TaskModelGet>> UserTasks;
        /// <summary>
        /// Tasks whose smart icon is shown, keyed by nodeId, so there is at most one per node.
        /// </summary>
        private Dictionary<string, TaskModelGet> ShownSmartIconsTasks;
        /// <summary>
        /// Tasks last passed to CreateTasks, keyed by task id.
        /// </summary>
        private Dictionary<string, TaskModelGet> ShownTasks;
        private bool UpdateFilterPopupTasks;
        private int RetryCount;
        private void Start()
        {
            UserTasks = new Dictionary<string, List<TaskModelGet>>();
            ShownSmartIconsTasks = new Dictionary<string, TaskModelGet>();
            ShownTasks = new Dictionary<string, TaskModelGet>();
            aja.AddMessageListener(OnFilterManagerGetTasks, "OnFilterManagerGetTasks");
            aja.AddMessageListener(OnTasksFilterGetFloorTasksResponse, "OnTasksFilterGetFloorTasksResponse");
            aja.AddMessageListener(OnTaskFilterShowSITasks, "OnTaskFilterShowSITasks");
            RetryCount = 0;
        }
        private void OnFilterManagerGetTasks(string filter, object[] p)
        {
            // The flag is stored so that retries can resend it and the response code can decide
            // whether to open the filter popup.
            UpdateFilterPopupTasks = aja.ParseParam<bool>(p, 0);

            if (UserTasks == null)
            {
                UserTasks = new Dictionary<string, List<TaskModelGet>>();
            }
            else
            {
                // Cleared before the request because response processing only appends to these
                // lists.
                UserTasks.Clear();
            }
            aja.SendMessage("GetFloorTasks", "", "", new object[]
            {
                "OnTasksFilterGetFloorTasksResponse",
                UserData.CurrentFloorNode.id
            });

            Debug.Log($"<color=white>Get Floor Tasks - Try [{RetryCount}]</color>");

            // If no response arrives within this wait, GetFloorTaskRetry counts it as a failed
            // try. A response cancels this pending call.
            Invoke(nameof(GetFloorTaskRetry), GetTasksRetryWait[RetryCount]);
        }
        private void OnTasksFilterGetFloorTasksResponse(string filter, object[] p)
        {
            RestService.SimpleWebResult resultObj = aja.ParseParam<RestService.SimpleWebResult>(p, 0);
            if (resultObj.isSuccess)
            {
                Debug.Log($"<color=white>Get Floor Tasks - Try Count [{RetryCount}] - SUCCESS</color>");
                OnTasksFilterGetFloorTasksResponseProcess(resultObj);
                if (UpdateFilterPopupTasks)
                {
                    aja.SendMessage("OnGetFloorTasksSuccess");
                }
                // Cancels the pending timeout so it cannot start another attempt after success.
                CancelInvoke();
                RetryCount = 0;
            }
            else
            {
                Debug.Log($"<color=white>Get Floor Tasks FAILED - Try [{RetryCount}], {resultObj.Message}");
                // The timeout is cancelled before retrying because OnFilterManagerGetTasks
                // schedules a fresh one.
                CancelInvoke();
                RetryCount++;
                if (RetryCount < GetFloorTaskMaxRetry)
                {
                    DesignWithBubblesService.Instance.ProgressLoadingMesssge = $"Loading...\nRetry {RetryCount} ";
                    aja.SendMessage("OnFilterManagerGetTasks", "", "", new object[] { UpdateFilterPopupTasks });
                }
                else
                {
                    // Out of attempts: hide the progress bar, reset the counter for the next
                    // request and report the time-out.
                    aja.SendMessage("HidePopup", "", "", new object[]
                    {
                        "ProgressBar"
                    });
                    Debug.LogError("<color=white>Get Floor Tasks - Floor Id " + UserData.CurrentFloorNode.id + " - FAILED</color>");
                    RetryCount = 0;
                    aja.SendMessage("OnGetFloorTasksTimesOut");
                }
            }
        }
        public void OnTasksFilterGetFloorTasksResponseProcess(SimpleWebResult result)
        {
            TasksModel model = JsonConvert.DeserializeObject<TasksModel>(result.Message);
          
            foreach (var task in model.tasks)
            {
                // Only calendar dates are compared. A task due today is not past due, one due
                // yesterday is, and FilterParams receives "True" or "False".
                var dueDateTime = Encode.ParseTimeStamp(task.dueDate);
                var timeDiff = System.DateTime.Now;
                bool pastDue = timeDiff.Date > dueDateTime.Date;
                SetTaskParamList(task, pastDue);

                // Each task is appended to its assignee's list, which is created the first time
                // that assignee appears.
                if (UserTasks.ContainsKey(task.assigneeId))
                {
                    UserTasks[task.assigneeId].Add(task);
                }
                else
                {
                    List<TaskModelGet> newAssigneeTasks = new List<TaskModelGet>();
                    newAssigneeTasks.Add(task);
                    UserTasks.Add(task.assigneeId, newAssigneeTasks);
                }
            }
            // The filter popup replaces the main product popup only when the request asked for it.
            // The progress bar is hidden and FilterTaskUpdate is sent in both cases.
            if (UpdateFilterPopupTasks)
            {
                

                aja.SendMessage("ShowPopup", "", "", new object[]
                {
                    "TasksFilter",
                    "AllowInput"
                });

                aja.SendMessage("HidePopup", "", "", new object[]
                {
                    "ProductMain"
                });
            }
            aja.SendMessage("HidePopup", "", "", new object[]
            {
                    "ProgressBar"
            });
            DesignWithBubblesService.Instance.ShowLoadingMessage = false;
            aja.SendMessage("FilterTaskUpdate");
        }
        private void SetTaskParamList(TaskModelGet task, bool pastDue)
        {
            // FilterParams is positional and must keep the order ValidateFilters reads: 0 is the
            // past-due flag, 1 the priorityId, 2 the statusId.
            task.FilterParams = new List<string>();
            task.FilterParams.Add(pastDue.ToString());
            task.FilterParams.Add(task.priorityId);
            task.FilterParams.Add(task.statusId);
        }
        public void OnTaskFilterShowSITasks(string f, object[] p)
        {
            List<string> assignees = aja.ParseParam<List<string>>(p, 0);
            List<string> filters = aja.ParseParam<List<string>>(p, 1);
            // Hides every icon from the previous filter before both maps are cleared and rebuilt.
            foreach(var nodeTask in ShownSmartIconsTasks)
            {
                aja.SendMessage("OnShowFilteredSmartIcon", nodeTask.Value.nodeId, "", new object[]
                {
                    false
                });
            }
            ShownSmartIconsTasks.Clear();
            ShownTasks.Clear();    
            // Assignees with no loaded tasks are skipped. A repeated assignee adds nothing new,
            // because both maps are checked before adding.
            foreach (var assigneeId in assignees)
            {
              
                if (UserTasks.ContainsKey(assigneeId))
                {
                    

                    foreach (var task in UserTasks[assigneeId])
                    {
                        
                        if (ValidateFilters(task, filters))
                        {
                            
                            // Several tasks can share a node. Only the first matching task shows
                            // the icon and is kept for that node.
                            if (!ShownSmartIconsTasks.ContainsKey(task.nodeId))
                            {
                                aja.SendMessage("OnShowFilteredSmartIcon", task.nodeId, "", new object[]
                                {
                                    true
                                });
                                ShownSmartIconsTasks.Add(task.nodeId, task);
                            }
                            
                            if (!ShownTasks.ContainsKey(task.id))
                            {
                               
                                ShownTasks.Add(task.id, task);
                            }
                        }
                    }
                }                
            }
            
            aja.SendMessage("CreateTasks", "", "", new object[] { ShownTasks });          
        }
                              
        /// <summary>
        /// Compares filters with task.FilterParams by position, and a null or empty entry matches
        /// anything. For filters ["True", "", "s1"], a task passes only if it is past due and has
        /// statusId "s1", whatever its priority. Entries past index 2 must be empty, since
        /// FilterParams holds three values.
        /// </summary>
        public bool ValidateFilters(TaskModelGet task, List<string> filters)
        {
            bool result = true;
            for (int i = 0; i < filters.Count; i++)
            {
                if (!string.IsNullOrEmpty(filters[i]))
                {
                    if (task.FilterParams[i] != filters[i])
                    {
                        return false;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Runs when an attempt's wait expires with no response. It counts the try, then either
        /// asks again through OnFilterManagerGetTasks or gives up the same way the response
        /// handler's failure branch does.
        /// </summary>
        private void GetFloorTaskRetry()
        {
            RetryCount++;
            if (RetryCount < GetFloorTaskMaxRetry)
            {
                DesignWithBubblesService.Instance.ProgressLoadingMesssge = $"Loading...\nRetry {RetryCount} ";
                aja.SendMessage("OnFilterManagerGetTasks", "", "", new object[]{UpdateFilterPopupTasks});
            }
            else
            {
                aja.SendMessage("HidePopup", "", "", new object[]
                {
                    "ProgressBar"
                });
                Debug.LogError("<color=white>Get Floor Tasks - Floor Id " + UserData.CurrentFloorNode.id + " - FAILED</color>");
                RetryCount = 0;
                CancelInvoke();
                aja.SendMessage("OnGetFloorTasksTimesOut");
            }
        }
    }
}
