// Stand-in for Unity's uGUI controls (Selectable, Button, Toggle, ToggleGroup, Slider, Scrollbar): they keep their state and raise their events as uGUI does; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[Serializable]
	public struct ColorBlock : IEquatable<ColorBlock>
	{
		public Color normalColor { get; set; }
		public Color highlightedColor { get; set; }
		public Color pressedColor { get; set; }
		public Color selectedColor { get; set; }
		public Color disabledColor { get; set; }
		public float colorMultiplier { get; set; }
		public float fadeDuration { get; set; }
		public static ColorBlock defaultColorBlock => new ColorBlock
		{
			normalColor = new Color32(255, 255, 255, 255),
			highlightedColor = new Color32(245, 245, 245, 255),
			pressedColor = new Color32(200, 200, 200, 255),
			selectedColor = new Color32(245, 245, 245, 255),
			disabledColor = new Color32(200, 200, 200, 128),
			colorMultiplier = 1f,
			fadeDuration = 0.1f
		};
		public bool Equals(ColorBlock o) => normalColor == o.normalColor && highlightedColor == o.highlightedColor && pressedColor == o.pressedColor && selectedColor == o.selectedColor && disabledColor == o.disabledColor && colorMultiplier == o.colorMultiplier && fadeDuration == o.fadeDuration;
		public override bool Equals(object obj) => obj is ColorBlock o && Equals(o);
		public override int GetHashCode() => normalColor.GetHashCode();
		public static bool operator ==(ColorBlock a, ColorBlock b) => a.Equals(b);
		public static bool operator !=(ColorBlock a, ColorBlock b) => !a.Equals(b);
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

	public class Button : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		PerInstance<ButtonClickedEvent> m_OnClick;
		public ButtonClickedEvent onClick { get => m_OnClick.Get(this, _ => new ButtonClickedEvent()); set => m_OnClick.Set(this, value); }

		void Press()
		{
			if (!IsActive() || !IsInteractable()) return;
			onClick.Invoke();
		}
		public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button != PointerEventData.InputButton.Left) return; Press(); }
		public virtual void OnSubmit(BaseEventData eventData) => Press();
	}

	public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
	{
		public enum ToggleTransition { None, Fade }
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }

		ToggleGroup m_Group;
		bool m_IsOn;
		public ToggleTransition toggleTransition = ToggleTransition.Fade;
		public Graphic graphic;
		PerInstance<ToggleEvent> m_OnValueChanged;
		public ToggleEvent onValueChanged { get => m_OnValueChanged.Get(this, _ => new ToggleEvent()); set => m_OnValueChanged.Set(this, value); }

		public ToggleGroup group
		{
			get => m_Group;
			set { SetToggleGroup(value, true); }
		}
		public bool isOn { get => m_IsOn; set => Set(value, true); }
		public void SetIsOnWithoutNotify(bool value) => Set(value, false);

		protected override void OnEnable() { base.OnEnable(); SetToggleGroup(m_Group, false); }
		protected override void OnDisable() { SetToggleGroup(null, false); base.OnDisable(); }

		void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
		{
			m_Group?.UnregisterToggle(this);
			if (setMemberValue) m_Group = newGroup;
			if (newGroup != null && IsActive()) newGroup.RegisterToggle(this);
			if (newGroup != null && m_IsOn && IsActive()) newGroup.NotifyToggleOn(this);
		}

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

		void InternalToggle()
		{
			if (!IsActive() || !IsInteractable()) return;
			isOn = !isOn;
		}
		public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button != PointerEventData.InputButton.Left) return; InternalToggle(); }
		public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();
	}

	[DisallowMultipleComponent]
	public class ToggleGroup : UIBehaviour
	{
		readonly List<Toggle> m_Toggles = new List<Toggle>();
		public bool allowSwitchOff { get; set; }

		protected override void Start() { EnsureValidState(); }
		protected override void OnEnable() { EnsureValidState(); }

		void ValidateToggleIsInGroup(Toggle toggle)
		{
			if (toggle == null || !m_Toggles.Contains(toggle)) throw new ArgumentException($"Toggle {toggle} is not part of ToggleGroup {this}");
		}

		public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
		{
			ValidateToggleIsInGroup(toggle);
			foreach (var t in m_Toggles.ToArray())
			{
				if (t == toggle) continue;
				if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false);
			}
		}
		public void UnregisterToggle(Toggle toggle) { m_Toggles.Remove(toggle); }
		public void RegisterToggle(Toggle toggle) { if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle); }
		public void EnsureValidState()
		{
			if (!allowSwitchOff && !AnyTogglesOn() && m_Toggles.Count != 0)
			{
				m_Toggles[0].isOn = true;
				NotifyToggleOn(m_Toggles[0]);
			}
			var active = ActiveToggles().ToList();
			if (active.Count > 1)
			{
				var first = GetFirstActiveToggle();
				foreach (var t in active) if (t != first) t.isOn = false;
			}
		}
		public bool AnyTogglesOn() => m_Toggles.Any(t => t.isOn);
		public IEnumerable<Toggle> ActiveToggles() => m_Toggles.Where(t => t.isOn);
		public Toggle GetFirstActiveToggle() => ActiveToggles().FirstOrDefault();
		public void SetAllTogglesOff(bool sendCallback = true)
		{
			bool old = allowSwitchOff;
			allowSwitchOff = true;
			foreach (var t in m_Toggles.ToArray()) { if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false); }
			allowSwitchOff = old;
		}
	}

	public class Slider : Selectable
	{
		public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
		[Serializable] public class SliderEvent : UnityEvent<float> { }

		float m_MinValue, m_MaxValue = 1f, m_Value;
		bool m_WholeNumbers;
		public Direction direction { get; set; }
		PerInstance<SliderEvent> m_OnValueChanged;
		public SliderEvent onValueChanged { get => m_OnValueChanged.Get(this, _ => new SliderEvent()); set => m_OnValueChanged.Set(this, value); }
		public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value); } }
		public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value); } }
		public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value); } }
		public virtual float value { get => wholeNumbers ? Mathf.Round(m_Value) : m_Value; set => Set(value); }
		public float normalizedValue
		{
			get => Mathf.Approximately(minValue, maxValue) ? 0 : Mathf.InverseLerp(minValue, maxValue, value);
			set => this.value = Mathf.Lerp(minValue, maxValue, value);
		}
		public virtual void SetValueWithoutNotify(float input) => Set(input, false);

		float ClampValue(float input)
		{
			float v = Mathf.Clamp(input, minValue, maxValue);
			return wholeNumbers ? Mathf.Round(v) : v;
		}
		protected virtual void Set(float input, bool sendCallback = true)
		{
			float newValue = ClampValue(input);
			if (m_Value == newValue) return;
			m_Value = newValue;
			if (sendCallback) onValueChanged.Invoke(newValue);
		}
	}

	public class Scrollbar : Selectable
	{
		public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
		[Serializable] public class ScrollEvent : UnityEvent<float> { }

		float m_Value, m_Size = 0.2f;
		int m_NumberOfSteps;
		public Direction direction { get; set; }
		PerInstance<ScrollEvent> m_OnValueChanged;
		public ScrollEvent onValueChanged { get => m_OnValueChanged.Get(this, _ => new ScrollEvent()); set => m_OnValueChanged.Set(this, value); }
		public float size { get => m_Size; set => m_Size = Mathf.Clamp01(value); }
		public int numberOfSteps { get => m_NumberOfSteps; set { m_NumberOfSteps = value; Set(m_Value); } }
		public float value
		{
			get
			{
				float v = m_Value;
				if (m_NumberOfSteps > 1) v = Mathf.Round(v * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1);
				return v;
			}
			set => Set(value);
		}
		public virtual void SetValueWithoutNotify(float input) => Set(input, false);
		void Set(float input, bool sendCallback = true)
		{
			float current = m_Value;
			m_Value = input;
			if (current == value) return;
			if (sendCallback) onValueChanged.Invoke(value);
		}
	}
}
