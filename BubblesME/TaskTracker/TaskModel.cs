/*
 * Plain data classes for task JSON, matched by property name through Newtonsoft.Json.
 * TaskModelPatch holds the editable fields. TaskModelPost and TaskModelGet extend TaskModelBase:
 * the post form lists categories as id strings, the get form as TaskCategoryModel objects.
 * TasksModel wraps the list a task query returns.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TaskTracker
{
	public class TaskModelPatch
	{
		public string name
		{
			get;
			set;
		}

		public string description
		{
			get;
			set;
		}

		public string dueDate
		{
			get;
			set;
		}

		public string assigneeId
		{
			get;
			set;
		}

		public string requesterId
		{
			get;
			set;
		}

		public string priorityId
		{
			get;
			set;
		}

		public string statusId
		{
			get;
			set;
		}

		public List<string> categories
		{
			get;
			set;
		}
	}

	public class TaskModelBase
	{
		public string id
		{
			get;
			set;
		}

		public string key
		{
			get;
			set;
		}

		public string name
		{
			get;
			set;
		}

		public string description
		{
			get;
			set;
		}

		public string nodeId
		{
			get;
			set;
		}

		public string nodeTypeId
		{
			get;
			set;
		}

		public string createDate
		{
			get;
			set;
		}

		public string dueDate
		{
			get;
			set;
		}

		public string assigneeId
		{
			get;
			set;
		}

		public string requesterId
		{
			get;
			set;
		}

		public string priorityId
		{
			get;
			set;
		}

		public string statusId
		{
			get;
			set;
		}
	}

	public class TaskModelPost : TaskModelBase
	{
		public List<string> categories
		{
			get;
			set;
		}

		public TaskModelPost()
		{
		}
	}

	/// <summary>
	/// The categories property here hides a differently typed one, so read and write shapes differ.
	/// </summary>
	public class TaskModelGet : TaskModelBase
	{
		public List<TaskCategoryModel> categories
		{
			get;
			set;
		}

		public List<string> FilterParams
		{
			get;
			set;
		}
	}

	/// <summary>
	/// TaskTracker_TaskPopup deserializes a response into this; a missing tasks field leaves it
	/// null.
	/// </summary>
	public class TasksModel
	{
		public List<TaskModelGet> tasks
		{
			get;
			set;
		}
	}
}
