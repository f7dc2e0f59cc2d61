/*
 * Data shapes for products, their unit of measure and their custom attributes, plus ProductsModel,
 * which wraps a product list and looks products up by id. GetProduct builds a dictionary keyed by
 * id on its first call with a non-empty list and reuses it on later calls.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RestIntegration;
using UnityEngine;

namespace QuavoLio.Products
{
    [Serializable]
    public class ProductModel
    {
        public string id { get; set; }
        public string nodeId { get; set; }
        public string nodeTypeId { get; set; }
        public string productCategoryId { get; set; }
        public string brandId { get; set; }
        public string brandName { get; set; }
        public string brandCode { get; set; }
        public string modelName { get; set; }
        public string modelNumber { get; set; }
        public string description { get; set; }
        public bool isArchived { get; set; }
        public string unitOfMeasureId { get; set; }
        public UnitOfMeasure unitOfMeasure { get; set; }
        public int unitOfMeasureQuantity { get; set; }
        public string archiveDate { get; set; }
        public string sku { get; set; }
        public string upc { get; set; }
        public string ean { get; set; }
        public string jan { get; set; }
        public string itf14 { get; set; }
        public string productCatalogId { get; set; }
        public bool isFavorite { get; set; }
        public ProductCategoryModel productCategory { get; set; }
        public List<ProductCustomAttribute> customAttributes { get; set; }
        /// <summary>
        /// This derived name is kept out of JSON, and it returns "" when unitOfMeasure is null.
        /// </summary>
        [JsonIgnore]
        public string UnitOfMeasureName => unitOfMeasure == null ? "" : unitOfMeasure.name;
    }
    public class UnitOfMeasure
    {
        public string name;   
    }
    public class ProductCustomAttribute
    {
        public string id;   
        public string key;   
        public string value;    
        public string name;    
        public string dataType;    
        public string inputType;    
        public List<string> selectionValues;    
        public string units;    
        public string isSystemDefined;    
        public string isArchived;    
    }
    public class ProductsModel
    {
        public List<ProductModel> products { get; set; }
        /// <summary>
        /// GetProduct fills this cache lazily, and JsonIgnore keeps it out of JSON.
        /// </summary>
        [JsonIgnore]
        private Dictionary<string, ProductModel> productsDict;
       
        public ProductModel GetProduct(string productId)
        {
            // A null or empty list returns null without building the cache, so a later call can
            // still build the cache once products is filled.
            if (products == null || products.Count == 0)
            {
                return null;
            }
            // The dictionary is built once and then reused, so it reflects products as they were
            // on the first call that found a non-empty list.
            if (productsDict == null)
            {
                productsDict = new Dictionary<string, ProductModel>();
                foreach (var p in products)
                {
                    // The first product with a given id wins and later duplicates are skipped. For
                    // example, ids a, b, a give two entries, and a lookup of a returns the first
                    // product.
                    if (!productsDict.ContainsKey(p.id))
                    {
                        productsDict.Add(p.id, p);    
                    }
                }
            }
            // A count mismatch means some ids were skipped. With ids a, b, a the counts are 3 and
            // 2, so the warning is logged on each call while they differ.
            if (products.Count != productsDict.Count)
            {
                Debug.LogWarning("Duplicate Products exist in the product list");
            }
            // An id that is not in the dictionary returns null.
            if (productsDict.ContainsKey(productId))
            {
                return productsDict[productId];
            }
            return null;
        }
    }
}
