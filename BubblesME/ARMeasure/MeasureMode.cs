/*
 * Lists AR measure modes for length, angle and height, plus None.
 */
namespace ARMeasure
{
    public enum MeasureMode
    {
        MeasureLength,
        MeasureAngle,
        MesureHeight,
        None
    }
}
