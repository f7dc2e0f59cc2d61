namespace Extrusion_Raw2Type
{
    /// <summary>
    /// The node record of the app, under the name the extrusion code gives it.
    /// </summary>
    public class BaseNodeModel : RestIntegration.BaseNodeModel { }
}
