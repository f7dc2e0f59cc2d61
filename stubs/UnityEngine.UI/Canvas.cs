// Stand-in for Unity's UI module types in UnityEngine (Canvas, CanvasGroup) and RectOffset: they keep their settings; nothing is drawn.
using System;

namespace UnityEngine
{
	[RequireComponent(typeof(RectTransform))]
	public sealed partial class Canvas : Behaviour
	{
		public float scaleFactor { get; set; } = 1f;
		// A screen-space canvas covers the screen.
		public Rect pixelRect => new Rect(0f, 0f, Screen.width, Screen.height);
		public static void ForceUpdateCanvases() { }
	}

	public sealed partial class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool ignoreParentGroups { get; set; }
	}

	[Serializable]
	public class RectOffset
	{
		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }
		public int horizontal => left + right;
		public int vertical => top + bottom;
	}
}
