/*
 * Raycast helpers that turn a screen ray into a surface rotation or a world point, using whatever
 * the layer mask hits first.
 */
using UnityEngine;

public class SpacialFunctions
{
    public static Quaternion FindRotationToPlane(Vector2 screenPosition, Camera camera, int layerMask)
    {
        Quaternion q = Quaternion.identity;
        RaycastHit rh;

        // Find screen position on the floor plane  
        Ray ray = camera.ScreenPointToRay(screenPosition);
        if (Physics.Raycast(ray, out rh, Mathf.Infinity, layerMask))
        {
            // LookRotation aims +Z along the hit normal, and the extra 90° turn about X moves that
            // alignment onto +Y, so the result's up axis matches the surface. A miss returns
            // identity.
            q = Quaternion.LookRotation(rh.normal) * Quaternion.Euler(90, 0, 0);
        }

        return q;
    }

    public static RestIntegration.Point3 GetWorldPosition(Ray ray, int layerMask, float offsetHeight = 0)
    {
        RestIntegration.Point3 returnValue = null;

        RaycastHit rh;
        if (UnityEngine.Physics.Raycast(ray, out rh, Mathf.Infinity, layerMask))
        {
            returnValue = new RestIntegration.Point3(rh.point);

            if (offsetHeight != 0)
            {
                float y = ray.origin.y;

                // The point is pulled back along the ray toward its origin. For example, an origin
                // at height 10 with an offset of 2 gives a ratio of 0.8, which lands at height 2
                // for a hit at height 0.
                float ratio = (y - offsetHeight) / y;

                Vector3 diff = (rh.point - ray.origin) * ratio;

                returnValue = new RestIntegration.Point3(ray.origin + diff);

            }
        }
        return returnValue;
    }

    /// <summary>
    /// Uses the same offset math as GetWorldPosition, but returns a Vector3 and signals a miss with
    /// null.
    /// </summary>
    public static Vector3? GetWorldPositionVector(Ray ray, int layerMask, float offsetHeight = 0)
    {
        Vector3 returnValue = Vector3.zero;
        RaycastHit rh;

        if (Physics.Raycast(ray, out rh, Mathf.Infinity, layerMask))
        {
            returnValue = rh.point;

            if (offsetHeight != 0)
            {
                float y = ray.origin.y;

                float ratio = (y - offsetHeight) / y;

                Vector3 diff = (rh.point - ray.origin) * ratio;

                returnValue = ray.origin + diff;
            }
            return returnValue;
        }
        return null;
    }
}
