/*
 * Turns a UI Button into one of several global actions, chosen by the serialized Type, and on
 * click broadcasts a Bubbles "ShowPopup" message naming the popup to open. The handler that
 * matches Type is attached in OnEnable and detached in OnDisable, so Show and Hide, which toggle
 * the GameObject, also attach and detach it.
 */
using UnityEngine;
using UnityEngine.UI;
using Bubbles;
using TMPro;
using DG.Tweening;
using RestIntegration.Metadata;
using RestIntegration;

namespace Bubbles
{
    /// <summary>
    /// RequireComponent makes sure the GetComponent&lt;Button&gt; call in Awake finds a Button.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class GlobalButton : MyMonoBehaviour
    {
        /// <summary>
        /// Type is read in both OnEnable and OnDisable, so a listener is removed only if Type is
        /// the same at both points. A value not listed in the switches gets no click handler.
        /// </summary>
        public Enums.eGlobalButtonType Type;
        private Button TargetButton;

        public override void Awake()
        {
            base.Awake();

            // Keeps a reference that is already set; otherwise it takes the Button on this same
            // GameObject.
            if (TargetButton == null)
            {
                TargetButton = GetComponent<Button>();
            }
        }

        /// <summary>
        /// Because this is paired with OnDisable, each enable adds one handler and each disable
        /// removes it, so repeated Show/Hide calls don't stack duplicate listeners.
        /// </summary>
        private void OnEnable()
        {
            switch (Type)
            {
                case Enums.eGlobalButtonType.ACCOUNT_SETTINGS:
                    TargetButton.onClick.AddListener(OnEvent_AccountSettings);
                    break;
                case Enums.eGlobalButtonType.MESSAGE_CENTER:
                    TargetButton.onClick.AddListener(OnEvent_MessageCenter);
                    break;
                case Enums.eGlobalButtonType.NEW_FLOOR:

                    TargetButton.onClick.AddListener(OnEvent_NewFloor);
                    break;
                case Enums.eGlobalButtonType.NEW_FOLDER:

                    TargetButton.onClick.AddListener(OnEvent_NewFolder);
                    break;
                case Enums.eGlobalButtonType.NEW_PROJECT:

                    TargetButton.onClick.AddListener(OnEvent_NewProject);
                    break;
            }
        }

        private void OnDisable()
        {
            switch (Type)
            {
                case Enums.eGlobalButtonType.ACCOUNT_SETTINGS:
                    TargetButton.onClick.RemoveListener(OnEvent_AccountSettings);
                    break;
                case Enums.eGlobalButtonType.MESSAGE_CENTER:
                    TargetButton.onClick.RemoveListener(OnEvent_MessageCenter);
                    break;
                case Enums.eGlobalButtonType.NEW_FLOOR:

                    TargetButton.onClick.RemoveListener(OnEvent_NewFloor);
                    break;
                case Enums.eGlobalButtonType.NEW_FOLDER:

                    TargetButton.onClick.RemoveListener(OnEvent_NewFolder);

                    break;
                case Enums.eGlobalButtonType.NEW_PROJECT:

                    TargetButton.onClick.RemoveListener(OnEvent_NewProject);
                    break;
            }
        }

        public void OnEvent_AccountSettings()
        {
            Bubbles.SendMessage("ShowPopup", "WorkspacesMenu");
        }

        public void OnEvent_MessageCenter()
        {
            Bubbles.SendMessage("ShowPopup", "MessageCenter");
        }

        /// <summary>
        /// These three handlers pass the popup name in the fourth position, after two empty
        /// strings, unlike the account and message handlers.
        /// </summary>
        public void OnEvent_NewFloor()
        {
            Bubbles.SendMessage("ShowPopup", "", "", "NewFloor");
        }

        public void OnEvent_NewFolder()
        {
            Bubbles.SendMessage("ShowPopup", "", "", "NewFolder");
        }

        public void OnEvent_NewProject()
        {
            Bubbles.SendMessage("ShowPopup", "", "", "CreateProject_Project");
        }

        /// <summary>
        /// Activating the object runs OnEnable, which attaches the click handler; Hide runs
        /// OnDisable, which detaches it.
        /// </summary>
        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
