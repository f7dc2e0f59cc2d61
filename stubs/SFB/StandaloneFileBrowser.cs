// Stand-in for StandaloneFileBrowser (namespace SFB): no dialog can be shown; open panels return no selection, a save panel the folder named by PROGRAM_SAVE_FOLDER.
using System;

namespace SFB
{
	public struct ExtensionFilter
	{
		public string Name;
		public string[] Extensions;
		public ExtensionFilter(string filterName, params string[] filterExtensions) { Name = filterName; Extensions = filterExtensions; }
	}

	public partial class StandaloneFileBrowser
	{
		public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect) => new string[0];
		/// <summary>The folder a user picks in the save dialog is the setting PROGRAM_SAVE_FOLDER; without it the dialog is cancelled.</summary>
		public static string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions)
		{
			var folder = Environment.GetEnvironmentVariable("PROGRAM_SAVE_FOLDER");
			if (string.IsNullOrEmpty(folder)) return "";
			return System.IO.Path.Combine(folder, defaultName + (extensions != null && extensions.Length > 0 ? "." + extensions[0].Extensions[0] : ""));
		}
	}
}
