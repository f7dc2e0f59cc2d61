/*
 * Popup for editing one product assignment. On start it reads the product, the assignment and a
 * node controller from popup parameters 1 to 3, fills the quantity and notes inputs and the
 * product labels, then refreshes the category cache so it can show the product's category name, in
 * red when archived. The quantity and notes handlers write straight into the assignment object, so
 * edits stay in memory until OnSave passes it to ProductService.PatchProductAssignment. A
 * successful patch broadcasts ProductAssignmentsUpdated, and the popup then hides itself.
 */
using System;
using FendaTo.Framework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bubbles_ME.Products
{
    public class ProductAssignedEdit : MyMonoBehaviour
    {
        [SerializeField] private TMP_InputField Qty;
        [SerializeField] private TMP_InputField Notes;
        [SerializeField] private TextMeshProUGUI Product;
        [SerializeField] private TextMeshProUGUI Brand;
        [SerializeField] private TextMeshProUGUI ModelName;
        [SerializeField] private TextMeshProUGUI ModelNumber;
        [SerializeField] private TextMeshProUGUI Price;
        [SerializeField] private TextMeshProUGUI Category;
        [SerializeField] private TextMeshProUGUI Description;
        
        private ProductModel ProductModel;
        private TruncatedProductAssignment ProductAssigned;
        private TruncatedProductAssignment ProductAssignedModel;
        private BaseNodeController NodeController;
        
        private async void Start()
        {
            UIPopup UIPopup = gameObject.GetComponent<UIPopup>();
            ProductModel = UIPopup.PopupBase.GetPopupParameter<ProductModel>(1);
            ProductAssigned = UIPopup.PopupBase.GetPopupParameter<TruncatedProductAssignment>(2);
            NodeController = UIPopup.PopupBase.GetPopupParameter<BaseNodeController>(3);

            Qty.text = ProductAssigned.quantity.ToString();
            Notes.text = ProductAssigned.notes;
            Brand.text = ProductModel.brandName;
            ModelName.text = ProductModel.modelName;
            ModelNumber.text = ProductModel.modelNumber;
            Description.text = ProductModel.description;
            // The category label is set only after this refresh, so the lookup by id runs against
            // current category data.
            await ProductData.UpdateProductCategories();
            ProductCategoryModel productCategoryModel = ProductData.GetProductCategoryById(ProductModel.productCategoryId);
            Category.text = productCategoryModel.name;
            if (productCategoryModel.isArchived)
            {
                Category.color = Color.red;
            }
        }

        /// <summary>
        /// Empty input keeps the previous quantity: clearing a field that showed 5 writes 5 back.
        /// Non-empty text is parsed, and the field is rewritten with the parsed value.
        /// </summary>
        public void OnQtyChange(TMP_InputField input)
        {
            int qty = ProductAssigned.quantity;
            if (!String.IsNullOrEmpty(input.text))
            {
                ProductAssigned.quantity = int.Parse(input.text);
            }
            else
            {
                ProductAssigned.quantity = qty;
            }
            Qty.text = ProductAssigned.quantity.ToString();
        }
        
        public void OnAddQty()
        {
            ProductAssigned.quantity += 1;
            Qty.text = ProductAssigned.quantity.ToString();
        }

        public void OnSubtractQty()
        {
            // Clamps at zero: from 3 the result is 2, and from 1 or 0 it is 0.
            ProductAssigned.quantity = ProductAssigned.quantity-1 > 0 ? ProductAssigned.quantity-1 : 0;
            Qty.text = ProductAssigned.quantity.ToString();
        }

        public void OnNotesChange(TMP_InputField input)
        {
            ProductAssigned.notes = input.text;
        }

        /// <summary>
        /// The popup closes whether or not the patch succeeded; only the update broadcast depends
        /// on the result.
        /// </summary>
        public void OnSave()
        {
            if (ProductService.PatchProductAssignment(NodeController, ProductAssigned, ProductModel.id))
            {
                aja.SendMessage("ProductAssignmentsUpdated");
            }
            OnClose();
        }

        public void OnClose()
        {
            aja.SendMessage("HidePopup", "", "", new object[] { "ProductAssignedEdit" });
        }
    }
}
