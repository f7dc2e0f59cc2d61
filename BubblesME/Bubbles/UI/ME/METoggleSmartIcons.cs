/*
 * A ribbon toggle that opens the smart-icons panel and keeps its sub-ribbon buttons in step
 * through the message bus. On Awake it listens for a sub-menu deactivation message and for
 * panel-activation broadcasts. When another panel reports itself on, it closes its own panel
 * button, switches off any active toolbar buttons and sets itself OFF. Its own toggle broadcasts
 * that same panel-activation message with its state and object name, so other listeners can react
 * in turn.
 */
using DraraVel.Context;
using System.Collections.Generic;
using UnityEngine;

namespace Bubbles.UI.ME
{
    public class METoggleSmartIcons : METoggle
    {
        #region INSPECTOR VARIABLES

        [Header("RELATED PANELS")]
        [SerializeField] private GameObject PanelSmartIcons;
        [SerializeField] private OpenPanelButton OpenPanelButton;
        [SerializeField] private List<METoggleSubRibbon> ToolbarButtons; // Buttons that are in the Smart Icons Ribbon

        [Header("CORE")]
        [SerializeField] private eME_Modes Category;
        #endregion

        #region UNITY METHODS

        public override void Awake()
        {
            base.Awake();

            // A deactivate-sub-menu message closes the panel button and switches off active
            // toolbar buttons, without changing this toggle's own state.
            aja.AddMessageListener(OnDeactivateRibbon, "ME_DEACTIVATE_SUB_MENU", "", "");
            aja.AddMessageListener(DeactivateForOtherMenu, "ROOM_SETTINGS_ACTIVE", "", "");
        }
        #endregion

        #region PUBLIC METHODS
        public void DeactivateForOtherMenu(string messageName, params object[] p)
        {
            // Expects p[0] as a bool (panel now on) and p[1] as the sender's name; the casts throw
            // if the types differ. Only a panel turning on whose name is not the smart-icons one
            // closes this ribbon: (true, "PanelRoomSettings") turns it off, while (false, ...) or
            // (true, "PanelSmartIcons") leaves it as it is.
            if (p != null && p.Length > 1)
            {
                if ((bool)p[0] == true && ((string)p[1]).ContainsCaseInsensitive("panel"))
                {
                    if (((string)p[1]).ContainsCaseInsensitive("SmartIcons") == false)
                    {
                        OnDeactivateRibbon(messageName, p);
                        // State is set directly rather than through OnToggle, so no further
                        // ROOM_SETTINGS_ACTIVE message is sent back out.
                        State = ToggleState.OFF;
                    }
                }
            }
        }

        /// <summary>
        /// Toggle the ON/OFF state of the button
        /// </summary>
        public override void OnToggle()
        {
            base.OnToggle();

            // The queued broadcast announces this toggle's new state under its object name; the
            // immediate one passes the panel name and the on/off flag to SMART_ICON_SHOW
            // listeners.
            aja.SendMessage("ROOM_SETTINGS_ACTIVE", "TOGGLE", gameObject.name, new object[] { IsOn, gameObject.name });
            aja.SendMessageImmediate("SMART_ICON_SHOW", "SpriteToggle", "ToolbarButton", new object[] { PanelSmartIcons.name, IsOn });

            // Whichever way the toggle went, any toolbar buttons still on are switched off.
            ToggleToolbarButtons();
        }
        #endregion

        #region Callback Reactions
        /// <summary>
        /// Called when the sub menu is deactivated
        /// </summary>
        public void OnDeactivateRibbon(string messageName, params object[] p )
        {
            OpenPanelButton.SetPanelClosed();
            ToggleToolbarButtons();
        }

        /// <summary>
        /// Ignores its message arguments and only clears active toolbar buttons.
        /// </summary>
        public void ShowCatalog(string messageName, params object[] p)
        {
            ToggleToolbarButtons();
        }
        #endregion

        /// <summary>
        /// Calls OnToggle only on buttons that are on, which for a sub-ribbon button switches it
        /// off; buttons already off are skipped, so a second call does nothing.
        /// </summary>
        private void ToggleToolbarButtons()
        {
            foreach (var item in ToolbarButtons)
            {
                if (item.IsOn == true)
                {
                    item.OnToggle();
                }
            }
        }
    }
}
