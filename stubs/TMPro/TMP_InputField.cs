// Stand-in for TextMesh Pro's input field: it keeps its text and settings, shows the text in its text component, and raises
// onValueChanged (when the text changes), onEndEdit (when editing ends) and onDeselect as TMP does; there is no keyboard.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
	[Serializable]
	public abstract class TMP_InputValidator : ScriptableObject
	{
		public abstract char Validate(ref string text, ref int pos, char ch);
	}

	public class TMP_InputField : Selectable
	{
		public enum ContentType { Standard = 0, DecimalNumber = 3 }
		public enum InputType { Standard = 0, Password = 2 }
		public enum LineType { SingleLine = 0, MultiLineNewline = 2 }

		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }
		[Serializable] public class SelectionEvent : UnityEvent<string> { }

		string m_Text = "";
		ContentType m_ContentType;
		bool m_Focused;
		int m_Caret;
		float m_PointSize = 14f;
		PerInstance<SubmitEvent> m_OnEndEdit;
		PerInstance<SelectionEvent> m_OnDeselect;
		PerInstance<OnChangeEvent> m_OnValueChanged;

		public TMP_Text textComponent { get; set; }
		public Graphic placeholder { get; set; }
		public SubmitEvent onEndEdit { get => m_OnEndEdit.Get(this, _ => new SubmitEvent()); set => m_OnEndEdit.Set(this, value); }
		public SelectionEvent onDeselect { get => m_OnDeselect.Get(this, _ => new SelectionEvent()); set => m_OnDeselect.Set(this, value); }
		public OnChangeEvent onValueChanged { get => m_OnValueChanged.Get(this, _ => new OnChangeEvent()); set => m_OnValueChanged.Set(this, value); }
		public InputType inputType { get; set; }
		public LineType lineType { get; set; }
		public bool isFocused => m_Focused;
		public float caretBlinkRate { get; set; } = 0.85f;
		public int caretWidth { get; set; } = 1;
		public bool onFocusSelectAll { get; set; } = true;
		public bool resetOnDeActivation { get; set; } = true;
		public bool restoreOriginalTextOnEscape { get; set; } = true;
		public bool shouldHideMobileInput { get; set; }
		public int caretPosition { get => m_Caret; set => m_Caret = Mathf.Clamp(value, 0, m_Text.Length); }

		// Setting the content type sets the input and line types that go with it.
		public ContentType contentType
		{
			get => m_ContentType;
			set
			{
				m_ContentType = value;
				if (value == ContentType.DecimalNumber) lineType = LineType.SingleLine;
				inputType = InputType.Standard;
			}
		}

		// The font size of the text and of a text placeholder.
		public float pointSize
		{
			get => textComponent != null ? textComponent.fontSize : m_PointSize;
			set
			{
				m_PointSize = Mathf.Max(0f, value);
				if (textComponent != null) textComponent.fontSize = m_PointSize;
				if (placeholder is TMP_Text p) p.fontSize = m_PointSize;
			}
		}

		public string text { get => m_Text; set => SetText(value, true); }
		public void SetTextWithoutNotify(string input) => SetText(input, false);

		protected virtual void SetText(string value, bool sendCallback = true)
		{
			if (value == null) value = "";
			value = value.Replace("\0", string.Empty);
			if (m_Text == value) return;
			m_Text = value;
			if (m_Caret > m_Text.Length) m_Caret = m_Text.Length;
			ForceLabelUpdate();
			if (sendCallback) onValueChanged.Invoke(m_Text);
		}

		// Shows the text in the text component (masked for a password) and the placeholder while the text is empty.
		public void ForceLabelUpdate()
		{
			if (textComponent != null) textComponent.text = inputType == InputType.Password ? new string('*', m_Text.Length) : m_Text;
			if (placeholder != null) placeholder.enabled = string.IsNullOrEmpty(m_Text);
		}

		public void MoveTextEnd(bool shift) { m_Caret = m_Text.Length; }

		public void ActivateInputField()
		{
			if (m_Focused || !IsActive() || !IsInteractable()) return;
			m_Focused = true;
		}

		// Ending the edit of a focused field raises onEndEdit.
		public void DeactivateInputField(bool clearSelection = false)
		{
			if (!m_Focused) return;
			m_Focused = false;
			onEndEdit.Invoke(m_Text);
		}

		public override void OnSelect(BaseEventData eventData) { ActivateInputField(); }

		public override void OnDeselect(BaseEventData eventData)
		{
			DeactivateInputField();
			onDeselect.Invoke(m_Text);
		}

		protected override void OnDisable() { DeactivateInputField(); }
	}
}
