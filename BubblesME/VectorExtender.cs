/*
 * Tests whether |x| exceeds |y|, or for 3D vectors whether |x| exceeds |z|. Ties return false.
 */
using UnityEngine;

internal static class VectorExtender
{
    public static bool IsVectorMajX(this Vector2 vector)
    {
        return Mathf.Abs(vector.x) > Mathf.Abs(vector.y);
    }
    public static bool IsVectorMajX(this Vector3 vector)
    {
        return IsVectorMajX(new Vector2(vector.x, vector.z));
    }
}
