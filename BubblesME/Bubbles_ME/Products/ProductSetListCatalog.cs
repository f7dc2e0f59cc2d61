/*
 * Lists the current project's product sets in a popup. Start refreshes set data behind a progress
 * bar. GetAndProcessProductSets then clears the rows, drops archived sets unless the toggle is on,
 * filters by the search text, sorts and creates one row per set. Create, patch and delete messages
 * refresh the data and broadcast ProductSetsUpdated, whose handler refreshes again and rebuilds
 * the list. The node controller received as popup parameter 1 is handed to every row.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using FendaTo.Framework;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using RestIntegration;

#endregion

namespace Bubbles_ME.Products
{
    public class ProductSetListCatalog : MyMonoBehaviour
    {
        private UIPopup UIPopup;
        [SerializeField] private GameObject EmtpyCatalog;
        [SerializeField] private GameObject ProductSetItemPrefab;

        [SerializeField] private Transform ProductSetContent;

        [SerializeField] private Scrollbar Scrollbar;

        [SerializeField] private Toggle ShowArchivedProductSets;

        [SerializeField] private TextMeshProUGUI ProjectNameField;

        [SerializeField] private TMP_InputField FilterSearchInputField;

        private BaseNodeController NodeController;

        private async void Start()
        {
            UIPopup = gameObject.GetComponent<UIPopup>();
            NodeController = UIPopup.PopupBase.GetPopupParameter<BaseNodeController>(1);


            Messenger.AddMessageListener(UpdateProductSets, "OnProductSetCreated");
            Messenger.AddMessageListener(UpdateProductSets, "OnProductSetPatched");
            Messenger.AddMessageListener(UpdateProductSets, "OnProductSetDeleted");
            Messenger.AddMessageListener(OnProductSetsUpdated, "ProductSetsUpdated");

            FendaTo.Framework.PopupManager.PropertiesEnabled = false;

            Messenger.SendMessage("ShowPopup", "DoNotForceDeselect", "", "ProgressBar");
            await ProductData.UpdateProductSets();
            Messenger.SendMessage("HidePopup", "ProgressBar");

            // The project name label is optional; when it is assigned it shows the current project
            // node's name.
            if (ProjectNameField != null)
            {
                ProjectNameField.text = UserData.CurrentProjectNode.name;
            }

            GetAndProcessProductSets();
        }

        /// <summary>
        /// Runs once: the first LateUpdate sets the scrollbar to 1 and disables this component,
        /// which stops later LateUpdate calls but leaves the message listeners registered.
        /// </summary>
        private void LateUpdate()
        {
            Scrollbar.value = 1;
            enabled = false;
        }

        /// <summary>
        /// Set data is refreshed before the rows are rebuilt; async void, so the message sender
        /// does not wait.
        /// </summary>
        private async void OnProductSetsUpdated(string filter, object[] p)
        {
            await ProductData.UpdateProductSets();
            GetAndProcessProductSets();
        }



        public void GetAndProcessProductSets()
        {
            DeleteProductSets();
            var productSets = ProductData.GetAllProductSets();
            if (productSets == null)
                return;

            //loop other item and skip if isArchived true
            for (var i = productSets.Count - 1; i >= 0; i--)
            {
                // The loop goes from the end so that removing an archived set does not shift the
                // indices still to be visited.
                var item = productSets[i];
                if (item.isArchived && !ShowArchivedProductSets.isOn)
                    productSets.Remove(item);
            }

            FilterAndCreateProductSets(productSets);
        }

        private void FilterAndCreateProductSets(List<ProductSetModel> productSets)
        {
            if (productSets == null || productSets.Count == 0)
                return;

            // Whatever order filtering produced, rows end up sorted by name, with ties broken by
            // description.
            var finalList = filterProductSets(productSets).OrderBy(p => p.name).ThenBy(p => p.description).ToList();

            int i = 0;
            foreach (var item in finalList)
                CreateProductSet(item, i++);
        }

        private List<ProductSetModel> filterProductSets(List<ProductSetModel> productSets)
        {
            List<ProductSetModel> finalList = new List<ProductSetModel>();
            // With no search field or empty search text, the input list is returned as it is.
            if (FilterSearchInputField == null || string.IsNullOrEmpty(FilterSearchInputField.text))
                return productSets;

            // Name matches are added first, then description matches, both case-insensitive;
            // Distinct keeps one copy of a set matching both, e.g. "desk" against name "Desk Kit"
            // and description "desk items".
            finalList.AddRange(productSets.FindAll(productSet => !string.IsNullOrEmpty(productSet.name) && productSet.name.Contains(FilterSearchInputField.text, StringComparison.OrdinalIgnoreCase)));
            finalList.AddRange(productSets.FindAll(productSet => !string.IsNullOrEmpty(productSet.description) && productSet.description.Contains(FilterSearchInputField.text, StringComparison.OrdinalIgnoreCase)));
            finalList = finalList.Distinct().ToList();

            return finalList;
        }

        private void CreateProductSet(ProductSetModel model, int index)
        {
            EmtpyCatalog.SetActive(false);
            var item = Instantiate(ProductSetItemPrefab, ProductSetContent);
            // Each row gets the popup's node controller and its position in the sorted list.
            item.GetComponent<ProductSetItem>().Init(model, NodeController, index);
        }

        private void DeleteProductSets()
        {
            if (ProductSetContent != null && ProductSetContent.childCount > 0)
            {
                //if destroy all item in productContent
                for (var i = ProductSetContent.childCount - 1; i >= 0; i--)
                {
                    Destroy(ProductSetContent.GetChild(i).gameObject);
                }
            }
        }

        /// <summary>
        /// Refreshes data and broadcasts ProductSetsUpdated, which OnProductSetsUpdated handles by
        /// refreshing again and rebuilding the rows.
        /// </summary>
        private async void UpdateProductSets(string filter, object[] p)
        {
            await ProductData.UpdateProductSets();
            Messenger.SendMessage("ProductSetsUpdated");
        }

        public void OnNewProductSet()
        {
            // Opens ProductSetCreate with a null set and false, which its Start reads as create
            // mode and not read-only.
            Messenger.SendMessage("ShowPopup", "DoNotForceDeselect", new object[] { "ProductSetCreate", null, false });
        }

        public void OnCopyProductSet()
        {
            Messenger.SendMessage("ShowPopup", "DoNotForceDeselect", new object[] { "CopyProductSet", null, false });
        }


        public void OnClose()
        {
            UIPopup.CloseMe();
        }
    }
}
