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
		public void SetText(string sourceText) => text = sourceText;
		public void SetText(string sourceText, float arg0) => text = string.Format(sourceText.Replace("{0}", "{0:0.##}"), arg0);
	}

	public partial class TextMeshProUGUI : TMP_Text { }
	public partial class TextMeshPro : TMP_Text { }
}
