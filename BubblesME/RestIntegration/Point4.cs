using Newtonsoft.Json;
using UnityEngine;

namespace RestIntegration
{
    /// <summary>
    /// A simple Point4 class that is case only for Quaternion rotations for 4x4 Matrix representations
    /// </summary>
    [System.Serializable]
    public class Point4
    {
        // Every float is limited to 6 significant digits
        float6 xData;
        float6 yData;
        float6 zData;
        /// <summary>
        /// As in Point3, each component is rounded to six significant digits when it is assigned.
        /// </summary>
        float6 wData;

        // The primitives are always stored at 6 significant digits. The float accessors are still used by legacy code.
        public float x
        {
            get => xData.data;
            set => xData = new float6(value);
        }

        public float y
        {
            get => yData.data;
            set => yData = new float6(value);
        }

        public float z
        {
            get => zData.data;
            set => zData = new float6(value);
        }

        public float w
        {
            get => wData.data;
            set => wData = new float6(value);
        }

        /// <summary>
        /// This is the identity rotation (x, y, z, w) = (0, 0, 0, 1), matching Quaternion.identity.
        /// </summary>
        public static Point4 identity => new Point4(0, 0, 0, 1);

        [JsonConstructor]
        public Point4(float xx, float yy, float zz, float ww)
        {
            x = xx;
            y = yy;
            z = zz;
            w = ww;
        }

        public Point4(Quaternion quaternion)
        {
            x = quaternion.x;
            y = quaternion.y;
            z = quaternion.z;
            w = quaternion.w;
        }

        public Point4(Point4 point)
        {
            x = point.x;
            y = point.y;
            z = point.z;
            w = point.w;
        }

        /// <summary>
        /// The rounded components are passed through unchanged, so the quaternion may be slightly
        /// off unit length.
        /// </summary>
        public Quaternion ToQuaternion()
        {
            return new Quaternion(x, y, z, w);
        }

        /// <summary>
        /// Point4 does not override Equals(object), GetHashCode or ==, so those still compare
        /// references.
        /// </summary>
        public bool Equals(Point4 otherPoint)
        {
            if (otherPoint == null)
            {
                Debug.LogError("Other Point is null!");
                return false;
            }

            // Comparison here is exact, with no tolerance, after six-digit rounding. A quaternion
            // and its negation represent the same rotation but compare as unequal.
            bool xIsEqual = x == otherPoint.x;
            bool yIsEqual = y == otherPoint.y;
            bool zIsEqual = z == otherPoint.z;
            bool wIsEqual = w == otherPoint.w;

            return xIsEqual && yIsEqual && zIsEqual && wIsEqual;
        }
    }
}
