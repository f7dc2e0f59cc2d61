/*
 * Maps checker colliders to surface transforms in a static table that SurfaceDataMono fills on
 * Awake. It then moves an object to the height of the first registered surface among the given
 * colliders.
 */
using System.Collections.Generic;
using System.Linq;
using NSubstitute.Core;
using UnityEngine;

public static class StackingControls
{
    public static void Init(SurfaceData data) => AddSurfaceData(data);
    static Dictionary<Collider, Transform> surfaces { get; set; } = new Dictionary<Collider, Transform>();
    public static bool IsSurfaceChecker(this Collider col) => surfaces.ContainsKey(col); 
    public static void AddSurfaceData(this SurfaceData data) => AddSurfaceData((data.Checker, data.Surface));
    public static bool AddSurfaceData((Collider checker, Transform surface) data)
    {
        // A checker already registered is left as is, and false is returned.
        if (surfaces.ContainsKey(data.checker)) return false;
        surfaces.Add(data.checker, data.surface);
        return true;
    }
    public static IEnumerable<Transform> Surfaces(this Collider[] colliders) => colliders.Where(IsSurfaceChecker).Select(col => surfaces[col]);
    public static Maybe<Transform> Surface(this Collider[] colliders) => colliders.Surfaces().FirstOrNothing();
    /// <summary>
    /// With no registered surface the position is unchanged; otherwise x and z are kept and y comes
    /// from the surface.
    /// </summary>
    public static Vector3 GetSurfacePlacementPosition(this Transform obj, Collider[] colliders) =>
        colliders.Surface().Fold(() => obj.position, surface => new Vector3(obj.position.x, surface.position.y, obj.position.z));
}
