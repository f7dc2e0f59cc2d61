using Newtonsoft.Json;
using UnityEngine;

namespace RestIntegration
{
    /// <summary>
    /// A simple Point class that overrides its own hash and equality for comparisons, since Vector3 and Quaternion structs cannot override hash codes.
    /// Used mostly for Dictionary keys.
    /// </summary>
    [System.Serializable]
    public class Point3
    {
        // Every float is limited to 6 significant digits
        float6 xData;
        /// <summary>
        /// A field stays null until its setter runs. Every constructor sets all three, so the
        /// getters do not see null after construction.
        /// </summary>
        float6 yData;
        float6 zData;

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

        /// <summary>
        /// This tolerance is per instance, so a == b and b == a can differ if the two points were
        /// built with different tolerances.
        /// </summary>
        float FloatTolerance;

        /// <summary>
        /// The zero and one properties return a new instance on every access, so callers may change
        /// the result without affecting other users.
        /// </summary>
        public static Point3 zero => new Point3(0f, 0f, 0f, 1e-05f);

        public static Point3 one => new Point3(1f, 1f, 1f, 1e-05f);

        [JsonConstructor]
        public Point3(float xx, float yy, float zz, float floatTolerance = 1e-05f)
        {
            x = xx;
            y = yy;
            z = zz;
            FloatTolerance = floatTolerance;
        }

        public Point3(Vector3 vector, float floatTolerance = 1e-05f)
        {
            x = vector.x;
            y = vector.y;
            z = vector.z;
            FloatTolerance = floatTolerance;
        }

        public Point3(Point3 point, float floatTolerance = 1e-05f)
        {
            x = point.x;
            y = point.y;
            z = point.z;
            FloatTolerance = floatTolerance;
        }

        public Vector3 ToVector3()
        {
            return new Vector3(x, y, z);
        }

        public bool Equals(Point3 otherPoint)
        {
            if (otherPoint == null)
            {
                Debug.LogError("Other Point is null!");
                return false;
            }

            // Tolerance comparison uses this instance's FloatTolerance only. The other point's
            // tolerance is ignored.
            bool xIsEqual = MathUtils.FaultTolerantEquals(x, otherPoint.x, FloatTolerance);
            bool yIsEqual = MathUtils.FaultTolerantEquals(y, otherPoint.y, FloatTolerance);
            bool zIsEqual = MathUtils.FaultTolerantEquals(z, otherPoint.z, FloatTolerance);

            return xIsEqual && yIsEqual && zIsEqual;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            Point3 p = obj as Point3;
            if (p == null)
            {
                return false;
            }

            return Equals(p);
        }

        public static bool operator ==(Point3 point1, Point3 point2)
        {
            // Casting to object avoids calling this operator again. The static object.Equals
            // returns true when both are null and false when only one is.
            if ((object)point1 == null || (object)point2 == null)
                return Equals(point1, point2);

            return point1.Equals(point2);
        }

        public static bool operator !=(Point3 point1, Point3 point2)
        {
            if ((object)point1 == null || (object)point2 == null)
                return !Equals(point1, point2);

            return !point1.Equals(point2);
        }

        /// <summary>
        /// Equals allows tolerance, so two equal points can hold different rounded floats, and no
        /// coordinate can go into the hash without splitting them. Every point hashes alike and
        /// Equals tells Dictionary keys apart.
        /// </summary>
        public override int GetHashCode()
        {
            return 13;
        }
    }
}
