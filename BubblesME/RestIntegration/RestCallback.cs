namespace RestIntegration
{
    /// <summary>
    /// Messages that carry a server request's result back; the name is the message.
    /// </summary>
    public enum RestCallback
    {
        PatchFloorResult
    }
}
