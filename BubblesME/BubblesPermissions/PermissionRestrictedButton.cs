/*
 * Unity component that shows or enables a UI button according to the current user's role on a
 * node. InitAllButtons hands one node to every such component under a parent. Init then folds the
 * inspector-configured requirements into two flag sets, one for visibility and one for
 * interactivity, keeping only actions of the node's own type. On enable, the component either
 * configures the button at once or starts a per-frame coroutine. The coroutine waits for Init and
 * refreshes the node from UserData until it has members. ConfigureButtons asks
 * UserPermissions.CanI about each set, then sets the Button and toggles child texts and images.
 */
using System.Collections;
using System.Collections.Generic;
using RestIntegration;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BubblesPermissions
{
    public class PermissionRestrictedButton : MyMonoBehaviour
    {
        // Members
        private NodeModel node = null;
        private Button button;

        // Functionality
        [SerializeField] private bool ProWorkspaceOnly;
        [System.Serializable]
        public class PermissionRestrictedState
        {
            public enum RestrictedStateType
            {
                None,
                IsVisible,
                IsInteractable,
                COUNT
            };

            public RestrictedStateType action;
            public List<Action.ActionType> permissionRequirements;
        }
        /// <summary>
        /// Set in the inspector. In Init, each entry adds its actions to either the visible set or
        /// the interactable set.
        /// </summary>
        [SerializeField] private List<PermissionRestrictedState> StateRestrictions;
        /// <summary>
        /// Kept so OnDisable can stop the polling coroutine that OnEnable started.
        /// </summary>
        private Coroutine initRoutine = null;
        private PermissionFlags isVisible;
        private PermissionFlags isInteractable;
        private TextMeshProUGUI[] textComponents;
        private UnityEngine.UI.Image[] imageComponents;


        // Debug
        private static void ShowMessage(string message, [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0, [System.Runtime.CompilerServices.CallerMemberName] string caller = null)
        {
            Debug.Log($"{caller}::{lineNumber}: {message}");
        }
        public static void InitAllButtons(GameObject parent, NodeModel node)
        {
            // includeInactive lets hidden buttons receive the node too, so they are ready when
            // they are enabled later.
            var btns = parent.GetComponentsInChildren<PermissionRestrictedButton>(includeInactive: true);
            if (btns != null)
            {
                foreach (var btn in btns)
                {
                    btn.Init(node);
                }
            }
        }

        /// <summary>
        /// True only after Init has run with a non-null node, because Init is what creates both
        /// flag sets.
        /// </summary>
        private bool Inititalized { get { return ((node != null) && isInteractable != null && isVisible != null); } }
        /// <summary>
        /// False when node or Members is null, since the null-conditional chain then yields null
        /// and the comparison is false. Also false for an empty array.
        /// </summary>
        private bool HasMemberData { get { return (node?.Members?.Length > 0); } }
        private void ConfigureButtons()
        {
            bool isBtnInteractive = UserPermissions.CanI(node, this.isInteractable);
            bool isBtnVisible = UserPermissions.CanI(node, this.isVisible);

            // A ProWorkspaceOnly button on any other workspace type is deactivated outright.
            // Deactivating its GameObject also runs OnDisable on this component.
            if (this.ProWorkspaceOnly && node.workspaceType != "Pro")
            {
                gameObject.SetActive(false);
                isBtnInteractive = false;
            }

            // Requires both checks, so a hidden button never takes clicks.
            button.interactable = isBtnInteractive && isBtnVisible;
            SetGuiState(isBtnVisible);
        }

        /// <summary>
        /// Checks once per frame. Only after Init has run and the node carries members does it call
        /// ConfigureButtons, so permission checks see a filled member list.
        /// </summary>
        private IEnumerator TrySetButtonActive()
        {
            while (true)
            {
                if (Inititalized)
                {
                    if (HasMemberData)
                        break;

                    // A null result keeps the current node, and the loop tries again next frame.
                    var updatedNode = UserData.GetNode(node.Type, node.UuId);
                    if (updatedNode != null) { node = updatedNode; }
                }

                yield return null;
            }

            ConfigureButtons();
        }
        /// <summary>
        /// Disables the child graphics rather than the GameObject, so the object itself stays
        /// active.
        /// </summary>
        private void SetGuiState(bool enabled)
        {
            foreach (var childText in textComponents)
                childText.enabled = enabled;

            foreach (var childImage in imageComponents)
                childImage.enabled = enabled;
        }

        // Base Method Implimentations
        private void Awake()
        {
            base.Awake();
            // Cached once, including inactive children, for later use by SetGuiState.
            this.textComponents = GetComponentsInChildren<TextMeshProUGUI>(true);
            this.imageComponents = GetComponentsInChildren<UnityEngine.UI.Image>(true);
        }

        public void Init(NodeModel n)
        {
            this.button = GetComponent<Button>();
            // Starts out non-interactable until ConfigureButtons decides otherwise.
            this.button.interactable = false;

            this.node = n;
            this.isVisible = new PermissionFlags();
            this.isInteractable = new PermissionFlags();
            foreach (var stateRestriction in this.StateRestrictions)
            {
                // A None entry deactivates the whole button. Later entries are still folded into
                // the flag sets.
                if (stateRestriction.action == PermissionRestrictedState.RestrictedStateType.None)
                    gameObject.SetActive(false);
                else
                {
                    foreach (var actionType in stateRestriction.permissionRequirements)
                    {
                        var action = new Action(actionType);
                        // Requirements for other node types are skipped, so one button can list
                        // folder, project and floor actions and only those matching this node
                        // count.
                        if (action.Type == node.Type)
                        {
                            if (stateRestriction.action == PermissionRestrictedState.RestrictedStateType.IsInteractable)
                                this.isInteractable = PermissionFlags.Combine(this.isInteractable, action.Flags);
                            else
                                this.isVisible = PermissionFlags.Combine(this.isVisible, action.Flags);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Runs on every enable. Before Init, or before members arrive, it falls back to the
        /// polling coroutine.
        /// </summary>
        private void OnEnable()
        {
            if (!HasMemberData || !Inititalized)
                this.initRoutine = StartCoroutine(TrySetButtonActive());
            else
                ConfigureButtons();
        }
        private void OnDisable()
        {
            if (this.initRoutine != null)
                StopCoroutine(this.initRoutine);
        }

    }
}
