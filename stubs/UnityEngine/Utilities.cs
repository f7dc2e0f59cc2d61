// Stand-in for Unity's engine utilities (ColorUtility, GeometryUtility, LineUtility), with real math, and for graphics overloads the
// callers use that the other parts of these classes lack (Mesh array setters, Material by property id, LineRenderer.Simplify).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
	public static partial class ColorUtility
	{
		static readonly Dictionary<string, Color32> s_Named = new Dictionary<string, Color32>(StringComparer.OrdinalIgnoreCase)
		{
			{ "red", new Color32(255, 0, 0, 255) }, { "cyan", new Color32(0, 255, 255, 255) }, { "blue", new Color32(0, 0, 255, 255) },
			{ "darkblue", new Color32(0, 0, 160, 255) }, { "lightblue", new Color32(173, 216, 230, 255) }, { "purple", new Color32(128, 0, 128, 255) },
			{ "yellow", new Color32(255, 255, 0, 255) }, { "lime", new Color32(0, 255, 0, 255) }, { "fuchsia", new Color32(255, 0, 255, 255) },
			{ "white", new Color32(255, 255, 255, 255) }, { "silver", new Color32(192, 192, 192, 255) }, { "grey", new Color32(128, 128, 128, 255) },
			{ "black", new Color32(0, 0, 0, 255) }, { "orange", new Color32(255, 165, 0, 255) }, { "brown", new Color32(165, 42, 42, 255) },
			{ "maroon", new Color32(128, 0, 0, 255) }, { "green", new Color32(0, 128, 0, 255) }, { "olive", new Color32(128, 128, 0, 255) },
			{ "navy", new Color32(0, 0, 128, 255) }, { "teal", new Color32(0, 128, 128, 255) }, { "aqua", new Color32(0, 255, 255, 255) },
			{ "magenta", new Color32(255, 0, 255, 255) },
		};

		/// <summary>"#RGB", "#RGBA", "#RRGGBB", "#RRGGBBAA" or a colour name; on failure the colour is opaque black.</summary>
		public static bool TryParseHtmlString(string htmlString, out Color color)
		{
			color = new Color(0f, 0f, 0f, 1f);
			if (string.IsNullOrEmpty(htmlString)) return false;
			if (htmlString[0] != '#')
			{
				if (!s_Named.TryGetValue(htmlString, out var named)) return false;
				color = named;
				return true;
			}
			var hex = htmlString.Substring(1);
			if (hex.Length == 3 || hex.Length == 4) hex = string.Concat(hex.Select(c => new string(c, 2)));
			if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v)) return false;
			if (hex.Length == 6) v = (v << 8) | 0xFF;
			color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
			return true;
		}

		public static string ToHtmlStringRGBA(Color color) { Color32 c = color; return $"{c.r:X2}{c.g:X2}{c.b:X2}{c.a:X2}"; }
	}

	public static partial class GeometryUtility
	{
		/// <summary>Left, right, bottom, top, near and far planes of the camera's view, normals pointing inwards.</summary>
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			Vector3 P(float x, float y, float z) => camera.ViewportToWorldPoint(new Vector3(x, y, z));
			float n = camera.nearClipPlane, f = camera.farClipPlane;
			Vector3 nbl = P(0, 0, n), nbr = P(1, 0, n), ntl = P(0, 1, n), ntr = P(1, 1, n);
			Vector3 fbl = P(0, 0, f), fbr = P(1, 0, f), ftl = P(0, 1, f), ftr = P(1, 1, f);
			var inside = (nbl + nbr + ntl + ntr + fbl + fbr + ftl + ftr) / 8f;
			Plane Inward(Vector3 a, Vector3 b, Vector3 c)
			{
				var p = new Plane(a, b, c);
				if (p.GetDistanceToPoint(inside) < 0f) { p.normal = -p.normal; p.distance = -p.distance; }
				return p;
			}
			return new[]
			{
				Inward(nbl, ntl, ftl), Inward(nbr, ntr, ftr), Inward(nbl, nbr, fbr),
				Inward(ntl, ntr, ftr), Inward(nbl, nbr, ntr), Inward(fbl, fbr, ftr),
			};
		}

		/// <summary>True when the box is inside or crosses every plane.</summary>
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			foreach (var p in planes)
			{
				var n = p.normal;
				var farthest = bounds.center + new Vector3(n.x >= 0 ? bounds.extents.x : -bounds.extents.x, n.y >= 0 ? bounds.extents.y : -bounds.extents.y, n.z >= 0 ? bounds.extents.z : -bounds.extents.z);
				if (p.GetDistanceToPoint(farthest) < 0f) return false;
			}
			return true;
		}
	}

	public static partial class LineUtility
	{
		/// <summary>Ramer-Douglas-Peucker: keeps the points that lie farther than tolerance from the simplified line.</summary>
		public static void Simplify(List<Vector3> points, float tolerance, List<Vector3> pointsToKeep)
		{
			pointsToKeep.Clear();
			if (points.Count < 3) { pointsToKeep.AddRange(points); return; }
			var keep = new bool[points.Count];
			keep[0] = keep[points.Count - 1] = true;
			var stack = new Stack<(int, int)>();
			stack.Push((0, points.Count - 1));
			while (stack.Count > 0)
			{
				var (a, b) = stack.Pop();
				float max = 0f; int index = -1;
				for (int i = a + 1; i < b; i++)
				{
					float d = DistanceToSegment(points[i], points[a], points[b]);
					if (d > max) { max = d; index = i; }
				}
				if (index >= 0 && max > tolerance) { keep[index] = true; stack.Push((a, index)); stack.Push((index, b)); }
			}
			for (int i = 0; i < points.Count; i++) if (keep[i]) pointsToKeep.Add(points[i]);
		}

		static float DistanceToSegment(Vector3 p, Vector3 a, Vector3 b)
		{
			var ab = b - a;
			float len = ab.sqrMagnitude;
			if (len == 0f) return Vector3.Distance(p, a);
			float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
			return Vector3.Distance(p, a + ab * t);
		}
	}

	public partial class LineRenderer
	{
		public void Simplify(float tolerance)
		{
			var kept = new List<Vector3>();
			LineUtility.Simplify(m_Positions.ToList(), tolerance, kept);
			m_Positions = kept.ToArray();
		}
	}

	public partial class Mesh
	{
		public void SetVertices(Vector3[] inVertices) => vertices = inVertices;
		public void SetNormals(Vector3[] inNormals) => normals = inNormals;
		/// <summary>
		/// Here any channel other than 0 writes uv2, unlike Unity, where channel 1 is uv2, channel
		/// 2 is uv3 and so on, each a separate set.
		/// </summary>
		public void SetUVs(int channel, Vector2[] uvs) { if (channel == 0) uv = uvs; else uv2 = uvs; }
		public void SetColors(Color[] inColors) => colors = inColors;
	}

	public partial class Material
	{
		// Shader.PropertyToID gives no way back to the name, so values set by id are kept under the id.
		public void SetFloat(int nameID, float value) => m_Props["#" + nameID] = value;
	}
}
