/*
 * A tool button inside a sub-ribbon that acts as one of a mutually exclusive group. Turning it on
 * switches off every other active toggle in the same parent MEPanelSubRibbon, writes its tool name
 * into the ribbon's category and broadcasts MESubRibbonSelected. Turning it off resets the
 * category to the mode name and broadcasts MESubRibbonDeSelected. The tool name is the Mode name
 * unless Mode is End, in which case the inspector prefab name is used. Init finds the parent
 * sub-ribbon, subscribes to two deactivation messages that let other code switch the button off by
 * tool name or by mode, and may toggle it at once when ForceClick is set.
 */
using DraraVel.Context;
using UnityEngine;
using UnityEngine.UI;

namespace Bubbles.UI.ME
{
    public class METoggleSubRibbon : METoggle
    {
        #region INSPECTOR VARIABLES

        [Header("CORE")]
        [SerializeField] private eME_Modes Mode;
        [SerializeField] private string ToolPrefabName;
        [SerializeField] private GameObject ToolPrefab;

        /// <summary>
        /// When set, Init calls OnToggle once, after the prefab name has been filled in.
        /// </summary>
        [SerializeField] private bool ForceClick;
        #endregion

        #region PROPERTIES

        [field: Tooltip("Set Mode to 'End', and use 'Tool Prefab Name' and 'Tool Prefab' if Ribbon Tool does not have an associated Mode")]
        protected string ToolName
        {
            get
            {
                // Used both to match Deactivate senders and as the sub-ribbon category when
                // switched on.
                return Mode == eME_Modes.End ? ToolPrefabName : Mode.ToString();
            }
        }

        /// <summary>
        /// Looked up in Init from the parents; null when the button sits outside any
        /// MEPanelSubRibbon, which changes the selection broadcast.
        /// </summary>
        private MEPanelSubRibbon AssociatedSubRibbon { get; set; }
        #endregion

        /// <summary>
        /// Hands the tool prefab to RegisterRibbonTool listeners under ToolPrefabName; nothing is
        /// sent without a prefab.
        /// </summary>
        public override void Register()
        {
            if (ToolPrefab != null)
            {
                aja.SendMessageImmediate("RegisterRibbonTool", ToolPrefabName, new object[] { ToolPrefab });
            }
        }

        #region PROTECTED METHODS

        /// <summary>
        /// Initialize public variables of the selectable
        /// </summary>
        protected override void Init()
        {
            base.Init();
            InitDefaultButtonText();
            // The lookup runs only while the sub-ribbon is unknown, so repeated Init calls keep
            // the first one found.
            if (AssociatedSubRibbon == null)
            {
                AssociatedSubRibbon = gameObject.GetComponentInParent<MEPanelSubRibbon>();
            }

            // DeactivateToolbarButton switches this button off by tool name;
            // DeactivateToolbarButtonWall does so by mode.
            aja.AddMessageListener(Deactivate, "DeactivateToolbarButton", "", "");
            aja.AddMessageListener(DeactivateWallButton, "DeactivateToolbarButtonWall", "", "");

            // Runs before the forced click, so a forced toggle sees the prefab name when the
            // inspector name is empty.
            if (ToolPrefab != null && string.IsNullOrEmpty(ToolPrefabName))
            {
                ToolPrefabName = ToolPrefab.name;
            }

            if (ForceClick)
            {
                OnToggle();
            }

            // SetSprite runs last so the image reflects whatever state the forced click left.
            SetSprite();
        }
        #endregion

        #region PUBLIC METHODS

        public void Deactivate(string messageName, params object[] p)
        {
            // Parameter 0 carries the tool name that is compared with ToolName.
            string sender = aja.ParseParam<string>(p, 0);
            aja.ParseParam<string>(p, 1);

            // Only the matching button that is currently on flips, so this message never turns a
            // button on.
            if (sender == ToolName && IsOn == true)
            {
                OnToggle();
            }
        }

        public void DeactivateWallButton(string messageName, params object[] p)
        {
            // Only a button whose mode matches and that is currently on is toggled; the cast throws if
            // parameter 0 is not an eME_Modes.
            if (p != null && p.Length > 0 && (eME_Modes)p[0] == Mode && IsOn == true)
            {
                OnToggle();
            }
        }

        /// <summary>
        /// Toggle the ON/OFF state of the button
        /// </summary>
        public override void OnToggle()
        {
            // The state checked is the one before this call, so each call flips the button.
            if (IsOff)
            {
                Debug.Log($"[<b>OnToggle</b>] Toggling <i>{gameObject.name}</i> ON...", this);
                OnToggleON();

                SetSprite();

                    // Siblings are switched off after this button is already on; each sibling's
                    // OnToggle takes its OFF branch and sends its own deselected message before
                    // this button announces its selection.
                    if (AssociatedSubRibbon != null)
                    {
                    // Deactivate all active siblings
                    AssociatedSubRibbon.AssociatedSubRibbonToggles.ForEach((item) =>
                    {
                        if (item != this && item.IsOn == true)
                        {
                            item.OnToggle();
                            item.SetSprite();
                        }
                    });
                    }

                CallbackObject = this;

                if (AssociatedSubRibbon != null)
                {
                    // Set after the siblings are switched off, because each sibling's OFF branch
                    // writes its own mode into this shared Category; setting it earlier would be
                    // overwritten.
                    AssociatedSubRibbon.Category = ToolName;

                    // Category, mode and prefab go out together so listeners can pick the tool;
                    // without a sub-ribbon only the fixed AnnotationText category and the mode are
                    // sent.
                    aja.SendMessage("MESubRibbonSelected", "", "", new object[]{
                        AssociatedSubRibbon.Category, Mode, ToolPrefab
                    });
                }
                else
                {
                    aja.SendMessage("MESubRibbonSelected", new object[]{
                        "AnnotationText", Mode
                    });
                }
                
                if (UseToolbarName == true)
                {
                    ToolbarButtonNameUI.color = ToolbarColorOn;
                }
            }
            else
            {
                Debug.Log($"[<b>OnToggle</b>] Toggling <i>{gameObject.name}</i> OFF...", this);
                OnToggleOFF();

                SetSprite();

                CallbackObject = this;

                if (AssociatedSubRibbon != null)
                {
                    // Switching off resets the shared category to this button's mode name, which
                    // differs from ToolName when Mode is End.
                    AssociatedSubRibbon.Category = Mode.ToString();

                    // Category and mode are stored as one comma-separated string; for example,
                    // with Mode End both parts read "End", giving "End,End".
                    CallbackObject.PassThruData = $"{AssociatedSubRibbon.Category},{Mode}";
                }

                // No parameters are attached; the only details are those stored on CallbackObject
                // above.
                aja.SendMessage("MESubRibbonDeSelected", new object[]{ });

                if (UseToolbarName == true)
                {
                    ToolbarButtonNameUI.color = ToolbarColorOff;
                }
            }
        }
        #endregion
    }
}
