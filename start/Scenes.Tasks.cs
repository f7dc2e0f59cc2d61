// The start: what the task tracker, the project chat and the realtime connection add to the scenes.
using System;
using System.Collections.Generic;
using System.Linq;
using Bitsplash.DatePicker;
using FendaTo.Framework;
using Networking;
using TaskTracker;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Start
{
	public static partial class Scenes
	{
		// The options the task popups' dropdowns hold in their prefabs: the metadata's names, in its order.
		static readonly string[] TaskStatuses = { "To Do", "In Progress", "Blocked", "Done" };
		static readonly string[] TaskPriorities = { "Urgent", "High", "Medium", "Low" };
		static readonly string[] TaskCategories = { "General", "Electrical", "Plumbing", "Network", "Security", "Furnishing" };

		static partial void Tasks(Area area)
		{
			area.Popups.Add(("NavigatorChat", typeof(NavigatorChat)));
			area.Popups.Add(("TaskTracker_Tasks", typeof(TaskTracker_TaskPopup)));
			area.Popups.Add(("TaskTracker_EditTask", typeof(TaskTracker_EditTaskPopup)));
			area.Popups.Add(("TasksFilter", typeof(TasksFilterPopup)));
			area.Popups.Add(("ManagePeople", typeof(ManagePeople)));
			area.Popups.Add(("InviteViaEmail", typeof(InviteViaEmail)));
			area.Popups.Add(("Bubble", typeof(PopupCreateBubble)));
			area.Main += () =>
			{
				// One chat channel object per Pro workspace, made from a prefab under the networking manager.
				var networking = Object.FindObjectOfType<NetworkingManager>();
				Set(networking, "ChatChannelPrefab", Prefab<ChatChannelSubscriber>("ChatChannel").gameObject);
				Set(networking, "ChatChannelParent", networking.transform);
				Create<TaskTrackerService>("TaskTrackerService");

				// The chat pane inside the navigator's chat popup, with its message prefab.
				var message = Prefab<ChatMessage>("ChatMessage").gameObject;
				InPopup<NavigatorChat>("NavigatorChat", (view, _) =>
				{
					if (view.GetComponent<ChatPopup>() != null) return;
					var chat = view.gameObject.AddComponent<ChatPopup>();
					Set(chat, "MessagePrefab", message);
					Set(chat, "HistoryMaxLimit", 50);
					Wire(chat, 0);
				});

				// The people of a node, one row each.
				var person = Prefab<Member>("Member").gameObject;
				InPopup<ManagePeople>("ManagePeople", (view, people) => Set(people, "PersonPrefab", person));

				var task = TaskRow();
				InPopup<TaskTracker_TaskPopup>("TaskTracker_Tasks", (view, list) =>
				{
					Set(list, "TaskPrefab", task.gameObject);
					Set(list, "DropDowns", Many<TMP_Dropdown>(view, "DropDown", 3));
					Set(list, "Infos", Many<TextMeshProUGUI>(view, "Info", 3));
				});
				InPopup<TaskTracker_EditTaskPopup>("TaskTracker_EditTask", (view, edit) =>
				{
					Set(edit, "Dropdowns", Options(Many<TMP_Dropdown>(view, "Dropdown", 3), TaskStatuses, new[] { "None" }.Concat(TaskCategories), TaskPriorities));
					Set(edit, "DropdownAssignments", Many<TMP_Dropdown>(view, "DropdownAssignment", 2));
					Set(edit, "AssignmentCaptionImage", Many<Image>(view, "AssignmentCaptionImage", 2));
					Set(edit, "AssignmentCaptionInitials", Many<TextMeshProUGUI>(view, "AssignmentCaptionInitials", 2));
					// Each button sits in a row of its own, which the popup shows or hides.
					foreach (var button in new[] { "ButtonCreateTask", "ButtonSaveTask" })
						view.transform.Find(button).SetParent(Child(view, button + "Row"), false);
					var dueDate = view.transform.Find("DueDateDropdown").GetComponent<DatePickerDropDownTextMeshPro>();
					dueDate.Label = Child(dueDate, "Label").gameObject.AddComponent<TextMeshProUGUI>();
				});
				// A smart icon's popup: its submenus (the fifth for tasks, the seventh for chat) and the icon's own task list,
				// which listens from the popup's first frame on.
				InPopup<PopupCreateBubble>("Bubble", (view, bubble) =>
				{
					var menus = Enumerable.Range(0, 7).Select(i => Child(view, i == 4 ? "Tasks" : i == 6 ? "Chat" : "SubMenu" + i).gameObject).ToList();
					Set(bubble, "SubMenus", menus);
					Set(bubble, "SettingsTitles", menus.Select(m => m.name).ToList());
					Set(bubble, "MiscBubbleTypes", Many<Toggle>(view, "MiscBubbleType", 3));
					Set(bubble, "ProductText", Enumerable.Range(0, 2).Select(i => Child(view, "ProductText" + i).gameObject).ToArray());
					var tasks = Child(view, "TaskTracker").gameObject.AddComponent<TaskTrackerTasks>();
					Set(tasks, "TaskPrefab", task.gameObject);
					Set(tasks, "GetTaskMaxRetry", 3);
					Set(tasks, "GetTasksRetryWait", new[] { 5f, 10f, 20f });
					Wire(tasks, 0);
				});
				InPopup<TasksFilterPopup>("TasksFilter", (view, filter) =>
				{
					Set(filter, "TaskPrefab", task.gameObject);
					Set(filter, "Dropdowns", Options(Many<TMP_Dropdown>(view, "Dropdown", 4), new string[0], new[] { "All", "Past Due" }, new[] { "All" }.Concat(TaskPriorities), new[] { "All" }.Concat(TaskStatuses)));
				});
			};
			// What is shared with the user, one card each; fetching it also joins the chat channels of those workspaces.
			area.UI += canvas => Create<SharedWithMe>("SharedWithMe", v =>
			{
				v.transform.SetParent(canvas, false);
				Set(v, "SharedCardPrefab", Prefab<SharedFileCard>("SharedFileCard").gameObject);
			});
			area.ME += () => Create<TaskTrackerFilterManager>("TaskTrackerFilterManager", f =>
			{
				Set(f, "GetFloorTaskMaxRetry", 3);
				Set(f, "GetTasksRetryWait", new[] { 5f, 10f, 20f });
			});
		}

		/// <summary>A task row of the lists: one marker per priority.</summary>
		static TaskTrackerTask TaskRow()
		{
			var task = Prefab<TaskTrackerTask>("TaskTrackerTask");
			Set(task, "Priorities", Many<Image>(task, "Priority", TaskPriorities.Length).Select(p => p.gameObject).ToArray());
			Captioned(task.transform.Find("DropdownStatus").GetComponent<TMP_Dropdown>());
			return task;
		}

		/// <summary>Fills a popup prefab's views further, where one script and its references are not all the view holds.</summary>
		static void InPopup<T>(string popup, Action<Component, T> fill) where T : Component
		{
			foreach (var view in PopupManager.GetPopup(popup).PhonePrefab.GetComponent<PopupBase>().Views)
				fill(view, view.GetComponent<T>());
		}

		static T[] Many<T>(Component owner, string name, int count) where T : Component =>
			Enumerable.Range(0, count).Select(i => Captioned(Child(owner, name + i).gameObject.AddComponent<T>())).ToArray();

		/// <summary>A dropdown shows its choice in a caption label.</summary>
		static T Captioned<T>(T c) where T : Component
		{
			if (c is TMP_Dropdown d) d.captionText = Child(d, "Label").gameObject.AddComponent<TextMeshProUGUI>();
			return c;
		}

		static TMP_Dropdown[] Options(TMP_Dropdown[] dropdowns, params IEnumerable<string>[] options)
		{
			for (int i = 0; i < dropdowns.Length; i++) dropdowns[i].AddOptions(options[i].ToList());
			return dropdowns;
		}
	}
}
