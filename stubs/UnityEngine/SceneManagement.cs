// Stand-in for the Unity engine's scene manager. The host (start/ or a test) registers what each scene holds with
// SceneManager.RegisterScene (not a Unity API); LoadScene runs it, as loading a built scene would.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }
	public enum UnloadSceneOptions { None, UnloadAllEmbeddedSceneObjects }

	public struct Scene : IEquatable<Scene>
	{
		internal int m_Handle;
		internal Scene(int handle) { m_Handle = handle; }
		public int handle => m_Handle;
		public string name => SceneManager.NameOf(m_Handle);
		/// <summary>
		/// The path here is always made from a fixed Assets/Scenes folder and the scene name,
		/// unlike Unity, which gives the scene asset's real path.
		/// </summary>
		public string path => "Assets/Scenes/" + name + ".unity";
		public int buildIndex => SceneManager.BuildIndexOf(name);
		public bool isLoaded => SceneManager.IsLoaded(m_Handle);
		public bool IsValid() => m_Handle != 0;
		public int rootCount => GetRootGameObjects().Length;
		public GameObject[] GetRootGameObjects() { int h = m_Handle; return GameObject.s_All.Where(g => !g.m_Destroyed && g.transform.parent == null && g.scene.m_Handle == h).ToArray(); }
		public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
		public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
		public bool Equals(Scene o) => m_Handle == o.m_Handle;
		public override bool Equals(object o) => o is Scene s && Equals(s);
		public override int GetHashCode() => m_Handle;
	}

	public static class SceneManager
	{
		static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
		static readonly List<string> s_BuildOrder = new List<string>();
		static readonly Dictionary<int, string> s_Names = new Dictionary<int, string>();
		static readonly List<int> s_Loaded = new List<int>();
		static readonly List<AsyncOperation> s_Pending = new List<AsyncOperation>();
		static int s_NextHandle = 2, s_Active, s_Building;
		internal static readonly Scene DontDestroyOnLoadScene = new Scene(1);

		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static event Action<Scene> sceneUnloaded;
		public static event Action<Scene, Scene> activeSceneChanged;

		/// <summary>Host: registers the objects a scene holds (in build order).</summary>
		public static void RegisterScene(string name, Action build)
		{
			s_Builders[name] = build;
			if (!s_BuildOrder.Contains(name)) s_BuildOrder.Add(name);
		}
		internal static bool IsRegistered(string name) => s_Builders.ContainsKey(name);
		internal static string NameOf(int handle) => handle == 1 ? "DontDestroyOnLoad" : s_Names.TryGetValue(handle, out var n) ? n : "";
		internal static int BuildIndexOf(string name) => s_BuildOrder.IndexOf(name);
		internal static bool IsLoaded(int handle) => handle == 1 || s_Loaded.Contains(handle);
		internal static Scene SceneForNewObjects
		{
			get
			{
				if (s_Building != 0) return new Scene(s_Building);
				// Unlike Unity, reading the active scene here can itself create and load a scene
				// named Main Scene when none is loaded.
				if (s_Active == 0) { s_Active = NewScene("Main Scene"); }
				return new Scene(s_Active);
			}
		}
		static int NewScene(string name) { int h = s_NextHandle++; s_Names[h] = name; s_Loaded.Add(h); return h; }

		public static int sceneCount => s_Loaded.Count;
		public static int sceneCountInBuildSettings => s_BuildOrder.Count;
		public static Scene GetActiveScene() => SceneForNewObjects;
		public static bool SetActiveScene(Scene scene) { if (!scene.isLoaded) return false; var old = new Scene(s_Active); s_Active = scene.m_Handle; activeSceneChanged?.Invoke(old, scene); return true; }
		public static Scene GetSceneAt(int index) => new Scene(s_Loaded[index]);
		public static Scene GetSceneByName(string name) { foreach (var h in s_Loaded) if (s_Names[h] == name) return new Scene(h); return default; }
		public static Scene GetSceneByBuildIndex(int index) => index >= 0 && index < s_BuildOrder.Count ? GetSceneByName(s_BuildOrder[index]) : default;

		public static void LoadScene(int sceneBuildIndex) => LoadScene(s_BuildOrder[sceneBuildIndex], LoadSceneMode.Single);
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadScene(s_BuildOrder[sceneBuildIndex], mode);
		public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			if (!s_Builders.ContainsKey(sceneName)) { Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings."); return; }
			// As in Unity, a synchronous load completes in the next frame.
			var op = new AsyncOperation { m_Run = () => DoLoad(sceneName, mode) };
			s_Pending.Add(op);
		}
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(s_BuildOrder[sceneBuildIndex], mode);
		public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			if (!s_Builders.ContainsKey(sceneName)) { Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings."); return null; }
			var op = new AsyncOperation { m_Run = () => DoLoad(sceneName, mode) };
			s_Pending.Add(op);
			return op;
		}
		public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
		public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));
		/// <summary>
		/// The options argument is ignored in this stub, unlike Unity, where
		/// UnloadAllEmbeddedSceneObjects also unloads assets loaded from the scene file.
		/// </summary>
		public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options = UnloadSceneOptions.None)
		{
			// This stub lets the last loaded scene be unloaded, which Unity refuses.
			if (!scene.IsValid() || !scene.isLoaded) return null;
			var op = new AsyncOperation { m_Run = () => DoUnload(scene) };
			s_Pending.Add(op);
			return op;
		}
		[Obsolete] public static bool UnloadScene(string sceneName) { var s = GetSceneByName(sceneName); if (!s.IsValid()) return false; DoUnload(s); return true; }

		internal static void RunPendingOperations()
		{
			while (s_Pending.Count > 0)
			{
				var op = s_Pending[0];
				if (!op.allowSceneActivation) return;
				s_Pending.RemoveAt(0);
				op.Complete();
			}
		}

		static void DoLoad(string name, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
				foreach (var h in s_Loaded.ToArray()) DoUnload(new Scene(h));
			int handle = NewScene(name);
			if (mode == LoadSceneMode.Single || s_Active == 0) s_Active = handle;
			int prev = s_Building;
			s_Building = handle;
			try { s_Builders[name](); }
			finally { s_Building = prev; }
			Time.LevelLoaded();
			sceneLoaded?.Invoke(new Scene(handle), mode);
		}

		static void DoUnload(Scene scene)
		{
			foreach (var go in scene.GetRootGameObjects()) go.DestroyNow();
			s_Loaded.Remove(scene.m_Handle);
			if (s_Active == scene.m_Handle) s_Active = s_Loaded.Count > 0 ? s_Loaded[0] : 0;
			sceneUnloaded?.Invoke(scene);
		}

		internal static void ResetScenes() { s_Loaded.Clear(); s_Names.Clear(); s_Pending.Clear(); s_Active = 0; s_Building = 0; }
	}
}
