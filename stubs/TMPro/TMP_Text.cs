// Stand-in for TextMesh Pro: text components keep their text and style; nothing is rendered.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public partial class TMP_Text : MaskableGraphic
	{
		string m_Text = "";
		public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
		public float fontSize { get; set; } = 36f;
		public bool enableAutoSizing { get; set; }
		public bool richText { get; set; } = true;
		public FontStyles fontStyle { get; set; }
		public TextOverflowModes overflowMode { get; set; }
		// Nothing is laid out: no glyph takes room.
		public float preferredWidth => 0f;
		public float preferredHeight => 0f;
		public TMP_TextInfo textInfo { get { m_TextInfo.Update(this); return m_TextInfo; } }
		readonly TMP_TextInfo m_TextInfo = new TMP_TextInfo();
		public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) => m_TextInfo.Update(this);
		public void SetText(string sourceText) => text = sourceText;
		public void SetText(string sourceText, float arg0) => text = string.Format(sourceText.Replace("{0}", "{0:0.##}"), arg0);
	}

	public partial class TextMeshProUGUI : TMP_Text { }
	public partial class TextMeshPro : TMP_Text { }

	[Flags] public enum FontStyles { Normal = 0x0, Bold = 0x1, Italic = 0x2 }
	public enum TextOverflowModes { Overflow = 0, Ellipsis = 1 }

	// What the text holds once parsed: rich-text tags are not characters.
	public class TMP_TextInfo
	{
		public int characterCount;
		internal void Update(TMP_Text owner)
		{
			string s = owner.text ?? "";
			if (owner.richText) s = System.Text.RegularExpressions.Regex.Replace(s, "<[^<>]+>", "");
			characterCount = s.Length;
		}
	}
}
