// Stand-in for DOTween's UI module (DOTweenModuleUI): tweens on RectTransform anchors, Graphic colours and CanvasGroup alpha, run like every other tween.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static class DOTweenModuleUI
	{
		static float Snap(float v, bool snapping) => snapping ? Mathf.Round(v) : v;

		public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
			new TweenerCore<float>(target, () => target.alpha, a => target.alpha = a, endValue, duration, Mathf.LerpUnclamped);

		public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
			new TweenerCore<float>(target, () => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, endValue, duration, Mathf.LerpUnclamped);

		public static Tweener DOColor(this Graphic target, Color endValue, float duration) =>
			new TweenerCore<Color>(target, () => target.color, c => target.color = c, endValue, duration, Color.LerpUnclamped);

		public static Tweener DOBlendableColor(this Graphic target, Color endValue, float duration) =>
			new BlendableColorTweener(target, () => target.color, c => target.color = c, endValue, duration);

		public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
			new TweenerCore<Vector2>(target, () => target.anchoredPosition, v => target.anchoredPosition = snapping ? new Vector2(Mathf.Round(v.x), Mathf.Round(v.y)) : v, endValue, duration, Vector2.LerpUnclamped);

		public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false) =>
			new TweenerCore<float>(target, () => target.anchoredPosition.y, y => { var p = target.anchoredPosition; p.y = Snap(y, snapping); target.anchoredPosition = p; }, endValue, duration, Mathf.LerpUnclamped);
	}
}
