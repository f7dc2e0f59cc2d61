// Stand-in for the Unity engine's player loop. EngineLoop is the host's part (not a Unity API): one Step runs a frame
// (await continuations, Start, FixedUpdate, Update, coroutines, Invoke, LateUpdate, end-of-frame, Destroy) and advances Time.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// <summary>
	/// Walks the behaviours added by Register through a copy of the list, so callbacks can add or
	/// remove behaviours during a frame. Start calls are queued and drained in batches until no new
	/// ones appear. Each coroutine keeps a stack of nested enumerators and the object it waits on,
	/// and each RunCoroutines pass resumes only those whose wait fits that phase. Work posted to
	/// the SynchronizationContext runs when the queue is pumped.
	/// </summary>
	public static class EngineLoop
	{
		sealed class MainThreadContext : SynchronizationContext
		{
			internal readonly ConcurrentQueue<(SendOrPostCallback, object)> Queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
			public override void Post(SendOrPostCallback d, object state) => Queue.Enqueue((d, state));
			public override void Send(SendOrPostCallback d, object state)
			{
				if (Thread.CurrentThread == MainThread) d(state);
				else { var done = new ManualResetEventSlim(); Queue.Enqueue((s => { try { d(s); } finally { done.Set(); } }, state)); done.Wait(); }
			}
			public override SynchronizationContext CreateCopy() => this;
		}
		sealed class InvokeEntry { public MonoBehaviour Owner; public string Method; public float Due; public float Repeat; }

		static readonly MainThreadContext s_Context = new MainThreadContext();
		static readonly List<MonoBehaviour> s_Active = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
		static readonly List<(Object obj, float due)> s_Destroy = new List<(Object, float)>();
		static readonly Stopwatch s_Clock = Stopwatch.StartNew();
		internal static Thread MainThread;

		public static float DefaultDeltaTime = 1f / 60f;
		internal static double RealTime => s_Clock.Elapsed.TotalSeconds;

		/// <summary>Makes the calling thread the main thread, with the engine's SynchronizationContext.</summary>
		public static void Attach()
		{
			MainThread = Thread.CurrentThread;
			SynchronizationContext.SetSynchronizationContext(s_Context);
		}

		/// <summary>Makes an inactive root the holder of prefab assets: nothing under it wakes, and component lookups find its objects as on assets.</summary>
		public static void HoldAssets(GameObject root) => root.m_AssetHolder = true;

		/// <summary>Runs one frame.</summary>
		public static void Step() => Step(DefaultDeltaTime);
		public static void Step(float deltaTime)
		{
			if (MainThread != Thread.CurrentThread || SynchronizationContext.Current != s_Context) Attach();
			Time.BeginFrame(deltaTime);
			PumpContext();
			RunStarts();
			// FixedUpdate runs exactly once per Step, whatever fixedDeltaTime and deltaTime are,
			// unlike Unity, which runs it zero or more times to keep up with the fixed timestep.
			foreach (var mb in Snapshot()) if (Live(mb)) Lifecycle.Call(mb, "FixedUpdate");
			RunCoroutines(typeof(WaitForFixedUpdate));
			foreach (var mb in Snapshot()) if (Live(mb)) Lifecycle.Call(mb, "Update");
			RunInvokes();
			RunCoroutines(null);
			PumpContext();
			SceneManager.RunPendingOperations();
			// What was enabled during Update starts before its first LateUpdate.
			RunStarts();
			foreach (var mb in Snapshot()) if (Live(mb)) Lifecycle.Call(mb, "LateUpdate");
			RunCoroutines(typeof(WaitForEndOfFrame));
			RunDestroys();
			Time.EndFrame();
		}

		/// <summary>Steps frames until the condition holds or the real-time timeout passes; returns the condition.</summary>
		public static bool RunUntil(Func<bool> condition, float timeoutSeconds = 10f)
		{
			double end = RealTime + timeoutSeconds;
			while (!condition())
			{
				if (RealTime > end) return false;
				Step();
				Thread.Sleep(1);
			}
			return true;
		}

		/// <summary>Destroys every object and clears the loop (a fresh process, for tests).</summary>
		public static void Reset()
		{
			foreach (var go in GameObject.s_All.ToArray()) if (go.transform.parent == null) go.DestroyNow();
			s_Active.Clear(); s_StartQueue.Clear(); s_Coroutines.Clear(); s_Invokes.Clear(); s_Destroy.Clear();
			while (s_Context.Queue.TryDequeue(out _)) { }
			SceneManager.ResetScenes();
			Time.ResetTime();
		}

		static bool Live(MonoBehaviour mb) => !mb.m_Destroyed && mb.m_IsEnabledLive;
		static MonoBehaviour[] Snapshot() => s_Active.ToArray();

		static void PumpContext()
		{
			int n = s_Context.Queue.Count;
			for (int i = 0; i < n && s_Context.Queue.TryDequeue(out var item); i++)
			{
				try { item.Item1(item.Item2); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}

		internal static void Register(MonoBehaviour mb) { if (!s_Active.Contains(mb)) s_Active.Add(mb); }
		internal static void Unregister(MonoBehaviour mb) { s_Active.Remove(mb); }
		internal static void QueueStart(MonoBehaviour mb) { if (!s_StartQueue.Contains(mb)) s_StartQueue.Add(mb); }
		static void RunStarts()
		{
			while (s_StartQueue.Count > 0)
			{
				var batch = s_StartQueue.ToArray();
				s_StartQueue.Clear();
				foreach (var mb in batch) if (Live(mb)) mb.DoStart();
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var c = new Coroutine { m_Owner = owner, m_Routine = routine };
			c.m_Stack.Push(routine);
			s_Coroutines.Add(c);
			Advance(c);
			return c;
		}

		// Runs the coroutine until it yields something to wait for.
		static void Advance(Coroutine c)
		{
			while (!c.m_Done)
			{
				if (c.m_Owner.m_Destroyed) { Finish(c); return; }
				var top = c.m_Stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e, c.m_Owner); Finish(c); return; }
				if (!more)
				{
					c.m_Stack.Pop();
					if (c.m_Stack.Count == 0) { Finish(c); return; }
					continue;
				}
				var y = top.Current;
				if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { c.m_Stack.Push(nested); continue; }
				c.m_Wait = y;
				c.m_WaitFrame = Time.frameCount;
				if (y is WaitForSeconds ws) c.m_WaitUntil = Time.time + ws.m_Seconds;
				return;
			}
		}

		static void Finish(Coroutine c) { c.m_Done = true; s_Coroutines.Remove(c); }

		static bool Ready(Coroutine c, Type phase)
		{
			var w = c.m_Wait;
			if (phase != null) return w != null && w.GetType() == phase;
			switch (w)
			{
				case null: return Time.frameCount > c.m_WaitFrame;
				case WaitForEndOfFrame _: return false;
				case WaitForFixedUpdate _: return false;
				case WaitForSeconds _: return Time.time >= c.m_WaitUntil;
				case CustomYieldInstruction cy: return !cy.keepWaiting;
				case Coroutine other: return other.m_Done;
				case AsyncOperation op: return op.isDone;
				case System.Threading.Tasks.Task t: return t.IsCompleted;
				default: return Time.frameCount > c.m_WaitFrame;
			}
		}

		static void RunCoroutines(Type phase)
		{
			foreach (var c in s_Coroutines.ToArray())
			{
				if (c.m_Done || !s_Coroutines.Contains(c)) continue;
				if (c.m_Owner.m_Destroyed || !c.m_Owner.gameObject.activeInHierarchy) { Finish(c); continue; }
				if (!Ready(c, phase)) continue;
				c.m_Wait = null;
				Advance(c);
			}
		}

		internal static void StopCoroutine(MonoBehaviour owner, object key)
		{
			foreach (var c in s_Coroutines.ToArray())
				if (c.m_Owner == owner && (ReferenceEquals(c, key) || ReferenceEquals(c.m_Routine, key) || (key is string s && c.m_MethodName == s))) Finish(c);
		}
		internal static void StopCoroutines(MonoBehaviour owner) { foreach (var c in s_Coroutines.ToArray()) if (c.m_Owner == owner) Finish(c); }

		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat) => s_Invokes.Add(new InvokeEntry { Owner = owner, Method = method, Due = Time.time + time, Repeat = repeat });
		internal static void CancelInvokes(MonoBehaviour owner, string method) => s_Invokes.RemoveAll(i => i.Owner == owner && (method == null || i.Method == method));
		internal static bool IsInvoking(MonoBehaviour owner, string method) => s_Invokes.Any(i => i.Owner == owner && (method == null || i.Method == method));
		static void RunInvokes()
		{
			foreach (var inv in s_Invokes.ToArray())
			{
				if (inv.Owner.m_Destroyed) { s_Invokes.Remove(inv); continue; }
				if (Time.time < inv.Due || !inv.Owner.gameObject.activeInHierarchy) continue;
				if (inv.Repeat > 0) inv.Due += inv.Repeat; else s_Invokes.Remove(inv);
				Lifecycle.Call(inv.Owner, inv.Method);
			}
		}

		internal static void ScheduleDestroy(Object obj, float t) { s_Destroy.Add((obj, Time.time + t)); }
		static void RunDestroys()
		{
			foreach (var d in s_Destroy.ToArray())
			{
				if (Time.time < d.due) continue;
				s_Destroy.Remove(d);
				if (d.obj) d.obj.DestroyNow();
			}
		}

		internal static void Quit()
		{
			foreach (var mb in Object.FindObjectsOfType<MonoBehaviour>(true)) Lifecycle.Call(mb, "OnApplicationQuit");
		}
	}

	public static class Time
	{
		static float s_Time, s_Unscaled, s_Delta = EngineLoop.DefaultDeltaTime, s_LevelLoad;
		static int s_Frame;
		public static float time => s_Time;
		public static double timeAsDouble => s_Time;
		public static float unscaledTime => s_Unscaled;
		public static float deltaTime => s_Delta * timeScale;
		public static float unscaledDeltaTime => s_Delta;
		public static float smoothDeltaTime => deltaTime;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		/// <summary>
		/// fixedTime equals time here, while in Unity it moves in fixedDeltaTime steps;
		/// smoothDeltaTime above is likewise unsmoothed.
		/// </summary>
		public static float fixedTime => s_Time;
		public static float fixedUnscaledTime => s_Unscaled;
		public static float timeScale { get; set; } = 1f;
		public static float maximumDeltaTime { get; set; } = 0.3333333f;
		public static int frameCount => s_Frame;
		public static float realtimeSinceStartup => (float)EngineLoop.RealTime;
		public static double realtimeSinceStartupAsDouble => EngineLoop.RealTime;
		public static float timeSinceLevelLoad => s_Time - s_LevelLoad;
		/// <summary>
		/// The step is not capped at maximumDeltaTime as Unity caps deltaTime, so a large dt passes
		/// through unchanged.
		/// </summary>
		internal static void BeginFrame(float dt) { s_Delta = dt; s_Time += dt * timeScale; s_Unscaled += dt; }
		internal static void EndFrame() { s_Frame++; }
		internal static void LevelLoaded() { s_LevelLoad = s_Time; }
		internal static void ResetTime() { s_Time = s_Unscaled = s_LevelLoad = 0; s_Frame = 0; timeScale = 1f; }
	}
}
