// Stand-in for the Unity engine's services: Debug, Application, PlayerPrefs (a file under persistentDataPath), JsonUtility (real),
// Resources (files from the Resources folders copied beside the program; missing art is a blank placeholder), Screen, SystemInfo, attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public enum LogType { Error, Assert, Warning, Log, Exception }
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum SystemLanguage { English = 10, Unknown = 43 }
	public enum DeviceType { Unknown, Handheld, Console, Desktop }

	public static partial class Debug
	{
		/// <summary>
		/// Always true in this stub; Unity gives true only in the editor and in development builds.
		/// </summary>
		public static bool isDebugBuild => true;
		/// <summary>Host setting: PROGRAM_LOG=0 keeps the console quiet (messages still reach Application.logMessageReceived).</summary>
		static bool Quiet => Environment.GetEnvironmentVariable("PROGRAM_LOG") == "0";
		static void Write(LogType type, object message)
		{
			string text = message?.ToString() ?? "Null";
			if (!Quiet) Console.WriteLine((type == LogType.Log ? "" : type + ": ") + text);
			// Only an exception gets a stack trace here, and other types get an empty one whatever
			// SetStackTraceLogType holds; Unity passes a trace for each log type as that setting
			// chooses.
			Application.RaiseLog(text, type == LogType.Exception ? (message as Exception)?.StackTrace ?? "" : "", type);
		}
		public static void Log(object message) => Write(LogType.Log, message);
		/// <summary>
		/// Every overload here ignores the context object; in Unity it links the message to that
		/// object in the editor console.
		/// </summary>
		public static void Log(object message, Object context) => Write(LogType.Log, message);
		public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
		public static void LogWarning(object message) => Write(LogType.Warning, message);
		public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
		public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
		public static void LogError(object message) => Write(LogType.Error, message);
		public static void LogError(object message, Object context) => Write(LogType.Error, message);
		public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
		public static void LogException(Exception exception) => Write(LogType.Exception, exception);
		public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception);
		public static void LogAssertion(object message) => Write(LogType.Assert, message);
		public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
		public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true) { }
		public static void Break() { }
		public static void ClearDeveloperConsole() { }
	}

	public static partial class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		public static event LogCallback logMessageReceivedThreaded;
		public static event Action quitting;
		public static event Action<bool> focusChanged;
		public static event Action<string> deepLinkActivated;
		// As in Unity, logMessageReceived hears the main thread only; logMessageReceivedThreaded hears every thread.
		internal static void RaiseLog(string text, string stack, LogType type)
		{
			if (EngineLoop.MainThread == null || System.Threading.Thread.CurrentThread == EngineLoop.MainThread) logMessageReceived?.Invoke(text, stack, type);
			logMessageReceivedThreaded?.Invoke(text, stack, type);
		}

		/// <summary>Host setting: PROGRAM_DATA_PATH names the folder; by default a folder under the user's local data.</summary>
		public static string persistentDataPath
		{
			get
			{
				var p = Environment.GetEnvironmentVariable("PROGRAM_DATA_PATH");
				if (string.IsNullOrEmpty(p)) p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Program");
				Directory.CreateDirectory(p);
				return p;
			}
		}
		public static string temporaryCachePath { get { var p = Path.Combine(Path.GetTempPath(), "Program"); Directory.CreateDirectory(p); return p; } }
		/// <summary>
		/// Here this is the program's own folder; a Unity player on Windows or Linux gives its
		/// _Data folder beside the executable.
		/// </summary>
		public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
		public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
		public static string absoluteURL { get; private set; } = "";
		/// <summary>Host: the system opens the app with a deep link (not a Unity API).</summary>
		public static void OpenDeepLink(string url) { absoluteURL = url; deepLinkActivated?.Invoke(url); }
		/// <summary>
		/// Always LinuxPlayer in this stub, whatever system runs it; Unity reports the platform the
		/// player runs on.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
		public static bool isEditor => false;
		public static bool isPlaying => true;
		public static bool isMobilePlatform => false;
		/// <summary>
		/// Fixed at true here; Unity follows whether the player's window has focus.
		/// </summary>
		public static bool isFocused => true;
		/// <summary>
		/// Always true here; Unity gives true only when the player was started with -batchmode.
		/// </summary>
		public static bool isBatchMode => true;
		public static string version { get; set; } = "1.0";
		public static string productName => "Program";
		public static string companyName => "";
		public static string identifier => "com.program.app";
		public static string unityVersion => "2022.3.0f1";
		public static string buildGUID => "";
		/// <summary>
		/// Always English here; Unity reads the language from the operating system.
		/// </summary>
		public static SystemLanguage systemLanguage => SystemLanguage.English;
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }
		public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
		public static ThreadPriority backgroundLoadingPriority { get; set; }
		public static readonly List<string> OpenedURLs = new List<string>();
		/// <summary>
		/// Nothing is opened: the address is only logged and kept in OpenedURLs; Unity hands it to
		/// the system to open.
		/// </summary>
		public static void OpenURL(string url) { OpenedURLs.Add(url); Debug.Log("OpenURL: " + url); }
		public static void Quit() => Quit(0);
		/// <summary>
		/// The exit code is ignored here; Unity's standalone player ends its process with it.
		/// </summary>
		public static void Quit(int exitCode) { EngineLoop.Quit(); quitting?.Invoke(); }
		static readonly Dictionary<LogType, StackTraceLogType> s_StackTrace = new Dictionary<LogType, StackTraceLogType>();
		public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) { s_StackTrace[logType] = stackTraceType; }
		public static StackTraceLogType GetStackTraceLogType(LogType logType) => s_StackTrace.TryGetValue(logType, out var t) ? t : StackTraceLogType.ScriptOnly;
		// As on a standalone player, where no permission is asked: authorization is always granted.
		public static AsyncOperation RequestUserAuthorization(UserAuthorization mode) => AsyncOperation.Done();
		public static bool HasUserAuthorization(UserAuthorization mode) => true;
		public static bool CanStreamedLevelBeLoaded(string levelName) => SceneManagement.SceneManager.IsRegistered(levelName);
	}
	public enum ThreadPriority { Low, BelowNormal, Normal, High }

	public static partial class PlayerPrefs
	{
		static Dictionary<string, object> s_Values;
		static string s_Path;
		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
		static Dictionary<string, object> Values
		{
			get
			{
				var path = FilePath;
				if (s_Values == null || s_Path != path)
				{
					s_Path = path;
					s_Values = new Dictionary<string, object>();
					if (File.Exists(path))
						foreach (var kv in JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path)) ?? new Dictionary<string, object>())
							s_Values[kv.Key] = kv.Value is long l ? (object)(int)l : kv.Value is double d ? (object)(float)d : kv.Value;
				}
				return s_Values;
			}
		}
		static readonly object s_Lock = new object();
		/// <summary>
		/// Every setter and delete writes the whole file at once here; Unity keeps changes in
		/// memory and writes them on Save or when the player quits.
		/// </summary>
		public static void SetInt(string key, int value) { lock (s_Lock) { Values[key] = value; Save(); } }
		public static void SetFloat(string key, float value) { lock (s_Lock) { Values[key] = value; Save(); } }
		public static void SetString(string key, string value) { lock (s_Lock) { Values[key] = value ?? ""; Save(); } }
		public static int GetInt(string key, int defaultValue = 0) { lock (s_Lock) return Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { lock (s_Lock) return Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { lock (s_Lock) return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
		public static bool HasKey(string key) { lock (s_Lock) return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { lock (s_Lock) { Values.Remove(key); Save(); } }
		public static void DeleteAll() { lock (s_Lock) { Values.Clear(); Save(); } }
		public static void Save() { lock (s_Lock) File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values)); }
	}

	public static partial class JsonUtility
	{
		sealed class UnityContractResolver : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				var chain = new List<Type>();
				for (var t = objectType; t != null && t != typeof(object) && t.Assembly != typeof(Object).Assembly; t = t.BaseType) chain.Insert(0, t);
				var list = new List<MemberInfo>();
				foreach (var t in chain)
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsDefined(typeof(NonSerializedAttribute), true) && !typeof(Object).IsAssignableFrom(f.FieldType) && !f.FieldType.IsSubclassOf(typeof(Delegate)))
							list.Add(f);
				return list;
			}
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				var p = base.CreateProperty(member, memberSerialization);
				p.Readable = p.Writable = true;
				return p;
			}
			protected override JsonObjectContract CreateObjectContract(Type objectType)
			{
				var c = base.CreateObjectContract(objectType);
				if (objectType.GetConstructor(Type.EmptyTypes) == null && !objectType.IsValueType) c.DefaultCreator = () => System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(objectType);
				return c;
			}
		}
		static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
		{
			ContractResolver = new UnityContractResolver(),
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
			MissingMemberHandling = MissingMemberHandling.Ignore,
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			Culture = CultureInfo.InvariantCulture,
		};
		public static string ToJson(object obj) => ToJson(obj, false);
		public static string ToJson(object obj, bool prettyPrint) => obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s_Settings);
		public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			if (typeof(MonoBehaviour).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			if (typeof(ScriptableObject).IsAssignableFrom(type)) { var so = ScriptableObject.CreateInstance(type); FromJsonOverwrite(json, so); return so; }
			// Newtonsoft here reads and writes a top-level array and Dictionary fields; Unity's
			// JsonUtility rejects a top-level array and skips dictionaries.
			return JsonConvert.DeserializeObject(json, type, s_Settings);
		}
		public static void FromJsonOverwrite(string json, object objectToOverwrite) { if (!string.IsNullOrEmpty(json)) JsonConvert.PopulateObject(json, objectToOverwrite, s_Settings); }
	}

	public partial class TextAsset : Object
	{
		readonly byte[] m_Bytes;
		public TextAsset() : this("") { }
		public TextAsset(string text) { m_Bytes = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
		internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
		public string text => System.Text.Encoding.UTF8.GetString(m_Bytes);
		public byte[] bytes => m_Bytes;
		public long dataSize => m_Bytes.Length;
		public override string ToString() => text;
	}

	public static partial class Resources
	{
		/// <summary>The folders searched: the one a host setting names (PROGRAM_RESOURCES), then the Resources copied beside the program.</summary>
		static IEnumerable<string> Roots()
		{
			var setting = Environment.GetEnvironmentVariable("PROGRAM_RESOURCES");
			if (!string.IsNullOrEmpty(setting) && Directory.Exists(setting)) yield return setting;
			var baseDir = Path.Combine(AppContext.BaseDirectory, "Resources");
			if (Directory.Exists(baseDir)) yield return baseDir;
		}
		static string FindFile(string path)
		{
			foreach (var root in Roots())
			{
				var full = Path.Combine(root, path);
				if (File.Exists(full)) return full;
				var dir = Path.GetDirectoryName(full);
				if (Directory.Exists(dir))
				{
					var match = Directory.GetFiles(dir, Path.GetFileName(full) + ".*").FirstOrDefault();
					if (match != null) return match;
				}
			}
			return null;
		}
		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
		public static Object Load(string path, Type type)
		{
			var file = FindFile(path);
			if (typeof(ScriptableObject).IsAssignableFrom(type) && type != typeof(ScriptableObject))
			{
				if (file == null) return null;
				var so = (ScriptableObject)JsonUtility.FromJson(File.ReadAllText(file), type);
				so.name = Path.GetFileNameWithoutExtension(path);
				return so;
			}
			// Any file found for an Object request becomes a TextAsset here, an image or a sound
			// included; Unity returns the asset as its own type.
			if (type == typeof(TextAsset) || (type == typeof(Object) && file != null))
				return file == null ? null : new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(path) };
			// The file is never read for a texture, sprite, material or clip: each comes back
			// blank even when the path names nothing, where Unity returns null.
			if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(2, 2) { name = Path.GetFileName(path) };
			if (type == typeof(Sprite)) return Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));
			if (type == typeof(Material)) return new Material((Shader)null) { name = Path.GetFileName(path) };
			if (type == typeof(AudioClip)) return AudioClip.Create(Path.GetFileName(path), 1, 1, 44100, false);
			return null;
		}
		/// <summary>
		/// Already complete when returned in this stub; Unity's request loads in the background and
		/// completes on a later frame.
		/// </summary>
		public static ResourceRequest LoadAsync<T>(string path) where T : Object => new ResourceRequest(Load<T>(path));
		public static ResourceRequest LoadAsync(string path) => new ResourceRequest(Load(path));
		public static T[] LoadAll<T>(string path) where T : Object
		{
			var list = new List<T>();
			foreach (var root in Roots())
			{
				var dir = Path.Combine(root, path);
				if (!Directory.Exists(dir)) continue;
				foreach (var f in Directory.GetFiles(dir))
				{
					var rel = Path.GetRelativePath(root, f);
					rel = Path.Combine(Path.GetDirectoryName(rel) ?? "", Path.GetFileNameWithoutExtension(rel));
					if (Load(rel, typeof(T)) is T t) list.Add(t);
				}
			}
			return list.ToArray();
		}
		public static Object[] LoadAll(string path) => LoadAll<Object>(path);
		public static void UnloadAsset(Object assetToUnload) { }
		public static AsyncOperation UnloadUnusedAssets() => AsyncOperation.Done();
	}

	public class ResourceRequest : AsyncOperation
	{
		public Object asset { get; }
		internal ResourceRequest(Object a) { asset = a; Complete(); }
	}

	public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Unknown = 0 }
	public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }
	public struct Resolution { public int width, height; public int refreshRate; public override string ToString() => $"{width} x {height} @ {refreshRate}Hz"; }

	public static partial class Screen
	{
		/// <summary>
		/// The size is fixed at 2048 by 1536 until SetResolution or an internal setter changes it;
		/// Unity reports the real size of the window or display.
		/// </summary>
		public static int width { get; internal set; } = 2048;
		public static int height { get; internal set; } = 1536;
		public static float dpi => 264f;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static bool autorotateToPortrait { get; set; } = true;
		public static bool autorotateToPortraitUpsideDown { get; set; } = true;
		public static bool autorotateToLandscapeLeft { get; set; } = true;
		public static bool autorotateToLandscapeRight { get; set; } = true;
		public static bool fullScreen { get; set; }
		public static FullScreenMode fullScreenMode { get; set; }
		public static int sleepTimeout { get; set; }
		public static Rect safeArea => new Rect(0, 0, width, height);
		public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
		public static Resolution[] resolutions => new[] { currentResolution };
		public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; fullScreen = fullscreen; }
		public static void SetResolution(int w, int h, FullScreenMode mode) { width = w; height = h; fullScreenMode = mode; }
		public static void SetResolution(int w, int h, bool fullscreen, int preferredRefreshRate) => SetResolution(w, h, fullscreen);
	}
	public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

	public static partial class SystemInfo
	{
		public static string deviceUniqueIdentifier => Environment.MachineName + "-" + Environment.UserName;
		public static string deviceModel => "PC";
		public static string deviceName => Environment.MachineName;
		public static DeviceType deviceType => DeviceType.Desktop;
		public static string operatingSystem => Environment.OSVersion.ToString();
		public static int systemMemorySize => 24576;
		public static int processorCount => Environment.ProcessorCount;
		public static string graphicsDeviceName => "None";
		public static int graphicsMemorySize => 0;
		public static bool supportsGyroscope => false;
		public static bool supportsAccelerometer => false;
		/// <summary>
		/// Always 1 here; Unity gives -1 where the device has no battery or its level is unknown.
		/// </summary>
		public static float batteryLevel => 1f;
		public static int graphicsShaderLevel => 0;
	}

	public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true)] public sealed class SerializeReference : Attribute { }
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)] public class PropertyAttribute : Attribute { }
	public sealed class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
	public sealed class TooltipAttribute : PropertyAttribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
	public sealed class SpaceAttribute : PropertyAttribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
	public sealed class RangeAttribute : PropertyAttribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
	public sealed class MinAttribute : PropertyAttribute { public MinAttribute(float min) { } }
	public sealed class TextAreaAttribute : PropertyAttribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
	public sealed class MultilineAttribute : PropertyAttribute { public MultilineAttribute() { } public MultilineAttribute(int lines) { } }
	public sealed class ColorUsageAttribute : PropertyAttribute { public ColorUsageAttribute(bool showAlpha) { } public ColorUsageAttribute(bool showAlpha, bool hdr) { } }
	public sealed class DelayedAttribute : PropertyAttribute { }
	[AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		internal readonly Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
	}
	[AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } public AddComponentMenu(string menuName, int order) { } }
	[AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } public int order { get; set; } }
	[AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteAlways : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class DefaultExecutionOrder : Attribute { public DefaultExecutionOrder(int order) { } }
	[AttributeUsage(AttributeTargets.Class)] public sealed class SelectionBaseAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class HelpURLAttribute : Attribute { public HelpURLAttribute(string url) { } }
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } public ContextMenu(string itemName, bool isValidateFunction) { } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class ContextMenuItemAttribute : PropertyAttribute { public ContextMenuItemAttribute(string name, string function) { } }
	[AttributeUsage(AttributeTargets.Method)] public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute { public RuntimeInitializeOnLoadMethodAttribute() { } public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { } }
	public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad, AfterAssembliesLoaded, BeforeSplashScreen, SubsystemRegistration }
	public sealed class UnityException : Exception { public UnityException() { } public UnityException(string message) : base(message) { } }
}

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public sealed class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { oldName_ = oldName; } readonly string oldName_; public string oldName => oldName_; }
}

namespace UnityEngine.Scripting
{
	[AttributeUsage(AttributeTargets.All)] public sealed class PreserveAttribute : Attribute { }
}
