namespace RestService
{
    /// <summary>
    /// Used to represent a coop assignment between 2 assets
    /// </summary>
    public class AssetAssignment
    {
        /// <summary>
        /// ID of the coop assignment
        /// </summary>
        public string id;

        /// <summary>
        /// ID of an asset involved in an assignment
        /// </summary>
        public string asset1Id;
        
        /// <summary>
        /// ID of an asset involved in an assignment
        /// </summary>
        public string asset2Id;
    }
}
