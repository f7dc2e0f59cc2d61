using UnityEngine;

namespace BubblesUtil
{
    /// <summary>
    /// Polygon tests on the floor plane: x and z are read, y is carried through.
    /// </summary>
    public static class GeometricProperties
    {
        /// <summary>
        /// Even-odd test of the point's x and z against the polygon's edges.
        /// </summary>
        public static bool IsPointInsidePolygon(Vector3 point, Vector3[] polygon)
        {
            if (polygon == null || polygon.Length < 3)
            {
                return false;
            }

            bool inside = false;
            for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
            {
                Vector3 a = polygon[i];
                Vector3 b = polygon[j];
                if ((a.z > point.z) != (b.z > point.z) &&
                    point.x < (b.x - a.x) * (point.z - a.z) / (b.z - a.z) + a.x)
                {
                    inside = !inside;
                }
            }

            return inside;
        }

        /// <summary>
        /// The area centroid in x and z, with the average height of the vertices. A polygon with no
        /// area gives the average of its vertices.
        /// </summary>
        public static Vector3 GetPolygonCentroid(Vector3[] polygon)
        {
            if (polygon == null || polygon.Length == 0)
            {
                return Vector3.zero;
            }

            Vector3 average = Vector3.zero;
            foreach (Vector3 v in polygon)
            {
                average += v;
            }
            average /= polygon.Length;

            float area = 0f;
            float cx = 0f;
            float cz = 0f;
            for (int i = 0; i < polygon.Length; i++)
            {
                Vector3 a = polygon[i];
                Vector3 b = polygon[(i + 1) % polygon.Length];
                float cross = a.x * b.z - b.x * a.z;
                area += cross;
                cx += (a.x + b.x) * cross;
                cz += (a.z + b.z) * cross;
            }
            area *= 0.5f;

            if (Mathf.Abs(area) < 1e-6f)
            {
                return average;
            }

            return new Vector3(cx / (6f * area), average.y, cz / (6f * area));
        }
    }
}
