/*
 * Lists seven frame placements, from single edges and pairs of edges up to Full.
 */
namespace Bitsplash.DatePicker
{
    public enum FrameLayout
    {
        Top,
        Bottom,
        TopAndBottom,
        Right,
        Left,
        RightAndLeft,
        Full
    }
}
