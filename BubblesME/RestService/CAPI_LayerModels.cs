namespace RestService
{
    /// <summary>
    /// Represents the rest layer model
    /// </summary>
    public class RestLayerModel
    {
        /// <summary>
        /// The ID of the layer model
        /// </summary>
        public string id;

        /// <summary>
        /// Name of the layer
        /// </summary>
        public string name;

        /// <summary>
        /// ID of the node the layer is stored on
        /// </summary>
        public string nodeId;

        /// <summary>
        /// ID of the node type the layer is stored on
        /// </summary>
        public string nodeTypeId;

        /// <summary>
        /// The ID of the layer this layer is contained within
        /// </summary>
        public string parentLayerId;
        
        /// <summary>
        /// The ID of the ruleset that this layer belongs to
        /// </summary>
        public string layerRulesetId;
    }
    
    /// <summary>
    /// Represents a layer ruleset(group of layers)
    /// </summary>
    public class LayerRuleset
    {
        /// <summary>
        /// The ID of the layer model
        /// </summary>
        public string id;
        
        /// <summary>
        /// Name of the ruleset
        /// </summary>
        public string name;
        
        /// <summary>
        /// The flag to mark a ruleset as default
        /// </summary>
        public bool isDefault;

        /// <summary>
        /// The ID of the workspace the ruleset belongs to
        /// </summary>
        public string workspaceId;
    }
    
    /// <summary>
    /// Represents a layer asset mapping entity
    /// </summary>
    public class LayerAssetMapping
    {
        /// <summary>
        /// The ID of the mapping
        /// </summary>
        public string id;

        /// <summary>
        /// Asset type id
        /// </summary>
        public string assetTypeId;
        
        /// <summary>
        /// The id of the layer
        /// </summary>
        public string layerId;
    }
}
