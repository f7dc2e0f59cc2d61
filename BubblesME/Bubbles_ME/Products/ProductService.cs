/*
 * Forwards product, category and product set requests from UI messages to the REST client, and
 * stores each node's product and product set assignments in that node's attributes. Awake
 * registers handlers for the create, patch, delete and archive messages. Each handler reads its
 * arguments from the message parameters, calls CAPI with the current user's id and client info,
 * and sends a completion message only when the call succeeds. The static assignment helpers read a
 * dictionary from a node attribute, change it, write it back and ask the node's sync component to
 * push the node data. The migration methods copy assignments held as separate backend records into
 * that attribute dictionary, then delete each backend record, undoing the local copy when the
 * delete fails.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using FendaTo.Framework;
using Newtonsoft.Json;
using DraraVel.Eventing;
using RestIntegration;
using RestService;
using NodeType = RestIntegration.NodeType;

namespace Bubbles_ME.Products
{
    /// <summary>
    /// Message handlers only receive messages after Awake has registered them. The static
    /// assignment helpers need no instance and work on whichever BaseNodeController they are given.
    /// </summary>
    public class ProductService : MyMonoBehaviour
    {
        private string MessageEvent;
        private void Awake()
        {
            base.Awake();

            // Manage product
            aja.AddMessageListener(CreateProduct, "CreateProduct");
            // Each listener is matched by its exact message name, so a sender has to use these
            // strings unchanged.
            aja.AddMessageListener(PatchProduct, "PatchProduct");
            aja.AddMessageListener(DeleteProduct, "DeleteProduct");
            // The archive handlers are separate methods, but the product and category ones send
            // the same completion message as their delete handlers.
            aja.AddMessageListener(ArchiveProduct, "ArchiveProduct");

            // Manage category 
            aja.AddMessageListener(CreateProductCategory, "CreateProductCategory");
            aja.AddMessageListener(PatchProductCategory, "PatchProductCategory");
            aja.AddMessageListener(DeleteProductCategory, "DeleteProductCategory");
            aja.AddMessageListener(ArchiveProductCategory, "ArchiveProductCategory");

            // Manage product set  
            aja.AddMessageListener(CreateProductSet, "CreateProductSet");
            aja.AddMessageListener(PatchProductSet, "PatchProductSet");
            aja.AddMessageListener(DeleteProductSet, "DeleteProductSet");
            aja.AddMessageListener(ArchiveProductSet, "ArchiveProductSet");
        }

        #region  Product Functions
        /// <summary>
        /// Parameter 0 must parse as a ProductModel. On failure nothing is sent, so no listener is
        /// told that the request ended.
        /// </summary>
        private async void CreateProduct(string filter, object[] p)
        {
            var product = aja.ParseParam<ProductModel>(p, 0);

            RestService.SimpleWebResult productResponse = await RestService.CAPI.CreateProduct(RestIntegration.UserData.User.id, product, BuildData.GetClientInfo);
            if (productResponse.isSuccess)
            {
                aja.SendMessage("OnProductCreated");
            }
        }

        /// <summary>
        /// Parameters 0 and 1 are the node id and node type, both as strings. The raw
        /// SimpleWebResult is passed on, so listeners parse its Message themselves.
        /// </summary>
        private async void GetProducts(string filter, object[] p)
        {
            var nodeId = aja.ParseParam<string>(p, 0);
            var nodeType = aja.ParseParam<string>(p, 1);

            var result = await RestService.CAPI.GetProductByNodeId(RestIntegration.UserData.User.id, nodeId, nodeType, BuildData.GetClientInfo);
            // A 404 is turned into an empty result before the isSuccess check: the message becomes
            // an empty JSON object and the code becomes 200.
            if (result.Code == 404)
            {
                // Weird adjustment for empty product list 
                result.Message = "{}";
                result.Code = 200;
            }

            if (result.isSuccess)
            {
                aja.SendMessage("GetProductsCompleted", result);
            }
        }

        private async void GetProductById(string filter, object[] p)
        {
            var productId = aja.ParseParam<string>(p, 0);

            // The single id is wrapped in a one-element list because this API call takes a list of
            // product ids. The whole reply is passed on unparsed.
            RestService.SimpleWebResult result = await RestService.CAPI.GetProductsByProductIds(RestIntegration.UserData.User.id, new List<string>() { productId }, BuildData.GetClientInfo);
            if (result.isSuccess)
            {
                aja.SendMessage("GetProductByIdCompleted", result);
            }
        }

        private async void PatchProduct(string filter, object[] p)
        {
            var patchModel = aja.ParseParam<ProductModel>(p, 0);

            // Uses CAPI through the RestService using directive, which is the same client the
            // other handlers name in full.
            var result = await CAPI.PatchProduct(RestIntegration.UserData.User.id, patchModel, BuildData.GetClientInfo);

            if (result.isSuccess)
            {
                aja.SendMessage("OnProductPatched");
            }
            else
            {
                // This is the only handler here with a failure branch. It asks for the ProgressBar
                // popup to be hidden so that the UI is not left showing progress after a failed
                // patch.
                aja.SendMessage("HidePopup", "", "", "ProgressBar");
            }
        }

        private async void DeleteProduct(string filter, object[] p)
        {
            var productId = aja.ParseParam<string>(p, 0);

            var deleteResponse = await RestService.CAPI.DeleteProduct(RestIntegration.UserData.User.id, productId, BuildData.GetClientInfo);
            if (deleteResponse.isSuccess)
            {
                aja.SendMessage("OnProductDeleted");
            }
        }

        private async void ArchiveProduct(string filter, object[] p)
        {
            var productId = aja.ParseParam<string>(p, 0);

            var archiveResponse = await RestService.CAPI.ArchiveProduct(RestIntegration.UserData.User.id, productId, BuildData.GetClientInfo);
            if (archiveResponse.isSuccess)
            {
                // Archiving reports OnProductDeleted, so listeners handle an archived product in
                // the same way as a deleted one.
                aja.SendMessage("OnProductDeleted");
            }
        }
        #endregion

        #region Product Category Functions
        /// <summary>
        /// Parameter 0 must parse as a ProductCategoryModel. Only a successful call sends
        /// OnCategoryCreated.
        /// </summary>
        private async void CreateProductCategory(string filter, object[] p)
        {
            var category = aja.ParseParam<ProductCategoryModel>(p, 0);

            RestService.SimpleWebResult result = await RestService.CAPI.CreateProductCategory(RestIntegration.UserData.User.id, category, BuildData.GetClientInfo);
            if (result.isSuccess)
            {
                aja.SendMessage("OnCategoryCreated");
            }
        }

        private async void GetProductCategories(string filter, object[] p)
        {
            var nodeId = aja.ParseParam<string>(p, 0);
            var nodeType = aja.ParseParam<string>(p, 1);

            var result = await RestService.CAPI.GetProductCategoriesByNodeId(RestIntegration.UserData.User.id, nodeId, nodeType, BuildData.GetClientInfo);
            // Applies the same 404 rewrite as GetProducts, so a node without categories still
            // produces GetCategoriesCompleted with an empty JSON object.
            if (result.Code == 404)
            {
                // Weird adjustment for empty category list 
                result.Message = "{}";
                result.Code = 200;
            }

            if (result.isSuccess)
            {
                aja.SendMessage("GetCategoriesCompleted", result);
            }
        }

        private async void PatchProductCategory(string filter, object[] p)
        {
            var category = aja.ParseParam<ProductCategoryModel>(p, 0);

            RestService.SimpleWebResult result = await RestService.CAPI.PatchProductCategory(RestIntegration.UserData.User.id, category, BuildData.GetClientInfo);
            if (result.isSuccess)
            {
                aja.SendMessage("OnCategoryPatched");
            }
        }

        private async void DeleteProductCategory(string filter, object[] p)
        {
            var categoryId = aja.ParseParam<string>(p, 0);

            RestService.SimpleWebResult result = await RestService.CAPI.DeleteProductCategory(RestIntegration.UserData.User.id, categoryId, BuildData.GetClientInfo);
            if (result.isSuccess)
            {
                aja.SendMessage("OnCategoryDeleted");
            }
        }

        private async void ArchiveProductCategory(string filter, object[] p)
        {
            var categoryId = aja.ParseParam<string>(p, 0);

            RestService.SimpleWebResult result = await RestService.CAPI.ArchiveProductCategory(RestIntegration.UserData.User.id, categoryId, BuildData.GetClientInfo);
            if (result.isSuccess)
            {
                // Archiving a category sends OnCategoryDeleted, the same message as deleting one.
                aja.SendMessage("OnCategoryDeleted");
            }
        }
        #endregion

        #region Product Set Functions
        private async void CreateProductSet(string filter, object[] p)
        {
            // Parameter 0 must parse as a ProductSetModel.
            var set = aja.ParseParam<ProductSetModel>(p, 0);

            RestService.SimpleWebResult productSetResponse = await RestService.CAPI.CreateProductSet(RestIntegration.UserData.User.id, set, BuildData.GetClientInfo);
            if (productSetResponse.isSuccess)
            {
                aja.SendMessage("OnProductSetCreated");
            }
        }

        private async void GetProductSets(string filter, object[] p)
        {
            var nodeId = aja.ParseParam<string>(p, 0);
            var nodeType = aja.ParseParam<string>(p, 1);

            var result = await RestService.CAPI.GetProductSetByNodeId(RestIntegration.UserData.User.id, nodeId, nodeType, BuildData.GetClientInfo);
            // Applies the same 404 rewrite as GetProducts, so a node without product sets still
            // produces GetProductSetsCompleted.
            if (result.Code == 404)
            {
                // Weird adjustment for empty product set list 
                result.Message = "{}";
                result.Code = 200;
            }

            if (result.isSuccess)
            {
                aja.SendMessage("GetProductSetsCompleted", result);
            }
        }

        private async void PatchProductSet(string filter, object[] p)
        {
            var patchModel = aja.ParseParam<ProductSetModel>(p, 0);

            RestService.SimpleWebResult result = await RestService.CAPI.PatchProductSet(RestIntegration.UserData.User.id, patchModel, BuildData.GetClientInfo);
            if (result.isSuccess)
            {
                aja.SendMessage("OnProductSetPatched");
            }
        }

        private async void DeleteProductSet(string filter, object[] p)
        {
            var productSetId = aja.ParseParam<string>(p, 0);

            RestService.SimpleWebResult result = await RestService.CAPI.DeleteProductSet(RestIntegration.UserData.User.id, productSetId, BuildData.GetClientInfo);
            if (result.isSuccess)
            {
                aja.SendMessage("OnProductSetDeleted");
            }
        }

        private async void ArchiveProductSet(string filter, object[] p)
        {
            var productSetId = aja.ParseParam<string>(p, 0);

            RestService.SimpleWebResult result = await RestService.CAPI.ArchiveProductSet(RestIntegration.UserData.User.id, productSetId, BuildData.GetClientInfo);
            if (result.isSuccess)
            {
                // Archiving a product set sends OnProductSetDeleted, the same message as deleting
                // one.
                aja.SendMessage("OnProductSetDeleted");
            }
        }
        #endregion

        /// <summary>
        /// Gets all the PRODUCT ASSIGNMENTS saved in the node attributes.
        /// Natural keys: productId -> TruncatedProductAssignment
        /// </summary>
        /// <param name="nodeController">Node Controller of the node to which product assignment model is related too</param>
        /// <returns></returns>
        public static Dictionary<string, TruncatedProductAssignment> GetAllProductAssignments(BaseNodeController nodeController)
        {
            if (nodeController == null)
            {
                UnityEngine.Debug.LogError("Given BaseNodeController cannot be null");
                // A null controller gives null rather than an empty dictionary, so callers must
                // check for null before reading the result.
                return null;
            }

            // A fresh empty dictionary is passed as the default for a node that does not have the
            // ProductAssignments attribute yet.
            return nodeController.GetObjectProperty<Dictionary<string, TruncatedProductAssignment>>("ProductAssignments", new Dictionary<string, TruncatedProductAssignment>());
        }

        /// <summary>
        /// Adds an assignment, or merges it into an existing one with the same productId. It
        /// returns false without changing anything when the controller or the model is null, or
        /// when the id is empty.
        /// </summary>
        public static bool CreateProductAssignment(BaseNodeController nodeController, TruncatedProductAssignment productAssignment)
        {
            if (nodeController == null || productAssignment == null)
            {
                return false;
            }

            // The productId is the dictionary key, so an empty id is rejected instead of being
            // stored.
            if (string.IsNullOrEmpty(productAssignment.productId))
            {
                return false;
            }

            var productAssignments = nodeController.GetObjectProperty<Dictionary<string, TruncatedProductAssignment>>("ProductAssignments", new Dictionary<string, TruncatedProductAssignment>());

            if (productAssignments.ContainsKey(productAssignment.productId))
            {
                // For an existing entry only the quantity is added and the new model's notes are
                // dropped. For example, a stored quantity of 3 plus an incoming 2 gives 5.
                productAssignments[productAssignment.productId].quantity += productAssignment.quantity;
            }
            else
            {
                productAssignments.Add(productAssignment.productId, productAssignment);
            }

            // The whole dictionary is written back under the same attribute key that it was read
            // from.
            nodeController.SetObjectProperty("ProductAssignments", productAssignments);

            // Update to backend
            if (nodeController.NodeSyncComponent != null)
            {
                // This is reached only when the node has a sync component. Without one, the
                // attribute changes locally and nothing is sent to the backend.
                nodeController.NodeSyncComponent.UpdateNodeData();
            }
            return true;
        }

        /// <summary>
        /// Replaces the stored assignment completely, so the quantity is absolute and not added.
        /// For example, a stored 5 patched with 2 becomes 2.
        /// </summary>
        public static bool PatchProductAssignment(BaseNodeController nodeController, TruncatedProductAssignment productAssignment, string productId)
        {
            if (nodeController == null || productAssignment == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(productId))
            {
                return false;
            }

            var productAssignments = nodeController.GetObjectProperty<Dictionary<string, TruncatedProductAssignment>>("ProductAssignments", new Dictionary<string, TruncatedProductAssignment>());

            // A patch cannot create an entry. A missing key is logged and gives false.
            if (!productAssignments.ContainsKey(productId))
            {
                UnityEngine.Debug.LogError("This Product Assignment does not exist anymore");
                return false;
            }

            // The model's own productId must equal the key it is stored under, which keeps each
            // key and its payload consistent.
            if (productAssignment.productId != productId)
            {
                UnityEngine.Debug.LogError("Something went wrong! The productId does not match with productId in assignment model.");
                return false;
            }

            productAssignments[productId] = productAssignment;

            nodeController.SetObjectProperty("ProductAssignments", productAssignments);

            // Update to backend
            if (nodeController.NodeSyncComponent != null)
            {
                nodeController.NodeSyncComponent.UpdateNodeData();
            }
            return true;
        }

        /// <summary>
        /// Returns false for an empty id, a null controller or an id that is not stored. In those
        /// cases nothing is written or synced.
        /// </summary>
        public static bool DeleteProductAssignment(BaseNodeController nodeController, string productId)
        {
            if (string.IsNullOrEmpty(productId))
            {
                return false;
            }

            if (nodeController == null)
            {
                return false;
            }

            var productAssignments = nodeController.GetObjectProperty<Dictionary<string, TruncatedProductAssignment>>("ProductAssignments", new Dictionary<string, TruncatedProductAssignment>());
            if (!productAssignments.ContainsKey(productId))
            {
                return false;
            }

            productAssignments.Remove(productId);

            // When the last entry has been removed, the attribute is removed instead of being
            // stored empty. Reading it afterwards falls back to the default empty dictionary.
            if (productAssignments.Count > 0)
            {
                nodeController.SetObjectProperty("ProductAssignments", productAssignments);
            }
            else
            {
                // 0 Assignments are present
                nodeController.RemoveObjectProperty("ProductAssignments");
            }

            // Update to backend
            if (nodeController.NodeSyncComponent != null)
            {
                nodeController.NodeSyncComponent.UpdateNodeData();
            }
            return true;
        }

        /// <summary>
        /// Gets all the PRODUCT SET ASSIGNMENTS saved in the node attributes.
        /// Natural keys: productSetId -> TruncatedProductSetAssignment
        /// </summary>
        /// <param name="nodeController">Node Controller of the node to which product assignment model is related too</param>
        /// <returns></returns>
        public static Dictionary<string, TruncatedProductSetAssignment> GetAllProductSetAssignments(BaseNodeController nodeController)
        {
            if (nodeController == null)
            {
                UnityEngine.Debug.LogError("Given BaseNodeController cannot be null");
                return null;
            }

            // Works like GetAllProductAssignments, but uses the ProductSetAssignments attribute,
            // keyed by productSetId.
            return nodeController.GetObjectProperty<Dictionary<string, TruncatedProductSetAssignment>>("ProductSetAssignments", new Dictionary<string, TruncatedProductSetAssignment>());
        }

        /// <summary>
        /// Follows the same merge rules as CreateProductAssignment: a duplicate productSetId only
        /// adds its quantity to the stored entry.
        /// </summary>
        public static bool CreateProductSetAssignment(BaseNodeController nodeController, TruncatedProductSetAssignment productSetAssignment)
        {
            if (nodeController == null || productSetAssignment == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(productSetAssignment.productSetId))
            {
                return false;
            }

            var productSetAssignments = nodeController.GetObjectProperty<Dictionary<string, TruncatedProductSetAssignment>>("ProductSetAssignments", new Dictionary<string, TruncatedProductSetAssignment>());
            if (productSetAssignments.ContainsKey(productSetAssignment.productSetId))
            {
                // For example, a stored quantity of 4 plus an incoming 1 gives 5.
                productSetAssignments[productSetAssignment.productSetId].quantity += productSetAssignment.quantity;
            }
            else
            {
                productSetAssignments.Add(productSetAssignment.productSetId, productSetAssignment);
            }

            nodeController.SetObjectProperty("ProductSetAssignments", productSetAssignments);

            // Update to backend
            if (nodeController.NodeSyncComponent != null)
            {
                nodeController.NodeSyncComponent.UpdateNodeData();
            }
            return true;
        }

        /// <summary>
        /// Follows the same rules as PatchProductAssignment: the key must already exist and must
        /// equal the model's productSetId, and the stored entry is replaced as a whole.
        /// </summary>
        public static bool PatchProductSetAssignment(BaseNodeController nodeController, TruncatedProductSetAssignment productSetAssignment, string productSetId)
        {
            if (nodeController == null || productSetAssignment == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(productSetId))
            {
                return false;
            }

            var productSetAssignments = nodeController.GetObjectProperty<Dictionary<string, TruncatedProductSetAssignment>>("ProductSetAssignments", new Dictionary<string, TruncatedProductSetAssignment>());

            if (!productSetAssignments.ContainsKey(productSetId))
            {
                UnityEngine.Debug.LogError("This Product Set Assignment does not exist anymore");
                return false;
            }

            if (productSetAssignment.productSetId != productSetId)
            {
                UnityEngine.Debug.LogError("Something went wrong! The productSetId does not match with productSetId in assignment model.");
                return false;
            }

            productSetAssignments[productSetId] = productSetAssignment;

            nodeController.SetObjectProperty("ProductSetAssignments", productSetAssignments);

            // Update to backend
            if (nodeController.NodeSyncComponent != null)
            {
                nodeController.NodeSyncComponent.UpdateNodeData();
            }
            return true;
        }

        public static bool DeleteProductSetAssignment(BaseNodeController nodeController, string productSetId)
        {
            if (string.IsNullOrEmpty(productSetId))
            {
                return false;
            }

            if (nodeController == null)
            {
                return false;
            }

            var productSetAssignments = nodeController.GetObjectProperty<Dictionary<string, TruncatedProductSetAssignment>>("ProductSetAssignments", new Dictionary<string, TruncatedProductSetAssignment>());
            if (!productSetAssignments.ContainsKey(productSetId))
            {
                // Unlike DeleteProductAssignment, an id that is not stored counts as success here.
                // It returns true without writing or syncing anything.
                return true;
            }

            productSetAssignments.Remove(productSetId);

            // When the last set assignment is gone, the attribute is removed rather than stored
            // empty.
            if (productSetAssignments.Count > 0)
            {
                nodeController.SetObjectProperty("ProductSetAssignments", productSetAssignments);
            }
            else
            {
                // 0 Assignments are present
                nodeController.RemoveObjectProperty("ProductSetAssignments");
            }

            // Update to backend
            if (nodeController.NodeSyncComponent != null)
            {
                nodeController.NodeSyncComponent.UpdateNodeData();
            }
            return true;
        }

        /// <summary>
        /// Reads the assignments that are stored as separate backend records for this node. It
        /// gives null for a null node or a failed request, so callers cannot tell these two cases
        /// apart.
        /// </summary>
        public static async Task<List<ProductAssignmentModel>> GetAllOldProductAssignments(NodeModel node)
        {
            if (node == null)
            {
                UnityEngine.Debug.LogError("Node cannot be null!");
                return null;
            }

            var nodeId = node.UuId;
            // The backend expects a node type id, so the node's type name is mapped to that id
            // first.
            var nodeType = RoleData.GetNodeTypeIdByName(node.Type.ToString());
            var result = await RestService.CAPI.GetProductAssignmentByNodeId(RestIntegration.UserData.User.id, nodeId, nodeType, BuildData.GetClientInfo);

            if (!result.isSuccess)
            {
                return null;
            }

            // On success, the response body is deserialized from JSON, and only its list of
            // assignments is returned.
            var response = JsonConvert.DeserializeObject<ProductAssignmentsModel>(result.Message);
            return response.productAssignments;
        }

        public static async Task<List<ProductSetAssignmentModel>> GetAllOldProductSetAssignments(NodeModel node)
        {
            if (node == null)
            {
                UnityEngine.Debug.LogError("Node cannot be null!");
                return null;
            }

            var nodeId = node.UuId;
            // The node type is mapped to an id in the same way as in GetAllOldProductAssignments.
            var nodeType = RoleData.GetNodeTypeIdByName(node.Type.ToString());
            var result = await RestService.CAPI.GetProductSetAssignmentByNodeId(RestIntegration.UserData.User.id, nodeId, nodeType, BuildData.GetClientInfo);

            if (!result.isSuccess)
            {
                return null;
            }

            var response = JsonConvert.DeserializeObject<ProductSetAssignmentsModel>(result.Message);
            return response.productSetAssignments;
        }

        /// <summary>
        /// Copies each backend product assignment into the node attribute and then deletes that
        /// backend record. The records are handled one at a time, and each one awaits its delete.
        /// </summary>
        public static async Task MigrateProductAssignmentsToAttributeField(BaseNodeController nodeController)
        {
            if (nodeController == null)
            {
                UnityEngine.Debug.LogError("Node Controller cannot be null!");
                return;
            }

            // The node is read from the controller's sync component, which supplies the id and
            // type used for the lookup.
            var productAssignments = await GetAllOldProductAssignments(nodeController.NodeSyncComponent.Node);
            if (productAssignments == null || productAssignments.Count == 0)
            {
                return;
            }

            foreach (var productAssignment in productAssignments)
            {
                // The backend record's own id is not stored in the attribute. Only productId,
                // quantity and notes are copied.
                var model = new TruncatedProductAssignment
                {
                    productId = productAssignment.productId,
                    quantity = productAssignment.quantity,
                    notes = productAssignment.notes
                };

                // This is recorded before the create step, because creating merges into an
                // existing entry. It decides which undo is applied if the backend delete fails.
                var existed = !string.IsNullOrEmpty(model.productId) && GetAllProductAssignments(nodeController).ContainsKey(model.productId);
                // The create step gives false for an empty productId. Such a record is skipped,
                // and its backend copy is not deleted.
                if (CreateProductAssignment(nodeController, model))
                {
                    // The backend record is deleted by its own id, and only after the local copy
                    // has been written.
                    var deleteResult = await RestService.CAPI.DeleteProductAssignment(RestIntegration.UserData.User.id, productAssignment.id, BuildData.GetClientInfo);
                    // The backend record remains, so the local copy is taken back out to keep a later run from adding it again
                    if (!deleteResult.isSuccess)
                    {
                        // Undo example: a local quantity of 3 became 5 after merging a record of
                        // 2, and adding -2 brings it back to 3. A key that was new is removed
                        // completely.
                        if (existed)
                            CreateProductAssignment(nodeController, new TruncatedProductAssignment { productId = model.productId, quantity = -model.quantity });
                        else
                            DeleteProductAssignment(nodeController, model.productId);
                    }
                }
            }
        }

        /// <summary>
        /// Migrates product set assignments in the same way as
        /// MigrateProductAssignmentsToAttributeField, copying productSetId and quantity only.
        /// </summary>
        public static async Task MigrateProductSetAssignmentsToAttributeField(BaseNodeController nodeController)
        {
            if (nodeController == null)
            {
                UnityEngine.Debug.LogError("Node Controller cannot be null!");
                return;
            }

            var productSetAssignments = await GetAllOldProductSetAssignments(nodeController.NodeSyncComponent.Node);
            if (productSetAssignments == null || productSetAssignments.Count == 0)
            {
                return;
            }

            foreach (var productSetAssignment in productSetAssignments)
            {
                var model = new TruncatedProductSetAssignment
                {
                    productSetId = productSetAssignment.productSetId,
                    quantity = productSetAssignment.quantity
                };

                // This is taken before the create step so that the undo below can tell a merge
                // from a new entry.
                var existed = !string.IsNullOrEmpty(model.productSetId) && GetAllProductSetAssignments(nodeController).ContainsKey(model.productSetId);
                if (CreateProductSetAssignment(nodeController, model))
                {
                    var deleteResult = await RestService.CAPI.DeleteProductSetAssignment(RestIntegration.UserData.User.id, productSetAssignment.id, BuildData.GetClientInfo);
                    // The backend record remains, so the local copy is taken back out to keep a later run from adding it again
                    if (!deleteResult.isSuccess)
                    {
                        // Undo example: a set quantity of 1 merged with 2 becomes 3, and adding -2
                        // restores 1.
                        if (existed)
                            CreateProductSetAssignment(nodeController, new TruncatedProductSetAssignment { productSetId = model.productSetId, quantity = -model.quantity });
                        else
                            DeleteProductSetAssignment(nodeController, model.productSetId);
                    }
                }
            }
        }
    }
}
