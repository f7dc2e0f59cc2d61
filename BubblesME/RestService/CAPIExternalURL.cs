namespace RestService
{
    /// <summary>
    /// Response from the API containing external data sent by the admin site
    /// </summary>
    public class CAPIExternalURL
    {
        /// <summary>
        /// Name of the URL
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The URL that asset libraries should make requests to
        /// </summary>
        public string URL { get; set; }
    }
}
