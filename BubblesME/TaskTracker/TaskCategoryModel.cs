namespace TaskTracker
{
	/// <summary>
	/// Task category from the metadata tables, keyed by its id; a task also carries its categories as these.
	/// </summary>
	public struct TaskCategoryModel
	{
		public string name
		{
			get;
			set;
		}

		public string productId
		{
			get;
			set;
		}

		public string workspaceTypeId
		{
			get;
			set;
		}

		public string workspaceId
		{
			get;
			set;
		}
	}
}
