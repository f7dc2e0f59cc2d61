using FendaTo.Framework;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace Bubbles_ME.Products
{
    public class AssignProduct : MyMonoBehaviour
    {
        [SerializeField] private GameObject ProductPrefab;
        [SerializeField] private Transform Content;
        [SerializeField] private Button ButtonAddProduct;

        [SerializeField] private GameObject InputOverlay;
        [SerializeField] private TMP_InputField InputQty;
        [SerializeField] private TextMeshProUGUI SelectedProductTextField;
        [SerializeField] private ToggleGroup ToggleGroup;

        /// Filters
        /// Currently (2025/01/27) there are three possible filters: Search, Categories, Favorites
        /// Search: Searches all products for title, description, and other possible pre-identified fields in a single string input and returns the assets which contain the searched string input
        /// Category: Based in Filter Category UI Dropdown menu
        /// Favorites: Returns all Favorite product assets

        /// To filter execute a query against the UI filter components
        /// 1) Get all products and sort by unique identifiers
        /// 2) Populate UI filter components
        /// 3) Filter and Display Products using the filtered on the UI filter components
        [SerializeField] private TMP_InputField filterSearchInputField;
        [SerializeField] private TMP_Dropdown filterCategoryDropdown;
        [SerializeField] private TMP_Dropdown filterSubCategoryDropdown;
        [SerializeField] private TMP_Dropdown filterCatalogDropdown;
        [SerializeField] private TMP_Dropdown filterProductsDropdown;
        [SerializeField] private Toggle filterShowOnlyFavoritesToggle;

        private BaseNodeController NodeController;
        private ProductSetModel ProductSet;

        private Dictionary<string, TruncatedProductAssignment> ProductsAssignments;
        private TruncatedProductAssignment ProductAssigned;

        private bool IsFavorite;

        [SerializeField] private RectTransform SelectedProductSubFrame;
        [SerializeField] private RectTransform ScrollRectSubFrame;
        [SerializeField] private TextMeshProUGUI PopupTitle;

        private async void Start()
        {
            UIPopup popup = gameObject.GetComponent<UIPopup>();
            // Get data passed between Actions related to this popup
            NodeController = popup.PopupBase.GetPopupParameter<BaseNodeController>(1);
            ProductSet = popup.PopupBase.GetPopupParameter<ProductSetModel>(2);
            IsFavorite = popup.PopupBase.GetPopupParameter<bool>(3);

            // NodeController wins when both are passed; the product set is dropped so the rest of
            // the popup follows a single source.
            if (NodeController != null && ProductSet != null)
            {
                Debug.LogWarning("Use either NodeController or Product Set for this popup. DO NOT USE BOTH!\nRemoving Product Set data and proceeding to create popup with NodeController data");
                ProductSet = null;
            }

            // Get existing assignments
            if (NodeController != null)
            {
                ProductsAssignments = ProductService.GetAllProductAssignments(NodeController);
            }

            eventManager.AddMessageListener(ProductAddToNode, "ProductAddToNode", "", "");

            InputOverlay.SetActive(true);
            ButtonAddProduct.interactable = false;

            // Properties are disabled while this popup is open and re-enabled when a node's
            // popup closes.
            PopupManager.PropertiesEnabled = false;

            // Clear out any residual data present in filters from a previous use of the AssignProducts UI element
            if (filterCategoryDropdown != null)
            {
                filterCategoryDropdown.options.Clear();
            }
            if (filterSubCategoryDropdown != null)
            {
                filterSubCategoryDropdown.options.Clear();
            }
            if (filterCatalogDropdown != null)
            {
                filterCatalogDropdown.options.Clear();
            }

            // In favourites mode the selected-product panel and add button are hidden, and the
            // scroll area grows by the panel's height so the list fills the freed space.
            if (IsFavorite)
            {
                if (PopupTitle != null)
                {
                    PopupTitle.text = "Product Favorites";
                }

                if (ScrollRectSubFrame != null && SelectedProductSubFrame != null)
                {
                    ScrollRectSubFrame.sizeDelta = new Vector2(ScrollRectSubFrame.sizeDelta.x, ScrollRectSubFrame.sizeDelta.y + SelectedProductSubFrame.sizeDelta.y);
                }

                if (SelectedProductSubFrame != null)
                {
                    SelectedProductSubFrame.gameObject.SetActive(false);
                }
                if (ButtonAddProduct != null)
                {
                    ButtonAddProduct.gameObject.SetActive(false);
                }
            }

            // Get all products, then filter and display them
            await GetAllProducts();
        }

        /// <summary>
        /// Collects all unique category, subcategory, and catalog values from a list of products and updates the UI dropdowns accordingly.
        /// </summary>
        private void UpdateDropdowns(List<ProductModel> products)
        {
            if (filterCategoryDropdown == null || filterSubCategoryDropdown == null)
            {
                return;
            }

            // Store the references to the current Category, Subcategory, and Catalog objects
            ProductCategoryModel currCategory = null;
            ProductCategoryModel currSubCategory = null;
            ProductCatalogModel currCatalog = null;

            // The selections are read before the options are cleared, because clearing drops the
            // option objects that carry the chosen category and catalog. The casts assume every
            // option was added by this method as a typed option; a plain dropdown option here
            // would throw.
            if (filterCategoryDropdown.options.Count > 0)
            {
                currCategory = ((ProductCategoryDropdownOption)filterCategoryDropdown.options[filterCategoryDropdown.value]).category;
            }

            if (filterSubCategoryDropdown.options.Count > 0)
            {
                currSubCategory = ((ProductCategoryDropdownOption)filterSubCategoryDropdown.options[filterSubCategoryDropdown.value]).category;
            }

            // filterCatalogDropdown has no null check in this method, unlike the category and
            // subcategory dropdowns above.
            if (filterCatalogDropdown.options.Count > 0)
            {
                currCatalog = ((ProductCatalogDropdownOption)filterCatalogDropdown.options[filterCatalogDropdown.value]).catalog;
            }


            // Prepare for and Cache the unique Id's in the products list
            var categories = new Dictionary<string, ProductCategoryDropdownOption>();
            var subCategories = new Dictionary<string, ProductCategoryDropdownOption>();

            // Now repopulate based on the products
            foreach (var product in products)
            {
                if (product == null || string.IsNullOrEmpty(product.productCategoryId))
                {
                    continue;
                }

                ProductCategoryModel currProductCategory = ProductData.GetProductCategoryById(product.productCategoryId);
                if (currProductCategory == null)
                {
                    continue;
                }

                // If the product's category has no parent, the clicked category is the parent
                if (string.IsNullOrEmpty(currProductCategory.parentProductCategoryId))
                {
                    if (!categories.ContainsKey(product.productCategoryId))
                    {
                        categories.Add(product.productCategoryId, new ProductCategoryDropdownOption(currProductCategory));
                    }
                }
                else
                {
                    ProductCategoryModel parent = ProductData.GetProductCategoryById(currProductCategory.parentProductCategoryId);
                    if (parent != null)
                    {
                        if (!categories.ContainsKey(currProductCategory.parentProductCategoryId))
                        {
                            categories.Add(currProductCategory.parentProductCategoryId, new ProductCategoryDropdownOption(parent));
                        }

                        if (currCategory == null || currProductCategory.parentProductCategoryId == currCategory.id)
                        {
                            // Subcategories are offered only once a parent category is chosen, and
                            // only those under that parent; with no category selected the
                            // subcategory list keeps just "All".
                            if (currCategory != null && !subCategories.ContainsKey(product.productCategoryId))
                            {
                                subCategories.Add(product.productCategoryId, new ProductCategoryDropdownOption(currProductCategory));
                            }
                        }
                    }
                }
            }

            // Collects all Catalogs
            var catalogs = new Dictionary<string, ProductCatalogDropdownOption>();
            foreach (var product in products)
            {
                if (product == null || string.IsNullOrEmpty(product.productCatalogId))
                {
                    continue;
                }

                ProductCatalogModel catalog = ProductData.GetProductCatalogById(product.productCatalogId);

                if (catalog != null)
                {
                    if (!catalogs.ContainsKey(product.productCatalogId))
                    {
                        catalogs.Add(product.productCatalogId, new ProductCatalogDropdownOption(catalog));
                    }
                }
            }

            // Populates the UI Dropdowns

            // Clear them out
            filterCategoryDropdown.options.Clear();
            filterSubCategoryDropdown.options.Clear();
            filterCatalogDropdown.options.Clear();
            
            // Add in the extra "All" options at the start
            filterCategoryDropdown.options.Add(new ProductCategoryDropdownOption("All"));
            filterSubCategoryDropdown.options.Add(new ProductCategoryDropdownOption("All"));
            filterCatalogDropdown.options.Add(new ProductCatalogDropdownOption("All"));

            filterCategoryDropdown.options.AddRange(categories.Values);
            filterSubCategoryDropdown.options.AddRange(subCategories.Values);
            filterCatalogDropdown.options.AddRange(catalogs.Values);
            
            // Reset dropdown value to 0 and reset onValueChanged listeners
            filterCategoryDropdown.onValueChanged.RemoveAllListeners();
            filterSubCategoryDropdown.onValueChanged.RemoveAllListeners();
            filterCatalogDropdown.onValueChanged.RemoveAllListeners();

            // Find index of cached current category and subcategory, but if less than 1 then just set to 0
            int index = 0;
            if (currCategory != null && filterCategoryDropdown.options != null)
            {
                index = filterCategoryDropdown.options.FindIndex(option =>
                {
                    var dropdownOption = option as ProductCategoryDropdownOption;
                    return dropdownOption != null && dropdownOption.category != null && dropdownOption.category.id == currCategory.id;
                });

                // FindIndex returns -1 when the cached selection is gone from the rebuilt options,
                // and index 0 is the "All" entry, so anything below 1 falls back to "All" rather
                // than an invalid dropdown value.
                index = index < 1 ? 0 : index;
            }
            filterCategoryDropdown.value = index;

            index = 0;
            if (currSubCategory != null && filterSubCategoryDropdown.options != null)
            {
                index = filterSubCategoryDropdown.options.FindIndex(option => {
                    var dropdownOption = option as ProductCategoryDropdownOption;
                    return dropdownOption != null && dropdownOption.category != null && dropdownOption.category.id == currSubCategory.id;
                });

                index = index < 1 ? 0 : index;
            }
            filterSubCategoryDropdown.value = index;

            index = 0;
            if (currCatalog != null && filterCatalogDropdown.options != null)
            {
                index = filterCatalogDropdown.options.FindIndex(option => {
                    var dropdownOption = option as ProductCatalogDropdownOption;
                    return dropdownOption != null && dropdownOption.catalog != null && dropdownOption.catalog.id == currCatalog.id;
                });

                index = index < 1 ? 0 : index;
            }
            filterCatalogDropdown.value = index;

            // Refresh the UI Dropdowns
            filterCategoryDropdown.RefreshShownValue();
            filterSubCategoryDropdown.RefreshShownValue();
            filterCatalogDropdown.RefreshShownValue();

            // Add filter listeners
            filterCategoryDropdown.onValueChanged.AddListener(_ => ReloadProductsList());
            filterSubCategoryDropdown.onValueChanged.AddListener(_ => ReloadProductsList());
            filterCatalogDropdown.onValueChanged.AddListener(_ => ReloadProductsList());

            // Set subcategory filter interactable based on if category is set
            filterSubCategoryDropdown.interactable = (currCategory != null);
        }

        private async Task GetAllProducts()
        {
            // Show fetch in progress panel
            eventManager.SendMessage("ShowPopup", "DoNotForceDeselect", new object[] { "ProgressBar" });

            // Get all product data
            await Task.WhenAll(ProductData.UpdateProducts(), ProductData.UpdateProductCategories(), ProductData.UpdateProductCatalogs());

            GetAndProcessProducts();

            // Hide fetch in progress panel
            eventManager.SendMessage("HidePopup", new object[] { "ProgressBar" });
        }

        private void FilterAndCreateProducts(List<ProductModel> products)
        {
            // With no products, the dropdowns are not rebuilt and keep their previous options.
            if (products == null || products.Count == 0)
            {
                return;
            }

            // Update the UI Dropdowns with new options and current options as available from the products
            UpdateDropdowns(products);
        
            // Apply search and remaining filters then create and populate the list of products
            List<ProductModel> currFilteredProducts = filterProducts(products);

            // Start the products list at child index 0. We increment the index as we go adding the products
            int index = 0;
            foreach (ProductModel product in currFilteredProducts)
            {
                CreateProduct(product, index++);
            }
        }

        /// <summary>
        /// Filter a list of products based on all current filter UI parameters.
        /// Stacked filters return only records that match all of them.
        /// </summary>
        /// <param name="products">Products to be filtered</param>
        /// <returns>List of filtered products</returns>
        private List<ProductModel> filterProducts(List<ProductModel> products)
        {
            List<ProductModel> filteredProducts = new List<ProductModel>();

            ////////////////////////
            // Assemble all filters

            // Search input
            bool isSearching = filterSearchInputField != null && !string.IsNullOrEmpty(filterSearchInputField.text);

            // Category dropdown
            bool isCategoryfiltering = filterCategoryDropdown != null && filterCategoryDropdown.value != 0;

            // Subcategory dropdown
            bool isSubCategoryfiltering = filterSubCategoryDropdown != null && filterSubCategoryDropdown.value != 0;

            // Catalog dropdown
            bool isCatalogFiltering = filterCatalogDropdown != null && filterCatalogDropdown.value != 0;

            // Filter Product dropdown
            bool isProductFiltering = filterProductsDropdown != null ? filterProductsDropdown.value != 0 : false;

            // Show only Favorites toggle
            bool isShowingOnlyFavorites = filterShowOnlyFavoritesToggle != null && filterShowOnlyFavoritesToggle.isOn;

            //////////////////
            // Apply filters
            if (isSearching)
            {
                // Each field is searched on its own, so a product matching on several fields is
                // added more than once; Distinct below removes those repeats by reference.
                filteredProducts.AddRange(products.FindAll(product => !string.IsNullOrEmpty(product.description) && product.description.Contains(filterSearchInputField.text, System.StringComparison.CurrentCultureIgnoreCase)));
                filteredProducts.AddRange(products.FindAll(product => !string.IsNullOrEmpty(product.brandName) && product.brandName.Contains(filterSearchInputField.text, System.StringComparison.CurrentCultureIgnoreCase)));
                filteredProducts.AddRange(products.FindAll(product => !string.IsNullOrEmpty(product.modelName) && product.modelName.Contains(filterSearchInputField.text, System.StringComparison.CurrentCultureIgnoreCase)));
                filteredProducts.AddRange(products.FindAll(product => !string.IsNullOrEmpty(product.modelNumber) && product.modelNumber.Contains(filterSearchInputField.text, System.StringComparison.CurrentCultureIgnoreCase)));
                
                // Clear out any duplicates
                filteredProducts = filteredProducts.Distinct().ToList();
            }
            else
            {
                // No search; start from all products
                filteredProducts = products;
            }

            // Category dropdown exists, and not the default, default for these dropdowns is the "All" option
            if (isCategoryfiltering)
            {
                ProductCategoryDropdownOption categoryDropdownSelectedOption = (filterCategoryDropdown.options[filterCategoryDropdown.value] as ProductCategoryDropdownOption);
                ProductCategoryModel selectedCategory = null;

                if (categoryDropdownSelectedOption != null)
                {
                    selectedCategory = categoryDropdownSelectedOption.category;
                }

                if (selectedCategory != null)
                {
                    // Choose products that either match the select category, or the subcategories that are parented to the selected category
                    filteredProducts = filteredProducts.FindAll(product =>
                    {
                        if (string.IsNullOrEmpty(product.productCategoryId))
                        {
                            return false; // Skip products without a category
                        }

                        // If the product's category matches the selected category, include it
                        if (product.productCategoryId == selectedCategory.id)
                        {
                            return true;
                        }

                        // Check if the product's category has a parent
                        var category = ProductData.GetProductCategoryById(product.productCategoryId);

                        return category != null &&
                               !string.IsNullOrEmpty(category.parentProductCategoryId) &&
                               category.parentProductCategoryId == selectedCategory.id;
                    });
                }
            }

            // Subcategory dropdown exists, and isn't the default "All" value that has index value 0
            if (isSubCategoryfiltering)
            {
                ProductCategoryDropdownOption subcategoryDropdownSelectedOption = (filterSubCategoryDropdown.options[filterSubCategoryDropdown.value] as ProductCategoryDropdownOption);
                ProductCategoryModel selectedSubCategory = null;

                if (subcategoryDropdownSelectedOption != null)
                {
                    selectedSubCategory = subcategoryDropdownSelectedOption.category;
                }

                if (selectedSubCategory != null)
                {
                    filteredProducts = filteredProducts.FindAll(product => !string.IsNullOrEmpty(product.productCategoryId) && product.productCategoryId == selectedSubCategory.id);
                }
            }

            // Catalog dropdown exists, and isn't the default "All" value that has index value 0
            if (isCatalogFiltering)
            {
                ProductCatalogDropdownOption dropdownSelectedOption = (filterCatalogDropdown.options[filterCatalogDropdown.value] as ProductCatalogDropdownOption);
                ProductCatalogModel selectedCatalog = null;

                if (dropdownSelectedOption != null)
                {
                    selectedCatalog = dropdownSelectedOption.catalog;
                }

                if (selectedCatalog != null)
                {
                    filteredProducts = filteredProducts.FindAll(product => !string.IsNullOrEmpty(product.productCatalogId) && product.productCatalogId == selectedCatalog.id);
                }
            }

            // Toggle is set
            if (isShowingOnlyFavorites)
            {
                filteredProducts = filteredProducts.FindAll(product => {
                    return product.isFavorite;
                });
            }

            // Distinct here covers the no-search path too; the result is always a new list.
            return filteredProducts.Distinct().ToList();
        }

        /// <summary>
        /// Checks the product against all known assignments
        /// </summary>
        /// <param name="product">The product to check</param>
        /// <returns>True if the product is already assigned to the node or product set</returns>
        private bool CheckCurrentAssigned(ProductModel product)
        {
            // check if currently assigned
            var assigned = false;
            // Node assignments take precedence; product set contents are checked only when there
            // are no node assignments, which Start ensures by never keeping both sources.
            if (ProductsAssignments != null)
            {
                foreach (var pa in ProductsAssignments.Values)
                {
                    if (string.IsNullOrEmpty(pa.productId))
                    {
                        continue;
                    }

                    if (product.id == pa.productId)
                    {
                        assigned = true;
                        break;
                    }
                }
            }
            else if (ProductSet != null && ProductSet.productSetContents != null)
            {
                foreach (var spa in ProductSet.productSetContents)
                {
                    if (string.IsNullOrEmpty(spa.productId))
                    {
                        continue;
                    }

                    if (product.id == spa.productId)
                    {
                        assigned = true;
                        break;
                    }
                }
            }
            return assigned;
        }

        private void CreateProduct(ProductModel model, int index)
        {
            ProductItem item = Instantiate(ProductPrefab, Content).GetComponent<ProductItem>();
            // IsFavorite is passed for two separate flags, so favourites mode changes how each
            // item behaves as well as how the popup looks.
            item.Init(model, null, index, IsFavorite, false, false, IsFavorite, ToggleGroup, "", "");
        }

        private void DeleteProducts()
        {
            // Clear out child items
            if (Content.childCount > 0)
            {
                // Destroy is deferred until the end of the frame, so the loop runs backwards and
                // the rebuilt items are added alongside the old children until they are removed.
                for (int i = Content.childCount - 1; i >= 0; i--)
                {
                    Destroy(Content.GetChild(i).gameObject);
                }
            }
        }
        
        private void GetAndProcessProducts()
        {
            DeleteProducts();

            List<ProductModel> currProducts = ProductData.GetAllProducts();

            if (currProducts == null)
            {
                return;
            }

            // Remove products that are currently assigned and/or archived
            for (int i = currProducts.Count - 1; i >= 0; i--)
            {
                ProductModel currProduct = currProducts[i];
                // Assigned products are removed whatever their archive state; archived ones are
                // removed even when not assigned.
                if (CheckCurrentAssigned(currProduct))
                {
                    currProducts.Remove(currProduct);
                }
                else if (currProduct.isArchived)
                {
                    currProducts.Remove(currProduct);
                }
            }

            FilterAndCreateProducts(currProducts);
        }

        /// <summary>
        /// Clearing the selection first matters because the list items are destroyed and rebuilt,
        /// which would otherwise leave ProductAssigned pointing at a product no longer shown.
        /// </summary>
        public void ReloadProductsList()
        {
            // The cast picks the ProductModel overload instead of the event-handler overload.
            ProductAddToNode((ProductModel)null, false);
            GetAndProcessProducts();
        }

        /// <summary>
        /// Event handler for "ProductAddToNode"; param 0 is the product and param 1 is whether it
        /// was selected.
        /// </summary>
        private void ProductAddToNode(string filter, object[] p)
        {
            ProductModel product = eventManager.ParseParam<ProductModel>(p, 0);
            bool isSelected = eventManager.ParseParam<bool>(p, 1);
            ProductAddToNode(product, isSelected);
        }

        /// <summary>
        /// Every selection change resets the quantity to 1 and starts a fresh assignment, so
        /// quantity and notes never carry over to another product.
        /// </summary>
        private void ProductAddToNode(ProductModel product, bool isSelected)
        {
            // Reset Qty value for each product
            if (InputQty != null)
            {
                InputQty.text = "1";
            }
            // Toggle InputOverlay
            if (InputOverlay != null)
            {
                InputOverlay.SetActive(!isSelected);
            }
            // Toggle AddButton
            if (ButtonAddProduct != null)
            {
                ButtonAddProduct.interactable = isSelected;
            }

            if (isSelected)
            {
                // When isSelected is true, product must not be null.
                SelectedProductTextField.text = product.description;
                SelectedProductTextField.color = Color.black;
                SelectedProductTextField.fontStyle = FontStyles.Normal;

                ProductAssigned = new TruncatedProductAssignment()
                {
                    productId = product.id,
                    quantity = 1,
                    notes = ""
                };
            }
            else
            {
                ProductAssigned = null;
                SelectedProductTextField.text = "Please select a product";
                SelectedProductTextField.color = Color.gray;
                SelectedProductTextField.fontStyle = FontStyles.Italic;
            }
        }

        // For triggering a refresh/clear when the user is only able to select on the scroll rect items.
        // Since the toggle itself is not removed then the user never deselects directly on it.
        public void OnScrollViewButton()
        {
            eventManager.SendMessage("ProductAddToNode", new object[] { null, false });
        }

        /// <summary>
        /// Text that does not parse leaves the previous quantity in place and writes it back to the
        /// field. Zero and negative values do parse and are kept, unlike OnQtySubtract, which stops
        /// at 1.
        /// </summary>
        public void OnQtyChange(TMP_InputField input)
        {
            if (ProductAssigned != null)
            {
                int prevQuantity = ProductAssigned.quantity;
                if (!string.IsNullOrEmpty(input.text) && int.TryParse(input.text, out int quantity))
                {
                    ProductAssigned.quantity = quantity;
                }
                else
                {
                    ProductAssigned.quantity = prevQuantity;
                }

                InputQty.text = ProductAssigned.quantity.ToString();
            }
            else
            {
                InputQty.text = "1";
            }
        }

        public void OnQtyAdd()
        {
            if (ProductAssigned != null)
            {
                ProductAssigned.quantity++;
                InputQty.text = ProductAssigned.quantity.ToString();
            }
        }

        public void OnQtySubtract()
        {
            if (ProductAssigned != null)
            {
                // Quantity never goes below 1 here; for example 2 becomes 1, and 1 stays at 1.
                ProductAssigned.quantity = ProductAssigned.quantity - 1 > 1 ? ProductAssigned.quantity - 1 : 1;
                InputQty.text = ProductAssigned.quantity.ToString();
            }
        }

        public void OnNotesChanged(TMP_InputField input)
        {
            if (ProductAssigned != null)
            {
                ProductAssigned.notes = input.text;
            }
        }

        public void OnAddProduct()
        {
            if (ProductAssigned == null)
            {
                return;
            }

            // The popup stays open if the node assignment fails, so the user can retry.
            if (NodeController != null)
            {
                if (ProductService.CreateProductAssignment(NodeController, ProductAssigned))
                {
                    eventManager.SendMessage("ProductAssignmentsUpdated", new object[0]);
                    OnClose();

                    PopupManager.PropertiesEnabled = true;
                }
            }

            if (ProductSet!= null)
            {
                if (ProductSet.productSetContents == null)
                {
                    ProductSet.productSetContents = new List<ProductSetContentsModel>();
                }

                // If it exists, show a warning as this still uses the same UI for AssignProduct
                if (ProductSet.productSetContents.Find(p => p.productId == ProductAssigned.productId) != null)
                {
                    Debug.LogWarning("Trying to add a product that is already part of the given product set");
                    OnClose();
                    return;
                }

                // Update the Product Set
                ProductSet.productSetContents.Add(new ProductSetContentsModel() { productId = ProductAssigned.productId, quantity= ProductAssigned.quantity });
                eventManager.SendMessage("ProductAddedToSet", new object[] { ProductSet });

                // Patch the Product Set if it already exists
                if (!string.IsNullOrEmpty(ProductSet.id))
                {
                    eventManager.SendMessage("PatchProductSet", new object[] { ProductSet });
                }

                OnClose();
                return;
            }
        }

        public void OnClose()
        {
            if (NodeController != null)
                PopupManager.PropertiesEnabled = true;
            eventManager.SendMessage("HidePopup", new object[] { "AssignProduct" });
        }
    }
}
