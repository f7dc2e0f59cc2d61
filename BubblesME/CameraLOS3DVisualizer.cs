/*
 * Builds a translucent 3D view cone for a camera, cut off by a ceiling height, a floor plane and
 * physics obstacles. Each LateUpdate, UpdateMesh sweeps rays around the cone's rim with
 * SubdivideAngle, which splits angular segments where neighbouring hits differ. Each ray goes
 * through RaycastAndClip, which ends it at the ceiling, the floor or the first collider. The hits
 * are merged by angle, flattened to a contour, cleaned of collinear points and fanned from the
 * apex into the mesh. Hits clipped by the ceiling or floor also go to optional child FOVClipPlane
 * objects.
 */
using System.Collections.Generic;
using System.Linq;

using Pathfinding.Poly2Tri;

using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Rendering;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class CameraLOS3DVisualizer : MonoBehaviour
{
    public float FovAngle
    {
        get { return _fovAngle; }
        set
        {
            // An unchanged angle skips the rebuild; any other value rebuilds the cone at once
            // instead of waiting for LateUpdate.
            if (_fovAngle != value)
            {
                _fovAngle = value;
                UpdateMesh();
            }
        }
    }
    
    public float FocalLength
    {
        get { return _focalLength; }
        set
        {
            // Dividing by 3.28084 feet per metre means callers pass feet and the stored value is
            // metres. The equality check is made after the conversion.
            value /= 3.28084f;
            if (_focalLength == value)
            {
                return;
            }

            _focalLength = value;
            UpdateMesh();
        }
    }
    
    public float CeilingHeight
    {
        get { return _ceilingHeight; }
        set
        {
            // Zero is treated as unset and becomes 9 feet, about 2.743 m after conversion.
            if (value == 0)
            {
                value = 9f;
            }

            value /= 3.28084f;
            if (_ceilingHeight == value)
            {
                return;
            }

            _ceilingHeight = value;
            UpdateMesh();
        }
    }
    
    /// <summary>
    /// This is the full apex angle of the cone. UpdateMesh halves it to get the angle between the
    /// cone's axis and each rim ray.
    /// </summary>
    [Header("Base Cone Settings")]
    [Tooltip("The angle of the camera's field of view (FOV) in degrees.")]
    [SerializeField]
    private float _fovAngle = 60.0f;
    
    [Tooltip("The maximum distance the camera can see (in feet).")]
    [SerializeField]
    private float _focalLength = 5.0f;
    
    [Tooltip("The height of the ceiling that the camera's FOV is bounded by (in feet).")]
    [SerializeField]
    private float _ceilingHeight = 2.0f;
    
    [Tooltip("Toggle planar mesh at the ceiling intersection.")]
    [SerializeField, FormerlySerializedAs("_showClipPlane")]
    private bool _showClipPlaneCeiling = true;
    
    [Tooltip("Toggle planar mesh at the floor intersection.")]
    [SerializeField]
    private bool _showClipPlaneFloor = true;
    
    [SerializeField]
    private Color _fovColor = new Color(0.169f, 0.667f, 0.800f, 0.5f);
    
    [Header("Sampling & Resolution")]
    [Tooltip("Initial number of angular samples before subdivision.")]
    [SerializeField]
    private int _baseSamples = 36;
    
    [Tooltip("Maximum number of times an angular segment can be subdivided.")]
    [SerializeField]
    private int _maxSubdivisions = 3;
    
    [Tooltip("World distance between adjacent hits to trigger subdivision.")]
    [SerializeField]
    private float _subdivisionDistanceThreshold = 0.5f;
    
    [Tooltip("Angle difference (degrees) between adjacent hit normals to trigger subdivision.")]
    [SerializeField]
    private float _subdivisionNormalThreshold = 30.0f;
    
    [SerializeField]
    private LayerMask _obstructionMask;
    
    private Mesh _mesh;
    private MeshFilter _meshFilter;
    private MeshRenderer _meshRenderer;
    private FOVClipPlane _clipPlaneComponentCeiling;
    private FOVClipPlane _clipPlaneComponentFloor;
    
    /// <summary>
    /// This value is both the smallest vertical ray component that counts as rising or falling and
    /// the height of the floor plane.
    /// </summary>
    private const float MIN_Y_DIRECTION = 0.001f;
    /// <summary>
    /// Besides the collinearity check, this is also the shortest ray length worth raycasting and
    /// the slack allowed on the floor-height test for rim points.
    /// </summary>
    private const float COLLINEARITY_TOLERANCE = 0.00001f;
    /// <summary>
    /// This is a squared length, so rim edges shorter than 0.0001 get no triangle.
    /// </summary>
    private const float DEGENERATE_TOLERANCE = 1e-8f;
    /// <summary>
    /// Two contour points closer than this on both axes count as the same point.
    /// </summary>
    private const float TOLERANCE_SQR = 1e-9f;
    private const float ANGLE_TOLERANCE_RAD = 0.001f;
    /// <summary>
    /// Holds the result of one rim ray: its angle around the cone's axis in radians, how far it
    /// went, where it stopped and the normal there. The two flags record whether the ceiling or the
    /// floor plane ended the ray rather than a collider.
    /// </summary>
    private struct HitInfo
    {
        public float Angle;
        public float Distance;
        public Vector3 WorldPoint;
        public Vector3 Normal;
        public bool ClippedByCeiling;
        public bool ClippedByFloor;
    }
    
    private void Awake()
    {
        // The renderer must be fetched here before CreateDefaultMaterial runs, because that method
        // reads _meshRenderer.
        InitFOVConeMesh();
        
        // A clip-plane child exists only if its toggle is on at Awake. If a toggle is turned on
        // later, the component is null and the rim-point helpers skip it.
        _clipPlaneComponentCeiling = InitClipPlane(_showClipPlaneCeiling);
        _clipPlaneComponentFloor = InitClipPlane(_showClipPlaneFloor);

        CreateDefaultMaterial();
    }

    private void InitFOVConeMesh()
    {
        _meshFilter = GetComponent<MeshFilter>();
        _meshRenderer = GetComponent<MeshRenderer>();
        
        _mesh = new Mesh { name = "3D FOV Mesh" };
        _mesh.MarkDynamic();
        _meshFilter.mesh = _mesh;

        _meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; 
    }

    private FOVClipPlane InitClipPlane(bool showClipPlane)
    {
        if (!showClipPlane)
        {
            return null;
        }
        
        var clipPlaneObject = new GameObject("FOV Clip Plane");
        clipPlaneObject.transform.SetParent(transform, false);
        clipPlaneObject.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
        clipPlaneObject.layer = LayerMask.NameToLayer("FOVCone");
        return clipPlaneObject.AddComponent<FOVClipPlane>();
    }
    
    private void LateUpdate()
    {
        UpdateMesh();
    }

    private void OnDestroy()
    {
        if (_mesh != null)
        {
            Destroy(_mesh);
        }
    }

    /// <summary>
    /// Updates the FOV cone mesh geometry. Recalculates raycasts and subdivisions.
    /// </summary>
    private void UpdateMesh()
    {
        // Setters can run before Awake has built the mesh; this guard turns those calls into
        // no-ops.
        if (_mesh == null || _meshFilter == null)
        {
            return;
        }

        var cameraPosition = transform.position;
        // This keeps the ceiling at least 0.222 above the camera. With the 9 ft default (about
        // 2.743) and the camera at y 2.6, the ceiling used is 2.822.
        var effectiveCeilingY = Mathf.Max(_ceilingHeight, cameraPosition.y + 0.222f);
        var halfFOV = Mathf.Deg2Rad * _fovAngle * 0.5f;
        // This is the step of the azimuth around the cone's axis, not across the FOV: 36 samples
        // give 10° segments covering a full turn.
        var angleStep = (2 * Mathf.PI) / _baseSamples;
        var initialHits = new List<HitInfo>();

        for (var i = 0; i < _baseSamples; i++)
        {
            // A value of -1 tells RaycastAndClip to skip the ceiling test while the ceiling plane
            // is hidden.
            float boundaryY = _showClipPlaneCeiling ? effectiveCeilingY : -1;
            SubdivideAngle(cameraPosition, halfFOV, i * angleStep, (i + 1) * angleStep, boundaryY, 0, initialHits);
        }

        // Hits whose angles fall into the same 0.001 rad bucket are merged, keeping the one
        // nearest the camera. The result is sorted by angle so the rim is walked in order.
        var finalHits = initialHits
            .GroupBy(h => Round(h.Angle))
            .Select(g => g.OrderBy(h => (h.WorldPoint - cameraPosition).sqrMagnitude).First())
            .OrderBy(h => h.Angle)
            .ToList();
        
        _mesh.Clear();
        
        // Fewer than three hits cannot form a triangle, so the mesh stays cleared and the clip
        // planes are not updated this frame.
        if (finalHits.Count < 3)
        {
            return;
        }
        
        var polyContour = new List<PolygonPoint>();
        var processedPoints = new Dictionary<PolygonPoint, HitInfo>();
        foreach (var hit in finalHits)
        {
            var localPos = transform.InverseTransformPoint(hit.WorldPoint);
            // Only local x and z go into the 2D contour, so the cleanup works on the cone's
            // footprint in the local XZ plane. The dictionary maps each point back to its hit so
            // the full 3D position can be recovered later.
            var polygonPoint = new PolygonPoint(localPos.x, localPos.z);
            
            if (!processedPoints.ContainsKey(polygonPoint))
            {
                polyContour.Add(polygonPoint);
                processedPoints.Add(polygonPoint, hit);
            }
        }
        
        if (polyContour.Count < 3)
        {
            return;
        }
        
        var cleanedContour = RemoveCollinearPoints(polyContour, COLLINEARITY_TOLERANCE);
        
        if (cleanedContour.Count < 3)
        {
            Debug.LogWarning($"Not enough points ({cleanedContour.Count}) after collinear removal for open cone.");
            return;
        }
        
        var localVerts = new List<Vector3>();
        // Vertex 0 is the apex at the camera; vertices 1..n are the rim points in angle order.
        localVerts.Add(Vector3.zero);
        foreach (var cleanedPolyPoint in cleanedContour)
        {
            if (processedPoints.TryGetValue(cleanedPolyPoint, out var originalHit))
            {
                var localPoint = transform.InverseTransformPoint(originalHit.WorldPoint);
                localVerts.Add(localPoint);
            }
            else
            {
                Debug.LogError($"Could not find original HitInfo for cleaned PolygonPoint ({cleanedPolyPoint.X}, {cleanedPolyPoint.Y}). Skipping point.");
            }
        }
        
        if (localVerts.Count < 3)
        {
            Debug.LogWarning($"Not enough mesh vertices ({localVerts.Count}) after final processing for open cone.");
            _mesh.Clear();
            return;
        }
        
        var triangles = new List<int>();
        var edgeVertexCount = localVerts.Count - 1;
        for (var i = 0; i < edgeVertexCount; i++)
        {
            var vertexIndex1 = i + 1;
            // The last rim vertex links back to vertex 1 to close the cone. With 4 rim vertices
            // the edges are 1-2, 2-3, 3-4 and 4-1.
            var vertexIndex2 = (i == edgeVertexCount - 1) ? 1 : vertexIndex1 + 1;

            if ((localVerts[vertexIndex1] - localVerts[vertexIndex2]).sqrMagnitude < DEGENERATE_TOLERANCE)
            {
                continue;
            }
            
            // The order apex, next, current sets the triangle winding. The material turns culling
            // off, so both sides are drawn either way.
            triangles.Add(0);
            triangles.Add(vertexIndex2);
            triangles.Add(vertexIndex1);
        }
        
        _mesh.SetVertices(localVerts);
        _mesh.SetTriangles(triangles, 0);
        if (localVerts.Count > 0 && triangles.Count > 0)
        {
            _mesh.RecalculateNormals();
            _mesh.RecalculateBounds();
            
            if (_meshFilter != null)
            {
                _meshFilter.mesh = null;
                _meshFilter.mesh = _mesh;
            }
        }
        else
        {
            _mesh.Clear();
            if (_meshFilter != null)
            {
                _meshFilter.mesh = null;
            }
        }
        
        if (GetCeilingRimPoints(finalHits, out var ceilingRimPoints))
        {
            _clipPlaneComponentCeiling.UpdateClipPlane(ceilingRimPoints, transform, _focalLength, _meshRenderer.sharedMaterial, _obstructionMask);
        }
        
        if (GetFloorRimPoints(finalHits, out var floorRimPoints))
        {
            _clipPlaneComponentFloor.UpdateClipPlane(floorRimPoints, transform, _focalLength, _meshRenderer.sharedMaterial, _obstructionMask);
        }
    }

    private bool GetCeilingRimPoints(List<HitInfo> hits, out List<Vector3> rimPoints)
    {
        rimPoints = null;
        if (!_showClipPlaneCeiling || _clipPlaneComponentCeiling == null)
        {
            return false;
        }

        // Requiring a distance above 0.001 leaves out the zero-length rays that are pinned to the
        // ceiling when the camera is at or above it.
        rimPoints = hits
            .Where(h => h.ClippedByCeiling && h.Distance > MIN_Y_DIRECTION)
            .OrderBy(h => h.Angle)
            .Select(h => h.WorldPoint)
            .ToList();
        return true;
    }

    private bool GetFloorRimPoints(List<HitInfo> hits, out List<Vector3> rimPoints)
    {
        rimPoints = null;
        if (!_showClipPlaneFloor || _clipPlaneComponentFloor == null)
        {
            return false;
        }

        // Keeps only the floor-clipped hits that lie on the floor plane at y 0.001, within
        // 0.00001.
        rimPoints = hits
            .Where(h => h.ClippedByFloor && h.WorldPoint.y <= MIN_Y_DIRECTION + COLLINEARITY_TOLERANCE)
            .OrderBy(h => h.Angle)
            .Select(h => h.WorldPoint)
            .ToList();

        return true;
    }

    /// <summary>
    /// Removes points from a list that are collinear (lie on a straight line)
    /// with their neighbors, based on a squared tolerance.
    /// </summary>
    /// <param name="points">The input list of PolygonPoints.</param>
    /// <param name="tolerance">The maximum area allowed for a triangle formed by consecutive points to be considered collinear.</param>
    /// <returns>A new list containing the points, excluding the collinear ones.</returns>
    private List<PolygonPoint> RemoveCollinearPoints(List<PolygonPoint> points, float tolerance)
    {
        if (points.Count < 3)
        {
            return new List<PolygonPoint>(points);
        }

        var resultList = new List<PolygonPoint>(points.Count);
        // The tolerance is squared before use, so the caller's 0.00001 becomes 1e-10.
        var toleranceSquared = tolerance * tolerance;

        resultList.Add(points[0]);

        for (var i = 1; i < points.Count; i++)
        {
            var p2 = points[i];
            var p1 = resultList[resultList.Count - 1];
            
            // A point within 1e-9 of the last kept point on both axes is dropped as a duplicate.
            if (System.Math.Abs(p2.X - p1.X) < TOLERANCE_SQR && System.Math.Abs(p2.Y - p1.Y) < TOLERANCE_SQR)
            {
                continue;
            }

            if (resultList.Count >= 2)
            {
                var p0 = resultList[resultList.Count - 2];

                // If the last two kept points and the new point lie on one line, the middle point
                // is removed and the new one takes its place. A straight run of any length
                // therefore shrinks to its two ends.
                if (ArePointsCollinear(p0, p1, p2, toleranceSquared))
                {
                    resultList.RemoveAt(resultList.Count - 1);
                }
            }
            
            resultList.Add(p2);
        }

        bool changedInLastPass;
        // The forward pass never compares across the seam between the last and first points. This
        // loop tests that closing corner from both sides until neither end can be removed or fewer
        // than three points remain.
        do
        {
            changedInLastPass = false;
            if (resultList.Count >= 3)
            {
                var pLast = resultList[resultList.Count - 1];
                var p0 = resultList[0];
                var p1 = resultList[1];
                if (ArePointsCollinear(pLast, p0, p1, toleranceSquared))
                {
                    resultList.RemoveAt(0);
                    changedInLastPass = true;
                }
            }

            if (!changedInLastPass && resultList.Count >= 3)
            {
                var p0 = resultList[resultList.Count - 2];
                var p1 = resultList[resultList.Count - 1];
                var p2 = resultList[0];

                if (ArePointsCollinear(p0, p1, p2, toleranceSquared))
                {
                    resultList.RemoveAt(resultList.Count - 1);
                    changedInLastPass = true;
                }
            }
        }
        while (changedInLastPass && resultList.Count >= 3);

        return resultList;
    }

    /// <summary>
    /// Checks if three PolygonPoints are collinear by calculating the squared area
    /// of the triangle they form and comparing it to a squared tolerance.
    /// </summary>
    private bool ArePointsCollinear(PolygonPoint p1, PolygonPoint p2, PolygonPoint p3, float toleranceSqr)
    {
        var v1x = p2.X - p1.X;
        var v1y = p2.Y - p1.Y;
        var v2x = p3.X - p1.X;
        var v2y = p3.Y - p1.Y;

        // This is the 2D cross product of the two edge vectors, which equals twice the signed
        // triangle area. For example, (0,0), (1,0), (2,1e-11) gives 1e-11, which is below 1e-10,
        // so the points count as collinear.
        var crossZ = (v1x * v2y) - (v1y * v2x);

        return System.Math.Abs(crossZ) < toleranceSqr;
    }

    /// <summary>
    /// Performs raycast, checks for ceiling/floor intersections using precise geometry,
    /// and returns the closest hit data including clipping status.
    /// </summary>
    private void RaycastAndClip(Vector3 origin, Vector3 direction, float maxRange, float effectiveCeilingY,
        out float hitDistance, out Vector3 hitNormal, out Vector3 hitPoint, out bool clippedByCeiling, out bool clippedByFloor)
    {
        // The projected point is the ray's unobstructed end; every later test can only shorten it.
        var FOVConeRange = FOVVisualizerHelpers.ProjectToCameraPlane(origin, direction, gameObject.transform.position, gameObject.transform.forward, maxRange);
        
        hitDistance = Vector3.Distance(origin, FOVConeRange);
        hitNormal = -direction;
        clippedByCeiling = false;
        clippedByFloor = false;
        hitPoint = FOVConeRange;

        // Only rays climbing by more than 0.001 per unit can meet the ceiling, and a ceiling value
        // of -1 means the ceiling is off.
        if (effectiveCeilingY != -1f && direction.y > MIN_Y_DIRECTION)
        {
            if (origin.y < effectiveCeilingY)
            {
                // This is the distance along the ray to the ceiling plane. From y 1.0 to a ceiling
                // of 2.743 with direction y 0.5 it is 3.486, and it replaces the current end only
                // if it is shorter.
                var dist = (effectiveCeilingY - origin.y) / direction.y;
                
                if (dist < hitDistance)
                {
                    hitDistance = dist;
                    hitNormal = Vector3.down;
                    clippedByCeiling = true;
                    hitPoint = origin + direction * hitDistance;
                }
            }
            else
            {
                // A camera at or above the ceiling gets a zero-length ray that ends at ceiling
                // height above its own x and z.
                hitDistance = 0f;
                hitNormal = Vector3.down;
                clippedByCeiling = true;
                hitPoint = new Vector3(origin.x, effectiveCeilingY, origin.z);
            }
        }

        if (!clippedByCeiling && direction.y < -MIN_Y_DIRECTION)
        {
            // The floor plane is at y 0.001. From y 1.0 with direction y -0.5, the distance to it
            // is 1.998.
            var dist = (MIN_Y_DIRECTION - origin.y) / direction.y;
            
            if (dist < hitDistance)
            {
                hitDistance = dist;
                hitNormal = Vector3.up;
                clippedByFloor = true;
                hitPoint = origin + direction * hitDistance;
            }
        }

        // The physics ray is limited to the already clipped length, so a collider counts only if
        // it is nearer than the ceiling, the floor or the far end. A collider hit clears both clip
        // flags. Zero-length rays skip the raycast.
        if (hitDistance > COLLINEARITY_TOLERANCE && Physics.Raycast(origin, direction, out var hit, hitDistance, _obstructionMask))
        {
            hitDistance = hit.distance;
            hitNormal = hit.normal;
            hitPoint = hit.point;
            clippedByCeiling = false;
            clippedByFloor = false;
        }
    }

    /// <summary>
    /// Evaluates a single angle within the spherical FOV and returns raycast results.
    /// </summary>
    private HitInfo EvaluateAngle(Vector3 origin, float halfFOV, float angle, float ceilingY)
    {
        // This is the rim direction in local space: tilted halfFOV away from +Z and turned by
        // angle around that axis. Angle 0 leans toward +X and π/2 leans toward +Y.
        float dirX = Mathf.Sin(halfFOV) * Mathf.Cos(angle),  dirY = Mathf.Sin(halfFOV) * Mathf.Sin(angle),  dirZ = Mathf.Cos(halfFOV);
        Vector3 localDir = new Vector3(dirX, dirY,  dirZ);
            
        var rayDir = transform.TransformDirection(localDir);
        rayDir = rayDir.normalized;
        
        RaycastAndClip(origin, rayDir, _focalLength, ceilingY,
                            out var dist, out var norm, out var wPoint, out var clippedByCeiling, out var clippedByFloor);
        
        return new HitInfo
        {
            Angle = angle,
            Distance = dist,
            WorldPoint = wPoint,
            Normal = norm,
            ClippedByCeiling = clippedByCeiling,
            ClippedByFloor = clippedByFloor,
        };
    }

    /// <summary>
    /// Subdivides angle ranges if adjacent hit points or normals differ significantly.
    /// Adds hit results to the 'results' list.
    /// </summary>
    private void SubdivideAngle(Vector3 origin, float halfFOV, float startAngle, float endAngle, float ceilingY,
                                int depth, List<HitInfo> results)
    {
        // Both ends are evaluated, but only the start is stored. The end is stored later as the
        // start of the next segment, and the last segment ends at 2π, which is the same direction
        // as 0.
        var hitStart = EvaluateAngle(origin, halfFOV, startAngle, ceilingY);
        var hitEnd = EvaluateAngle(origin, halfFOV, endAngle, ceilingY);
        
        var needsSubdivision = false;

        // Depth caps the recursion. With 3 levels, one 10° base segment yields at most 8 hits, so
        // 36 segments give at most 288.
        if (depth < _maxSubdivisions)
        {
            var worldDist = Vector3.Distance(hitStart.WorldPoint, hitEnd.WorldPoint);
            if (worldDist > _subdivisionDistanceThreshold)
            {
                needsSubdivision = true;
            }
            else if (hitStart.Distance > 0.01f && hitEnd.Distance > 0.01f &&
                hitStart.Normal.sqrMagnitude > 0.1f && hitEnd.Normal.sqrMagnitude > 0.1f)
            {
                // Normals are compared only when both rays went farther than 0.01 and have
                // non-zero normals, so zero-length ceiling rays do not force splits.
                var normalAngle = Vector3.Angle(hitStart.Normal, hitEnd.Normal);
                if (normalAngle > _subdivisionNormalThreshold)
                {
                    needsSubdivision = true;
                }
            }
        }

        // Recursion 
        if (needsSubdivision)
        {
            // LerpAngle works in degrees and takes the shorter way round. For these segments that
            // gives the plain midpoint, for example 15° for 10° and 20°.
            var midAngle = Mathf.LerpAngle(startAngle * Mathf.Rad2Deg, endAngle * Mathf.Rad2Deg, 0.5f) * Mathf.Deg2Rad;
            
            SubdivideAngle(origin, halfFOV, startAngle, midAngle, ceilingY, depth + 1, results);
            SubdivideAngle(origin, halfFOV,   midAngle,   endAngle, ceilingY, depth + 1, results);
        }
        else
        {
            results.Add(hitStart);
        }
    }
    
    private void CreateDefaultMaterial()
    {
        var shader = Shader.Find("Universal Render Pipeline/Unlit");
        // An assigned material is reused and changed in place; a new URP Unlit material is created
        // only when none is set.
        var transparentMaterial = _meshRenderer.sharedMaterial == null ? new Material(shader) : _meshRenderer.sharedMaterial; 
        transparentMaterial.color = _fovColor;
        transparentMaterial.SetOverrideTag("RenderType", "Transparent");
        transparentMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
        transparentMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        transparentMaterial.SetInt("_ZWrite", 0);
        // ZTest Always with ZWrite off draws the cone over scene geometry without writing depth,
        // and turning culling off shows both faces.
        transparentMaterial.SetInt("_ZTest", (int)CompareFunction.Always);
        transparentMaterial.EnableKeyword("_ALPHABLEND_ON");
        transparentMaterial.DisableKeyword("_ALPHATEST_ON");
        transparentMaterial.DisableKeyword("_ALPHAPREMULTIPLY_ON");
        transparentMaterial.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
        transparentMaterial.SetInt("_Cull", (int)CullMode.Off);

        _meshRenderer.sharedMaterial = transparentMaterial;
    }

    internal static float Round(float angle)
    {
        // Snaps the angle to the nearest multiple of 0.001 rad. For example, 0.17453 is 174.53
        // steps, which rounds to 175, giving 0.175.
        return Mathf.Round(angle / ANGLE_TOLERANCE_RAD) * ANGLE_TOLERANCE_RAD;
    }
}
