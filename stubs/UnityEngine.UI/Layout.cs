// Stand-in for Unity's uGUI layout and canvas components (layout groups, fitters, LayoutRebuilder, ScrollRect, CanvasScaler, GraphicRaycaster):
// they keep their settings; the aspect-ratio fitter sizes its rect and the scroll rect moves its content; layout groups place nothing,
// and the raycaster finds nothing (there is no pointer).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public static class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
		public static void MarkLayoutForRebuild(RectTransform rect) { }
	}

	[RequireComponent(typeof(RectTransform))]
	public class LayoutElement : UIBehaviour
	{
		public virtual float preferredHeight { get; set; } = -1;
	}

	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour
	{
		public RectOffset padding { get; set; } = new RectOffset();
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing { get; set; }
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

	public class GridLayoutGroup : LayoutGroup
	{
		public Vector2 cellSize { get; set; } = new Vector2(100, 100);
		public Vector2 spacing { get; set; }
	}

	[RequireComponent(typeof(RectTransform))]
	public class ContentSizeFitter : UIBehaviour { }

	// Sizes its rect from the aspect ratio when enabled and whenever the mode or the ratio changes.
	[RequireComponent(typeof(RectTransform))]
	[DisallowMultipleComponent]
	public class AspectRatioFitter : UIBehaviour
	{
		public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }
		AspectMode m_AspectMode;
		float m_AspectRatio = 1f;
		public AspectMode aspectMode { get => m_AspectMode; set { if (m_AspectMode == value) return; m_AspectMode = value; UpdateRect(); } }
		public float aspectRatio { get => m_AspectRatio; set { value = Mathf.Clamp(value, 0.001f, 1000f); if (m_AspectRatio == value) return; m_AspectRatio = value; UpdateRect(); } }

		protected override void OnEnable() { UpdateRect(); }

		void UpdateRect()
		{
			if (!IsActive() || !(transform is RectTransform rt)) return;
			switch (m_AspectMode)
			{
				case AspectMode.WidthControlsHeight:
					rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rt.rect.width / m_AspectRatio);
					break;
				case AspectMode.HeightControlsWidth:
					rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rt.rect.height * m_AspectRatio);
					break;
				case AspectMode.FitInParent:
				case AspectMode.EnvelopeParent:
					var parentSize = rt.parent is RectTransform p ? p.rect.size : Vector2.zero;
					var size = Vector2.zero;
					bool fitHeight = parentSize.y * m_AspectRatio < parentSize.x;
					if (fitHeight == (m_AspectMode == AspectMode.FitInParent)) size.x = parentSize.y * m_AspectRatio - parentSize.x;
					else size.y = parentSize.x / m_AspectRatio - parentSize.y;
					rt.anchorMin = Vector2.zero;
					rt.anchorMax = Vector2.one;
					rt.anchoredPosition = Vector2.zero;
					rt.sizeDelta = size;
					break;
			}
		}
	}

	// The normalized positions are worked out from where the content lies in the viewport, and setting one moves the content, as in uGUI.
	// There is no dragging, so the content moves only when the code moves it.
	public class ScrollRect : UIBehaviour
	{
		public enum MovementType { Unrestricted, Elastic, Clamped }
		[Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

		PerInstance<ScrollRectEvent> m_OnValueChanged;
		Scrollbar m_VerticalScrollbar;
		public RectTransform content { get; set; }
		public RectTransform viewport { get; set; }
		public MovementType movementType { get; set; } = MovementType.Elastic;
		public ScrollRectEvent onValueChanged { get => m_OnValueChanged.Get(this, _ => new ScrollRectEvent()); set => m_OnValueChanged.Set(this, value); }

		public Scrollbar verticalScrollbar
		{
			get => m_VerticalScrollbar;
			set
			{
				if (m_VerticalScrollbar != null) m_VerticalScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
				m_VerticalScrollbar = value;
				if (m_VerticalScrollbar != null) m_VerticalScrollbar.onValueChanged.AddListener(SetVerticalNormalizedPosition);
			}
		}

		public float horizontalNormalizedPosition { get => GetNormalizedPosition(0); set => SetNormalizedPosition(value, 0); }
		public float verticalNormalizedPosition { get => GetNormalizedPosition(1); set => SetNormalizedPosition(value, 1); }
		void SetVerticalNormalizedPosition(float value) => SetNormalizedPosition(value, 1);

		RectTransform ViewRect => viewport != null ? viewport : transform as RectTransform;

		// The content's lower edge and the part of it that does not fit in the view, along an axis, in the view's space.
		bool Measure(int axis, out float viewMin, out float contentMin, out float hidden)
		{
			viewMin = contentMin = hidden = 0f;
			var view = ViewRect;
			if (content == null || view == null) return false;
			var v = view.rect;
			var c = content.rect;
			var corner = view.InverseTransformPoint(content.TransformPoint(new Vector3(c.xMin, c.yMin, 0f)));
			viewMin = axis == 0 ? v.xMin : v.yMin;
			contentMin = corner[axis];
			hidden = (axis == 0 ? c.width - v.width : c.height - v.height);
			return true;
		}

		float GetNormalizedPosition(int axis)
		{
			if (!Measure(axis, out float viewMin, out float contentMin, out float hidden)) return 0f;
			if (hidden <= 0f) return viewMin > contentMin ? 1f : 0f;
			return (viewMin - contentMin) / hidden;
		}

		void SetNormalizedPosition(float value, int axis)
		{
			if (!Measure(axis, out float viewMin, out float contentMin, out float hidden)) return;
			float offset = viewMin - value * Mathf.Max(hidden, 0f) - contentMin;
			if (Mathf.Abs(offset) > 0.01f)
			{
				var p = content.localPosition;
				p[axis] += offset;
				content.localPosition = p;
				onValueChanged.Invoke(new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition));
			}
			if (axis == 1 && m_VerticalScrollbar != null) m_VerticalScrollbar.value = GetNormalizedPosition(axis);
		}
	}

	[RequireComponent(typeof(Canvas))]
	[DisallowMultipleComponent]
	public class CanvasScaler : UIBehaviour
	{
		public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
		public ScaleMode uiScaleMode { get; set; }
		public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
		public float matchWidthOrHeight { get; set; }
	}

	[RequireComponent(typeof(Canvas))]
	public class GraphicRaycaster : BaseRaycaster
	{
		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) { }
	}
}
