// Stand-in for Unity's Input System package (UnityEngine.InputSystem): actions and action maps by name, as generated action classes
// build them; no device is attached, so every action reads its default value.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine.InputSystem
{
	public partial class InputAction
	{
		/// <summary>
		/// Maps and actions are found by name regardless of case; FromJson keeps only map and
		/// action names, and Enable or Disable on an asset or map only sets or clears each action's
		/// enabled flag.
		/// </summary>
		public InputAction(string name = null) { this.name = name; }
		public string name { get; }
		public bool enabled { get; private set; }
		public void Enable() { enabled = true; }
		public void Disable() { enabled = false; }
		public TValue ReadValue<TValue>() where TValue : struct => default;
	}

	public sealed partial class InputActionMap
	{
		readonly List<InputAction> m_Actions = new List<InputAction>();
		public InputActionMap(string name = null) { this.name = name; }
		public string name { get; }
		public InputAction AddAction(string name)
		{
			var a = new InputAction(name);
			m_Actions.Add(a);
			return a;
		}
		public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
		{
			// Unity also accepts an action id here; this stub matches names only.
			var a = m_Actions.FirstOrDefault(x => string.Equals(x.name, actionNameOrId, StringComparison.OrdinalIgnoreCase));
			if (a == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in map '{name}'");
			return a;
		}
		public void Enable() { foreach (var a in m_Actions) a.Enable(); }
		public void Disable() { foreach (var a in m_Actions) a.Disable(); }
	}

	public partial class InputActionAsset : ScriptableObject
	{
		readonly List<InputActionMap> m_Maps = new List<InputActionMap>();

		/// <summary>Reads the action maps and their actions (by name) from an .inputactions JSON text.</summary>
		public static InputActionAsset FromJson(string json)
		{
			var asset = CreateInstance<InputActionAsset>();
			var root = JObject.Parse(json);
			asset.name = (string)root["name"];
			foreach (var m in root["maps"] as JArray ?? new JArray())
			{
				var map = new InputActionMap((string)m["name"]);
				foreach (var a in m["actions"] as JArray ?? new JArray()) map.AddAction((string)a["name"]);
				asset.m_Maps.Add(map);
			}
			return asset;
		}
		public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
		{
			var m = m_Maps.FirstOrDefault(x => string.Equals(x.name, nameOrId, StringComparison.OrdinalIgnoreCase));
			if (m == null && throwIfNotFound) throw new ArgumentException($"No action map '{nameOrId}' in asset '{name}'");
			return m;
		}
		public void Enable() { foreach (var m in m_Maps) m.Enable(); }
		public void Disable() { foreach (var m in m_Maps) m.Disable(); }
	}
}
