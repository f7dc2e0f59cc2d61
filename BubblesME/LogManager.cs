/*
 * Captures Unity log messages when Record is set at enable time, writes new ones to a per-session
 * file for their kind, and uploads warnings and errors for the signed-in user. HandleLog drops a
 * message whose type and text before the first comma match the previous message; otherwise it
 * builds an entry, appends it through AppendLogFile and, for warnings and error kinds, calls
 * PostLog. PostLog reads that kind's file back, splits and parses it, keeps entries stamped at or
 * after the kind's upload window and sends them as one JSON array, with one upload at a time.
 * Start prunes old files with ManageLogFiles.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.SceneManagement;
using System;
using static System.Enum;
using Object = System.Object;
using TMPro;
using Bubbles;

/// <summary>
/// Records Unity log messages into per-session log files and reports warnings and errors to the backend.
/// </summary>
public class LogManager : MyMonoBehaviour
{
	public static string LogFilter = "[LOGFILTER]";

	private static LogManager LocalInstance;
	/// <summary>
	/// Creates a bare GameObject with a LogManager when none has registered yet; that component's
	/// Awake then assigns itself through the setter.
	/// </summary>
	public static LogManager Instance { 
		get
		{
			if (LocalInstance == null)
			{
				GameObject obj = new GameObject();
				LocalInstance = obj.AddComponent<LogManager>();
			}
			return LocalInstance; 
		} 
		set { LocalInstance = value; } 
	}

	private bool LogInLogInitized;
	/// <summary>
	/// Static, so a running upload blocks PostLog in every instance.
	/// </summary>
	private static Task<bool> ReportLogTask;
	private string Env;

	[Header("Subclass Fields")]
	public bool Record;
	public List<Logger.LogBody> Logs;
	public bool DebugLogs;
	
	[SerializeField]
	private AudioSource AudioSource;
	[SerializeField]
	private int MaxLogCount;
	
	[SerializeField] 
	private string LogFolder = "Logs";
	[SerializeField] 
	private string LogFileExtention = "json";

	[SerializeField] private string LoginLog = "Login";

	/// <summary>
	/// Indexed by (int)LogType, which Unity numbers Error 0, Assert 1, Warning 2, Log 3, Exception
	/// 4: Error, Assert and Exception share the Errors file, Warning goes to Warnings and Log to
	/// Logs.
	/// </summary>
	private string[] LogFiles = { "Errors", "Errors", "Warnings", "Logs", "Errors" };

	//there are five LogType values: Assert, Error, Exception, Log and Warning
	private bool[] LogInitialized = new bool[5];
	private bool[] Filter = new bool[4];

	/// <summary>
	/// Stamped once per Awake and built into every file name, so each run writes fresh files.
	/// </summary>
	private string SessionTimeStamp;
	
	public Logger.DeviceInfo DeviceInfo;
	
	private bool ShoppingEnabled;
	private bool AR_LidarEnabled;
	/// <summary>
	/// The previous message's type and first comma segment, kept for the duplicate check in
	/// HandleLog.
	/// </summary>
	private LogType PrevType = LogType.Log;
	private string PrevLogString;
	/// <summary>
	/// Slot 0 counts Log, 1 Warning, and 2 Error, Assert and Exception.
	/// </summary>
	public int[] LogCount = new int[3];
	public bool ShowLegacyWalls;

	public Dictionary<string, object> ManifestDict;

	private List<Logger.LogBody> LogBodies;
	private DateTime CurrentTimeStamp;
	/// <summary>
	/// Per file kind, the time from which the next upload picks entries; kinds not yet uploaded
	/// start at CurrentTimeStamp.
	/// </summary>
	private Dictionary<string, DateTime> UploadWindows = new Dictionary<string, DateTime>();

	public override void Awake()
	{
		base.Awake();
		Instance = this;
		SessionTimeStamp = Encode.GetUTCTimeStamp();
	}

	public void Start()
	{
		InitPersistantLogging();
		ManageLogFiles();
		// Env stays null until here, so errors logged earlier take the non-prod path in HandleLog.
		Env = BuildData.GetEnvironment;
	}

	private void Update()
	{
		// ToggleDebug is called on every frame while both keys are held.
		if (Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.F1) && BubblesAppManager.Instance != null)
		{	
			BubblesAppManager.Instance.ToggleDebug(true);
		}
	}
	
	private void OnEnable()
	{
		// Record is read only here and in OnDisable; changing it while enabled neither adds nor
		// removes the handler.
		LogInLogInitized = false;
		if (Record)
		{
			SetDelegate(true);
		}
		ShoppingEnabled = Prefs.GetBoolPref("NORMETO_Shopping");
		AR_LidarEnabled = Prefs.GetBoolPref("NORMETO_AR_LIDAR");
		RegisterCallback();
	}

	private void OnDisable()
	{
		if (Record)
		{
			SetDelegate(false);
		}
	}

	public void SetFilter(int index, bool on)
	{
		Filter[index] = on;
	}

	/// <summary>
	/// This delegate is invoked whenever Unity's internal debug logger receives messages.
	/// </summary>
	/// <param name="logString">Specific Log message.</param>
	/// <param name="stackTrace">The stack trace of the message.</param>
	/// <param name="type">The type of Logger messages[Assert, Error, Exception, Log and Warning]</param>
	private void HandleLog(string logString, string stackTrace, LogType type)
	{
		
		if (Logs == null)
		{
			aja.SendMessage("SetLoggerRecording", "", "", Record);
			Logs= new List<Logger.LogBody>();
		}
		UpdateLogCount(type);
		var split = logString.Split(',');
		
		if (DeviceInfo == null)
		{
			DeviceInfo = CreateDeviceInfo();
		}

		// Example: warning "Load failed, id 3" then warning "Load failed, id 4" share "Load
		// failed", so the second is neither written nor uploaded; a message of another type in
		// between resets the check.
		var equalLogs = false;
		if (PrevType == type && !string.IsNullOrEmpty(PrevLogString))
		{
			equalLogs = PrevLogString == split[0];
		}
		PrevType = type;
		PrevLogString = split[0];
		
		// DeviceInfo can still be null without a DeviceInfoManager; the entry is then not written,
		// though a warning still reaches PostLog below.
		if (DeviceInfo != null)
		{
			// Plain logs and warnings keep their type name, other kinds become "Error - " plus the
			// name, e.g. Exception gives "Error - Exception"; plain logs store no stack trace.
			Logger.LogBody log = new Logger.LogBody
			{
				DeviceInfo = DeviceInfo,
				Event = new Logger.LogEvent
				{
					TimeSinceStart = Time.time.ToString(),
					TimeStamp = Encode.GetTimeStamp(),
					EventType = type == LogType.Log || type == LogType.Warning ? type.ToString() : string.Format("Error - {0}", type),
					EventStackTrace = type == LogType.Log ? "" : stackTrace
				}
			};
			if (BubblesAppManager.Instance != null)
			{
				var dev = BuildData.GetDeveloper;
				if (string.IsNullOrEmpty(dev))
				{
					log.Event.BuildTag = BubblesAppManager.Instance.VersionNumberText.text + " - " + BuildData.GetEnvironment;
				}
				else
				{
					log.Event.BuildTag = BubblesAppManager.Instance.VersionNumberText.text + " - " + BuildData.GetEnvironment + " - " + dev;
				}
			}

			// Every length stores the whole message; the split only feeds the duplicate check.
			if (split.Length == 1)
			{
				log.Event.EventDetails = logString;
			}
			else if (split.Length == 2)
			{
				log.Event.EventDetails = logString;
			}
			else if (split.Length > 2)
			{
				log.Event.EventDetails = logString;
			}

			if (!equalLogs)
			{
				AppendLogFile(type, log);
			}

			// Error, Assert and Exception: outside prod the version number is flagged and a sound
			// plays, then the Errors file is uploaded.
			if (type != LogType.Log && type != LogType.Warning && !equalLogs)
			{
				if (Env != "prod")
				{
					aja.SendMessage("SetVersionNumberColor", "", "", true);
					AudioSource.PlayOneShot(AudioSource.clip, 0.5f);
				}

				PostLog("Errors");
			}
		}

		if (type == LogType.Warning && !equalLogs)
		{
			PostLog("Warnings");
		}
	}

	private void UpdateLogCount(LogType type)
	{
		// Error = 1,
		// Assert = 0,
		// Warning = 2,
		// Log = 3,
		// Exception = 4
		var id = type == LogType.Log ? 0 : 1;
		id = type == LogType.Assert || type == LogType.Error || type == LogType.Exception ? 2 : id;
		LogCount[id] += 1;
	}

	private void ResetLogCount(LogType type)
	{
		var id = type == LogType.Log ? 0 : 1;
		id = type == LogType.Assert || type == LogType.Error || type == LogType.Exception ? 2 : id;
		LogCount[id] = 0;
		LogInitialized[(int) type] = false;
	}

	public void SetDelegate(bool add)
	{
		if (add)
			Application.logMessageReceived += HandleLog;
		else
			Application.logMessageReceived -= HandleLog;
	}
	
	/// <summary>
	/// Creates the log folder and captures the device info.
	/// </summary>
	/// <returns></returns>
	public Logger.DeviceInfo InitPersistantLogging()
	{
		CreateLogFolder();
		DeviceInfo = CreateDeviceInfo();
		GetLogFileName(LogFiles[3]);
		return DeviceInfo;
	}

	private string GetLogFileName(string logFile)
	{
		// Colons become underscores so the stamp fits a file name, e.g. "Warnings" with stamp
		// "T10:05" gives "Warnings_T10_05".
		return (logFile + "_" + SessionTimeStamp).Replace(":", "_");
	}

	/// <summary>
	/// Builds the device info attached to each log entry.
	/// </summary>
	/// <returns>Logger.DeviceInfo aka a DTO or POCO with simple properties</returns>
	public Logger.DeviceInfo CreateDeviceInfo()
	{
		// Returns null when DeviceInfoManager is absent or gives no data; screen size is read at
		// call time.
		DeviceInfoModel info = null;
		if (DeviceInfoManager.Instance != null)
		{
			info = DeviceInfoManager.Instance.GetDeviceInfo();
		}

		Logger.DeviceInfo deviceInfo = null;
		if (info != null)
		{
			deviceInfo = new Logger.DeviceInfo
			{
				DeviceModel = info.DeviceModel,
				ScreenWidth = Screen.width.ToString(),
				ScreenHeight = Screen.height.ToString(),
				MemorySize = string.Format("{0} Mbytes", info.MemorySize),
				GraphicMemorySize = string.Format("{0} Mbytes", info.GraphicMemorySize),
				ProcessorCount = info.ProcessorCount.ToString(),
				Orientation = BubblesAppManager.CurrentOrientation.ToString(),
				GraphicsShaderLevel = SystemInfo.graphicsShaderLevel.ToString(),
				CompressionFormat = TextureManager.CompressionFormat.ToString()
			};
		}

		return deviceInfo;
	}

	/// <summary>
	/// Creates the persistent log folder.
	/// </summary>
	/// <returns></returns>
	public bool CreateLogFolder()
	{
		return FileHelper.CreatePersitentFolder(LogFolder);
	}

	/// <summary>
	/// Parses the entries of a log file, optionally colouring the event types.
	/// </summary>
	/// <param name="logs"></param>
	/// <param name="useColors"></param>
	public (Logger.DeviceInfo, List<Logger.LogBody>) ParseLogFile(string[] logs, bool useColors = true)
	{
		// Stays null; only the entry list is filled.
		Logger.DeviceInfo deviceInfo = null;
		var logItems = new List<Logger.LogBody>();
		for (var i = 0; i < logs.Length; i++)
		{
			// Entries that parse to null or lack an Event are skipped.
			var log = JsonConvert.DeserializeObject<Logger.LogBody>(logs[i]);
			if (log != null && log.Event != null) 
			{
				if (useColors)
				{
					// Only the exact names Warning, Error, Exception and Assert get colour tags;
					// once a value is wrapped, the later checks no longer match it.
					log.Event.EventType = log.Event.EventType == "Warning"
						? "<color=orange>" + log.Event.EventType + "</color>"
						: log.Event.EventType;
					log.Event.EventType = log.Event.EventType == "Error"
						? "<color=red>" + log.Event.EventType + "</color>"
						: log.Event.EventType;
					log.Event.EventType = log.Event.EventType == "Exception"
						? "<color=red>" + log.Event.EventType + "</color>"
						: log.Event.EventType;
					log.Event.EventType = log.Event.EventType == "Assert"
						? "<color=red>" + log.Event.EventType + "</color>"
						: log.Event.EventType;
				}
				logItems.Add(log); 
			}
		}
		return (deviceInfo, logItems);
	}

	/// <summary>
	/// Appends a log entry to the session file of its type.
	/// </summary>
	/// <param name="type"></param>
	/// <param name="log"></param>
	/// <returns>A JSON String</returns>
	public string AppendLogFile(LogType type, Logger.LogBody log)
	{
		var logFile = LogFiles[(int) type] ?? "";
		var fileName = GetLogFileName(logFile);
		var result = FileHelper.AppendPersistent(log, LogFolder, fileName, LogFileExtention);
		LogInitialized[(int) type] = true;
		return result;
	}
	
	public string[] ReadSessionLog(string file, bool useFileName = false)
	{
		string[] logs = null;
		// With useFileName the caller passes a full stored name without extension, as the history
		// list does; otherwise a kind such as "Errors" gets this session's stamp added.
		var fileName = useFileName ? file : GetLogFileName(file);
		var output = FileHelper.ReadPersistent(LogFolder, fileName, LogFileExtention);
		// Returns null when the read text is null or empty.
		if (!string.IsNullOrEmpty(output))
		{
			logs = SplitEntries(output);
		}

		return logs;
	}

	/// <summary>
	/// Splits on '~' outside JSON string literals, tracking backslashes so an escaped quote does
	/// not end a string. Example: {"a":"x~y"}~{"b":1} gives two entries, the first keeping "x~y"
	/// intact.
	/// </summary>
	private static string[] SplitEntries(string output)
	{
		var entries = new List<string>();
		var inString = false;
		var escaped = false;
		var start = 0;
		for (var i = 0; i < output.Length; i++)
		{
			var c = output[i];
			if (escaped) escaped = false;
			else if (inString && c == '\\') escaped = true;
			else if (c == '"') inString = !inString;
			else if (c == '~' && !inString)
			{
				entries.Add(output.Substring(start, i - start));
				start = i + 1;
			}
		}
		// The tail after the last separator is always added, so text ending in '~' yields a final
		// empty entry.
		entries.Add(output.Substring(start));
		return entries.ToArray();
	}

	/// <summary>
	/// Writes Empty strings to the files, this is a Slow Operation on disks.
	/// </summary>
	public void DeleteCurrentSessionData()
	{
		// Paths use fixed "Logs/" and ".json", which match the default LogFolder and
		// LogFileExtention.
		var logFile = GetLogFileName("Logs");
		FileHelper.ClearFileData("Logs/"+logFile+".json");
		ResetLogCount(LogType.Log);

		logFile = GetLogFileName("Warnings");
		FileHelper.ClearFileData("Logs/"+logFile+".json");
		ResetLogCount(LogType.Warning);

		logFile = GetLogFileName("Errors");
		FileHelper.ClearFileData("Logs/"+logFile+".json");
		// Assert stands for the Errors file here, resetting counter slot 2.
		ResetLogCount(LogType.Assert);
	}

	public bool GetBeforeLogInInitilized()
	{
		return LogInLogInitized;
	}
	
	/// <summary>
	/// Tells whether the session log of the given type has been written to.
	/// </summary>
	/// <param name="type"></param>
	/// <returns></returns>
	public bool GetLogInitilized(LogType type)
	{
		// Assert reports the whole Errors file: true if an Assert, Exception or Error entry was
		// written.
		var output = LogInitialized[(int) type];
		if (type == LogType.Assert)
		{
			output = LogInitialized[(int) LogType.Assert] || LogInitialized[(int) LogType.Exception] ||
			         LogInitialized[(int) LogType.Error];
		}
		return output;
	}

	public string GetLogFileByType(LogType type)
	{
		return LogFiles[(int) type];
	}

	public void SetShopping(bool shopping)
	{
		ShoppingEnabled = shopping;
		Prefs.SetBoolPref("NORMETO_Shopping", ShoppingEnabled);
	}

	public void SetAR_LIDAR(bool ar_lidar)
	{
		AR_LidarEnabled = ar_lidar;
		Prefs.SetBoolPref("NORMETO_AR_LIDAR", AR_LidarEnabled);
	}

	public bool GetShopping()
	{
		return ShoppingEnabled;
	}

	public bool GetAR_LIDAR()
	{
		return AR_LidarEnabled;
	}

	public void ManageLogFiles()
	{
		// Walks the names from last to first, counting per kind; once a kind passes MaxLogCount,
		// each earlier name of that kind is deleted. With MaxLogCount 3 and five Logs files, the
		// last three listed stay and the first two go.
		var fileNames = FileHelper.GetLocalFileNames("Logs");
		var logCount = new int[3];
		for (var i = fileNames.Length -1; i >= 0; i--)
		{
			// Checked in this order, so a name containing "Logs" counts as Logs; names matching no
			// kind are kept.
			if (fileNames[i].Contains("Logs"))
			{
				logCount[0] += 1;
				if (logCount[0] > MaxLogCount)
				{
					var name = fileNames[i].Replace(".json", "");
					FileHelper.FileDelete("Logs/"+ name, "json");
				}
			}
			else if (fileNames[i].Contains("Warnings"))
			{
				logCount[1] += 1;
				if (logCount[1] > MaxLogCount)
				{
					var name = fileNames[i].Replace(".json", "");
					FileHelper.FileDelete("Logs/"+ name, "json");
				}
			}
			else if (fileNames[i].Contains("Errors"))
			{
				logCount[2] += 1;
				if (logCount[2] > MaxLogCount)
				{
					var name = fileNames[i].Replace(".json", "");
					FileHelper.FileDelete("Logs/"+ name, "json");
				}
			}
		}
	}
	
	private void RegisterCallback()
	{
		// Each enable resets every kind's window to now, so entries written before enabling are
		// not uploaded.
		CurrentTimeStamp = Encode.ParseTimeStamp(Encode.GetTimeStamp());
		UploadWindows.Clear();
		// Other code triggers an upload by sending POSTLOGS with a kind name such as "Errors" as
		// the first argument.
		AddMessageListener(PostLogs, "POSTLOGS", "", "");
	}

    public void PostLogs(string messageName, params object[] p)
    {
	    PostLog((string)p[0]);
    }

    private async void PostLog(string type)
    {
	    if (RestIntegration.UserData.User == null || string.IsNullOrEmpty(RestIntegration.UserData.User.id))
		    return;
	   
	    // An upload in progress drops this call before the window moves, so its entries go out
	    // with a later upload.
	    if (ReportLogTask != null && ReportLogTask.IsCompleted == false)
		    return;
	    
	    var windowStart = UploadWindows.TryGetValue(type, out var start) ? start : CurrentTimeStamp;
	    var nextWindow = Encode.ParseTimeStamp(Encode.GetTimeStamp());
	    // Load File and Log File Data
	    var fileData = ReadSessionLog(type);
	    if (fileData != null && fileData.Length > 0)
	    {
		    var logData = ParseLogFile(fileData, false);
		    var logBodies = logData.Item2;
		    LogBodies = logBodies;
	    }
	    
	    // Format Existing Logs which have not been upload
	    var newLogs = new List<Logger.LogBody>();
	    if (LogBodies != null)
	    {
		    foreach(Logger.LogBody log in LogBodies)
		    {
			    // Example: a window starting at 10:00:00 keeps an entry stamped 10:00:00 or later
			    // and drops one at 09:59:59.
			    if (Encode.ParseTimeStamp(log.Event.TimeStamp) >= windowStart)
					newLogs.Add(log);
		    }

		    // The new logs are serialized as one JSON array.
		    var jsonLogs = JsonConvert.SerializeObject(newLogs, Formatting.Indented);
		    
		    ReportLogTask = RestIntegration.REST.ReportLogs(RestIntegration.UserData.User.id, jsonLogs);
		    await ReportLogTask;
	    }
	    // Advances this type's window to the moment before the file was read, so entries written
	    // during the upload are sent by a later call.
	    UploadWindows[type] = nextWindow;
    }

    private void OnApplicationPause(bool pause)
    {
	    if (pause)
	    {
		    if (!string.IsNullOrEmpty(RestIntegration.UserData.User?.id))
		    {
			    // When recording, this message passes through HandleLog before PostLog reads the
			    // Logs file.
			    Debug.Log("Application Pause " + Encode.GetTimeStamp());
			    PostLog("Logs");
		    }
	    }
    }

	public static void DebugLog(string message)
	{
		Debug.Log(message);
	}
}
