/*
 * Base class for a two-state toolbar button: a click on the required Button flips State through
 * OnToggleON or OnToggleOFF, which subclasses override. The icon shown is a separate choice from
 * State: SetSprite follows State, OnToggleSprite shows the opposite, and SetSpriteState follows
 * the panelActive and overlayActive counters that subclasses drive from events. Init runs in Awake
 * before the base Awake, and the base version puts the button in the OFF state.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bubbles.UI.ME
{
    [RequireComponent(typeof(Button))]
    public abstract class METoggle : MyMonoBehaviour
    {
        /***********
         * FIELDS
         * *********/
        protected int panelActive;
        protected int overlayActive;

        [Header("Default Button")]
        [SerializeField] protected string ToolbarButtonName;
        [SerializeField] protected TextMeshProUGUI ToolbarButtonNameUI;
        [SerializeField] protected Color ToolbarColorOn;
        [SerializeField] protected Color ToolbarColorOff;
        protected bool UseToolbarName;

        [Header("SPRITES")]
        [SerializeField] private Sprite SpriteOFF;
        [SerializeField] private Sprite SpriteON;

        [Header("TOGGLE PARAMETERS")]
        [SerializeField] protected Button RefButton;
        [SerializeField] protected Image RefIcon;

        //PROPERTIES

        /* SPRITES */
        public Sprite SpriteOff
        {
            get
            {
                return SpriteOFF;
            }
            set
            {
                // If the icon currently shows the old OFF sprite, the new one replaces it at once;
                // otherwise the change appears on the next SetSpriteOFF.
                bool isCurrent = RefIcon.sprite == SpriteOFF;
                SpriteOFF = value;
                if (isCurrent)
                    SetSpriteOFF();
            }
        }
        /// <summary>
        /// Same rule as SpriteOff, applied to the ON sprite.
        /// </summary>
        public Sprite SpriteOn { get { return SpriteON; } set { bool isCurrent = RefIcon.sprite == SpriteON; SpriteON = value; if (isCurrent) SetSpriteON(); } }

        /* STATES */
        public enum ToggleState { OFF, ON }
        public ToggleState State { get; protected set; }
        public bool IsOn { get { return State == ToggleState.ON; } }
        public bool IsOff { get { return State == ToggleState.OFF; } }

        public override void Awake()
        {
            Init();
            base.Awake();
        }

        public void Start()
        {
            panelActive = 0;
            overlayActive = 0;
        }

        protected virtual void Init()
        {
            if (RefButton == null)
                RefButton = GetComponent<Button>();
            if (RefIcon == null)
                RefIcon = GetComponent<Image>();
            SetStateOFF();
        }
        /// <summary>
        /// The text label is used only when neither sprite is assigned, and even then it is hidden
        /// when ToolbarButtonName is empty; with any sprite set, the label is hidden.
        /// </summary>
        protected void InitDefaultButtonText()
        {
            UseToolbarName = false;
            if(ToolbarButtonNameUI != null)
            {
                if (SpriteOn == null && SpriteOff == null)
                {
                    UseToolbarName = true;
                    ToolbarButtonNameUI.gameObject.SetActive(!string.IsNullOrEmpty(ToolbarButtonName));
                    ToolbarButtonNameUI.text = ToolbarButtonName;
                }
                else
                    ToolbarButtonNameUI.gameObject.SetActive(false);
            }


        }
        /// <summary>
        /// The click listener is added on enable and removed on disable, so re-enabling never
        /// stacks handlers; Init in Awake has already filled RefButton by this point.
        /// </summary>
        private void OnEnable()
        {
            RefButton.onClick.AddListener(OnToggle);
        }

        private void OnDisable()
        {
            RefButton.onClick.RemoveListener(OnToggle);
        }

        public virtual void SetSprite()
        {
            if (IsOn)
                SetSpriteON();
            else
                SetSpriteOFF();
        }

        public virtual void SetSpriteOFF()
        {
            // When no sprite is assigned, the current icon stays in place.
            if (SpriteOFF)
                RefIcon.sprite = SpriteOFF;
        }

        public virtual void SetSpriteON()
        {
            if (SpriteON)
                RefIcon.sprite = SpriteON;
        }

        public virtual void SetStateOFF()
        {
            State = ToggleState.OFF;
        }

        protected void SetStateON()
        {
            State = ToggleState.ON;
        }

        public virtual void OnToggle()
        {
            if (IsOn)
                OnToggleOFF();
            else
                OnToggleON();
        }
        protected virtual void OnToggleOFF()
        {
            SetStateOFF();
        }

        protected virtual void OnToggleON()
        {
            SetStateON();
        }

        /// <summary>
        /// Example: a counter at 0 that receives a close stays at 0 instead of going to -1, so the
        /// next open brings it to 1 and lights the icon.
        /// </summary>
        protected void AdjustActiveCounter(bool doIncrement, ref int activeCounter)
        {
            if (doIncrement)
                activeCounter++;
            else
                activeCounter--;

            if (activeCounter < 0)
                activeCounter = 0;
        }

        protected void SetSpriteState()
        {
            // The icon stays lit while at least one panel or overlay is counted.
            if (panelActive + overlayActive > 0)
                SetSpriteON();
            else
                SetSpriteOFF();
        }
        public virtual void OnToggleSprite()
        {
            if (IsOn)
                SetSpriteOFF();
            else
                SetSpriteON();
        }
    }
}
