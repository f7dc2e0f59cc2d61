/*
 * Wraps a Unity Button with two styling modes, default and conditional. Awake calls Init, which
 * sets interactable from PopupButtonCore.isInteractableByDefault, writes the localized label and
 * the icon sprite, then applies the matching color set to button, label and icon. Activate and
 * Deactivate change interactable and restyle label and icon only when isConditional or
 * CanBeTurnedOff is set; with neither they do nothing. Update can let the Return key fire the
 * click. The three serializable helper classes each hold one part's references and colors.
 */
using DraraVel.Eventing;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Bubbles.Popups.Navigation
{
    [RequireComponent(typeof(Button))]
    public class PopupButton : MonoBehaviour
    {
        [Header("CORE")]
        public bool isConditional;
        /// <summary>
        /// Lets Activate and Deactivate act on a button that is not conditional.
        /// </summary>
        [SerializeField] bool CanBeTurnedOff;
        [SerializeField] bool EnableEnterKey;

        [Header("BUTTON")]
        [SerializeField] PopupButtonCore core;

        [Header("LABEL")]
        [SerializeField] PopupButtonLabel label;

        [Header("ICON")]
        [SerializeField] PopupButtonIcon icon;

        #region Accessors

        /// <summary>
        /// Reads the live interactable flag, so it also reflects the state Init set from
        /// isInteractableByDefault.
        /// </summary>
        public bool IsActivated { get => core.button.interactable ; }
        public bool IsConditional { get => isConditional; }

        #endregion

        void Awake()
        {
            Init();
        }

        void Init()
        {
            core.Init();
            label.Init();
            icon.Init();

            // Label and icon take the default interactable value from core, which core.Init has
            // just applied to the button.
            if (isConditional)
            {
                core.SetConditional();
                label.SetConditional(core.isInteractableByDefault);
                icon.SetConditional(core.isInteractableByDefault);
            }
            else
            {
                core.SetDefault();
                label.SetDefault(core.isInteractableByDefault);
                icon.SetDefault();
            }
        }

        /// <summary>
        /// Only label and icon colors change here; the button's ColorBlock stays as Init set it. If
        /// both flags are set, both blocks run and the second wins, leaving label and icon in
        /// default colors.
        /// </summary>
        public void Activate()
        {
            if (isConditional)
            {
                var isInteractable = core.button.interactable = true;
                label.SetConditional(isInteractable);
                icon.SetConditional(isInteractable);
            }

            if (CanBeTurnedOff)
            {
                var isInteractable = core.button.interactable = true;
                label.SetDefault(isInteractable);
                icon.SetDefault();
            }
        }

        /// <summary>
        /// Both blocks apply the conditional OFF colors, so a default-mode button that
        /// CanBeTurnedOff also shows conditional colors when deactivated, and Activate returns it
        /// to default colors.
        /// </summary>
        public void Deactivate()
        {
            if (isConditional)
            {
                var isInteractable = core.button.interactable = false;
                label.SetConditional(isInteractable);
                icon.SetConditional(isInteractable);
            }

            if (CanBeTurnedOff)
            {
                var isInteractable = core.button.interactable = false;
                label.SetConditional(isInteractable);
                icon.SetConditional(isInteractable);
            }
        }

        void Update()
        {
            if (!EnableEnterKey)
            {
                return;
            }

            // Fires only on the frame Return goes down and only while interactable, so a
            // deactivated button ignores the key; each enabled, interactable button with
            // EnableEnterKey fires on the same press.
            if (Input.GetKeyDown(KeyCode.Return) && core.button.interactable)
            {
                core.button.onClick.Invoke();
            }
        }
    }

    /// <summary>
    /// Holds the Button reference and two full sets of transition colors, one per mode.
    /// </summary>
    [Serializable]
    public class PopupButtonCore
    {
        [Header("CORE")]
        public bool isInteractableByDefault = true;
        [Space]
        public Button button;

        [Header("DEFAULT")]
        [SerializeField] Color normal;
        [SerializeField] Color highlight;
        [SerializeField] Color pressed;
        [SerializeField] Color selected;
        [SerializeField] Color disabled;

        [Header("CONDITIONAL")]
        [SerializeField] Color normalConditional;
        [SerializeField] Color highlightConditional;
        [SerializeField] Color pressedConditional;
        [SerializeField] Color selectedConditional;
        [SerializeField] Color disabledConditional;

        public void Init()
        {
            button.interactable = isInteractableByDefault;
        }

        /// <summary>
        /// The new ColorBlock starts with every field zero, so fields not set here, such as
        /// fadeDuration, stay zero. colorMultiplier is set to 1 because zero would scale every tint
        /// to black.
        /// </summary>
        public void SetDefault()
        {
            ColorBlock colorBlock = new ColorBlock();
            colorBlock.normalColor = this.normal;
            colorBlock.highlightedColor = this.highlight;
            colorBlock.pressedColor = this.pressed;
            colorBlock.selectedColor = this.selected;
            colorBlock.disabledColor = this.disabled;
            colorBlock.colorMultiplier = 1;

            button.colors = colorBlock;
        }

        /// <summary>
        /// Same shape as SetDefault, using the conditional colors.
        /// </summary>
        public void SetConditional()
        {
            ColorBlock colorBlock = new ColorBlock();
            colorBlock.normalColor = this.normalConditional;
            colorBlock.highlightedColor = this.highlightConditional;
            colorBlock.pressedColor = this.pressedConditional;
            colorBlock.selectedColor = this.selectedConditional;
            colorBlock.disabledColor = this.disabledConditional;
            colorBlock.colorMultiplier = 1;

            button.colors = colorBlock;
        }
    }

    /// <summary>
    /// The label is optional; each method skips its work when it is not assigned.
    /// </summary>
    [Serializable]
    public class PopupButtonLabel
    {
        [Header("CORE")]
        public string name;
        [Space]
        public TMPro.TextMeshProUGUI label;

        [Header("DEFAULT")]
        [SerializeField] Color labelON;
        [SerializeField] Color labelOFF;

        [Header("CONDITIONAL")]
        [SerializeField] Color labelConditionalON;
        [SerializeField] Color labelConditionalOFF;

        public void Init()
        {
            if (label != null)
            {
                // A null or empty name falls back to the key "Popup Button" before localizing.
                label.text = DraraVel.L10N.TextLocalizer.LocalizeString(!string.IsNullOrEmpty(this.name) ? this.name : "Popup Button");
            }
        }

        public void SetDefault(bool isInteractable)
        {
            if (label != null)
            {
                label.color = isInteractable ? labelON : labelOFF;
            }                
        }

        public void SetConditional(bool isInteractable)
        {
            if (label != null)
            {
                label.color = isInteractable ? labelConditionalON : labelConditionalOFF;
            }            
        }
    }

    /// <summary>
    /// useIcon controls whether the icon shows at all. Default mode uses one color whatever the
    /// interactable state, while conditional mode picks an on or off color.
    /// </summary>
    [Serializable]
    public class PopupButtonIcon
    {
        [Header("CORE")]
        public bool useIcon;
        [Space]
        public Image icon;
        public Sprite sprite;

        [Header("DEFAULT")]
        [SerializeField] Color normal;

        [Header("CONDITIONAL")]
        [SerializeField] Color normalConditionalOn;
        [SerializeField] Color normalConditionalOff;

        public void Init()
        {
            if (icon != null)
            {
                icon.sprite = this.sprite;
                // With useIcon false the icon object is hidden, though later color calls still
                // tint it.
                icon.gameObject.SetActive(this.useIcon);
            }
        }

        public void SetDefault()
        {
            if (icon != null)
            {
                icon.color = normal;
            }
        }

        public void SetConditional(bool isInteractable)
        {
            if (icon != null)
            {
                icon.color = isInteractable ? normalConditionalOn : normalConditionalOff;
            }
        }
    }
}
