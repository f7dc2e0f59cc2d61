/*
 * Data shapes for product categories. parentProductCategoryId links a category to another
 * category, and isArchived makes ProdcutAssigned show the category name in red.
 */
using System;
using System.Collections.Generic;

namespace QuavoLio.Products
{
    [Serializable]
    public class ProductCategoryModel
    {
        public string id { get; set; }
        public string name { get; set; }
        public string nodeId { get; set; }
        public string nodeTypeId { get; set; }
        public bool isArchived { get; set; }
        public string parentProductCategoryId { get; set; }
    }
    public class ProductCategoriesModel
    {
        public List<ProductCategoryModel> Categories { get; set; }
    }
}
