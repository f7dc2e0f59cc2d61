/*
 * Popup for creating or editing a product. Popup parameter 1 picks the mode. When it is null, a
 * new unarchived product with zero unit quantity starts on the node from ProductData. Otherwise
 * its fields fill the inputs, and only the save and delete buttons remain. Each input handler
 * writes straight into the product, and Validate enables creation once the four brand and model
 * fields are non-empty. The category dropdown has a default entry at index 0 followed by the
 * cached categories, so dropdown index n maps to CategoriesList[n - 1]. The dropdown is rebuilt
 * after the first cache refresh and on every ProductCategoriesUpdated message.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using FendaTo.Framework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bubbles_ME.Products
{
    public class ProductsCreate : MyMonoBehaviour
    {
        [SerializeField] private TMP_Text PopupTitle;
        [SerializeField] private TMP_InputField BrandName;
        [SerializeField] private TMP_InputField BrandCode;
        [SerializeField] private TMP_InputField ModelName;
        [SerializeField] private TMP_InputField ModelNumber;
        [SerializeField] private TMP_InputField EachQty;
        [SerializeField] private TMP_Dropdown Category;
        [SerializeField] private TMP_InputField Description;
        [SerializeField] private Button ButtonCreateProduct;
        [SerializeField] private Button ButtonSaveProduct;
        [SerializeField] private Button ButtonDeleteProduct;
        
        private ProductModel Product;
        private List<ProductCategoryModel> CategoriesList;
        private List<string> Categories;
        private bool SetDropdownValueToMax;

        private async void Start()
        {
            UIPopup UIPopup = gameObject.GetComponent<UIPopup>();
            Product = UIPopup.PopupBase.GetPopupParameter<ProductModel>(1);
            SetDropdownValueToMax = false;

            (string nodeId, string nodeTypeId) = ProductData.GetProductNodeData();
            if (Product == null)
            {
                PopupTitle.text = "Create New Product";
                Product = new ProductModel();
                Product.nodeId = nodeId;
                Product.nodeTypeId = nodeTypeId;
                Product.isArchived = false;
                Product.unitOfMeasureQuantity = 0;
                ButtonSaveProduct.gameObject.SetActive(false);
                ButtonDeleteProduct.gameObject.SetActive(false);
            }
            else
            {
                PopupTitle.text = "Edit Product";
                BrandName.text = Product.brandName;
                BrandCode.text = Product.brandCode;
                ModelName.text = Product.modelName;
                ModelNumber.text = Product.modelNumber;
                EachQty.text = Product.unitOfMeasureQuantity.ToString();
                Description.text = Product.description;
                ButtonCreateProduct.gameObject.SetActive(false);
            }
            
            // Starts with only the default entry, so the dropdown has an option while categories
            // load.
            Categories = new List<string>();
            Categories.Add(ProductData.DefaultCategory);
            Category.ClearOptions();
            Category.AddOptions(Categories);
            
            // A category added through OnAddCatagory triggers OnCategoryCreated, whose refresh
            // broadcasts ProductCategoriesUpdated, which the listener below turns into a dropdown
            // rebuild.
            aja.AddMessageListener(OnCategoryCreated, "OnCategoryCreated");
            aja.AddMessageListener(DeleteThisProduct, "DeleteThisProduct");
            aja.AddMessageListener(OnProductDeleted, "OnProductDeleted");
            aja.AddMessageListener(GetAndProcessAllCategories, "ProductCategoriesUpdated");
            aja.SendMessage("ShowPopup", "DoNotForceDeselect", new object[] { "ProgressBar" });
            await ProductData.UpdateProductCategories();
            aja.SendMessage("HidePopup", new object[] { "ProgressBar" });
            GetAndProcessAllCategories();
            Validate();
        }

        public void OnBrandNameChange(TMP_InputField input)
        {
            Product.brandName = input.text;
            Validate();
        }

        public void OnBrandCodeChange(TMP_InputField input)
        {
            Product.brandCode = input.text;
            Validate();
        }

        public void OnModelNameChange(TMP_InputField input)
        {
            Product.modelName = input.text;
            Validate();
        }

        public void OnModelNumberChange(TMP_InputField input)
        {
            Product.modelNumber = input.text;
            Validate();
        }

        /// <summary>
        /// Empty or non-numeric input keeps the last valid value: "12" sets 12, while "1x" leaves
        /// it unchanged. Validate is not called because quantity is not required for creation.
        /// </summary>
        public void OnEachQtyChange(TMP_InputField input)
        {
            if (!string.IsNullOrEmpty(input.text) && int.TryParse(input.text, out int qty))
            {
                Product.unitOfMeasureQuantity = qty;
            }
        }

        public void GetAndProcessAllCategories(string filter="", object[] p=null)
        {
            SetDropdownValueToMax = false;
            CategoriesList = ProductData.GetAllProductCategories();
            // With no cached list, only the name list is reset; the dropdown options are left as
            // they were.
            if (CategoriesList == null)
            {
                Categories = new List<string>
                {
                    ProductData.DefaultCategory
                }; 
                return;
            }
            // Backward removal keeps the unvisited indices stable. Archived categories are dropped
            // unless the product already uses one, so an edited product can still show its current
            // category.
            for (int i = CategoriesList.Count - 1; i >= 0; i--)
            {
                ProductCategoryModel productCategory = CategoriesList[i];
                if (productCategory.isArchived && productCategory.id != Product.productCategoryId)
                {
                    CategoriesList.Remove(productCategory);
                }
            }
            Categories = new List<string>
            {
                ProductData.DefaultCategory
            }; 
            // Stays 0, the default entry, when the product has no category or its id is not in the
            // list.
            int dropdownValueToSet = 0;
            for (int i = 0; i < CategoriesList.Count; i++)
            {
                ProductCategoryModel productCategory = CategoriesList[i];
                Categories.Add(productCategory.name);
                if (!string.IsNullOrEmpty(Product.productCategoryId) && productCategory.id == Product.productCategoryId)
                {
                    // Offset by one for the default entry, so a product in CategoriesList[2]
                    // selects dropdown index 3.
                    dropdownValueToSet = i + 1;
                }
            }
            Category.ClearOptions();
            Category.AddOptions(Categories);
            Category.interactable = true;
            Category.value = SetDropdownValueToMax ? Categories.Count : dropdownValueToSet;
        }

        public void OnCategoryChange(TMP_Dropdown dropdown)
        {
            // Index 0 is the default entry and clears the category, while value 2 picks
            // CategoriesList[1]. This mapping holds only while CategoriesList matches the current
            // options.
            Product.productCategoryId = dropdown.value > 0 ? CategoriesList[dropdown.value - 1].id : null;
        }

        public void OnDescriptionChange(TMP_InputField input)
        {
            Product.description = input.text;
        }
        
        /// <summary>
        /// Description, category and quantity are not required for creation.
        /// </summary>
        public void Validate()
        {
            ButtonCreateProduct.interactable = !string.IsNullOrEmpty(Product.brandName) &&
                                               !string.IsNullOrEmpty(Product.brandCode) &&
                                               !string.IsNullOrEmpty(Product.modelName) &&
                                               !string.IsNullOrEmpty(Product.modelNumber);
        }
        
        /// <summary>
        /// Only requests a refresh. The dropdown itself is rebuilt by the ProductCategoriesUpdated
        /// listener once UpdateProductCategories broadcasts it.
        /// </summary>
        public async void OnCategoryCreated(string filter, object[] p)
        {
            SetDropdownValueToMax = true;
            await UpdateProductCategories();
        }

        private async Task UpdateProductCategories()
        {
            await ProductData.UpdateProductCategories();
            aja.SendMessage("ProductCategoriesUpdated");
        }

        public void OnAddCatagory()
        {
            aja.SendMessage("ShowPopup", "DoNotForceDeselect", "", new object[] { "ProductsCategory" });
        }

        /// <summary>
        /// Closes right after sending, without waiting for the outcome of the create.
        /// </summary>
        public void OnCreateProduct()
        {
            aja.SendMessage("CreateProduct", new object[] { Product });
            OnClose();
        }

        public void OnSaveProduct()
        {
            aja.SendMessage("PatchProduct", new object[] { Product });
            OnClose();
        }

        public void OnDeleteProduct()
        {
            string caption = "Delete Product";
            string body = "Are you sure you want to delete this product?\n\n" + Product.description;
            aja.SendMessage("ShowPopup", "DoNotForceDeselect", "", new object[] { "MessageWithOptions", caption, body, false, "DeleteThisProduct" });
        }
        
        /// <summary>
        /// Runs when the confirmation popup answers. The first parameter is the user's choice, and
        /// on false nothing is sent.
        /// </summary>
        private void DeleteThisProduct(string filter, object[] p)
        {
            if (aja.ParseParam<bool>(p, 0))
            {
                Product.isArchived = true;
                aja.SendMessage("ArchiveProduct", new object[] { Product.id });
            }
        }

        /// <summary>
        /// Closes only once the archive is reported, so a cancelled delete leaves the editor open.
        /// </summary>
        public void OnProductDeleted(string filter, object[] p)
        {
            OnClose();
        }

        public void OnClose()
        {
            aja.SendMessage("HidePopup", new object[] { "ProductsCreate" });
        }
    }
}
