using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static FOVVisualizerHelpers;

/// <summary>
/// Updates a clipping plane mesh based on given rim points, simulating FOV clipping.
/// Manages the mesh components used to render the clip plane.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class FOVClipPlane : MonoBehaviour
{
    [Header("Tint Settings")] [Tooltip("Color tint applied to the clip plane material.")]
    public Color TintColor = new (0.5f, 0.5f, 0.5f, 0.3765f); // RGBA: 96/255 ≈ 0.3765 opacity

    
    private Mesh           _mesh;
    private MeshFilter     _meshFilter;
    private MeshRenderer   _meshRenderer;
    private MaterialPropertyBlock _propertyBlock;

    #region Debug / Visualization helpers
    private List<Vector3> _debugRimPoints;
    private const float COLLINEARITY_TOLERANCE = 1e-5f;
    private const float DEGENERATE_TOLERANCE = 0.00000001f;
    #endregion

    private void Awake()
    {
        _meshFilter = GetComponent<MeshFilter>();
        _meshRenderer = GetComponent<MeshRenderer>();

        _mesh = new Mesh { name = "FOV Clip Plane Mesh" };
        _mesh.MarkDynamic();
        _meshFilter.mesh = _mesh;
        _meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        
        // Use a property block instead of instancing the material for performance and clean prefab data.
        _propertyBlock = new MaterialPropertyBlock();
        // Reads the existing block first so that other properties set on this renderer are kept.
        // Only _BaseColor is overwritten.
        _meshRenderer.GetPropertyBlock(_propertyBlock);
        _propertyBlock.SetColor("_BaseColor", TintColor);
        _meshRenderer.SetPropertyBlock(_propertyBlock);
    }

    /// <summary>
    /// Updates the clipping plane mesh based on the provided rim points and transform.
    /// This method generates a new mesh that follows the specified rim points,
    /// adjusting for obstructions and maximum distance. It also applies the base material
    /// and configures the mesh filter for rendering.
    /// </summary>
    /// <param name="rimPoints">List of 3D points defining the rim of the clipping plane.</param>
    /// <param name="parentTransform">The parent transform to follow for position and orientation.</param>
    /// <param name="maxDistance">Maximum allowed distance from the parent transform to the rim points.</param>
    /// <param name="baseMaterial">The material to apply to the clip plane mesh.</param>
    /// <param name="obstructionMask">Layer mask for detecting obstructions between the parent and rim points.</param>
    public void UpdateClipPlane(List<Vector3> rimPoints, Transform parentTransform, float maxDistance, Material baseMaterial, LayerMask obstructionMask)
    {
        _meshRenderer.sharedMaterial = baseMaterial;

        // Clear mesh first to prevent "Some indices are referencing out of bounds vertices" warning
        _mesh.Clear();

        // Fewer than 3 points cannot form a polygon, so the mesh is left empty.
        if (rimPoints == null || rimPoints.Count < 3)
        {
            Debug.Log("Insufficient rim points for clip plane. Clearing mesh.");

            // Clear the mesh filter
            ClearMeshFilter();
            return;
        }

        Vector3 parentPos = parentTransform.position;
        Vector3 forward = parentTransform.forward;
        Vector3 firstRim = rimPoints[0];
        Vector3 lastRim = rimPoints.Last();

        List<Vector3> farthestRimPoints = new List<Vector3>();
        // The first and last rim points are skipped. They become the shared ends of the outer rim
        // and the pulled-back return path.
        for (int i = 1; i < rimPoints.Count - 1; i++)
        {
            Vector3 rimPoint = rimPoints[i];

            // This is the camera forward flattened onto the horizontal plane, despite its name.
            // The ray is cast along it from each rim point. It becomes zero if the camera looks
            // straight up or down.
            Vector3 toCamera = Vector3.ProjectOnPlane(forward, Vector3.up).normalized;

            // Compute max allowed projection along FOV plane
            Vector3 clampedRimPoint = ProjectToCameraPlane(rimPoint, toCamera, parentPos, forward, maxDistance);
            // Limits the raycast to the gap between the rim point and its clamped projection, so
            // hits beyond that projection are ignored.
            float maxAllowableDist = Vector3.Distance(rimPoint, clampedRimPoint);

            // We will try to find a point that is Indeed Blocking out all vision from the camera.
            // If we can find that then we'll add it to our list, and we'll get a new ceiling!
            if (Physics.Raycast(rimPoint, toCamera, out RaycastHit hit, maxAllowableDist, obstructionMask))
            {
                farthestRimPoints.Add(hit.point);
                Debug.DrawLine(rimPoint, hit.point, UnityEngine.Color.red);
            }
            else
            {
                farthestRimPoints.Add(clampedRimPoint);
                Debug.DrawLine(rimPoint, clampedRimPoint, UnityEngine.Color.red);
            }
        }

        // Reversing the pulled-back points makes the loop run out along the rim and back along
        // them, giving one closed, non-crossing outline.
        farthestRimPoints.Reverse();
        var loopPoints = new List<Vector3> { firstRim };
        loopPoints.AddRange(rimPoints.Skip(1).Take(rimPoints.Count - 2));
        loopPoints.Add(lastRim);
        loopPoints.AddRange(farthestRimPoints);

        // Degenerate points are removed before triangulation. Duplicates or collinear points would
        // produce zero-area triangles.
        RemoveDuplicates(loopPoints, DEGENERATE_TOLERANCE);
        RemoveCollinear(loopPoints, COLLINEARITY_TOLERANCE);

        // Cleanup can shrink a valid input below 3 points, so the count is checked again here.
        if (loopPoints.Count < 3)
        {
            Debug.LogWarning("Clip-plane polygon collapsed to < 3 points – skipping triangulation.");
            ClearMeshFilter();
            return;
        }

        _debugRimPoints = loopPoints;

        var (cleanedLoop, loopIndexData) = CleanAndPrepareLoop(loopPoints, parentTransform);
        var triangles = TriangulateLoop(cleanedLoop, loopIndexData, parentTransform);

        _mesh.SetVertices(cleanedLoop);
        _mesh.SetTriangles(triangles, 0);
        _mesh.RecalculateNormals();
        _mesh.RecalculateBounds();

        if (_meshFilter != null)
        {
            // Setting the mesh to null first makes the filter pick up the rebuilt mesh.
            _meshFilter.mesh = null;   // force Unity to realise we mean it
            _meshFilter.mesh = _mesh;  // now assign
        }
    }

    /// <summary>
    /// Clears the current mesh filter.
    /// </summary>
    private void ClearMeshFilter()
    {
        // Clear the mesh filter if it exists
        // Set mesh to null to clear it instead
        if (_meshFilter != null)
        {
            _meshFilter.mesh = null;
        }
    }
    
}
