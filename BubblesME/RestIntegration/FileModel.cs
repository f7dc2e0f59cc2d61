namespace RestIntegration
{
    [System.Serializable]
    public class FileModel
    {
        public string UuId { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// URL is filled from attributes.uri.url when parsed from the service. localPath tells
        /// which kind of URL is held.
        /// </summary>
        public string URL { get; set; } //This can either be an absolute URL for downloads, or a local path to data within the App
        public bool localPath { get; set; }//will mark if the asset is local or not
    }
}
