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
		public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
		public TextOverflowModes overflowMode { get; set; }
		public TMP_FontAsset font { get; set; }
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

	[Flags] public enum FontStyles { Normal = 0x0, Bold = 0x1, Italic = 0x2, Underline = 0x4, LowerCase = 0x8, UpperCase = 0x10, SmallCaps = 0x20, Strikethrough = 0x40, Superscript = 0x80, Subscript = 0x100, Highlight = 0x200 }
	public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3, ScrollRect = 4, Page = 5, Linked = 6 }
	public enum TextAlignmentOptions
	{
		TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264,
		Left = 513, Center = 514, Right = 516, Justified = 520,
		BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BottomJustified = 1032,
		MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100,
		CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196
	}
	public partial class TMP_FontAsset : ScriptableObject { }

	// What the text holds once parsed: rich-text tags are not characters.
	public class TMP_TextInfo
	{
		public int characterCount;
		public int wordCount;
		public int lineCount;
		internal void Update(TMP_Text owner)
		{
			string s = owner.text ?? "";
			if (owner.richText) s = System.Text.RegularExpressions.Regex.Replace(s, "<[^<>]+>", "");
			characterCount = s.Length;
			wordCount = s.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Length;
			lineCount = s.Length == 0 ? 0 : s.Split('\n').Length;
		}
	}
}
