namespace RestIntegration
{
    /// <summary>
    /// The realtime service's key, as the server answers it.
    /// </summary>
    public class AblyAPIKeyModel
    {
        public string ablyApiKey { get; set; }
    }
}
