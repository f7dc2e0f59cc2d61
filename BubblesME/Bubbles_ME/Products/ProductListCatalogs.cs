/*
 * Keeps a popup list of product rows in step with product data. Start loads categories and then
 * products behind a progress bar, registers the message listeners, and draws the first rows. Later
 * create, patch and delete messages go to UpdateProducts, which refetches and raises
 * ProductsUpdated. GetAndProcessProducts receives that message and rebuilds every row from the
 * filtered ProductsList. The buttons open other popups or close this one.
 */
using System;
using System.Collections.Generic;
using RestIntegration;
using UnityEngine;
using UnityEngine.UI;

namespace Bubbles_ME.Products
{
    /// <summary>
    /// Lists non-archived products and refreshes when products are created, patched or deleted.
    /// </summary>
    public class ProductListCatalogs : MyMonoBehaviour
    {
        [SerializeField] private GameObject EmtpyCatalog;
        [SerializeField] private GameObject ProductPrefab;

        [SerializeField] private Transform ProductContent;

        [SerializeField] private Scrollbar Scrollbar;

        [SerializeField] private GameObject NewProductButton;
        [SerializeField] private GameObject AddProductToSIButton;

        private async void Start()
        {
            var popup = gameObject.GetComponent<UIPopup>();
            // Categories are loaded before products so rows can show category data.
            await ProductData.UpdateProductCategories();

            // These listeners are added only after the category load completes, so product
            // messages sent before then get no handler here.
            Messenger.AddMessageListener(UpdateProducts, "OnProductCreated");
            Messenger.AddMessageListener(UpdateProducts, "OnProductPatched");
            Messenger.AddMessageListener(UpdateProducts, "OnProductDeleted");
            Messenger.AddMessageListener(GetAndProcessProducts, "ProductsUpdated");

            FendaTo.Framework.PopupManager.PropertiesEnabled = false;

            // The progress bar covers only the first product fetch. Later refetches in
            // UpdateProducts show none.
            Messenger.SendMessage("ShowPopup", "DoNotForceDeselect", "", "ProgressBar");
            await ProductData.UpdateProducts();
            Messenger.SendMessage("HidePopup", "ProgressBar");

            // The first rows are drawn by a direct call instead of through the ProductsUpdated
            // message.
            GetAndProcessProducts("");
        }

        /// <summary>
        /// Runs once, after the first layout pass, to scroll to the top, then disables itself so
        /// the user can scroll freely.
        /// </summary>
        private void LateUpdate()
        {
            Scrollbar.value = 1;
            enabled = false;
        }

        private void CreateProducts()
        {
            // Rows destroyed here stay until the end of the frame, so they can briefly coexist
            // with the new rows.
            DeleteProducts();

            int index = 0;

            if (ProductsList == null)
                return;

            // The index counts only the rows that are created, so archived products leave no gaps.
            // Example: [A, C] gives indices 0 and 1.
            foreach (var item in ProductsList)
                CreateProduct(item, index++);
        }

        private List<ProductModel> ProductsList;

        private void CreateProduct(ProductModel model, int index)
        {
            // Each created row hides the empty placeholder.
            EmtpyCatalog.SetActive(false);
            var item = Instantiate(ProductPrefab, ProductContent);
            item.GetComponent<ProductItem>().Init(model, null, index, false, false);
        }

        private void DeleteProducts()
        {
            if (ProductContent != null && ProductContent.childCount > 0)
            {
                for (var i = ProductContent.childCount - 1; i >= 0; i--)
                {
                    Destroy(ProductContent.GetChild(i).gameObject);
                }
            }
        }

        /// <summary>
        /// A change message first refetches through UpdateProducts, which then raises
        /// ProductsUpdated to land here.
        /// </summary>
        private void GetAndProcessProducts(string filter = "", object[] p = null)
        {
            DeleteProducts();
            ProductsList = ProductData.GetAllProducts();

            if (ProductsList == null)
                return;

            //loop other item and skip if isArchived true
            for (int i = ProductsList.Count - 1; i >= 0; i--)
            {
                // Walking from the end keeps each removal from shifting items not yet visited.
                // Example: [A, B archived, C] visits C, then B (removed), then A, leaving [A, C].
                var item = ProductsList[i];
                if (item.isArchived)
                    ProductsList.Remove(item);
            }

            CreateProducts();
        }

        private async void UpdateProducts(string filter, object[] p)
        {
            // The fetch finishes before ProductsUpdated is sent, so the rebuild reads fresh data.
            await ProductData.UpdateProducts();
            Messenger.SendMessage("ProductsUpdated");
        }

        public void OnNewProduct()
        {
            Messenger.SendMessage("ShowPopup", "DoNotForceDeselect", "", "ProductsCreate");
        }

        public void OnCatagories()
        {
            Messenger.SendMessage("ShowPopup", "DoNotForceDeselect", "", "ProductsCategories");
        }

        public void OnClose()
        {
            Messenger.SendMessage("HidePopup", "ProductsListCatalogs");
        }
    }
}
