// Stand-in for Unity's UI (uGUI) base classes: they keep state; nothing is drawn.
using System;
using UnityEngine;

namespace UnityEngine.EventSystems
{
	public partial class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive() => isActiveAndEnabled;
		public bool IsDestroyed() => this == null;
	}
}

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public partial class Graphic : EventSystems.UIBehaviour
	{
		public virtual Color color { get; set; } = Color.white;
		public virtual bool raycastTarget { get; set; } = true;
		public virtual Material material { get; set; }
		public virtual Texture mainTexture => Texture2D.whiteTexture;
		static Material s_DefaultGraphicMaterial;
		public static Material defaultGraphicMaterial => s_DefaultGraphicMaterial ?? (s_DefaultGraphicMaterial = new Material(Shader.Find("UI/Default")));
		// The material drawn with: the graphic's own, or the default UI material.
		public virtual Material materialForRendering => material != null ? material : defaultGraphicMaterial;
		public RectTransform rectTransform => transform as RectTransform;
		public virtual void SetAllDirty() { }
		public virtual void SetVerticesDirty() { }
		public virtual void SetLayoutDirty() { }
		public virtual void SetMaterialDirty() { }
		/// <summary>
		/// Both cross-fades set color at once here and ignore the duration; uGUI tweens the
		/// CanvasRenderer's color over time and leaves color as it was.
		/// </summary>
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { var c = color; c.a = alpha; color = c; }
		public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { color = targetColor; }
	}

	public partial class MaskableGraphic : Graphic
	{
		public bool maskable { get; set; } = true;
	}
}
