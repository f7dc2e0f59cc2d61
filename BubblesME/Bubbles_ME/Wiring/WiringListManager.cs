/*
 * Switches a wiring popup between its Paths, Runs and RunTypes frames and closes it. Start reads
 * the initial frame name and a run-type filter from popup parameters 1 and 2, then listens for
 * ShowFrame and close messages. Opening Runs passes the stored filter on with
 * RunTypeFilterChanged.
 */
using FendaTo.Framework;
using FendaTo.Framework.Input;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Bubbles_ME.Wiring
{
    public class WiringListManager : MyMonoBehaviour
    {
        [SerializeField] private RectTransform[] Frames;
        [SerializeField] private float TabletYPos;

        [SerializeField] private GameObject PathsFrame;
        [SerializeField] private GameObject RunsFrame;
        [SerializeField] private GameObject RunTypesFrame;
        [SerializeField] private UIPopup UIPopup;

        RunType FilterRunType;

        private void Start()
        {
            string initialFrame = UIPopup.PopupBase.GetPopupParameter<string>(1);
            FilterRunType = UIPopup.PopupBase.GetPopupParameter<RunType>(2);
            ODD_MessengerManaged.AddMessageListener(ShowFrame, "ShowFrame");
            ODD_MessengerManaged.AddMessageListener(OnWiringClose, "OnWiringClose");
            ODD_MessengerManaged.AddMessageListener(OnWiringClose, "ROOM_SETTINGS_ACTIVE", "TOGGLE");
            InitFrame(initialFrame);
        }

        /// <summary>
        /// The frame name comes from the message filter's event type, not from the parameters.
        /// </summary>
        private void ShowFrame(string filter, object[] p)
        {
            string frameName = ODD_MessengerManaged.ParseEventType(filter);
            InitFrame(frameName);
        }

        private void OnWiringClose(string filter, object[] p)
        {
            OnClose();
        }

        /// <summary>
        /// All three frames are hidden first so exactly one ends up shown. Any name other than Runs
        /// or RunTypes, including null, shows Paths.
        /// </summary>
        private void InitFrame(string frameName)
        {
            PathsFrame.SetActive(false);
            RunsFrame.SetActive(false);
            RunTypesFrame.SetActive(false);

            switch (frameName)
            {
                case "Runs":
                    RunsFrame.SetActive(true);
                    ODD_MessengerManaged.SendMessage("RunTypeFilterChanged", "", "WiringListManager", FilterRunType);
                    break;
                case "RunTypes":
                    RunTypesFrame.SetActive(true);
                    break;
                default:
                    PathsFrame.SetActive(true);
                    break;
            }
        }

        /// <summary>
        /// Clears NoDelete and NoMouseZoom before closing, so flags set by input fields or
        /// OnEnterFrame do not outlive the popup.
        /// </summary>
        public void OnClose()
        {
            PopupManager.NoDelete = false;
            PopupManager.NoMouseZoom = false;

            UIPopup.CloseMe();
        }

        /// <summary>
        /// Sets NoMouseZoom until OnExitFrame or OnClose clears it.
        /// </summary>
        public void OnEnterFrame()
        {
            PopupManager.NoMouseZoom = true;
        }

        public void OnExitFrame()
        {
            PopupManager.NoMouseZoom = false;
        }
    }
}
