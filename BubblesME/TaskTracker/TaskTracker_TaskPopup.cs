/*
 * Shows the tasks of one node and also serves as a test panel for status, category and priority
 * lookups. Start registers listeners and fills the dropdowns. It takes the node from popup
 * parameter 1, or else from three saved prefs, and opens the node selector if none is saved.
 * OnGetTasks opens a Bubble popup for smart icons or requests floor tasks. A successful result
 * arrives in TaskTracker_OnGetTaskResult, is deserialized, and is rebuilt as one prefab row per
 * task. A patched task reloads the list and closes the edit popup.
 */
using System;
using System.Collections.Generic;
using Bubbles;
using FendaTo.Framework;
using RestIntegration;
using RestService;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static DraraVel.Eventing.ODD_EventManager;

namespace TaskTracker
{
    public class TaskTracker_TaskPopup : MyMonoBehaviour
    {
		/// <summary>
		/// Parent of the task rows; DestroyTasks clears its children before each rebuild.
		/// </summary>
		[SerializeField]
		[Header("Popup Variables")]
		private GameObject TaskContent;

		[SerializeField]
		private GameObject TaskPrefab;

		[SerializeField]
		private TextMeshProUGUI Message;



		/// <summary>
		/// Shown only when no node parameter was passed, the path that uses Buttons and the node
		/// selector.
		/// </summary>
		[SerializeField]
		[Header("Testing Variables")]
		private GameObject ButtonHeader;

		/// <summary>
		/// SetButtonInteractable toggles all of these together.
		/// </summary>
		[SerializeField]
		private Button[] Buttons;

		/// <summary>
		/// Indexed alongside Infos: 0 status, 1 category, 2 priority.
		/// </summary>
		[SerializeField]
		private TMP_Dropdown[] DropDowns;

		[SerializeField]
		private TextMeshProUGUI[] Infos;

		[SerializeField]
		private TextMeshProUGUI SelectedNode;

		private TasksModel Tasks;

		private NodeType SelectedNodeType;

		private string SelectedNodeName;

		private string SelectedNodeId;

		/// <summary>
		/// These three keys hold the last picked node; NodeSelect_Node writes them and Start reads
		/// them back.
		/// </summary>
		private const string PrefKeyNodeType = "Boom_TaskTracker_SelectedNodeType";

		private const string PrefKeyNodeName = "Boom_TaskTracker_SelectedNodeName";

		private const string PrefKeyNodeId = "Boom_TaskTracker_SelectedNodeId";



		private void Start()
		{
			// A null parameter means no node was passed, so the saved or user-picked node is used
			// instead.
			NodeModel node = gameObject.GetComponent<UIPopup>().PopupBase.GetPopupParameter<NodeModel>(1);
			// OnGetTasks requests "GetFloorTasksResult"; TaskTrackerService handles that result and
			// passes a successful one on under the floor-task result name listened for here.
			aja.AddMessageListener(TaskTracker_OnGetTaskResult, "TaskTracker_OnGetFloorTaskResult");
			aja.AddMessageListener(TaskTracker_OnTaskPatched, "TaskTracker_OnTaskPatched");
			aja.AddMessageListener(NodeSelect_Node, "NodeSelect_Node");
			Message.gameObject.SetActive(value: false);
			InitDropDowns();
			if (node != null)
			{
				SelectedNodeType = node.Type;
				SelectedNodeName = node.name;
				SelectedNodeId = node.id;
				ButtonHeader.SetActive(value: false);
				OnGetTasks();
			}
			else
			{
				ButtonHeader.SetActive(value: true);
				string text = Prefs.GetStringPref(PrefKeyNodeType);
				// Prefs.Default marks an unset pref; Enum.Parse throws if the saved text is not a
				// NodeType name.
				if (!string.IsNullOrEmpty(text) && text != Prefs.Default)
				{
					SelectedNodeType = (NodeType)Enum.Parse(typeof(NodeType), text);
				}
				SelectedNodeName = Prefs.GetStringPref(PrefKeyNodeName);
				SelectedNodeId = Prefs.GetStringPref(PrefKeyNodeId);
				if (!string.IsNullOrEmpty(SelectedNodeName) && SelectedNodeName != Prefs.Default)
				{
					// Shows the saved type text, e.g. "Selected Node: (Floor) Lobby - 42".
					SelectedNode.text = "Selected Node: (" + text + ") " + SelectedNodeName + " - " + SelectedNodeId;
					SetButtonInteractable(interactable: true);
				}
				else
				{
					// With nothing saved, the selector opens and the buttons stay disabled until
					// NodeSelect_Node answers.
					aja.SendMessage("ShowPopup", "", "", "NodeSelect");
					SetButtonInteractable(interactable: false);
					SelectedNodeName = "";
					SelectedNodeId = "";
				}
			}
		}

		public void SetButtonInteractable(bool interactable)
		{
			Button[] buttons = Buttons;
			foreach (Button button in buttons)
			{
				button.interactable = interactable;
			}
		}

		public void InitDropDowns()
		{
			List<string> options = TaskTrackerModel.StatusNames;
			InitDropdown(options, 0, "Statuses");
			options = TaskTrackerModel.CategoryNames;
			InitDropdown(options, 1, "Categories");
			options = TaskTrackerModel.PriorityNames;
			InitDropdown(options, 2, "Priorities");
		}

		/// <summary>
		/// Replaces the options and writes details for options[0] into the matching info text at
		/// once. A null or empty list only sets the "No Task" message.
		/// </summary>
		public void InitDropdown(List<string> options, int index, string optionName)
		{
			// A null or empty list skips the fill and shows the "No Task ..." text.
			if (options != null && options.Count > 0)
			{
				DropDowns[index].ClearOptions();
				DropDowns[index].AddOptions(options);
				switch (index)
				{
					case 0:
						OnStatusChange(options[0], Infos[index]);
						break;
					case 1:
						OnCategoryChange(options[0], Infos[index]);
						break;
					case 2:
						OnPriorityChange(options[0], Infos[index]);
						break;
				}
			}
			else
			{
				Infos[index].text = "No Task " + optionName;
			}
		}

		public void OnSetNodeId()
		{
			aja.SendMessage("ShowPopup", "", "", "NodeSelect");
		}

		/// <summary>
		/// Smart icons open the Bubble popup with the node id and type instead of fetching. Every
		/// other type requests floor tasks.
		/// </summary>
		public void OnGetTasks()
		{
			if (SelectedNodeType == NodeType.SmartIcon)
			{
				aja.SendMessage("ShowPopup", "", "", "Bubble", null, SelectedNodeId, SelectedNodeType);
			}
			else
			{
				aja.SendMessage("GetFloorTasks", "", "", "GetFloorTasksResult", SelectedNodeId);
			}
		}

		/// <summary>
		/// Unlike OnGetTasks, requests only when a floor is selected and otherwise does nothing.
		/// </summary>
		public void OnGetFloorTasks()
		{
			if (SelectedNodeType == NodeType.Floor)
			{
				aja.SendMessage("GetFloorTasks", "", "", "GetFloorTasksResult", SelectedNodeId);
			}
		}

		/// <summary>
		/// Expects parameter 0 to be the NodeType and 1 the NodeModel. Stores both, updates the
		/// header, saves all three prefs and enables the buttons.
		/// </summary>
		public void NodeSelect_Node(string filter, object[] p)
		{
			NodeType param = aja.ParseParam<NodeType>(p, 0);
			NodeModel param2 = aja.ParseParam<NodeModel>(p, 1);
			SelectedNodeType = param;
			SelectedNodeName = param2.name;
			SelectedNodeId = param2.id;
			SelectedNode.text = $"Selected Node: ({param}) {SelectedNodeName} - {SelectedNodeId}";
			Prefs.SetStringPref(PrefKeyNodeType, param.ToString());
			Prefs.SetStringPref(PrefKeyNodeName, SelectedNodeName);
			Prefs.SetStringPref(PrefKeyNodeId, SelectedNodeId);
			SetButtonInteractable(interactable: true);
		}

		public void TaskTracker_OnGetTaskResult(string filter, object[] p)
		{
			// Results arriving while a smart icon is selected are ignored; failed results are
			// dropped, leaving earlier rows in place.
			if (SelectedNodeType != NodeType.SmartIcon)
			{
				SimpleWebResult param = aja.ParseParam<SimpleWebResult>(p, 0);
				if (param.isSuccess)
				{
					TaskTracker_OnGetTaskResultProcess(param);
				}
			}
		}

		public void TaskTracker_OnGetTaskResultProcess(SimpleWebResult result)
		{
			// An empty or missing tasks list shows "No Tasks" but leaves rows from an earlier
			// load.
			Tasks = JsonConvert.DeserializeObject<TasksModel>(result.Message);
			if (Tasks.tasks != null && Tasks.tasks.Count > 0)
			{
				Message.gameObject.SetActive(value: false);
				CreateTasks(Tasks);
				return;
			}
			Message.text = "No Tasks";
			Message.gameObject.SetActive(value: true);
		}

		public void TaskTracker_OnTaskPatched(string filter, object[] p)
		{
			// Reloads before closing the edit popup; the message parameters are not read.
			OnGetTasks();
			aja.SendMessage("HidePopup", "", "", "TaskTracker_EditTask");
		}

		private void CreateTasks(TasksModel tasks)
		{
			// Clears old rows first so repeated loads don't stack duplicates.
			DestroyTasks();
			foreach (TaskModelGet task in tasks.tasks)
			{
				CreateTask(task);
			}
		}

		private void CreateTask(TaskModelGet task)
		{
			// Each new row receives its task through TaskTrackerTask.Init.
			UnityEngine.Object.Instantiate(TaskPrefab, TaskContent.transform).GetComponent<TaskTrackerTask>().Init(task);
		}

		private void DestroyTasks()
		{
			// Object.Destroy is deferred to the end of the frame, so childCount stays fixed and
			// every child is reached.
			for (int i = 0; i < TaskContent.transform.childCount; i++)
			{
				UnityEngine.Object.Destroy(TaskContent.transform.GetChild(i).gameObject);
			}
		}

		public void OnCreateTaskPopup()
		{
			// Opens the edit popup in "Create" mode for the selected node id and type.
			aja.SendMessage("ShowPopup", "", "", "TaskTracker_EditTask", "Create", SelectedNodeId, SelectedNodeType);
		}

		public void OnDropdownChange(int index)
		{
			// Uses the caption, the shown option name, as the lookup key for that dropdown's
			// index.
			string name = DropDowns[index].captionText.text;
			TextMeshProUGUI info = Infos[index];
			switch (index)
			{
				case 0:
					OnStatusChange(name, info);
					break;
				case 1:
					OnCategoryChange(name, info);
					break;
				case 2:
					OnPriorityChange(name, info);
					break;
			}
		}

		private void OnStatusChange(string name, TextMeshProUGUI info)
		{
			(string, TaskStatusModel?) tuple = TaskTrackerModel.TaskStatusLookUpByName(name);
			string item = tuple.Item1;
			TaskStatusModel? item2 = tuple.Item2;
			if (item2.HasValue)
			{
				info.text = "Look Up By Name [" + name + "]\n";
				info.text = info.text + "Key: " + item + "\n";
				info.text = info.text + "Name: " + item2.Value.name + "\n";
				info.text += $"Order: {item2.Value.order}\n";
				info.text += $"Is Done Status: {item2.Value.isDoneStatus}\n";
				// The key lookup's return value is discarded; the lines below repeat the fields
				// from the name lookup.
				TaskTrackerModel.TaskStatusLookUpByKey(item);
				info.text = info.text + "\nLook Up By Key [" + item + "]\n";
				info.text = info.text + "Name: " + item2.Value.name + "\n";
				info.text += $"Order: {item2.Value.order}\n";
				info.text += $"Is Done Status: {item2.Value.isDoneStatus}\n";
			}
			else
			{
				info.text = "No Status Model for Status [" + name + "]";
			}
		}

		private void OnPriorityChange(string name, TextMeshProUGUI info)
		{
			(string, TaskPriorityModel?) tuple = TaskTrackerModel.TaskPriorityLookUpByName(name);
			string item = tuple.Item1;
			TaskPriorityModel? item2 = tuple.Item2;
			if (item2.HasValue)
			{
				info.text = "Look Up By Name [" + name + "]\n";
				info.text = info.text + "Key: " + item + "\n";
				info.text = info.text + "Name: " + item2.Value.name + "\n";
				info.text = info.text + "Rank: " + item2.Value.rank + "\n";
				TaskTrackerModel.TaskPriorityLookUpByKey(item);
				info.text = info.text + "\nLook Up By Key [" + item + "]\n";
				info.text = info.text + "Name: " + item2.Value.name + "\n";
				info.text = info.text + "Rank: " + item2.Value.rank + "\n";
			}
			else
			{
				info.text = "No Status Model for Status [" + name + "]";
			}
		}

		private void OnCategoryChange(string name, TextMeshProUGUI info)
		{
			(string, TaskCategoryModel?) tuple = TaskTrackerModel.TaskCategoryLookUpByName(name);
			string item = tuple.Item1;
			TaskCategoryModel? item2 = tuple.Item2;
			if (item2.HasValue)
			{
				info.text = "Look Up By Name [" + name + "]\n";
				info.text = info.text + "Key: " + item + "\n";
				info.text = info.text + "Name: " + item2.Value.name + "\n";
				info.text = info.text + "Product Id: " + item2.Value.productId + "\n";
				info.text = info.text + "Workspace Type Id: " + item2.Value.workspaceTypeId + "\n";
				info.text = info.text + "Workspace Id: " + item2.Value.workspaceId + "\n";
				TaskTrackerModel.TaskCategoryLookUpByKey(item);
				info.text = info.text + "\nLook Up By Key [" + item + "]\n";
				info.text = info.text + "Name: " + item2.Value.name + "\n";
				info.text = info.text + "Product Id: " + item2.Value.productId + "\n";
				info.text = info.text + "Workspace Type Id: " + item2.Value.workspaceTypeId + "\n";
				info.text = info.text + "Workspace Id: " + item2.Value.workspaceId + "\n";
			}
			else
			{
				info.text = "No Status Model for Status [" + name + "]";
			}
		}

		public void PopupHide()
		{
			// Closes this popup by its registered name.
			aja.SendMessage("HidePopup", "", "", "TaskTracker_Tasks");
		}
	}
}
