/*
 * Stores 3D positions and four-component rotations as plain float properties that Json.NET can
 * serialize, and converts them to and from Unity's Vector3 and Quaternion. Every component set
 * through a constructor or property passes through float6, which rounds it to six significant
 * digits. Values read back, converted or compared are therefore the rounded ones, not the raw
 * inputs.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Extrusion_Raw2Type
{
    public class Point3
    {
        /// <summary>
        /// Each setter replaces the backing float6 and so rounds the value: for example, 1.23456789
        /// is stored as 1.23457.
        /// </summary>
        public float x { get { return xData.data; } set { xData = new float6(value); } }
        public float y { get { return yData.data; } set { yData = new float6(value); } }
        public float z { get { return zData.data; } set { zData = new float6(value); } }

        float6 xData;
        float6 yData;
        float6 zData;

        /// <summary>
        /// Shorthand for writing Point3(0,0,0)
        /// </summary>
        public static Point3 zero
        {
            // Each access builds a new instance, so changing the returned point never alters later
            // results.
            get { return new Point3(0, 0, 0); }
        }
        /// <summary>
        /// Shorthand for writing Point3(1,1,1)
        /// </summary>
        public static Point3 one
        {
            get { return new Point3(1f, 1f, 1f); }
        }
        /// <summary>
        /// Marks the constructor Json.NET calls when deserializing a Point3.
        /// </summary>
        [JsonConstructor]
        public Point3(float xx, float yy, float zz)
        {
            x = xx;
            y = yy;
            z = zz;
        }
        /// <summary>
        /// The vector's components are rounded as they are stored, so ToVector3 may not return the
        /// exact input.
        /// </summary>
        public Point3(Vector3 vector)
        {
            x = vector.x;
            y = vector.y;
            z = vector.z;
        }
        public Point3(Point3 point)
        {
            x = point.x;
            y = point.y;
            z = point.z;
        }
        public Vector3 ToVector3()
        {
            return new Vector3(x, y, z);
        }
        /// <summary>
        /// Compares the rounded components exactly, and a null argument is logged as an error and
        /// returns false. This is an overload, not an override of object.Equals, so == still
        /// compares references.
        /// </summary>
        public bool Equals(Point3 otherPoint)
        {
            if (otherPoint == null)
            {
                Debug.LogError("Other Point is null!");
                return false;
            }
            if (x == otherPoint.x && y == otherPoint.y && z == otherPoint.z)
            {
                return true;
            }
            return false;
        }
    }
    /// <summary>
    /// Uses the same rounded storage as Point3 for four components, which carry a quaternion's x,
    /// y, z and w.
    /// </summary>
    public class Point4
    {
        public float x { get { return xData.data; } set { xData = new float6(value); } }
        public float y { get { return yData.data; } set { yData = new float6(value); } }
        public float z { get { return zData.data; } set { zData = new float6(value); } }
        public float w { get { return wData.data; } set { wData = new float6(value); } }

        float6 xData;
        float6 yData;
        float6 zData;
        float6 wData;

        /// <summary>
        /// Shorthand for writing Point4(0,0,0,1)
        /// </summary>
        public static Point4 identity
        {
            // A zero vector part and a w of 1 match the identity rotation.
            get { return new Point4(0f, 0f, 0f, 1f); }
        }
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
        /// The quaternion is built from the rounded components and is not renormalized here.
        /// </summary>
        public Quaternion ToQuaternion()
        {
            return new Quaternion(x, y, z, w);
        }
        /// <summary>
        /// Same exact comparison and null handling as Point3.Equals.
        /// </summary>
        public bool Equals(Point4 otherPoint)
        {
            if (otherPoint == null)
            {
                Debug.LogError("Other Point is null!");
                return false;
            }
            if (x == otherPoint.x && y == otherPoint.y && z == otherPoint.z && w == otherPoint.w)
            {
                return true;
            }
            return false;
        }
    }
    /// <summary> Class
    /// Stores a float limited to SIX significant digits
    /// </summary>
    public class float6
    {
        public float data { get; private set; }
        /// <summary>
        /// Rounds to six significant digits. For example, 123.456789 has 3 digits left of the
        /// point, so it is scaled by 10^3, rounded to 123457 and divided back to 123.457.
        /// </summary>
        public float6(float value)
        {
            // Magnitudes below 1e-05 are stored as exactly 0, so a value such as 0.000004 vanishes
            // rather than keeping six digits.
            if (value == 0 || Mathf.Abs(value) < 1e-05)
            {
                data = 0;
                return;
            }
            // For 0.00012345, floor(log10) is -4, which gives -3 places left and 9 right, so the
            // value keeps its digits 0.00012345.
            int placesToLeft = Mathf.FloorToInt(Mathf.Log10(Mathf.Abs(value))) + 1;
            int placesToRight = 6 - placesToLeft;
            float powerOf10 = Mathf.Pow(10f, placesToRight);
            data = Mathf.Round(value * powerOf10) / powerOf10;
            // If the rounding produces NaN, as it does for a NaN input, the unrounded input is
            // stored instead.
            if (float.IsNaN(data))
            {
                data = value;
            }
        }
    }
}
