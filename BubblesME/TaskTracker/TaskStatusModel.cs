namespace TaskTracker
{
	/// <summary>
	/// Task status from the metadata tables, keyed by its id.
	/// </summary>
	public struct TaskStatusModel
	{
		public string name
		{
			get;
			set;
		}

		public byte order
		{
			get;
			set;
		}

		public bool isDoneStatus
		{
			get;
			set;
		}
	}
}
