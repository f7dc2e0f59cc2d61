/*
 * Builds and tears down a node's toolbar of dynamic buttons. Initialize takes the owning node
 * controller and fetches the valid menu items from its MenuBarController. It creates one button
 * per item through PopulateButtons and CreateButton, sizes the bar, and places a shadow behind any
 * group items. Group items behave like radio buttons, kept in step by ValidateGroupToggle, which
 * each item receives as its callback. Hide reverses all of this: it destroys the buttons, strips
 * the delete button's listeners, and clears the lists and the group start index, so it must run
 * before the bar is built again.
 */
using System;
using System.Collections.Generic;
using FendaTo.Framework;
using UnityEngine;
using UnityEngine.UI;

namespace DynamicMenu
{
    [Serializable]
    public class DynamicToolBar
    {
        /// <summary>
        /// Width of one button slot; the toolbar width, shadow width and shadow position below are
        /// all multiples of it.
        /// </summary>
        private float MenuItemWidth = 120.0f;
        public GameObject Toolbar;
        public RectTransform ToolbarRectTransform;
        public GameObject ButtonContainer;
        public Button DynamicButton;
        public Button ButtonDelete;
        public Sprite ButtonDeleteEnabledImage;
        public Sprite ButtonDeleteDisabledImage;
        public RectTransform GroupShadow;

        /// <summary>
        /// Index in MenuButtons of the first group item; CalculateGroupCenterX uses it as the left
        /// edge of the shadow.
        /// </summary>
        private int GroupStartIndex;

        [HideInInspector] public List<DynamicMenuItem> GroupItems = new List<DynamicMenuItem>();

        private List<MenuButton> MenuButtons = new List<MenuButton>();

        public BaseNodeController BNC { get; set; }

        public MenuBarController MenuController { get; set; }

        public void Show()
        {
            Toolbar.SetActive(true);
        }

        public void Hide()
        {
            GroupStartIndex = 0;

            Toolbar.SetActive(false);
            foreach (var b in MenuButtons)
            {
                b.Destroy();
            }

            MenuButtons.Clear();

            // Moves the delete button back under Toolbar so the next PopulateButtons re-parents it
            // after the new set of buttons.
            ButtonDelete.transform.SetParent(Toolbar.transform);
            // PopulateButtons adds a click listener on every build; without this, each rebuild
            // would add another and one click would send the delete message several times.
            ButtonDelete.onClick.RemoveAllListeners();

            GroupItems.Clear();
        }

        public void FlipButtons(float z)
        {
            foreach (var b in MenuButtons)
            {
                b.BaseMenuItem.FlipButton(z);
            }
            // Only the z angle is replaced; x and y keep their current values.
            var v3 = ButtonDelete.transform.localEulerAngles;
            ButtonDelete.transform.localEulerAngles = new Vector3(v3.x, v3.y, z);
        }

        public void Initialize(BaseNodeController bnc, Dictionary<string, Sprite> DefaultToolbarSprites = null)
        {
            BNC = bnc;
            MenuController = bnc.MenuController;

            var menuItems = MenuController.GetMenuItems(DefaultToolbarSprites);
            PopulateButtons(menuItems);
            // One slot per item plus one for the delete button; three items give (3 + 1) × 120 =
            // 480.
            ToolbarRectTransform.sizeDelta =
                new Vector2(Mathf.Max((menuItems.Length + 1) * MenuItemWidth, MenuItemWidth),
                            ToolbarRectTransform.sizeDelta.y);

            if (GroupItems.Count > 0)
            {
                // The shadow spans one slot per group item; two group items give 2 × 120 = 240.
                GroupShadow.sizeDelta = new Vector2(Mathf.Max(GroupItems.Count * MenuItemWidth, MenuItemWidth),
                                                    GroupShadow.sizeDelta.y);
                var v2 = GroupShadow.anchoredPosition;
                v2.x = CalculateGroupCenterX();
                GroupShadow.anchoredPosition = v2;
                GroupShadow.gameObject.SetActive(true);
            }
            else
            {
                GroupShadow.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Returns the x centre of the group slots, measured from the toolbar's middle. It starts
        /// at the left edge, which is minus half of (buttons + 1) slots, then adds half a slot to
        /// reach the first slot's centre. It then skips GroupStartIndex slots and adds half the
        /// span beyond the first group item. Example: 3 buttons, GroupStartIndex 1, 2 group items
        /// gives −240 + 60 + 120 + 60 = 0.
        /// </summary>
        private float CalculateGroupCenterX()
        {
            var retVal = 0f;

            if (GroupItems.Count > 0)
            {
                retVal = -((MenuButtons.Count + 1) * MenuItemWidth) / 2f
                       + MenuItemWidth / 2f
                       + GroupStartIndex * MenuItemWidth
                       + (GroupItems.Count - 1) * (MenuItemWidth / 2);
            }


            return retVal;
        }

        public void PopulateButtons(DynamicMenuItem[] dynamicMenuItems)
        {
            foreach (var menuItem in dynamicMenuItems)
            {
                // Every item gets ValidateGroupToggle as its GroupStateChange callback, so a group
                // change on any item re-runs the radio logic.
                menuItem.GroupStateChange = ValidateGroupToggle;
                CreateButton(menuItem);
            }

            // Runs once after all buttons exist, with no item, to choose the initially active
            // group item.
            ValidateGroupToggle();

            var img = ButtonDelete.image;
            // The delete button works only while fewer than six nodes are selected and the node is
            // not locked; six or more selected shows the disabled sprite.
            ButtonDelete.enabled       = BaseNodeController.MultiSelectList.Count < 6 && !BNC.Locked;
            ButtonDelete.interactable  = BaseNodeController.MultiSelectList.Count < 6 && !BNC.Locked;
            img.sprite = BaseNodeController.MultiSelectList.Count < 6 && !BNC.Locked
                             ? ButtonDeleteEnabledImage
                             : ButtonDeleteDisabledImage;
            ButtonDelete.image = img;
            // Re-parented after the dynamic buttons exist, so it is placed after them in the
            // container.
            ButtonDelete.transform.SetParent(ButtonContainer.transform);

            ButtonDelete.onClick.AddListener(OnButtonDeleteClicked);
        }

        public void CreateButton(DynamicMenuItem menuItem)
        {
            var button = UnityEngine.Object.Instantiate(DynamicButton, ButtonContainer.transform);

            button.gameObject.SetActive(true);

            // After the Add, MenuButtons.Count − 1 is this button's slot; the first group item
            // records it as GroupStartIndex. The shadow then covers GroupItems.Count slots from
            // there.
            MenuButtons.Add(new MenuButton(menuItem));
            if (menuItem.IsGroup)
            {
                if (GroupItems.Count == 0)
                {
                    GroupStartIndex = MenuButtons.Count - 1;
                }

                GroupItems.Add(menuItem);
            }

            menuItem.SetMenuButton(button, BNC);
        }

        /// <summary>
        /// Keeps at most one group item turned on. With no item, it turns on the first item whose
        /// IsMenuItemEnabledValid is true and turns the rest off; if none qualifies, it turns on
        /// GroupItems[0]. Example: A invalid, B and C valid leaves only B on.
        /// </summary>
        public void ValidateGroupToggle(DynamicMenuItem selectedItem = null)
        {
            if (GroupItems == null || GroupItems.Count == 0)
            {
                return;
            }

            if (selectedItem == null)
            {
                foreach (var item in GroupItems)
                {
                    if (item.IsMenuItemEnabledValid() && selectedItem == null)
                    {
                        selectedItem = item;
                        item.TurnOnGroupItemState();
                    }
                    else
                    {
                        item.TurnOffGroupItemState();
                    }
                }

                if (selectedItem == null)
                {
                    GroupItems[0].TurnOnGroupItemState();
                }
            }
            else
            {
                // A currently enabled selection wins, and every other enabled group item is turned
                // off.
                if (selectedItem.IsCurrentlyEnabled)
                {
                    selectedItem.TurnOnGroupItemState();
                    foreach (var item in GroupItems)
                    {
                        if (item != selectedItem && item.IsCurrentlyEnabled)
                        {
                            item.TurnOffGroupItemState();
                        }
                    }
                }
                else
                {
                    // The selected item is not enabled, so the method falls back to the same
                    // first-valid scan as the no-item case.
                    selectedItem = null;
                    foreach (var item in GroupItems)
                    {
                        if (item.IsMenuItemEnabledValid() && selectedItem == null)
                        {
                            selectedItem = item;
                            item.TurnOnGroupItemState();
                        }
                        else
                        {
                            item.TurnOffGroupItemState();
                        }
                    }

                    if (selectedItem == null)
                    {
                        GroupItems[0].TurnOnGroupItemState();
                    }
                }
            }
        }

        public void OnButtonDeleteClicked()
        {
            // Lock is checked again at click time, because it may have changed since the button's
            // state was set.
            if (!BNC.Locked)
            {
                DraraVel.Context.BasicContext.SendMessage("MenuBarDeletePressed", BNC);
            }
        }

        ~DynamicToolBar()
        {
            MenuButtons.Clear();
        }

        /// <summary>
        /// Pairs a created button slot with its menu item so Hide can ask the item to remove its
        /// button.
        /// </summary>
        private class MenuButton
        {
            public DynamicMenuItem BaseMenuItem;

            public MenuButton(DynamicMenuItem menuItem)
            {
                BaseMenuItem = menuItem;
            }

            public void Destroy()
            {
                BaseMenuItem.RemoveButton();
            }
        }
    }
}
