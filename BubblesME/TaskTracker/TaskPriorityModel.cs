namespace TaskTracker
{
	/// <summary>
	/// Task priority from the metadata tables, keyed by its id; rank is kept as text.
	/// </summary>
	public struct TaskPriorityModel
	{
		public string name
		{
			get;
			set;
		}

		public string rank
		{
			get;
			set;
		}
	}
}
