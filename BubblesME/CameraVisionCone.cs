using System;
using UnityEngine;

/// <summary>
/// Generates and manages a 3D vision cone mesh representing the camera's field of view.
/// Supports two render modes:
/// - Fans: The view is represented as a framed lump, like a pyramid or cone with fans on it.
/// - Volumetric: The view is represented as a volumetric cone, like a light beam.
/// The number of rays determines the quality of the cone.
/// Obstructions are detected with raycasts against a layer mask.
/// </summary>
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class CameraVisionCone : MonoBehaviour
{
    #region [[ Inspector ]]

    [Tooltip("The horizontal field of view angle in degrees (used for both axes in circular mode)")]
    [SerializeField][Range(1, 180)] private float _fovAngle = 45f;
    [Tooltip("The maximum distance the vision cone extends (shown in meters).")]
    [SerializeField][Range(1, 100)] private float _focalLength = 10f;
    [Tooltip("The height of the ceiling that the camera's FOV is bounded by (shown in meters).")]
    [SerializeField][Range(0, 50)] private float _ceilingHeight = 2f;

    [Header("Visualization Parameters")]
    [Tooltip("Rendering mode for the vision cone")]
    [SerializeField] private ConeRenderMode _renderMode = ConeRenderMode.Fans;
    [Header("Appearance")]
    [Tooltip("Quality of the vision cone")]
    [SerializeField] private ConeQuality _quality = ConeQuality.Medium;
    /// <summary>
    /// Indexed by (int)_quality, so entry order must match ConeQuality: Low 8, Medium 12, High 24,
    /// Ultra 120 rays around the ring.
    /// </summary>
    private readonly int[] _qualityRayCount = { 8, 12, 24, 120 };
    [Tooltip("Show debug rays")]

    [SerializeField] private bool _showDebugRays = false;

    [Tooltip("Layer mask for objects that block the cone's vision")]
    [SerializeField] private LayerMask _obstructionMask = -1;
    [SerializeField] private bool _clearOffScreenMesh = false;

    [Header("Performance")]
    [Tooltip("How often to update the mesh in seconds (0 = every frame)")]

    [SerializeField][Range(0f, 1f)] private float _updateInterval = 0.02f;

    [Header("Material")]
    [Tooltip("Material to render the cone mesh (must be translucent and double-sided).")]
    [SerializeField] private Material _coneMaterial;
    [Tooltip("Color of the vision cone.")]
    [UnityEngine.Serialization. FormerlySerializedAs( "idleColor")][SerializeField] private Color _coneColor = new(0f, 0.5f, 1f, 0.3f);

    #endregion

    // Runtime data
    private float _nextUpdateTime;

    private Mesh _coneMesh;
    private MeshFilter _meshFilter;
    private MeshRenderer _meshRenderer;

    private GameObject _ceilingColliderGO;
    private BoxCollider _ceilingCollider;

    private Vector3[] _vertices;
    private int[] _triangles;
    private Vector2[] _uvs;
    private Color[] _colors; // To store vertex colors
    private Vector3[] _normals; // To store normals
    private RaycastHit _hit;
    private Ray _ray;
    private Plane[] _frustumPlanes;
    private Bounds _coneBounds;

    #region [[ Enums ]]

    /// <summary>
    /// Defines the rendering mode for the vision cone.
    /// </summary>
    [Serializable]
    public enum ConeRenderMode
    {
        Fans, // The view is represented as a framed lump, like a pyramid or cone - wireframe style
        Volumetric, // The view is represented as a volumetric cone - solid beam style
    }

    /// <summary>
    /// Defines the quality settings for the vision cone.
    /// Lower values create fewer rays for better performance.
    /// Higher values create more rays for better quality.
    /// </summary>
    [Serializable]
    public enum ConeQuality { Low, Medium, High, Ultra }

    #endregion

    #region [[ LifeCycle ]]

    /// <summary>
    /// Unity callback when this component or object is enabled.
    /// Initializes mesh components.
    /// </summary>
    private void OnEnable()
    {
        InitializeComponents();
    }

    /// <summary>
    /// Unity callback when this component or object is disabled.
    /// Destroys created resources.
    /// </summary>
    private void OnDisable()
    {
        if (_coneMesh != null)
        {
            // Only destroy if the object is still in play mode
            // This prevents issues with destroying resources that are still in use
            if (Application.isPlaying)
            {
                // Destroy the mesh only if the object is still in play mode
                Destroy(_coneMesh);
                return;
            }
            
            // If the object is not in play mode, we can safely destroy the mesh immediately
            // This is useful when switching scenes or when the object is deactivated in the editor.
            DestroyImmediate(_coneMesh);
        }
        
    }

    /// <summary>
    /// Unity callback for each frame update.
    /// Updates the vision cone mesh based on update interval.
    /// </summary>
    private void Update()
    {
        // Performance optimization: only update at specified interval
        if (_updateInterval > 0 && Time.time < _nextUpdateTime) return;

        // Ensure the vision cone is within the camera's frustum
        if (!IsWithinCameraFrustum()) return;

        // Schedule next update
        _nextUpdateTime = Time.time + _updateInterval;

        // Update mesh with current parameters
        GenerateVisionConeMesh();
    }

    #endregion

    #region [[ Setup ]]

    /// <summary>
    /// Initializes mesh components and creates dynamic mesh resources.
    /// Sets up mesh filter, renderer, and mesh properties.
    /// </summary>
    private void InitializeComponents()
    {
        // Get required components.
        _meshFilter = GetComponent<MeshFilter>();
        _meshRenderer = GetComponent<MeshRenderer>();

        // Create a new mesh and mark it as dynamic for performance
        _coneMesh = new Mesh { name = "Vision Cone" };
        _coneMesh.MarkDynamic(); // Optimize for dynamic updates
        _meshFilter.mesh = _coneMesh;

        _meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        _meshRenderer.receiveShadows = false;

        // Apply custom material if provided
        if (_coneMaterial != null)
        {
            _meshRenderer.sharedMaterial = _coneMaterial;
            MaterialPropertyBlock block = new MaterialPropertyBlock();
            _meshRenderer.GetPropertyBlock(block);
            block.SetColor("_Color", _coneColor);
            _meshRenderer.SetPropertyBlock(block);
        }
    }

    #endregion

    #region [[ Frustrum && Visualization ]]
    /// <summary>
    /// Checks if the vision cone is within the camera's frustum.
    /// Removes all vertices if the cone is not visible.
    /// </summary>
    /// <returns>True if the vision cone is within the camera's frustum, otherwise false.</returns>
    private bool IsWithinCameraFrustum()
    {
        // Uses Camera.main, which must exist. The renderer bounds are in world space, so position,
        // rotation and scale are all taken into account.
        _frustumPlanes = GeometryUtility.CalculateFrustumPlanes(Camera.main);
        _coneBounds = _meshRenderer.bounds;
        if (_coneMesh.vertexCount == 0)
            _coneBounds = new Bounds(transform.position, Vector3.one * (_focalLength * 2f));

        bool withinFrustum = GeometryUtility.TestPlanesAABB(_frustumPlanes, _coneBounds);
        // When _clearOffScreenMesh is off, an off-screen cone keeps its last mesh and skips
        // regeneration until it is back in view.
        if (!withinFrustum && _clearOffScreenMesh)
        {
            _coneMesh.Clear();
            ForceMeshUpdate();
        }
        return withinFrustum;
    }

    /// <summary>
    /// Generates the vision cone mesh using the specified render mode and quality settings.
    /// The mesh is created based on the camera's field of view, obstruction mask, and other parameters.
    /// </summary>
    private void GenerateVisionConeMesh()
    {
        // Null checks to prevent errors
        if (_coneMesh == null) return;

        // Must run before the raycasts below so the ceiling collider is already in place when rays
        // are cast this update.
        CreateCeilingHeightObstruction();
        int ringSegments = _qualityRayCount[(int)_quality];
        int horizontalRayCount, verticalRayCount;
        int vertices;

        // Get segments based on the selected quality
        int triangles;
        // Vertical ring count is a quarter of the ring segments, by integer division: Low gives 2,
        // Medium 3, High 6, Ultra 30.
        int voxel_height = _qualityRayCount[(int)_quality] / 4;
        int voxel_width = ringSegments;
        int voxel_depth = voxel_height;
        if (_renderMode == ConeRenderMode.Fans)
        {
            horizontalRayCount = voxel_width;
            verticalRayCount = voxel_height;

            // Fans layout is one centre vertex plus a full grid of rings. For Medium, 3 rings of
            // 12 give 37 vertices.
            vertices = verticalRayCount * horizontalRayCount + 1;
            // The grid is a patch of yaw and pitch, not closed rings: each gap between adjacent
            // segments of adjacent rings gives two triangles, and each segment of the first and
            // last ring and of the first and last column adds one fan triangle back to the centre.
            // For Medium, 11*2*2 + 2*11 + 2*2 = 70 triangles.
            triangles = (horizontalRayCount - 1) * 2 * (verticalRayCount - 1) + 2 * (horizontalRayCount - 1) + 2 * (verticalRayCount - 1);
        }
        else // Volumetric
        {  
            horizontalRayCount = ringSegments;
            verticalRayCount = voxel_height;

            // Volumetric layout is two (h+1) x (v+1) grids, inner and outer, with the extra row
            // and column closing the edges. For Medium, 13*4*2 = 104 vertices.
            vertices = (horizontalRayCount + 1) * (verticalRayCount + 1) * 2;
            // Calculate triangles for volumetric mode
            triangles = horizontalRayCount * verticalRayCount * 4
                + (horizontalRayCount + verticalRayCount) * 4;
        }

        // With the current table voxel_depth is never below 2, so this branch only runs if a ray
        // count under 4 is added to the table.
        if (voxel_depth <= 0)
        {
            verticalRayCount = 1;
            vertices = _renderMode == ConeRenderMode.Fans ? ringSegments + 1 : (horizontalRayCount + 1) * 2;
            triangles = ringSegments * (_renderMode == ConeRenderMode.Fans ? 1 : 2); // 1 triangle fan!
        }

        // Allocate arrays if needed
        if (_vertices == null || _vertices.Length != vertices)
        {
            _vertices = new Vector3[vertices];
            _uvs = new Vector2[vertices];
            _colors = new Color[vertices];
            _normals = new Vector3[vertices];
        }
        // Holds three indices per triangle. Arrays are reused across updates and only reallocated
        // when the quality or mode changes the size.
        if (_triangles == null || _triangles.Length != triangles * 3)
        {
            _triangles = new int[triangles * 3];
        }

        // Generate mesh data and geometry
        if (_renderMode == ConeRenderMode.Fans)
        {
            // Center vertex 
            _vertices[0] = Vector3.zero;
            _uvs[0] = new Vector2(0.5f, 0.5f);
            _normals[0] = Vector3.forward;

            // Calculate vertex positions with obstruction detection
            CalculateCircularConePoints(ringSegments, verticalRayCount);
            GenerateCircularTriangles(ringSegments, verticalRayCount);
        }
        else
        {
            // Volumetric
            CalculateCircularConePointsVolumetric(ringSegments, verticalRayCount);
            GenerateCircularTrianglesVolumetric(ringSegments, verticalRayCount);
        }

        // Apply to mesh
        _coneMesh.Clear();
        _coneMesh.SetVertices(_vertices);
        _coneMesh.SetTriangles(_triangles, 0);
        _coneMesh.SetUVs(0, _uvs);
        _coneMesh.SetColors(_colors); // Apply colors
        _coneMesh.SetNormals(_normals); // Apply normals

        // Force update if needed to refresh the mesh
        ForceMeshUpdate();
    }

    /// <summary>
    /// Forces an update of the mesh to ensure it reflects the current state.
    /// </summary>
    private void ForceMeshUpdate()
    {
        // Force update by reassigning the mesh
        _meshFilter.mesh = null;
        _meshFilter.mesh = _coneMesh;
    }

    /// <summary>
    /// Helper method to assign colors based on triangle position (top = red, bottom = blue, sides = white).
    /// Modifies _colors and potentially _vertices/_uvs/_normals arrays.
    /// </summary>
    private void AssignTopAndBottomColors()
    {
        // Find Y bounds for coloring
        float minY = float.MaxValue;
        float maxY = float.MinValue;
        foreach (Vector3 v in _vertices)
        {
            if (v.y < minY) minY = v.y;
            if (v.y > maxY) maxY = v.y;
        }

        // Assign colors based on triangle position (top, bottom, or sides)
        for (int i = 0; i < _triangles.Length; i += 3)
        {
            int index0 = _triangles[i];
            int index1 = _triangles[i + 1];
            int index2 = _triangles[i + 2];

            Vector3 v0 = _vertices[index0];
            Vector3 v1 = _vertices[index1];
            Vector3 v2 = _vertices[index2];

            // Calculate triangle center height
            Vector3 triangleCenter = (v0 + v1 + v2) / 3;

            // Color based on height
            Color triangleColor;
            // Within 1 cm of the highest or lowest vertex counts as top or bottom. Every other
            // triangle counts as a side.
            if (Mathf.Abs(triangleCenter.y - maxY) < 0.01f)
            {
                // Top surface - red
                triangleColor = Color.red;
            }
            else if (Mathf.Abs(triangleCenter.y - minY) < 0.01f)
            {
                // Bottom surface - blue
                triangleColor = Color.blue;
            }
            else
            {
                // Side surface - white
                triangleColor = Color.white;
            }

            // Check if any of the vertices already have a different color
            for (int j = 0; j < 3; j++)
            {
                int vertIndex = _triangles[i + j];
                // Colour default(Color) means the vertex is not yet assigned. A vertex that
                // already has a different colour is split off instead of recoloured.
                if (_colors[vertIndex] == default(Color) || _colors[vertIndex] == triangleColor)
                {
                    // Hasn't been colored yet or has the same color, so assign this color
                    _colors[vertIndex] = triangleColor;
                }
                else
                {
                    // This vertex is shared between multiple faces with different colors
                    // We need to duplicate the vertex so each face can have its own color

                    // Create a new vertex at the same position
                    int newVertIndex = _vertices.Length;
                    // Grows every array by one per split, which reallocates each time. All four
                    // arrays must stay the same length as _vertices.
                    Array.Resize(ref _vertices, _vertices.Length + 1);
                    Array.Resize(ref _uvs, _uvs.Length + 1);
                    Array.Resize(ref _normals, _normals.Length + 1);
                    Array.Resize(ref _colors, _colors.Length + 1);

                    _vertices[newVertIndex] = _vertices[vertIndex];
                    _uvs[newVertIndex] = _uvs[vertIndex];
                    _normals[newVertIndex] = _normals[vertIndex];
                    _colors[newVertIndex] = triangleColor;

                    // Update the triangle to use the new vertex
                    _triangles[i + j] = newVertIndex;
                }
            }
        }
    }
    #endregion

    #region [[ Calculations ]]

    /// <summary>
    /// Creates or updates a BoxCollider at the specified height above the camera
    /// to simulate a ceiling that affects the vision cone's range.
    /// </summary>
    private void CreateCeilingHeightObstruction()
    {
        // Create collider only once
        if (_ceilingColliderGO == null)
        {
            // Lives on the Ignore Raycast layer, so it blocks cone rays only if _obstructionMask
            // includes that layer.
            _ceilingColliderGO = new GameObject("Ceiling Collider", typeof(BoxCollider))
            {
                layer = LayerMask.NameToLayer("Ignore Raycast"),
                transform = { parent = this.transform }
            };
            _ceilingCollider = _ceilingColliderGO.GetComponent<BoxCollider>();
        }

        // Always keep the ceiling well above the camera
        float desiredHeight = Mathf.Max(_ceilingHeight, transform.position.y + 0.1f);

        // Skip the costly transform changes if nothing has moved.
        if (Mathf.Approximately(_ceilingColliderGO.transform.position.y, desiredHeight)
            && Mathf.Approximately(_ceilingCollider.size.x, _focalLength * 2f))
            return;

        // One call → no double position → no collider rebuild loop.
        _ceilingColliderGO.transform.SetPositionAndRotation(new Vector3(transform.position.x, desiredHeight, transform.position.z), Quaternion.identity);
        // The collider is 2x focal length square, so every ray within _focalLength of the camera
        // can reach it. It is only 1 cm thick.
        _ceilingCollider.size = new Vector3(_focalLength * 2f, 0.01f, _focalLength * 2f); // make huge  
    }

    /// <summary>
    /// Calculates the points of a circular cone using raycasting to detect obstructions.
    /// </summary>
    /// <param name="horizontalRayCount">Number of horizontal rays (mapped to width of the cone).</param>
    /// <param name="verticalRayCount">Number of vertical rays (determines the height of the cone).</param>
    private void CalculateCircularConePoints(int horizontalRayCount, int verticalRayCount)
    {
        // Calculate horizontal and vertical angle steps
        float horizontalAngleStep = _fovAngle / horizontalRayCount;
        // Only the angle range from -FOV/2 up to, but not including, +FOV/2 is sampled. The last
        // ring and column stop one step short of the upper edge.
        float verticalAngleStep = _fovAngle / verticalRayCount;

        int vertexIndex = 1; // Skip center vertex which is already set

        // Start angle for horizontal (left side of FOV)
        float startHorizontalAngle = -_fovAngle / 2;
        // Start angle for vertical (bottom of FOV)
        float startVerticalAngle = -_fovAngle / 2;
        // Yaw and pitch are combined, so corner rays of the square grid can exceed half the FOV.
        // Those rays are clamped back onto the circular rim below.
        float maxAngleFromForward = _fovAngle * 0.5f;
        // Calculate each ring of vertices
        for (int vRing = 0; vRing < verticalRayCount; vRing++)
        {
            // Calculate the vertical angle for this ring
            float verticalAngle = startVerticalAngle + (vRing * verticalAngleStep);

            // Calculate UV Y value
            float uvY = (float)vRing / verticalRayCount;

            for (int hRay = 0; hRay < horizontalRayCount; hRay++)
            {
                // Calculate the horizontal angle for this vertex
                float horizontalAngle = startHorizontalAngle + (hRay * horizontalAngleStep);

                // Calculate UV X value
                float uvX = (float)hRay / horizontalRayCount;

                // The cone extends along positive Z axis
                // Calculate direction vector
                Vector3 dirVector = Quaternion.Euler(verticalAngle, horizontalAngle, 0) * Vector3.forward;
                dirVector = dirVector.normalized;

                // Check if ray exceeds the maximum allowed angle and clamp if needed
                if (Vector3.Angle(Vector3.forward, dirVector) > maxAngleFromForward)
                {
                    // Create a direction that's maxAngleFromForward degrees from Z-axis
                    // while maintaining the azimuth (rotation around Z-axis)
                    Vector3 flatDir = new Vector3(dirVector.x, dirVector.y, 0).normalized;
                    // Forward plus the radial direction scaled by tan(half FOV) lies exactly half
                    // the FOV off Z. With a 45 degree FOV, tan 22.5 is about 0.414.
                    dirVector = Vector3.forward + flatDir * Mathf.Tan(maxAngleFromForward * Mathf.Deg2Rad);
                    dirVector = dirVector.normalized;
                }

                // Create ray from camera position in world space
                _ray = new Ray(
                    transform.position,
                    transform.TransformDirection(dirVector)
                );

                float actualDist = _focalLength;

                // Check for obstructions using raycast
                if (Physics.Raycast(_ray, out _hit, _focalLength, _obstructionMask))
                {
                    // Use the distance to the hit point instead of full focal length
                    actualDist = _hit.distance;

                    if (_showDebugRays)
                    {
                        Debug.DrawRay(transform.position, transform.TransformDirection(dirVector) * actualDist, Color.red);
                    }
                }
                else if (_showDebugRays)
                {
                    Debug.DrawRay(transform.position, transform.TransformDirection(dirVector) * _focalLength, Color.green);
                }

                // Calculate vertex position with possibly reduced distance
                Vector3 position = dirVector * actualDist;

                // Add vertex
                _vertices[vertexIndex] = position;
                _uvs[vertexIndex] = new Vector2(uvX, uvY);
                // The normal is the ray direction, so lighting treats the cone surface as facing
                // outward from the apex.
                _normals[vertexIndex] = dirVector;

                vertexIndex++;
            }
        }
    }

    /// <summary>
    /// Creates triangles for a circular cone mesh.
    /// </summary>
    /// <param name="segments">Number of segments per ring (width of the cone).</param>
    /// <param name="rings">Number of rings (height of the cone).</param>
    private void GenerateCircularTriangles(int segments, int rings)
    {
        int triangleIndex = 0;

        // Special case for just one ring - connect all vertices to center
        if (rings == 1)
        {
            for (int s = 0; s < segments; s++)
            {
                int current = 1 + s;
                // The modulo wraps the last segment back to the first, so each ring is closed as a
                // loop.
                int next = 1 + ((s + 1) % segments);

                // Triangle from center to edge
                _triangles[triangleIndex++] = 0; // Center vertex
                _triangles[triangleIndex++] = current;
                _triangles[triangleIndex++] = next;
            }
            return;
        }

        // For subsequent rings; the last segment doesn't wrap back to the first, as a ring's
        // yaw runs from one edge of the view to the other.
        for (int r = 0; r < rings - 1; r++)
        {
            for (int s = 0; s < segments - 1; s++)
            {
                // Get vertices for this quad
                int current = 1 + (r * segments) + s;
                int next = 1 + (r * segments) + s + 1;
                int currentNextRing = 1 + ((r + 1) * segments) + s;
                int nextCurrentNextRing = 1 + ((r + 1) * segments) + s + 1;

                // Triangle from ring r to ring r+1
                _triangles[triangleIndex++] = current;
                _triangles[triangleIndex++] = next;
                _triangles[triangleIndex++] = nextCurrentNextRing;

                _triangles[triangleIndex++] = current;
                _triangles[triangleIndex++] = nextCurrentNextRing;
                _triangles[triangleIndex++] = currentNextRing;
            }
        }

        // Connect first ring to center
        for (int s = 0; s < segments - 1; s++)
        {
            // Get vertices for this edge
            int current = 1 + s;
            int next = 1 + s + 1;

            // Triangle from center to first ring
            _triangles[triangleIndex++] = 0; // Center vertex
            _triangles[triangleIndex++] = current;
            _triangles[triangleIndex++] = next;

            // Triangle from center to last ring, wound the other way round the frame
            _triangles[triangleIndex++] = 0;
            _triangles[triangleIndex++] = next + (rings - 1) * segments;
            _triangles[triangleIndex++] = current + (rings - 1) * segments;
        }

        // Connect the first and last column to center, closing the frame's sides
        for (int r = 0; r < rings - 1; r++)
        {
            _triangles[triangleIndex++] = 0;
            _triangles[triangleIndex++] = 1 + (r * segments) + segments - 1;
            _triangles[triangleIndex++] = 1 + ((r + 1) * segments) + segments - 1;

            _triangles[triangleIndex++] = 0;
            _triangles[triangleIndex++] = 1 + ((r + 1) * segments);
            _triangles[triangleIndex++] = 1 + (r * segments);
        }
    }

    /// <summary>
    /// Calculates the vertex positions for a volumetric circular cone, detecting obstructions.
    /// </summary>
    /// <param name="horizontalRayCount">Number of horizontal rays (width).</param>
    /// <param name="verticalRayCount">Number of vertical rays (height).</param>
    private void CalculateCircularConePointsVolumetric(int horizontalRayCount, int verticalRayCount)
    {
        // Calculate horizontal and vertical angle steps
        float horizontalAngleStep = _fovAngle / horizontalRayCount;
        float verticalAngleStep = _fovAngle / verticalRayCount;

        // Start angle for horizontal (left side of FOV)
        float startHorizontalAngle = -_fovAngle / 2;
        // Start angle for vertical (bottom of FOV)
        float startVerticalAngle = -_fovAngle / 2;
        float maxAngleFromForward = _fovAngle * 0.5f;

        // Calculate first volume (starting at y=0)
        // For the volumetric fans, we need (horizontalRayCount+1) x (verticalRayCount+1) grid
        int gridWidth = horizontalRayCount + 1;
        int gridHeight = verticalRayCount + 1;

        // First volume's grid starts at index 0
        int firstVolumeOffset = 0;

        // Second volume's grid starts after the first grid
        int secondVolumeOffset = gridWidth * gridHeight;

        // Small distance for first volume to be at y=0
        float firstVolumeDistance = 0.01f;

        // Calculate each ring of vertices
        for (int vRing = 0; vRing <= verticalRayCount; vRing++)
        {
            // Calculate the vertical angle for this ring
            float verticalAngle = startVerticalAngle + (vRing * verticalAngleStep);

            // Calculate UV Y value
            float uvY = (float)vRing / verticalRayCount;

            for (int hRay = 0; hRay <= horizontalRayCount; hRay++)
            {
                // Calculate the horizontal angle for this vertex
                float horizontalAngle = startHorizontalAngle + (hRay * horizontalAngleStep);

                // Calculate UV X value
                float uvX = (float)hRay / horizontalRayCount;

                // Index for this vertex point in the grid
                int vertexIndex = vRing * gridWidth + hRay;

                // Calculate direction vector
                Vector3 dirVector = Quaternion.Euler(verticalAngle, horizontalAngle, 0) * Vector3.forward;
                dirVector = dirVector.normalized;

                // Check if ray exceeds the maximum allowed angle and clamp if needed
                if (Vector3.Angle(Vector3.forward, dirVector) > maxAngleFromForward)
                {
                    // Create a direction that's maxAngleFromForward degrees from Z-axis
                    // while maintaining the azimuth (rotation around Z-axis)
                    Vector3 flatDir = new Vector3(dirVector.x, dirVector.y, 0).normalized;
                    dirVector = Vector3.forward + flatDir * Mathf.Tan(maxAngleFromForward * Mathf.Deg2Rad);
                    dirVector = dirVector.normalized;
                }

                // Create ray from camera position in world space
                _ray = new Ray(
                    transform.position,
                    transform.TransformDirection(dirVector)
                );

                float actualDist = _focalLength;

                // Check for obstructions using raycast
                if (Physics.Raycast(_ray, out _hit, _focalLength, _obstructionMask))
                {
                    // Use the distance to the hit point instead of full focal length
                    actualDist = _hit.distance;

                    if (_showDebugRays)
                    {
                        Debug.DrawRay(transform.position, transform.TransformDirection(dirVector) * actualDist, Color.red);
                    }
                }
                else if (_showDebugRays)
                {
                    Debug.DrawRay(transform.position, transform.TransformDirection(dirVector) * _focalLength, Color.green);
                }

                // First volume - points are close to the camera at y=0, pointing inward
                _vertices[firstVolumeOffset + vertexIndex] = dirVector * firstVolumeDistance;
                _uvs[firstVolumeOffset + vertexIndex] = new Vector2(uvX, uvY);
                _normals[firstVolumeOffset + vertexIndex] = -dirVector;

                // Second volume - which faces outward
                _vertices[secondVolumeOffset + vertexIndex] = dirVector * actualDist;
                _uvs[secondVolumeOffset + vertexIndex] = new Vector2(uvX, uvY);
                _normals[secondVolumeOffset + vertexIndex] = dirVector;
            }
        }
    }

    /// <summary>
    /// Generates triangles for a volumetric circular cone.
    /// Creates two volume fans (one near the camera, one at the far end) and connects them 
    /// with side faces.
    /// </summary>
    /// <param name="horizontalRayCount">Number of horizontal rays (width).</param>
    /// <param name="verticalRayCount">Number of vertical rays (height).</param>
    private void GenerateCircularTrianglesVolumetric(int horizontalRayCount, int verticalRayCount)
    {
        int triangleIndex = 0;

        // Calculate grid dimensions
        int gridWidth = horizontalRayCount + 1;
        int gridHeight = verticalRayCount + 1;

        // Second volume offset (after first volume's grid)
        int secondVolumeOffset = gridWidth * gridHeight;

        // Generate triangles for both volumes
        for (int vRing = 0; vRing < verticalRayCount; vRing++)
        {
            for (int hRay = 0; hRay < horizontalRayCount; hRay++)
            {
                // Get the four corners' indices in the grid
                int current = vRing * gridWidth + hRay;
                int next = current + 1;
                int below = (vRing + 1) * gridWidth + hRay;
                int belowNext = below + 1;

                // First volume, Triangle 1 (counter-clockwise when viewed from outside)
                _triangles[triangleIndex++] = current;
                _triangles[triangleIndex++] = below;
                _triangles[triangleIndex++] = belowNext;

                // First volume, Triangle 2
                _triangles[triangleIndex++] = current;
                _triangles[triangleIndex++] = belowNext;
                _triangles[triangleIndex++] = next;

                // Get indices for the second volume (with offset)
                int currentOuter = secondVolumeOffset + current;
                int nextOuter = secondVolumeOffset + next;
                int belowOuter = secondVolumeOffset + below;
                int belowNextOuter = secondVolumeOffset + belowNext;

                // Second volume, Triangle 1
                _triangles[triangleIndex++] = currentOuter;
                _triangles[triangleIndex++] = nextOuter;
                _triangles[triangleIndex++] = belowNextOuter;

                // Second volume, Triangle 2
                _triangles[triangleIndex++] = currentOuter;
                _triangles[triangleIndex++] = belowNextOuter;
                _triangles[triangleIndex++] = belowOuter;
            }
        }

        // Generate triangles connecting the edges of the volumes

        // Last row edge
        for (int hRay = 0; hRay < horizontalRayCount; hRay++)
        {
            int lastRing = verticalRayCount;
            int current = lastRing * gridWidth + hRay;
            int next = current + 1;
            int currentOffset = secondVolumeOffset + current;
            int nextOffset = secondVolumeOffset + next;

            // Each strip links inner vertex i to outer vertex i + secondVolumeOffset. The winding
            // on opposite strips is mirrored so both face outward.
            _triangles[triangleIndex++] = current;
            _triangles[triangleIndex++] = next;
            _triangles[triangleIndex++] = nextOffset;

            _triangles[triangleIndex++] = current;
            _triangles[triangleIndex++] = nextOffset;
            _triangles[triangleIndex++] = currentOffset;
        }

        // First row edge
        for (int hRay = 0; hRay < horizontalRayCount; hRay++)
        {
            int firstRing = 0;
            int current = firstRing * gridWidth + hRay;
            int next = current + 1;
            int currentOffset = secondVolumeOffset + current;
            int nextOffset = secondVolumeOffset + next;

            _triangles[triangleIndex++] = current;
            _triangles[triangleIndex++] = nextOffset;
            _triangles[triangleIndex++] = next;

            _triangles[triangleIndex++] = current;
            _triangles[triangleIndex++] = currentOffset;
            _triangles[triangleIndex++] = nextOffset;
        }

        // Left edge (first column)
        for (int vRing = 0; vRing < verticalRayCount; vRing++)
        {
            int leftRay = 0;
            int current = vRing * gridWidth + leftRay;
            int below = current + gridWidth;
            int currentOffset = secondVolumeOffset + current;
            int belowOffset = secondVolumeOffset + below;

            _triangles[triangleIndex++] = current;
            _triangles[triangleIndex++] = currentOffset;
            _triangles[triangleIndex++] = belowOffset;

            _triangles[triangleIndex++] = current;
            _triangles[triangleIndex++] = belowOffset;
            _triangles[triangleIndex++] = below;
        }

        // Right edge (last column)
        for (int vRing = 0; vRing < verticalRayCount; vRing++)
        {
            int rightRay = horizontalRayCount;
            int current = vRing * gridWidth + rightRay;
            int below = current + gridWidth;
            int currentOffset = secondVolumeOffset + current;
            int belowOffset = secondVolumeOffset + below;

            _triangles[triangleIndex++] = current;
            _triangles[triangleIndex++] = below;
            _triangles[triangleIndex++] = belowOffset;

            _triangles[triangleIndex++] = current;
            _triangles[triangleIndex++] = belowOffset;
            _triangles[triangleIndex++] = currentOffset;
        }
    }

    #endregion

    #region [[ Public Methods ]]

    /// <summary>
    /// Gets or sets the horizontal field of view angle of the vision cone in degrees.
    /// Triggers mesh regeneration when changed.
    /// </summary>
    public float FovAngle
    {
        get => _fovAngle; // Property getter
        set
        {
            if (_fovAngle != value) // Property setter
            {
                _fovAngle = value;
                GenerateVisionConeMesh();
            }
        }
    }
    /// <summary>
    /// Gets the distance of the vision cone from the camera in meters; the setter takes feet.
    /// Triggers mesh regeneration when changed.
    /// </summary>
    public float FocalLength
    {
        get => _focalLength; // Property getter
        set
        {
            // Input is in feet and stored in metres, so the getter returns metres. Setting then
            // reading does not round-trip: 32.8084 in gives 10 back.
            value /= 3.28084f; // Convert feet to meters
            // Check if the new value is different from the current distance
            if (_focalLength == value) return; // Property setter
            _focalLength = value;
            GenerateVisionConeMesh();
        }
    }

    /// <summary>
    /// Gets the height of the ceiling that the camera's FOV is bounded by in meters; the setter takes feet. 
    /// Triggers mesh regeneration when changed.
    /// </summary>
    public float CeilingHeight
    {
        get => _ceilingHeight; // Property getter
        set
        {
            // A zero input is treated as 9 ft, about 2.74 m, before the conversion.
            if (value == 0) value = 9f;
            value /= 3.28084f; // Convert feet to meters
            // Check if the new value is different from the current height
            if (_ceilingHeight == value) return; // Property setter
            _ceilingHeight = value;

            GenerateVisionConeMesh(); // Regenerate mesh with new height
        }
    }
    

    #endregion
    
}
