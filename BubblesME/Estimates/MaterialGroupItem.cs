/*
 * A row component for one option in the estimate list. Init stores the category and option, shows
 * the option name and sets the background. Values are written into TextFields by attribute slot
 * through SetTextField. OpenItemSettingsPopup sends the category, the option and the quantity
 * parsed back from the Quantity field to a settings popup.
 */
using System;
using TMPro;
using Bubbles_ME;
using Bubbles_ME_Data;
using UnityEngine;
using static Estimates.EstimateData;
using UnityEngine.UI;

namespace Estimates
{
    /// <summary>
    /// One option row; TextFields are indexed by eEstimateSummaryOptionAttribute values.
    /// </summary>
    public class MaterialGroupItem : MyMonoBehaviour
    {
        [SerializeField]
        TextMeshProUGUI ItemName;
        [SerializeField]
        Image Background;
        [SerializeField]
        TMP_Text[] TextFields;
        [SerializeField]
        TextMeshProUGUI Totals;

        CategoryData CategoryData;
        OptionData OptionData;
        /// <summary>
        /// Reads back the displayed quantity from its field after removing the units; anything that
        /// won't parse gives 0.
        /// </summary>
        float OptionQuantity
        {
            get
            {
                string qtyString = TextFields[(int)eEstimateSummaryOptionAttribute.Quantity].text;
                qtyString = EstimationsHelper.RemoveZeroWidthCharacters(qtyString);
                if (!string.IsNullOrEmpty(OptionData.units))
                {
                    // For example "12.50 lf" becomes "12.50 ", which float.TryParse still accepts
                    // because trailing white space is allowed.
                    qtyString = qtyString.Replace(OptionData.units, "");
                }

                float qtyNum;
                if(float.TryParse(qtyString, out qtyNum))
                {
                    return qtyNum;
                }

                return 0;
            }
        }

        public void Init(CategoryData categoryData, OptionData optionData, bool dim)
        {
            CategoryData = categoryData;
            OptionData = optionData;

            ItemName.text = OptionData.name;
            // The flag from MaterialGroup decides whether the row background shows, which produces
            // the striping.
            Background.enabled = dim;
            PullDataForItemByOptionId();
        }

        public void OpenItemSettingsPopup()
        {
            // The quantity sent is read back from the displayed text, so it reflects the last
            // value written by SetTextField, not a fresh calculation.
            aja.SendMessage("ShowPopup", "EstimationsSummaryOptionSetting", CategoryData, OptionData, OptionQuantity);
        }

        public void PullDataForItemByOptionId()
        {
        }

        public void OnInputChange(int index)
        {
            string baseString = TextFields[index].text;

            float val = 0;
            Totals.text = "$" + val.ToString();
        }

        public void SetTextField(eEstimateSummaryOptionAttribute optoinAttribute, string value)
        {
            // The enum value is cast straight to an index, so an attribute with no matching slot
            // in TextFields throws IndexOutOfRangeException.
            TextFields[(int)optoinAttribute].text = value;
        }
    }
}
