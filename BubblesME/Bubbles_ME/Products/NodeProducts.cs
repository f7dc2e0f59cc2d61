/*
 * Shows the product and product-set assignments of one selected node, or, when the popup's
 * parameter at index 2 is true, those of every accessible asset on the floor, grouped under
 * per-asset headers and narrowed by two filter dropdowns. Start picks the mode and the target
 * node, then runs either InitNodeAssignments or InitAllAssetAssignments. Each of these loads
 * product data and registers message listeners that rebuild the lists when assignments or product
 * data change. In node mode, ProductAssignments and ProductSetAssignments cache the node's
 * assignments, and product rows expanded from sets are tracked in ProductItemsFromSet so that
 * direct rows and set-derived rows can be rebuilt separately. Row indices and tab counts are
 * arranged so that direct products come first in the products list and set-derived products follow
 * them.
 */
using FendaTo.Framework;
using DraraVel.Eventing;
using RestIntegration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace Bubbles_ME.Products
{
    /// <summary>
    /// Works in two placements: on a UIPopup whose parameters name the node, or inside a properties
    /// panel (assetProperties assigned) that supplies the node through UpdateProductNode.
    /// </summary>
    public class NodeProducts : MyMonoBehaviour
    {
	    /// <summary>
	    /// When assigned in the inspector, Start takes the UIPopup and the node from this panel
	    /// instead of from popup parameters, and all-assets mode stays off.
	    /// </summary>
	    [SerializeField] Properties.Properties assetProperties = null;
        /// <summary>
        /// Chooses the assignment source: true reads assignments through ProductService's
        /// old-assignment calls and registers the migration listener; false reads them from the
        /// controller through ProductService.GetAll...Assignments. The flag is also passed on to
        /// each row's Init calls.
        /// </summary>
        [SerializeField] bool useOldAssignments = false;
		UIPopup UIPopup;
        //Asset info
        [SerializeField] TextMeshProUGUI ObjectType = null;
        [SerializeField] TextMeshProUGUI ObjectName = null;
        BaseNodeController NodeController = null;
        /// <summary>
        /// Returns null when the controller, its sync component or its node is missing, so callers
        /// need only one null check.
        /// </summary>
        NodeModel Node { get => NodeController == null || NodeController.NodeSyncComponent == null || NodeController.NodeSyncComponent.Node == null ? null : NodeController.NodeSyncComponent.Node; }

        //Product Catalog
        [SerializeField] TextMeshProUGUI EmptyProductCatalog = null;
        [SerializeField] GameObject ProductItemPrefab = null;
        [SerializeField] RectTransform ProductContent = null;
        [SerializeField] TextMeshProUGUI ProductsTabTitle = null;
        /// <summary>
        /// True in all-assets mode. It clears NodeController and makes the Create methods skip
        /// per-node fetches, because InitAllAssetAssignments loads every product and set up front.
        /// </summary>
        bool ShowAllAssignmentsOnFloor = false;
        /// <summary>
        /// Keyed by product id. In node mode it holds the node's direct assignments. In all-assets
        /// mode it is overwritten for each asset in turn, so after a rebuild it holds the last
        /// asset's assignments.
        /// </summary>
        Dictionary<string, TruncatedProductAssignment> ProductAssignments = null;

        //Product Set Catalog
        [SerializeField] TextMeshProUGUI EmptyProductSetCatalog = null;
        [SerializeField] GameObject ProductSetItemPrefab = null;
        [SerializeField] RectTransform ProductSetContent = null;
        [SerializeField] TextMeshProUGUI ProductSetsTabTitle = null;
        /// <summary>
        /// Keyed by product set id and filled the same way as ProductAssignments: per node in node
        /// mode, per asset during a floor rebuild.
        /// </summary>
        Dictionary<string, TruncatedProductSetAssignment> ProductSetAssignments = null;
        /// <summary>
        /// DeleteProductAssignments(false) skips the rows in this list, so a direct-product rebuild
        /// leaves set-derived rows in place. Its Count is added to the Products tab title.
        /// </summary>
        List<GameObject> ProductItemsFromSet = null;
        //Assigned By Objects
        [SerializeField] GameObject AssetHeaderPrefab = null;
        [SerializeField] RectTransform ObjAttributesSubFrame = null;

        //Subframes
        [SerializeField] RectTransform ProductsScrollRect = null;
        [SerializeField] RectTransform ProductSetsScrollRect = null;
        [SerializeField] RectTransform ProductButtons = null;
        [SerializeField] RectTransform ProductSetButtons = null;
        [SerializeField] TMP_Dropdown FilterObjectTypeDropdown = null;
        [SerializeField] TMP_Dropdown FilterShowObjDropdown = null;
        [SerializeField] RectTransform FiltersSubFrame = null;

        /// <summary>
        /// Declared async void, so Unity does not wait for it: the panel can appear before the
        /// first await finishes and the lists are filled.
        /// </summary>
        async void Start()
        {
            if (assetProperties == null)
            {
                UIPopup = gameObject.GetComponent<UIPopup>();
                // Popup parameter 1 is the node controller; parameter 2 is the flag for all-assets
                // mode.
                NodeController = UIPopup.PopupBase.GetPopupParameter<BaseNodeController>(1);
                //when all assignments on the floor are requested, treat it like an all assets list
                ShowAllAssignmentsOnFloor = UIPopup.PopupBase.GetPopupParameter<bool>(2);
                // The node is dropped in all-assets mode, so handlers that check NodeController
                // return early.
                if (ShowAllAssignmentsOnFloor)
                    NodeController = null;
            }
            else
            {
                UIPopup = assetProperties.GetComponent<UIPopup>();
                // The node comes from the panel's selected node or current room;
                // ShowAllAssignmentsOnFloor keeps its default of false.
                UpdateProductNode();
            }


            // In node mode without a node, nothing is loaded and no listener is registered.
            if (NodeController == null && !ShowAllAssignmentsOnFloor)
                return;

            if (ShowAllAssignmentsOnFloor)
                await InitAllAssetAssignments();
            else
                await InitNodeAssignments();
        }
        private async Task InitAllAssetAssignments()
        {
            //Hide AssetProperties elements
            if (ObjAttributesSubFrame != null)
                ObjAttributesSubFrame.gameObject.SetActive(false);
            if (ProductButtons != null)
                ProductButtons.gameObject.SetActive(false);
            if (ProductSetButtons != null)
                ProductSetButtons.gameObject.SetActive(false);

            //Show filter within products list
            if (FiltersSubFrame != null)
                FiltersSubFrame.gameObject.SetActive(true);
            // Gives each scroll area the height freed by the hidden attribute frame and buttons,
            // minus the filter frame now shown. Example: list 400, frame 120, buttons 40, filters
            // 60 gives a new height of 400 + 120 + 40 − 60 = 500.
            if (ProductsScrollRect != null && ObjAttributesSubFrame != null && ProductButtons != null && FiltersSubFrame != null)
                ProductsScrollRect.sizeDelta = new Vector2(ProductsScrollRect.sizeDelta.x, ProductsScrollRect.sizeDelta.y + ObjAttributesSubFrame.sizeDelta.y + ProductButtons.sizeDelta.y - FiltersSubFrame.sizeDelta.y);
            if (ProductSetsScrollRect != null && ObjAttributesSubFrame != null && ProductSetButtons != null && FiltersSubFrame != null)
                ProductSetsScrollRect.sizeDelta = new Vector2(ProductSetsScrollRect.sizeDelta.x, ProductSetsScrollRect.sizeDelta.y + ObjAttributesSubFrame.sizeDelta.y + ProductSetButtons.sizeDelta.y - FiltersSubFrame.sizeDelta.y);
            
            // Emptied so that UpdateDropdowns finds no previous selection and starts at All.
            if (FilterObjectTypeDropdown != null)
                FilterObjectTypeDropdown.options.Clear();
            
            // Loads products, sets, catalogs and categories together, so the per-asset Create
            // calls, which skip fetching in this mode, can find them in ProductData.
            await Task.WhenAll(
                ProductData.UpdateProducts(),
                ProductData.UpdateProductSets(),
                ProductData.UpdateProductCatalogs(),
                ProductData.UpdateProductCategories()
            );
            // A change to either kind of assignment rebuilds the whole floor list.
            aja.AddMessageListener(GetAllProductAssignments, "ProductAssignmentsUpdated");
            aja.AddMessageListener(GetAllProductAssignments, "ProductSetAssignmentsUpdated");
            GetAllProductAssignments();
        }
        private async Task InitNodeAssignments()
        {
            // Categories are loaded before any row is built; products and sets are fetched later,
            // by id, in the Create methods.
            await ProductData.UpdateProductCategories();
            //Hide to the All Assets FilterDropdown
            if (ObjAttributesSubFrame != null)
                ObjAttributesSubFrame.gameObject.SetActive(true);
            if (ProductButtons != null)
                ProductButtons.gameObject.SetActive(true);
            if (ProductSetButtons != null)
                ProductSetButtons.gameObject.SetActive(true);

            if (FiltersSubFrame != null)
                FiltersSubFrame.gameObject.SetActive(false);

            if (ObjectType != null)
                ObjectType.text = Properties.Properties.GetAssetName(NodeController);
            // The name label is filled only when the controller has a node model; the type label
            // uses Properties.GetAssetName on the controller itself.
            if (ObjectName != null && NodeController.NodeSyncComponent != null && NodeController.NodeSyncComponent.Node != null)
                ObjectName.text = NodeController.NodeSyncComponent.Node.capiName;

            // Lets an embedded panel follow a newly selected node; see UpdateProductNode(string,
            // object[]).
            aja.AddMessageListener(UpdateProductNode, "ProductUpdateNode");
            // Created before the first rebuild, because UpdateAllProductAssignments reads its
            // Count and DeleteProductAssignments checks rows against it.
            ProductItemsFromSet = new List<GameObject>();
            aja.AddMessageListener(UpdateAllProductAssignments, "ProductsUpdated");
            // This load and the set load below run as separate async void calls and may finish in
            // either order. The set rebuild bases its product indices on ProductAssignments.Count
            // at the time it runs.
            GetAllNodeProductAssignments();
            aja.AddMessageListener(UpdateAllProductSetAssignments, "ProductSetsUpdated");
            // ProductsUpdated also rebuilds the sets, because set rows expand into product rows.
            aja.AddMessageListener(UpdateAllProductSetAssignments, "ProductsUpdated");
            GetAllNodeProductSetAssignments();

            // Assignment messages re-read the assignments from ProductService before rebuilding.
            // The data messages above rebuild only from the cached dictionaries.
            aja.AddMessageListener(GetAllNodeProductAssignments, "ProductAssignmentsUpdated");
            aja.AddMessageListener(GetAllNodeProductSetAssignments, "ProductSetAssignmentsUpdated");

            // OnMigrateAssignments names this message as the reply of its confirmation popup.
            if (useOldAssignments)
                aja.AddMessageListener(OnMigrateThisNodeAssignments, "MigrateThisNodeAssignments");
        }

        /// <summary>
        /// Rebuilds the type filter from the asset types found among the given assets and keeps the
        /// previous selection if that type is still present. Option 0 is always All. Example: if
        /// type B was selected and ends up at position 2 after the rebuild, the value becomes 2. If
        /// B no longer appears, the value falls back to 0.
        /// </summary>
        private void UpdateDropdowns(List<BaseNodeController> assets)
        {
            if (FilterObjectTypeDropdown == null || FilterShowObjDropdown == null)
                return;
            AssetTypeModel currAssetType = null;
            if (FilterObjectTypeDropdown.options.Count > 0)
                currAssetType = ((AssetTypeDropdownOption)FilterObjectTypeDropdown.options[FilterObjectTypeDropdown.value]).AssetType;

            Dictionary<string, AssetTypeDropdownOption> assetTypes = new Dictionary<string, AssetTypeDropdownOption>();
            foreach (BaseNodeController asset in assets)
            {
                if (asset == null || asset.NodeSyncComponent == null || asset.NodeSyncComponent.Node == null)
                    continue;
                string assetTypeId = asset.NodeSyncComponent.Node.AssetTypeId;
                // Assets with no type id, or with an id missing from UserData.AssetTypes, add no
                // option; a repeated id adds only one option.
                if (string.IsNullOrEmpty(assetTypeId) || !UserData.AssetTypes.ContainsKey(assetTypeId))
                    continue;
                AssetTypeModel assetType = UserData.AssetTypes[assetTypeId];
                if (!assetTypes.ContainsKey(assetTypeId))
                    assetTypes.Add(assetTypeId, new AssetTypeDropdownOption(assetType));
            }

            FilterObjectTypeDropdown.options.Clear();
            FilterObjectTypeDropdown.options.Add(new AssetTypeDropdownOption("All"));
            FilterObjectTypeDropdown.options.AddRange(assetTypes.Values);
            // Listeners are removed before the value is set and added back afterwards.
            // GetAllProductAssignments calls this method, so a value-change callback here would
            // start the rebuild again.
            FilterObjectTypeDropdown.onValueChanged.RemoveAllListeners();
            int value = 0;
            if (currAssetType != null && FilterObjectTypeDropdown.options != null)
            {
                value = FilterObjectTypeDropdown.options.FindIndex(delegate (TMP_Dropdown.OptionData option)
                {
                    AssetTypeDropdownOption assetTypeOption = option as AssetTypeDropdownOption;
                    return assetTypeOption != null && assetTypeOption.AssetType != null && assetTypeOption.AssetType.id == currAssetType.id;
                });
                // FindIndex gives −1 when nothing matches, and the All option has no AssetType, so
                // any result below 1 maps to All.
                value = value < 1 ? 0 : value;
            }
            FilterObjectTypeDropdown.value = value;
            FilterObjectTypeDropdown.RefreshShownValue();
            // Any change of type reruns the full floor rebuild, which in turn refreshes these
            // options.
            FilterObjectTypeDropdown.onValueChanged.AddListener(delegate (int _) { GetAllProductAssignments(); });
        }

        /// <summary>
        /// Uses the panel's selected node first, then its current room; with neither,
        /// NodeController becomes null. Needs assetProperties to be set.
        /// </summary>
        void UpdateProductNode()
        {
            if (assetProperties.Node != null)
                NodeController = assetProperties.Node;
            else if (assetProperties.CurrentRoomController != null)
                NodeController = assetProperties.CurrentRoomController;
            else
                NodeController = null;
        }
        /// <summary>
        /// Handler for ProductUpdateNode; it does nothing while the panel is inactive in the
        /// hierarchy.
        /// </summary>
        void UpdateProductNode(string filter, object[] p)
        {
            if (!gameObject.activeInHierarchy)
                return;

            //No reason to re-pull data from the asset that we're already updating assignments for.
            if (Node != null && assetProperties != null && assetProperties.Node != null && assetProperties.Node.NodeSyncComponent != null && assetProperties.Node.NodeSyncComponent.Node != null &&  assetProperties.Node.NodeSyncComponent.Node.id == Node.id)            
                return;

            if (assetProperties != null)
                UpdateProductNode();
            
            // Both lists are re-read for the node now selected; each call returns early if
            // NodeController is null.
            GetAllNodeProductAssignments();
            GetAllNodeProductSetAssignments();
        }

        /// <summary>
        /// Clearing the node makes the node-based handlers return while the panel is hidden. The
        /// rebuild methods set the content lists active again.
        /// </summary>
        void OnDisable()
        {
            NodeController = null;
            ProductContent.gameObject.SetActive(false);
            ProductSetContent.gameObject.SetActive(false);
        }

        /// <summary>
        /// Applies the type filter and then the assignment filter; a value of 0 on either dropdown
        /// means no filtering by it. The result has duplicates removed.
        /// </summary>
        List<BaseNodeController> filterAssets(List<BaseNodeController> assetControllers)
        {
            List<BaseNodeController> filteredAssets = assetControllers;

            bool filterByObjectType = FilterObjectTypeDropdown != null && FilterObjectTypeDropdown.value != 0;
            bool filterByShowObj = FilterShowObjDropdown != null && FilterShowObjDropdown.value != 0;

            if (filterByObjectType)
            {
                //filter by asset type dropdown
                AssetTypeDropdownOption assetTypeOption = FilterObjectTypeDropdown.options[FilterObjectTypeDropdown.value] as AssetTypeDropdownOption;
                AssetTypeModel assetType = null;
                if (assetTypeOption != null)
                    assetType = assetTypeOption.AssetType;
                if (assetType != null)
                    filteredAssets = filteredAssets.FindAll(delegate (BaseNodeController asset) { return asset != null && asset.NodeSyncComponent != null && asset.NodeSyncComponent.Node != null ? asset.NodeSyncComponent.Node.assetTypeId == assetType.id : false; });
            }

            if (filterByShowObj)
            {
                //filter by assignment type dropdown
                switch (FilterShowObjDropdown.value)
                {
                    // Keeps assets that have at least one product or product-set assignment. An
                    // empty attributesString counts as no assignments, and ProductService is not
                    // queried for it.
                    case 1:
                        //assets with assignments
                        filteredAssets = filteredAssets.FindAll(delegate (BaseNodeController asset) 
                        {
                            if (asset == null || asset.NodeSyncComponent == null || asset.NodeSyncComponent.Node == null)
                                return false;
                            if (String.IsNullOrEmpty(asset.NodeSyncComponent.Node.attributesString))
                                return false;
                            Dictionary<string, TruncatedProductAssignment> productAssignments = ProductService.GetAllProductAssignments(asset);
                            bool hasAssignments = productAssignments != null && productAssignments.Count > 0;
                            if (hasAssignments)
                                return true;
                            Dictionary<string, TruncatedProductSetAssignment> productSetAssignments = ProductService.GetAllProductSetAssignments(asset);
                            hasAssignments = hasAssignments || productSetAssignments != null && productSetAssignments.Count > 0;
                            return hasAssignments;
                        });
                        break;
                    // Keeps assets with neither kind of assignment. Assets with an empty
                    // attributesString are rejected here as well, so they appear only while this
                    // filter is at 0.
                    case 2:
                        //assets without assignments
                        filteredAssets = filteredAssets.FindAll(delegate (BaseNodeController asset)
                        {
                            if (asset == null || asset.NodeSyncComponent == null || asset.NodeSyncComponent.Node == null)
                                return false;
                            if (String.IsNullOrEmpty(asset.NodeSyncComponent.Node.attributesString))
                                return false;
                            Dictionary<string, TruncatedProductAssignment> productAssignments = ProductService.GetAllProductAssignments(asset);
                            bool hasAssignments = productAssignments != null && productAssignments.Count > 0;
                            if (hasAssignments)
                                return false;
                            Dictionary<string, TruncatedProductSetAssignment> productSetAssignments = ProductService.GetAllProductSetAssignments(asset);
                            hasAssignments = hasAssignments || productSetAssignments != null && productSetAssignments.Count > 0;
                            return !hasAssignments;
                        });
                        break;
                    default:
                        break;
                }
            }
            return filteredAssets.Distinct().ToList();
        }

        /// <summary>
        /// Builds set rows at consecutive indices from startingSetIdx, and for each set's contents
        /// builds product rows from startingProductIdx. Each product quantity is the content
        /// quantity times the assigned set quantity. Example: a set assigned 2 times that holds 3
        /// of a product gives that product row 6.
        /// </summary>
        async Task CreateProductSetAssignments(List<TruncatedProductSetAssignment> productSetAssignments, int startingProductIdx = 0, int startingSetIdx = 0)
        {
            if (productSetAssignments == null || productSetAssignments.Count == 0)
                return;

            // In node mode the sets are fetched by the ids in ProductSetAssignments; in all-assets
            // mode they were already loaded at init.
            if (!ShowAllAssignmentsOnFloor)
            {
                await Task.WhenAll(
                    ProductData.UpdateProductSetsByIds(ProductSetAssignments.Keys.ToList())
                );
            }
            int index = startingSetIdx, productIndex = startingProductIdx;
            //Create all the sets first, then nest the products into the set, in case the set comes back from the server before the product does.
            List<string> neededProductIds = new List<string>();
            foreach (TruncatedProductSetAssignment productSet in productSetAssignments)
            {
                if (productSet == null)
                    continue;
                ProductSetModel setData = ProductData.GetProductSetById(productSet.productSetId);
                if (setData == null || setData.productSetContents == null)
                    continue;
                foreach (ProductSetContentsModel productSetContent in setData.productSetContents)
                {
                    // Products that are direct assignments are left out, because
                    // CreateProductAssignments already requests them.
                    if ((ProductAssignments == null || !ProductAssignments.ContainsKey(productSetContent.productId)) && !neededProductIds.Contains(productSetContent.productId))
                        neededProductIds.Add(productSetContent.productId);
                }
            }
            if (neededProductIds.Count > 0 && !ShowAllAssignmentsOnFloor)
            {
                await Task.WhenAll(
                    ProductData.UpdateProductsByIds(neededProductIds),
                    ProductData.UpdateProductCatalogs()
                );
            }

            foreach (TruncatedProductSetAssignment productSet in productSetAssignments)
            {
                if (productSet == null)
                    continue;
                ProductSetModel setData = ProductData.GetProductSetById(productSet.productSetId);
                if (setData != null)
                {
                    // The set row is created even when the set has no contents. The set index
                    // advances only for sets found in ProductData.
                    CreateProductSet(productSet, setData, index++);
                    if (setData.productSetContents == null)
                        continue;
                    foreach (ProductSetContentsModel productSetContent in setData.productSetContents)
                    {
                        if (productSetContent == null)
                            continue;
                        ProductModel productModel = ProductData.GetProductById(productSetContent.productId);
                        if (productModel != null)
                        {
                            // The product index advances only for products found in ProductData.
                            CreateProductFromSet(setData.name, productModel,productSetContent.quantity * productSet.quantity, productIndex, setData.isArchived);
                            productIndex++;
                        }

                    }
                }
            }
        }
        /// <summary>
        /// Hides the empty-state label, creates the row under ProductSetContent and moves it to
        /// position index among its siblings. The counter key is built from the set id.
        /// </summary>
        void CreateProductSet(TruncatedProductSetAssignment productSetAssignment, ProductSetModel productSet, int index)
        {
            if (productSet == null || productSetAssignment == null)
                return;

            if(EmptyProductSetCatalog != null)
                EmptyProductSetCatalog.gameObject.SetActive(false);

            GameObject pc = Instantiate(ProductSetItemPrefab, ProductSetContent);
            pc.GetComponent<ProductSetItem>().Init(productSet, NodeController, index, useOldAssignments);
            pc.transform.SetSiblingIndex(index);
            pc.GetComponent<QtyCounter>().Init($"Assignment_{productSet.id}", productSetAssignment.quantity, productSet.isArchived, useOldAssignments);
        }
        /// <summary>
        /// Destroy is deferred to the end of the frame, so the removed rows still count as children
        /// of ProductSetContent until then.
        /// </summary>
        void DeleteProductSetAssignments()
        {
            if (ProductSetContent != null && ProductSetContent.childCount > 0)
            {
                for (int i = ProductSetContent.childCount - 1; i >= 0; i--)
                {
                    Destroy(ProductSetContent.GetChild(i).gameObject);
                }
            }
        }

        /// <summary>
        /// Clears the set rows and set-derived product rows, then recreates them with product
        /// indices that start after the direct rows. Example: with 4 direct assignments, the
        /// set-derived rows get 4, 5 and so on. Afterwards it rebuilds the layout and updates both
        /// tab titles.
        /// </summary>
        async void UpdateAllProductSetAssignments(string filter = "", object[] p = null)
        {
            DeleteProductSetAssignments();
            DeleteProductAssignmentsFromSet();
            int startingProductIdx = ProductAssignments != null ? ProductAssignments.Count : 0;
            await CreateProductSetAssignments(ProductSetAssignments.Values.ToList(), startingProductIdx);

            if (ProductContent != null)
                LayoutRebuilder.ForceRebuildLayoutImmediate(ProductContent);
            if (ProductSetContent != null)
            {
                ProductSetContent.gameObject.SetActive(true);
                LayoutRebuilder.ForceRebuildLayoutImmediate(ProductSetContent);
            }
            if (ProductSetsTabTitle != null)
                ProductSetsTabTitle.text = $"Product Sets ({ProductSetAssignments.Count})";
            if (ProductsTabTitle != null)
                ProductsTabTitle.text = $"Products ({(ProductAssignments != null ? ProductAssignments.Count : 0) + ProductItemsFromSet.Count})";
        }

        /// <summary>
        /// Loads the node's set assignments into ProductSetAssignments and rebuilds the set rows.
        /// In old mode the list becomes a dictionary keyed by set id: when an id repeats, the first
        /// entry wins, and a null list gives an empty dictionary.
        /// </summary>
        async void GetAllNodeProductSetAssignments(string filter = "", object[] p = null)
        {
            if (NodeController == null)
                return;
            if (useOldAssignments)
            {
                List<ProductSetAssignmentModel> oldSetAssignments = await ProductService.GetAllOldProductSetAssignments(Node);
                ProductSetAssignments = new Dictionary<string, TruncatedProductSetAssignment>();
                if (oldSetAssignments != null)
                {
                    foreach (ProductSetAssignmentModel productSetAssignment in oldSetAssignments)
                    {
                        if (!ProductSetAssignments.ContainsKey(productSetAssignment.productSetId))
                        {
                            TruncatedProductSetAssignment newSetAssignment = new TruncatedProductSetAssignment()
                            {
                                productSetId = productSetAssignment.productSetId,
                                quantity = productSetAssignment.quantity
                            };
                            ProductSetAssignments.Add(productSetAssignment.productSetId, newSetAssignment);
                        }
                    }
                }
            }
            else
            {
                ProductSetAssignments = ProductService.GetAllProductSetAssignments(NodeController);
            }
            UpdateAllProductSetAssignments();
        }
        /// <summary>
        /// In node mode, fetches the products and catalogs first, then creates one row per
        /// assignment at consecutive indices from startingIdx. An assignment whose product is not
        /// in ProductData gets no row but still uses up an index.
        /// </summary>
        async Task CreateProductAssignments(List<TruncatedProductAssignment> productAssignments, int startingIdx = 0)
        {
            if (productAssignments == null || productAssignments.Count == 0)
                return;

            if (!ShowAllAssignmentsOnFloor)
            {
                // The ids come from the ProductAssignments field; in node mode the caller passes
                // that same dictionary's values.
                await Task.WhenAll(
                    ProductData.UpdateProductsByIds(ProductAssignments.Keys.ToList()),
                    ProductData.UpdateProductCatalogs()
                );
            }

            int index = startingIdx;
            foreach (TruncatedProductAssignment productAssignment in productAssignments)
            {
                CreateProduct(productAssignment, index++);
            }
        }

        /// <summary>
        /// Creates a row for a product that is part of a set, labelled with the set name, and
        /// records it in ProductItemsFromSet. Its sibling position is not set, so it is added after
        /// the existing children.
        /// </summary>
        void CreateProductFromSet(string productSetName, ProductModel productModel, int productQty, int index, bool isSetArchived)
        {
            if (productModel == null)
                return;

            if (EmptyProductCatalog != null)
                EmptyProductCatalog.gameObject.SetActive(false);

            GameObject pc = Instantiate(ProductItemPrefab, ProductContent);
            pc.GetComponent<ProductItem>().Init(productModel, NodeController, index, true, true, isSetArchived, false, null, productSetName);
            pc.GetComponent<QtyCounter>().Init($"Assignment_{productModel.id}", productQty, productModel.isArchived, true);
            ProductItemsFromSet.Add(pc);
        }
        /// <summary>
        /// Destroys only the tracked set-derived rows and starts a new, empty list.
        /// </summary>
        void DeleteProductAssignmentsFromSet()
        {
            if (ProductItemsFromSet != null)
                foreach (GameObject productItem in ProductItemsFromSet)
                    Destroy(productItem);

            ProductItemsFromSet = new List<GameObject>();
        }

        /// <summary>
        /// An assignment whose product id is not in ProductData gets no row. Rows made here are
        /// labelled User Added and their counter is keyed by product id.
        /// </summary>
        void CreateProduct(TruncatedProductAssignment productAssignment, int index)
        {
            if (productAssignment == null)
                return;
            ProductModel productModel = ProductData.GetProductById(productAssignment.productId);
            if (productModel == null)
                return;

            if (EmptyProductCatalog != null)
                EmptyProductCatalog.gameObject.SetActive(false);

            GameObject pc = Instantiate(ProductItemPrefab, ProductContent);
            pc.GetComponent<ProductItem>().Init(productModel, NodeController, index, useOldAssignments, false, false, false, null, "User Added");
            pc.GetComponent<QtyCounter>().Init($"Assignment_{productModel.id}", productAssignment.quantity, productModel.isArchived, useOldAssignments);
        }
        /// <summary>
        /// With clearAll, every child of ProductContent is removed, headers included. Otherwise
        /// rows listed in ProductItemsFromSet are kept.
        /// </summary>
        void DeleteProductAssignments(bool clearAll = false)
        {
            if (ProductContent != null && ProductContent.childCount > 0)
            {
                for (int i = ProductContent.childCount - 1; i >= 0; i--)
                {
                    GameObject child = ProductContent.GetChild(i).gameObject;
                    if (clearAll || !ProductItemsFromSet.Contains(child))
                        Destroy(child);
                }
            }
        }
        /// <summary>
        /// Loads the node's direct assignments into ProductAssignments and rebuilds them. In old
        /// mode, quantity and notes are copied into a dictionary keyed by product id: the first
        /// entry wins for a repeated id, and a null list gives an empty dictionary.
        /// </summary>
        async void GetAllNodeProductAssignments(string filter = "", object[] p = null)
        {
            if (NodeController == null)
                return;
            if (useOldAssignments)
            {
                List<ProductAssignmentModel> oldAssignments = await ProductService.GetAllOldProductAssignments(Node);
                ProductAssignments = new Dictionary<string, TruncatedProductAssignment>();
                if(oldAssignments != null)
                {
                    foreach (ProductAssignmentModel productAssignment in oldAssignments)
                    {
                        if (!ProductAssignments.ContainsKey(productAssignment.productId))
                        {
                            TruncatedProductAssignment newAssignment = new TruncatedProductAssignment()
                            {
                                productId = productAssignment.productId,
                                quantity = productAssignment.quantity,
                                notes = productAssignment.notes
                            };
                            ProductAssignments.Add(productAssignment.productId, newAssignment);
                        }
                    }
                }
            }
            else 
            {
                ProductAssignments = ProductService.GetAllProductAssignments(NodeController);
            }
            UpdateAllProductAssignments();
        }

        /// <summary>
        /// Recreates the direct rows starting at index 0. Set-derived rows are kept, and the title
        /// adds their count.
        /// </summary>
        async void UpdateAllProductAssignments(string filter = "", object[] p = null)
        {
            DeleteProductAssignments();
            await CreateProductAssignments(ProductAssignments.Values.ToList());

            if (ProductContent != null)
            {
                ProductContent.gameObject.SetActive(true);
                LayoutRebuilder.ForceRebuildLayoutImmediate(ProductContent);
            }
            if (ProductsTabTitle != null)
                ProductsTabTitle.text = $"Products ({ProductAssignments.Count + ProductItemsFromSet.Count})";
        }

        /// <summary>
        /// Public entry point for rebuilding the floor-wide lists.
        /// </summary>
        public void UpdateAssignments()
        {
            GetAllProductAssignments();
        }
        /// <summary>
        /// Rebuilds the floor-wide lists. It takes every base node that is an asset with accessible
        /// properties, applies the filters and refreshes the type dropdown. Then, for each asset
        /// kept, it adds headers and the asset's product and set rows. pIdx and pSetIdx are running
        /// row indices across all assets, advanced by each header and each row.
        /// </summary>
        async void GetAllProductAssignments(string filter = "", object[] p = null)
        {
            //this also clears the assets detail list
            DeleteProductAssignments(true);
            DeleteProductSetAssignments();
            ProductItemsFromSet = new List<GameObject>();
            int totalProductAssignmentCount = 0, totalProductSetAssignmentCount = 0, pIdx = 0, pSetIdx = 0;

            List<BaseNodeController> assetControllers = BaseNodeController.GetBaseNodes<BaseNodeController>();
            assetControllers = assetControllers.FindAll(delegate (BaseNodeController asset)
            {
                return asset.NodeSyncComponent != null && asset.NodeSyncComponent.Node != null
                                ? (asset.NodeSyncComponent.Node.Type == NodeType.Asset
                                    ? asset.PropertiesAccessable
                                    : false)
                                : false;
            });
            // The dropdown options are built from all accessible assets, not only the filtered
            // ones, so every type stays selectable while a filter is active.
            List<BaseNodeController> filteredAssetControllers = filterAssets(assetControllers);

            UpdateDropdowns(assetControllers);
            // The empty-state labels show only when no asset passes the filters.
            bool assetsExist = filteredAssetControllers != null && filteredAssetControllers.Count > 0;
            if (EmptyProductSetCatalog != null)
            {
                EmptyProductSetCatalog.gameObject.SetActive(!assetsExist);
                EmptyProductSetCatalog.text = "No assignments";
            }
            if (EmptyProductCatalog != null)
            {
                EmptyProductCatalog.gameObject.SetActive(!assetsExist);
                EmptyProductCatalog.text = "No assignments";
            }

            if (assetsExist)
            {
                foreach (BaseNodeController asset in filteredAssetControllers)
                {
                    // The field is replaced for each asset, and the Create methods read it.
                    ProductAssignments = ProductService.GetAllProductAssignments(asset);
                    // With show-all or the no-assignments filter, each asset gets a header in both
                    // lists. With the with-assignments filter, headers are added only where the
                    // asset has rows.
                    if (FilterShowObjDropdown.value == 0 || FilterShowObjDropdown.value == 2)
                    {
                        //show everything, or no-assignments only
                        ProductAssetHeaderItem productUIHeaderItem = Instantiate(AssetHeaderPrefab, ProductContent).GetComponent<ProductAssetHeaderItem>();
                        productUIHeaderItem.Init(asset, pIdx++);
                        ProductAssetHeaderItem productSetUIHeaderItem = Instantiate(AssetHeaderPrefab, ProductSetContent).GetComponent<ProductAssetHeaderItem>();
                        productSetUIHeaderItem.Init(asset, pSetIdx++);
                    }
                    if (ProductAssignments != null && ProductAssignments.Count > 0)
                    {
                        if (FilterShowObjDropdown.value == 1)
                        {
                            //show with assignments only
                            ProductAssetHeaderItem productUIHeaderItem = Instantiate(AssetHeaderPrefab, ProductContent).GetComponent<ProductAssetHeaderItem>();
                            productUIHeaderItem.Init(asset, pIdx++);
                        }
                        await CreateProductAssignments(ProductAssignments.Values.ToList(), pIdx);
                        totalProductAssignmentCount += ProductAssignments.Count;
                        pIdx += ProductAssignments.Count;
                    }
                    ProductSetAssignments = ProductService.GetAllProductSetAssignments(asset);
                    if (ProductSetAssignments != null && ProductSetAssignments.Count > 0)
                    {
                        // Cleared for each asset, so the count after the call covers only this
                        // asset's set-derived rows; those rows stay in the hierarchy.
                        ProductItemsFromSet.Clear();
                        if (FilterShowObjDropdown.value == 1)
                        {
                            //show with assignments only
                            ProductAssetHeaderItem productSetUIHeaderItem = Instantiate(AssetHeaderPrefab, ProductSetContent).GetComponent<ProductAssetHeaderItem>();
                            productSetUIHeaderItem.Init(asset, pSetIdx++);
                        }
                        // This asset's set-derived products start after its direct rows and
                        // headers.
                        await CreateProductSetAssignments(ProductSetAssignments.Values.ToList(), pIdx, pSetIdx);
                        // Adds a products-list header for an asset whose product rows all come
                        // from sets, since the direct-assignment check above did not add one.
                        if (FilterShowObjDropdown.value == 1 && (ProductAssignments == null || ProductAssignments.Count == 0) && ProductItemsFromSet.Count > 0)
                        {
                            ProductAssetHeaderItem productUIHeaderItem = Instantiate(AssetHeaderPrefab, ProductContent).GetComponent<ProductAssetHeaderItem>();
                            productUIHeaderItem.Init(asset, pIdx++);
                        }
                        totalProductAssignmentCount += ProductItemsFromSet.Count;
                        totalProductSetAssignmentCount += ProductSetAssignments.Count;
                        pIdx += ProductItemsFromSet.Count;
                        pSetIdx += ProductSetAssignments.Count;
                    }
                }
                if (ProductContent != null)
                {
                    ProductContent.gameObject.SetActive(true);
                    LayoutRebuilder.ForceRebuildLayoutImmediate(ProductContent);
                }
                if (ProductSetContent != null)
                {
                    ProductSetContent.gameObject.SetActive(true);
                    LayoutRebuilder.ForceRebuildLayoutImmediate(ProductSetContent);
                }
            }
            if (ProductsTabTitle != null)
                ProductsTabTitle.text = $"Products ({totalProductAssignmentCount})";
            if (ProductSetsTabTitle != null)
                ProductSetsTabTitle.text = $"Product Sets ({totalProductSetAssignmentCount})";
        }

        /// <summary>
        /// Requests the AssignProductSet popup for the current node through a ShowPopup message;
        /// Node must be non-null when this is called.
        /// </summary>
        public void OnAddProductSet()
        {
            RoleData.GetNodeTypeIdByName(Node.Type.ToString());
            aja.SendMessage("ShowPopup", "DoNotForceDeselect", new object[] { "AssignProductSet", NodeController });
        }
        /// <summary>
        /// Same as OnAddProductSet, but for the AssignProduct popup, with an extra null parameter.
        /// </summary>
        public void OnAddProduct()
        {
            RoleData.GetNodeTypeIdByName(Node.Type.ToString());
            aja.SendMessage("ShowPopup", "DoNotForceDeselect", new object[] { "AssignProduct", NodeController, null });
        }

        /// <summary>
        /// Shows a confirmation with the current counts; the reply comes back as
        /// MigrateThisNodeAssignments. Both dictionaries must already be loaded.
        /// </summary>
        public void OnMigrateAssignments()
        {
            string title = "Migrate All Assignments";
            string message = $"Please confirm that you want to migrate {ProductAssignments.Count} product and {ProductSetAssignments.Count} product set assignments to the new system.";
            aja.SendMessage("ShowPopup", "DoNotForceDeselect", "", new object[] { "MessageWithOptions", title, message, false, "MigrateThisNodeAssignments" });
        }
        public void OnClose()
        {
            // Resets the static NoMouseZoom flag before closing.
            PopupManager.NoMouseZoom = false;
            UIPopup.CloseMe();
        }
        public void OpenAssignedProductsDetail()
        {
            // The PropertiesSkipExitFrame message is sent immediately, before the popup request
            // for the same node is queued.
            aja.SendMessageImmediate("PropertiesSkipExitFrame");
            aja.SendMessage("ShowPopup", "DoNotForceDeselect", new object[] { "NodeProducts", NodeController });
        }
        public void OpenProductCatalog()
        {
            aja.SendMessageImmediate("PropertiesSkipExitFrame");
            aja.SendMessage("ShowPopup", "DoNotForceDeselect", new object[] { "ProductsListCatalogs", NodeController });
        }

        /// <summary>
        /// Runs only when the first reply parameter is true. Products are migrated before sets,
        /// then both update messages trigger the listeners that re-read the node's assignments.
        /// </summary>
        async void OnMigrateThisNodeAssignments(string filter, object[] p)
        {
            if (!aja.ParseParam<bool>(p, 0))
                return;
            await ProductService.MigrateProductAssignmentsToAttributeField(NodeController);
            await ProductService.MigrateProductSetAssignmentsToAttributeField(NodeController);
            aja.SendMessage("ProductAssignmentsUpdated");
            aja.SendMessage("ProductSetAssignmentsUpdated");
        }
    }
}
