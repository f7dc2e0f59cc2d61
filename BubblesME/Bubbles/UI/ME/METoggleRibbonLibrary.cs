/*
 * A ribbon library button that shows its state with colors rather than sprites. ON paints the
 * background in the associated ribbon's color and the icon in RefIconONColor; OFF uses
 * RefBackgroundOFFColor for the background and the ribbon color for the icon. As with the measure
 * button, clicks only flip State, while ROOM_SETTINGS_ACTIVE events drive panelActive and, through
 * SetSpriteState, the colors.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Bubbles.UI.ME
{
    public class METoggleRibbonLibrary : METoggle
    {
        
        [Header("RELATED PANELS")]
        [SerializeField] private MEPanelRibbonLibrary PanelRibbonLibrary;

        [Header("RENDER PARAMETERS")]
        [SerializeField] private Image RefBackground;
        [Space()]
        [SerializeField] private Color RefBackgroundOFFColor;
        [SerializeField] private Color RefIconONColor;

        /***********
         * PROPERTIES
         * **********/
        private MERibbon AssociatedRibbon { get; set; }

        public void Start()
        {
            AddMessageListener(OnButtonActive, "ROOM_SETTINGS_ACTIVE", "TOGGLE", "");
            base.Start();
        }
        protected override void OnDestroy()
        {
            aja.Destroy();
            base.OnDestroy();
        }
        /// <summary>
        /// When not assigned in the inspector, the background Image comes from this object and the
        /// icon from its children.
        /// </summary>
        protected override void Init()
        {
            if (RefButton == null)
                RefButton = GetComponent<Button>();
            if (RefBackground == null)
                RefBackground = GetComponent<Image>();
            if (RefIcon == null)
                RefIcon = GetComponentInChildren<Image>();

            SetStateOFF();
        }

        /// <summary>
        /// Must run before any sprite call, because both color overrides read AssociatedRibbon.
        /// </summary>
        public void SetRibbonIcon(MERibbon ribbon)
        {
            AssociatedRibbon = ribbon;
            RefIcon.sprite = AssociatedRibbon.Icon;

            if (IsOn)
                SetSpriteON();
            else
                SetSpriteOFF();
        }
        public override void SetSpriteON()
        {
            RefBackground.color = AssociatedRibbon.Color;
            RefIcon.color = RefIconONColor;
        }

        public override void SetSpriteOFF()
        {
            RefBackground.color = RefBackgroundOFFColor;
            RefIcon.color = AssociatedRibbon.Color;
        }

        private void OnButtonActive(string messageName, object[] p)
        {
            if (p != null && p.Length > 1)
            {
                var isActive = (bool)p[0];
                var target = (string)p[1];
                // ResetBubbleCount is sent for every panel or close_all target, but only ribbon
                // library or close_all targets change the counter.
                if (target.ContainsCaseInsensitive("panel") || target.ContainsCaseInsensitive("close_all"))
                {
                    if (target.ContainsCaseInsensitive("ribbon library") || target.ContainsCaseInsensitive("close_all"))
                        AdjustActiveCounter(isActive, ref panelActive);

                    aja.SendMessage("ResetBubbleCount");

                    SetSpriteState();
                }
            }
        }
    }
}
