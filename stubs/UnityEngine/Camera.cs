// Stand-in for Unity's Camera: a perspective or orthographic camera model with real screen/viewport/world conversions; Render draws nothing.
using System;

namespace UnityEngine
{
	public partial class Camera : Behaviour
	{
		public static Camera main
		{
			get
			{
				foreach (var go in GameObject.FindGameObjectsWithTag("MainCamera"))
				{
					var c = go.GetComponent<Camera>();
					if (c != null && c.enabled) return c;
				}
				return null;
			}
		}

		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public RenderTexture targetTexture { get; set; }

		float m_Aspect = -1f;
		public float aspect { get => m_Aspect > 0f ? m_Aspect : (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); set => m_Aspect = value; }

		int TargetWidth => targetTexture != null ? targetTexture.width : Screen.width;
		int TargetHeight => targetTexture != null ? targetTexture.height : Screen.height;
		public Rect pixelRect => new Rect(rect.x * TargetWidth, rect.y * TargetHeight, rect.width * TargetWidth, rect.height * TargetHeight);
		public int pixelWidth => (int)pixelRect.width;
		public int pixelHeight => (int)pixelRect.height;

		public void Render() { }

		// Half the view's height and width at one unit in front of the camera (perspective), or in world units (orthographic).
		float HalfHeight(float z) => orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float hh = HalfHeight(1f), hw = hh * aspect;
			float dx = orthographic ? local.x / hw : local.x / (local.z * hw);
			float dy = orthographic ? local.y / hh : local.y / (local.z * hh);
			return new Vector3((dx + 1f) * 0.5f, (dy + 1f) * 0.5f, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float hh = HalfHeight(position.z), hw = hh * aspect;
			var local = new Vector3((position.x * 2f - 1f) * hw, (position.y * 2f - 1f) * hh, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			var r = pixelRect;
			return new Vector3(r.width > 0 ? (position.x - r.x) / r.width : 0f, r.height > 0 ? (position.y - r.y) / r.height : 0f, position.z);
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			var r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
		public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

		// The ray starts on the near plane, as Unity's does.
		public Ray ViewportPointToRay(Vector3 position)
		{
			var origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			var direction = orthographic ? transform.rotation * Vector3.forward : origin - transform.position;
			return new Ray(origin, direction);
		}
		public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));
	}
}
