/*
 * Data shapes for product sets. A set lists its contents as pairs of product id and quantity.
 * ProductSetsModel wraps a plain list, and AllProductSetsModel pairs a list with the shared
 * Pagination block.
 */
using System.Collections.Generic;

namespace QuavoLio.Products
{
    public class ProductSetModel
    {
        public string id { get; set; }
        public string name { get; set; }
        public string nodeId { get; set; }
        public string nodeTypeId { get; set; }
        public string description { get; set; }
        public bool isArchived { get; set; }
        public List<ProductSetContentsModel> productSetContents { get; set; }
        /// <summary>
        /// JsonIgnore keeps projectName out of Newtonsoft serialization, so it is never read from
        /// or written to JSON and must be filled in code.
        /// </summary>
        [Newtonsoft.Json.JsonIgnoreAttribute]
        public string projectName { get; set; }
    }
    public class ProductSetsModel
    {
        public List<ProductSetModel> productSets { get; set; }
    }
    public class ProductSetContentsModel
    {
        public string productId { get; set; }
        public int quantity { get; set; }
    }
    
    public class AllProductSetsModel
    {
        public List<ProductSetModel> data { get; set; }
        public Pagination pagination { get; set; }
    }
}
