/*
 * Wraps a product category as a TextMeshPro dropdown entry labelled with the category's name, or
 * makes a category-less entry labelled by a given name.
 */
using UnityEngine;
using TMPro;
using QuavoLio.Products;

namespace Bubbles_ME.Products
{
    public class ProductCategoryDropdownOption : TMP_Dropdown.OptionData
    {
        public ProductCategoryModel category;

        public ProductCategoryDropdownOption(ProductCategoryModel category)
        {
            text = category.name;
            this.category = category;
        }

        /// <summary>
        /// Builds the placeholder entry: its category stays null and its label is "None" unless
        /// another name is passed.
        /// </summary>
        public ProductCategoryDropdownOption(string name = "None")
        {
            text = name;
            category = null;
        }
    }
}
