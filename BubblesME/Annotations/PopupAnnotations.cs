/*
 * Runs the annotation editing popup. On Start it reads the node's stored text, size, colours,
 * shape and visibility flags through the BaseNodeController passed in the popup parameters. It
 * pushes those values into the UI and to the node by message. UI callbacks then send live updates
 * keyed by NodeId. OnClick commits the current text. Close resends the values captured at Start to
 * undo the preview. Both end in PopupHide, which turns off the popup camera and restores the UI
 * canvases.
 */
using FendaTo.Framework;
using DraraVel.Eventing;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Annotations
{
    public class PopupAnnotations : MyMonoBehaviour
    {
        [SerializeField]
        private TMP_InputField InputText;

        [SerializeField]
        private TMP_InputField InputSize;

        /// <summary>
        /// Sizes listed in the size dropdown. SetDropdownValue inserts unknown sizes before the
        /// first larger entry, which assumes ascending order, and the list grows across edits.
        /// </summary>
        [SerializeField]
        private List<float> FontSizes;

        [SerializeField]
        private TMP_Dropdown DropdownSize;

        [SerializeField]
        private Toggle ShowBackground;

        [SerializeField]
        private Toggle ShowBorder;

        [HideInInspector]
        public string NodeId;

        [SerializeField]
        private TMP_Dropdown DropdownShape;

        /// <summary>
        /// The Annotation* and ShowAnnotation* fields are a snapshot taken at Start and are used by
        /// Close to restore the node.
        /// </summary>
        private string AnnotationText;
        private float AnnotationSize;
        private string AnnotationTextColor;
        private string AnnotationBorderColor;
        private string AnnotationBackgroundColor;
        private int AnnotationFrameIndex;
        private bool ShowAnnotationBackground;
        private bool ShowAnnotationBorder;
        /// <summary>
        /// Set by the ColorModifierIDHook message and sent back on ColorPickerClosed; it stays null
        /// if no hook message arrived.
        /// </summary>
        private string IDHook;
        private BaseNodeController bnc;

        private void Start()
        {
            var o = PopupManager.GetPopupParameters("Annotations", true);
            // The controller sits at index 2 of the "Annotations" popup parameters.
            this.bnc = this.aja.ParseParam<BaseNodeController>(o, 2);

            this.NodeId = this.bnc.NodeSyncComponent.Node.UuId;
            // Defaults when a property is missing: text "Text", size 24, black text and border,
            // white background, background and border shown, and frame index 0.
            this.AnnotationText = this.bnc.GetObjectProperty<string>("AnnotationText", "Text", false);
            this.AnnotationSize = this.bnc.GetObjectProperty<float>("AnnotationFontSize", 24f, false);
            this.AnnotationTextColor = this.bnc.GetObjectProperty<string>("AnnotationTextColor", ColorModifier.ToHtmlStringRGBA(Color.black), false);
            this.AnnotationBorderColor = this.bnc.GetObjectProperty<string>("AnnotationBorderColor", ColorModifier.ToHtmlStringRGBA(Color.black), false);
            this.AnnotationBackgroundColor = this.bnc.GetObjectProperty<string>("AnnotationBackgroundColor", ColorModifier.ToHtmlStringRGBA(Color.white), false);
            this.ShowAnnotationBackground = this.bnc.GetObjectProperty<bool>("ShowAnnotationBackground", true, false);
            this.ShowAnnotationBorder = this.bnc.GetObjectProperty<bool>("ShowAnnotationBorder", true, false);
            this.AnnotationFrameIndex = this.bnc.GetObjectProperty<int>("AnnotationFrameIndex", 0, false);
            this.DropdownShape.value = this.AnnotationFrameIndex;
            ShowBackground.isOn = this.ShowAnnotationBackground;
            ShowBorder.isOn = this.ShowAnnotationBorder;
            // pointSize is set first so that InputSize shows the stored size.
            this.InputText.pointSize = this.AnnotationSize;
            this.InputText.text = this.AnnotationText;
            this.InputSize.text = this.InputText.pointSize.ToString();

            this.aja.AddMessageListener(OnColorModifierIDHook, "ColorModifierIDHook", "", "");
            // Sending the stored colours applies them to the node as soon as the popup opens.
            this.aja.SendMessage("SetAnnotationTextColor", this.NodeId, this.AnnotationTextColor);
            this.aja.SendMessage("SetAnnotationBorderColor", this.NodeId, this.AnnotationBorderColor);
            this.aja.SendMessage("SetAnnotationBackgroundColor", this.NodeId, this.AnnotationBackgroundColor);
            this.SetDropdownValue(this.InputText.pointSize);
            // The popup camera is turned on here; PopupHide turns it off.
            this.aja.SendMessage("ActivateCamera", this.NodeId, "", true);
        }

        private void OnColorModifierIDHook(string eventFilter, object[] p)
        {
            this.IDHook = this.aja.ParseEventType(eventFilter);
        }

        private void SetDropdownValue(float value)
        {
            // Example: with FontSizes [12, 18, 24], the value 20 is missing, so it is inserted
            // before 24 at index 2. The value 30 has no larger entry, so it is appended at index
            // 3.
            int index = this.FontSizes.IndexOf(value);

            if (index < 0)
            {
                for (int i = 0; i < this.FontSizes.Count; i++)
                {
                    if (value < FontSizes[i])
                    {
                        index = i;
                        break;
                    }
                }

                if (index >= 0)
                    this.FontSizes.Insert(index, value);
                else
                {
                    this.FontSizes.Add(value);
                    index = this.FontSizes.Count - 1;
                }
            }

            // Every size is appended to the dropdown's options, so a second call without clearing
            // would duplicate them.
            foreach (float s in FontSizes)
            {
                TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData();
                option.text = s.ToString();
                this.DropdownSize.options.Add(option);
            }

            this.DropdownSize.value = index;
        }

        public void OnSizeChange()
        {
            float v;
            // Non-numeric text is ignored and leaves the current size unchanged.
            if (!float.TryParse(this.InputSize.text, out v))
                return;
            this.InputText.pointSize = v;
            // Options are cleared because SetDropdownValue re-adds the whole list.
            this.DropdownSize.options.Clear();
            SetDropdownValue(v);
        }

        /// <summary>
        /// Re-applies the size text exactly like OnSizeChange; the shape itself is sent by
        /// OnShapeDropdownChange.
        /// </summary>
        public void OnShapeChange()
        {
            float v;
            if (!float.TryParse(this.InputSize.text, out v))
                return;
            this.InputText.pointSize = v;
            this.DropdownSize.options.Clear();
            SetDropdownValue(v);
        }

        public void OnSizeDropdownChange(TMP_Dropdown dropdown)
        {
            // The caption comes from float.ToString in SetDropdownValue, so it parses back to the
            // listed size.
            float v = float.Parse(dropdown.captionText.text);
            this.InputText.pointSize = v;
            this.InputSize.text = dropdown.captionText.text;
        }

        public void OnShapeDropdownChange(TMP_Dropdown dropdown)
        {
            int v = dropdown.value;
            // Sends the selected shape index, the same value that Close restores from
            // AnnotationFrameIndex.
            this.aja.SendMessage("AnnotationShapeChange", this.NodeId, "", v);
        }

        public void OnZoom(bool zoomIn)
        {
            this.aja.SendMessage("UpdateProjectionSize", this.NodeId, "", zoomIn);
        }

        public void OnAnnotationChange()
        {
            // The final flag is false here and true in OnClick and Close.
            this.aja.SendMessage("AnnotationUpdate", this.NodeId, "", this.InputText.text, this.InputText.pointSize, false);
        }

        public void OnClick()
        {
            this.aja.SendMessage("AnnotationUpdate", this.NodeId, "", this.InputText.text, this.InputText.pointSize, true);
            // The scale message follows the committed update.
            this.aja.SendMessage("ME_SELECTED_OBJECT_SCALE");
            PopupHide();
        }

        public void Close()
        {
            // Restores every value captured in Start. The colours and shape use
            // SendMessageImmediate, while the visibility flags and text use SendMessage.
            this.aja.SendMessageImmediate("SetAnnotationTextColor", this.NodeId, this.AnnotationTextColor);
            this.aja.SendMessageImmediate("SetAnnotationBorderColor", this.NodeId, this.AnnotationBorderColor);
            this.aja.SendMessageImmediate("SetAnnotationBackgroundColor", this.NodeId, this.AnnotationBackgroundColor);
            this.aja.SendMessageImmediate("AnnotationShapeChange", this.NodeId, this.AnnotationFrameIndex);
            this.aja.SendMessage("ShowAnnotationBackground", this.NodeId, "", this.ShowAnnotationBackground);
            this.aja.SendMessage("ShowAnnotationBorder", this.NodeId, "", this.ShowAnnotationBorder);
            this.aja.SendMessage("AnnotationUpdate", this.NodeId, "", this.AnnotationText, this.AnnotationSize, true);
            PopupHide();
        }

        public void OnShowAnnotationBackground()
        {
            bool val = this.ShowBackground.isOn;
            this.aja.SendMessage("ShowAnnotationBackground", this.NodeId, "", val);
        }

        public void OnShowAnnotationBorder()
        {
            bool val = this.ShowBorder.isOn;
            this.aja.SendMessage("ShowAnnotationBorder", this.NodeId, "", val);
        }

        private void PopupHide()
        {
            // The popup deactivates itself first, then announces CloseEditAnnotation with the
            // controller's UniqueId, hides the popup, turns off its camera and shows the UI
            // canvases again.
            this.gameObject.SetActive(false);
            this.aja.SendMessage("CloseEditAnnotation", this.bnc.UniqueId);
            this.aja.SendMessage("HidePopup","","", "Annotations");
            this.aja.SendMessage("ActivateCamera", this.NodeId, "",false);
            this.aja.SendMessage("ShowUICanvases", "", "", true);
        }

        public void OnColorPickerClose()
        {
            // Sends ColorPickerClosed with the stored IDHook.
            this.aja.SendMessageImmediate("ColorPickerClosed", this.IDHook);
        }
    }
}
