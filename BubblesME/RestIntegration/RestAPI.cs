namespace RestIntegration
{
    /// <summary>
    /// Messages that DesignWithBubblesService handles by sending a server request; the name is the message.
    /// </summary>
    public enum RestAPI
    {
        PatchFloor
    }
}
