/*
 * Keeps the latest show-infos flag and relays it. Every marker gets it through "TelneliaInfoShow",
 * and a single id's marker gets it when "TelneliaManagerInfoWallPlacement" arrives.
 */
using UnityEngine;
using DraraVel.Eventing;

namespace Telnelia
{
    public class TelneliaManager : MyMonoBehaviour
    {
        private bool ShowInfos;

        private void Start()
        {
            ShowInfos = false;

            ODD.AddMessageListener(TelneliaManagerShowInfos, "TelneliaManagerShowInfos", "", "");
            ODD.AddMessageListener(TelneliaManagerInfoWallPlacement, "TelneliaManagerInfoWallPlacement", "", "");
        }

        private void TelneliaManagerShowInfos(string filter, object[] p)
        {
            ShowInfos = ODD.ParseParam<bool>(p, 0);
            ODD.SendMessage("TelneliaInfoShow", "", "", ShowInfos);
        }

        private void TelneliaManagerInfoWallPlacement(string fitler, object[] p)
        {
            string Id = ODD.ParseParam<string>(p, 0);
            // Sends the stored flag, which stays false until the first "TelneliaManagerShowInfos"
            // message arrives.
            ODD.SendMessage("TelneliaDoorLockOrUnlockWallPlacementShow", Id, "", ShowInfos);
        }
    }
}
