/*
 * Shows one product set as a row: its name, project, description, status and product count, an
 * optional list of the products it contains, and a selection toggle. Init has to be called first.
 * It stores the set, the node controller and the read-only flag, and registers listeners that are
 * filtered to this set's id. Delete confirmations and quantity changes arrive as messages, are
 * applied to the node's set assignments through ProductService, and are followed by a
 * ProductSetAssignmentsUpdated broadcast.
 */
using FendaTo.Framework;
using DraraVel.Eventing;
using RestIntegration;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bubbles_ME.Products
{
    public class ProductSetItem : MyMonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI Name;
        [SerializeField]
        private TextMeshProUGUI Project;
        [SerializeField]
        private TextMeshProUGUI Description;
        [SerializeField]
        private TextMeshProUGUI Status;
        [SerializeField]
        private TextMeshProUGUI NoOfProducts;

        private ProductSetModel ProductSetModel;

        [SerializeField]
        private GameObject Checked;
        [SerializeField]
        private Toggle Toggle;
        [SerializeField]
        private Color Selected;

        [SerializeField]
        private Button DeleteButton;

        private BaseNodeController NodeController;

        private bool IsReadOnly;

        [Header("Expandable Products List Fields")]
        [SerializeField]
        private GameObject ProductsListContainer;
        [SerializeField]
        private TextMeshProUGUI ProductItemTemplateField;

        /// <summary>
        /// Both listeners use the filter "Assignment_" plus the set id, so only messages addressed
        /// to this set reach this row. The quantity listener is added only when there is a node
        /// controller and the row is editable.
        /// </summary>
        public void Init(ProductSetModel productSet, BaseNodeController nodeController, int index, bool isReadOnly = false, ToggleGroup group = null)
        {
            ProductSetModel = productSet;
            NodeController = nodeController;
            IsReadOnly = isReadOnly;

            // Register To Events
            aja.AddMessageListener(DeleteThisProductSetAssignment, "DeleteThisProductSetAssignment", "Assignment_" + ProductSetModel.id);

            if (IsReadOnly && DeleteButton != null)
            {
                DeleteButton.gameObject.SetActive(false);
            }

            if (NodeController != null && !IsReadOnly)
            {
                aja.AddMessageListener(OnAssignmentQtyChange, "QtyUpdated", "Assignment_" + ProductSetModel.id);
            }

            // Update fields
            SetTextField(Name, productSet.name, productSet.isArchived);
            SetTextField(Description, productSet.description, productSet.isArchived);
            SetTextField(Status, (productSet.isArchived ? "Archived" : "Active"), productSet.isArchived);
            SetTextField(Project, (string.IsNullOrEmpty(productSet.projectName) ? "-" : productSet.projectName), productSet.isArchived);

            // The count is the number of content entries, and it is 0 when the set has no content
            // list.
            var productsCount = 0;
            if (productSet.productSetContents != null)
            {
                productsCount = productSet.productSetContents.Count;
            }

            SetTextField(NoOfProducts, productsCount.ToString(), productSet.isArchived);

            // The toggle keeps whatever group it already has unless a group is passed in.
            if (group != null)
            {
                Toggle.group = group;
            }

            PopulateExapndedProdutInSet();
        }

        /// <summary>
        /// A missing field is skipped. Only archived sets change the color, to red; otherwise the
        /// field keeps its current color.
        /// </summary>
        private void SetTextField(TextMeshProUGUI textField, string newText, bool isArchived)
        {
            if (textField == null)
            {
                return;
            }

            textField.text = newText;

            if (isArchived)
            {
                textField.color = Color.red;
            }
        }

        /// <summary>
        /// Makes one visible copy of the template text per content entry, for example "2 x Steel
        /// bolt" for a quantity of 2.
        /// </summary>
        private void PopulateExapndedProdutInSet()
        {
            if (ProductsListContainer == null || ProductItemTemplateField == null || ProductSetModel.productSetContents == null)
            {
                return;
            }

            foreach (var productAssigned in ProductSetModel.productSetContents)
            {
                var product = ProductData.GetProductById(productAssigned.productId);
                if (product == null)
                {
                    return;
                }

                var newItem = Instantiate(ProductItemTemplateField.gameObject, ProductsListContainer.transform);
                newItem.GetComponent<TextMeshProUGUI>().text = string.Format("{0} x {1}", productAssigned.quantity, product.description);
                
                newItem.SetActive(true);
            }
        }

        /// <summary>
        /// Does nothing in read-only mode. It opens the same ProductSetCreate popup as
        /// OnViewProductSet, differing only in the last argument.
        /// </summary>
        public void OnEdit()
        {
            if (IsReadOnly)
            {
                return;
            }

            aja.SendMessage("ShowPopup", "DoNotForceDeselect", "", "ProductSetCreate", ProductSetModel, false);
        }

        public void OnDeleteProductSetAssignment()
        {
            if (ProductSetModel == null || string.IsNullOrEmpty(ProductSetModel.id) || IsReadOnly)
            {
                return;
            }

            string titleText = "Delete Product Set Assignment";
            string messageText = "Please confirm that you want to delete this product set assignment:\n\n" + ProductSetModel.description;
            // The popup is given the message name and filter that Init registered, so the user's
            // answer reaches DeleteThisProductSetAssignment on this row.
            aja.SendMessage("ShowPopup", "DoNotForceDeselect", "", "GenericMessagePopup", "DeleteThisProductSetAssignment", "Assignment_" + ProductSetModel.id, titleText, messageText, false, "Cancel", "Delete", null, Color.clear, Color.red, Color.clear);
        }

        public void OnSelected(Toggle toggle)
        {
            if (toggle.isOn)
            {
                Checked.SetActive(true);
            }
            else
            {
                Checked.SetActive(false);
            }

            // Broadcasts the set and its new selection state, so that listeners can follow both
            // selecting and deselecting.
            aja.SendMessage("OnSelectedProductSetChange", ProductSetModel, toggle.isOn);
        }

        public void OnViewProductSet()
        {
            // This is sent immediately, ahead of the queued ShowPopup message.
            aja.SendMessageImmediate("PropertiesSkipExitFrame");

            aja.SendMessage("ShowPopup", "DoNotForceDeselect", "", "ProductSetCreate", ProductSetModel, true);
        }

        private void DeleteThisProductSetAssignment(string filter, object[] p)
        {
            if (IsReadOnly)
            {
                return;
            }

            // Parameter 0 is the confirmation answer. Only true goes on to delete the assignment.
            var choice = aja.ParseParam<bool>(p, 0);
            if (!choice)
            {
                // Delete choice is NO
                return;
            }

            // The update is broadcast only when ProductService reports that it succeeded.
            if (ProductService.DeleteProductSetAssignment(NodeController, ProductSetModel.id))
            {
                aja.SendMessage("ProductSetAssignmentsUpdated");
            }
        }

        /// <summary>
        /// Parameter 0 is the new quantity, applied as an absolute value through a patch. For
        /// example, entering 4 stores 4, whatever the quantity was before.
        /// </summary>
        public void OnAssignmentQtyChange(string filter, object[] p)
        {
            if (IsReadOnly)
            {
                return;
            }

            var qty = aja.ParseParam<int>(p, 0);

            if (NodeController == null)
            {
                return;
            }

            var productSetAssignment = new TruncatedProductSetAssignment
            {
                productSetId = ProductSetModel.id,
                quantity = qty
            };

            if (ProductService.PatchProductSetAssignment(NodeController, productSetAssignment, ProductSetModel.id))
            {
                aja.SendMessage("ProductSetAssignmentsUpdated");
            }
        }
    }
}
