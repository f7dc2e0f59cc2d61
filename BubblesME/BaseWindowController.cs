/*
 * A window node whose controller type is set before base initialisation and which is marked
 * vertically aligned after it.
 */
using FendaTo.Framework;

public class BaseWindowController : BaseNodeController
{
    public static string DefaultControllerType = "Window";

    public override void Init(BaseFactory factory, string uniqueID = "", string templateName = "", bool newNode = false)
    {
        ControllerType = "Window";

        base.Init(factory, uniqueID, templateName, newNode);
        VerticalAligned = true;
    }
}
