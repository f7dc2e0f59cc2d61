namespace RestIntegration
{
    /// <summary>
    /// Property type of a project, kept by name in the project's attributes; the toggles follow this order.
    /// </summary>
    public enum ProjectProperty
    {
        Residential,
        Commercial
    }
}
