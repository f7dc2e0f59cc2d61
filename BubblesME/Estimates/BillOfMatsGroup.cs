/*
 * Fills one bill-of-materials row by copying strings from an ItemGroupData into its serialized
 * text components, without parsing or converting them. Init assumes every serialized reference is
 * already assigned. Each TextWithUnits field gets only its value text, except Qty, which also
 * takes a unit string.
 */
using DraraVel;
using DraraVel.Eventing;
using RestService;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Estimates
{
    /// <summary>
    /// One row of the bill of materials. All values arrive preformatted as strings.
    /// </summary>
    public class BillOfMatsGroup : MonoBehaviour
    {
        /// <summary>
        /// A plain holder that callers fill with display-ready strings before passing it to Init,
        /// and nothing in it is validated.
        /// </summary>
        public class ItemGroupData
        {
            public string Category;
            public string SubCategory;
            public string SKU;
            public string Product;
            public string Qty;
            public string QtyUnits;
            public string UnitCost;
            public string MaterialCost;
            public string LaborCost;
            public string TotalCost;
        }

        [SerializeField] private TMP_Text Category;
        [SerializeField] private TMP_Text SubCategory;
        [SerializeField] private TMP_Text SKU;
        [SerializeField] private TMP_Text Product;
        /// <summary>
        /// Qty is the only TextWithUnits whose units field Init writes, and the four cost fields
        /// keep whatever units they already show.
        /// </summary>
        [SerializeField] private TextWithUnits Qty;
        [SerializeField] private TextWithUnits UnitCost;
        [SerializeField] private TextWithUnits MaterialCost;
        [SerializeField] private TextWithUnits LaborCost;
        [SerializeField] private TextWithUnits TotalCost;

        /// <summary>
        /// don't parse item group, just pass in the strings
        /// </summary>
        /// <param name="itemGroupData"></param>
        public void Init(ItemGroupData itemGroupData)
        {
            Category.text = itemGroupData.Category;
            SubCategory.text = itemGroupData.SubCategory;
            SKU.text = itemGroupData.SKU;
            Product.text = itemGroupData.Product;
            Qty.valueField.text = itemGroupData.Qty;
            // QtyUnits goes into Qty's separate units field instead of being joined onto the value
            // string.
            Qty.unitsField.text = itemGroupData.QtyUnits;
            // The cost columns receive only their value text.
            UnitCost.valueField.text = itemGroupData.UnitCost;
            MaterialCost.valueField.text = itemGroupData.MaterialCost;
            LaborCost.valueField.text = itemGroupData.LaborCost;
            TotalCost.valueField.text = itemGroupData.TotalCost;
        }   
    }
}
