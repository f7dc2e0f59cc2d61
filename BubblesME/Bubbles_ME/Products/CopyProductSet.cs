using FendaTo.Framework;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using RestIntegration;

namespace Bubbles_ME.Products
{
    /// <summary>
    /// Represents a component for copying a product set.
    /// </summary>
    public class CopyProductSet : MyMonoBehaviour
    {
        [SerializeField]
        private GameObject ProductSetItemPrefab;

        [SerializeField]
        private Transform ProductSetContent;

        [SerializeField]
        private GameObject ProductItemPrefab;

        [SerializeField]
        private Transform ProductContent;

        [SerializeField]
        private Button CopyProductSetButton;

        [SerializeField]
        private ToggleGroup ToggleGroup;

        [SerializeField]
        private TextMeshProUGUI ProjectNameTextField;

        [SerializeField]
        private TMP_InputField ProjectFilterSearchInputField;

        [SerializeField]
        private TMP_InputField ProductSetNameFilterSearchInputField;

        [SerializeField]
        private Toggle ShowArchivedProductSets;

        private UIPopup UIPopup;

        /// <summary>
        /// Represents a product set that can be copied.
        /// </summary>
        private ProductSetModel SelectedProductSet;

        /// <summary>
        /// Represents the Project NodeType for the workspace.
        /// </summary>
        private readonly string ProjectNodeTypeId = RoleData.GetNodeTypeIdByName(NodeType.Project.ToString());

        /// <summary>
        /// Holds all product sets available in the workspace
        /// </summary>
        private List<ProductSetModel> AllWorkspaceProductSets;

        void Start()
        {
            UIPopup = gameObject.GetComponent<UIPopup>();
            CopyProductSetButton.interactable = false;
            aja.AddMessageListener(OnSelectedProductSetChange, "OnSelectedProductSetChange");
            // Loading is started without awaiting, so the project name below is set before the
            // product sets arrive.
            GetAndShowAllProductSets();

            // show destination project name
            if (ProjectNameTextField != null)
                ProjectNameTextField.text = UserData.CurrentProjectNode.name;
        }

        /// <summary>
        /// Gets all product sets in the workspace and shows them
        /// </summary>
        private async void GetAndShowAllProductSets()
        {
            aja.SendMessage(BoomEvents.ShowPopup, Constants.NameOfPopup.DoNotForceDeselect, Constants.NameOfPopup.ProgressBar);

            // Update product data
            await ProductData.UpdateProducts();
            // Update product set data
            AllWorkspaceProductSets = await GetAllWorkspaceProductSets();
            // Filter and add resulting product sets
            ProcessProductSets();

            aja.SendMessage(BoomEvents.HidePopup, Constants.NameOfPopup.ProgressBar);
        }

        /// <summary>
        /// Gets all product sets in the workspace and returns them
        /// </summary>
        private async Task<List<ProductSetModel>> GetAllWorkspaceProductSets()
        {
            var allWorkspaceProductSets = new List<ProductSetModel>();
            // Pages are requested from 1 until the reported page reaches totalPages; a failed call,
            // empty body or missing pagination stops the loop and keeps the pages read so far.
            bool gotAllPages = false;
            int pageNo = 1;
            while (!gotAllPages)
            {
                var webResult = await RestService.CAPI.GetAllProductSetByWorkspaceId(RestIntegration.UserData.User.id,
                                       RestIntegration.UserData.CurrentWorkspaceNode.UuId, true, true, BuildData.GetClientInfo, pageNo);
                if (!webResult.isSuccess || string.IsNullOrEmpty(webResult.Message)) break;
                var result = JsonConvert.DeserializeObject<AllProductSetsModel>(webResult.Message);
                if (result.pagination == null) break;
                // The next page number follows the server's page value; a page at or beyond
                // totalPages, for example totalPages 0 with page 1, ends the loop.
                if (result.pagination.page >= result.pagination.totalPages) gotAllPages = true;
                else pageNo = result.pagination.page + 1;
                if (result.data != null)
                {
                    foreach (var item in result.data)
                    {
                        allWorkspaceProductSets.Add(item);
                    }
                }
            }
            // An empty result is returned as null, which ProcessProductSets treats as nothing to
            // show.
            if (allWorkspaceProductSets.Count == 0) return null;
            return allWorkspaceProductSets;
        }

        /// <summary>
        /// Filters and creates product sets based on the provided list.
        /// </summary>
        /// <param name="productSets">The list of product sets to filter and create.</param>
        private void FilterAndCreateProductSets(List<ProductSetModel> productSets)
        {
            if (productSets == null || productSets.Count == 0) return;

            var filteredProductSets = filterProductSets(productSets);
            var index = 0;
            foreach (var productSet in filteredProductSets)
            {
                CreateProductSet(productSet, index++);
            }
        }

        /// <summary>
        /// Filters the product sets based on the filter search input field.
        /// </summary>
        /// <param name="productSets">The list of product sets to filter.</param>
        /// <returns>The filtered list of product sets.</returns>
        private List<ProductSetModel> filterProductSets(List<ProductSetModel> productSets)
        {
            // The name filter and the project filter are both applied, so a set must match every
            // non-empty filter, case-insensitively.
            var searchingByProjectFilter = ProjectFilterSearchInputField != null && !string.IsNullOrEmpty(ProjectFilterSearchInputField.text);

            // Filter by product set name
            if (ProductSetNameFilterSearchInputField != null && !string.IsNullOrEmpty(ProductSetNameFilterSearchInputField.text))
                productSets = productSets.FindAll(productSet => !string.IsNullOrEmpty(productSet.name) && productSet.name.Contains(ProductSetNameFilterSearchInputField.text, System.StringComparison.OrdinalIgnoreCase));
            // Filter by project name
            if (searchingByProjectFilter)
                productSets = productSets.FindAll(productSet => !string.IsNullOrEmpty(productSet.projectName) && productSet.projectName.Contains(ProjectFilterSearchInputField.text, System.StringComparison.OrdinalIgnoreCase));

            // Sort by project name and product set name
            productSets = productSets.OrderBy(p => p.projectName).ThenBy(p => p.name).ToList();

            // Remove duplicates
            return productSets.Distinct().ToList();
        }

        /// <summary>
        /// Creates a product set prefab and sets its content.
        /// </summary>
        /// <param name="productSet">The product set data model.</param>
        /// <param name="index">The index of the product set.</param>
        private void CreateProductSet(ProductSetModel productSet, int index)
        {
            var obj = Instantiate(ProductSetItemPrefab, parent: ProductSetContent);
            // Update the product set details in the prefab
            obj.GetComponent<ProductSetItem>().Init(productSet, null, index, false, ToggleGroup);
        }

        /// <summary>
        /// Deletes the product sets from the content.
        /// </summary>
        private void DeleteProductSets()
        {
            if (ProductSetContent.childCount > 0)
            {
                for (var i = ProductSetContent.childCount - 1; i >= 0; i--)
                {
                    Destroy(ProductSetContent.GetChild(i).gameObject);
                }
            }
        }

        /// <summary>
        /// Processes the product sets.
        /// </summary>
        private void ProcessProductSets()
        {
            DeleteProductSets();

            if (AllWorkspaceProductSets == null) return;

            // Filtering works on a copy, so toggling the archived switch and reloading can bring
            // removed sets back from AllWorkspaceProductSets.
            var productSets = new List<ProductSetModel>(AllWorkspaceProductSets);
            for (var i = productSets.Count - 1; i >= 0; i--)
            {
                var productSet = productSets[i];

                if (productSet.isArchived && !ShowArchivedProductSets.isOn)
                {
                    productSets.Remove(productSet);
                }
                else
                {
                    // Only sets owned by a project node get a project name; the name is written
                    // onto the cached model and stays there for later reloads.
                    if (productSet.nodeTypeId == ProjectNodeTypeId)
                    {
                        var projectNode = UserData.GetNode(NodeType.Project, productSet.nodeId);
                        if (projectNode != null)
                        {
                            productSet.projectName = projectNode.name;
                        }
                    }
                }
            }

            FilterAndCreateProductSets(productSets);
        }

        /// <summary>
        /// Event handler for when the selected product set changes.
        /// </summary>
        /// <param name="filter">The filter parameter.</param>
        /// <param name="p">The parameters.</param>
        private void OnSelectedProductSetChange(string filter, params object[] p)
        {
            var productSet = aja.ParseParam<ProductSetModel>(p, 0);
            var isSelected = aja.ParseParam<bool>(p, 1);
            ProductSetAddToNode(productSet, isSelected);
        }

        /// <summary>
        /// Updates the product set selected for copying.
        /// </summary>
        /// <param name="productSet">The selected product set model.</param>
        /// <param name="isSelected">A boolean indicating whether the product set is selected.</param>
        private void ProductSetAddToNode(ProductSetModel productSet, bool isSelected)
        {
            // Deselecting disables copying but leaves the previous set's products in the preview.
            if (CopyProductSetButton != null) CopyProductSetButton.interactable = isSelected;

            if (isSelected)
            {
                SelectedProductSet = productSet;
                ShowProductsInSelectedSet();
            }
            else
            {
                SelectedProductSet = null;
            }
        }

        /// <summary>
        /// Retrieves the products in the selected set and shows the ones that are not archived.
        /// </summary>
        private void ShowProductsInSelectedSet()
        {
            DeleteProducts();

            // Get all the product from the workspace
            var allProductsInWorkspace = ProductData.GetAllProducts();
            var index = 0;
            if (SelectedProductSet != null && SelectedProductSet.productSetContents != null)
            {
                foreach (var product in SelectedProductSet.productSetContents)
                {
                    var foundProduct = ProductData.GetProductById(product.productId);
                    if (foundProduct != null)
                    {
                        allProductsInWorkspace.Remove(foundProduct);
                        // Archived products in the set are not shown, so the preview can list
                        // fewer items than the set contains.
                        if (!foundProduct.isArchived)
                        {
                            CreateProduct(foundProduct, index++, product.quantity);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates a product prefab and sets its content.
        /// </summary>
        /// <param name="model">The product data model.</param>
        /// <param name="index">The index of the product.</param>
        /// <param name="setQty">The quantity of product in the set.</param>
        private void CreateProduct(ProductModel model, int index, int setQty)
        {
            var obj = Instantiate(ProductItemPrefab, parent: ProductContent);
            // Update the product details in the product prefab
            obj.GetComponent<ProductItem>().Init(model, null, index, true, true, false);
            // setQty is the quantity stored in the set content for this product.
            obj.GetComponent<QtyCounter>().Init("", setQty, model.isArchived, true);
        }
        /// <summary>
        /// Deletes the products from the content.
        /// </summary>
        private void DeleteProducts()
        {
            // Destroy all prefab from the tree
            if (ProductContent != null && ProductContent.childCount > 0)
            {
                for (var i = ProductContent.childCount - 1; i >= 0; i--)
                {
                    Destroy(ProductContent.GetChild(i).gameObject);
                }
            }
        }

        /// <summary>
        /// Reloads the product sets list.
        /// </summary>
        public void ReloadProductSetsList()
        {
            ProductSetAddToNode(null, false);
            ProcessProductSets();
        }

        /// <summary>
        /// Duplicates the selected product set.
        /// </summary>
        public async void OnCopyProductSet()
        {
            // The button is disabled during the request to stop a second copy from a repeated
            // click, and enabled again only if the request fails.
            if (SelectedProductSet == null || string.IsNullOrEmpty(SelectedProductSet.id)) return;
            // Disable copy button
            CopyProductSetButton.interactable = false;
            // Get product set node data
            var (nodeId, nodeTypeId) = ProductData.GetProductSetNodeData();
            // Duplicate
            var copyResponse = await RestService.CAPI.CopyProductSet(RestIntegration.UserData.User.id,
                                                                          SelectedProductSet.id, nodeId, nodeTypeId, BuildData.GetClientInfo);
            if (copyResponse.isSuccess)
            {
                aja.SendMessage("ProductSetsUpdated");
                // On success other views are told to refresh through ProductSetsUpdated before
                // this popup closes.
                UIPopup.CloseMe();
            }
            else
            {
                CopyProductSetButton.interactable = true;
            }
        }
    }
}
