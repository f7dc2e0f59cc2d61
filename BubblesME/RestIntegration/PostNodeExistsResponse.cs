namespace RestIntegration
{
    /// <summary>
    /// The answer to a node existence check for the current user.
    /// </summary>
    public class PostNodeExistsResponse
    {
        public bool userCanAccess { get; set; }
    }
}
