// Stand-in for the Unity engine's object model: Object, GameObject, Component, Transform, Behaviour, MonoBehaviour, ScriptableObject.
// Plain: it renders nothing. The lifecycle (Awake/OnEnable/Start/Update/LateUpdate/OnDisable/OnDestroy), coroutines and Invoke run from EngineLoop.Step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	[Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
	public enum FindObjectsInactive { Exclude, Include }
	public enum FindObjectsSortMode { None, InstanceID }
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
	public enum Space { World, Self }

	public partial class Object
	{
		static int s_NextId = 1;
		readonly int m_InstanceID = System.Threading.Interlocked.Increment(ref s_NextId);
		internal bool m_Destroyed;
		string m_Name;
		/// <summary>
		/// A destroyed object's name can still be read here, whereas Unity throws
		/// MissingReferenceException when a destroyed object's members are used.
		/// </summary>
		public virtual string name { get => m_Name ?? ""; set => m_Name = value; }
		public HideFlags hideFlags { get; set; }
		public int GetInstanceID() => m_InstanceID;
		public override int GetHashCode() => m_InstanceID;
		public override bool Equals(object other) => other is Object o ? this == o : other == null && m_Destroyed;
		public override string ToString() => $"{name} ({GetType().FullName})";

		static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsNull(o);

		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			EngineLoop.ScheduleDestroy(obj, t);
		}
		public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
		/// <summary>
		/// allowDestroyingAssets is ignored here, so assets are destroyed too, where Unity refuses
		/// with an error unless it is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (IsNull(obj)) return;
			obj.DestroyNow();
		}
		internal virtual void DestroyNow() { m_Destroyed = true; }
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go == null) return;
			go.transform.root.gameObject.MoveToScene(SceneManager.DontDestroyOnLoadScene);
		}

		public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);
		public static Object Instantiate(Object original) => Clone(original, null, false, null);
		public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, null);
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Clone(original, parent, instantiateInWorldSpace, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, false, (position, rotation));
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Clone(original, parent, false, (position, rotation));

		static Object Clone(Object original, Transform parent, bool worldStays, (Vector3 pos, Quaternion rot)? placement)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			if (original is ScriptableObject so)
			{
				var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
				ObjectCloner.CopyFields(so, copy, new Dictionary<Object, Object>());
				copy.name = so.name + "(Clone)";
				return copy;
			}
			if (original is GameObject || original is Component)
			{
				GameObject srcGo = original as GameObject ?? ((Component)original).gameObject;
				var map = new Dictionary<Object, Object>();
				var clone = ObjectCloner.CloneTree(srcGo, map);
				clone.name = srcGo.name + "(Clone)";
				var t = clone.transform;
				if (parent != null) t.SetParent(parent, worldStays);
				if (placement.HasValue) { t.position = placement.Value.pos; t.rotation = placement.Value.rot; }
				ObjectCloner.FillFields(map);
				clone.ActivateTree(true);
				return original is GameObject ? clone : map[original];
			}
			var o = (Object)Activator.CreateInstance(original.GetType(), true);
			ObjectCloner.CopyFields(original, o, new Dictionary<Object, Object>());
			o.name = original.name;
			return o;
		}

		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T), false);
		public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindObjectOfType(typeof(T), includeInactive);
		public static T FindFirstObjectByType<T>() where T : Object => (T)FindObjectOfType(typeof(T), false);
		public static T FindAnyObjectByType<T>() where T : Object => (T)FindObjectOfType(typeof(T), false);
		public static T FindFirstObjectByType<T>(FindObjectsInactive inactive) where T : Object => (T)FindObjectOfType(typeof(T), inactive == FindObjectsInactive.Include);
		public static T FindAnyObjectByType<T>(FindObjectsInactive inactive) where T : Object => (T)FindObjectOfType(typeof(T), inactive == FindObjectsInactive.Include);
		public static Object FindObjectOfType(Type type) => FindObjectOfType(type, false);
		public static Object FindObjectOfType(Type type, bool includeInactive) => FindObjectsOfType(type, includeInactive).FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T), false).Cast<T>().ToArray();
		public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => FindObjectsOfType(typeof(T), includeInactive).Cast<T>().ToArray();
		/// <summary>
		/// In both overloads sortMode is ignored, so results keep the order of the object lists,
		/// not the ascending instance IDs that Unity gives for FindObjectsSortMode.InstanceID.
		/// </summary>
		public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsOfType(typeof(T), false).Cast<T>().ToArray();
		public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode) where T : Object => FindObjectsOfType(typeof(T), inactive == FindObjectsInactive.Include).Cast<T>().ToArray();
		public static Object[] FindObjectsOfType(Type type) => FindObjectsOfType(type, false);
		public static Object[] FindObjectsOfType(Type type, bool includeInactive)
		{
			var result = new List<Object>();
			foreach (var go in GameObject.s_All.ToArray())
			{
				if (go.m_Destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
				if (type.IsInstanceOfType(go)) result.Add(go);
				foreach (var c in go.m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) result.Add(c);
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type))
				foreach (var so in ScriptableObject.s_Live.ToArray()) if (!so.m_Destroyed && type.IsInstanceOfType(so)) result.Add(so);
			// As in Unity, the array is of the type asked for (FindObjectsOfType(typeof(GameObject)) as GameObject[]).
			if (!typeof(Object).IsAssignableFrom(type)) return result.ToArray();
			var typed = (Object[])Array.CreateInstance(type, result.Count);
			result.CopyTo(typed);
			return typed;
		}
	}

	public partial class GameObject : Object
	{
		internal static readonly List<GameObject> s_All = new List<GameObject>();
		internal readonly List<Component> m_Components = new List<Component>();
		bool m_ActiveSelf = true;
		Scene m_Scene;
		/// <summary>
		/// Any tag is accepted here, and the tag searches below simply match nothing for an unknown
		/// one, whereas Unity throws a UnityException for a tag missing from the project's tag
		/// list.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// Any number is kept here, though Unity only takes layers 0 to 31 and logs an error
		/// otherwise.
		/// </summary>
		public int layer { get; set; }
		public bool isStatic { get; set; }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, null) { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			m_Scene = SceneManager.SceneForNewObjects;
			s_All.Add(this);
			AddComponentInternal(typeof(Transform), false);
			if (components != null) foreach (var t in components) AddComponent(t);
		}

		public GameObject gameObject => this;
		public Transform transform => m_Components.Count > 0 ? (Transform)m_Components[0] : null;
		public Scene scene => m_Scene;
		public bool activeSelf => m_ActiveSelf;
		public bool activeInHierarchy => !m_Destroyed && m_ActiveSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		public bool active { get => activeInHierarchy; set => SetActive(value); }
		internal bool m_AssetHolder;
		// Component lookups find a prefab asset's objects, as on Unity's assets, though their holder keeps them from waking.
		bool LookupActive => !m_Destroyed && m_ActiveSelf && (transform.parent == null || transform.parent.gameObject.m_AssetHolder || transform.parent.gameObject.LookupActive);

		internal void MoveToScene(Scene s) { foreach (var t in transform.SelfAndDescendants()) t.gameObject.m_Scene = s; }

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value || m_Destroyed) return;
			bool was = activeInHierarchy;
			m_ActiveSelf = value;
			bool now = activeInHierarchy;
			if (was != now) ActivateTree(now);
		}

		internal void ActivateTree(bool active)
		{
			var objects = transform.SelfAndDescendants().Select(t => t.gameObject).ToList();
			if (active)
			{
				foreach (var go in objects)
				{
					if (!go.activeInHierarchy) continue;
					foreach (var c in go.m_Components.ToArray()) if (c is MonoBehaviour mb && !mb.m_Destroyed) mb.DoAwake();
					foreach (var c in go.m_Components.ToArray()) if (c is Behaviour b && !b.m_Destroyed && b.enabled) b.DoEnable();
				}
			}
			else
			{
				foreach (var go in objects)
					foreach (var c in go.m_Components.ToArray()) if (c is Behaviour b && b.m_IsEnabledLive) b.DoDisable(true);
			}
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type componentType) => AddComponentInternal(componentType, true);

		Component AddComponentInternal(Type type, bool lifecycle)
		{
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (req != null && !req.IsAbstract && GetComponent(req) == null) AddComponent(req);
			if (type == typeof(RectTransform) && transform != null && !(transform is RectTransform))
			{
				var old = transform;
				var rt = new RectTransform();
				rt.Attach(this);
				old.ReplaceWith(rt);
				m_Components[0] = rt;
				old.m_Destroyed = true;
				return rt;
			}
			if ((type == typeof(Transform) || type == typeof(RectTransform)) && transform != null) return transform;
			Component c;
			Component.s_Constructing = this;
			try { c = (Component)Activator.CreateInstance(type, true); }
			catch (TargetInvocationException e) { throw e.InnerException ?? e; }
			finally { Component.s_Constructing = null; }
			c.Attach(this);
			m_Components.Add(c);
			if (lifecycle && activeInHierarchy)
			{
				if (c is MonoBehaviour mb) mb.DoAwake();
				if (c is Behaviour b && !b.m_Destroyed && b.enabled) b.DoEnable();
			}
			return c;
		}
		internal void AddClonedComponent(Component c) { c.Attach(this); m_Components.Add(c); }

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type type) => m_Components.FirstOrDefault(c => !c.m_Destroyed && type.IsInstanceOfType(c));
		public Component GetComponent(string type) => m_Components.FirstOrDefault(c => !c.m_Destroyed && c.GetType().Name == type);
		public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null && !(component is Object o && o == null); }
		public T[] GetComponents<T>() => m_Components.Where(c => !c.m_Destroyed && c is T).Cast<T>().ToArray();
		public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
		public Component[] GetComponents(Type type) => m_Components.Where(c => !c.m_Destroyed && type.IsInstanceOfType(c)).ToArray();
		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		public Component GetComponentInChildren(Type type, bool includeInactive = false) => GetComponentsInChildren(type, includeInactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			var list = new List<Component>();
			foreach (var t in transform.SelfAndDescendants())
			{
				if (!includeInactive && !t.gameObject.LookupActive) continue;
				list.AddRange(t.gameObject.GetComponents(type));
			}
			return list.ToArray();
		}
		public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
		public T GetComponentInParent<T>(bool includeInactive) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();
		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			for (var t = transform; t != null; t = t.parent)
				if (includeInactive || t.gameObject.LookupActive) list.AddRange(t.gameObject.GetComponents<T>());
			return list.ToArray();
		}
		public bool CompareTag(string t) => tag == t;

		public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool found = false;
			foreach (var c in m_Components.ToArray())
			{
				if (!(c is MonoBehaviour mb) || mb.m_Destroyed) continue;
				var m = Lifecycle.FindMethod(mb.GetType(), methodName, value);
				if (m == null) continue;
				found = true;
				m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { value });
			}
			if (!found && options == SendMessageOptions.RequireReceiver) Debug.LogError($"SendMessage {methodName} has no receiver!");
		}
		/// <summary>
		/// options is ignored here and every object is sent DontRequireReceiver, so no error is
		/// logged when nothing in the tree has the method, as Unity does for RequireReceiver.
		/// </summary>
		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			foreach (var t in transform.SelfAndDescendants().ToList()) t.gameObject.SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
		}

		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			if (name.Contains("/"))
			{
				var parts = name.Trim('/').Split('/');
				foreach (var root in s_All.Where(g => !g.m_Destroyed && g.transform.parent == null && g.name == parts[0] && g.activeInHierarchy))
				{
					var t = parts.Length == 1 ? root.transform : root.transform.Find(string.Join("/", parts.Skip(1)));
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			return s_All.FirstOrDefault(g => !g.m_Destroyed && g.name == name && g.activeInHierarchy);
		}
		public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
		public static GameObject FindGameObjectWithTag(string tag) => s_All.FirstOrDefault(g => !g.m_Destroyed && g.tag == tag && g.activeInHierarchy);
		public static GameObject[] FindGameObjectsWithTag(string tag) => s_All.Where(g => !g.m_Destroyed && g.tag == tag && g.activeInHierarchy).ToArray();
		/// <summary>
		/// The mesh is empty and no collider is added, while Unity's primitive has the shape's mesh
		/// and a collider.
		/// </summary>
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			var go = new GameObject(type.ToString());
			go.AddComponent<MeshFilter>().mesh = new Mesh();
			go.AddComponent<MeshRenderer>();
			return go;
		}

		internal override void DestroyNow()
		{
			if (m_Destroyed) return;
			bool wasActive = activeInHierarchy;
			var tree = transform.SelfAndDescendants().Select(t => t.gameObject).ToList();
			if (wasActive)
				foreach (var go in tree)
					foreach (var c in go.m_Components.ToArray()) if (c is Behaviour b && b.m_IsEnabledLive) b.DoDisable(true);
			foreach (var go in tree)
				foreach (var c in go.m_Components.ToArray()) if (c is MonoBehaviour mb && mb.m_Awoken) mb.DoDestroy();
			// Marked first, so that leaving an inactive parent wakes nothing.
			foreach (var go in tree)
				foreach (var c in go.m_Components) c.m_Destroyed = true;
			transform.SetParent(null, true);
			foreach (var go in tree)
			{
				go.m_Destroyed = true;
				s_All.Remove(go);
			}
		}
	}

	public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

	public partial class Component : Object
	{
		[ThreadStatic] internal static GameObject s_Constructing;
		GameObject m_GameObject;
		protected Component() { m_GameObject = s_Constructing; }
		internal void Attach(GameObject go) { m_GameObject = go; }
		public GameObject gameObject => m_GameObject;
		public Transform transform => m_GameObject?.transform;
		public override string name { get => m_GameObject?.name ?? base.name; set { if (m_GameObject != null) m_GameObject.name = value; else base.name = value; } }
		public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }
		public bool CompareTag(string t) => m_GameObject.CompareTag(t);
		public T GetComponent<T>() => m_GameObject.GetComponent<T>();
		public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
		public Component GetComponent(string type) => m_GameObject.GetComponent(type);
		public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);
		public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
		public void GetComponents<T>(List<T> results) => m_GameObject.GetComponents(results);
		public Component[] GetComponents(Type type) => m_GameObject.GetComponents(type);
		public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
		public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
		public Component GetComponentInChildren(Type type, bool includeInactive = false) => m_GameObject.GetComponentInChildren(type, includeInactive);
		public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => m_GameObject.GetComponentsInChildren(includeInactive, results);
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => m_GameObject.GetComponentsInChildren(type, includeInactive);
		public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
		public T GetComponentInParent<T>(bool includeInactive) => m_GameObject.GetComponentInParent<T>(includeInactive);
		public T[] GetComponentsInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentsInParent<T>(includeInactive);
		public void SendMessage(string methodName) => m_GameObject.SendMessage(methodName);
		public void SendMessage(string methodName, object value) => m_GameObject.SendMessage(methodName, value);
		public void SendMessage(string methodName, object value, SendMessageOptions options) => m_GameObject.SendMessage(methodName, value, options);
		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => m_GameObject.BroadcastMessage(methodName, parameter, options);

		internal override void DestroyNow()
		{
			if (m_Destroyed) return;
			// A Transform takes its whole GameObject with it here, where Unity refuses to destroy
			// a Transform and logs an error.
			if (this is Transform) { m_GameObject?.DestroyNow(); return; }
			if (this is Behaviour b && b.m_IsEnabledLive) b.DoDisable(true);
			if (this is MonoBehaviour mb && mb.m_Awoken) mb.DoDestroy();
			m_Destroyed = true;
			m_GameObject?.m_Components.Remove(this);
		}
	}

	public partial class Behaviour : Component
	{
		bool m_Enabled = true;
		internal bool m_IsEnabledLive;
		public bool enabled
		{
			get => m_Enabled;
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				if (m_Destroyed || gameObject == null || !gameObject.activeInHierarchy) return;
				if (value) { if (this is MonoBehaviour mb) mb.DoAwake(); DoEnable(); }
				else DoDisable(false);
			}
		}
		public bool isActiveAndEnabled => m_IsEnabledLive && !m_Destroyed;
		internal virtual void DoEnable() { if (m_IsEnabledLive) return; m_IsEnabledLive = true; }
		internal virtual void DoDisable(bool deactivating) { m_IsEnabledLive = false; }
	}

	public partial class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken, m_Started;
		public bool useGUILayout { get; set; } = true;
		public static void print(object message) => Debug.Log(message);

		internal void DoAwake()
		{
			if (m_Awoken || m_Destroyed) return;
			m_Awoken = true;
			Lifecycle.Call(this, "Awake");
		}
		internal override void DoEnable()
		{
			if (m_IsEnabledLive || m_Destroyed) return;
			base.DoEnable();
			Lifecycle.Call(this, "OnEnable");
			if (!m_Started) EngineLoop.QueueStart(this);
			EngineLoop.Register(this);
		}
		internal override void DoDisable(bool deactivating)
		{
			if (!m_IsEnabledLive) return;
			base.DoDisable(deactivating);
			EngineLoop.Unregister(this);
			Lifecycle.Call(this, "OnDisable");
			if (deactivating) EngineLoop.StopCoroutines(this);
		}
		internal void DoDestroy()
		{
			EngineLoop.StopCoroutines(this);
			EngineLoop.CancelInvokes(this, null);
			Lifecycle.Call(this, "OnDestroy");
		}
		internal void DoStart()
		{
			if (m_Started || m_Destroyed) return;
			m_Started = true;
			var result = Lifecycle.Call(this, "Start");
			if (result is IEnumerator routine) StartCoroutine(routine);
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!gameObject.activeInHierarchy) { Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!"); return null; }
			return EngineLoop.StartCoroutine(this, routine);
		}
		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
		public Coroutine StartCoroutine(string methodName, object value)
		{
			// A name the type lacks leaves m null and throws NullReferenceException here, whereas
			// Unity logs an error and starts nothing.
			var m = Lifecycle.FindMethod(GetType(), methodName, value);
			var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
			var c = StartCoroutine(routine);
			if (c != null) c.m_MethodName = methodName;
			return c;
		}
		public void StopCoroutine(Coroutine routine) { if (routine != null) EngineLoop.StopCoroutine(this, routine); }
		public void StopCoroutine(IEnumerator routine) { if (routine != null) EngineLoop.StopCoroutine(this, routine); }
		public void StopCoroutine(string methodName) => EngineLoop.StopCoroutine(this, methodName);
		public void StopAllCoroutines() => EngineLoop.StopCoroutines(this);

		public void Invoke(string methodName, float time) => EngineLoop.AddInvoke(this, methodName, time, -1f);
		public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineLoop.AddInvoke(this, methodName, time, repeatRate);
		public void CancelInvoke() => EngineLoop.CancelInvokes(this, null);
		public void CancelInvoke(string methodName) => EngineLoop.CancelInvokes(this, methodName);
		public bool IsInvoking() => EngineLoop.IsInvoking(this, null);
		public bool IsInvoking(string methodName) => EngineLoop.IsInvoking(this, methodName);
	}

	public partial class ScriptableObject : Object
	{
		internal static readonly List<ScriptableObject> s_Live = new List<ScriptableObject>();
		/// <summary>
		/// new works here without the warning Unity logs that a ScriptableObject must be made with
		/// CreateInstance.
		/// </summary>
		public ScriptableObject() { lock (s_Live) s_Live.Add(this); }
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			Lifecycle.Call(so, "Awake");
			Lifecycle.Call(so, "OnEnable");
			return so;
		}
		/// <summary>
		/// An unknown class name throws InvalidOperationException from First here, where Unity logs
		/// a message and returns null.
		/// </summary>
		public static ScriptableObject CreateInstance(string className) => CreateInstance(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).First(t => t != null));
		internal override void DestroyNow() { Lifecycle.Call(this, "OnDisable"); Lifecycle.Call(this, "OnDestroy"); base.DestroyNow(); lock (s_Live) s_Live.Remove(this); }
	}

	static class Lifecycle
	{
		static readonly Dictionary<(Type, string), MethodInfo> s_Cache = new Dictionary<(Type, string), MethodInfo>();
		internal static MethodInfo Find(Type type, string name)
		{
			lock (s_Cache)
			{
				if (s_Cache.TryGetValue((type, name), out var m)) return m;
				for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
				{
					m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
					if (m != null) break;
				}
				s_Cache[(type, name)] = m;
				return m;
			}
		}
		internal static MethodInfo FindMethod(Type type, string name, object arg)
		{
			for (var t = type; t != null; t = t.BaseType)
				foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name) continue;
					var ps = m.GetParameters();
					if (ps.Length == 0 || (ps.Length == 1 && (arg == null || ps[0].ParameterType.IsInstanceOfType(arg)))) return m;
				}
			return null;
		}
		internal static object Call(Object o, string name, params object[] args)
		{
			var m = args.Length == 0 ? Find(o.GetType(), name) : FindMethod(o.GetType(), name, args[0]);
			if (m == null) return null;
			try { return m.Invoke(o, m.GetParameters().Length == 0 ? null : args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, o); return null; }
		}
	}

	static class ObjectCloner
	{
		static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
		static readonly List<(Object src, Object dst)> s_Pending = new List<(Object, Object)>();

		static FieldInfo[] Fields(Type type)
		{
			lock (s_Fields)
			{
				if (s_Fields.TryGetValue(type, out var f)) return f;
				var list = new List<FieldInfo>();
				// The engine's own bookkeeping lives in these base classes and is not copied.
				for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Transform) && t != typeof(ScriptableObject) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
					list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
				return s_Fields[type] = list.ToArray();
			}
		}

		static IEnumerable<FieldInfo> AllFields(Type type)
		{
			for (var t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) yield return f;
		}

		// The stand-in's own components and classes hold in their fields what the engine keeps for them.
		static bool Engine(FieldInfo f) => f.DeclaringType.Assembly == typeof(Object).Assembly;

		// What Unity serializes of a script: public or [SerializeField] fields, not [NonSerialized] or readonly, of a serializable type.
		static bool Serialized(FieldInfo f) => (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsDefined(typeof(NonSerializedAttribute), true) && !f.IsInitOnly && SerializableType(f.FieldType, false);

		static bool SerializableType(Type t, bool inCollection)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return !inCollection && t.GetArrayRank() == 1 && SerializableType(t.GetElementType(), true);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return !inCollection && SerializableType(t.GetGenericArguments()[0], true);
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.IsPointer || (t.Namespace ?? "").StartsWith("System")) return false;
			return (t.IsValueType && t.Assembly == typeof(Object).Assembly) || t.IsDefined(typeof(SerializableAttribute), false);
		}

		internal static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			var scene = SceneManager.SceneForNewObjects;
			var dst = new GameObject(src.name);
			dst.SetActiveSilently(src.activeSelf);
			dst.tag = src.tag; dst.layer = src.layer;
			if (src.transform is RectTransform) dst.AddComponent<RectTransform>();
			src.transform.CopyTo(dst.transform);
			map[src] = dst; map[src.transform] = dst.transform;
			foreach (var c in src.m_Components)
			{
				if (c is Transform || c.m_Destroyed) continue;
				Component.s_Constructing = dst;
				Component copy;
				try { copy = (Component)Activator.CreateInstance(c.GetType(), true); }
				finally { Component.s_Constructing = null; }
				dst.AddClonedComponent(copy);
				if (c is Behaviour b) ((Behaviour)copy).SetEnabledSilently(b.enabled);
				map[c] = copy;
				s_Pending.Add((c, copy));
			}
			foreach (Transform child in src.transform)
			{
				var cc = CloneTree(child.gameObject, map);
				cc.transform.SetParent(dst.transform, false);
			}
			return dst;
		}

		internal static void FillFields(Dictionary<Object, Object> map)
		{
			var pending = s_Pending.ToArray();
			s_Pending.Clear();
			foreach (var (src, dst) in pending) CopyFields(src, dst, map);
		}

		// As Unity's Instantiate: the copy was constructed (its field initializers ran), then gets the original's serialized fields.
		internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
		{
			foreach (var f in Fields(src.GetType()))
				if (!Engine(f)) { if (Serialized(f)) f.SetValue(dst, Copy(f.GetValue(src), f.FieldType, map, 0)); }
				// Collections Unity never serializes (dictionaries, sets, queues) keep the copy's own, from its initializer.
				else if (!(f.GetValue(src) is IEnumerable e) || e is Object || e is string || e is IList) f.SetValue(dst, Remap(f.GetValue(src), map));
		}

		// A serialized value as Unity's serialization copies it: by its field's type, references inside the copied tree pointing
		// at the copies, null strings, lists and classes made empty, classes to a depth of 10; an event without its code-added listeners.
		static object Copy(object v, Type type, Dictionary<Object, Object> map, int depth)
		{
			if (typeof(Object).IsAssignableFrom(type)) return v is Object o && map.TryGetValue(o, out var m) ? m : v;
			if (type.IsPrimitive || type.IsEnum || (type.IsValueType && type.Assembly == typeof(Object).Assembly)) return v;
			if (type == typeof(string)) return v ?? "";
			if (type.IsArray)
			{
				var arr = v as Array;
				var copy = Array.CreateInstance(type.GetElementType(), arr?.Length ?? 0);
				for (int i = 0; i < copy.Length; i++) copy.SetValue(Copy(arr.GetValue(i), type.GetElementType(), map, depth), i);
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(type);
				if (v != null) foreach (var item in (IList)v) list.Add(Copy(item, type.GetGenericArguments()[0], map, depth));
				return list;
			}
			if (depth >= 10) return null;
			var made = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
			if (made is Events.UnityEventBase || v == null) return made;
			foreach (var f in AllFields(type))
				if (Engine(f)) f.SetValue(made, Remap(f.GetValue(v), map, depth + 1));
				else if (Serialized(f)) f.SetValue(made, Copy(f.GetValue(v), f.FieldType, map, depth + 1));
			return made;
		}

		static object Remap(object v, Dictionary<Object, Object> map, int depth = 0)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
			// Serializable classes are copied, as Unity's serialization copies them (to its depth limit of 10).
			if (v.GetType().IsClass && v.GetType().IsDefined(typeof(SerializableAttribute), false) && !(v is string) && !(v is Delegate) && !(v is System.Collections.IEnumerable) && depth < 10)
			{
				var copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(v.GetType());
				foreach (var f in AllFields(v.GetType())) f.SetValue(copy, Remap(f.GetValue(v), map, depth + 1));
				return copy;
			}
			if (v is Array arr && !arr.GetType().GetElementType().IsPrimitive)
			{
				var copy = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
				for (int i = 0; i < arr.Length; i++) copy.SetValue(Remap(arr.GetValue(i), map, depth + 1), i);
				return copy;
			}
			var type = v.GetType();
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(type);
				foreach (var item in (IList)v) list.Add(Remap(item, map, depth + 1));
				return list;
			}
			return v;
		}
	}

	public partial class GameObject
	{
		internal void SetActiveSilently(bool v) { m_ActiveSelf = v; }
	}

	public partial class Behaviour
	{
		internal void SetEnabledSilently(bool v) { m_Enabled = v; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal IEnumerator m_Routine;
		internal MonoBehaviour m_Owner;
		internal string m_MethodName;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal object m_Wait;
		internal float m_WaitUntil;
		internal int m_WaitFrame;
		internal bool m_Done;
	}
	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction { internal float m_Seconds; public WaitForSeconds(float seconds) { m_Seconds = seconds; } }
	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float m_Until = -1f;
		public float waitTime { get; set; }
		public WaitForSecondsRealtime(float time) { waitTime = time; }
		public override bool keepWaiting { get { if (m_Until < 0) m_Until = Time.realtimeSinceStartup + waitTime; if (Time.realtimeSinceStartup < m_Until) return true; m_Until = -1f; return false; } }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}
	public sealed class WaitUntil : CustomYieldInstruction { readonly Func<bool> m_P; public WaitUntil(Func<bool> predicate) { m_P = predicate; } public override bool keepWaiting => !m_P(); }
	public sealed class WaitWhile : CustomYieldInstruction { readonly Func<bool> m_P; public WaitWhile(Func<bool> predicate) { m_P = predicate; } public override bool keepWaiting => m_P(); }

	public class AsyncOperation : YieldInstruction
	{
		internal Action m_Run;
		internal int m_Frame;
		bool m_Done;
		public bool isDone => m_Done;
		/// <summary>
		/// progress stays 0 until done (0.9 while allowSceneActivation is false) and then jumps to
		/// 1, where Unity's rises while the operation runs.
		/// </summary>
		public float progress => m_Done ? 1f : (allowSceneActivation ? 0f : 0.9f);
		public bool allowSceneActivation { get; set; } = true;
		/// <summary>
		/// priority is only stored here, whereas Unity uses it to order pending async operations.
		/// </summary>
		public int priority { get; set; }
		Action<AsyncOperation> m_Completed;
		// As in Unity, a handler added after the operation is done runs at once.
		public event Action<AsyncOperation> completed { add { if (m_Done) value?.Invoke(this); else m_Completed += value; } remove { m_Completed -= value; } }
		internal void Complete() { if (m_Done) return; m_Run?.Invoke(); m_Done = true; m_Completed?.Invoke(this); }
		internal static AsyncOperation Done() { var op = new AsyncOperation(); op.m_Done = true; return op; }
	}
}
