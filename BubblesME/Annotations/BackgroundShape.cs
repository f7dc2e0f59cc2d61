/*
 * Picks an annotation background shape: a rectangle, or an arrow pointing left or right.
 */
namespace Annotations
{
    public enum BackgroundShape
    {
        Rectangle,
        ArrowLeft,
        ArrowRight
    }
}
