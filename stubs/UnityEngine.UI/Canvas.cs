// Stand-in for Unity's UI module types in UnityEngine (Canvas, CanvasGroup, CanvasRenderer, RectOffset, TextAnchor): they keep their settings; nothing is drawn.
using System;

namespace UnityEngine
{
	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

	[RequireComponent(typeof(RectTransform))]
	public sealed partial class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; }
		public float scaleFactor { get; set; } = 1f;
		public int sortingOrder { get; set; }
		public bool overrideSorting { get; set; }
		// A screen-space canvas covers the screen.
		public Rect pixelRect => new Rect(0f, 0f, Screen.width, Screen.height);
		public static void ForceUpdateCanvases() { }
	}

	public sealed partial class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
		public bool ignoreParentGroups { get; set; }
	}

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	[Serializable]
	public class RectOffset
	{
		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }
		public int horizontal => left + right;
		public int vertical => top + bottom;
	}

	public sealed partial class CanvasRenderer : Component
	{
		public bool cull { get; set; }
	}
}
