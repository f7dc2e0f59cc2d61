// Stand-in for Unity's uGUI controls (Selectable, Button, Toggle, ToggleGroup, Slider, Scrollbar): they keep their state and raise their
// events as uGUI does (a click runs onClick, setting a value raises onValueChanged, the ...WithoutNotify setters raise nothing); nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[Serializable]
	public struct ColorBlock
	{
		public Color normalColor { get; set; }
		public Color highlightedColor { get; set; }
		public Color pressedColor { get; set; }
		public Color selectedColor { get; set; }
		public Color disabledColor { get; set; }
		public float colorMultiplier { get; set; }
		/// <summary>
		/// These match uGUI's defaults, but uGUI's block also holds a fadeDuration of 0.1 seconds,
		/// which this stub lacks.
		/// </summary>
		public static ColorBlock defaultColorBlock => new ColorBlock
		{
			normalColor = new Color32(255, 255, 255, 255),
			highlightedColor = new Color32(245, 245, 245, 255),
			pressedColor = new Color32(200, 200, 200, 255),
			selectedColor = new Color32(245, 245, 245, 255),
			disabledColor = new Color32(200, 200, 200, 128),
			colorMultiplier = 1f
		};
	}

	public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler
	{
		public enum Transition { None, ColorTint, SpriteSwap, Animation }

		bool m_Interactable = true;
		public Transition transition { get; set; } = Transition.ColorTint;
		public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
		public Graphic targetGraphic { get; set; }
		public Image image { get => targetGraphic as Image; set => targetGraphic = value; }
		public bool interactable
		{
			get => m_Interactable;
			set
			{
				if (m_Interactable == value) return;
				m_Interactable = value;
				if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) EventSystem.current.SetSelectedGameObject(null);
			}
		}

		protected override void Awake() { if (targetGraphic == null) targetGraphic = GetComponent<Graphic>(); }

		// A CanvasGroup above the control with interactable off makes the control not interactable, as in uGUI.
		public virtual bool IsInteractable()
		{
			if (!m_Interactable) return false;
			for (var t = transform; t != null; t = t.parent)
			{
				var g = t.GetComponent<CanvasGroup>();
				if (g == null || !g.enabled) continue;
				if (!g.interactable) return false;
				if (g.ignoreParentGroups) break;
			}
			return true;
		}

		public virtual void Select()
		{
			if (EventSystem.current == null || EventSystem.current.alreadySelecting) return;
			EventSystem.current.SetSelectedGameObject(gameObject);
		}
		public virtual void OnSelect(BaseEventData eventData) { }
		public virtual void OnDeselect(BaseEventData eventData) { }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		PerInstance<ButtonClickedEvent> m_OnClick;
		public ButtonClickedEvent onClick { get => m_OnClick.Get(this, _ => new ButtonClickedEvent()); set => m_OnClick.Set(this, value); }

		// A left click on an active, interactable button runs onClick.
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
			onClick.Invoke();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }

		ToggleGroup m_Group;
		bool m_IsOn;
		PerInstance<ToggleEvent> m_OnValueChanged;
		public Graphic graphic { get; set; }
		public ToggleEvent onValueChanged { get => m_OnValueChanged.Get(this, _ => new ToggleEvent()); set => m_OnValueChanged.Set(this, value); }

		public ToggleGroup group { get => m_Group; set => SetToggleGroup(value, true); }
		public bool isOn { get => m_IsOn; set => Set(value, true); }
		public void SetIsOnWithoutNotify(bool value) => Set(value, false);

		protected override void OnEnable() { SetToggleGroup(m_Group, false); }
		protected override void OnDisable() { SetToggleGroup(null, false); }

		void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
		{
			m_Group?.UnregisterToggle(this);
			if (setMemberValue) m_Group = newGroup;
			if (newGroup != null && IsActive())
			{
				newGroup.RegisterToggle(this);
				if (m_IsOn) newGroup.NotifyToggleOn(this);
			}
		}

		// In an active group, turning on turns the others off, and the last one on stays on unless the group allows all off.
		void Set(bool value, bool sendCallback)
		{
			if (m_IsOn == value) return;
			m_IsOn = value;
			if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
			{
				if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
				{
					m_IsOn = true;
					m_Group.NotifyToggleOn(this, sendCallback);
				}
			}
			if (sendCallback) onValueChanged.Invoke(m_IsOn);
		}

		// A left click on an active, interactable toggle flips it.
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
			isOn = !isOn;
		}
	}

	[DisallowMultipleComponent]
	public class ToggleGroup : UIBehaviour
	{
		readonly List<Toggle> m_Toggles = new List<Toggle>();
		public bool allowSwitchOff { get; set; }

		protected override void Start() { EnsureValidState(); }
		protected override void OnEnable() { EnsureValidState(); }

		public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
		{
			if (toggle == null || !m_Toggles.Contains(toggle)) throw new ArgumentException($"Toggle {toggle} is not part of ToggleGroup {this}");
			foreach (var t in m_Toggles.ToArray())
			{
				if (t == toggle) continue;
				if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false);
			}
		}
		public void UnregisterToggle(Toggle toggle) { m_Toggles.Remove(toggle); }
		public void RegisterToggle(Toggle toggle) { if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle); }

		// Without allowSwitchOff one toggle is on, and never more than one.
		public void EnsureValidState()
		{
			if (!allowSwitchOff && !AnyTogglesOn() && m_Toggles.Count != 0)
			{
				m_Toggles[0].isOn = true;
				NotifyToggleOn(m_Toggles[0]);
			}
			var on = m_Toggles.Where(t => t.isOn).ToList();
			for (int i = 1; i < on.Count; i++) on[i].isOn = false;
		}
		public bool AnyTogglesOn() => m_Toggles.Any(t => t.isOn);
	}

	public class Slider : Selectable
	{
		[Serializable] public class SliderEvent : UnityEvent<float> { }

		float m_MinValue, m_MaxValue = 1f, m_Value;
		PerInstance<SliderEvent> m_OnValueChanged;
		public SliderEvent onValueChanged { get => m_OnValueChanged.Get(this, _ => new SliderEvent()); set => m_OnValueChanged.Set(this, value); }
		public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value); } }
		public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value); } }
		public virtual float value { get => m_Value; set => Set(value); }
		public virtual void SetValueWithoutNotify(float input) => Set(input, false);

		// The value stays between minValue and maxValue; a change raises onValueChanged.
		protected virtual void Set(float input, bool sendCallback = true)
		{
			// No wholeNumbers rounding happens here; uGUI's Slider also rounds the clamped value
			// when its wholeNumbers setting, which this stub lacks, is on.
			float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
			if (m_Value == v) return;
			m_Value = v;
			if (sendCallback) onValueChanged.Invoke(v);
		}
	}

	public class Scrollbar : Selectable
	{
		[Serializable] public class ScrollEvent : UnityEvent<float> { }

		float m_Value;
		PerInstance<ScrollEvent> m_OnValueChanged;
		public ScrollEvent onValueChanged { get => m_OnValueChanged.Get(this, _ => new ScrollEvent()); set => m_OnValueChanged.Set(this, value); }
		/// <summary>
		/// Without numberOfSteps the value is read back as stored; uGUI's Scrollbar rounds the
		/// value it reports to the nearest step when numberOfSteps is above one.
		/// </summary>
		public float value { get => m_Value; set => Set(value, true); }
		public virtual void SetValueWithoutNotify(float input) => Set(input, false);

		void Set(float input, bool sendCallback)
		{
			if (m_Value == input) return;
			m_Value = input;
			if (sendCallback) onValueChanged.Invoke(m_Value);
		}
	}
}
