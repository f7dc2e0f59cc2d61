using UnityEngine;
using System;
using FendaTo.Framework;
using Bubbles_ME;
using DraraVel.Eventing;

namespace DynamicMenu
{
    /// <summary>
    /// Inspector setup for a menu button, either a two-sprite toggle or a cycle of sprites with one
    /// message per state.
    /// </summary>
    [Serializable]
    public class MenuStateButtonInfo
    {
        public enum ItemType
        {
            ToggleState,
            MultipleState
        }

        public ItemType Type = ItemType.ToggleState;

        public Sprite ButtonEnabledSprite;
        public Sprite ButtonDisabledSprite;
        /// <summary>
        /// Doubles as the toggle button's ButtonID, so it must be unique per menu.
        /// </summary>
        public string EnabledStateChangeMessage;

        public Sprite[] MultiStateButtonSprites;
        /// <summary>
        /// Entries are "message:arg:arg"; entry 0 is also the multi-state ButtonID, and this array
        /// must be at least as long as MultiStateButtonSprites.
        /// </summary>
        public string[] MultiStateChangeMessage;
        public Bubbles_ME.CollisionEffects.CollisionState[] InitialMultiStateEnabledStates;
    }

    /// <summary>
    /// Runtime state of one on-object menu button, bound to a node controller and its button
    /// component.
    /// </summary>
    [Serializable]
    public class DynamicMenuItem
    {
        private int MultipleState = 0;

        public BaseNodeController BNC { get; set; }
        private UnityEngine.UI.Button MenuItemButton;
        private RectTransform ButtonRect;
        private UnityEngine.UI.Image TargetImage;

        private Sprite CurrentStateSprite;
        private int CurrentMultiState = 0;

        public delegate void GroupStateChangeDelegate(DynamicMenuItem selectedItem = null);
        public GroupStateChangeDelegate GroupStateChange;

        protected ODD_Messenger Messenger = new ODD_Messenger();

        public bool IsEnabled = true;
        /// <summary>
        /// Visible state needs both the toggle to be on and the node to be in an allowed state.
        /// </summary>
        public bool IsCurrentlyEnabled { get { return TransientEnabled && IsMenuItemEnabledValid(); } }

        public bool GetEnabledState { get { return TransientEnabled; } }

        private bool TransientEnabled = true;

        private string UniqueID = null;
        public string ButtonID { get { return UniqueID; } }

        public MenuStateButtonInfo StateButtonInfo;

        public Bubbles_ME.CollisionEffects.CollisionState[] EnabledStates = null;
        public BaseNodeController.NodeMenuState[] ToggleEnabledStates = null;

        public bool IsGroup = false;

        /// <summary>
        /// Determines if the state of the corresponding node is valid for the toggle on the menu.
        /// 
        /// Ex:  is the toggle allowed for the door state of : open, closed, locked, or unlocked?
        /// </summary>
        /// <returns>Returns true if the node state allows the toggle (ex: it's a closed door)</returns>
        public bool IsMenuItemEnabledValid()
        {
            bool isValid = false;

            //MenuItem Button Node Toggle / Visibility.
            if (ToggleEnabledStates != null && ToggleEnabledStates.Length > 0)
            {
                // Any one allowed state is enough; the loop stops on the first match.
                foreach (var nt in ToggleEnabledStates)
                {
                    isValid = BNC.IsNodeMenuStateValid(nt);
                    if (isValid == true) { break; }
                }
            }
            else
            {
                //Default to enabled for the MenuItem.
                isValid = true;
            }

            return isValid;
        }

        /// <summary>
        /// Attaches the MonoBehaviour controlled button to this corresponding MenuItem and initializes it for state changes.
        /// </summary>
        /// <param name="button"></param>
        public void SetMenuButton(UnityEngine.UI.Button button, BaseNodeController bnc)
        {
            BNC = bnc;

            //initialize the transient state.
            TransientEnabled = IsMenuItemEnabledValid();

            MenuItemButton = button;

            ButtonRect = MenuItemButton.GetComponent<RectTransform>();

            TargetImage = MenuItemButton.image;

            MenuItemButton.onClick.AddListener(OnMenuItemClicked);

            InitializeState(TransientEnabled, IsEnabled);
        }

        protected int GetInitialMultiState()
        {
            int initState = 0;

            // Returns the index of the first valid state; if none is valid it returns state 0.
            foreach (Bubbles_ME.CollisionEffects.CollisionState cs in StateButtonInfo.InitialMultiStateEnabledStates)
            {
                if (BNC.IsStateValid(cs) == true)
                {
                    break;
                }
                initState++;
            }

            return initState >= StateButtonInfo.InitialMultiStateEnabledStates.Length ? 0 : initState;
        }

        /// <summary>
        /// Turn off the menu item state
        /// </summary>
        public void TurnOffGroupItemState()
        {
            TransientEnabled = false;

            CurrentStateSprite = StateButtonInfo.ButtonDisabledSprite;
            // Sent immediately, unlike TurnOnGroupItemState, so listeners react before the sprite
            // changes.
            Messenger.SendMessageImmediate(StateButtonInfo.EnabledStateChangeMessage, BNC.UniqueId, UniqueID, new object[] { TransientEnabled });
            TargetImage.sprite = CurrentStateSprite;
        }

        /// <summary>
        /// Turn on menu item state
        /// </summary>
        public void TurnOnGroupItemState()
        {
            TransientEnabled = true;

            CurrentStateSprite = StateButtonInfo.ButtonEnabledSprite;

            Messenger.SendMessage(StateButtonInfo.EnabledStateChangeMessage, BNC.UniqueId, UniqueID, new object[] { TransientEnabled });

            TargetImage.sprite = CurrentStateSprite;
        }

        /// <summary>
        /// Used to initialize a button for toggle or multistate.  Determines the initial state of a button
        /// based on MenuInfo definitions and if the button is interactable.
        /// </summary>
        /// <param name="interactable"></param>
        /// <param name="enable"></param>
        public void InitializeState(bool interactable, bool enable = true)
        {
            // Set the initial state of the button
            MenuItemButton.interactable = interactable;

            if (StateButtonInfo.Type == MenuStateButtonInfo.ItemType.MultipleState)
            {
                // The first state message names the button so its last state can be found again
                // after the menu is rebuilt.
                UniqueID = StateButtonInfo.MultiStateChangeMessage[0];

                int initState = 0;
                //Check if the menu had a state to return to when recreated (example door state when you left the page);
                if(BNC.MenuController.LastStateMessages.ContainsKey(UniqueID) == true)
                {
                    //set the initState based on the stored state in the menu controller
                    for (int i=0; i<StateButtonInfo.MultiStateChangeMessage.Length; ++i)
                    {
                        // Matches the whole stored message, e.g. "DoorOpen:1", against each entry;
                        // no match leaves state 0.
                        if(StateButtonInfo.MultiStateChangeMessage[i] == BNC.MenuController.LastStateMessages[UniqueID])
                        {
                            initState = i;
                            break;
                        }
                    }
                } 
                else
                {
                    initState = GetInitialMultiState();
                }
                
                ChangeMultiState(initState, true);
            }
            else
            {
                UniqueID = StateButtonInfo.EnabledStateChangeMessage;

                //Groups are all disabled at intialization
                if (IsGroup == false)
                {
                    SetState(enable, true);
                }
            }
        }

        /// <summary>
        /// Toggle set the on/off state of a Group Button Item
        /// </summary>
        /// <param name="enable"></param>
        public void SetGroupState(bool enable = true)
        {
            TransientEnabled = enable;

            if (enable == true)
            {
                // GroupStateChange must be assigned before a group item is set, or this throws.
                GroupStateChange(this);
            }
            else
            {
                TurnOffGroupItemState();

                GroupStateChange(null);
            }
        }

        /// <summary>
        /// Toggle set the on/off state of a standalone toggle button item.
        /// </summary>
        /// <param name="enable"></param>
        /// <param name="Initialize"> Whether to Initialize, to not send any events/messages</param>
        public void SetState(bool enable = true, bool Initialize = false)
        {
            // Group items route through the group so the other members can be turned off.
            if (IsGroup == true)
            {
                SetGroupState(enable);
                return;
            }

            TransientEnabled = enable;

            if (enable == true)
            {
                if (Initialize == false)
                {
                    Messenger.SendMessage(StateButtonInfo.EnabledStateChangeMessage, BNC.UniqueId, UniqueID, new object[] { TransientEnabled });
                }

                CurrentStateSprite = StateButtonInfo.ButtonEnabledSprite;
            }
            else
            {
                if (Initialize == false)
                {
                    Messenger.SendMessage(StateButtonInfo.EnabledStateChangeMessage, BNC.UniqueId, UniqueID, new object[] { TransientEnabled });
                }

                CurrentStateSprite = StateButtonInfo.ButtonDisabledSprite;
            }

            TargetImage.sprite = CurrentStateSprite;
        }

        /// <summary>
        /// Change the multistate to a specific state
        /// </summary>
        /// <param name="state">-1 toggles to the next state, otherwise specify an absolute state to change to.</param>
        /// <param name="Initialize"> Whether to initialize and not send any state messages</param>
        public void ChangeMultiState(int state = -1, bool Initialize = false)
        {
            // -1 steps to the next state and wraps, e.g. with 3 sprites 2 goes to 0.
            if (state == -1)
            {
                CurrentMultiState++;
                if (CurrentMultiState >= StateButtonInfo.MultiStateButtonSprites.Length)
                {
                    CurrentMultiState = 0;
                }
            }
            else
            {
                CurrentMultiState = state;
            }

            //Store the last multistate for each button when the UI is constructed / destroyed.   This way we can restore the UI state when
            //the UI is recreated after leaving and reentering a Menu / UIWidget.
            BNC.MenuController.LastStateMessages[ButtonID] = StateButtonInfo.MultiStateChangeMessage[CurrentMultiState];

            CurrentStateSprite = StateButtonInfo.MultiStateButtonSprites[CurrentMultiState];

            if (Initialize == false)
            {
                // "Lock:true:2" sends "Lock" with { TransientEnabled, "true", "2" }; slot 0 always
                // holds the enabled flag, not the first argument.
                var changeMessageValues = StateButtonInfo.MultiStateChangeMessage[CurrentMultiState].Split(":");

                // Only send when the split produced a message name
                if (changeMessageValues.Length > 0)
                {
                    var msgParams = new object[changeMessageValues.Length];
                    msgParams[0] = TransientEnabled;
                    if (changeMessageValues.Length > 1)
                    {
                        for (int x = 1; x < changeMessageValues.Length; x++)
                        {
                            msgParams[x] = changeMessageValues[x];
                        }
                    }
                    Messenger.SendMessage(changeMessageValues[0], BNC.UniqueId, UniqueID, msgParams);
                }
            }
            TargetImage.sprite = CurrentStateSprite;
        }

        /// <summary>
        /// Change the rotational z-value of the button.  Buttons on the menu can be partially oriented for 
        /// visibility of states/icons on the menu.
        /// </summary>
        /// <param name="z">The z rotation to flip the button</param>
        public void FlipButton(float z)
        {
            Vector3 angle = MenuItemButton.transform.localEulerAngles;
            MenuItemButton.transform.localEulerAngles = new Vector3(angle.x, angle.y, z);
        }

        /// <summary>
        /// Used to remove the MonoBehaviour Button at runtime, and remove the callback.   
        /// This is to break a circular reference on adjustable UI values like pole height.
        /// </summary>
        public void RemoveButton()
        {
            Debug.Log($"Removing Button Listener for: {this}");
            MenuItemButton.onClick.RemoveAllListeners();
            MenuItemButton.gameObject.SetActive(false);
            // Deactivated first so it leaves the layout at once, then destroyed right away rather
            // than at frame end.
            UnityEngine.Object.DestroyImmediate(MenuItemButton.gameObject);
            MenuItemButton = null;
            CurrentMultiState = 0;
            // After this the item cannot be clicked or send messages; SetMenuButton must be called
            // again to reuse it.
            Messenger.Destroy();
        }

        /// <summary>
        /// Resolve the button press callback to a toggle or multistate change.
        /// </summary>
        public void OnMenuItemClicked()
        {
            if (StateButtonInfo.Type == MenuStateButtonInfo.ItemType.MultipleState)
            {
                ChangeMultiState();
            }
            else
            {
                // Group items go through SetState too, which hands them to SetGroupState.
                SetState(!TransientEnabled);
            }
        }

        public float GetItemCenterX()
        {
            return ButtonRect.anchoredPosition.x;
        }
    }
}
