/// <summary>
/// Names three control point modes: Free, Aligned and Mirrored, numbered 0 to 2.
/// </summary>
public enum BezierControlPointMode
{
    Free,
    Aligned,
    Mirrored
}
