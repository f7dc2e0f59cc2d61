namespace RestIntegration
{
    /// <summary>
    /// Purpose of a project, kept by name in the project's attributes; the toggles follow this order.
    /// </summary>
    public enum ProjectPurpose
    {
        NewBuild,
        Remodel,
        Decorate
    }
}
