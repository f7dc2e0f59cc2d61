using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Pathfinding.Poly2Tri;

// ─────────────────────────────────────────────────────────────
//  Central helpers for camera-aware FOV projection & triangulation
// ─────────────────────────────────────────────────────────────
public class FOVVisualizerHelpers
{
    /// <summary>
    /// Tolerances for callers to pass as eps to RemoveDuplicates and RemoveCollinear; nothing in
    /// this class reads them directly.
    /// </summary>
    public const float COLLINEARITY_TOLERANCE = 1e-5f;
    public const float DEGENERATE_TOLERANCE   = 1e-8f;  

    // ============================================================
    //  Ray / cam-plane projection
    // ------------------------------------------------------------
    //  • originPoint ... where the ray starts *in world space*
    //  • rayDir      ... direction of the ray (normalised)
    //  • camPos/Fwd  ... camera position / forward axis
    //  • focalDistance.... distance from camera plane to “image plane”
    // ------------------------------------------------------------
    public static Vector3 ProjectToCameraPlane(
        Vector3 originPoint,
        Vector3 rayDir,
        Vector3 camPos,
        Vector3 camFwd,
        float   focalDistance)
    {
        // 1)  Build a plane lying on  “camera plane + focalDistance”  …
        Plane imagePlane = new Plane(camFwd, camPos + camFwd * focalDistance);

        // 2)  … and do a proper ray–plane intersection.
        if (imagePlane.Raycast(new Ray(originPoint, rayDir), out float t))
            return originPoint + rayDir * t;

        // 3)  Fallback if the ray does not hit the plane
        //     (never leave stale numbers).
        return originPoint + rayDir * focalDistance;
    }


    // ========================================================================
    //  Utility methods
    // ========================================================================

    public static void RemoveDuplicates(List<Vector3> pts, float eps)
    {
        // Walks backwards so RemoveAt never shifts an index still to be visited. Only neighbours
        // are compared, so the closing pair (last vs first) is never merged, and an empty or
        // single-point list is left untouched.
        for(int i = pts.Count-1; i>0; i--)
            if ((pts[i]-pts[i-1]).sqrMagnitude < eps*eps)
                pts.RemoveAt(i);
    }

    /// <summary>
    /// Drops vertices that make no turn in the XZ plane, treating the list as a closed loop. eps
    /// bounds the raw cross product, so it scales with both edge lengths: edges of 2 and 3 units at
    /// a 0.001-rad bend give about 0.006.
    /// </summary>
    public static void RemoveCollinear(List<Vector3> pts, float eps)
    {
        for (int i = pts.Count - 1; i >= 0; i--)
        {
            // Stops at three points so the loop can never collapse below a triangle, even if every
            // remaining vertex is collinear.
            if (pts.Count < 3) break;

            // Wraps around so the first and last vertices are judged against their loop
            // neighbours. After a removal, i may equal Count, but the modulo keeps prev and next
            // in range.
            int prev = (i - 1 + pts.Count) % pts.Count;
            int next = (i + 1) % pts.Count;

            // cross product of XZ-projected vectors along Y only
            float cross = Vector3.Cross(pts[next] - pts[i], pts[i] - pts[prev]).y;

            // if there’s no meaningful turn, drop the middle vertex
            if (Mathf.Abs(cross) < eps)
                pts.RemoveAt(i);
        }
    }

    
    // ============================================================
    //  Conversion helpers
    // ------------------------------------------------------------
    //  Input  …  world-space loop points
    //  Output …  • the loop in parentTransform's local space
    //            • IndexedPolygonPoint array that Poly2Tri can consume
    // ============================================================
    public static (List<Vector3> finalisedWorld, List<IndexedPolygonPoint> polyPoints)
        CleanAndPrepareLoop(List<Vector3> inputWorldPoints, Transform parentTransform)
    {
        // ------------- 0. Sanity ---------------------------------
        if (inputWorldPoints == null || parentTransform == null)
            return (new List<Vector3>(), new List<IndexedPolygonPoint>());

        // ------------- 1. work in loop-local space ---------------
        var loopLocal = inputWorldPoints
                          .Select(wp => parentTransform.InverseTransformPoint(wp))
                          .ToList();
        
        // Each point keeps its position in loopLocal as OriginalIndex, so triangles from Poly2Tri
        // can be mapped back to this list. Poly2Tri gets only X and Z; Y is dropped.
        var indexedLocal = loopLocal
                           .Select((v, i) =>
                               new IndexedPolygonPoint(v.x, v.z, i))
                           .ToList();

        // Both lists are the same length and in the same order, so index i in one matches index i
        // in the other.
        return (loopLocal, indexedLocal);
    }
    
    // ============================================================
    //  Poly2Tri–based triangulation
    // ============================================================

    // Signed area in XZ plane
        private static float SignedArea(List<Vector3> pts)
        {
            // Shoelace formula on X and Z. A 1×1 square (0,0),(1,0),(1,1),(0,1) gives +1, and the
            // reverse order gives -1.
            float area = 0f;
            for (int i = 0; i < pts.Count; i++)
            {
                Vector3 p0 = pts[i];
                Vector3 p1 = pts[(i + 1) % pts.Count];
                area += (p0.x * p1.z - p1.x * p0.z);
            }
            return area * 0.5f;
        }
        
        // ====================================================================
        public static List<int> TriangulateLoop(List<Vector3> initialLoopLocal, List<IndexedPolygonPoint> initialPolyPoints, Transform parentTransform)
        {
            // Starts out aliasing the caller's lists. It is swapped for the hull lists only when
            // the fallback runs, so the returned indices always refer to whichever loopLocal was
            // triangulated.
            List<Vector3> loopLocal = initialLoopLocal;
            List<IndexedPolygonPoint> polyPoints = initialPolyPoints;

            // 1b. Fallback to convex hull if not enough points
            if (polyPoints == null || polyPoints.Count < 3)
            {
                Debug.Log("TriangulateLoop: Initial polyPoints < 3, attempting convex hull fallback.");
                if (initialLoopLocal == null || initialLoopLocal.Count < 3 || parentTransform == null)
                {
                    Debug.LogWarning($"TriangulateLoop aborted: Cannot perform fallback due to insufficient initialLoopLocal points ({initialLoopLocal?.Count ?? 0}) or missing transform.");
                    return new List<int>();
                }

                // Check again if the original world points could form a valid hull
                var worldPointsForHull = initialLoopLocal.Select(v => parentTransform.TransformPoint(v)).ToList();
                // Distinct uses exact Vector3 equality, so points that differ only by
                // floating-point noise still count as separate here.
                if (worldPointsForHull.Distinct().Count() < 3)
                {
                    Debug.LogWarning($"TriangulateLoop aborted: Cannot perform fallback due to insufficient distinct world points ({worldPointsForHull?.Count ?? 0}).");
                    return new List<int>();
                }

                // The hull ignores loop order and any self-crossings, so it always yields a simple
                // polygon that Poly2Tri can accept. Concave detail is lost.
                List<Vector3> hullWorld = ConvexHull2D_MakeHullXZ(worldPointsForHull);

                if (hullWorld == null || hullWorld.Count < 3)
                {
                    Debug.LogWarning($"TriangulateLoop aborted: Convex hull points < 3 ({hullWorld?.Count ?? 0}).");
                    return new List<int>();
                }

                // Clean and prepare the hull points for triangulation
                var prepared       = CleanAndPrepareLoop(hullWorld, parentTransform);
                List<Vector3> hullLocal = prepared.Item1;
                var hullPolyPoints = prepared.Item2;


                // Overwrite original data with fallback data for triangulation
                loopLocal = hullLocal;
                // The hull is re-indexed from 0, so the returned triangle indices refer to
                // hullLocal, not to the caller's original loop.
                polyPoints = hullPolyPoints; // Overwrite the indices list with hull indices
            }

            // Recheck count just before polygon creation
            if (polyPoints == null || polyPoints.Count < 3)
            {
                Debug.LogWarning($"TriangulateLoop aborted: Need >= 3 points, got {polyPoints?.Count} after preparation/fallback.");
                return new List<int>();
            }


            
                    // 2 ▸ build Pathfinding Poly2Tri Polygon + triangulate
                    //     • P2T demands “no crossed corners”
                    //     • any odd/degenerate cloud ⇒ exception, so we catch it
                    var contourCleaned = new Polygon(polyPoints.Cast<PolygonPoint>().ToList());

                    // Any exception from Poly2Tri becomes an empty result rather than reaching the
                    // caller, so an empty list means "no triangles" for every failure path.
                    try
                    {
                        P2T.Triangulate(contourCleaned);          // in-place
                        
                    }
                    catch (Exception)
                    {
                        // triangulation failed – return empty list so caller can decide
                        return new List<int>();
                    }

                    // sanity guard – API says Triangles can be null
                    if (contourCleaned.Triangles == null)
                        return new List<int>();

            // ------------- 3.  Convert tris to original index pairs -------------
            var triOut = new List<int>();
            foreach (var tri in contourCleaned.Triangles)       // Pathfinding Poly2Tri API
            {
                // Only points carrying an OriginalIndex can be mapped back; any other point in a
                // triangle has no index in loopLocal, so that triangle is skipped.
                if (!(tri.Points[0] is IndexedPolygonPoint up0) ||
                    !(tri.Points[1] is IndexedPolygonPoint up1) ||
                    !(tri.Points[2] is IndexedPolygonPoint up2))
                    continue;                                   // skip weirdness

                int i0 = up0.OriginalIndex,
                    i1 = up1.OriginalIndex,
                    i2 = up2.OriginalIndex;

                // (optional) final range-check – paranoia filter
                if (i0 < 0 || i0 >= loopLocal.Count ||
                    i1 < 0 || i1 >= loopLocal.Count ||
                    i2 < 0 || i2 >= loopLocal.Count)
                    continue;

                // Three entries per triangle. The loop below swaps the second and third index of
                // each, which reverses every triangle's winding.
                triOut.Add(i0); triOut.Add(i1); triOut.Add(i2);
            }
            
            // ----------------------------------------------------------
            //  FLIP WIND ORDER
            // ----------------------------------------------------------
            for (int t = 0; t < triOut.Count; t += 3)
            {
                (triOut[t + 1], triOut[t + 2]) = (triOut[t + 2], triOut[t + 1]);
            }

            return triOut;
        }
        

        // Simple monotonic-chain 2-D convex hull for XZ coordinates
        public static List<Vector3> ConvexHull2D_MakeHullXZ(List<Vector3> pts)
        {
            // work in 2-D
            List<Vector2> p = new List<Vector2>(pts.Count);
            foreach (var v in pts) p.Add(new Vector2(v.x, v.z));

            // Sorted by X, then by Z (stored in .y), as monotone chain requires.
            p.Sort((a, b) => a.x != b.x ? a.x.CompareTo(b.x) : a.y.CompareTo(b.y));
            List<Vector2> lower = new List<Vector2>();
            foreach (var pt in p)
            {
                // A cross product of zero or less means no left turn, so collinear points are
                // dropped as well and the hull is counter-clockwise in XZ.
                while (lower.Count >= 2 && Cross(lower[lower.Count - 2], lower[lower.Count - 1], pt) <= 0)
                    lower.RemoveAt(lower.Count - 1);
                lower.Add(pt);
            }
            List<Vector2> upper = new List<Vector2>();
            for (int i = p.Count - 1; i >= 0; i--)
            {
                var pt = p[i];
                while (upper.Count >= 2 && Cross(upper[upper.Count - 2], upper[upper.Count - 1], pt) <= 0)
                    upper.RemoveAt(upper.Count - 1);
                upper.Add(pt);
            }
            // Each chain ends at the other's start point. Removing the last point of each avoids
            // listing the two extreme points twice. This needs both chains to be non-empty, which
            // holds for any non-empty input.
            lower.RemoveAt(lower.Count - 1);
            upper.RemoveAt(upper.Count - 1); // drop duplicate endpoints

            // back to 3-D: keep Y of the first point (should all be the same)
            List<Vector3> hull = new List<Vector3>(lower.Count + upper.Count);
            // Every hull point takes the first input point's Y, so any height variation among the
            // input points is flattened.
            float y = pts[0].y;
            foreach (var h in lower) hull.Add(new Vector3(h.x, y, h.y));
            foreach (var h in upper) hull.Add(new Vector3(h.x, y, h.y));
            return hull;
        }

        /// <summary>
        /// Z of (a-o)×(b-o). For o=(0,0), a=(1,0), b=(0,1) the result is 1, which is a left turn.
        /// </summary>
        private static float Cross(Vector2 o, Vector2 a, Vector2 b)
        {
            return (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x);
        }

        // ============================================================
        // Helper class for Poly2Tri points with original index
        // ============================================================
        public class IndexedPolygonPoint : PolygonPoint
        {
            public int OriginalIndex { get; private set; }

            public IndexedPolygonPoint(double x, double y, int originalIndex) : base(x, y)
            {
                OriginalIndex = originalIndex;
            }
        }
        // ============================================================
}
