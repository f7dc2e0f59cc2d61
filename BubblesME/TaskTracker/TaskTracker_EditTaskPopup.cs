/*
 * A Unity popup that creates a new task or edits an existing one for a node, talking to the rest
 * of the app only through messages on `aja`. Start asks for the current floor node's members,
 * shows a progress bar and disables the component. GetMembersTasksResponse then builds `Members`
 * and the two person dropdowns, reads the popup parameters and either seeds `Task` with defaults
 * (Init) or copies an existing task (Edit). The UI callbacks write into the shared `Task` object.
 * OnCreateTask, OnSaveTask and OnConfirmDeleteTask send it out, and the matching result listeners
 * refresh task lists and hide the popup. Dropdown indices map to members through the enumeration
 * order of `Members`, so the option lists and lookups must be built from that same dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bitsplash.DatePicker;
using BubblesPermissions;
using Newtonsoft.Json;
using DraraVel.Eventing;
using RestIntegration;
using RestService;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TaskTracker
{
	public class TaskTracker_EditTaskPopup : MyMonoBehaviour
	{
		[SerializeField]
		private GameObject TitleCreateTask;
		[SerializeField]
		private GameObject TitleEditTask;
		[SerializeField]
		private GameObject DeleteButton;
		[SerializeField]
		private GameObject DeleteTask;
		[SerializeField]
		private TMP_InputField inputName;
		[SerializeField]
		private TMP_InputField inputDescription;
		[SerializeField]
		private TMP_Dropdown[] Dropdowns;
		[SerializeField]
		private TMP_Dropdown[] DropdownAssignments;
		[SerializeField]
		private UnityEngine.UI.Image[] AssignmentCaptionImage;
		[SerializeField]
		private TextMeshProUGUI[] AssignmentCaptionInitials;
		[SerializeField]
		private UnityEngine.UI.Button ButtonCreateTask;
		[SerializeField]
		private UnityEngine.UI.Button ButtonSaveTask;
		[SerializeField]
		private DatePickerDropDownTextMeshPro DueDateDropdown;
		[SerializeField]
		private DatePickerSettings DueDatePicker;
		[SerializeField]
		private TextMeshProUGUI TMP_CategoryList;
		/// <summary>
		/// Keyed by UserID. Its enumeration order is the option order of both person dropdowns, so
		/// a dropdown index and an `ElementAt` index mean the same member.
		/// </summary>
		public Dictionary<string, NodeMember> Members;
		/// <summary>
		/// Working copy of the task being created or edited. It is null until
		/// GetMembersTasksResponse calls Init or Edit, and every change handler writes into it.
		/// </summary>
		private TaskModelPost Task;
		private const string DateFormat = "MM/dd/yyyy";
		private const string DateUtcFormat = "yyyy-MM-ddTHH:mm:sszzz";
		/// <summary>
		/// Taken from popup parameter 3. OnSaveTask uses it to choose which result message the
		/// patch request names.
		/// </summary>
		private NodeType NodeType;
		/// <summary>
		/// Kept across responses, so a later failed members request can still fall back on a list
		/// from an earlier success.
		/// </summary>
		private NodeMember[] NodeMembers;

		private void Start()
		{
			// The listener is registered before the request is sent, so the reply always has a
			// handler.
			this.aja.AddMessageListener(new ODD_EventManager.ManagedEventDelegate(this.GetMembersTasksResponse), "GetMembersTasksResponse", "", "");
			ODD_Messenger odd_Messenger = this.aja;
			string message = "GetNodeMembers";
			string[] params2 = new string[]
			{
				UserData.CurrentFloorNode.id,
				"GetMembersTasksResponse"
			};
			odd_Messenger.SendMessage(message, params2);
			this.aja.SendMessage("ShowPopup", new object[]
			{
				"ProgressBar"
			});
			// Stays disabled until the members reply has set everything up. That keeps Update from
			// running early.
			base.enabled = false;
		}

		public void GetMembersTasksResponse(string filter, object[] p)
		{
			this.aja.SendMessage("HidePopup", new object[]
			{
				"ProgressBar"
			});
			SimpleWebResult param = this.aja.ParseParam<SimpleWebResult>(p, 0);
			// On failure the popup closes only if no member list was ever loaded. Otherwise it
			// carries on with the previous list.
			if (param.isSuccess)
			{
				MemberResponse memberResponse = JsonConvert.DeserializeObject<MemberResponse>(param.Message, JSONHelper.GetDefaultJSONSetting);
				this.NodeMembers = memberResponse.nodeMembers.members;
			}
			else if (this.NodeMembers == null)
			{
				this.PopupHide();
				return;
			}
			UIPopup component = base.gameObject.GetComponent<UIPopup>();
			// Popup parameters: 1 is the mode ("Create" or anything else for edit), 2 is a node id
			// or a TaskModelGet, and 3 is the NodeType.
			string popupParameter = component.PopupBase.GetPopupParameter<string>(1);
			this.TMP_CategoryList.text = "Empty";
			// The dropdowns must be filled before Init or Edit runs. Init takes member 0 as the
			// default assignee, and Edit selects dropdown entries by member index.
			this.InitDropdowns();
			this.CreateDropdownAssignmentsOptions();
			if (popupParameter == "Create")
			{
				this.TitleCreateTask.SetActive(true);
				this.TitleEditTask.SetActive(false);
				this.DeleteButton.SetActive(false);
				string nodeId = component.PopupBase.GetPopupParameter<string>(2);
				this.NodeType = component.PopupBase.GetPopupParameter<NodeType>(3);
				this.Init(nodeId, this.NodeType);
				this.ButtonCreateTask.transform.parent.gameObject.SetActive(true);
				this.ButtonSaveTask.transform.parent.gameObject.SetActive(false);
				// Stays disabled until a name and an assignee are both set (see
				// NewTaskInteractable).
				this.ButtonCreateTask.interactable = false;
			}
			else
			{
				this.TitleCreateTask.SetActive(false);
				this.TitleEditTask.SetActive(true);
				this.DeleteButton.SetActive(true);
				TaskModelGet model = component.PopupBase.GetPopupParameter<TaskModelGet>(2);
				this.NodeType = component.PopupBase.GetPopupParameter<NodeType>(3);
				this.Edit(model);
				this.ButtonCreateTask.transform.parent.gameObject.SetActive(false);
				this.ButtonSaveTask.transform.parent.gameObject.SetActive(true);
			}
			// Adding zero days makes this a single-day range on today.
			this.DueDatePicker.Content.SelectRange(DateTime.Today, DateTime.Today + TimeSpan.FromDays(0.0));
			// The listener is added after the initial selection, so that selection never reaches
			// OnDueDateChange. In edit mode `Task.dueDate` therefore keeps its stored value until
			// the user picks a date.
			this.DueDatePicker.Content.OnSelectionChanged.AddListener(new UnityEngine.Events.UnityAction(this.OnDueDateChange));
			this.aja.AddMessageListener(new ODD_EventManager.ManagedEventDelegate(this.OnTaskCreated), "OnTaskCreated", "", "");
			this.aja.AddMessageListener(new ODD_EventManager.ManagedEventDelegate(this.OnTaskSaved), "OnTaskSaved", "", "");
			this.aja.AddMessageListener(new ODD_EventManager.ManagedEventDelegate(this.OnDeletedTask), "OnDeletedTask", "", "");
			this.aja.AddMessageListener(new ODD_EventManager.ManagedEventDelegate(this.OnTaskFromFilterSaved), "OnTaskFromFilterSaved", "", "");
			// Re-enabling lets Update run once on the next frame.
			base.enabled = true;
		}

		/// <summary>
		/// Runs for a single frame after setup: it turns on every caption image and then disables
		/// itself again.
		/// </summary>
		private void Update()
		{
			for (int i = 0; i < this.AssignmentCaptionImage.Length; i++)
			{
				this.AssignmentCaptionImage[i].enabled = true;
			}
			base.enabled = false;
		}

		/// <summary>
		/// Defaults for a new task: status "To Do", priority "Low", the first member as assignee
		/// and the current user as requester. Create and due timestamps are both set to now.
		/// </summary>
		private void Init(string nodeId, NodeType nodeType)
		{
			(string statusId, TaskStatusModel? taskStatusModel) = TaskTrackerModel.TaskStatusLookUpByName("To Do");
			TaskTrackerModel.TaskCategoryLookUpFirstKey();
			(string priorityId, TaskPriorityModel? taskPriorityModel) = TaskTrackerModel.TaskPriorityLookUpByName("Low");
			// `ElementAt` throws if `Members` is empty, so this needs at least one member.
			string assigneeId = this.GetAssigneeId(0);
			string nodeTypeIdByName = RoleData.GetNodeTypeIdByName(nodeType.ToString());
			this.Task = new TaskModelPost
			{
				id = Encode.GetNewUUID(),
				name = "",
				description = "",
				nodeId = nodeId,
				nodeTypeId = nodeTypeIdByName,
				createDate = Encode.GetUTCTimeStamp(),
				dueDate = Encode.GetUTCTimeStamp(),
				assigneeId = assigneeId,
				requesterId = UserData.User.id,
				priorityId = priorityId,
				statusId = statusId,
				categories = new List<string>()
			};
			// The label shows the local date, while `dueDate` holds the UTC timestamp from Encode.
			this.DueDateDropdown.Label.text = DateTime.Now.ToString("MM/dd/yyyy");
		}

		private void Edit(TaskModelGet task)
		{
			// Categories start empty and are rebuilt below as ids looked up by each category's
			// name.
			this.Task = new TaskModelPost
			{
				id = task.id,
				name = task.name,
				description = task.description,
				nodeId = task.nodeId,
				nodeTypeId = task.nodeTypeId,
				createDate = task.createDate,
				dueDate = task.dueDate,
				assigneeId = task.assigneeId,
				requesterId = task.requesterId,
				priorityId = task.priorityId,
				statusId = task.statusId,
				categories = new List<string>()
			};
			this.TMP_CategoryList.text = "Empty";
			foreach (TaskCategoryModel taskCategoryModel in task.categories)
			{
				(string text, TaskCategoryModel? taskCategoryModel2) = TaskTrackerModel.TaskCategoryLookUpByName(taskCategoryModel.name);
				string item = text;
				this.Task.categories.Add(item);
				// Names are joined with ": ", so categories "Bug" and "UI" show as "Bug: UI".
				if (this.TMP_CategoryList.text == "Empty")
				{
					this.TMP_CategoryList.text = taskCategoryModel.name;
				}
				else
				{
					TMP_CategoryList.text = TMP_CategoryList.text + ": " + taskCategoryModel.name;
				}
			}
			this.inputName.text = this.Task.name;
			this.inputDescription.text = this.Task.description;
			// GetAssigneeIndexById returns `Members.Count` for an unknown id. The bound check
			// therefore leaves the dropdown on its current entry when the person is not a member.
			int assigneeIndex = this.GetAssigneeIndexById(this.Task.assigneeId);
			if (assigneeIndex < this.Members.Count)
			{
				this.DropdownAssignments[0].value = assigneeIndex;
			}
			int requesterIndex = this.GetAssigneeIndexById(this.Task.requesterId);
			if (requesterIndex < this.Members.Count)
			{
				this.DropdownAssignments[1].value = requesterIndex;
			}
			DateTime dateTime = Encode.ParseTimeStamp(this.Task.dueDate);
			this.DueDateDropdown.Label.text = dateTime.ToString("MM/dd/yyyy");
			// Dropdowns by index: 0 is status, 1 is category and 2 is priority.
			this.Dropdowns[0].gameObject.SetActive(true);
			this.Dropdowns[0].value = TaskTrackerModel.TaskStatusIndexById(this.Task.statusId);
			if (this.Task.categories.Count > 0)
			{
				this.Dropdowns[1].value = this.GetCategoryIndexByName(this.Task.categories[0]);
			}
			this.Dropdowns[2].value = TaskTrackerModel.TaskPriorityIndexById(this.Task.priorityId);
		}

		public void PopupHide()
		{
			// Closes this popup by its registered name "TaskTracker_EditTask".
			this.aja.SendMessage("HidePopup", "", "", new object[]
			{
				"TaskTracker_EditTask"
			});
		}

		public void InitDropdowns()
		{
		}

		private void CreateDropdownAssignmentsOptions()
		{
			new List<string>().Add("All");
			this.Members = new Dictionary<string, NodeMember>();
			// If a UserID appears more than once, only its first occurrence is kept.
			for (int i = 0; i < this.NodeMembers.Length; i++)
			{
				NodeMember nodeMember = this.NodeMembers[i];
				if (!this.Members.ContainsKey(nodeMember.UserID))
				{
					this.Members.Add(nodeMember.UserID, nodeMember);
				}
			}
			// Both dropdowns get the same list, so index i selects the same member in either one.
			List<TMP_Dropdown.OptionData> options = this.CreateAssignmentOptions(this.Members);
			this.DropdownAssignments[0].ClearOptions();
			this.DropdownAssignments[0].AddOptions(options);
			this.SetDropdownCaption(this.DropdownAssignments[0], this.AssignmentCaptionImage[0], this.AssignmentCaptionInitials[0]);
			this.DropdownAssignments[1].ClearOptions();
			this.DropdownAssignments[1].AddOptions(options);
			this.SetDropdownCaption(this.DropdownAssignments[1], this.AssignmentCaptionImage[1], this.AssignmentCaptionInitials[1]);
		}

		private List<TMP_Dropdown.OptionData> CreateAssignmentOptions(Dictionary<string, NodeMember> members)
		{
			List<TMP_Dropdown.OptionData> list = new List<TMP_Dropdown.OptionData>();
			foreach (KeyValuePair<string, NodeMember> keyValuePair in members)
			{
				TMP_Dropdown.OptionData item = this.CreateAssignmentOption(keyValuePair.Value);
				list.Add(item);
			}
			return list;
		}

		private TMP_Dropdown.OptionData CreateAssignmentOption(NodeMember member)
		{
			Sprite image = TextureManager.Read(member.UserID);
			return new TMP_Dropdown.OptionData(member.UserNameFirst + " " + member.UserNameLast, image, Color.white);
		}

		public string GetAssigneeId(int index)
		{
			// Resolves a dropdown index to a UserID through dictionary order. An index outside the
			// member count throws.
			return this.Members.ElementAt(index).Key;
		}

		/// <summary>
		/// Linear search through dictionary order. When the id is missing it returns
		/// `Members.Count`, for example 3 for a three-member list, which callers treat as "not
		/// found".
		/// </summary>
		public int GetAssigneeIndexById(string id)
		{
			int num = 0;
			foreach (KeyValuePair<string, NodeMember> keyValuePair in this.Members)
			{
				if (keyValuePair.Key == id)
				{
					return num;
				}
				num++;
			}
			return num;
		}

		/// <summary>
		/// Compares against the option text of the category dropdown and falls back to index 0 when
		/// nothing matches.
		/// </summary>
		public int GetCategoryIndexByName(string name)
		{
			int num = 0;
			for (int i = 0; i < this.Dropdowns[1].options.Count; i++)
			{
				if (this.Dropdowns[1].options[i].text == name)
				{
					num = i;
					break;
				}
			}
			return num;
		}

		public void InitDropdown(List<string> options, int index)
		{
			// A null or empty list leaves the dropdown's existing options untouched.
			if (options != null && options.Count > 0)
			{
				this.Dropdowns[index].ClearOptions();
				this.Dropdowns[index].AddOptions(options);
			}
		}

		public void NewTaskInteractable()
		{
			// Gates only the create button. Saving an edited task is not checked here.
			bool interactable = !string.IsNullOrEmpty(this.Task.name) && !string.IsNullOrEmpty(this.Task.assigneeId);
			this.ButtonCreateTask.interactable = interactable;
		}

		public void OnNameChange(TMP_InputField input)
		{
			if (input != null)
			{
				this.Task.name = input.text;
			}
			this.NewTaskInteractable();
		}

		public void OnAssignToChange(TMP_Dropdown dropdown)
		{
			// Even with a null dropdown, the button state and caption are still refreshed.
			if (dropdown != null)
			{
				string assigneeId = this.GetAssigneeId(dropdown.value);
				this.Task.assigneeId = assigneeId;
			}
			this.NewTaskInteractable();
			this.SetDropdownCaption(this.DropdownAssignments[0], this.AssignmentCaptionImage[0], this.AssignmentCaptionInitials[0]);
		}

		public void OnAssignedByChange(TMP_Dropdown dropdown)
		{
			if (dropdown != null)
			{
				string requesterId = this.GetAssigneeId(dropdown.value);
				this.Task.requesterId = requesterId;
			}
			this.NewTaskInteractable();
			this.SetDropdownCaption(this.DropdownAssignments[1], this.AssignmentCaptionImage[1], this.AssignmentCaptionInitials[1]);
		}

		/// <summary>
		/// Options that have a member sprite get a plain white caption with the initials hidden.
		/// Otherwise the caption is tinted with the member's hex BackgroundColor, and the initials
		/// are drawn in a text colour chosen from the sum of r, g and b.
		/// </summary>
		private void SetDropdownCaption(TMP_Dropdown dropdown, UnityEngine.UI.Image captionImage, TextMeshProUGUI initials)
		{
			int value = dropdown.value;
			captionImage.color = Color.white;
			initials.gameObject.SetActive(false);
			if (dropdown.options[value].image == null)
			{
				NodeMember value2 = this.Members.ElementAt(value).Value;
				Vector3 vector = ColoredStringHelper.ParseHexToRGB(value2.BackgroundColor);
				Color color = new Color(vector.x, vector.y, vector.z);
				Color textColor = Encode.GetTextColor(color.r + color.g + color.b);
				captionImage.color = color;
				captionImage.enabled = true;
				initials.gameObject.SetActive(true);
				initials.color = textColor;
				// An empty first or last name adds no letter.
				initials.text = value2.UserNameFirst.FirstLetter() + value2.UserNameLast.FirstLetter();
			}
		}

		public void OnDueDateOpen()
		{
			this.DueDatePicker.gameObject.SetActive(true);
		}

		public void OnDueDateChange()
		{
			// Only the first selected date is used. It is stored with its UTC offset through the
			// "zzz" specifier.
			DateTime item = this.DueDatePicker.Content.Selection.GetItem(0);
			string value = item.ToString("yyyy-MM-ddTHH:mm:sszzz");
			this.Task.dueDate = value;
		}

		public void OnStatusChange(TMP_Dropdown dropdown)
		{
			if (dropdown != null)
			{
				(string text, TaskStatusModel? taskStatusModel) = TaskTrackerModel.TaskStatusLookUpByName(dropdown.options[dropdown.value].text);
				string statusId = text;
				this.Task.statusId = statusId;
			}
		}

		public void OnCategoryChange(TMP_Dropdown dropdown)
		{
			if (dropdown != null)
			{
				// Option 0 clears every category. Any other option appends its category once, so
				// picking one already on the list does nothing.
				if (dropdown.value != 0)
				{
					(string text, TaskCategoryModel? taskCategoryModel) = TaskTrackerModel.TaskCategoryLookUpByName(dropdown.options[dropdown.value].text);
					if (!this.Task.categories.Contains(text))
					{
						if (this.TMP_CategoryList.text == "Empty")
						{
							this.TMP_CategoryList.text = taskCategoryModel.Value.name;
						}
						else
						{
							TMP_CategoryList.text = TMP_CategoryList.text + ": " + taskCategoryModel.Value.name;
						}
						this.Task.categories.Add(text);
						return;
					}
				}
				else
				{
					this.Task.categories.Clear();
					this.TMP_CategoryList.text = "Empty";
				}
			}
		}

		public void OnPriorityChange(TMP_Dropdown dropdown)
		{
			if (dropdown != null)
			{
				(string text, TaskPriorityModel? taskPriorityModel) = TaskTrackerModel.TaskPriorityLookUpByName(dropdown.options[dropdown.value].text);
				string priorityId = text;
				this.Task.priorityId = priorityId;
			}
		}

		public void OnDescriptionChange(TMP_InputField input)
		{
			if (input != null)
			{
				this.Task.description = input.text;
			}
		}

		public void OnCreateTask()
		{
			// Sends the whole `Task`, including the id generated in Init, and names
			// "CreateTaskResult" as the reply.
			this.aja.SendMessage("CreateTask", "", "", new object[]
			{
				"CreateTaskResult",
				this.Task
			});
		}

		public void OnTaskCreated(string filter, object[] p)
		{
			// After a create, the node's task list and the filter manager are refreshed before the
			// popup closes.
			this.aja.SendMessage("GetTasks", "", "", new object[]
			{
				"GetTasksResult",
				this.Task.nodeId
			});
			this.aja.SendMessage("OnFilterManagerGetTasks", "", "", new object[]
			{
				false
			});
			this.PopupHide();
		}

		public void OnClearCategories()
		{
			this.TMP_CategoryList.text = "Empty";
			this.Task.categories.Clear();
		}

		public void OnSaveTask()
		{
			// The patch carries only editable fields; id, nodeId, nodeTypeId and createDate are
			// left out. `categories` is the same List instance as in `Task`, not a copy.
			TaskModelPatch taskModelPatch = new TaskModelPatch
			{
				name = this.Task.name,
				description = this.Task.description,
				dueDate = this.Task.dueDate,
				assigneeId = this.Task.assigneeId,
				requesterId = this.Task.requesterId,
				priorityId = this.Task.priorityId,
				statusId = this.Task.statusId,
				categories = this.Task.categories
			};
			// SmartIcon tasks name "PatchTaskResult" as the reply, and every other node type names
			// "PatchFloorTaskResult".
			if (this.NodeType == NodeType.SmartIcon)
			{
				this.aja.SendMessage("PatchTask", "", "", new object[]
				{
					"PatchTaskResult",
					this.Task.id,
					taskModelPatch
				});
				return;
			}
			this.aja.SendMessage("PatchTask", "", "", new object[]
			{
				"PatchFloorTaskResult",
				this.Task.id,
				taskModelPatch
			});
		}

		public void OnTaskSaved(string filter, object[] p)
		{
			// Refreshes only the node's task list, then closes.
			this.aja.SendMessage("GetTasks", "", "", new object[]
			{
				"GetTasksResult",
				this.Task.nodeId
			});
			this.PopupHide();
		}

		public void OnTaskFromFilterSaved(string filter, object[] p)
		{
			// Only closes the popup; no task list is refreshed here.
			this.PopupHide();
		}

		public void OnDeleteTask()
		{
			// Opens the confirmation panel. The delete request is sent only from
			// OnConfirmDeleteTask.
			this.DeleteTask.SetActive(true);
		}

		public void OnConfirmDeleteTask()
		{
			this.aja.SendMessage("DeleteTask", "", "", new object[]
			{
				"DeleteTaskResult",
				this.Task.id
			});
		}

		public void OnDeletedTask(string filter, object[] p)
		{
			this.OnCloseDeleteTask();
		}

		/// <summary>
		/// Hides the confirmation panel and refreshes the node tasks, the current floor's tasks and
		/// the filter manager, then closes the popup.
		/// </summary>
		public void OnCloseDeleteTask()
		{
			this.DeleteTask.SetActive(false);
			this.aja.SendMessage("GetTasks", "", "", new object[]
			{
				"GetTasksResult",
				this.Task.nodeId
			});
			this.aja.SendMessage("GetFloorTasks", "", "", new object[]
			{
				"GetFloorTasksResult",
				UserData.CurrentFloorNode.id
			});
			this.aja.SendMessage("OnFilterManagerGetTasks", "", "", new object[]
			{
				false
			});
			this.PopupHide();
		}
	}
}
