// Stand-in for Doozy UI Manager 4 (Doozy.Runtime.*): views keep their shown or hidden state and run their visible and hidden callbacks, toggles
// keep isOn and switch each other off in a group; there is no animation, so a show or a hide finishes at once.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Doozy.Runtime.Mody
{
	// An event that a UI component runs at a moment of its life (shown, hidden...), when enabled.
	[Serializable]
	public class ModyEvent
	{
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
	public static class UIManager
	{
		public static class UISettings
		{
			static bool s_InteractionsDisabled;
			public static void DisableUIInteractions() => s_InteractionsDisabled = true;
		}
	}
}

namespace Doozy.Runtime.UIManager.Containers
{
	using Doozy.Runtime.Mody;

	public class UIContainer : MonoBehaviour
	{
		bool m_Visible = true;
		public ModyEvent OnVisibleCallback = new ModyEvent("Visible");
		public ModyEvent OnHiddenCallback = new ModyEvent("Hidden");

		public bool isVisible => m_Visible;

		// Every call shows (or hides) and runs the callback, whatever the state was.
		public void Show()
		{
			m_Visible = true;
			OnVisibleCallback?.Execute();
		}
		public void Hide()
		{
			m_Visible = false;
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
		PerInstance<UnityEvent<bool>> m_OnValueChanged;
		// Where the toggle's handlers (wired in the editor in the app) are added; it runs whenever isOn changes.
		public UnityEvent<bool> OnValueChangedCallback { get => m_OnValueChanged.Get(this, _ => new UnityEvent<bool>()); set => m_OnValueChanged.Set(this, value); }

		public bool isOn
		{
			get => m_IsOn;
			set
			{
				if (m_IsOn == value) return;
				m_IsOn = value;
				if (value && m_Group != null) m_Group.ToggleOn(this);
				OnValueChangedCallback.Invoke(value);
			}
		}
	}

	// Keeps at most one of its toggles on.
	public class UIToggleGroup : MonoBehaviour
	{
		readonly List<UIToggle> m_Toggles = new List<UIToggle>();

		public void AddToggle(UIToggle toggle)
		{
			if (toggle == null || m_Toggles.Contains(toggle)) return;
			if (toggle.m_Group != null) toggle.m_Group.m_Toggles.Remove(toggle);
			m_Toggles.Add(toggle);
			toggle.m_Group = this;
			if (toggle.isOn) ToggleOn(toggle);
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
