/*
 * Lists the non-archived product categories as prefab rows under Content. Start registers one
 * refresh handler for the category created, patched and deleted messages. It then shows a progress
 * bar while the category cache refreshes and builds the list. Each rebuild destroys the existing
 * rows, reads the cached categories, drops archived ones and instantiates one row per remaining
 * category with its position as index.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Bubbles_ME.Products
{
    public class ProductsCategories : MyMonoBehaviour
    {
        [SerializeField] private GameObject CategoryPrefab;
        [SerializeField] private Transform Content;
        
        private List<ProductCategoryModel> CategoryModels;
        private async void Start()
        {
            aja.AddMessageListener(GetAllProductCategories, "OnCategoryCreated");
            aja.AddMessageListener(GetAllProductCategories, "OnCategoryPatched");
            aja.AddMessageListener(GetAllProductCategories, "OnCategoryDeleted");
            aja.SendMessage("ShowPopup", "DoNotForceDeselect", new object[] { "ProgressBar" });
            await ProductData.UpdateProductCategories();
            aja.SendMessage("HidePopup", new object[] { "ProgressBar" });
            GetAndProcessAllCategories();
        }

        /// <summary>
        /// Handles category changes. Unlike Start, it also broadcasts ProductCategoriesUpdated
        /// after the refresh, so listeners such as the product editor reload their category lists.
        /// </summary>
        private async void GetAllProductCategories(string filter, object[] p)
        {
            aja.SendMessage("ShowPopup", "DoNotForceDeselect", new object[] { "ProgressBar" });
            await UpdateProductCategories();
            aja.SendMessage("HidePopup", "DoNotForceDeselect", new object[] { "ProgressBar" });
            GetAndProcessAllCategories();
        }

        private async Task UpdateProductCategories()
        {
            await ProductData.UpdateProductCategories();
            aja.SendMessage("ProductCategoriesUpdated");
        }

        private void GetAndProcessAllCategories()
        {
            DeleteCategories();
            CategoryModels = ProductData.GetAllProductCategories();
            if (CategoryModels == null)
            {
                return;
            }
            // Walks backward so removing an item does not shift the indices still to visit. With
            // [A, archived B, C], index 1 is removed and index 0 is still A.
            for (int i = CategoryModels.Count - 1; i >= 0; i--)
            {
                ProductCategoryModel productCategory = CategoryModels[i];
                if (productCategory.isArchived)
                {
                    CategoryModels.Remove(productCategory);
                }
            }
            CreateCategories();
        }

        private void CreateCategories()
        {
            int i = 0;
            foreach (ProductCategoryModel category in CategoryModels)
            {
                // The index is the row's position among the non-archived categories, starting at
                // 0.
                CreateCategory(category, i++);
            }
        }

        private void CreateCategory(ProductCategoryModel category, int index)
        {
            GameObject prefab = Instantiate(CategoryPrefab, Content);
            ProductCategory productCategory = prefab.GetComponent<ProductCategory>();
            productCategory.Init(category, index);
        }

        /// <summary>
        /// Unity's Destroy takes effect at the end of the frame, so the old rows still exist as
        /// children while the new ones are instantiated in the same rebuild.
        /// </summary>
        private void DeleteCategories()
        {
            if (Content.childCount > 0)
            {
                for (int i = Content.childCount - 1; i >= 0; i--)
                {
                    Destroy(Content.GetChild(i).gameObject);
                }
            }
        }

        public void OnCreateCategory()
        {
            aja.SendMessage("ShowPopup", "DoNotForceDeselect", "", new object[] { "ProductsCategory" });
        }

        public void OnClose()
        {
            aja.SendMessage("HidePopup", "", "", new object[] { "ProductsCategories" });
        }
    }
}
