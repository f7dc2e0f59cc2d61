namespace EvnoTra.SecuritySystems
{
    /// <summary>
    /// Sent by name to the camera service, which answers with the matching url field (rtspUrl, hlsUrl).
    /// </summary>
    public enum FeedFormat
    {
        rtsp,
        hls
    }
}
