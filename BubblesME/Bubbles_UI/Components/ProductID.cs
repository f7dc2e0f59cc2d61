namespace Bubbles_UI.Components
{
    /// <summary>
    /// A product's ui index in the metadata's product table.
    /// </summary>
    public enum ProductID
    {
        ProductMaterialSelector = 1
    }
}
