/*
 * Runs a REST request without holding up the caller and reports the outcome through the event
 * manager. The public entry packs its arguments into an object array, and APIRequester unpacks
 * them by position. PerformAPIRequest then sends the request with the current user's id and client
 * info, and broadcasts the result under returnEvent.
 */
using System.Threading.Tasks;
using DraraVel.Context;
using RestService;

namespace FendaTo.Services
{
    public static class APIService
    {
        #region Public methods

        public static void BackgroundProcessAPIRequest(RequestData request, string returnEvent, string eventType = "")
        {
            // The returned task is discarded, so this method returns before the request finishes;
            // the result reaches listeners only as the broadcast event.
            APIRequester(request, returnEvent, eventType);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Always returns false; a request that throws is logged and broadcast as a failed result (code 0).
        /// </summary>
        private static async Task<bool> APIRequester(params object[] p)
        {
            RequestData request = BasicContext.EventManager.ParseParam<RequestData>(p, 0);
            string returnEvent = BasicContext.EventManager.ParseParam<string>(p, 1);
            string eventType = BasicContext.EventManager.ParseParam<string>(p, 2);
            await PerformAPIRequest(request, returnEvent, eventType);
            return false;
        }

        private static async Task PerformAPIRequest(RequestData request, string returnEvent, string eventType)
        {
            SimpleWebResult result;
            try
            {
                result = await CAPI.PerformRequest(RestIntegration.UserData.User.id, request, RestIntegration.REST.BubblesClientInfo);
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogException(e);
                result = new SimpleWebResult();
            }
            // An empty or null eventType selects the two-argument broadcast; otherwise eventType
            // is passed between the event name and the result.
            if (string.IsNullOrEmpty(eventType))
            {
                BasicContext.EventManager.BroadcastEvent(returnEvent, result);
            }
            else
            {
                BasicContext.EventManager.BroadcastEvent(returnEvent, eventType, result);
            }
        }

        #endregion
    }
}
