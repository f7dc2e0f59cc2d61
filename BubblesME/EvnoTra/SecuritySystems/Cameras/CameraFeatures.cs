/*
 * Plain data holders for camera setup: one holds a camera id, a demo feed address and test
 * connection details, and the other holds endpoint and access-token fields.
 */
namespace EvnoTra.SecuritySystems.Cameras
{
    public class CameraMetadata
    {
        public string id;
        
        public string demoFeedURL;
        
        public string eagleEyeTestBearerToken;
        public string eagleEyeTestBaseURL;
    }
    
    public class CameraAuthData
    {
        public string id;
        public string workspaceId;
        public string projectId;
        public string url;
        public int port;
        public string access_token;
        public int expires_in;
    }
}
