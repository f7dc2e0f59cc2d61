// Stand-in for DOTween (DG.Tweening): a tween moves its value from where it is when it starts to its end value over its duration, eased,
// advanced by the engine's frame step through a hidden "[DOTween]" object (made on first use, kept across scene loads), and runs its
// OnStart and OnComplete callbacks. A completed tween is killed unless its auto-kill is off; a tween whose target is destroyed is killed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public enum Ease { Linear, InSine, OutSine, OutQuad, InOutQuart, InBack }

	public interface IDOTweenInit { }

	public static class DOTween
	{
		sealed class Init_ : IDOTweenInit { }
		internal const Ease defaultEaseType = Ease.OutQuad;
		internal const bool defaultAutoKill = true;

		public static IDOTweenInit Init()
		{
			TweenManager.EnsureDriver();
			return new Init_();
		}
	}

	public abstract class Tween
	{
		public TweenCallback onComplete;
		internal TweenCallback onStart;
		internal object target;

		internal float duration;
		internal float position;
		internal Ease easeType = DOTween.defaultEaseType;
		internal bool autoKill = DOTween.defaultAutoKill;
		internal bool isPlaying = true;
		internal bool startupDone;
		internal bool isComplete;
		internal bool active = true;

		// Reads the value where the tween starts, on its first update.
		internal abstract void Startup();
		// Sets the target to the eased fraction (0 at the start, 1 at the end value).
		internal abstract void Apply(float easedFraction);

		internal bool TargetGone => target is UnityEngine.Object o && o == null;

		internal void DoStartup()
		{
			if (startupDone) return;
			startupDone = true;
			Startup();
			onStart?.Invoke();
		}

		internal void Goto(float to)
		{
			position = Mathf.Clamp(to, 0f, duration);
			Apply(Easing.Evaluate(easeType, duration > 0f ? position / duration : 1f));
			if (position >= duration && !isComplete)
			{
				isComplete = true;
				isPlaying = false;
				onComplete?.Invoke();
				if (autoKill) Kill();
			}
		}

		internal void Step(float deltaTime)
		{
			if (!active || !isPlaying || isComplete) return;
			DoStartup();
			if (!active) return;
			Goto(position + deltaTime);
		}

		internal void Kill()
		{
			if (!active) return;
			active = false;
			isPlaying = false;
			TweenManager.Remove(this);
		}
	}

	public abstract class Tweener : Tween { }

	// A tween of one value read and written through a getter and a setter.
	internal sealed class TweenerCore<T> : Tweener
	{
		readonly Func<T> m_Getter;
		readonly Action<T> m_Setter;
		readonly Func<T, T, float, T> m_Lerp;
		readonly T m_End;
		T m_Start;

		internal TweenerCore(object target, Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
		{
			this.target = target;
			m_Getter = getter; m_Setter = setter; m_End = endValue; m_Lerp = lerp;
			this.duration = Mathf.Max(0f, duration);
			TweenManager.Add(this);
		}

		internal override void Startup() { m_Start = m_Getter(); }
		internal override void Apply(float easedFraction) { m_Setter(m_Lerp(m_Start, m_End, easedFraction)); }
	}

	// A colour tween that adds its change to the target's colour each update, so several of them on one target add up.
	// Its change is the distance from the colour at creation to the end colour.
	internal sealed class BlendableColorTweener : Tweener
	{
		readonly Func<Color> m_Getter;
		readonly Action<Color> m_Setter;
		readonly Color m_Change;
		Color m_Applied;

		internal BlendableColorTweener(object target, Func<Color> getter, Action<Color> setter, Color endValue, float duration)
		{
			this.target = target;
			m_Getter = getter; m_Setter = setter; m_Change = endValue - getter();
			this.duration = Mathf.Max(0f, duration);
			TweenManager.Add(this);
		}

		internal override void Startup() { m_Applied = new Color(0, 0, 0, 0); }
		internal override void Apply(float easedFraction)
		{
			var now = m_Change * easedFraction;
			m_Setter(m_Getter() + (now - m_Applied));
			m_Applied = now;
		}
	}

	static class Easing
	{
		const float Overshoot = 1.70158f;
		internal static float Evaluate(Ease ease, float t)
		{
			switch (ease)
			{
				case Ease.Linear: return t;
				case Ease.InSine: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
				case Ease.OutSine: return Mathf.Sin(t * Mathf.PI / 2f);
				case Ease.InOutQuart: return t < 0.5f ? 8f * t * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 4f) / 2f;
				case Ease.InBack: return t * t * ((Overshoot + 1f) * t - Overshoot);
				default: return 1f - (1f - t) * (1f - t); // OutQuad, DOTween's default ease
			}
		}
	}

	static class TweenManager
	{
		static readonly List<Tween> s_Tweens = new List<Tween>();
		static DOTweenComponent s_Driver;

		internal static void EnsureDriver()
		{
			if (s_Driver != null) return;
			var go = new GameObject("[DOTween]");
			go.hideFlags = HideFlags.HideAndDontSave;
			UnityEngine.Object.DontDestroyOnLoad(go);
			s_Driver = go.AddComponent<DOTweenComponent>();
		}

		internal static void Add(Tween t) { EnsureDriver(); s_Tweens.Add(t); }
		internal static void Remove(Tween t) { s_Tweens.Remove(t); }
		internal static void Clear() { s_Tweens.Clear(); }

		internal static void Update(float deltaTime)
		{
			foreach (var t in s_Tweens.ToArray())
			{
				if (!t.active) continue;
				// Safe mode: a tween whose target was destroyed is killed.
				if (t.TargetGone) { t.Kill(); continue; }
				t.Step(deltaTime);
			}
		}
	}

	[AddComponentMenu("")]
	sealed class DOTweenComponent : MonoBehaviour
	{
		void Update() => TweenManager.Update(Time.deltaTime);
		void OnDestroy() => TweenManager.Clear();
	}

	// Chained settings (TweenSettingsExtensions).
	public static class TweenSettingsExtensions
	{
		public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween { if (t != null && t.active) t.autoKill = autoKillOnCompletion; return t; }
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { if (t != null && t.active) t.easeType = ease; return t; }
		public static T SetAs<T>(this T t, TweenParams tweenParams) where T : Tween
		{
			if (t == null || !t.active || tweenParams == null) return t;
			tweenParams.ApplyTo(t);
			return t;
		}
	}

	// Control and queries (TweenExtensions). They accept a null or killed tween, as DOTween does.
	public static class TweenExtensions
	{
		public static void Complete(this Tween t)
		{
			if (t == null || !t.active || t.isComplete) return;
			t.DoStartup();
			if (t.active) t.Goto(t.duration);
		}
		public static bool IsPlaying(this Tween t) => t != null && t.active && t.isPlaying;
	}

	public class TweenParams
	{
		bool m_AutoKill = DOTween.defaultAutoKill;
		Ease m_Ease = DOTween.defaultEaseType;
		TweenCallback m_OnStart, m_OnComplete;

		public TweenParams SetAutoKill(bool autoKillOnCompletion = true) { m_AutoKill = autoKillOnCompletion; return this; }
		public TweenParams SetEase(Ease ease) { m_Ease = ease; return this; }
		public TweenParams OnStart(TweenCallback action) { m_OnStart = action; return this; }
		public TweenParams OnComplete(TweenCallback action) { m_OnComplete = action; return this; }

		internal void ApplyTo(Tween t)
		{
			t.autoKill = m_AutoKill;
			t.easeType = m_Ease;
			t.onStart = m_OnStart;
			t.onComplete = m_OnComplete;
		}
	}

	// Shortcuts on Transform (ShortcutExtensions).
	public static class ShortcutExtensions
	{
		static float Snap(float v, bool snapping) => snapping ? Mathf.Round(v) : v;
		static Vector3 Snap(Vector3 v, bool snapping) => snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v;

		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
			new TweenerCore<Vector3>(target, () => target.position, v => target.position = Snap(v, snapping), endValue, duration, Vector3.LerpUnclamped);
		public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false) =>
			new TweenerCore<float>(target, () => target.position.x, x => { var p = target.position; p.x = Snap(x, snapping); target.position = p; }, endValue, duration, Mathf.LerpUnclamped);
		public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
			new TweenerCore<float>(target, () => target.position.y, y => { var p = target.position; p.y = Snap(y, snapping); target.position = p; }, endValue, duration, Mathf.LerpUnclamped);
		public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false) =>
			new TweenerCore<float>(target, () => target.localPosition.x, x => { var p = target.localPosition; p.x = Snap(x, snapping); target.localPosition = p; }, endValue, duration, Mathf.LerpUnclamped);
		public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
			new TweenerCore<float>(target, () => target.localPosition.y, y => { var p = target.localPosition; p.y = Snap(y, snapping); target.localPosition = p; }, endValue, duration, Mathf.LerpUnclamped);

		// Each axis turns the short way round, as DOTween's default (fast) rotate mode does.
		public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
		{
			Func<Vector3, Vector3, float, Vector3> lerp = (a, b, t) =>
			{
				for (int i = 0; i < 3; i++) { float d = Mathf.Repeat(b[i] - a[i], 360f); if (d > 180f) d -= 360f; b[i] = a[i] + d; }
				return Vector3.LerpUnclamped(a, b, t);
			};
			return new TweenerCore<Vector3>(target, () => target.eulerAngles, v => target.rotation = Quaternion.Euler(v), endValue, duration, lerp);
		}
		public static Tweener DORotateQuaternion(this Transform target, Quaternion endValue, float duration) =>
			new TweenerCore<Quaternion>(target, () => target.rotation, q => target.rotation = q, endValue, duration, Quaternion.SlerpUnclamped);
	}
}
