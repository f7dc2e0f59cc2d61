/*
 * Builds a report of how many units of each product are assigned across all base nodes. It counts
 * both direct product assignments and the contents of assigned product sets, and lists one row per
 * product. Start refreshes products, sets, catalogs and categories in parallel and builds the
 * totals only after all four finish, because set contents and product lookups come from that data.
 * ExportToCSV writes the same totals with category and subcategory resolved. SaveExport then
 * either saves through a file dialog on desktop or writes to app storage and opens the native
 * share sheet.
 */
using System.Collections.Generic;

using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using FendaTo.Framework;
using Bubbles.Helpers;
using SFB;
using RestIntegration;

namespace Bubbles_ME.Products
{
    public class ProductsReport : MonoBehaviour
    {
        [SerializeField] private GameObject EmptyProductCatalog;
        [SerializeField] private GameObject ProductReportItemPrefab;

        [SerializeField] private RectTransform ProductContent;
        
        /// <summary>
        /// Product id to total assigned quantity; it stays null until the first build, and
        /// ExportToCSV iterates it, so export needs Start to have finished.
        /// </summary>
        private Dictionary<string,int> AllProductAssignments;

        private async void Start()
        {
            // Start all asynchronous tasks concurrently
            var productUpdateTask = ProductData.UpdateProducts();
            var productSetUpdateTask = ProductData.UpdateProductSets();
            var productCatalogUpdateTask = ProductData.UpdateProductCatalogs();
            var productCategoryUpdateTask = ProductData.UpdateProductCategories();

            // Await all tasks to complete
            await Task.WhenAll(productUpdateTask, productSetUpdateTask, productCatalogUpdateTask, productCategoryUpdateTask);

            // Proceed with further operations after all tasks are completed
            GetAllProductAssignments();
        }

        private void GetAllProductAssignments()
        {
            DeleteProductAssignments(); // Clean up any existing product assignments in the UI
            // The placeholder is shown first and hidden by CreateProduct once any row is made, so
            // it stays visible when nothing is assigned.
            EmptyProductCatalog.SetActive(true); // Show the placeholder UI when no products are available

            // A new dictionary on each build keeps totals from carrying over from a previous run.
            AllProductAssignments = new Dictionary<string, int>();

            // Loop through all base nodes and retrieve product and product set assignments
            var baseNodes = BaseNodeController.GetBaseNodes<BaseNodeController>();

            foreach (var baseNode in baseNodes)
            {
                // Direct assignments add their quantity to the product's running total.
                var productAssignments = ProductService.GetAllProductAssignments(baseNode);
                if (productAssignments != null && productAssignments.Count > 0)
                {
                    foreach (var truncatedAssignment in productAssignments.Values)
                    {
                        if (AllProductAssignments.ContainsKey(truncatedAssignment.productId))
                            AllProductAssignments[truncatedAssignment.productId] += truncatedAssignment.quantity;
                        else
                            AllProductAssignments.Add(truncatedAssignment.productId, truncatedAssignment.quantity);
                    }
                }

                var productSetAssignments = ProductService.GetAllProductSetAssignments(baseNode);
                if (productSetAssignments != null && productSetAssignments.Count > 0)
                {
                    foreach (var truncatedProductSetAssignment in productSetAssignments.Values)
                    {
                        // Each set assignment adds the set's content quantities once, e.g. P
                        // assigned with quantity 2 on one node plus a set holding 3 of P on
                        // another gives P a total of 5; sets that are not found or have null
                        // contents add nothing.
                        var productSetData = ProductData.GetProductSetById(truncatedProductSetAssignment.productSetId);
                        if (productSetData is { productSetContents: not null })
                        {
                            if (productSetData.productSetContents.Count == 0)
                                continue;

                            foreach (var productSetContentsModel in productSetData.productSetContents)
                            {
                                if (AllProductAssignments.ContainsKey(productSetContentsModel.productId))
                                    AllProductAssignments[productSetContentsModel.productId] += productSetContentsModel.quantity;
                                else
                                    AllProductAssignments.Add(productSetContentsModel.productId, productSetContentsModel.quantity);
                            }
                        }
                    }
                }
            }

            // Create UI elements for all product assignments
            CreateAllProductAssignments(AllProductAssignments);

            // Rebuild the layout to ensure that all elements are properly arranged
            if (ProductContent != null)
            {
                // Forces the layout to recalculate now so the new rows are sized and placed in
                // this frame.
                ProductContent.gameObject.SetActive(true);
                LayoutRebuilder.ForceRebuildLayoutImmediate(ProductContent);
            }

        }


        private void DeleteProductAssignments()
        {
            if (ProductContent != null && ProductContent.childCount > 0)
            {
                //if destroy all item except 1st children in productContent
                for (var i = ProductContent.childCount - 1; i >= 1; i--)
                {
                    // The loop stops at index 1, so the first child of ProductContent is kept
                    // while every later row is destroyed.
                    Destroy(ProductContent.GetChild(i).gameObject);
                }
            }
        }

        private void CreateAllProductAssignments(Dictionary<string, int> productAssignments)
        {
            if (productAssignments == null || productAssignments.Count == 0)
                return;

            foreach (var (key, value) in productAssignments)
            {
                var productId = key;
                var qty = value;

                // Products missing from ProductData get no row, though their totals stay in
                // AllProductAssignments.
                var product = ProductData.GetProductById(productId);

                if (product != null)
                    CreateProduct(product, qty);
            }
        }

        /// <summary>
        /// Creates a product UI item displaying the given product with its assigned quantity.
        /// </summary>
        /// <param name="product">The product to display.</param>
        /// <param name="qty">The total assigned quantity to display.</param>
        private void CreateProduct(ProductModel product, int qty)
        {
            // Deactivate the placeholder GameObject if one is assigned
            if (EmptyProductCatalog != null)
                EmptyProductCatalog.SetActive(false);

            // Instantiate a new product UI item and initialize it with the product model data and its quantity
            var item = Instantiate(ProductReportItemPrefab, ProductContent);
            item.GetComponent<ProductItem>().Init(product, null, -1, true, false, false, false, null, "", qty.ToString());
        }

        public void ExportToCSV()
        {
            // Nine columns; every text value goes through CsvField, while quantity and
            // unit-of-measure quantity are written as they are.
            string csvText = "Qty,UoM,UoM Qty,Category,Subcategory,Brand,Description,Model Name, Model Number\n";

            foreach (var (productId, quantity) in AllProductAssignments)
            {
                var productData = ProductData.GetProductById(productId);
                if (productData != null)
                {
                    var productCategoryData = ProductData.GetProductCategoryById(productData.productCategoryId);
                    var parentProductCategory = "";
                    var productCategory = "";

                    // A category with no parent fills Category and leaves Subcategory empty; a
                    // category whose parent is found puts the parent in Category and itself in
                    // Subcategory; a parent id that does not resolve is treated like a top-level
                    // category.
                    if (productCategoryData != null)
                    {
                        if (string.IsNullOrEmpty(productCategoryData.parentProductCategoryId))
                            parentProductCategory = productCategoryData.name;
                        else
                        {
                            var pc = ProductData.GetProductCategoryById(productCategoryData.parentProductCategoryId);
                            if (pc == null)
                                parentProductCategory = productCategoryData.name;
                            else
                            {
                                parentProductCategory = pc.name;
                                productCategory = productCategoryData.name;
                            }
                        }
                    }

                    csvText += $"{quantity},{FendaTo.Wiring.Reports.CsvField(productData.UnitOfMeasureName)},{productData.unitOfMeasureQuantity},{FendaTo.Wiring.Reports.CsvField(parentProductCategory)},{FendaTo.Wiring.Reports.CsvField(productCategory)},{FendaTo.Wiring.Reports.CsvField(productData.brandName)},{FendaTo.Wiring.Reports.CsvField(productData.description)},{FendaTo.Wiring.Reports.CsvField(productData.modelName)},{FendaTo.Wiring.Reports.CsvField(productData.modelNumber)}\n";
                }
            }

            // Saves under the base name assigned-products with the default csv extension.
            SaveExport("assigned-products", csvText);
        }

        public static void SaveExport(string fileName, string data, string extension = "csv")
        {
            //if pc
            if (DeviceHelper.IsStandalone || Application.platform == RuntimePlatform.WindowsEditor)
            {
                // Desktop players and the Windows editor get a save dialog that opens in the
                // user's Documents folder.
                var path = "";
                path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);

                // One filter for the given extension, e.g. named CSV for csv, and one for all
                // files.
                ExtensionFilter[] extensions = {
                    new ExtensionFilter(extension.ToUpper(), extension.ToLower()),
                    new() { Name = "All Files", Extensions = new[] { "*" } },
                };

                //show save dialog
                var selectedPath = StandaloneFileBrowser.SaveFilePanel("Save", path, fileName, extensions);

                //if user cancelled
                if (string.IsNullOrEmpty(selectedPath))
                    return;

                //if file name not contain extension with . 
                if (!Path.HasExtension(selectedPath))
                    selectedPath = selectedPath + "." + extension;

                // Past the checks above, the dialog was not cancelled and the path ends in an
                // extension, e.g. a chosen "report" became "report.csv".
                FileHelper.WriteFile(selectedPath, data);

                return;
            }

            // Every other platform, including editors other than Windows, writes to
            // persistentDataPath, e.g. persistentDataPath/assigned-products.csv, and then shares
            // that file.
            fileName = Application.persistentDataPath + "/" + fileName + "." + extension;
            FileHelper.WriteFile(fileName, data);

            var exportPath = fileName;

            // Opens the native share sheet for the written file; the share outcome goes only to
            // ResultCallback.
            new NativeShare()
                .AddFile(exportPath)
                .SetCallback(ResultCallback)
                .Share();
        }

        /// <summary>
        /// Logs the share result and target; nothing else reacts to them.
        /// </summary>
        public static void ResultCallback(NativeShare.ShareResult result, string shareTarget)
        {
            Debug.Log("Export Share Result [" + result + "]");
            Debug.Log("Export Share Target [" + shareTarget + "]");
        }
    }
}
