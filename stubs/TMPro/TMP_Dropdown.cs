// Stand-in for TextMesh Pro's dropdown: it keeps its options and value, shows the chosen option in its caption and raises onValueChanged
// when the value changes, as TMP does; the list is never drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			public OptionData() { }
			public OptionData(string text) { this.text = text; }
			public OptionData(Sprite image) { this.image = image; }
			public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
			public OptionData(string text, Sprite image, Color color) { this.text = text; this.image = image; this.color = color; }
			public string text { get; set; }
			public Sprite image { get; set; }
			public Color color { get; set; } = Color.white;
		}

		[Serializable] public class DropdownEvent : UnityEvent<int> { }

		int m_Value;
		PerInstance<List<OptionData>> m_Options;
		PerInstance<DropdownEvent> m_OnValueChanged;

		public TMP_Text captionText { get; set; }
		public List<OptionData> options
		{
			get => m_Options.Get(this, from => from != null ? new List<OptionData>(from) : new List<OptionData>());
			set { m_Options.Set(this, value); RefreshShownValue(); }
		}
		public DropdownEvent onValueChanged { get => m_OnValueChanged.Get(this, _ => new DropdownEvent()); set => m_OnValueChanged.Set(this, value); }

		public int value { get => m_Value; set => SetValue(value, true); }
		public void SetValueWithoutNotify(int input) => SetValue(input, false);

		// With no options the value stays as it is; otherwise it is kept within the options, shown, and a change raises onValueChanged.
		void SetValue(int value, bool sendCallback)
		{
			if (value == m_Value || options.Count == 0) return;
			m_Value = Mathf.Clamp(value, 0, options.Count - 1);
			RefreshShownValue();
			if (sendCallback) onValueChanged.Invoke(m_Value);
		}

		public void RefreshShownValue()
		{
			var data = m_Value >= 0 && m_Value < options.Count ? options[m_Value] : null;
			if (captionText != null) captionText.text = data?.text ?? "";
		}

		public void AddOptions(List<OptionData> options) { this.options.AddRange(options); RefreshShownValue(); }
		public void AddOptions(List<string> options) { foreach (var s in options) this.options.Add(new OptionData(s)); RefreshShownValue(); }
		public void ClearOptions() { options.Clear(); m_Value = 0; RefreshShownValue(); }
	}
}
