/*
 * A list row for one product category. Init shades the row by index parity (even indices Dim, odd
 * indices white), stores the category and shows its name. OnEdit opens the "ProductsCategory"
 * popup with the stored category and a "DoNotForceDeselect" argument, so Init must run before it.
 */
using QuavoLio.Products;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoLio.Products
{
    public class ProductCategory : MyMonoBehaviour
    {
       [SerializeField] private Image Background;
       [SerializeField] private Color Dim;
       [SerializeField] private TextMeshProUGUI Name;
       ProductCategoryModel Category;
       public void Init(ProductCategoryModel category, int index)
       {
          Background.color = index % 2 == 0 ? Dim : Color.white;
          Category = category;
          Name.text = Category.name;
       }
       public void OnEdit()
       {
          aja.SendMessage("ShowPopup", "DoNotForceDeselect", "", new object[]
          {
             "ProductsCategory", Category
          }); 
       }
    }
}
