// Stand-in for Doozy UI Manager 4 (Doozy.Runtime.*): containers keep their shown or hidden state and run their callbacks, toggles keep isOn
// and switch each other off in a group; there is no animation, so a show or a hide finishes at once.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Doozy.Runtime.Mody
{
	// An event that a UI component runs at a moment of its life (shown, hidden...), when enabled.
	[Serializable]
	public class ModyEvent
	{
		public ModyEvent() : this("Unnamed") { }
		public ModyEvent(string eventName) { EventName = eventName; }
		public string EventName;
		public bool Enabled;
		public UnityEvent Event = new UnityEvent();
		public void Execute()
		{
			if (!Enabled) return;
			Event?.Invoke();
		}
	}
}

namespace Doozy.Runtime.UIManager
{
	public enum VisibilityState { Visible, Hidden, IsShowing, IsHiding }

	public static class UIManager
	{
		public static class UISettings
		{
			static bool s_InteractionsDisabled;
			public static bool interactionsDisabled => s_InteractionsDisabled;
			public static void DisableUIInteractions() => s_InteractionsDisabled = true;
			public static void EnableUIInteractions() => s_InteractionsDisabled = false;
		}
	}
}

namespace Doozy.Runtime.UIManager.Containers
{
	using Doozy.Runtime.Mody;

	public class UIContainer : MonoBehaviour
	{
		VisibilityState m_State = VisibilityState.Visible;
		public ModyEvent OnShowCallback = new ModyEvent("Show");
		public ModyEvent OnVisibleCallback = new ModyEvent("Visible");
		public ModyEvent OnHideCallback = new ModyEvent("Hide");
		public ModyEvent OnHiddenCallback = new ModyEvent("Hidden");

		public VisibilityState visibilityState => m_State;
		public bool isVisible => m_State == VisibilityState.Visible;
		public bool isHidden => m_State == VisibilityState.Hidden;

		public void Show()
		{
			m_State = VisibilityState.IsShowing;
			OnShowCallback?.Execute();
			m_State = VisibilityState.Visible;
			OnVisibleCallback?.Execute();
		}
		public void Hide()
		{
			m_State = VisibilityState.IsHiding;
			OnHideCallback?.Execute();
			m_State = VisibilityState.Hidden;
			OnHiddenCallback?.Execute();
		}
		public void InstantShow() => Show();
		public void InstantHide() => Hide();
	}

	public class UIView : UIContainer { }
}

namespace Doozy.Runtime.UIManager.Animators
{
	// Plays a container's show and hide animations; nothing is animated here.
	public class UIContainerUIAnimator : MonoBehaviour { }
}

namespace Doozy.Runtime.UIManager.Components
{
	public class UIToggle : MonoBehaviour
	{
		bool m_IsOn;
		internal UIToggleGroup m_Group;
		public UnityEvent<bool> OnValueChangedCallback = new UnityEvent<bool>();

		public UIToggleGroup toggleGroup => m_Group;
		public bool isOn
		{
			get => m_IsOn;
			set
			{
				if (m_IsOn == value) return;
				m_IsOn = value;
				if (value) m_Group?.ToggleOn(this);
				OnValueChangedCallback.Invoke(value);
			}
		}
	}

	// Keeps at most one of its toggles on.
	public class UIToggleGroup : MonoBehaviour
	{
		readonly List<UIToggle> m_Toggles = new List<UIToggle>();
		public List<UIToggle> toggles => m_Toggles;

		public void AddToggle(UIToggle toggle)
		{
			if (toggle == null || m_Toggles.Contains(toggle)) return;
			toggle.m_Group?.RemoveToggle(toggle);
			m_Toggles.Add(toggle);
			toggle.m_Group = this;
			if (toggle.isOn) ToggleOn(toggle);
		}
		public void RemoveToggle(UIToggle toggle)
		{
			if (toggle == null || !m_Toggles.Remove(toggle)) return;
			toggle.m_Group = null;
		}
		internal void ToggleOn(UIToggle on)
		{
			foreach (var t in m_Toggles.ToArray()) if (t != on) t.isOn = false;
		}
	}
}

// Namespaces that project files import without calling anything from them: each holds only a marker, so the imports resolve.
namespace Doozy.Runtime.Signals { internal static class NamespaceMarker { } }
namespace Doozy.Runtime.UIManager.Input { internal static class NamespaceMarker { } }
namespace Doozy.Runtime.UIManager.Visuals { internal static class NamespaceMarker { } }
