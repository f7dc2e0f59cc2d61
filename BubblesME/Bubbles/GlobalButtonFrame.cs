/*
 * Drives the "+" menu of global buttons. It collects its child GlobalButton components, decides
 * from the user's role whether the frame may appear, and picks which buttons show for the current
 * view. At Start it registers as the static Instance, hides every button, disables the frame Image
 * and starts a coroutine that waits for the current workspace node before it checks the
 * CREATE_CHILDREN permission. Bubbles messages reach it later: "CheckCreateChildrenPermissions"
 * reruns that check for a given node, "CardViewIsEmpty" toggles the start-here label, and
 * "CloseGlobalButtonFrame" flips the popup. ShowButtons picks the floor-view set for projects and
 * the project-view set for all other node types.
 */
using System.Collections.Generic;
using Bubbles;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using RestIntegration;
using DraraVel.Eventing;
using static Bubbles.Bubbles;
using RestIntegration.Metadata;
using System.Collections;

namespace Bubbles
{
    public class GlobalButtonFrame : MyMonoBehaviour
    {
        [Header("CORE")]
        [SerializeField]
        private List<GlobalButton> GlobalButtons;
        [SerializeField]
        private Image GlobalFrame;
        [SerializeField]
        private GameObject PopupContainer;
        [SerializeField]
        private GameObject Plus;
        [SerializeField]
        private GameObject BackgroundOverlay;
        [SerializeField]
        private GameObject StartHereContainer;

        /// <summary>
        /// Set in Init, so Instance stays null until this component's Start has run, and any later
        /// instance overwrites it.
        /// </summary>
        private static GlobalButtonFrame instance;
        public static GlobalButtonFrame Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Flips the overlay and the popup container, each from its own current state. It then
        /// tweens the frame colour and the plus icon over 0.25 seconds: when open, the plus rotates
        /// to 45 degrees, and when closed it goes back to 0. The nav overlay message is sent on
        /// every call, whether opening or closing.
        /// </summary>
        public void ToggleButtonActive()
        {
            BackgroundOverlay.SetActive(!BackgroundOverlay.activeSelf);
            PopupContainer.SetActive(!PopupContainer.activeSelf);

            Bubbles.SendMessage("ActivateGlobalButtonNavOverlay");
            if (PopupContainer.activeSelf == true)
            {
                GlobalFrame.DOColor(new Color32(209, 209, 214, 255), 0.25f);
                Plus.transform.DORotateQuaternion(Quaternion.Euler(0, 0, 45), 0.25f);
            }
            else
            {
                GlobalFrame.DOColor(new Color32(0, 103, 126, 255), 0.25f);
                Plus.transform.DORotateQuaternion(Quaternion.Euler(0, 0, 0), 0.25f);
            }
        }

        private void Init()
        {
            instance = this;

            // Children are scanned only when the inspector list is unset or empty.
            if (GlobalButtons == null || GlobalButtons.Count == 0)
            {
                GlobalButtons = GetGlobalButtons();
            }

            if (GlobalFrame == null)
            {
                GlobalFrame = this.GetComponent<Image>();
            }

            // At startup the permission check runs at workspace level.
            StartCoroutine(EnableGlobalButtonsIfPermitted(NodeType.Workspace));

            AddMessageListener(CloseGlobalButtonFrame, "CloseGlobalButtonFrame");
            AddMessageListener(ToggleEmptyLabel, "CardViewIsEmpty");
            AddMessageListener(OnCheckChildrenCreatePermissions, "CheckCreateChildrenPermissions");

            // Reset hides every button and HideFrame only disables the Image, so the GameObject
            // stays active and the message listeners registered above keep receiving.
            Reset();
            HideFrame();
        }

        private void OnCheckChildrenCreatePermissions(string filter, object[] p)
        {
            // Expects a NodeModel in slot 0 of the message parameters.
            NodeModel node = p.ParseParam<NodeModel>(0);
            
            // Unity cannot start a coroutine on an inactive GameObject, so the object is activated
            // first.
            if (this.gameObject.activeInHierarchy == false)
            {
                this.gameObject.SetActive(true);
            }

            StartCoroutine(EnableGlobalButtonsIfPermitted(node.Type));
        }

        /// <summary>
        /// Each case polls once per frame, at end of frame, until the matching current node in
        /// UserData is set; it keeps waiting for as long as that node stays null. It then asks
        /// RoleData whether the current user's role on that node grants CREATE_CHILDREN. Any other
        /// node type leaves permitted false. The result sets the active state of the frame Image's
        /// GameObject, so a denied check hides it.
        /// </summary>
        private IEnumerator EnableGlobalButtonsIfPermitted(NodeType nodeType)
        {
            bool permitted = false;

            switch (nodeType)
            {
                case NodeType.Workspace:

                    while (UserData.CurrentWorkspaceNode == null)
                    {
                        yield return new WaitForEndOfFrame();
                    }

                    permitted = RoleData.IsPermitted(UserData.CurrentWorkspaceNode.CurrentUserRoleID, Permissions.CREATE_CHILDREN);

                    break;

                case NodeType.Folder:

                    while (UserData.CurrentFolderNode == null)
                    {
                        yield return new WaitForEndOfFrame();
                    }

                    permitted = RoleData.IsPermitted(UserData.CurrentFolderNode.CurrentUserRoleID, Permissions.CREATE_CHILDREN);

                    break;

                case NodeType.Project:

                    while (UserData.CurrentProjectNode == null)
                    {
                        yield return new WaitForEndOfFrame();
                    }

                    permitted = RoleData.IsPermitted(UserData.CurrentProjectNode.CurrentUserRoleID, Permissions.CREATE_CHILDREN);

                    break;
                default:
                    break;
            }
            // When GlobalFrame was taken from this object's own Image in Init, this line activates
            // or deactivates this object itself.
            GlobalFrame.gameObject.SetActive(permitted);
        }

        public void Start()
        {
            Init();
        }

        private void ToggleEmptyLabel(string eventFilter, params object[] p)
        {
            // Casts slot 0 to bool, so a missing or non-bool value throws.
            bool showLabel = (bool)p[0];

            if (showLabel == true)
            {
                StartHereContainer.SetActive(true);
            }
            else
            {
                StartHereContainer.SetActive(false);
            }
        }

        /// <summary>
        /// Ignores its parameters; each message flips the popup state exactly as ToggleButtonActive
        /// does.
        /// </summary>
        private void CloseGlobalButtonFrame(string eventFilter, params object[] p)
        {
            ToggleButtonActive();
        }

        private void ShowFrame()
        {
            GlobalFrame.enabled = true;
        }

        private void HideFrame()
        {
            GlobalFrame.enabled = false;
        }

        private void Reset()
        {
            if (GlobalButtons == null)
            {
                return;
            }
            foreach (GlobalButton globalButton in GlobalButtons)
            {
                HideButton(globalButton);
            }
        }

        private void ShowButton(GlobalButton button)
        {
            button.Show();
        }

        private void HideButton(GlobalButton button)
        {
            button.Hide();
        }

        /// <summary>
        /// Checks only direct children, in hierarchy order; deeper descendants are not collected.
        /// </summary>
        private List<GlobalButton> GetGlobalButtons()
        {
            List<GlobalButton> buttons = new List<GlobalButton>();

            for (int i = 0; i < this.transform.childCount; i++)
            {
                if (this.transform.GetChild(i).GetComponent<GlobalButton>())
                {
                    buttons.Add(this.transform.GetChild(i).GetComponent<GlobalButton>());
                }
            }
            return buttons;
        }

        /// <summary>
        /// Re-enables the frame Image only if it is disabled; the buttons themselves are left to
        /// the caller.
        /// </summary>
        private void ShowButtons_Init()
        {
            if (GlobalButtons == null)
            {
                return;
            }
            if (GlobalFrame.enabled == false)
            {
                ShowFrame();
            }
        }

        /// <summary>
        /// Project nodes get the floor-view set; workspace, folder and any other type get the
        /// project-view set.
        /// </summary>
        public void ShowButtons(NodeType nodeType)
        {
            ShowButtons_Init();

            if (nodeType == NodeType.Project)
                ShowButtons_FloorView();
            else ShowButtons_ProjectView();
            
        }

        /// <summary>
        /// Shows NEW_PROJECT and NEW_FOLDER and hides every other button. Called directly, unlike
        /// through ShowButtons, it does not enable the frame Image.
        /// </summary>
        public void ShowButtons_ProjectView()
        {
            foreach (GlobalButton globalButton in GlobalButtons)
            {
                if (globalButton.Type == Enums.eGlobalButtonType.NEW_PROJECT || globalButton.Type == Enums.eGlobalButtonType.NEW_FOLDER)
                {
                    ShowButton(globalButton);
                }
                else
                {
                    HideButton(globalButton);
                }
            }
        }

        public void ShowButtons_FloorView()
        {
            foreach (GlobalButton globalButton in GlobalButtons)
            {
                if (globalButton.Type == Enums.eGlobalButtonType.NEW_FLOOR)
                {
                    ShowButton(globalButton);
                }
                else
                {
                    HideButton(globalButton);
                }
            }
        }

        /// <summary>
        /// Hides every button and disables the Image, but leaves the GameObject active.
        /// </summary>
        public void HideAll()
        {
            foreach (GlobalButton globalButton in GlobalButtons)
            {
                HideButton(globalButton);
            }
            HideFrame();
        }

        /// <summary>
        /// Uses activeSelf, so it reports true even when a parent object is inactive.
        /// </summary>
        public bool IsActive()
        {
            return this.gameObject.activeSelf;
        }

        public void Activate()
        {
            gameObject.SetActive(true);
        }

        public void Deactivate()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Chooses Activate or Deactivate from this object's own activeSelf.
        /// </summary>
        public void ToggleState()
        {
            if (this.gameObject.activeSelf)
            {
                Deactivate();
            }
            else
            {
                Activate();
            }
        }
    }
}
