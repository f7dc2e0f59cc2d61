// Stand-in for the Parabox CSG library (no registry serves it). Plain: geometry made only to be drawn, so a
// subtraction passes the first model through unchanged. Vertex and Model keep real data.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Parabox.CSG
{
	[Flags]
	public enum VertexAttributes
	{
		Position = 0x1, Texture0 = 0x2, Texture1 = 0x4, Lightmap = 0x4, Texture2 = 0x8, Texture3 = 0x10,
		Color = 0x20, Normal = 0x40, Tangent = 0x80,
		All = 0xFF
	}

	public struct Vertex
	{
		Vector3 m_Position, m_Normal;
		Color m_Color;
		Vector2 m_UV0, m_UV2;
		Vector4 m_Tangent, m_UV3, m_UV4;
		VertexAttributes m_Attributes;

		public Vector3 position { get => m_Position; set { m_Position = value; m_Attributes |= VertexAttributes.Position; } }
		public Color color { get => m_Color; set { m_Color = value; m_Attributes |= VertexAttributes.Color; } }
		public Vector2 uv0 { get => m_UV0; set { m_UV0 = value; m_Attributes |= VertexAttributes.Texture0; } }
		public Vector3 normal { get => m_Normal; set { m_Normal = value; m_Attributes |= VertexAttributes.Normal; } }
		public Vector4 tangent { get => m_Tangent; set { m_Tangent = value; m_Attributes |= VertexAttributes.Tangent; } }
		public Vector2 uv2 { get => m_UV2; set { m_UV2 = value; m_Attributes |= VertexAttributes.Texture1; } }
		public Vector4 uv3 { get => m_UV3; set { m_UV3 = value; m_Attributes |= VertexAttributes.Texture2; } }
		public Vector4 uv4 { get => m_UV4; set { m_UV4 = value; m_Attributes |= VertexAttributes.Texture3; } }
		public bool hasPosition => HasArrays(VertexAttributes.Position);
		public bool hasColor => HasArrays(VertexAttributes.Color);
		public bool hasUV0 => HasArrays(VertexAttributes.Texture0);
		public bool hasNormal => HasArrays(VertexAttributes.Normal);
		public bool hasTangent => HasArrays(VertexAttributes.Tangent);
		public bool hasUV2 => HasArrays(VertexAttributes.Texture1);
		public bool hasUV3 => HasArrays(VertexAttributes.Texture2);
		public bool hasUV4 => HasArrays(VertexAttributes.Texture3);
		public bool HasArrays(VertexAttributes attribute) => (m_Attributes & attribute) == attribute;
	}

	public sealed class Model
	{
		public Mesh mesh { get; }
		public List<Material> materials { get; }
		public Model(GameObject gameObject)
		{
			var filter = gameObject.GetComponent<MeshFilter>();
			var renderer = gameObject.GetComponent<MeshRenderer>();
			mesh = new Mesh();
			if (filter != null && filter.sharedMesh != null)
			{
				var source = filter.sharedMesh;
				var t = gameObject.transform;
				mesh.vertices = source.vertices.Select(v => t.TransformPoint(v)).ToArray();
				mesh.normals = source.normals.Select(n => t.TransformDirection(n)).ToArray();
				mesh.uv = source.uv;
				mesh.triangles = source.triangles;
			}
			materials = renderer != null ? renderer.sharedMaterials.ToList() : new List<Material>();
		}
	}

	public static class CSG
	{
		public static Model Subtract(Model lhs, Model rhs) => lhs;
		public static Model Subtract(GameObject lhs, GameObject rhs) => Subtract(new Model(lhs), new Model(rhs));
		/// <summary>
		/// Union and Intersect likewise return lhs as it is, where the library builds the union or
		/// intersection of both models.
		/// </summary>
		public static Model Union(Model lhs, Model rhs) => lhs;
		public static Model Intersect(Model lhs, Model rhs) => lhs;
	}
}
