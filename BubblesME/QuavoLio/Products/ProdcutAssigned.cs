/*
 * A list row that shows one product assigned to a node and edits that assignment's quantity. Init
 * stores the assignment, node controller and product, fills the labels, then awaits a category
 * refresh before it shows the category name. The quantity handlers change the stored assignment in
 * place, rewrite the Qty field and send the assignment through
 * ProductService.PatchProductAssignment. They broadcast "ProductAssignmentsUpdated" only when that
 * call returns true. Deleting goes through a confirmation popup, whose answer comes back as a
 * "RemoveThisProduct" message with the filter "Assignment_" plus the product id, which Init
 * registered.
 */
using QuavoLio.Products;
using FendaTo.Framework;
using Bubbles_ME.Products;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoLio.Products
{
    public class ProdcutAssigned : MyMonoBehaviour
    {
       [SerializeField] private TextMeshProUGUI Category;
       [SerializeField] private TextMeshProUGUI BrandName;
       [SerializeField] private TextMeshProUGUI BrandCode;
       [SerializeField] private TextMeshProUGUI ModelName;
       [SerializeField] private TextMeshProUGUI ModelNumber;
       [SerializeField] private TextMeshProUGUI Description;
       [SerializeField] private TMP_InputField Qty;
       [SerializeField] private Image Background;
       [SerializeField] private Color Dim;
       ProductModel ProductModel;
       TruncatedProductAssignment ProductAssignedModel;
       string NodeTypeId;
       BaseNodeController NodeController;
       public async void Init(ProductModel product, TruncatedProductAssignment productAssignment, BaseNodeController nodeController, int index)
       {
          NodeController = nodeController;
          ProductAssignedModel = productAssignment;
          Qty.text = ProductAssignedModel.quantity.ToString();
          // Alternates row shading: indices 0, 2 and 4 get Dim, and odd indices get white.
          Background.color = index % 2 == 0 ? Dim : Color.white;
          // The filter is the same string OnDelete gives the popup, so the confirmation answer is
          // routed to RemoveThisProduct.
          aja.AddMessageListener(RemoveThisProduct, "RemoveThisProduct", "Assignment_" + product.id);
          ProductModel = product;
          BrandName.text = this.ProductModel.brandName;
          BrandCode.text = this.ProductModel.brandCode;
          ModelName.text = this.ProductModel.modelName;
          ModelNumber.text = this.ProductModel.modelNumber;
          Description.text = this.ProductModel.description;
          // The text labels are filled before this await, so the row shows product data while
          // categories refresh; the category label is set only afterwards.
          await ProductData.UpdateProductCategories();
          // GetProductCategoryById returns null for a missing or unknown id; such a row shows no
          // category.
          var category = ProductData.GetProductCategoryById(this.ProductModel.productCategoryId);
          if (category == null)
          {
             return;
          }
          Category.text = category.name;
          if (category.isArchived)
          {
             Category.color = Color.red;   
          }
       }
       public void OnEdit()
       {
          // Passes references to the product, this row's assignment and the node controller to the
          // "ProductAssignedEdit" popup.
          aja.SendMessage("ShowPopup", "", "", new object[]
          {
             "ProductAssignedEdit", ProductModel, ProductAssignedModel, NodeController
          }); 
       }
       public void OnQtyChange(TMP_InputField input)
       {
          // An empty field keeps the previous quantity and rewrites the field with it; otherwise
          // the typed text becomes the new quantity.
          int qty = ProductAssignedModel.quantity;
          if (!string.IsNullOrEmpty(input.text))
          {
             ProductAssignedModel.quantity = int.Parse(input.text);    
          }
          else
          {
             ProductAssignedModel.quantity = qty;
          }
          // The model is changed before the patch call, so a false result leaves the local
          // quantity changed but sends no update message.
          Qty.text = ProductAssignedModel.quantity.ToString();
          if (ProductService.PatchProductAssignment(NodeController, ProductAssignedModel, ProductModel.id))
          {
             aja.SendMessage("ProductAssignmentsUpdated");
          }
       }
       public void OnAddQty()
       {
          ProductAssignedModel.quantity++;
          Qty.text = ProductAssignedModel.quantity.ToString();
          if (ProductService.PatchProductAssignment(NodeController, ProductAssignedModel, ProductModel.id))
          {
             aja.SendMessage("ProductAssignmentsUpdated");
          }
       }
       public void OnSubtractQty()
       {
          // Clamps at zero: from 1 the result is 0, and from 0 the computed -1 is not positive, so
          // the quantity stays 0.
          ProductAssignedModel.quantity = ProductAssignedModel.quantity - 1 > 0 ? ProductAssignedModel.quantity - 1 : 0;
          Qty.text = ProductAssignedModel.quantity.ToString();
          if (ProductService.PatchProductAssignment(NodeController, ProductAssignedModel, ProductModel.id))
          {
             aja.SendMessage("ProductAssignmentsUpdated");
          }
       }
       public void OnDelete()
       {
          string title = "Remove Product";
          // The node name comes from RestIntegration.UserData.CurrentNode, not from
          // NodeController.
          string subtitle = $"Are you sure you want to remove\nProduct {ModelName.text}-{ModelNumber.text}\nfrom Smart Icon {RestIntegration.UserData.CurrentNode.name}";
          // The fifth and sixth entries name the message and the filter for the popup's answer,
          // and they match the listener that Init registered.
          aja.SendMessage("ShowPopup", "", "", new object[]
          { 
             "MessageWithOptions",
             title,
             subtitle,
             false,
             "RemoveThisProduct",
             "Assignment_" + ProductModel.id
          }); 
       }
       public void RemoveThisProduct(string fitler, object[] p)
       {
          // Removal goes ahead only when the first parameter parses as true; any other answer
          // leaves the assignment untouched.
          if (!aja.ParseParam<bool>(p, 0))
          {
             return;
          }
          if (ProductService.DeleteProductAssignment(NodeController, ProductModel.id))
          {
             aja.SendMessage("ProductAssignmentsUpdated");
          }
       }
    }
}
