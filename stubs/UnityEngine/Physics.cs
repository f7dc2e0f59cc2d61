// Stand-in for Unity's physics modules (3D and 2D): colliders and rigidbodies keep their settings; a raycast hits the bounds of live box colliders, other queries are plain (no hits).
using System;

namespace UnityEngine
{
	public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

	public struct LayerMask
	{
		int m_Mask;
		public int value { get => m_Mask; set => m_Mask = value; }
		public static implicit operator int(LayerMask mask) => mask.m_Mask;
		public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

		// Unity's built-in layers; any other name gets the next free user layer (8 on) when first asked for, as the project's layer settings are not at hand.
		static readonly string[] s_Layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
		static readonly System.Collections.Generic.List<string> s_User = new System.Collections.Generic.List<string>();
		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName)) return -1;
			int i = Array.IndexOf(s_Layers, layerName);
			if (i >= 0) return i;
			lock (s_User)
			{
				i = s_User.IndexOf(layerName);
				if (i < 0) { if (s_User.Count >= 32 - 8) return -1; s_User.Add(layerName); i = s_User.Count - 1; }
				return 8 + i;
			}
		}
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; internal set; }
		public Transform transform => collider != null ? collider.transform : null;
	}

	public partial class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
		public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);
	}

	public partial class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale));
	}

	public partial class SphereCollider : Collider
	{
		public float radius { get; set; } = 0.5f;
	}

	public partial class CapsuleCollider : Collider { }

	public partial class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
	}

	public partial class Rigidbody : Component
	{
		public Vector3 linearVelocity { get; set; }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);
		public const int AllLayers = ~0;

		/// <summary>The nearest enabled box collider on an active object in the mask whose bounds the ray enters.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			hitInfo = default;
			foreach (var c in Object.FindObjectsOfType<BoxCollider>())
			{
				if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0 || !c.bounds.IntersectRay(ray, out var d) || d > maxDistance) continue;
				if (hitInfo.collider == null || d < hitInfo.distance) hitInfo = new RaycastHit { point = ray.GetPoint(d), normal = FaceNormal(c.bounds, ray.GetPoint(d)), distance = d, collider = c };
			}
			return hitInfo.collider != null;
		}
		static Vector3 FaceNormal(Bounds b, Vector3 p)
		{
			var n = Vector3.zero; float best = -1;
			for (int i = 0; i < 3; i++)
			{
				float o = b.extents[i] > 0 ? (p[i] - b.center[i]) / b.extents[i] : 0;
				if (Math.Abs(o) > best) { best = Math.Abs(o); n = Vector3.zero; n[i] = Math.Sign(o) == 0 ? 1 : Math.Sign(o); }
			}
			return n;
		}
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
		public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => 0;
		public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => 0;
		public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, out RaycastHit hitInfo, Quaternion orientation, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) { hitInfo = default; return false; }
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => new Collider[0];
		public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => 0;
		public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => new Collider[0];
		public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int mask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => 0;
		public static void SyncTransforms() { }
	}

	public partial class Collider2D : Behaviour
	{
		public Vector2 offset { get; set; }
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
		public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);
	}

	public partial class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;
		public override Bounds bounds => new Bounds(transform.TransformPoint(offset), Vector3.Scale(size, transform.lossyScale));
	}
}
