/*
 * Draws the camera's view volume each frame with a 16-point LineRenderer. Rays through the four
 * viewport corners give three points per corner: the near-plane origin, a point at focusDistance,
 * and a point 10 units out. The last points join the focusDistance points into a closed rectangle.
 * Start must run before the first Update, because it caches the Camera and sizes the line.
 * UpdateFocusDistance moves the drawn focus plane.
 */
using UnityEngine;

public class CameraRaycast : MonoBehaviour
{
    /// <summary>
    /// Distance along each corner ray where the focus rectangle is drawn. It is 2 units until
    /// UpdateFocusDistance sets another value.
    /// </summary>
    private float focusDistance = 2.0f;
    private Camera cam;
    public LineRenderer lineRenderer;

	void Start()
    {
        cam = GetComponent<Camera>();
        lineRenderer.positionCount = 16;
	}

	void Update()
    {
        RaycastCorners();
	}

    private void RaycastCorners()
    {
        // Get camera corners
        Ray bottomLeft = cam.ViewportPointToRay(new Vector3(0, 0, 0));
        Ray bottomRight = cam.ViewportPointToRay(new Vector3(1, 0, 0));
        Ray topRight = cam.ViewportPointToRay(new Vector3(1, 1, 0));
        Ray topLeft = cam.ViewportPointToRay(new Vector3(0, 1, 0));

        lineRenderer.SetPosition(0, bottomLeft.origin);
        lineRenderer.SetPosition(1, bottomLeft.origin + (bottomLeft.direction * focusDistance));
        lineRenderer.SetPosition(2, bottomLeft.origin + (bottomLeft.direction * 10));

        lineRenderer.SetPosition(3, bottomRight.origin);
        lineRenderer.SetPosition(4, bottomRight.origin + (bottomRight.direction * focusDistance));
        lineRenderer.SetPosition(5, bottomRight.origin + (bottomRight.direction * 10));

        lineRenderer.SetPosition(6, topRight.origin);
        lineRenderer.SetPosition(7, topRight.origin + (topRight.direction * focusDistance));
        lineRenderer.SetPosition(8, topRight.origin + (topRight.direction * 10));

        lineRenderer.SetPosition(9, topLeft.origin);
        // Top-left goes out to 10 first and then back to its focus point, so the single strip
        // continues from there. Points 11 to 15 trace the rectangle: top-left, bottom-left,
        // bottom-right, top-right and back to top-left.
        lineRenderer.SetPosition(10, topLeft.origin + (topLeft.direction * 10));
        lineRenderer.SetPosition(11, topLeft.origin + (topLeft.direction * focusDistance));
        lineRenderer.SetPosition(12, bottomLeft.origin + (bottomLeft.direction * focusDistance));
        lineRenderer.SetPosition(13, bottomRight.origin + (bottomRight.direction * focusDistance));
        lineRenderer.SetPosition(14, topRight.origin + (topRight.direction * focusDistance));
        lineRenderer.SetPosition(15, topLeft.origin + (topLeft.direction * focusDistance));
    }

    public void UpdateFocusDistance(float dist)
    {
        focusDistance = dist;
    }
}
