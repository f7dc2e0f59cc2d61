/*
 * Data shapes for assigning products to nodes: the full record with its embedded product, a list
 * wrapper, and a reduced form.
 */
using System;
using System.Collections.Generic;

namespace QuavoLio.Products
{
    public class ProductAssignmentModel
    {
        public string id { get; set; }
        public string nodeId { get; set; }
        public string nodeTypeId { get; set; }
        public string productId { get; set; }
        public int quantity { get; set; }
        public string notes { get; set; }
        public ProductModel product { get; set; }
    }
    public class ProductAssignmentsModel
    {
        public List<ProductAssignmentModel> productAssignments { get; set; }
    }
    #region CAPI Structure
    /// <summary>
    /// The reduced form carries only the product id, quantity and notes; ProdcutAssigned changes
    /// its quantity and passes it to ProductService.PatchProductAssignment.
    /// </summary>
    [Serializable]
    public class TruncatedProductAssignment
    {
        public string productId { get; set; } 
        public int quantity { get; set; } 
        public string notes { get; set; } 
    }
    #endregion // CAPI Structure
}
