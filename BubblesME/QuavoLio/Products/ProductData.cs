/*
 * Keeps four static caches (products, product sets, categories and catalogues), each a dictionary
 * keyed by id and filled from RestService.CAPI responses parsed with Newtonsoft.Json. Each kind
 * has a Get...NodeData helper that finds the current node of a fixed NodeType and its node type id
 * through UserData and RoleData. The Update methods send those values with the request, and the
 * getters then read the cache. The four full Update methods create a new dictionary before they
 * await, so a getter returns null until the response is stored; callers must await an Update
 * before they read. The ...ByIds methods merge into a cache instead of replacing it, and the
 * favourite calls change no cache.
 */
using FendaTo.Framework;
using QuavoLio.Products;
using Newtonsoft.Json;
using RestIntegration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace QuavoLio.Products
{
    /// <summary>
    /// Static caches of products, sets, categories and catalogues, keyed by id and loaded from the
    /// remote service. Products, categories and catalogues belong to the workspace node; sets and
    /// favourites belong to the project node.
    /// </summary>
    public class ProductData
    {
       /// <summary>
       /// DefaultCategory is also the sort key that GetProductsByCategory gives a product with no
       /// category object.
       /// </summary>
       public static readonly string EmptyCategories = "No Categories";
       public static readonly string DefaultCategory = "Unassigned";
       /// <summary>
       /// Each enum name is turned into a node type id by RoleData.GetNodeTypeIdByName, and the
       /// same value picks the current node from UserData. Changing one of these moves that kind of
       /// data to a different node's scope.
       /// </summary>
       private static readonly NodeType ProductNodeType = NodeType.Workspace;
       private static readonly NodeType ProductCategoryNodeType = NodeType.Workspace;
       private static readonly NodeType ProductSetNodeType = NodeType.Project;
       private static readonly NodeType ProductCatalogNodeType = NodeType.Workspace;
       private static readonly NodeType ProductFavoriteNodeType = NodeType.Project;
       
       /// <summary>
       /// These are null until the first Update or ByIds call. Every getter treats a null cache and
       /// an empty cache alike and returns null.
       /// </summary>
       static Dictionary<string, ProductModel> ProductsDict;
       static Dictionary<string, ProductSetModel> ProductSetsDict;
       static Dictionary<string, ProductCategoryModel> ProductCatagoriesDict;
       static Dictionary<string, ProductCatalogModel> ProductCatalogsDict;
       /// <summary>
       /// Returns the current workspace node id, which is null when there is none, and its node
       /// type id.
       /// </summary>
       public static (string, string) GetProductNodeData()
       {
          string nodeTypeId = RoleData.GetNodeTypeIdByName(ProductNodeType.ToString());
          var node = UserData.GetCurrentNode(ProductNodeType);
          // With no current node of that type, the id is null and is sent to the service
          // unchanged; nothing here stops the request.
          string nodeId = node != null ? node.id : null;
          return (nodeId, nodeTypeId);
       }
       /// <summary>
       /// The cache is replaced at the start, so a failed or empty response leaves it empty rather
       /// than stale.
       /// </summary>
       public static async Task UpdateProducts()
       {
          // A new dictionary is stored before the await. While the request is pending,
          // GetAllProducts and GetProductById see an empty cache and return null.
          ProductsDict = new Dictionary<string, ProductModel>();
          var nodeData = GetProductNodeData();
          string nodeId = nodeData.Item1;
          string nodeTypeId = nodeData.Item2;
          var favData = GetProductFavoriteNodeData();
          string favNodeId = favData.Item1;
          string favNodeTypeId = favData.Item2;
          // The favourite node is sent so that the service can set isFavorite on each product.
          var wrap = await RestService.CAPI.GetProductByNodeId(UserData.User.id, nodeId, nodeTypeId, BuildData.GetClientInfo, favNodeId: favNodeId, favNodeTypeId: favNodeTypeId);
          if (!wrap.isSuccess)
          { 
             return;
          }
          if (string.IsNullOrEmpty(wrap.Message))
          {
             return;
          }
          var model = JsonConvert.DeserializeObject<ProductsModel>(wrap.Message);
          // A response without a products list is handled like a failure, so the new empty cache
          // stays.
          if (model.products == null)
          {
             return;
          }
          foreach (var p in model.products)
          {
             // Set by id, so a refresh running at the same time into the same cache doesn't throw.
             ProductsDict[p.id] = p; 
          }
       }
       /// <summary>
       /// Merges into the cache: a matching id is overwritten and a new id is added, and other
       /// entries stay.
       /// </summary>
       public static async Task UpdateProductsByIds(List<string> productIds)
       {
          // Only null is rejected. An empty list still makes the request, and whatever comes back
          // is merged.
          if (productIds == null)
          {
             return;
          }
          var wrap = await RestService.CAPI.GetProductsByProductIds(UserData.User.id, productIds, BuildData.GetClientInfo);
          if (!wrap.isSuccess)
          { 
             return;
          }
          if (string.IsNullOrEmpty(wrap.Message))
          {
             return;
          }
          var model = JsonConvert.DeserializeObject<ProductsModel>(wrap.Message);
          if (model.products == null)
          {
             return;
          }
          // No full UpdateProducts may have run yet, so the cache is created here rather than
          // assumed. Example: the cache holds {a, c} and ids [a, b] return a and b; the result is
          // {a (new copy), b, c}.
          if (ProductsDict == null)
          {
             ProductsDict = new Dictionary<string, ProductModel>();
          }
          foreach (var p in model.products)
          {
             // Overwrite-or-add has the same effect as indexer assignment: when the response
             // repeats an id, the last copy stays.
             if (ProductsDict.ContainsKey(p.id))
             {
                ProductsDict[p.id] = p;   
             }
             else
             {
                ProductsDict.Add(p.id, p);   
             }
          }
       }
       /// <summary>
       /// Returns null, not an empty list, when nothing is cached.
       /// </summary>
       public static List<ProductModel> GetAllProducts()
       {
          if (ProductsDict == null || ProductsDict.Count == 0)
          {
             return null;
          }
          // Builds a new list on each call, in dictionary order with no sorting. Changing the list
          // does not change the cache, but its elements are the cached objects themselves.
          return ProductsDict.Values.ToList();
       }
       public static ProductModel GetProductById(string productId)
       {
          if (string.IsNullOrEmpty(productId))
          {
             return null;
          }
          // An empty id, an empty cache and an unknown id all give null, so callers cannot tell
          // which case happened.
          if (ProductsDict == null || ProductsDict.Count == 0)
          {
             return null;
          }
          if (!ProductsDict.ContainsKey(productId))
          {
             return null;
          }
          return ProductsDict[productId];
       }
       /// <summary>
       /// Sorts by category name, and a product with a null productCategory sorts as DefaultCategory.
       /// </summary>
       public static List<ProductModel> GetProductsByCategory()
       {
          if (ProductsDict == null || ProductsDict.Count == 0)
          {
             return null;
          }
          // Sorts on the category object embedded in each product, not on a lookup in the category
          // cache. Example: categories "Tiles", none and "Acoustic" sort as Acoustic, Tiles,
          // Unassigned, using the default string comparer. OrderBy is stable, so products in the
          // same category keep their dictionary order.
          return ProductsDict.Values.OrderBy(product => product.productCategory != null ? product.productCategory.name : DefaultCategory).ToList();
       }
       public static (string, string) GetProductSetNodeData()
       {
          // Sets come from the project node, so the set list follows the current project rather
          // than the workspace.
          string nodeTypeId = RoleData.GetNodeTypeIdByName(ProductSetNodeType.ToString());
          var node = UserData.GetCurrentNode(ProductSetNodeType);
          string nodeId = node != null ? node.id : null;
          return (nodeId, nodeTypeId);
       }
       /// <summary>
       /// Replaces the set cache first, with the same empty-on-failure rule as UpdateProducts.
       /// </summary>
       public static async Task UpdateProductSets()
       {
          ProductSetsDict = new Dictionary<string, ProductSetModel>();
          var nodeData = GetProductSetNodeData();
          string nodeId = nodeData.Item1;
          string nodeTypeId = nodeData.Item2;
          // Unlike the product request, no favourite node is sent here.
          var wrap = await RestService.CAPI.GetProductSetByNodeId(UserData.User.id, nodeId, nodeTypeId, BuildData.GetClientInfo);
          if (!wrap.isSuccess)
          { 
             return;
          }
          if (string.IsNullOrEmpty(wrap.Message))
          {
             return;
          }
          var model = JsonConvert.DeserializeObject<ProductSetsModel>(wrap.Message);
          if (model.productSets == null)
          {
             return;
          }
          foreach (var p in model.productSets)
          {
             // Indexer assignment, so when the response repeats an id the last set stays and
             // nothing throws.
             ProductSetsDict[p.id] = p; 
          }
       }
       public static List<ProductSetModel> GetAllProductSets()
       {
          if (ProductSetsDict == null || ProductSetsDict.Count == 0)
          {
             return null;
          }
          return ProductSetsDict.Values.ToList();
       }
       public static ProductSetModel GetProductSetById(string productSetId)
       {
          if (string.IsNullOrEmpty(productSetId))
          {
             return null;
          }
          if (ProductSetsDict == null || ProductSetsDict.Count == 0)
          {
             return null;
          }
          if (!ProductSetsDict.ContainsKey(productSetId))
          {
             return null;
          }
          return ProductSetsDict[productSetId];
       }
       /// <summary>
       /// Merges sets into the cache by id, like UpdateProductsByIds.
       /// </summary>
       public static async Task UpdateProductSetsByIds(List<string> productSetIds)
       {
          // The same merge rules as UpdateProductsByIds: a null list is skipped, and the cache is
          // created when missing.
          if (productSetIds == null)
          {
             return;
          }
          var wrap = await RestService.CAPI.GetProductSetsByProductSetIds(UserData.User.id, productSetIds, BuildData.GetClientInfo);
          if (!wrap.isSuccess)
          { 
             return;
          }
          if (string.IsNullOrEmpty(wrap.Message))
          {
             return;
          }
          var model = JsonConvert.DeserializeObject<ProductSetsModel>(wrap.Message);
          if (model.productSets == null)
          {
             return;
          }
          if (ProductSetsDict == null)
          {
             ProductSetsDict = new Dictionary<string, ProductSetModel>();
          }
          foreach (var p in model.productSets)
          {
             // Example: cached sets {s1} merged with a response [s1, s2] give {s1 (new copy), s2}.
             if (ProductSetsDict.ContainsKey(p.id))
             {
                ProductSetsDict[p.id] = p;   
             }
             else
             {
                ProductSetsDict.Add(p.id, p);   
             }
          }
       }
       public static (string, string) GetProductCategoryNodeData()
       {
          string nodeTypeId = RoleData.GetNodeTypeIdByName(ProductCategoryNodeType.ToString());
          var node = UserData.GetCurrentNode(ProductCategoryNodeType);
          string nodeId = node != null ? node.id : null;
          return (nodeId, nodeTypeId);
       }
       /// <summary>
       /// Replaces the category cache first; a duplicate id throws on Add.
       /// </summary>
       public static async Task UpdateProductCategories()
       {
          // Replaced before the await, so a GetProductCategoryById call made during the request
          // returns null.
          ProductCatagoriesDict = new Dictionary<string, ProductCategoryModel>();
          var nodeData = GetProductCategoryNodeData();
          string nodeId = nodeData.Item1;
          string nodeTypeId = nodeData.Item2;
          var wrap = await RestService.CAPI.GetProductCategoriesByNodeId(UserData.User.id, nodeId, nodeTypeId, BuildData.GetClientInfo);
          if (!wrap.isSuccess)
          { 
             return;
          }
          if (string.IsNullOrEmpty(wrap.Message))
          {
             return;
          }
          var model = JsonConvert.DeserializeObject<ProductCategoriesModel>(wrap.Message);
          if (model.Categories == null)
          {
             return;
          }
          foreach (var c in model.Categories)
          {
             // Indexer assignment: when the response repeats an id, the last category stays and no
             // exception is raised.
             ProductCatagoriesDict[c.id] = c; 
          }
       }
       public static List<ProductCategoryModel> GetAllProductCategories()
       {
          if (ProductCatagoriesDict == null || ProductCatagoriesDict.Count == 0)
          {
             return null;
          }
          return ProductCatagoriesDict.Values.ToList();
       }
       public static ProductCategoryModel GetProductCategoryById(string productCategoryId)
       {
          if (string.IsNullOrEmpty(productCategoryId))
          {
             return null;
          }
          if (ProductCatagoriesDict == null || ProductCatagoriesDict.Count == 0)
          {
             return null;
          }
          if (!ProductCatagoriesDict.ContainsKey(productCategoryId))
          {
             return null;
          }
          return ProductCatagoriesDict[productCategoryId];
       }
       public static (string, string) GetProductCatalogNodeData()
       {
          string nodeTypeId = RoleData.GetNodeTypeIdByName(ProductCatalogNodeType.ToString());
          var node = UserData.GetCurrentNode(ProductCatalogNodeType);
          string nodeId = node != null ? node.id : null;
          return (nodeId, nodeTypeId);
       }
       /// <summary>
       /// This response is a bare JSON array, not a wrapped object. Duplicate ids keep the first
       /// entry.
       /// </summary>
       public static async Task UpdateProductCatalogs()
       {
          // Replaced before the await, with the same empty-while-pending effect as the other full
          // updates.
          ProductCatalogsDict = new Dictionary<string, ProductCatalogModel>();
          var nodeData = GetProductCatalogNodeData();
          // Only the node id is read from the tuple; the node type id it also holds is left out.
          string nodeId = nodeData.Item1;
          var wrap = 
             await RestService.CAPI.GetProductCatalogByWorkspaceId(
                UserData.User.id, nodeId, true, BuildData.GetClientInfo);
          if (!wrap.isSuccess)
          { 
             return;
          }
          if (string.IsNullOrEmpty(wrap.Message))
          {
             return;
          }
          // The catalogue request is made with the workspace id only; the node type id is not
          // used.
          var model = JsonConvert.DeserializeObject<List<ProductCatalogModel>>(wrap.Message);
          // Deserialization gives null when the body is a JSON null, and the cache then stays
          // empty.
          if (model == null)
          {
             return;
          }
          foreach (var c in model)
          {
             // The first catalogue with a given id is kept. This differs from the products, sets
             // and categories caches, where the last one wins.
             if (!ProductCatalogsDict.ContainsKey(c.id))
             {
                ProductCatalogsDict.Add(c.id, c);   
             }
          }
       }
       public static List<ProductCatalogModel> GetAllProductCatalogs()
       {
          if (ProductCatalogsDict == null || ProductCatalogsDict.Count == 0)
          {
             return null;
          }
          return ProductCatalogsDict.Values.ToList();
       }
       /// <summary>
       /// The same lookup rules as the other getters: an empty id, an empty cache or an unknown id
       /// returns null.
       /// </summary>
       public static ProductCatalogModel GetProductCatalogById(string productCatalogId)
       {
          if (string.IsNullOrEmpty(productCatalogId))
          {
             return null;
          }
          if (ProductCatalogsDict == null || ProductCatalogsDict.Count == 0)
          {
             return null;
          }
          if (!ProductCatalogsDict.ContainsKey(productCatalogId))
          {
             return null;
          }
          return ProductCatalogsDict[productCatalogId];
       }
       public static (string, string) GetProductFavoriteNodeData()
       {
          string nodeTypeId = RoleData.GetNodeTypeIdByName(ProductFavoriteNodeType.ToString());
          var node = UserData.GetCurrentNode(ProductFavoriteNodeType);
          // Favourites use the project node, the same scope as product sets.
          string nodeId = node != null ? node.id : null;
          return (nodeId, nodeTypeId);
       }
       /// <summary>
       /// Returns only whether the request succeeded; no cached product's isFavorite is changed.
       /// </summary>
       public static async Task<bool> AddProductToFavorite(string productId)
       {
          var nodeData = GetProductFavoriteNodeData();
          string nodeId = nodeData.Item1;
          // A null project node id is passed through unchanged; the productId is not checked here
          // either.
          string nodeTypeId = nodeData.Item2;
          var wrap = await RestService.CAPI.AddProductToFavorite(UserData.User.id, productId, nodeId, nodeTypeId, BuildData.GetClientInfo);
          // Only isSuccess is read and the response body is ignored. To see a changed isFavorite
          // on a cached product, UpdateProducts must run again, because that request is the one
          // that sends the favourite node.
          return wrap.isSuccess;
       }
       /// <summary>
       /// Calls UnfavoriteProduct with the same arguments as AddProductToFavorite above.
       /// </summary>
       public static async Task<bool> UnfavoriteFavorite(string productId)
       {
          var nodeData = GetProductFavoriteNodeData();
          string nodeId = nodeData.Item1;
          string nodeTypeId = nodeData.Item2;
          // The result has the same meaning as AddProductToFavorite's: true only when the service
          // reported success, with no local change.
          var wrap = await RestService.CAPI.UnfavoriteProduct(UserData.User.id, productId, nodeId, nodeTypeId, BuildData.GetClientInfo);
          return wrap.isSuccess;
       }
    }
}
