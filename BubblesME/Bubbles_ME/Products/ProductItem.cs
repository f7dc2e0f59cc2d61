/*
 * Shows one product's details in Unity UI text fields, including its category, catalog and custom
 * attributes, and turns user actions into messages on the aja bus or into ProductService calls.
 * Init must run before anything else, because every other method reads the ProductModel,
 * NodeController and read-only flags it stores. Start runs Init itself when the component sits on
 * a UIPopup that carries a product. Init registers listeners with the filter "Assignment_" +
 * product id, the same filter the delete confirmation popup is given. Assignment changes go
 * through ProductService with the node controller, and each success broadcasts
 * "ProductAssignmentsUpdated".
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using FendaTo.Framework;
using DraraVel.Eventing;

namespace Bubbles_ME.Products
{
  public class ProductItem : MyMonoBehaviour
  {
    // required fields
    [SerializeField] private TextMeshProUGUI Category;
    [SerializeField] private TextMeshProUGUI SubCategory;
    [SerializeField] private TextMeshProUGUI BrandName;
    [SerializeField] private TextMeshProUGUI BrandCode;
    [SerializeField] private TextMeshProUGUI Description;
    [SerializeField] private TextMeshProUGUI ModelName;
    [SerializeField] private TextMeshProUGUI ModelNumber;
    [SerializeField] private TextMeshProUGUI Catalog;
    [SerializeField] private TextMeshProUGUI UnitOfMeasure;
    [SerializeField] private TextMeshProUGUI Qty;
    [SerializeField] private TextMeshProUGUI SKU;
    [SerializeField] private TextMeshProUGUI UPC;
    [SerializeField] private TextMeshProUGUI EAN;
    [SerializeField] private TextMeshProUGUI JAN;
    [SerializeField] private TextMeshProUGUI ITF_14;
    [SerializeField] private TextMeshProUGUI UoM_Qty; // only used if report value is specified

    // model
    private ProductModel ProductModel;

    // optional fields
    [Header("Optional Fields")]
    [SerializeField] private Toggle ThisItemToggle;
    [SerializeField] private TextMeshProUGUI ProductSet;
    [SerializeField] private Toggle ProductSetToggle;
    [SerializeField] private Button DeleteButton;
    [SerializeField] private GameObject SubCategoryObj;
    [SerializeField] private GameObject CustomPropertiesParentObj;
    [SerializeField] private GameObject CustomPropertyTemplateObj;

    /// <summary>
    /// Shown while the item's selection toggle is on and hidden when favorites are being edited.
    /// </summary>
    [SerializeField] private GameObject Checked;
    [SerializeField] private Color Selected;

    [SerializeField] private Toggle FavoriteToggle;
    /// <summary>
    /// Hidden when the item is opened for editing favorites.
    /// </summary>
    [SerializeField] private GameObject ToggleBackground;

    // controller
    private BaseNodeController NodeController;

    // readonly instance
    private bool IsReadOnly;
    /// <summary>
    /// When true, SetTextField colours every field red, whatever archived flag the caller passes.
    /// </summary>
    private bool IsSetArchived;

    /// <summary>
    /// Starts itself only on a popup: the product is popup parameter 1, and Init gets no
    /// controller, index 0 (first sibling), read-only and not from a set.
    /// </summary>
    private void Start()
    {
      // if this is on a uipopup in product details window, initialize right away
      UIPopup popup = this.gameObject.GetComponent<UIPopup>();

      if (popup == null)
      {
        return;
      }

      ProductModel product = popup.PopupBase.GetPopupParameter<ProductModel>(1);

      if (product == null)
      {
        return;
      }


      Init(product,
        null,
        0,
        true,
        false);
    }

    /// <summary>
    /// index below zero moves the item to the end of its parent, and any other value is used as the
    /// sibling position. Optional arguments default to an item that is not from a set, with no
    /// archived set, no favorite editing, no toggle group and no report quantity.
    /// </summary>
    public void Init(ProductModel product, BaseNodeController nodeController, int index, bool isReadOnly, bool isFromSet, bool isSetArchived = false, bool editFavorite = false, ToggleGroup group = null, string source = "", string reportQty = "")
    {
      ProductModel = product;
      this.NodeController = nodeController;
      IsReadOnly = isReadOnly;
      IsSetArchived = isSetArchived;

      // index
      if (index < 0)
      {
        transform.SetAsLastSibling();
      }
      else
      {
        transform.SetSiblingIndex(index);
      }

      // can't delete items in a readonly instance
      if (IsReadOnly && DeleteButton != null)
      {
        DeleteButton.gameObject.SetActive(false);
      }

      // Quantity changes need the controller, because OnAssignmentQtyChange patches the assignment
      // through it.
      if (NodeController != null && !IsReadOnly)
      {
        // listen for change in this assignment
        aja.AddMessageListener(OnAssignmentQtyChange, "QtyUpdated", "Assignment_" + ProductModel.id);
      }

      // set fields
      SetTextField(BrandName, product.brandName, product.isArchived);
      SetTextField(BrandCode, product.brandCode, product.isArchived);
      SetTextField(ModelName, product.modelName, product.isArchived);
      SetTextField(ModelNumber, product.modelNumber, product.isArchived);
      SetTextField(Description, product.description, product.isArchived);
      SetTextField(UnitOfMeasure, product.UnitOfMeasureName, product.isArchived);
      SetTextField(SKU, product.sku, product.isArchived);
      SetTextField(UPC, product.upc, product.isArchived);
      SetTextField(EAN, product.ean, product.isArchived);
      SetTextField(JAN, product.jan, product.isArchived);
      SetTextField(ITF_14, product.itf14, product.isArchived);

      // set required fields for report
      // if we have a report value given, we display it in qty and move our real value to UoM_Qty
      if (string.IsNullOrEmpty(reportQty))
      {
        // Example: with no report quantity and unitOfMeasureQuantity 12, Qty shows "12". With
        // reportQty "5", Qty shows "5" and UoM_Qty shows "12".
        SetTextField(Qty, product.unitOfMeasureQuantity.ToString(), product.isArchived);
      }
      else
      {
        SetTextField(Qty, reportQty, product.isArchived);
        SetTextField(UoM_Qty, product.unitOfMeasureQuantity.ToString(), product.isArchived);
      }


      // set optional fields
      if (ProductSetToggle != null)
      {
        ProductSetToggle.isOn = isFromSet;
      }

      if (isFromSet)
      {
        SetTextField(ProductSet, source, product.isArchived);
      }
      else
      {
        // Only items not from a set listen for the delete confirmation that
        // OnDeleteProductAssignment asks for.
        SetTextField(ProductSet, "-", product.isArchived);

        // listen for event to delete this assignment
        aja.AddMessageListener(DeleteThisProductAssignment, "DeleteThisProductAssignment", "Assignment_" + ProductModel.id);
      }

      if (ThisItemToggle != null && group != null)
      {
        ThisItemToggle.group = group;
      }

      if (FavoriteToggle != null)
      {
        FavoriteToggle.interactable = editFavorite;
        FavoriteToggle.isOn = product.isFavorite;
      }

      // While favorites are editable, the selection toggle is disabled and its visuals are hidden.
      if (editFavorite)
      {
        ThisItemToggle.interactable = false;

        if (ToggleBackground != null)
        {
          ToggleBackground.SetActive(false);
        }

        if (Checked != null)
        {
          Checked.SetActive(false);
        }
      }

      // fill category and catalog info
      UpdateCategory();

      // listen for any updates to product categories
      aja.AddMessageListener(UpdateCategory, "ProductCategoriesUpdated");
      // The catalog is filled once, unlike the category, which is refreshed on
      // "ProductCategoriesUpdated".
      UpdateCatalog();

      // custom attributes
      CreateCustomAttributeFields();
      
      // need full access to input
      PopupManager.AllowInputOverUI = false;
    }

    /// <summary>
    /// Missing fields are skipped, and null or empty text becomes "-". A field turns red if the
    /// given flag or IsSetArchived is set.
    /// </summary>
    private void SetTextField(TextMeshProUGUI textField, string newText, bool isArchived)
    {
      if (textField == null)
      {
        return;
      }

      if (string.IsNullOrEmpty(newText))
      {
        newText = "-";
      }

      isArchived = isArchived || IsSetArchived;

      textField.text = newText;

      if (isArchived)
      {
        textField.color = Color.red;
      }
    }

    /// <summary>
    /// The (filter, params) signature lets this method be registered as a message listener. Both
    /// arguments are ignored.
    /// </summary>
    private void UpdateCategory(string filter = "", object[] p = null)
    {
      ProductCategoryModel category = ProductData.GetProductCategoryById(ProductModel.productCategoryId);

      bool showSubCategory = false;

      if (category == null)
      {
        // fall back to the default category
        SetTextField(SubCategory, "-", ProductModel.isArchived);
        SetTextField(Category, ProductData.DefaultCategory, ProductModel.isArchived);
      }
      else
      {
        // A category with a parent is a subcategory. Example: child "Drills" under "Tools" shows
        // SubCategory "Drills" and Category "Tools".
        showSubCategory = !string.IsNullOrEmpty(category.parentProductCategoryId);

        if (showSubCategory)
        {
          ProductCategoryModel parentCategory = ProductData.GetProductCategoryById(category.parentProductCategoryId);

          SetTextField(SubCategory, category.name, ProductModel.isArchived || category.isArchived);
          SetTextField(Category, parentCategory.name, ProductModel.isArchived || parentCategory.isArchived);
        }
        else
        {
          // For a top-level category, only the category's own archived flag (or the set's) colours
          // the Category field.
          SetTextField(Category, category.name, category.isArchived);
          SetTextField(SubCategory, "-", ProductModel.isArchived);
        }
      }

      if (SubCategoryObj != null)
      {
        // The subcategory row is visible only when the product's category has a parent.
        SubCategoryObj.SetActive(showSubCategory);
      }
    }

    private void UpdateCatalog()
    {
      ProductCatalogModel catalog = ProductData.GetProductCatalogById(ProductModel.productCatalogId);

      if (catalog == null)
      {
        // An unknown catalog id shows "-".
        SetTextField(Catalog, "-", ProductModel.isArchived);
      }
      else
      {
        SetTextField(Catalog, catalog.name, catalog.isArchived);
      }
    }

    /// <summary>
    /// Builds one row per custom attribute by cloning the template under the parent object. It does
    /// nothing without both objects or without attributes.
    /// </summary>
    private void CreateCustomAttributeFields()
    {
      if (CustomPropertiesParentObj == null ||
        CustomPropertyTemplateObj == null)
      {
        return;
      }

      if (ProductModel == null ||
        ProductModel.customAttributes == null)
      {
        return;
      }

      foreach (ProductCustomAttribute customAttribute in ProductModel.customAttributes)
      {
        GameObject newCustomProperty = Instantiate(CustomPropertyTemplateObj, CustomPropertiesParentObj.transform);
        ProductCustomProperty customPropertyScript = newCustomProperty.GetComponent<ProductCustomProperty>();

        if (customPropertyScript == null)
        {
          // Clones without a ProductCustomProperty component are left as instantiated and not
          // filled.
          continue;
        }

        newCustomProperty.SetActive(true);

        if (customPropertyScript.CustomPropertyNameField != null)
        {
          customPropertyScript.CustomPropertyNameField.text = customAttribute.name;
        }

        if (customPropertyScript.CustomPropertyValueField != null)
        {
          // Empty values and units show "-", matching SetTextField.
          if (string.IsNullOrEmpty(customAttribute.value))
          {
            customPropertyScript.CustomPropertyValueField.text = "-";
          }
          else
          {
            customPropertyScript.CustomPropertyValueField.text = customAttribute.value;
          }
        }

        if (customPropertyScript.CustomPropertyUnitsField != null)
        {
          if (string.IsNullOrEmpty(customAttribute.units))
          {
            customPropertyScript.CustomPropertyUnitsField.text = "-";
          }
          else
          {
            customPropertyScript.CustomPropertyUnitsField.text = customAttribute.units;
          }
        }
      }
    }

    // event listeners

    // message sent from other product items when they delete an assignment due to being archived
    private void DeleteThisProductAssignment(string filter, object[] p)
    {
      // Read-only items never delete assignments.
      if (IsReadOnly)
      {
        return;
      }

      // make sure we wanted to delete this assignment
      bool deleteAssignment = aja.ParseParam<bool>(p, 0);

      // Only a true first parameter goes ahead with the delete.
      if (!deleteAssignment)
      {
        return;
      }

      // The broadcast is sent only when the service reports success.
      if (ProductService.DeleteProductAssignment(NodeController, ProductModel.id))
      {
        aja.SendMessage("ProductAssignmentsUpdated");
      }
    }

    // called by assigned product item in product selection popup
    public void OnEdit()
    {
      // Read-only items cannot open the edit popup.
      if (IsReadOnly)
      {
        return;
      }

      aja.SendMessage("ShowPopup", "ProductsCreate", ProductModel);
    }

    public void OnViewProductDetails()
    {
      // This message is sent with SendMessageImmediate before the details popup is requested.
      aja.SendMessageImmediate("PropertiesSkipExitFrame");
      aja.SendMessage("ShowPopup", "ProductDetails", ProductModel);
    }

    public void OnRemoveProductFromSet()
    {
      // Only the product id is reported, and this item changes nothing locally.
      aja.SendMessage("ProductRemovedFromSet", ProductModel.id);
    }

    public void OnDeleteProductAssignment()
    {
      // The item needs a product with an id and must not be read-only.
      if (ProductModel == null ||
        string.IsNullOrEmpty(ProductModel.id) ||
        IsReadOnly)
      {
        return;
      }

      string popupName = "Delete Product Assignment";
      string popupMessage = "Please confirm that you want to delete this product assignment:\n\n" + ProductModel.description;

      // The message name "DeleteThisProductAssignment" and filter "Assignment_" + id passed here
      // match the listener Init registers for items not from a set. The buttons are Cancel and
      // Delete.
      aja.SendMessage("ShowPopup",
        "DoNotForceDeselect",
        "",
        "GenericMessagePopup",
        "DeleteThisProductAssignment",
        "Assignment_" + ProductModel.id,
        popupName,
        popupMessage,
        false,
        "Cancel",
        "Delete",
        null,
        Color.clear,
        Color.red,
        Color.clear);
    }

    public void OnSelected(Toggle toggle)
    {
      // Without a Checked object the method returns early, so the selection is not announced
      // either.
      if (Checked == null)
      {
        return;
      }

      if (toggle.isOn)
      {
        Checked.SetActive(true);
      }
      else
      {
        Checked.SetActive(false);
      }

      // Passes the product and the new toggle state so listeners can add or remove it.
      aja.SendMessage("ProductAddToNode", ProductModel, toggle.isOn);
    }


    public void OnAssignmentQtyChange(string filter, object[] p)
    {
      // Read-only items ignore quantity updates.
      if (IsReadOnly)
      {
        return;
      }

      // The new quantity is the first message parameter.
      int newQuantity = aja.ParseParam<int>(p, 0);

      if (NodeController == null)
      {
        // in case product is just being previewed rom cloud library
        return;
      }

      // The patch carries only the product id and the new quantity.
      TruncatedProductAssignment newProductAssignment = new TruncatedProductAssignment()
      {
        productId = ProductModel.id,
        quantity = newQuantity
      };

      // The broadcast follows only a successful patch.
      if (ProductService.PatchProductAssignment(NodeController, newProductAssignment, ProductModel.id))
      {
        aja.SendMessage("ProductAssignmentsUpdated");
      }
    }

    public async void OnEditFavorite()
    {
      // A non-interactable toggle means a previous favorite call is still awaiting.
      if (FavoriteToggle == null ||
        !FavoriteToggle.interactable)
      {
        // editing is locked out because an API call is in flight
        return;
      }

      // The toggle is disabled during the await so overlapping add and remove calls cannot start.
      FavoriteToggle.interactable = false;

      // isOn already holds the new state when this runs, so on means add to favorites and off
      // means remove.
      if (FavoriteToggle.isOn)
      {
        await ProductData.AddProductToFavorite(ProductModel.id);
      }
      else
      {
        await ProductData.UnfavoriteFavorite(ProductModel.id);
      }

      // The toggle is enabled again after the awaited call completes.
      FavoriteToggle.interactable = true;
    }
  }
}
