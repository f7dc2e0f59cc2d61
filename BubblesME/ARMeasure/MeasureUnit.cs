/*
 * Lists the measurement units CM through YD as 0 to 4, then None as 5.
 */
namespace ARMeasure
{
    public enum MeasureUnit
    {
        CM, // Default
        M,
        FT,
        IN,
        YD,

        None
    }
}
