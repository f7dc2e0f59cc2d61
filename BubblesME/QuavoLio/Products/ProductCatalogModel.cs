/*
 * Data shapes for product catalogs and paged listings: a catalog record, a pagination block, and a
 * wrapper that pairs a page of catalogs with its pagination. The archive, creation and sync dates
 * are kept as strings and are not parsed here. AllProductSetsModel uses the same Pagination block.
 */
using System;
using System.Collections.Generic;

namespace QuavoLio.Products
{
    [Serializable]
    public class ProductCatalogModel
    {
        public string id { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public string workspaceId { get; set; }
        public bool isPublished { get; set; }
        public bool isArchived { get; set; }
        public string archiveDate { get; set; }
        public string createDate { get; set; }
        public string lastSync { get; set; }
    }
    [Serializable]
    public class Pagination
    {
        public int page { get; set; }
        public int limit { get; set; }
        public int count { get; set; }
        public int totalPages { get; set; }
    }
    [Serializable]
    public class ProductCatalogsModel
    {
        public List<ProductCatalogModel> data { get; set; }
        public Pagination pagination { get; set; }
    }
}
