/*
 * Data shapes for assigning product sets to nodes: the full record, a list wrapper, and a reduced
 * form that holds just the set id and the quantity.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuavoLio.Products
{
    public class ProductSetAssignmentModel
    {
        public string id { get; set; }
        public string nodeId { get; set; }
        public string nodeTypeId { get; set; }
        public string productSetId { get; set; }
        public int quantity { get; set; }
    }
    public class ProductSetAssignmentsModel
    {
        public List<ProductSetAssignmentModel> productSetAssignments { get; set; }
    }
    #region CAPI Structure
    /// <summary>
    /// The reduced form leaves out the record id and the node fields of ProductSetAssignmentModel.
    /// </summary>
    [Serializable]
    public class TruncatedProductSetAssignment
    {
        public string productSetId { get; set; } 
        public int quantity { get; set; }
    }
    #endregion // CAPI Structure
}
