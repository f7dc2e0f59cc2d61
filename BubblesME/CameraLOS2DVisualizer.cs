/*
 * Draws a flat, fan-shaped field-of-view mesh on this object's local XZ plane and shortens it
 * wherever an obstacle blocks the view. Awake creates the mesh, and an unlit material in the FOV
 * colour if the renderer has none. Update rebuilds the mesh at most once per 0.02 s: it casts one
 * ray per fan edge and joins the hit points to the apex.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class CameraLOS2DVisualizer : MonoBehaviour
{
    [SerializeField]
    private float _fovAngle = 90f;
    
    [SerializeField]
    private float _viewDistance = 10f;
    
    [SerializeField]
    private int _meshResolution = 20;
    
    [SerializeField]
    private LayerMask _obstructionMask;
    
    [SerializeField]
    private Color _fovColor = new Color(0.43f, 0.99f, 1f, 0.5f);
    
    private Mesh _mesh;
    private MeshFilter _meshFilter;
    private MeshRenderer _meshRenderer;
    private float _nextUpdateTime;
    private const float UPDATE_INTERVAL = 0.02f;
    
    private void Update()
    {
        if (Time.time < _nextUpdateTime)
        {
            return;
        }
        
        // The next deadline is set from the current time, not added to the old deadline, so a long
        // frame does not cause a burst of catch-up rebuilds.
        _nextUpdateTime = Time.time + UPDATE_INTERVAL;
        UpdateMesh();
    }
    
    private void Awake()
    {
        _meshFilter = GetComponent<MeshFilter>();
        _meshRenderer = GetComponent<MeshRenderer>();
        
        _mesh = new Mesh { name = "FOV Mesh" };
        _meshFilter.mesh = _mesh;
        
        if (_meshRenderer.sharedMaterial == null)
        {
            _meshRenderer.material = new Material(Shader.Find("Universal Render Pipeline/Unlit")) { color = _fovColor };
        }
    }
    
    private void UpdateMesh()
    {
        // There is one apex vertex plus resolution+1 rim vertices. With 20 slices and the default
        // 90° angle that is 22 vertices, spanning -45° to +45° in 4.5° steps.
        var vertexCount = _meshResolution + 2;
        var vertices = new Vector3[vertexCount];
        
        vertices[0] = Vector3.zero;
        
        var angleStep = _fovAngle / _meshResolution;
        float startAngle = -_fovAngle * 0.5f;

        int[] triangles;
        
        for (var i = 0; i <= _meshResolution; i++)
        {
            var angle = (startAngle + (i * angleStep)) * Mathf.Deg2Rad;
            
            // The ray is cast along the world direction, but the vertex is stored along the local
            // direction, because mesh vertices are local to this transform.
            var dir = new Vector3(Mathf.Sin(angle), 0, Mathf.Cos(angle));
            var worldDir = transform.TransformDirection(dir);

            var dist = _viewDistance;
            
            if (Physics.Raycast(transform.position, worldDir, out var hit, _viewDistance, _obstructionMask))
            {
                dist = hit.distance;
            }
            
            vertices[i + 1] = dir * dist;
        }
        
        // Each slice is a triangle from the apex to two neighbouring rim vertices, so 20 slices
        // need 60 indices.
        triangles = new int[_meshResolution * 3];
        for (var i = 0; i < _meshResolution; i++)
        {
            var startIndex = i * 3;
            triangles[startIndex] = 0;
            triangles[startIndex + 1] = i + 1;
            triangles[startIndex + 2] = i + 2;
        }

        _mesh.Clear();
        _mesh.vertices = vertices;
        _mesh.triangles = triangles;
        _mesh.RecalculateNormals();
    }
}
