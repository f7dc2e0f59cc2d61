/*
 * Edits one run type in a list row. Name and colour changes are written into the RunType object
 * and sent with WiringData.UpdateRunType, and deletion goes through WiringData.DeleteRunType.
 * Colour editing is a round trip: OnRunTypeColorChange disables the colour button and sends
 * OpenColorPicker keyed by the run type id. The ColorPickerColsed reply, registered in Init under
 * the same id, re-enables the button and applies the colour.
 */
using FendaTo.Framework;
using DG.Tweening;
using RestIntegration;
using RestService;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bubbles_ME.Wiring
{
    public class RunTypeItem : MyMonoBehaviour
    {

        [SerializeField] private TMP_InputField RunTypeName;
        [SerializeField] private Button RunTypeColor;
        [SerializeField] private Image RunTypeColorImage;
        [SerializeField] private Button RemoveButton;

        private RunType RunType;

        public void Init(RunType runType, int index)
        {
            this.RunType = runType;

            if (RunTypeName != null)
            {
                RunTypeName.text = this.RunType.name;
            }

            if (RunTypeColorImage != null && !string.IsNullOrEmpty(this.RunType.color))
            {
                RunTypeColorImage.color = ColoredStringHelper.ParseHexToColor(this.RunType.color);
            }

            ODD_MessengerManaged.AddMessageListener(UpdateRunTypeColor, "ColorPickerColsed", this.RunType.id);

        }

        private void UpdateRunTypeColor(string filter, object[] p)
        {
            RunTypeColor.interactable = true;
            Color updatedColor = ODD_MessengerManaged.ParseParam<Color>(p, 0);
            string updatedColorString = ColoredStringHelper.ParseColorToHex(updatedColor);
            // Comparing hex strings skips the save when the picker closes on the same colour. The
            // button is already re-enabled above, so an unchanged pick still unlocks it.
            if (updatedColorString == this.RunType.color)
            {
                return;
            }
            this.RunType.color = updatedColorString;
            WiringData.UpdateRunType(this.RunType);

            if (RunTypeColorImage != null)
            {
                RunTypeColorImage.color = updatedColor;
            }
        }




        /// <summary>
        /// Also sets PopupManager.NoDelete while the field has focus; OnInputDeselected clears both
        /// flags again.
        /// </summary>
        public void OnInputSelect()
        {
            PopupManager.AllowInputOverUI = false;
            PopupManager.NoDelete = true;
        }

        public void OnInputDeselected()
        {
            PopupManager.AllowInputOverUI = true;
            PopupManager.NoDelete = false;
        }

        public void OnRunTypeNameChange()
        {
            string newText = RunTypeName.text;
            if (newText == this.RunType.name) {
                return;
            }

            RunTypeName.enabled = false;
            RunTypeName.text = newText;



            this.RunType.name = newText;
            WiringData.UpdateRunType(this.RunType);



            RunTypeName.enabled = true;
        }

        public void OnRunTypeColorChange()
        {
            RunTypeColor.interactable = false;

            Color currentColor = RunTypeColorImage.color;
            ODD_MessengerManaged.SendMessage("OpenColorPicker", this.RunType.id, currentColor);

        }

        public void OnDeleteRunType()
        {
            if (this.RunType == null)
            {
                return;
            }

            // Removes the type from the server and the local cache, then broadcasts
            // RunTypeDeleted, the message name RunItem rows listen on to rebuild their dropdowns.
            WiringData.DeleteRunType(this.RunType.id);
            ODD_MessengerManaged.SendMessage("RunTypeDeleted");
        }
    }
}
