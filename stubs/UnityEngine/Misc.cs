// Stand-in for smaller Unity engine pieces: Animator (keeps its parameters), SpriteRenderer, ParticleSystem, WebCamTexture (a front and a back camera, blank frames),
// external textures (no native frames), QualitySettings, UnityEngine.Device (Application, SystemInfo), Awaitable (completes on a later frame step).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public enum StackTraceLogType { None, ScriptOnly, Full }
	public enum UserAuthorization { WebCam = 1, Microphone = 2 }

	public partial class Animator : Behaviour
	{
		readonly Dictionary<string, object> m_Parameters = new Dictionary<string, object>();
		public bool keepAnimatorStateOnDisable { get; set; }
		public void SetBool(string name, bool value) => m_Parameters[name] = value;
		/// <summary>
		/// A name never set gives false here, without the warning Unity logs for an unknown
		/// parameter.
		/// </summary>
		public bool GetBool(string name) => m_Parameters.TryGetValue(name, out var v) && v is bool b && b;
		public void SetInteger(string name, int value) => m_Parameters[name] = value;
	}

	public partial class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		public Vector2 size { get; set; } = Vector2.one;
		public override Bounds bounds
		{
			get
			{
				var b = sprite != null ? sprite.bounds : new Bounds(Vector3.zero, Vector3.zero);
				return new Bounds(transform.TransformPoint(b.center), Vector3.Scale(b.size, transform.lossyScale));
			}
		}
	}

	public partial class ParticleSystem : Component
	{
		/// <summary>
		/// These do nothing here, so nothing is ever emitted.
		/// </summary>
		public void Play() { }
		public void Stop() { }
		public void Clear() { }
	}

	public struct WebCamDevice
	{
		public string name { get; internal set; }
		public bool isFrontFacing { get; internal set; }
	}

	public partial class WebCamTexture : Texture
	{
		/// <summary>
		/// Always these two devices, whatever cameras are present, where Unity lists the ones it
		/// finds.
		/// </summary>
		public static WebCamDevice[] devices => new[] { new WebCamDevice { name = "Front Camera", isFrontFacing = true }, new WebCamDevice { name = "Back Camera" } };
		public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight) { width = requestedWidth; height = requestedHeight; }
		public bool videoVerticallyMirrored => false;
		public void Play() { }
		public void Stop() { }
		/// <summary>
		/// Frames here are always blank default colours, and Play and Stop do nothing.
		/// </summary>
		public Color[] GetPixels() => new Color[width * height];
	}

	public partial class Texture2D
	{
		/// <summary>
		/// nativeTex is ignored here and by UpdateExternalTexture, unlike Unity, which binds the
		/// native texture.
		/// </summary>
		public static Texture2D CreateExternalTexture(int width, int height, TextureFormat format, bool mipChain, bool linear, IntPtr nativeTex) => new Texture2D(width, height, format, mipChain, linear);
		public void UpdateExternalTexture(IntPtr nativeTex) { }
	}

	public static partial class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
	}

	/// <summary>Unity 2023.1's awaitable; NextFrameAsync completes once a later frame step has run.</summary>
	public partial class Awaitable
	{
		readonly Task m_Task;
		Awaitable(Task task) { m_Task = task; }

		public static Awaitable NextFrameAsync(CancellationToken cancellationToken = default)
		{
			var tcs = new TaskCompletionSource<bool>();
			int frame = Time.frameCount;
			var context = SynchronizationContext.Current;
			if (context != null)
			{
				// Each check re-posts itself, so it runs again at the engine's next pump of the main-thread queue.
				SendOrPostCallback check = null;
				check = _ =>
				{
					if (cancellationToken.IsCancellationRequested) tcs.TrySetCanceled(cancellationToken);
					else if (Time.frameCount > frame) tcs.TrySetResult(true);
					else context.Post(check, null);
				};
				context.Post(check, null);
			}
			else
			{
				Task.Run(async () =>
				{
					while (Time.frameCount <= frame && !cancellationToken.IsCancellationRequested) await Task.Delay(1);
					if (cancellationToken.IsCancellationRequested) tcs.TrySetCanceled(cancellationToken); else tcs.TrySetResult(true);
				});
			}
			return new Awaitable(tcs.Task);
		}

		public Awaiter GetAwaiter() => new Awaiter(m_Task.GetAwaiter());

		public struct Awaiter : INotifyCompletion
		{
			readonly TaskAwaiter m_Awaiter;
			internal Awaiter(TaskAwaiter awaiter) { m_Awaiter = awaiter; }
			public bool IsCompleted => m_Awaiter.IsCompleted;
			public void OnCompleted(Action continuation) => m_Awaiter.OnCompleted(continuation);
			public void GetResult() => m_Awaiter.GetResult();
		}
	}
}

namespace UnityEngine.Device
{
	public static partial class Application
	{
		public static string streamingAssetsPath => UnityEngine.Application.streamingAssetsPath;
	}

	public static partial class SystemInfo
	{
		public static DeviceType deviceType => UnityEngine.SystemInfo.deviceType;
	}
}
