// Stand-in for Unity's physics modules (3D and 2D): colliders and rigidbodies keep their settings; raycasts, overlaps and box casts meet the live, enabled box colliders (by their box) and sphere colliders (by their radius) in the mask, as placed by their transforms.
using System;
using System.Collections.Generic;
using System.Linq;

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
		// The world box: its centre, its turn and its half sizes (scaled); bounds enclose it.
		internal Vector3 HalfExtents => Physics.Abs(Vector3.Scale(size, transform.lossyScale)) * 0.5f;
		public override Bounds bounds
		{
			get
			{
				Quaternion r = transform.rotation; Vector3 h = HalfExtents;
				return new Bounds(transform.TransformPoint(center), 2 * (Physics.Abs(r * Vector3.right) * h.x + Physics.Abs(r * Vector3.up) * h.y + Physics.Abs(r * Vector3.forward) * h.z));
			}
		}
	}

	public partial class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		// The radius scaled by the largest axis of the object's scale, as Unity does.
		internal float WorldRadius { get { var s = Physics.Abs(transform.lossyScale); return radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z)); } }
		public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.one * 2 * WorldRadius);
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

		/// <summary>The nearest live, enabled box or sphere collider in the mask that the ray enters (not one it starts in).</summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			hitInfo = default;
			foreach (var hit in RayHits(ray, maxDistance, layerMask, queryTriggerInteraction))
				if (hitInfo.collider == null || hit.distance < hitInfo.distance) hitInfo = hit;
			return hitInfo.collider != null;
		}
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
		/// <summary>Every collider the ray enters, as many as the buffer holds, in no set order; the rest of the buffer is left as it was.</summary>
		public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => Fill(RayHits(ray, maxDistance, layerMask, queryTriggerInteraction), results);
		public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => RaycastNonAlloc(new Ray(origin, direction), results, maxDistance, layerMask, queryTriggerInteraction);
		/// <summary>The first collider the box meets when swept along the direction (not one it overlaps at the start).</summary>
		public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, out RaycastHit hitInfo, Quaternion orientation, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			hitInfo = default;
			var d = direction.normalized;
			halfExtents = Abs(halfExtents);
			foreach (var c in Live(layerMask, queryTriggerInteraction))
			{
				float t = c is BoxCollider b ? SweepBox(center, halfExtents, orientation, d, b) : SweepSphere(center, halfExtents, orientation, d, (SphereCollider)c);
				if (t < 0 || t > maxDistance || (hitInfo.collider != null && t >= hitInfo.distance)) continue;
				var p = ClosestPoint(c, center + d * t);
				hitInfo = new RaycastHit { point = p, normal = Normal(c, p), distance = t, collider = c };
			}
			return hitInfo.collider != null;
		}
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => Live(layerMask, queryTriggerInteraction).Where(c => SphereOverlaps(position, radius, c)).ToArray();
		public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => Fill(OverlapSphere(position, radius, layerMask, queryTriggerInteraction), results);
		public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			halfExtents = Abs(halfExtents);
			return Live(layerMask, queryTriggerInteraction).Where(c => c is BoxCollider b ? SweepBox(center, halfExtents, orientation, Vector3.zero, b) == 0
				: (ClosestOnBox(center, orientation, halfExtents, Center(c)) - Center(c)).magnitude <= ((SphereCollider)c).WorldRadius).ToArray();
		}
		public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int mask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => Fill(OverlapBox(center, halfExtents, orientation, mask, queryTriggerInteraction), results);

		// The colliders a query meets: box and sphere colliders, enabled, on active objects, in the mask; triggers unless the query ignores them.
		static IEnumerable<Collider> Live(int layerMask, QueryTriggerInteraction q) => Object.FindObjectsOfType<Collider>()
			.Where(c => (c is BoxCollider || c is SphereCollider) && c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore));
		static int Fill<T>(IEnumerable<T> found, T[] results)
		{
			int n = 0;
			foreach (var f in found) { if (n == results.Length) break; results[n++] = f; }
			return n;
		}
		internal static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
		static Vector3 Center(Collider c) => c.transform.TransformPoint(c is BoxCollider b ? b.center : ((SphereCollider)c).center);

		static IEnumerable<RaycastHit> RayHits(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction q)
		{
			foreach (var c in Live(layerMask, q))
			{
				float d;
				if (c is BoxCollider b)
				{
					// The ray in the box's own frame, against its unturned box.
					var r = Quaternion.Inverse(b.transform.rotation);
					var local = new Ray(r * (ray.origin - Center(b)), r * ray.direction);
					var box = new Bounds(Vector3.zero, 2 * b.HalfExtents);
					if (box.Contains(local.origin) || !box.IntersectRay(local, out d)) continue;
				}
				else
				{
					var s = (SphereCollider)c;
					Vector3 o = ray.origin - Center(s);
					float along = -Vector3.Dot(o, ray.direction), r2 = s.WorldRadius * s.WorldRadius, gap = o.sqrMagnitude - along * along;
					if (o.sqrMagnitude <= r2 || gap > r2) continue;
					d = along - (float)Math.Sqrt(r2 - gap);
					if (d < 0) continue;
				}
				if (d <= maxDistance) yield return new RaycastHit { point = ray.GetPoint(d), normal = Normal(c, ray.GetPoint(d)), distance = d, collider = c };
			}
		}

		// The point of a collider nearest a point (the point itself inside it).
		static Vector3 ClosestPoint(Collider c, Vector3 p)
		{
			if (c is BoxCollider b) return ClosestOnBox(Center(b), b.transform.rotation, b.HalfExtents, p);
			var s = (SphereCollider)c; var o = p - Center(s);
			return o.magnitude <= s.WorldRadius ? p : Center(s) + o.normalized * s.WorldRadius;
		}
		static Vector3 ClosestOnBox(Vector3 center, Quaternion rotation, Vector3 half, Vector3 p)
		{
			var local = Quaternion.Inverse(rotation) * (p - center);
			return center + rotation * Vector3.Max(-half, Vector3.Min(half, local));
		}
		// The outward normal of the collider's surface at a point on it: a box's face, a sphere's radius.
		static Vector3 Normal(Collider c, Vector3 p)
		{
			if (c is SphereCollider) return (p - Center(c)).normalized;
			var b = (BoxCollider)c;
			return b.transform.rotation * FaceNormal(new Bounds(Vector3.zero, 2 * b.HalfExtents), Quaternion.Inverse(b.transform.rotation) * (p - Center(b)));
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
		static bool SphereOverlaps(Vector3 p, float radius, Collider c) =>
			c is SphereCollider s ? (p - Center(s)).magnitude <= radius + s.WorldRadius : (ClosestPoint(c, p) - p).magnitude <= radius;

		/// <summary>
		/// When a box moving along d first touches a box collider, by the separating axes of two boxes (their faces and the
		/// crosses of their edges): 0 if they overlap at the start, -1 if never (a box that doesn't move: 0 or -1).
		/// </summary>
		static float SweepBox(Vector3 center, Vector3 half, Quaternion orientation, Vector3 d, BoxCollider b)
		{
			Vector3[] a = { orientation * Vector3.right, orientation * Vector3.up, orientation * Vector3.forward };
			Vector3[] e = { b.transform.rotation * Vector3.right, b.transform.rotation * Vector3.up, b.transform.rotation * Vector3.forward };
			Vector3 hb = b.HalfExtents, gap = Center(b) - center;
			float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
			var axes = a.Concat(e).Concat(a.SelectMany(x => e.Select(y => Vector3.Cross(x, y))));
			foreach (var axis in axes)
			{
				float reach = Math.Abs(Vector3.Dot(a[0], axis)) * half.x + Math.Abs(Vector3.Dot(a[1], axis)) * half.y + Math.Abs(Vector3.Dot(a[2], axis)) * half.z
					+ Math.Abs(Vector3.Dot(e[0], axis)) * hb.x + Math.Abs(Vector3.Dot(e[1], axis)) * hb.y + Math.Abs(Vector3.Dot(e[2], axis)) * hb.z;
				float apart = Vector3.Dot(gap, axis), speed = Vector3.Dot(d, axis);
				if (Math.Abs(speed) < 1e-7f) { if (Math.Abs(apart) > reach + 1e-6f) return -1; continue; }
				float t1 = (apart - reach) / speed, t2 = (apart + reach) / speed;
				enter = Math.Max(enter, Math.Min(t1, t2)); exit = Math.Min(exit, Math.Max(t1, t2));
			}
			if (enter > exit || exit < 0) return -1;
			return enter <= 0 ? (d == Vector3.zero ? 0 : -1) : enter;
		}
		/// <summary>The same for a sphere collider: the distance from the sphere's centre to the moving box only falls then rises, so its low point is found and then the first touch before it.</summary>
		static float SweepSphere(Vector3 center, Vector3 half, Quaternion orientation, Vector3 d, SphereCollider s)
		{
			Vector3 p = Center(s);
			float Apart(float t) => (ClosestOnBox(center + d * t, orientation, half, p) - p).magnitude - s.WorldRadius;
			if (Apart(0) <= 0) return -1;
			float lo = 0, hi = (p - center).magnitude + s.WorldRadius + half.magnitude;
			for (int i = 0; i < 60; i++) { float m1 = lo + (hi - lo) / 3, m2 = hi - (hi - lo) / 3; if (Apart(m1) < Apart(m2)) hi = m2; else lo = m1; }
			if (Apart(lo) > 0) return -1;
			float from = 0, to = lo;
			for (int i = 0; i < 40; i++) { float m = (from + to) / 2; if (Apart(m) > 0) from = m; else to = m; }
			return to;
		}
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
