// Stand-in for TextMesh Pro's input field: it keeps its text and settings and raises onValueChanged, onEndEdit, onSubmit, onSelect and onDeselect as TMP does; there is no keyboard.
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

	public class TMP_InputField : Selectable, ISubmitHandler
	{
		public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
		public enum InputType { Standard, AutoCorrect, Password }
		public enum CharacterValidation { None, Digit, Integer, Decimal, Alphanumeric, Name, Regex, EmailAddress, CustomValidator }
		public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }

		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }
		[Serializable] public class SelectionEvent : UnityEvent<string> { }

		string m_Text = "";
		ContentType m_ContentType;
		bool m_Focused;

		public TMP_Text textComponent { get; set; }
		public Graphic placeholder { get; set; }
		PerInstance<SubmitEvent> m_OnEndEdit, m_OnSubmit;
		PerInstance<SelectionEvent> m_OnSelect, m_OnDeselect;
		PerInstance<OnChangeEvent> m_OnValueChanged;
		public SubmitEvent onEndEdit { get => m_OnEndEdit.Get(this, _ => new SubmitEvent()); set => m_OnEndEdit.Set(this, value); }
		public SubmitEvent onSubmit { get => m_OnSubmit.Get(this, _ => new SubmitEvent()); set => m_OnSubmit.Set(this, value); }
		public SelectionEvent onSelect { get => m_OnSelect.Get(this, _ => new SelectionEvent()); set => m_OnSelect.Set(this, value); }
		public SelectionEvent onDeselect { get => m_OnDeselect.Get(this, _ => new SelectionEvent()); set => m_OnDeselect.Set(this, value); }
		public OnChangeEvent onValueChanged { get => m_OnValueChanged.Get(this, _ => new OnChangeEvent()); set => m_OnValueChanged.Set(this, value); }
		public InputType inputType { get; set; }
		public LineType lineType { get; set; }
		public CharacterValidation characterValidation { get; set; }
		public TMP_InputValidator inputValidator { get; set; }
		public int characterLimit { get; set; }
		public bool readOnly { get; set; }
		public bool isFocused => m_Focused;
		public float caretBlinkRate { get; set; } = 0.85f;
		public int caretWidth { get; set; } = 1;
		public bool onFocusSelectAll { get; set; } = true;
		public bool resetOnDeActivation { get; set; } = true;
		public bool restoreOriginalTextOnEscape { get; set; } = true;
		public bool shouldHideMobileInput { get; set; }
		public int caretPosition { get => m_Caret; set => m_Caret = Mathf.Clamp(value, 0, m_Text.Length); }
		int m_Caret;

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
		float m_PointSize = 14f;

		// Setting the content type sets the input type, line type and validation that go with it, as TMP does.
		public ContentType contentType
		{
			get => m_ContentType;
			set
			{
				m_ContentType = value;
				switch (value)
				{
					case ContentType.Standard: inputType = InputType.Standard; characterValidation = CharacterValidation.None; break;
					case ContentType.Autocorrected: inputType = InputType.AutoCorrect; characterValidation = CharacterValidation.None; break;
					case ContentType.IntegerNumber: lineType = LineType.SingleLine; inputType = InputType.Standard; characterValidation = CharacterValidation.Integer; break;
					case ContentType.DecimalNumber: lineType = LineType.SingleLine; inputType = InputType.Standard; characterValidation = CharacterValidation.Decimal; break;
					case ContentType.Alphanumeric: lineType = LineType.SingleLine; inputType = InputType.Standard; characterValidation = CharacterValidation.Alphanumeric; break;
					case ContentType.Name: lineType = LineType.SingleLine; inputType = InputType.Standard; characterValidation = CharacterValidation.Name; break;
					case ContentType.EmailAddress: lineType = LineType.SingleLine; inputType = InputType.Standard; characterValidation = CharacterValidation.EmailAddress; break;
					case ContentType.Password: lineType = LineType.SingleLine; inputType = InputType.Password; characterValidation = CharacterValidation.None; break;
					case ContentType.Pin: lineType = LineType.SingleLine; inputType = InputType.Password; characterValidation = CharacterValidation.Digit; break;
				}
			}
		}

		public string text { get => m_Text; set => SetText(value, true); }
		public void SetTextWithoutNotify(string input) => SetText(input, false);

		protected virtual void SetText(string value, bool sendCallback = true)
		{
			if (value == null) value = "";
			value = value.Replace("\0", string.Empty);
			if (m_Text == value) return;
			if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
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
		public void MoveTextStart(bool shift) { m_Caret = 0; }

		public void ActivateInputField()
		{
			if (m_Focused || !IsActive() || !IsInteractable()) return;
			m_Focused = true;
		}

		public void DeactivateInputField(bool clearSelection = false)
		{
			if (!m_Focused) return;
			m_Focused = false;
			onEndEdit.Invoke(m_Text);
		}

		public override void OnSelect(BaseEventData eventData)
		{
			base.OnSelect(eventData);
			onSelect.Invoke(m_Text);
			ActivateInputField();
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			DeactivateInputField();
			base.OnDeselect(eventData);
			onDeselect.Invoke(m_Text);
		}

		public virtual void OnSubmit(BaseEventData eventData)
		{
			if (!IsActive() || !IsInteractable()) return;
			if (m_Focused) onSubmit.Invoke(m_Text);
			DeactivateInputField();
		}

		protected override void OnDisable() { DeactivateInputField(); base.OnDisable(); }
	}
}
