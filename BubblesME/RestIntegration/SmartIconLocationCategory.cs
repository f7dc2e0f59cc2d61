/*
 * Where a smart icon sits, with None as the default zero value.
 */
namespace RestIntegration
{
    public enum SmartIconLocationCategory
    {
        None,
        Regular,
        Wall,
        Flooring
    }
}
