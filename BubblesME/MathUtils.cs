/*
 * Extension helpers that convert lengths between meters, inches, feet and centimeters, clamp
 * floats and Vector2 components, compare floats within a tolerance, take a float's sign and
 * multiply Vector3s component by component.
 */
using System;
using UnityEngine;

public static class MathUtils
{
    public static float MeterToInch(this float val)
    {
        return val * 39.37008f;
    }

    public static float InchesToMeters(this float val)
    {
        return val / 39.37008f;
    }

    public static float MetersToFeet(this float val)
    {
        return val * 3.28084f;
    }

    public static float FeetToMeters(this float val)
    {
        return val / 3.28084f;
    }

    public static float CentiMetersToInch(this float val)
    {
        return val / 2.54f;
    }

    public static float InchesToCentiMeters(this float val)
    {
        return val * 2.54f;
    }
    public static float Min(this float val, float min)
    {
        // Raises val to at least min. Values at or above min pass through unchanged.
        return val < min ? min : val;
    }

    public static float Max(this float val, float max)
    {
        return val > max ? max : val;
    }

    public static float Range(this float val, float min, float max)
    {
        // Caps the value first, then raises it. With min 0 and max 3, val 5 becomes 3. With min 4
        // and max 2, val 5 becomes 2 and then 4, so min wins.
        return val.Max(max).Min(min);
    }

    public static Vector2 MinX(this Vector2 val, float min)
    {
        return new Vector2(val.x.Min(min), val.y);
    }

    public static Vector2 MinY(this Vector2 val, float min)
    {
        return new Vector2(val.x, val.y.Min(min));
    }

    public static Vector2 Min(this Vector2 val, float min)
    {
        return new Vector2(val.x.Min(min), val.y.Min(min));
    }

    public static bool FaultTolerantEquals(this float val1, float val2, double tolerance = 1.5E-07)
    {
        float num = Math.Abs(val1 - val2);
        // First the absolute difference is checked. Failing that, it is checked against tolerance
        // times the larger magnitude. For example, 2000000 and 2000000.25 differ by 0.25, but the
        // limit is about 0.3, so they count as equal.
        if (num <= tolerance)
        {
            return true;
        }
        double num2 = (double)Math.Max(Math.Abs(val1), Math.Abs(val2)) * tolerance;
        return num <= num2;
    }

    public static float SignedMagnitude(this float val)
    {
        // Zero, negative zero and NaN give 1, because none of them compares below 0f.
        return (float)((val < 0f) ? -1 : 1);
    }

    public static Vector3 Multiply(this Vector3 a, Vector3 b)
    {
        return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
    }
}
