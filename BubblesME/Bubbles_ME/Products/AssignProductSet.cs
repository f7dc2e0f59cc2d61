using FendaTo.Framework;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bubbles_ME.Products
{
    /// <summary>
    /// Represents a component for assigning a product set to a node.
    /// </summary>
    public class AssignProductSet : MyMonoBehaviour
    {
        private UIPopup UIPopup;

        // References to UI elements and prefabs
        [SerializeField]
        private GameObject ProductSetPrefab;

        [SerializeField]
        private Transform Content;

        [SerializeField]
        private Button ButtonAddProductSet;

        [SerializeField]
        private GameObject InputOverlay;

        [SerializeField]
        private TMP_InputField InputQty;

        [SerializeField]
        private TextMeshProUGUI SelectedProductSetTextField;

        [SerializeField]
        private ToggleGroup ToggleGroup;

        [SerializeField]
        private TMP_InputField filterSearchInputField;

        /// <summary>
        /// Represents a Node in the hierarchy of the App.
        /// </summary>
        private BaseNodeController NodeController;

        /// <summary>
        /// Dictionary with the production assigned for this node
        /// </summary>
        private Dictionary<string, TruncatedProductSetAssignment> ProductSetsAssignment;

        /// <summary>
        /// The product set assigned for the current node
        /// </summary>
        private TruncatedProductSetAssignment ProductSetAssignment;

        async void Start()
        {
            UIPopup = gameObject.GetComponent<UIPopup>();
            // The node comes from popup parameter slot 1, so the opener must pass a
            // BaseNodeController there; a null node makes every later selection clear the
            // assignment and OnAddProductSet do nothing.
            NodeController = UIPopup.PopupBase.GetPopupParameter<BaseNodeController>(1);

            // Retrieve the current product set assignments for the node
            ProductSetsAssignment = ProductService.GetAllProductSetAssignments(NodeController);

            // Register event listeners for product set assignment events
            aja.AddMessageListener(OnSelectedProductSetChange, "OnSelectedProductSetChange");
            aja.AddMessageListener(OnProductSetAssignmentCreated, "OnProductSetAssignmentCreated");

            // Disable input controls initially
            InputOverlay.SetActive(true);
            ButtonAddProductSet.interactable = false;
            // Properties stay disabled while this popup is open and are re-enabled when it closes.
            PopupManager.PropertiesEnabled = false;

            // Listeners and disabled controls are set up before the await so a selection event
            // arriving during loading already finds the overlay and button in a known state.
            await GetAllProductSets();
        }

        /// <summary>
        /// Retrieves all product sets and processes them.
        /// </summary>
        private async Task GetAllProductSets()
        {
            // The progress bar is hidden after processing finishes, or when the update throws.
            aja.SendMessage(BoomEvents.ShowPopup, Constants.NameOfPopup.DoNotForceDeselect, Constants.NameOfPopup.ProgressBar);

            try
            {
                // Update the product sets data
                await ProductData.UpdateProductSets();

                // Get and process the product sets
                GetAndProcessProductSets();
            }
            finally
            {
                aja.SendMessage(BoomEvents.HidePopup, Constants.NameOfPopup.ProgressBar);
            }
        }

        /// <summary>
        /// Filters and creates product sets based on the provided list.
        /// </summary>
        /// <param name="productSets">The list of product sets to filter and create.</param>
        private void FilterAndCreateProductSets(List<ProductSetModel> productSets)
        {
            // A null or empty list creates no items, and the caller has already cleared the
            // content, so the view ends up empty.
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
            // Name matches are added before description matches, so a set matching both appears in
            // its name position once Distinct removes the second copy.
            var result = new List<ProductSetModel>();

            // If no filter search input field, return
            if (filterSearchInputField == null || string.IsNullOrEmpty(filterSearchInputField.text)) return productSets;

            // Filter by product set name
            result.AddRange(productSets.FindAll(productSet => !string.IsNullOrEmpty(productSet.name) && productSet.name.Contains(filterSearchInputField.text, System.StringComparison.OrdinalIgnoreCase)));
            // Filter by product set description
            result.AddRange(productSets.FindAll(productSet => !string.IsNullOrEmpty(productSet.description) && productSet.description.Contains(filterSearchInputField.text, System.StringComparison.OrdinalIgnoreCase)));

            // Remove duplicates
            return result.Distinct().ToList();
        }

        /// <summary>
        /// Checks if a product set is currently assigned.
        /// </summary>
        /// <param name="productSet">The product set to check.</param>
        /// <returns>True if the product set is currently assigned, false otherwise.</returns>
        private bool CheckCurrentAssigned(ProductSetModel productSet)
        {
            var assigned = false;
            if (ProductSetsAssignment != null)
            {
                foreach (var item in ProductSetsAssignment.Values)
                {
                    // An assignment with an empty productSetId never counts as assigning a set,
                    // even if a set's id were also empty.
                    if (!string.IsNullOrEmpty(item.productSetId) && productSet.id == item.productSetId)
                    {
                        assigned = true;
                        break;
                    }
                }
            }
            return assigned;
        }

        /// <summary>
        /// Creates a product set prefab and sets its content.
        /// </summary>
        /// <param name="productSet">The product set data model.</param>
        /// <param name="index">The index of the product set.</param>
        private void CreateProductSet(ProductSetModel productSet, int index)
        {
            var obj = Object.Instantiate(ProductSetPrefab, parent: Content);
            // Update the product set details in the prefab
            obj.GetComponent<ProductSetItem>().Init(productSet, NodeController, index, false, ToggleGroup);
        }

        /// <summary>
        /// Deletes the product sets from the content.
        /// </summary>
        private void DeleteProductSets()
        {
            if (Content.childCount > 0)
            {
                // Children are destroyed from the last index down; Destroy takes effect at the end
                // of the frame, so childCount does not shrink during the loop either way.
                for (var i = Content.childCount - 1; i >= 0; i--)
                {
                    Object.Destroy(Content.GetChild(i).gameObject);
                }
            }
        }

        /// <summary>
        /// Retrieves and processes the product sets.
        /// </summary>
        private void GetAndProcessProductSets()
        {
            DeleteProductSets();

            var productSets = ProductData.GetAllProductSets();
            if (productSets == null) return;

            // Walking backwards keeps the indexes of unvisited entries valid while items are
            // removed; the list returned by ProductData is changed in place.
            for (var i = productSets.Count - 1; i >= 0; i--)
            {
                var productSet = productSets[i];

                // Sets already assigned to this node and archived sets are both left out, so a set
                // can be assigned to the node at most once from this screen.
                if (CheckCurrentAssigned(productSet))
                {
                    productSets.Remove(productSet);
                }
                else if (productSet.isArchived)
                {
                    productSets.Remove(productSet);
                }
            }

            FilterAndCreateProductSets(productSets);
        }

        /// <summary>
        /// Handles the selected product set change event.
        /// </summary>
        /// <param name="filter">The filter string.</param>
        /// <param name="p">The event parameters.</param>
        private void OnSelectedProductSetChange(string filter, params object[] p)
        {
            var productSet = aja.ParseParam<ProductSetModel>(p, 0);
            var isSelected = aja.ParseParam<bool>(p, 1);
            ProductSetAddToNode(productSet, isSelected);
        }

        /// <summary>
        /// Associates the current assign attempt with the selected product set model.
        /// </summary>
        /// <param name="productSet">The selected product set model.</param>
        /// <param name="isSelected">Whether the product set is selected.</param>
        private void ProductSetAddToNode(ProductSetModel productSet, bool isSelected)
        {
            // Every selection change resets the quantity field to 1, matching the new assignment's
            // starting quantity.
            if (InputQty != null) InputQty.text = "1";
            if (NodeController == null)
            {
                ProductSetAssignment = null;
                return;
            }

            // The overlay covers the quantity input while nothing is selected, and the add button
            // is enabled only while a set is selected.
            if (InputOverlay != null) InputOverlay.SetActive(!isSelected);
            if (ButtonAddProductSet != null) ButtonAddProductSet.interactable = isSelected;

            if (isSelected)
            {
                SelectedProductSetTextField.text = productSet.name;
                SelectedProductSetTextField.color = Color.black;
                SelectedProductSetTextField.fontStyle = FontStyles.Normal;

                ProductSetAssignment = new TruncatedProductSetAssignment
                {
                    productSetId = productSet.id,
                    quantity = 1
                };
            }
            else
            {
                ProductSetAssignment = null;
                // Since there is no product set just update the text with the default message
                SelectedProductSetTextField.text = "Please select a product set";
                SelectedProductSetTextField.color = Color.gray;
                SelectedProductSetTextField.fontStyle = FontStyles.Italic;
            }
        }

        /// <summary>
        /// Reloads the product sets list.
        /// </summary>
        public void ReloadProductSetsList()
        {
            // Clearing the selection first keeps a stale assignment from pointing at an item that
            // the rebuild destroys.
            ProductSetAddToNode(null, false);
            GetAndProcessProductSets();
        }

        /// <summary>
        /// Handles the event when a product set assignment is created.
        /// </summary>
        /// <param name="filter">The filter string.</param>
        /// <param name="p">The parameters.</param>
        private void OnProductSetAssignmentCreated(string filter, params object[] p)
        {
            aja.SendMessage(BoomEvents.HidePopup, "", "", Constants.NameOfPopup.ProgressBar);
            OnClose();
        }

        /// <summary>
        /// Handles the event when the quantity of a product set assignment is changed.
        /// </summary>
        /// <param name="input">The input field that triggered the event.</param>
        public void OnQtyChange(TMP_InputField input)
        {
            if (ProductSetAssignment != null)
            {
                // The previous quantity is kept so an emptied field falls back to it instead of to
                // zero.
                var index = ProductSetAssignment.quantity;

                if (!string.IsNullOrEmpty(input.text))
                {
                    // Text that is not a positive whole number fitting in an int keeps the
                    // previous quantity.
                    ProductSetAssignment.quantity = int.TryParse(input.text, out var parsed) && parsed > 0 ? parsed : index;
                }
                else
                {
                    ProductSetAssignment.quantity = index;
                }
                InputQty.text = ProductSetAssignment.quantity.ToString();
            }
            else
            {
                // With no selected set, any typed quantity is replaced with 1.
                InputQty.text = "1";
            }

        }

        /// <summary>
        /// Increases the quantity of the product set assignment by 1.
        /// </summary>
        public void OnQtyAdd()
        {
            if (ProductSetAssignment != null)
            {
                ProductSetAssignment.quantity++;
                InputQty.text = ProductSetAssignment.quantity.ToString();
            }
        }

        /// <summary>
        /// Subtracts 1 from the quantity of the product set assignment.
        /// </summary>
        public void OnQtySubtract()
        {
            if (ProductSetAssignment != null)
            {
                // Subtracting never goes below 1: from 2 it becomes 1, and from 1 it stays 1.
                ProductSetAssignment.quantity = ProductSetAssignment.quantity - 1 > 1
                    ? ProductSetAssignment.quantity - 1
                    : 1;
                InputQty.text = ProductSetAssignment.quantity.ToString();
            }
        }

        /// <summary>
        /// Adds a product set to the node.
        /// </summary>
        public void OnAddProductSet()
        {
            if (ProductSetAssignment == null || NodeController == null) return;

            // The popup closes only when the service reports success; on failure it stays open
            // with the selection and quantity kept.
            if (ProductService.CreateProductSetAssignment(NodeController, ProductSetAssignment))
            {
                aja.SendMessage("ProductSetAssignmentsUpdated");
                OnClose();
                PopupManager.PropertiesEnabled = true;
            }
        }
        /// <summary>
        /// Closes this popup
        /// </summary>
        public void OnClose()
        {
            PopupManager.PropertiesEnabled = true;
            UIPopup.CloseMe();
        }
    }
}
