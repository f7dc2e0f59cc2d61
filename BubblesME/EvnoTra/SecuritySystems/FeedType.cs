namespace EvnoTra.SecuritySystems
{
    /// <summary>
    /// Sent by name to the camera service.
    /// </summary>
    public enum FeedType
    {
        main,
        preview
    }
}
