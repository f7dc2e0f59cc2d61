/*
 * Supplies the toolbar with its menu items for one node. Initialize must run first, because it
 * finds the BaseNodeController on the given object that the other methods query. When more than
 * one node is selected, GetMenuItems returns freshly built rotate-only defaults. Otherwise it
 * returns the configured MenuItems filtered by IsMenuItemValid. GetDefaultMoveRotateMenuItems
 * builds the default scale and rotate items from a sprite dictionary.
 */
using System;
using System.Collections.Generic;
using FendaTo.Framework;
using static Bubbles_ME.CollisionEffects;
using UnityEngine;
using DraraVel.Context;

namespace DynamicMenu
{
    [Serializable]
    public class MenuBarController
    {
        private GameObject           BaseObject;
        private BaseNodeController   BNC;

        /// <summary>
        /// Items configured for this node. When empty, GetMenuItems fills it once with generated
        /// defaults and reuses them on later calls.
        /// </summary>
        public DynamicMenuItem[] MenuItems;

        public Dictionary<string, string> LastStateMessages = new Dictionary<string, string>();



        public void Initialize(GameObject baseObject)
        {
            BaseObject = baseObject;
            BNC        = BaseObject.GetComponent<BaseNodeController>();
        }

        public DynamicMenuItem[] GetMenuItems(Dictionary<string, Sprite> DefaultToolbarSprites = null)
        {
            // With a multi-selection, the defaults are built with scale off, so at most a rotate
            // button is offered. They skip IsMenuItemValid and are not stored in MenuItems.
            if (BaseNodeController.MultiSelectList.Count > 1)
            {
                return GetDefaultMoveRotateMenuItems(DefaultToolbarSprites, false);
            }

            var retVal = new List<DynamicMenuItem>();
            if (MenuItems == null || MenuItems.Length == 0)
            {
                if (DefaultToolbarSprites != null)
                {
                    //Generate stock edit menu items
                    MenuItems = GetDefaultMoveRotateMenuItems(DefaultToolbarSprites);
                }
            }

            // Only items valid for the node's current state reach the toolbar, so the returned
            // array can be shorter than MenuItems.
            foreach (var item in MenuItems)
            {
                if (IsMenuItemValid(item))
                {
                    retVal.Add(item);
                }
            }

            return retVal.ToArray();
        }

        /// <summary>
        /// Builds a scale button, then a rotate button, in that order, which becomes their order on
        /// the toolbar. A null or empty dictionary gives an empty array. Otherwise the dictionary
        /// needs the keys ScaleEnabled, ScaleDisabled, RotateEnabled and RotateDisabled for the
        /// buttons being built, or its indexer throws.
        /// </summary>
        public DynamicMenuItem[] GetDefaultMoveRotateMenuItems(Dictionary<string, Sprite> DefaultToolbarSprites, bool scale = true)
        {
            var retVal = new List<DynamicMenuItem>();
            if (DefaultToolbarSprites != null && DefaultToolbarSprites.Count > 0)
            {
                //Add edit in scale/rotate mode menu items
                if (BNC.Scaleable && scale)
                {
                    //Scale Button
                    var item        = new DynamicMenuItem();
                    var stateList   = new List<CollisionState>();
                    // A snap-scalable node gets an empty state list, which IsMenuItemValid treats
                    // as always valid; otherwise the button is valid only in the UnSnapped state.
                    if (!BNC.SnapScalable)
                    {
                        stateList.Add(CollisionState.UnSnapped);
                    }

                    item.EnabledStates = stateList.ToArray();
                    {
                        {
                            item.StateButtonInfo                      = new MenuStateButtonInfo();
                            // Message tied to the button's enabled state; the rotate button below
                            // uses OnShowRotationFrame.
                            item.StateButtonInfo.EnabledStateChangeMessage                     = "OnShowScale";
                            {
                                {
                                    item.StateButtonInfo.ButtonEnabledSprite  = DefaultToolbarSprites["ScaleEnabled"];
                                    item.StateButtonInfo.ButtonDisabledSprite = DefaultToolbarSprites["ScaleDisabled"];
                                    // Default buttons start in the off state.
                                    item.IsEnabled                            = false;
                                    retVal.Add(item);
                                }
                            }
                        }
                    }
                }

                //Rotate Button
                if (BNC.Rotatable)
                {
                    var item        = new DynamicMenuItem();
                    var stateList   = new List<CollisionState>();
                    // Same rule as for scaling: no states, and so always valid, for snap-rotatable
                    // nodes; otherwise valid only when UnSnapped.
                    if (!BNC.SnapRotatable)
                    {
                        stateList.Add(CollisionState.UnSnapped);
                    }

                    item.EnabledStates = stateList.ToArray();
                    {
                        {
                            item.StateButtonInfo                      = new MenuStateButtonInfo();
                            item.StateButtonInfo.EnabledStateChangeMessage                     = "OnShowRotationFrame";
                            {
                                {
                                    item.StateButtonInfo.ButtonEnabledSprite  = DefaultToolbarSprites["RotateEnabled"];
                                    item.StateButtonInfo.ButtonDisabledSprite = DefaultToolbarSprites["RotateDisabled"];
                                    item.IsEnabled                            = false;
                                    retVal.Add(item);
                                }
                            }
                        }
                    }
                }
            }

            return retVal.ToArray();
        }

        /// <summary>
        /// An item with no EnabledStates is always valid. Otherwise it is valid as soon as any one
        /// of its states passes BNC.IsStateValid. Example: states {UnSnapped, X} with only X valid
        /// returns true on the second check.
        /// </summary>
        private bool IsMenuItemValid(DynamicMenuItem item)
        {
            var retVal = false;
            if (item.EnabledStates != null && item.EnabledStates.Length > 0)
            {
                foreach (var state in item.EnabledStates)
                {
                    retVal = BNC.IsStateValid(state);
                    if (retVal)
                    {
                        break;
                    }
                }
            }
            else
            {
                retVal = true;
            }

            return retVal;
        }
    }
}
