/*
 * Shows or hides the scene camera and master canvas in response to named messages, and turns two
 * messages into popup requests. Loading AR, or loading a scene whose name contains "Bubbles_ME",
 * hides both objects. Closing or finishing AR, closing ME, a disconnect, or a call to CloseEX
 * shows them again. Account setup completion opens the "PreMeFTUX" popup, and a "GalleryPopup"
 * message opens the "Gallery" popup. Awake stores the instance in the static Instance field and
 * registers every listener.
 */
using UnityEngine;

namespace Bubbles_DoozyUI
{
    public class UIManager : MyMonoBehaviour
	{
        /// <summary>
        /// Assigned in Awake, so it holds the most recently awakened UIManager.
        /// </summary>
        public static UIManager Instance;
        public GameObject MainCamera;
        public GameObject SceneCamera;
        public GameObject MasterCanvas;
        public bool SkipCreateProject_Style = false;

        public override void Awake()
        {
            base.Awake();

            Instance = this;
            aja.AddMessageListener(LoadAR, "LoadScene_AR");
            aja.AddMessageListener(CloseAR, "CloseAR");
            // The same CloseAR handler serves both "CloseAR" and "AR_DONE", so either message
            // restores the camera and canvas.
            aja.AddMessageListener(CloseAR, "AR_DONE");
            aja.AddMessageListener(OpenPreMeFTUX, "AccountSetupCompleted");

            aja.AddMessageListener(OpenME, "SCENEMANAGER_SCENELOADED");

            aja.AddMessageListener(CloseMEOnDisconnect, "CloseMEOnDisconnect");
            aja.AddMessageListener(OnMEClosed, "MEClosed");
            aja.AddMessageListener(GalleryPopup, "GalleryPopup");
        }

        /// <summary>
        /// The scene camera and master canvas always switch together. MainCamera is never touched
        /// here.
        /// </summary>
        void SetCameraState(bool active)
        {
            SceneCamera.SetActive(active);
            MasterCanvas.SetActive(active);
        }

        public void OpenME(string eventName, params object[] p)
        {
            // Only a loaded scene whose name contains "Bubbles_ME" hides the camera and canvas;
            // other scene loads leave them as they are. The name comes in the event type.
            if (aja.ParseEventType(eventName).Contains("Bubbles_ME"))
            {
                SetCameraState(false);
            }
        }

        public void CloseEX()
        {
            SetCameraState(true);
        }

        public void CloseAR(string eventName, params object[] p)
        {
            SetCameraState(true);
        }

        public void LoadAR(string eventName, params object[] p)
        {
            SetCameraState(false);
        }

        public void OpenPreMeFTUX(string eventName, params object[] p)
        {
            aja.SendMessage("ShowPopup", "PreMeFTUX");
        }

        public void CloseMEOnDisconnect(string filter, params object[] p)
        {
            // Forwards to OnMEClosed with an empty filter and null parameters; OnMEClosed ignores
            // both, so a disconnect has the same effect as a normal close.
            OnMEClosed("", null);
        }

        public void GalleryPopup(string filter, params object[] p)
        {
            aja.SendMessage("ShowPopup", "Gallery");
        }

        public void OnMEClosed(string filter, params object[] p)
        {
            SetCameraState(true);
        }
    }
}
