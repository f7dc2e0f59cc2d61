/*
 * Wraps a product catalog as a TextMeshPro dropdown entry labelled with the catalog's name, or
 * makes a catalog-less entry labelled by a given name.
 */
using UnityEngine;
using TMPro;
using QuavoLio.Products;

namespace Bubbles_ME.Products
{
    public class ProductCatalogDropdownOption : TMP_Dropdown.OptionData
    {
        public ProductCatalogModel catalog;

        public ProductCatalogDropdownOption(ProductCatalogModel catalog)
        {
            text = catalog.name;
            this.catalog = catalog;
        }

        /// <summary>
        /// Builds the placeholder entry: its catalog stays null and its label is "None" unless
        /// another name is passed.
        /// </summary>
        public ProductCatalogDropdownOption(string name = "None")
        {
            text = name;
            catalog = null;
        }
    }
}
