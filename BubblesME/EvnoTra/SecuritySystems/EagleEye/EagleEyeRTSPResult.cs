/*
 * Shape of a paged response listing stream records, each with its IDs, type, media type and RTSP
 * and HLS URLs, plus page tokens.
 */
namespace EvnoTra.SecuritySystems.EagleEye
{
    public class EagleEyeRTSPResult
    {
        public string nextPageToken;
        public string prevPageToken;
        public result[] results;

        public class result
        {
            public string id;
            public string type;
            public string deviceId;
            public string mediaType;
            public string rtspUrl;
            public string hlsUrl;
        }
    }
}
