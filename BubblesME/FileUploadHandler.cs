#if UNITY_WEBGL

#region usings

using System.Runtime.InteropServices;
using UnityEngine;

#endregion

/// <summary>
/// This class opens a pop up for choosing the right file to upload through browser.
/// </summary>
public class FileUploadHandler : MonoBehaviour
{
	/// <summary>
	/// Opens a pop up to choose the needed file. After JS-onFileUploadEnds method is called.
	/// </summary>
	/// <param name="_gameObjectName">Game object name.</param>
	/// <param name="_callbackMethodName">Callback method name.</param>
	/// <param name="_acceptExt">Accepted files extensions (for example: '.jpg', '.zip', '.png', etc.)</param>
	[DllImport("__Internal")]
	public static extern void onFileUploadStarts( string _gameObjectName, string _callbackMethodName, string _acceptExt );
}

#endif
