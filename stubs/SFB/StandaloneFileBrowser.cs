// Stand-in for StandaloneFileBrowser (namespace SFB): no dialog can be shown; an open panel picks the file PROGRAM_OPEN_FILE
// names, when set, else nothing; a save panel accepts its default name in the folder PROGRAM_SAVE_FOLDER names, when set.
using System;
using System.IO;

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
		public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect) =>
			Environment.GetEnvironmentVariable("PROGRAM_OPEN_FILE") is string file && file != "" ? new[] { file } : new string[0];
		public static string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions) =>
			Environment.GetEnvironmentVariable("PROGRAM_SAVE_FOLDER") is string folder && folder != "" ? Path.Combine(folder, defaultName) : "";
	}
}
