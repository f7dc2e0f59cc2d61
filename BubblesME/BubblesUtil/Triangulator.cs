using System.Collections.Generic;
using UnityEngine;

namespace BubblesUtil
{
    /// <summary>
    /// Splits a simple polygon into triangles by ear clipping. The indices refer to the points given
    /// to the constructor, and each triangle winds clockwise, so a polygon laid on the floor plane
    /// (x, z) faces up.
    /// </summary>
    public class Triangulator
    {
        private readonly List<Vector2> m_Points;

        public Triangulator(Vector2[] points)
        {
            m_Points = new List<Vector2>(points ?? new Vector2[0]);
        }

        public int[] Triangulate()
        {
            List<int> indices = new List<int>();

            int n = m_Points.Count;
            if (n < 3)
            {
                return indices.ToArray();
            }

            // The working list runs counter-clockwise, whatever the order of the input.
            List<int> polygon = new List<int>(n);
            if (Area() > 0)
            {
                for (int v = 0; v < n; v++)
                    polygon.Add(v);
            }
            else
            {
                for (int v = n - 1; v >= 0; v--)
                    polygon.Add(v);
            }

            // Each pass over the remaining points must clip an ear; a pass without one means the
            // polygon is not simple, and what was clipped so far is returned.
            int guard = 2 * polygon.Count;
            int i = 0;
            while (polygon.Count > 2)
            {
                if (guard-- <= 0)
                {
                    break;
                }

                int count = polygon.Count;
                int prev = polygon[(i + count - 1) % count];
                int curr = polygon[i % count];
                int next = polygon[(i + 1) % count];

                if (IsEar(polygon, prev, curr, next))
                {
                    indices.Add(prev);
                    indices.Add(next);
                    indices.Add(curr);
                    polygon.RemoveAt(i % count);
                    guard = 2 * polygon.Count;
                }
                else
                {
                    i++;
                }

                i %= polygon.Count;
            }

            return indices.ToArray();
        }

        private float Area()
        {
            float area = 0f;
            for (int p = m_Points.Count - 1, q = 0; q < m_Points.Count; p = q++)
            {
                area += m_Points[p].x * m_Points[q].y - m_Points[q].x * m_Points[p].y;
            }
            return area * 0.5f;
        }

        private bool IsEar(List<int> polygon, int prev, int curr, int next)
        {
            Vector2 a = m_Points[prev];
            Vector2 b = m_Points[curr];
            Vector2 c = m_Points[next];

            // A reflex or flat corner is no ear.
            if (Cross(b - a, c - b) <= Mathf.Epsilon)
            {
                return false;
            }

            foreach (int v in polygon)
            {
                if (v == prev || v == curr || v == next)
                {
                    continue;
                }
                if (IsInsideTriangle(m_Points[v], a, b, c))
                {
                    return false;
                }
            }

            return true;
        }

        private static float Cross(Vector2 u, Vector2 v)
        {
            return u.x * v.y - u.y * v.x;
        }

        private static bool IsInsideTriangle(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
        {
            return Cross(b - a, p - a) >= 0f && Cross(c - b, p - b) >= 0f && Cross(a - c, p - c) >= 0f;
        }
    }
}
