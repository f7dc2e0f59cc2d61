namespace RestService
{
    /// <summary>
    /// Client environments, lower case as BuildData's Environment entry is read
    /// </summary>
    public enum ClientEnv
    {
        debug,
        local,
        dev,
        qa,
        sandbox,
        prod
    }
}
