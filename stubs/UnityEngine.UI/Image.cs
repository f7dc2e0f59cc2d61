// Stand-in for Unity's uGUI graphics (Image, RawImage, Text): they keep what they show; nothing is drawn.
using System;

namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		float m_FillAmount = 1f;
		public Sprite sprite { get; set; }
		public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
		public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		// With no texture, the material's texture or a white one, as in uGUI.
		public override Texture mainTexture => texture != null ? texture : material != null && material.mainTexture != null ? material.mainTexture : Texture2D.whiteTexture;
	}

	public class Text : MaskableGraphic
	{
		string m_Text = "";
		public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
	}
}
