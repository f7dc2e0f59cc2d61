// Stand-in for Unity's uGUI graphics (Image, RawImage, Text): they keep what they show; nothing is drawn.
using System;

namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }
		public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

		float m_FillAmount = 1f;
		public Sprite sprite { get; set; }
		public Sprite overrideSprite { get => m_OverrideSprite ?? sprite; set => m_OverrideSprite = value; }
		Sprite m_OverrideSprite;
		public Type type { get; set; }
		public bool preserveAspect { get; set; }
		public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
		public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
		public virtual Material materialForRendering => material;
		public override void SetNativeSize()
		{
			if (overrideSprite == null) return;
			rectTransform.anchorMax = rectTransform.anchorMin;
			rectTransform.sizeDelta = new Vector2(overrideSprite.rect.width, overrideSprite.rect.height);
		}
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
		public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public override Texture mainTexture => texture != null ? texture : material != null && material.mainTexture != null ? material.mainTexture : Texture2D.whiteTexture;
		public override void SetNativeSize()
		{
			if (texture == null) return;
			rectTransform.anchorMax = rectTransform.anchorMin;
			rectTransform.sizeDelta = new Vector2(texture.width, texture.height);
		}
	}

	public class Text : MaskableGraphic
	{
		string m_Text = "";
		public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
		public int fontSize { get; set; } = 14;
		public TextAnchor alignment { get; set; }
	}
}
