/*
 * Kinds of smart icon, with None as the default zero value.
 */
namespace RestIntegration
{
    public enum SmartIconType
    {
        None,
        Design,
        Golden,
        Project
    }
}
