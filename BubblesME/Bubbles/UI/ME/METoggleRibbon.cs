/*
 * Drives a ribbon button that opens and closes its sub-ribbon panel. Turning on instantiates the
 * sub-ribbon prefab, applies the ribbon's scale and spacing, switches off other items in the same
 * MERibbon and sends MERibbonSelected; turning off resets the ribbon's items and sends
 * MERibbonDeSelected. OnToggle then passes the button's height to the panel and toggles it, and
 * broadcasts ME_SHOW_CATEGORY so the other buttons dim or relight through OnToggleSprite.
 * ROOM_SETTINGS_ACTIVE events can open or close the sub-ribbon by name, and SMART_ICON_SHOW closes
 * it.
 */
using DG.Tweening;
using DraraVel.Eventing;
using UnityEngine;
using UnityEngine.UI;
using static Bubbles.UI.ME.MEPanel;

namespace Bubbles.UI.ME
{
    public class METoggleRibbon : METoggle
    {
        /***********
         * FIELDS
         * **********/
        [Header("ANIMATION")]
        [SerializeField] private float CreateDuration = 0.15f;
        [SerializeField] private float CreateOffset = 30;
        [Space()]
        [SerializeField] private float DestroyDuration = 0.2f;
        [SerializeField] private float DestroyOffset = 50;

        [Header("PREFABS")]
        [SerializeField] private Transform ToolbarParent;
        [SerializeField] private GameObject AssociatedSubRibbonPrefab;

        /***********
         * PROPERTIES
         * **********/
        private MERibbon AssociatedRibbon { get; set; }
        public GameObject AssociatedSubRibbon { get; set; }

        /// <summary>
        /// MERibbon.CreateItems calls this after instantiation. The first ribbon given is kept,
        /// ToolbarParent falls back to the ribbon's, and the button starts with its lit sprite.
        /// </summary>
        public void Init(MERibbon ribbon)
        {
            if (AssociatedRibbon == null)
                AssociatedRibbon = ribbon;
            if (ToolbarParent == null)
                ToolbarParent = AssociatedRibbon.ToolbarParent;

            InitDefaultButtonText();
            SetSpriteON();
        }

        /// <summary>
        /// Replaces the base Init, so SetStateOFF is not called here; State still starts as OFF
        /// because that is the enum's default value.
        /// </summary>
        protected override void Init()
        {
            if (RefButton == null)
                RefButton = GetComponent<Button>();
            if (RefIcon == null)
                RefIcon = GetComponent<Image>();

            // Add delegates
            AddMessageListener(OnButtonActive, "ROOM_SETTINGS_ACTIVE", "TOGGLE", "");
            AddMessageListener(OnToggleSprite, "ME_SHOW_CATEGORY", "", "");
            AddMessageListener(OnDeactivateRibbon, "SMART_ICON_SHOW", "", "");
        }

        /// <summary>
        /// True while a sub-ribbon object is referenced; Unity's null check also treats a destroyed
        /// object as absent.
        /// </summary>
        public bool IsSubRibbonVisible { get { return AssociatedSubRibbon == null? false : true; } }

        /**********
        *   EVENT CALLBACKS
        * ***********/
        public void OnCreateToggle()
        {
        }

        public void OnDestroyToggle()
        {
        }

        /// <summary>
        /// p[0] is the sender's name and p[1] its on flag. When another button turns on, this one
        /// dims to its OFF sprite and off text color; when that button turns off, this one
        /// relights.
        /// </summary>
        public void OnToggleSprite(string messageName, object[] p)
        {
            if (p != null && p.Length > 1)
            {
                var target = (string)p[0];
                if (gameObject.name != target)
                {
                    var fade = (bool)p[1];
                    if (fade)
                    {
                        SetSpriteOFF();
                        if(UseToolbarName)
                            ToolbarButtonNameUI.color = ToolbarColorOff;
                    }
                    else
                    {
                        SetSpriteON();
                        if(UseToolbarName)
                            ToolbarButtonNameUI.color = ToolbarColorOn;
                    }
                }
            }
        }
        /// <summary>
        /// Acts only while a sub-ribbon exists, and goes through OnToggle so the usual close path
        /// and messages run.
        /// </summary>
        public void OnDeactivateRibbon(string messageName, object[] p)
        {
            if(IsSubRibbonVisible)
                OnToggle();
        }

        /**********
        *   PANELS AND ANIMATIONS
        ***********/
        #region PANELS
        public override void OnToggle()
        {
            // The state flips first: when turning on, OnToggleON may create the sub-ribbon, so the
            // block below already sees the new object.
            base.OnToggle();
            // Handle tween
            if (AssociatedSubRibbon)
            {
                var panel = AssociatedSubRibbon.GetComponent<MEPanelSubRibbon>();
                if (panel)
                {
                    // The panel adds ParentHeight to its slide offset, so the height is set before
                    // the panel toggles.
                    panel.ParentHeight = this.GetComponent<RectTransform>().rect.height;
                    panel.OnToggle();
                }
            }

            if(IsOn)
            {
                if (Managers.PanelsManager.Instance.IsAnyPanelVisible())
                    Managers.PanelsManager.Instance.ResetPanels();

                aja.SendMessageImmediate("CloseRibbon");
            }

            // Notify optional parent of state update
            aja.SendMessageImmediate("ME_SHOW_CATEGORY", "SpriteToggle", "RibbonButton",
                this.gameObject.name, // target to avoid fading off his owns sprite
                IsOn                            // fade off boolean
            );
        }
        /// <summary>
        /// Resets every item of the ribbon to its lit sprite and OFF state; unlike OnToggleOFF, it
        /// sends no message, and it requires AssociatedRibbon to be set.
        /// </summary>
        protected void OnDeactivate(string messageName, params object[] p)
        {
            foreach (METoggleRibbon item in AssociatedRibbon.Items)
            {
                item.SetSpriteON();
                item.SetStateOFF();
            }
        }

        /// <summary>
        /// All items of the ribbon, this one included, go back to the lit sprite they start with
        /// and to OFF. Only when there is no ribbon are the sub-ribbon's child buttons set OFF
        /// instead. AssociatedSubRibbon is not cleared here.
        /// </summary>
        protected override void OnToggleOFF()
        {
            // Handle global behaviours
            if (AssociatedRibbon != null)
            {
                foreach (METoggleRibbon item in AssociatedRibbon.Items)
                {
                    item.SetSpriteON();
                    item.SetStateOFF();
                }
            }
            else if (AssociatedSubRibbon != null)
            {
                for (int i = 0; i < AssociatedSubRibbon.transform.childCount; i++)
                {
                    METoggleSubRibbon subRibbonButton = AssociatedSubRibbon.transform.GetChild(i).gameObject.GetComponent<METoggleSubRibbon>();
                    subRibbonButton.SetSpriteOFF();
                    subRibbonButton.SetStateOFF();
                }
            }

            // Notify everyone of the deselection
            aja.SendMessage("MERibbonDeSelected");
        }

        /// <summary>
        /// Without ToolbarParent, the sub-ribbon becomes a child of this button; with it, the
        /// sub-ribbon is placed at the button's world position under the shared toolbar parent.
        /// </summary>
        protected override void OnToggleON()
        {
            // Handle creation
            if (AssociatedSubRibbonPrefab != null)
            {
                if (ToolbarParent != null)
                    AssociatedSubRibbon = Instantiate(AssociatedSubRibbonPrefab, transform.position, Quaternion.identity, ToolbarParent);
                else
                    AssociatedSubRibbon = Instantiate(AssociatedSubRibbonPrefab, this.transform);

                // Removing Unity's (Clone) suffix keeps the name equal to the prefab's, which is
                // the name MEPanelSubRibbon.OnHide compares against.
                AssociatedSubRibbon.name = AssociatedSubRibbonPrefab.name;
            }

            // Handle global behaviours
            if (AssociatedRibbon != null)
            {
                // Only a button with a sub-ribbon prefab has a sub-ribbon to scale.
                if(AssociatedRibbon.ScaleToolbarButtons && AssociatedSubRibbon != null) // For toolbar ribbons
                {
                    // Example: a ToolbarButtonParentScale of 0.8 scales the sub-ribbon to 0.8 on X
                    // and Y, while Z stays at 1.
                    AssociatedSubRibbon.transform.localScale = new Vector3(AssociatedRibbon.ToolbarButtonParentScale, AssociatedRibbon.ToolbarButtonParentScale, 1);
                    AssociatedSubRibbon.GetComponent<MEPanelSubRibbon>().HorizontalGroup.spacing = AssociatedRibbon.ToolbarButtonContentSpacing;
                } 
                // Any other item that is still on is switched off through its full OnToggle path,
                // which includes its panel toggle and messages.
                foreach (METoggleRibbon item in AssociatedRibbon.Items)
                {
                    // Reset others button properties
                    if (item == this)
                        continue;

                    if (item.IsOn)
                        item.OnToggle();
                }
            }

            SetStateON();
            SetSprite();

            // Notify all optional parents of ribbon & subribbon
            aja.SendMessage("MERibbonSelected");
        }

        /// <summary>
        /// Expects isActive and a target string, and handles only activations aimed at a panel or
        /// close_all while a sub-ribbon with MEPanelSubRibbon exists. If the target contains this
        /// object's name (a button named Library matches "Ribbon Library Panel"), the panel
        /// animates in and OnToggleON runs when the button is off. Any other target animates the
        /// panel out and runs OnToggleOFF when the button is on.
        /// </summary>
        private void OnButtonActive(string messageName, object[] p)
        {
            if (p != null && p.Length > 1)
            {
                var isActive = (bool)p[0];
                var target = (string)p[1];

                if ((target.ContainsCaseInsensitive("panel") || target.ContainsCaseInsensitive("close_all")) && isActive)
                {
                    if (AssociatedSubRibbon)
                    {
                        var panel = AssociatedSubRibbon.GetComponent<MEPanelSubRibbon>();
                        if (panel)
                        {
                            // Handle activate toggling
                            if (target.ContainsCaseInsensitive(gameObject.name))
                            {
                                if (IsOff)
                                {
                                    panel.OnAnimateShow();
                                    OnToggleON();
                                }
                            }
                            // Handle global deactivate toggling
                            else
                            {
                                if (IsOn)
                                {
                                    panel.OnAnimateHide();
                                    OnToggleOFF();
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }

}
