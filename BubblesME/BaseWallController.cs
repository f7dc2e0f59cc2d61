/*
 * A wall node with a fixed controller type, a Y offset set before base initialisation, and center
 * snapping set after it.
 */
using FendaTo.Framework;
using UnityEngine;

public class BaseWallController : BaseNodeController
{
    public static string DefaultControllerType = "Wall";

    public override void Init(BaseFactory factory, string uniqueID = "", string templateName = "", bool newNode = false)
    {
        OffsetYPosition = 1.3716f;
        ControllerType = "Wall";
        base.Init(factory, uniqueID, templateName, newNode);
        SnappingMode = SnapMode.Center;
    }

    private static Vector3 p = new Vector3(27, 2, -24);
}
