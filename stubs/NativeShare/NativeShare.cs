// Stand-in for NativeShare (the global share-sheet class): there is no share sheet, so Share reports NotShared to the callback.
using System;
using System.Collections.Generic;

public partial class NativeShare
{
	public enum ShareResult { Unknown = 0, Shared = 1, NotShared = 2 }
	public delegate void ShareResultCallback(ShareResult result, string shareTarget);

	readonly List<string> m_Files = new List<string>();
	ShareResultCallback m_Callback;

	public NativeShare AddFile(string filePath, string mime = null) { if (!string.IsNullOrEmpty(filePath)) m_Files.Add(filePath); return this; }
	public NativeShare SetCallback(ShareResultCallback callback) { m_Callback = callback; return this; }
	public void Share() { m_Callback?.Invoke(ShareResult.NotShared, null); }
}
