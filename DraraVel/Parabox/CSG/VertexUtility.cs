/*
 * Converts mesh data between a Unity Mesh, lists of Vertex structs and separate per-attribute
 * arrays. GetVertices builds Vertex structs from a mesh. GetArrays splits a vertex list into
 * arrays, and SetMesh uses it to write a list back into a mesh. Mix interpolates two vertices, and
 * TransformVertex maps a vertex through a Transform. In both GetArrays and SetMesh, only the first
 * vertex decides which attributes a whole list carries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Parabox.CSG
{
	/// <summary>
	/// Extension methods for working with Vertex structs.
	/// </summary>
	internal static class VertexUtility
	{
		/// <summary>
		/// Break a list of vertices into separate, buffer friendly, arrays.
		/// </summary>
		public static void GetArrays(IList<Vertex> vertices,
			out Vector3[] position,
			out Color[] color,
			out Vector2[] uv0,
			out Vector3[] normal,
			out Vector4[] tangent,
			out Vector2[] uv2,
			out List<Vector4> uv3,
			out List<Vector4> uv4)
		{
			// Requests every attribute; each array is still null where the first vertex lacks that
			// attribute.
			GetArrays(vertices,
				out position,
				out color,
				out uv0,
				out normal,
				out tangent,
				out uv2,
				out uv3,
				out uv4,
				VertexAttributes.All);
		}

		/// <summary>
		/// Break a list of vertices into separate, buffer friendly, arrays.
		/// Only vertex attributes specified by the VertexAttributes parameter
		/// will be gathered into arrays.
		/// </summary>
		public static void GetArrays(IList<Vertex> vertices,
			out Vector3[] position,
			out Color[] color,
			out Vector2[] uv0,
			out Vector3[] normal,
			out Vector4[] tangent,
			out Vector2[] uv2,
			out List<Vector4> uv3,
			out List<Vector4> uv4,
			VertexAttributes attributes)
		{
			if (vertices == null)
			{
				throw new ArgumentNullException("vertices");
			}

			int vcount = vertices.Count;

			// The first vertex alone decides which attributes are gathered; later vertices are not
			// checked. An empty list falls back to a default Vertex, and any array created then
			// has length zero.
			Vertex v0 = vcount < 1 ? new Vertex() : vertices[0];

			// The for loop below checks these precomputed values rather than
			// checking each v0 boolean per item.
			bool position_attrib = ((attributes & VertexAttributes.Position) == VertexAttributes.Position) && v0.hasPosition,
				color_attrib = ((attributes & VertexAttributes.Color) == VertexAttributes.Color) && v0.hasColor,
				uv0_attrib = ((attributes & VertexAttributes.Texture0) == VertexAttributes.Texture0) && v0.hasUV0,
				normal_attrib = ((attributes & VertexAttributes.Normal) == VertexAttributes.Normal) && v0.hasNormal,
				tangent_attrib = ((attributes & VertexAttributes.Tangent) == VertexAttributes.Tangent) && v0.hasTangent,
				uv2_attrib = ((attributes & VertexAttributes.Texture1) == VertexAttributes.Texture1) && v0.hasUV2,
				uv3_attrib = ((attributes & VertexAttributes.Texture2) == VertexAttributes.Texture2) && v0.hasUV3,
				uv4_attrib = ((attributes & VertexAttributes.Texture3) == VertexAttributes.Texture3) && v0.hasUV4;

			// An output is allocated only when the mask requests it and the first vertex has it;
			// otherwise it is null. Example: a mask of Position and Normal with a coloured first
			// vertex still leaves color null.
			position = position_attrib ? new Vector3[vcount] : null;
			color = color_attrib ? new Color[vcount] : null;
			uv0 = uv0_attrib ? new Vector2[vcount] : null;
			normal = normal_attrib ? new Vector3[vcount] : null;
			tangent = tangent_attrib ? new Vector4[vcount] : null;
			uv2 = uv2_attrib ? new Vector2[vcount] : null;
			// UV channels 3 and 4 are Lists because Mesh.GetUVs and SetUVs take List<Vector4>;
			// they are filled by Add rather than by index.
			uv3 = uv3_attrib ? new List<Vector4>(vcount) : null;
			uv4 = uv4_attrib ? new List<Vector4>(vcount) : null;

			for(int i = 0; i < vcount; i++)
			{
				if (position_attrib)
					position[i] = vertices[i].position;
				if (color_attrib)
					color[i] = vertices[i].color;
				if (uv0_attrib)
					uv0[i] = vertices[i].uv0;
				if (normal_attrib)
					normal[i] = vertices[i].normal;
				if (tangent_attrib)
					tangent[i] = vertices[i].tangent;
				if (uv2_attrib)
					uv2[i] = vertices[i].uv2;
				if (uv3_attrib)
					uv3.Add(vertices[i].uv3);
				if (uv4_attrib)
					uv4.Add(vertices[i].uv4);
			}
		}

		/// <summary>
		/// Generate an array of Vertex from a Mesh.
		/// </summary>
		public static Vertex[] GetVertices(this Mesh mesh)
		{
			if (mesh == null)
				return null;

			int vertexCount = mesh.vertexCount;

			Vertex[] vertices = new Vertex[vertexCount];

			// Each of these Mesh getters returns a new array, so they are read once here rather
			// than inside the loop.
			Vector3[] m_v = mesh.vertices;
			Color[] m_c = mesh.colors;
			Vector3[] m_n = mesh.normals;
			Vector4[] m_t = mesh.tangents;
			Vector2[] m_u0 = mesh.uv;
			Vector2[] m_u2 = mesh.uv2;
			List<Vector4> m_u3 = new List<Vector4>();
			List<Vector4> m_u4 = new List<Vector4>();

			// UV channel indices are zero-based, so channel 2 holds uv3 and channel 3 holds uv4.
			mesh.GetUVs(2, m_u3);
			mesh.GetUVs(3, m_u4);

			// A channel is copied only when its length matches the vertex count. Example: a
			// 24-vertex mesh with no colours returns an empty colour array, so cReady is false and
			// color stays unset on every Vertex.
			bool vReady = m_v != null && m_v.Length == vertexCount,
				cReady = m_c != null && m_c.Length == vertexCount,
				nReady = m_n != null && m_n.Length == vertexCount,
				tReady = m_t != null && m_t.Length == vertexCount,
				u0Ready = m_u0 != null && m_u0.Length == vertexCount,
				u2Ready = m_u2 != null && m_u2.Length == vertexCount,
				u3Ready = m_u3.Count == vertexCount,
				u4Ready = m_u4.Count == vertexCount;

			for(int i = 0; i < vertexCount; i++)
			{
				vertices[i] = new Vertex();

				if(vReady) vertices[i].position = m_v[i];
				if(cReady) vertices[i].color = m_c[i];
				if(nReady) vertices[i].normal = m_n[i];
				if(tReady) vertices[i].tangent = m_t[i];
				if(u0Ready) vertices[i].uv0 = m_u0[i];
				if(u2Ready) vertices[i].uv2 = m_u2[i];
				if(u3Ready) vertices[i].uv3 = m_u3[i];
				if(u4Ready) vertices[i].uv4 = m_u4[i];
			}

			return vertices;
		}

		/// <summary>
		/// Unpack a list of vertices into a mesh.
		/// </summary>
		public static void SetMesh(Mesh mesh, IList<Vertex> vertices)
		{
			if (mesh == null)
				throw new ArgumentNullException("mesh");

			if (vertices == null)
				throw new ArgumentNullException("vertices");

			Vector3[] m_v = null, m_n = null;
			Color[] m_c = null;
			Vector2[] m_u0 = null, m_u2 = null;
			Vector4[] m_t = null;
			List<Vector4> m_u3 = null, m_u4 = null;

			GetArrays(vertices, out m_v, out m_c, out m_u0, out m_n, out m_t, out m_u2, out m_u3, out m_u4);

			// Clear drops the old channels and triangle indices before the new arrays are
			// assigned; no triangles are written here.
			mesh.Clear();

			Vertex v0 = vertices.Count < 1 ? new Vertex() : vertices[0];

			// These checks repeat GetArrays' conditions, so each assigned array is non-null.
			if(v0.hasPosition) mesh.vertices = m_v;
			if(v0.hasColor) mesh.colors = m_c;
			if(v0.hasUV0) mesh.uv = m_u0;
			if(v0.hasNormal) mesh.normals = m_n;
			if(v0.hasTangent) mesh.tangents = m_t;
			if(v0.hasUV2) mesh.uv2 = m_u2;
			if(v0.hasUV3) if(m_u3 != null) mesh.SetUVs(2, m_u3);
			if(v0.hasUV4) if(m_u4 != null) mesh.SetUVs(3, m_u4);
		}

		/// <summary>
		/// Lerp every float in the vertex.
		/// </summary>
		public static Vertex Mix(this Vertex x, Vertex y, float weight)
		{
			// The weight runs from x (0) to y (1). Example: 0.25 gives position = 0.75·x + 0.25·y.
			// An attribute present on only one side is copied unblended; position is always
			// blended.
			float it = 1f - weight;

			Vertex v = new Vertex();

			v.position = x.position * it + y.position * weight;

			if (x.hasColor && y.hasColor)
				v.color = x.color * it + y.color * weight;
			else if (x.hasColor)
				v.color = x.color;
			else if (y.hasColor)
				v.color = y.color;

			if (x.hasNormal && y.hasNormal)
				v.normal = x.normal * it + y.normal * weight;
			else if (x.hasNormal)
				v.normal = x.normal;
			else if (y.hasNormal)
				v.normal = y.normal;

			if (x.hasTangent && y.hasTangent)
				v.tangent = x.tangent * it + y.tangent * weight;
			else if (x.hasTangent)
				v.tangent = x.tangent;
			else if (y.hasTangent)
				v.tangent = y.tangent;

			if (x.hasUV0 && y.hasUV0)
				v.uv0 = x.uv0 * it + y.uv0 * weight;
			else if (x.hasUV0)
				v.uv0 = x.uv0;
			else if (y.hasUV0)
				v.uv0 = y.uv0;

			if (x.hasUV2 && y.hasUV2)
				v.uv2 = x.uv2 * it + y.uv2 * weight;
			else if (x.hasUV2)
				v.uv2 = x.uv2;
			else if (y.hasUV2)
				v.uv2 = y.uv2;

			if (x.hasUV3 && y.hasUV3)
				v.uv3 = x.uv3 * it + y.uv3 * weight;
			else if (x.hasUV3)
				v.uv3 = x.uv3;
			else if (y.hasUV3)
				v.uv3 = y.uv3;

			if (x.hasUV4 && y.hasUV4)
				v.uv4 = x.uv4 * it + y.uv4 * weight;
			else if (x.hasUV4)
				v.uv4 = x.uv4;
			else if (y.hasUV4)
				v.uv4 = y.uv4;

			return v;
		}

		/// <summary>
		/// Position goes through TransformPoint, which applies translation, rotation and scale. The
		/// normal goes through TransformDirection, which applies rotation only. The tangent's xyz
		/// is rotated, and its w is added back because the Vector3-to-Vector4 cast sets w to 0.
		/// </summary>
		public static Vertex TransformVertex(this Transform transform, Vertex vertex)
		{
			Vertex o = new Vertex();

			if (vertex.HasArrays(VertexAttributes.Position))	o.position	= transform.TransformPoint(vertex.position);
			if (vertex.HasArrays(VertexAttributes.Color))		o.color		= vertex.color;
			if (vertex.HasArrays(VertexAttributes.Normal))		o.normal	= transform.TransformDirection(vertex.normal);
			if (vertex.HasArrays(VertexAttributes.Tangent))		o.tangent	= (Vector4)(transform.rotation * (Vector3)vertex.tangent) + new Vector4(0f, 0f, 0f, vertex.tangent.w);
			if (vertex.HasArrays(VertexAttributes.Texture0))	o.uv0		= vertex.uv0;
			if (vertex.HasArrays(VertexAttributes.Texture1))	o.uv2		= vertex.uv2;
			if (vertex.HasArrays(VertexAttributes.Texture2))	o.uv3		= vertex.uv3;
			if (vertex.HasArrays(VertexAttributes.Texture3))	o.uv4		= vertex.uv4;

			return o;
		}
	}
}
