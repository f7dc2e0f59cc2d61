/*
 * Popup that creates, renames or archives one product category. Popup parameter 1 selects the
 * mode. When it is null, a new category is bound to the node data from ProductData and only the
 * create button is shown. Otherwise the existing category's name is loaded and the create button
 * is hidden. Create and save send the category in a message and close at once. Delete asks for
 * confirmation through a MessageWithOptions popup, and this popup closes when OnCategoryDeleted
 * arrives.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bubbles_ME.Products
{
    public class ProductsCategoryEdit : MyMonoBehaviour
    {
        [SerializeField] private TMP_InputField CategoryName;
        [SerializeField] private Button ButtonCreateCategory;
        [SerializeField] private Button ButtonSaveCategory;
        [SerializeField] private Button ButtonDeleteCategory;

        private ProductCategoryModel Category;
        private void Start()
        {
            UIPopup UIPopup = gameObject.GetComponent<UIPopup>();
            Category = UIPopup.PopupBase.GetPopupParameter<ProductCategoryModel>(1);
            
            if (Category == null)
            {
                (string nodeId, string nodeTypeId) = ProductData.GetProductCategoryNodeData();
                Category = new ProductCategoryModel()
                {
                    nodeId = nodeId,
                    nodeTypeId = nodeTypeId
                };
                ButtonDeleteCategory.gameObject.SetActive(false);
                ButtonSaveCategory.gameObject.SetActive(false);
            }
            else
            {
                ButtonCreateCategory.gameObject.SetActive(false);
                CategoryName.text = Category.name;
            }
            aja.AddMessageListener(DeleteThisCategory, "DeleteThisCategory");
            aja.AddMessageListener(OnCategoryDeleted, "OnCategoryDeleted");
            Validate();
        }

        public void OnNameChange(TMP_InputField categoryName)
        {
            Category.name = categoryName.text;
            CategoryName.text = Category.name;
            Validate();
        }


        /// <summary>
        /// Only the create button depends on a non-empty name; the save button is not gated here.
        /// </summary>
        private void Validate()
        {
            ButtonCreateCategory.interactable = !string.IsNullOrEmpty(Category.name);
        }

        public void OnCreateCategory()
        {
            aja.SendMessage("CreateProductCategory", new object[] { Category });
            OnClose();
        }
        
        public void OnSaveCategory()
        {
            aja.SendMessage("PatchProductCategory", new object[] { Category });
            OnClose();
        }
        
        public void OnDeleteCategory()
        {
            string caption = "Delete Category";
            string body = "Are you sure you want to Delete\nCategory " + Category.name + "\nThis may affect multiple Products";
            // The last parameter matches the DeleteThisCategory listener registered in Start,
            // which receives the user's answer.
            aja.SendMessage("ShowPopup", "", "", new object[] { "MessageWithOptions", caption, body, false, "DeleteThisCategory" });
        }

        private void DeleteThisCategory(string filter, object[] p)
        {
            // The first parameter is the confirmation result. On false nothing is sent and the
            // popup stays open.
            if (aja.ParseParam<bool>(p, 0))
            {
                Category.isArchived = true;
                aja.SendMessage("ArchiveProductCategory", new object[] { Category.id });
            }
        }
        
        private void OnCategoryDeleted(string filter, object[] p)
        {
            OnClose();
        }

        public void OnClose()
        {
            aja.SendMessage("HidePopup", "", "", new object[] { "ProductsCategory" });
        }
    }
}
