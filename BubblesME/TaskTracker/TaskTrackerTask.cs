/*
 * Displays one task as a card or list row and sends edits made on it back as patches. Init fills
 * the labels, assignee badge, status dropdown and priority marker from a task, and it must run
 * before the other handlers, which read the stored Task. Status and due-date changes update that
 * task locally, then send a PatchTask message carrying only the changed field.
 */
using UnityEngine;
using TMPro;
using System;
using DraraVel;
using DraraVel.Eventing;
using RestService;
using RestIntegration;
using FendaTo.Services;
using UnityEngine.Networking;
using Bitsplash.DatePicker;

namespace TaskTracker
{
    public class TaskTrackerTask : MyMonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI TMP_Id;
        [SerializeField] private TextMeshProUGUI TMP_TaskName;
        [SerializeField] private TextMeshProUGUI TMP_AssetName;
        [SerializeField] private TextMeshProUGUI TMP_Category;
        [SerializeField] private UnityEngine.UI.Image AssigneeImage;
        [SerializeField] private TextMeshProUGUI TMP_AssignToInitials;
        [SerializeField] private TextMeshProUGUI TMP_AssignToName;
        [SerializeField] private GameObject[] Priorities;
        [SerializeField] private TMP_Dropdown DropdownStatus;
        [SerializeField] private TextMeshProUGUI TMP_DueDate;
        [SerializeField] private DatePickerSettings DueDatePicker;
        /// <summary>
        /// Chooses the source type sent with the edit popup: Bubble when set, otherwise
        /// PhotoRealityMap.
        /// </summary>
        [SerializeField] private bool IsFromEditBubble;
        private TaskModelGet Task;
        /// <summary>
        /// False while Init runs, so the status change Init makes does not send a patch.
        /// </summary>
        private bool OnInit;
        /// <summary>
        /// The zzz part appends the local UTC offset, such as "+02:00".
        /// </summary>
        private const string DateUtcFormat = @"yyyy-MM-ddTHH:mm:sszzz";
        /// <summary>
        /// Set only when Init finds the node in UserData.MENodes, and OnViewAsset relies on it.
        /// </summary>
        private NodeModel Asset;
        private void Start()
        {
            if (DueDatePicker != null)
            {
                // Today is selected as a one-day range before the listener is added, so this first
                // selection does not call OnDueDateChange.
                DueDatePicker.Content.SelectRange(DateTime.Today, DateTime.Today + TimeSpan.FromDays(0));
                DueDatePicker.Content.OnSelectionChanged.AddListener(OnDueDateChange);
            }
        }
        public void Init(TaskModelGet task)
        {
            OnInit = false;
            Task = task;
            // The key is shown with every "ASK" removed, so "TASK-12" appears as "T-12". A null or
            // empty key shows "NA".
            TMP_Id.text = string.IsNullOrEmpty(Task.key) ? "NA": Task.key.Replace("ASK", "");

            if (TMP_AssetName != null)
            {
                string nodeType = RoleData.NodeTypes[Task.nodeTypeId].name;
                // The node type's name must match a NodeType member, because Enum.Parse throws
                // otherwise.
                NodeType newType = (NodeType)Enum.Parse(typeof(NodeType), nodeType);
                if (TMP_Category != null)
                {
                    TMP_Category.text = "NA";
                }
                // Asset, asset name and due date are filled only when nodes of this type are
                // loaded. Otherwise only the task name is shown.
                if (UserData.MENodes != null && UserData.MENodes.ContainsKey(newType))
                {
                    Asset = UserData.MENodes[newType][Task.nodeId];
                    string assetName = Asset.name;
                    TMP_TaskName.text = Task.name;
                    TMP_DueDate.text = Encode.ParseTimeStamp(Task.dueDate).ToString("d MMM yyyy") ?? "";
                    TMP_AssetName.text = assetName;
                }
                else
                {
                    TMP_TaskName.text = Task.name;
                }
            }
            else
            {
                TMP_TaskName.text = Task.name;
            }
            
            UserEntity user = UserData.GetRemoteUser(Task.assigneeId);
            if (user != null)
            {
                if(TMP_AssignToName != null)
                {
                    TMP_AssignToName.text = user.given_name + " " + user.family_name;
                }
               
                // Takes the first letter of each name; an empty given or family name adds nothing
                // here.
                TMP_AssignToInitials.text = user.given_name.FirstLetter() + user.family_name.FirstLetter();
                Vector3 newColor = ColoredStringHelper.ParseHexToRGB(user.backgroundColor);
                AssigneeImage.color = new Color(newColor.x, newColor.y, newColor.z);
                // The sum of the three channels, from 0 to 3, is passed to Encode.GetTextColor to
                // choose the initials color for this badge color.
                float colorNum = AssigneeImage.color.r + AssigneeImage.color.g + AssigneeImage.color.b;
                TMP_AssignToInitials.color = Encode.GetTextColor(colorNum);
            }
            // If a stored image is found for the user, it replaces the colored badge and the
            // initials are hidden.
            if (user != null && (user.image == null || !string.IsNullOrEmpty(user.image.id)))
            {
                Sprite userImage = TextureManager.Read(user.id);
                if (userImage != null)
                {
                    AssigneeImage.color = Color.white;
                    TMP_AssignToInitials.gameObject.SetActive(false);
                    AssigneeImage.sprite = userImage;
                }
            }


           

            // The options are rebuilt from StatusNames each time, so the index from
            // TaskStatusIndexById selects the task's current status in this list.
            DropdownStatus.ClearOptions();       
            DropdownStatus.AddOptions(TaskTrackerModel.StatusNames);
            int statusIndex = TaskTrackerModel.TaskStatusIndexById(Task.statusId);
            DropdownStatus.value = statusIndex;

            int priorityIndex = TaskTrackerModel.TaskPriorityIndexById(Task.priorityId);
           
            SetPriority(priorityIndex);

          

            OnInit = true;
        }
        public void OnClick()
        {
            NodeType sourceType = IsFromEditBubble ? NodeType.Bubble : NodeType.PhotoRealityMap;
            aja.SendMessage("ShowPopup", "", "", new object[]
            {
                "TaskTracker_EditTask",
                "Edit",
                 Task,
                 sourceType
            });
        }
        public void SetPriority(int index)
        {
            // Shows only the marker at index, so index must be within Priorities.
            for(int i=0; i<Priorities.Length; i++)
            {
                Priorities[i].SetActive(false);
            }
            Priorities[index].SetActive(true);
        }
        public void OnStatusChange(TMP_Dropdown dropdown)
        {
            
            if (dropdown != null && OnInit)
            {
                // The status id is looked up from the selected option's text, so option labels
                // must match the names TaskTrackerModel knows.
                var statusTuple = TaskTrackerModel.TaskStatusLookUpByName(dropdown.options[dropdown.value].text);
                string taskStatusID = statusTuple.Item1;
                Task.statusId = taskStatusID;
                int newStatus = TaskTrackerModel.TaskStatusIndexById(Task.statusId);
                TaskModelPatch taskPatch = new TaskModelPatch()
                {
                    statusId = Task.statusId
                };
                // The message carries the response message name, the task id and a patch holding
                // only statusId.
                aja.SendMessage("PatchTask", "", "", new object[] { "PatchTaskFromTaskResult", Task.id, taskPatch });
            }
        }
        public void OnDueDateChange()
        {
            // Only the first selected date is used.
            var date = DueDatePicker.Content.Selection.GetItem(0);
            string resultDate = date.ToString(DateUtcFormat);
            Task.dueDate = resultDate;
            TaskModelPatch taskPatch = new TaskModelPatch()
            {
                dueDate = Task.dueDate
            };
            aja.SendMessage("PatchTask", "", "", new object[] { "PatchTaskFromTaskResult", Task.id, taskPatch });
        }
        public void OnViewAsset()
        {
            aja.SendMessage("BubbleMarkerGetViewSphere", Asset.UuId);
            aja.SendMessage("SetShowListOff");
        }
    }
}
