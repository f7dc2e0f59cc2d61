// Stand-in for TextMesh Pro's dropdown: it keeps its options and value, shows the chosen option in its caption and raises onValueChanged as TMP does; the list is never drawn.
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

		[Serializable]
		public class OptionDataList
		{
			public List<OptionData> options { get; set; } = new List<OptionData>();
		}

		[Serializable] public class DropdownEvent : UnityEvent<int> { }

		PerInstance<OptionDataList> m_Options;
		PerInstance<DropdownEvent> m_OnValueChanged;
		OptionDataList OptionList => m_Options.Get(this, from => { var l = new OptionDataList(); if (from != null) l.options.AddRange(from.options); return l; });
		int m_Value;
		bool m_Expanded;

		public TMP_Text captionText { get; set; }
		public Image captionImage { get; set; }
		public Graphic placeholder { get; set; }
		public TMP_Text itemText { get; set; }
		public Image itemImage { get; set; }
		public RectTransform template { get; set; }
		public List<OptionData> options { get => OptionList.options; set { OptionList.options = value; RefreshShownValue(); } }
		public DropdownEvent onValueChanged { get => m_OnValueChanged.Get(this, _ => new DropdownEvent()); set => m_OnValueChanged.Set(this, value); }
		public bool IsExpanded => m_Expanded;

		public int value { get => m_Value; set => SetValue(value); }
		public void SetValueWithoutNotify(int input) => SetValue(input, false);

		void SetValue(int value, bool sendCallback = true)
		{
			if (value == m_Value || options.Count == 0) return;
			m_Value = Mathf.Clamp(value, placeholder != null ? -1 : 0, options.Count - 1);
			RefreshShownValue();
			if (sendCallback) onValueChanged.Invoke(m_Value);
		}

		public void RefreshShownValue()
		{
			var data = options.Count > 0 && m_Value >= 0 && m_Value < options.Count ? options[m_Value] : null;
			if (captionText != null) captionText.text = data != null && data.text != null ? data.text : "";
			if (captionImage != null) { captionImage.sprite = data?.image; captionImage.enabled = captionImage.sprite != null; }
			if (placeholder != null) placeholder.enabled = options.Count == 0 || m_Value == -1;
		}

		public void AddOptions(List<OptionData> options) { this.options.AddRange(options); RefreshShownValue(); }
		public void AddOptions(List<string> options) { foreach (var s in options) this.options.Add(new OptionData(s)); RefreshShownValue(); }
		public void AddOptions(List<Sprite> options) { foreach (var s in options) this.options.Add(new OptionData(s)); RefreshShownValue(); }
		public void ClearOptions() { options.Clear(); m_Value = placeholder != null ? -1 : 0; RefreshShownValue(); }

		public void Show() { if (IsActive() && IsInteractable() && !m_Expanded) m_Expanded = true; }
		public void Hide() { m_Expanded = false; }
	}
}
