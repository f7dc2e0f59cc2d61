/*
 * Plain data types for mesh geometry: a triangle of three positions compared corner by corner, a
 * four-point quad, a quad mesh whose constructor walks a Unity mesh's vertex array three entries
 * at a time to form triangles, and a snapshot of a mesh's arrays, bounds and transform. MeshObject
 * stands alone and holds only what its constructor is given.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DraraVel.Utilities
{
    public class Triangle
    {
        public struct HypotenuseStruct
        {
            public int PointIndexA;
            public int PointIndexB;
            public Vector3 VectorA;
            public Vector3 VectorB;
        }

        /// <summary>
        /// These index slots for the three corners stay at zero, because the constructor fills only
        /// Vectors.
        /// </summary>
        public int[] Points = new int[3];

        public Vector3[] Vectors = new[] {new Vector3(), new Vector3(), new Vector3()};

        /// <summary>
        /// This list is static, so one list is shared by every Triangle rather than held per
        /// instance.
        /// </summary>
        public static List<Vector3> MeshVertices = new List<Vector3>();

        public Triangle(Vector3 p1, Vector3 p2, Vector3 p3)
        {
            Vectors[0] = p1;
            Vectors[1] = p2;
            Vectors[2] = p3;

            SetHypotenuse();
        }

        public HypotenuseStruct Hypotenuse { get; private set; }

        private void SetHypotenuse()
        {
        }

        /// <summary>
        /// Gives true only when both operands are non-null and their corners match position by
        /// position, so (a,b,c) against (b,c,a) is unequal, and two null operands also give false.
        /// </summary>
        public static bool operator ==(Triangle a, Triangle b)
        {
            if (!ReferenceEquals(a, null) && !ReferenceEquals(b, null))
            {
                if (a.Vectors[0] == b.Vectors[0] && a.Vectors[1] == b.Vectors[1] && a.Vectors[2] == b.Vectors[2])
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Mirrors ==, so any null operand gives true, including two nulls.
        /// </summary>
        public static bool operator !=(Triangle a, Triangle b)
        {
            if (!ReferenceEquals(a, null) && !ReferenceEquals(b, null))
            {
                if (a.Vectors[0] == b.Vectors[0] && a.Vectors[1] == b.Vectors[1] && a.Vectors[2] == b.Vectors[2])
                {
                    return false;
                }
            }

            return true;
        }
    }


    public class Quad
    {
        public int[] PointIndices = new int[4];

        public Vector3[] PointVectors = {new Vector3(), new Vector3(), new Vector3(), new Vector3()};
    }

    public class QuadMesh
    {
        public List<Vector3> MeshVertices = new List<Vector3>();

        public Vector3[] Extent = {new Vector3(), new Vector3()};

        public List<int> FaceVertexCounts = new List<int>();

        public List<int> FaceVertexIndices = new List<int>();

        public List<Vector3> Normals = new List<Vector3>();

        public List<Vector3> Points = new List<Vector3>();

        public List<Quad> Quads = new List<Quad>();

        private QuadMesh()
        {
        }


        /// <summary>
        /// Takes vertices in consecutive groups of three, so vertices 0,1,2 make the first triangle
        /// and 3,4,5 the second; the mesh's triangle index buffer is not read.
        /// </summary>
        public QuadMesh(Mesh triMesh)
        {
            var Triangles = new List<Triangle>();
            var i = 0;

            for (i = 0; i < triMesh.vertices.Length;)
            {
                var tri = new Triangle(triMesh.vertices[i++], triMesh.vertices[i++], triMesh.vertices[i++]);
                Triangles.Add(tri);
                if (i >= triMesh.vertices.Length)
                    break;
            }
        }
    }

    public class MeshObject
    {
        public string Name;
        public bool IsReadable;
        public int[] Triangles;
        public int VertexCount;
        public Vector3[] Vertices;
        public Vector3[] Normals;
        public Vector3 MinBounds;
        public Vector3 MaxBounds;
        public Vector3 Position;
        public Quaternion Rotation;
        public Vector3 Scale;

        /// <summary>
        /// Stores the given arrays by reference, so later edits to the caller's arrays show through
        /// here.
        /// </summary>
        public MeshObject(string name, bool isReadable, int[] triangles, int vertexCount, Vector3[] vertices, Vector3[] normals, Vector3 minBounds, Vector3 maxBounds, Vector3 position, Quaternion rotation, Vector3 scale)
        {
            Name = name;
            IsReadable = isReadable;
            Triangles = triangles;
            VertexCount = vertexCount;
            Vertices = vertices;
            Normals = normals;
            MinBounds = minBounds;
            MaxBounds = maxBounds;
            Position = position;
            Rotation = rotation;
            Scale = scale;
        }
    }
}
