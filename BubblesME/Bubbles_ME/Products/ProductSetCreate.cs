/*
 * Drives a popup that shows, edits or creates a product set. Start reads the set and a read-only
 * flag from the popup parameters and picks one of three modes from them. It then subscribes to
 * product and set messages, loads products and fills the list. Each row pairs a ProductItem with a
 * QtyCounter, and those counters, keyed by product id, are what the save step reads quantities
 * from. Every refresh tears down all rows and rebuilds them from ProductSet.productSetContents, so
 * the model, not the rows, holds the set's contents between refreshes. Saving and deleting go out
 * as messages and are not carried out here.
 */
#region

using System.Collections.Generic;
using System.Threading.Tasks;
using RestIntegration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace Bubbles_ME.Products
{
    public class ProductSetCreate : MyMonoBehaviour
    {
        private UIPopup UIPopup;
        [SerializeField] private TMP_Text PopupTitle;

        [SerializeField] private GameObject EmtpyCatalog;
        [SerializeField] private GameObject ProductItemPrefab;
        [SerializeField] private Transform ProductContent;
        [SerializeField] private TMP_InputField ProductSetNameInputField;
        [SerializeField] private TMP_InputField ProductSetDescriptionInputField;
        [SerializeField] private Button AddProductsToSetButton;
        [SerializeField] private Button SaveButton;
        [SerializeField] private TMP_Text CreateEditButtonText;

        [SerializeField] private TMP_Dropdown Status;

        [SerializeField] private GameObject ProductSetNameContainer;
        [SerializeField] private GameObject ProductSetDescriptionContainer;
        [SerializeField] private GameObject ProductSetStatusContainer;

        [Header("Read-Only Fields")]
        [SerializeField] private TextMeshProUGUI ProductSetNameTextField;
        [SerializeField] private TextMeshProUGUI ProductSetDescriptionTextField;
        [SerializeField] private TextMeshProUGUI ProductSetStatusTextField;

        [SerializeField] private GameObject ProductSetNameReadOnlyContainer;
        [SerializeField] private GameObject ProductSetDescriptionReadOnlyContainer;
        [SerializeField] private GameObject ProductSetStatusReadOnlyContainer;

        /// <summary>
        /// Maps product id to the quantity counter on its row; DeleteProducts replaces it with an
        /// empty dictionary and OnCreateProductSet reads it to build the saved contents.
        /// </summary>
        private Dictionary<string, QtyCounter> ProductQtyCounters = new();
        private ProductSetModel ProductSet;

        private bool IsReadOnly;
        /// <summary>
        /// IsEdit is true whenever a set arrives as a parameter, so it is also true in read-only
        /// mode, where the read-only branch wins because it is checked first.
        /// </summary>
        private bool IsEdit;

        private async void Start()
        {
            UIPopup = gameObject.GetComponent<UIPopup>();
            // Parameter 1 is the set to show or edit; null leads to the create branch below.
            ProductSet = UIPopup.PopupBase.GetPopupParameter<ProductSetModel>(1);
            IsReadOnly = UIPopup.PopupBase.GetPopupParameter<bool>(2); // Check if the popup is in read-only mode

            // Get current node details
            var (nodeId, nodeTypeId) = ProductData.GetProductSetNodeData();

            IsEdit = ProductSet != null;

            // The read-only branch reads name, description and isArchived straight from
            // ProductSet, so it needs a non-null set parameter.
            if (IsReadOnly)
            {
                // Read-only mode for product set details
                PopupTitle.text = "Product Set Detail";

                // Disable editing fields and buttons in read-only mode
                AddProductsToSetButton.gameObject.SetActive(false);
                SaveButton.gameObject.SetActive(false);

                // Hide editable fields, show only read-only fields
                ProductSetNameContainer.SetActive(false);
                ProductSetDescriptionContainer.SetActive(false);
                ProductSetStatusContainer.SetActive(false);

                ProductSetNameReadOnlyContainer.SetActive(true);
                ProductSetDescriptionReadOnlyContainer.SetActive(true);
                ProductSetStatusReadOnlyContainer.SetActive(true);

                // Set the read-only text fields with the product set details
                ProductSetNameTextField.text = ProductSet.name;
                ProductSetDescriptionTextField.text = ProductSet.description;
                ProductSetStatusTextField.text = ProductSet.isArchived ? "Archived" : "Active"; // Display status
            }
            // Edit
            else if (IsEdit)
            {
                PopupTitle.text = "Edit Product Set";
                CreateEditButtonText.text = "Save";

                AddProductsToSetButton.gameObject.SetActive(true);
                SaveButton.gameObject.SetActive(true);

                ProductSetNameContainer.SetActive(true);
                ProductSetDescriptionContainer.SetActive(true);
                ProductSetStatusContainer.SetActive(true);

                ProductSetNameReadOnlyContainer.SetActive(false);
                ProductSetDescriptionReadOnlyContainer.SetActive(false);
                ProductSetStatusReadOnlyContainer.SetActive(false);

                ProductSetNameInputField.text = ProductSet.name;
                ProductSetDescriptionInputField.text = ProductSet.description;

                // Dropdown index 1 stands for archived, matching OnCreateProductSet; an active set
                // leaves the dropdown at the value it already has.
                if (Status != null)
                {
                    if (ProductSet.isArchived)
                    {
                        Status.value = 1;
                        Status.RefreshShownValue();
                        Status.interactable = true;
                    }
                }
            }
            // New
            else
            {
                PopupTitle.text = "Create New Product Set";
                CreateEditButtonText.text = "Create";

                // A new set takes its node id and node type from the current node data and starts
                // with no contents, so the first refresh creates no rows.
                ProductSet = new ProductSetModel();
                ProductSet.nodeId = nodeId;
                ProductSet.nodeTypeId = nodeTypeId;
                ProductSet.productSetContents = null;

                // Save stays disabled until ValidateCreation sees a non-empty name.
                SaveButton.interactable = false;

                AddProductsToSetButton.gameObject.SetActive(true);
                SaveButton.gameObject.SetActive(true);

                ProductSetNameContainer.SetActive(true);
                ProductSetDescriptionContainer.SetActive(true);
                // Status is hidden for new sets, but OnCreateProductSet still reads the dropdown
                // if one is assigned.
                ProductSetStatusContainer.SetActive(false);

                ProductSetNameReadOnlyContainer.SetActive(false);
                ProductSetDescriptionReadOnlyContainer.SetActive(false);
                ProductSetStatusReadOnlyContainer.SetActive(false);
            }

            // Listening for product creation and patching events
            Messenger.AddMessageListener(GetAllProducts, "OnProductCreated");
            Messenger.AddMessageListener(GetAllProducts, "OnProductPatched");
            // The delete confirmation popup replies through the DeleteThisProductSet message,
            // which OnDeleteProductSet names as its callback.
            Messenger.AddMessageListener(OnProductSetDeleted, "OnProductSetDeleted");
            Messenger.AddMessageListener(DeleteThisProductSet, "DeleteThisProductSet");

            // Additional listeners for special scenarios
            Messenger.AddMessageListener(OnProductAddedToSet, "ProductAddedToSet");
            Messenger.AddMessageListener(OnProductRemovedFromSet, "ProductRemovedFromSet");

            // Fetch all products and update the product list
            await GetAllProducts();
        }



        /// <summary>
        /// Runs every frame while this popup is enabled, keeping PopupManager.AllowInputOverUI
        /// false for as long as it is open.
        /// </summary>
        private void Update() => FendaTo.Framework.PopupManager.AllowInputOverUI = false;


        /// <summary>
        /// Message-handler form of the reload; being async void, the sender does not wait for the
        /// reload to finish.
        /// </summary>
        private async void GetAllProducts(string filter, object[] p)
        {
            await GetAllProducts();
        }

        private void OnProductAddedToSet(string filter, object[] p)
        {
            // Replaces the whole model with the set carried by the message, then rebuilds; the new
            // counters start from the quantities stored in that model.
            ProductSet = p.ParseParam<ProductSetModel>(0);
            GetAndProcessProducts();
        }

        private void OnProductRemovedFromSet(string filter, object[] p)
        {
            // Only the first content entry with this product id is removed.
            var productId = p.ParseParam<string>(0);

            // With no set or no contents there is nothing to remove and no rebuild happens.
            if (ProductSet == null || ProductSet.productSetContents == null)
                return;

            var item = ProductSet.productSetContents.Find(t => t.productId == productId);

            if (item == null)
                return;

            ProductSet.productSetContents.Remove(item);
            GetAndProcessProducts();
        }


        private async Task GetAllProducts()
        {
            // The progress bar covers both data refreshes and the rebuild.
            Messenger.SendMessage("ShowPopup", "DoNotForceDeselect", "", "ProgressBar");
            await ProductData.UpdateProductCategories();
            await ProductData.UpdateProducts();
            GetAndProcessProducts();
            Messenger.SendMessage("HidePopup", "ProgressBar");
        }

        private void GetAndProcessProducts()
        {
            // Old rows and their counters are cleared first so ProductQtyCounters.Add never meets
            // a key left over from a previous build.
            DeleteProducts();

            var products = ProductData.GetAllProducts();

            int index = 0;

            if (ProductSet != null && ProductSet.productSetContents != null)
            {
                // Rows follow the set's content order, and index advances only for products that
                // are found, e.g. contents A, missing B, C give A index 0 and C index 1.
                foreach (var item in ProductSet.productSetContents)
                {
                    var product = ProductData.GetProductById(item.productId);

                    if (product != null)
                    {
                        products.Remove(product);
                        CreateProduct(product, index++, item.quantity);
                    }
                }
            }
        }

        private void CreateProduct(ProductModel model, int index, int setQty)
        {
            EmtpyCatalog.SetActive(false);
            var item = Instantiate(ProductItemPrefab, ProductContent);
            item.GetComponent<ProductItem>().Init(model, null, index, IsReadOnly, true);

            var qtyCounter = item.GetComponent<QtyCounter>();
            // The counter is keyed by "Assignment_" plus the product id and starts at the set's
            // stored quantity; the product's archived flag and the read-only mode are passed
            // through to it.
            qtyCounter.Init("Assignment_" + model.id, setQty, model.isArchived, IsReadOnly);

            // Dictionary.Add throws if the same product id appears twice in the set contents
            // within one rebuild.
            ProductQtyCounters.Add(model.id, qtyCounter);
        }


        private void DeleteProducts()
        {
            if (ProductContent != null && ProductContent.childCount > 0)
            {
                //if destroy all item in productContent
                for (var i = ProductContent.childCount - 1; i >= 0; i--)
                {
                    // Children are walked from last to first; Destroy takes effect at the end of
                    // the frame, so the rows stay in place until then.
                    Destroy(ProductContent.GetChild(i).gameObject);
                }
            }

            // A fresh dictionary drops the references to counters on the rows just destroyed.
            ProductQtyCounters = new Dictionary<string, QtyCounter>();
        }

        public void UpdateProductSetName()
        {
            // Keeps the model in step with the field so OnCreateProductSet saves the typed name.
            ProductSet.name = ProductSetNameInputField.text;
            ValidateCreation();
        }

        public void UpdateProductSetDescription()
        {
            ProductSet.description = ProductSetDescriptionInputField.text;
            ValidateCreation();
        }

        private void ValidateCreation()
        {
            // Only the name is required, and a name of only spaces still counts as filled.
            var isValid = !string.IsNullOrEmpty(ProductSetNameInputField.text);
            SaveButton.interactable = isValid;
        }

        public void OnAddProductToSet()
        {
            // Opens the assign popup with the current set model; this popup reacts to
            // ProductAddedToSet and ProductRemovedFromSet messages by rebuilding its rows.
            Messenger.SendMessage("ShowPopup", new object[] { "AssignProduct", null, ProductSet });
        }

        public void OnCreateProductSet()
        {
            if (IsReadOnly)
            {
                return; // No action should be taken in read-only mode
            }

            // Contents are rebuilt from the counters and not from the model, so the quantities
            // shown on the rows are what gets saved; zero counters are dropped, e.g. A=2 and B=0
            // save only A with quantity 2.
            ProductSet.productSetContents = new List<ProductSetContentsModel>();

            foreach (var (id, counter) in ProductQtyCounters)
            {
                if (counter.Quantity == 0)
                    continue;

                ProductSet.productSetContents.Add(new ProductSetContentsModel
                {
                    productId = id,
                    quantity = counter.Quantity
                });
            }

            if (Status != null)
            {
                // Index 1 marks the set archived and any other index marks it active; with no
                // dropdown the flag keeps its loaded value.
                ProductSet.isArchived = Status.value == 1;
            }

            // IsEdit was fixed in Start, so a set that arrived as a parameter is patched and a new
            // one is created.
            if (IsEdit)
            {
                Messenger.SendMessage("PatchProductSet", "", "", ProductSet);
            }
            else
            {
                Messenger.SendMessage("CreateProductSet", "", "", ProductSet);
            }

            // The popup closes right after sending, without waiting for the create or patch to
            // finish.
            UIPopup.CloseMe();
        }

        public void OnDeleteProductSet()
        {

            string title = "Delete Product Set";
            // The set's name is shown in the confirmation text, which needs ProductSet to be
            // non-null.
            string description = $"Are you sure you want to delete this product set?\n\n{ProductSet.name}";

            // The last argument names the message the confirmation popup answers with, which
            // DeleteThisProductSet handles.
            Messenger.SendMessage("ShowPopup", "DoNotForceDeselect", "", "MessageWithOptions", title, description, false, "DeleteThisProductSet");
        }
        private void DeleteThisProductSet(string filter, object[] p)
        {
            // Parameter 0 is the user's choice; declining sends nothing.
            bool result = p.ParseParam<bool>(0);

            // A confirmed deletion goes out as an ArchiveProductSet request with the set id in an
            // array; the popup closes only when OnProductSetDeleted arrives.
            if (result)
                Messenger.SendMessage("ArchiveProductSet", new[] { ProductSet.id });

        }

        public void OnProductSetDeleted(string filter, object[] p)
        {
            UIPopup.CloseMe();
        }
    }
}
