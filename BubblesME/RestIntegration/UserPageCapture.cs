using UnityEngine;

namespace RestIntegration
{
    /// <summary>
    /// Records which page the user is on; the entry goes into the log that LogManager keeps and posts.
    /// </summary>
    public static class UserPageCapture
    {
        public static void CaptureCurrentUserPage(this DesignWithBubblesService service, string page)
        {
            Debug.Log(LogManager.LogFilter + ", User page: " + page);
        }
    }
}
