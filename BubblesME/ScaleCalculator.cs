/*
 * Builds wall dimension annotations from the poles under PolesParent. For each pole and each wall
 * attached to it, the wall's outward normal is computed relative to MapOrigin, and neighbouring
 * walls facing the same way are walked to find the two end poles of the straight run. That run is
 * measured and, if it is long enough and new, logged into WallSegments and sent as a
 * ScaleCalculated message at layer 0. After all poles are handled, logged runs that chain together
 * are pulled back out of WallSegments and sent at layer 1, offset further outward. The static
 * poles dictionary and WallSegments are shared by the methods and reset before every calculation.
 */
using Bubbles;
using Bubbles_ME_UI;
using RestIntegration;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ScaleCalculator : MyMonoBehaviour
{
    /// <summary>
    /// Poles already visited, filled both by FindRoomWall and by the walk in
    /// FindEndPoleOnWallSegment.
    /// </summary>
    static Dictionary<string, NodeModel> poles = null;
    static Connections WallSegments = null;
    /// <summary>
    /// Normals within this many degrees of parallel or anti-parallel count as the same wall line
    /// rather than a corner.
    /// </summary>
    const float degreeToleranceForWallsFacingSameDirection = 22.5f;
    /// <summary>
    /// Reference point for every outward-normal calculation, so outward means away from the world
    /// origin in the XZ plane.
    /// </summary>
    static Vector2 MapOrigin = new Vector2(0f,0f);
    const float layerOffset = 0.5f;

    [SerializeField]
    private GameObject PolesParent;

    private static NodeModel GetWallByName(string wallName)
    {
        return UserData.GetNode(NodeType.Wall, wallName);
    }

    private static NodeModel GetPoleByName(string poleName)
    {
        return UserData.GetNode(NodeType.Pole, poleName);
    }

    /// <summary>
    /// Returns the unsigned angle in degrees, 0 to 180, from the arccosine of the normalized dot
    /// product. A NaN, which arises from a zero-length vector or a ratio rounded just past ±1,
    /// becomes 0.
    /// </summary>
    public static float AngleBetween(Vector2 a, Vector2 b)
    {
        float angle = Mathf.Acos(Vector2.Dot(a, b) / (a.magnitude * b.magnitude));
        if (float.IsNaN(angle))
        {
            angle = 0;
        }
        // Degrees per radian, scaling the Acos result.
        const double dot = 57.2958;
        return (float)(dot * angle);
    }

    private static string MeasurementToPrint(float measurement)
    {
        if (UIManager.IsInches)
        {
            // Rounding before the floor keeps inches below 12: 143.7 gives feet = floor(144/12) =
            // 12 and inches = round(-0.3) = 0, printing 12'0" rather than 11'12"; 77.6 prints
            // 6'6".
            int feet = Mathf.FloorToInt(Mathf.Round(measurement) / 12);
            int inches = Mathf.RoundToInt(measurement - feet*12);
            return String.Format("{0}'{1}\"", feet, inches);
        }
        else
        {
            return measurement.ToString("F2") +" m";
        }
    }

    /// <summary>
    /// Returns a unit XZ vector perpendicular to the line between the poles, choosing whichever
    /// perpendicular moves the wall midpoint farther from mapCenter. Example: poles at x,z (0,1)
    /// and (2,1): mid (1,1), candidates (0,2) and (0,-2); (1,3) is farther from the origin than
    /// (1,-1), so the result is (0,1). On a tie v90 is kept.
    /// </summary>
    private static Vector2 FindOutwardNormal(Vector2 mapCenter, NodeModel startPole, NodeModel endPole)
    {
        Vector3 p0 = startPole.NodeSync.transform.position;
        Vector3 p1 = endPole.NodeSync.transform.position;

        Vector3 center = (p0 + p1) / 2.0f;
        Vector2 mid = new Vector2(center.x, center.z);

        float rise = (p1.x - p0.x);
        float run = (p1.z - p0.z);
        Vector2 v30 = new Vector2(-1 *  run, rise);
        float d30 = Vector2.Distance(mid + v30, mapCenter);

        Vector2 v90 = new Vector2(run, -1 * rise);
        float d90 = Vector2.Distance(mid + v90, mapCenter);

        Vector2 usingv = v90;
        if ( d30 > d90 )
        {
            usingv = v30;
        }

        usingv.Normalize();

        return usingv;
    }

    private static Vector2 FindOutwardNormal(Vector2 mapCenter, NodeModel WallNode)
    {
       return FindOutwardNormal(mapCenter, GetPoleByName(WallNode.StartPole), GetPoleByName(WallNode.EndPole));
    }

    /// <summary>
    /// Walks outward from each end of StartWall along same-facing walls and returns the far pole in
    /// each direction.
    /// </summary>
    private static Tuple<String, String> FindEndPolesOnWallSegment(NodeModel StartWall, Vector2 wallNormal)
    {
        String endPole1 = FindEndPoleOnWallSegment(StartWall.StartPole, StartWall.EndPole, wallNormal, StartWall.NodeSync.name);

        String endPole2 = FindEndPoleOnWallSegment(StartWall.EndPole, StartWall.StartPole, wallNormal, StartWall.NodeSync.name);

        return new Tuple<String, String>(endPole1, endPole2);
    }

    /// <summary>
    /// True when the angle lies between 22.5 and 157.5 degrees inclusive, since AngleBetween never
    /// leaves 0 to 180; 90 is a corner, 170 is not.
    /// </summary>
    static bool IsAngleBetweenVectorsCorner(Vector2 vec1, Vector2 vec2)
    {
        float ang = AngleBetween(vec1, vec2);
        if (ang > (180.0f - degreeToleranceForWallsFacingSameDirection) && ang < (180.0f + degreeToleranceForWallsFacingSameDirection) ||
            ang < degreeToleranceForWallsFacingSameDirection && ang > -1 * degreeToleranceForWallsFacingSameDirection)
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Recursively steps from StartPoleName across EndPoleName until the line turns. It stops at
    /// EndPoleName when one of its walls has a normal at a corner angle to Normal, or when no
    /// attached wall leads to a pole other than the current two; otherwise it follows the first
    /// such wall.
    /// </summary>
    static private String FindEndPoleOnWallSegment(String StartPoleName, String EndPoleName, Vector2 Normal, String debugNameOfStartWall = "")
    {
        NodeModel endPole = GetPoleByName(EndPoleName);
        List<String> WallNames = new List<string>();

        foreach (KeyValuePair<string, string> item in endPole.ConnectedWallsandPoles)
        {
            WallNames.Add(item.Key);
        }

        foreach (String wallName in WallNames)
        {
            NodeModel wall = GetWallByName(wallName);
            
            Vector2 outNormal =  FindOutwardNormal(MapOrigin, wall);

            
            bool isCorner = IsAngleBetweenVectorsCorner(outNormal, Normal);

            if (isCorner)
            {
                // Only a wall that actually ends at this pole can stop the walk.
                if (wall.StartPole == EndPoleName || wall.EndPole == EndPoleName)
                    return EndPoleName;
            }
        }

        foreach (String wallName in WallNames)
        {
            NodeModel otherWall = GetWallByName(wallName);

            foreach (string otherPoleName in new string[] { otherWall.StartPole, otherWall.EndPole })
            {
                if (otherPoleName != EndPoleName && otherPoleName != StartPoleName)
                {
                    // Each pole passed through is recorded in poles under its pole name.
                    poles.TryAdd(EndPoleName, endPole);
                    return FindEndPoleOnWallSegment(EndPoleName, otherPoleName, Normal, debugNameOfStartWall);
                }
            }
        }
        poles.TryAdd(EndPoleName, endPole);
        return EndPoleName;
    }


    /// <summary>
    /// Sends DestroyTheDimensionators through aja and resets both shared collections.
    /// </summary>
    public void DestroyScaleTree()
    {
        aja.SendMessageImmediate("DestroyTheDimensionators");
        poles = new Dictionary<String, NodeModel>(); 
        WallSegments = new Connections();
    }
    private bool visible = false;

    public override void Awake()
    {
        base.Awake();
    }

    public void SolveTree(string filter, object[] parameters)
    {
        poles = new Dictionary<String, NodeModel>();
        WallSegments = new Connections();
        DoScaleTreeCalculation();
    }

    public void ToggleAnnotations()
    {
        visible = !visible;
        if(visible)
        {
            DoScaleTreeCalculation();
        }
        else
        {
            DestroyScaleTree();
        }    
    }

    /// <summary>
    /// Expects PolesParent to be assigned and every child to have a NodeSync somewhere in its
    /// hierarchy.
    /// </summary>
    public void DoScaleTreeCalculation()
    {
        poles = new Dictionary<String, NodeModel>();
        WallSegments = new Connections();

        int lenChildren = this.PolesParent.transform.childCount;
        for (int i = 0; i < lenChildren; i++)
        {
            var poleRoot = PolesParent.transform.GetChild(i);
            RestIntegration.NodeSync poleNodeSync = poleRoot.GetComponentInChildren<RestIntegration.NodeSync>();
            RestIntegration.NodeModel poleNode = poleNodeSync.Node;
            FindRoomWall(poleNode);
        }
        Tuple<Pole, Pole> endPolesInDimension = null;
        // Drains merged runs from WallSegments and sends each at layer 1; SendAndLogWallSegment
        // logs each sent run back into WallSegments.
        while(WallSegments.FindWallSegment(ref endPolesInDimension))
        {
            if(endPolesInDimension == null)
            {
                break;
            }
            Tuple<String, String> endPoleNames = new Tuple<String,String>(endPolesInDimension.Item1.Name, endPolesInDimension.Item2.Name);
            SendAndLogWallSegment(endPoleNames, 1);
        }
    }

    /// <summary>
    /// Half the X extent of the pole's first child mesh, in world units after lossyScale.
    /// </summary>
    private float findPoleRadius(NodeModel pole)
    {
        var bounds = pole.NodeSync.GetComponentInChildren<MeshFilter>().mesh.bounds.size;
        var scale = pole.NodeSync.transform.lossyScale;
        return Vector3.Scale(scale, bounds).x / 2;
    }


    private void SendAndLogWallSegment(Tuple<String, String> endPoleNames, int layer)
    {
        const float tolerance = 0.5f;

        Vector2 outsideNormal = FindOutwardNormal(MapOrigin,
            GetPoleByName(endPoleNames.Item1), GetPoleByName(endPoleNames.Item2));
        Vector3[] startAndEndOfSegment = new Vector3[2];
        startAndEndOfSegment[0] = GetPoleByName(endPoleNames.Item1).NodeSync.transform.position;
        startAndEndOfSegment[1] = GetPoleByName(endPoleNames.Item2).NodeSync.transform.position;

        Vector3 pushInDirection = startAndEndOfSegment[1] - startAndEndOfSegment[0];

        // Both ends are pulled toward each other by the first pole's radius, so the line spans
        // between pole surfaces rather than pole centres.
        float poleradius = findPoleRadius(GetPoleByName(endPoleNames.Item1));
        pushInDirection = pushInDirection.normalized * poleradius;

        startAndEndOfSegment[0] += pushInDirection;
        startAndEndOfSegment[1] -= pushInDirection;

        Vector3 offset = new Vector3(outsideNormal.x, 0, outsideNormal.y);
        // Layer 0 lies on the wall line itself; layer 1 sits 0.5 units outward along the normal.
        offset = offset * tolerance * layer;

        float height = 0.1f;
        startAndEndOfSegment[0].y = height;
        startAndEndOfSegment[1].y = height;

        // Points 0 and 1 lie on the shortened wall line, and points 2 and 3 are the same ends
        // shifted by offset.
        Vector3[] points = new Vector3[4];
        points[0] = startAndEndOfSegment[0];
        points[1] = startAndEndOfSegment[1];
        points[2] = startAndEndOfSegment[0] + offset;
        points[3] = startAndEndOfSegment[1] + offset;
        // Converts scene distance to display units; dividing by PolesParent's X scale cancels the
        // scaling of the pole container.
        float realWorldScale = UIManager.MeasurementScale * BubblesAppManager.CurrentWorldScale * Bubbles_ME.WallTracing.Instance.CurrentMeasurementScale / PolesParent.transform.localScale.x;
        var lengthInMeters = realWorldScale * Vector3.Distance(startAndEndOfSegment[0], startAndEndOfSegment[1]);
        String wallLengthPrint = MeasurementToPrint(lengthInMeters);

        float wallLength = lengthInMeters;
        // With IsInches the value is in inches, so this converts it to feet and the threshold
        // below means 3 feet (40 in gives 3.33 and passes); otherwise it means 3 metres.
        if(UIManager.IsInches)
        {
            wallLength = wallLength / 12;
        }
        // Because of &&, runs of 3 or less are never logged, and a run already logged is not sent
        // again.
        if (wallLength > 3 && WallSegments.LogConnection(endPoleNames.Item1, endPoleNames.Item2, outsideNormal))
        {
            aja.SendMessageImmediate("ScaleCalculated", "",
                points, wallLengthPrint, outsideNormal);
        }
    }

    /// <summary>
    /// Skips null and already-visited poles, keyed by NodeSync name, then sends a layer-0 run for
    /// every wall attached to this pole; it does not move on to neighbour poles, so callers loop
    /// over all poles.
    /// </summary>
    public void FindRoomWall(NodeModel node)
    {
        if (node == null)
        {
            return;
        }
        String nodeName = node.NodeSync.name;
        if (poles.ContainsKey(nodeName))
        {
            return;
        }
        poles.Add(nodeName, node);


        foreach (var wallInfo in node.ConnectedWallsandPoles)
        {
            NodeModel startWall = GetWallByName(wallInfo.Key);
            Vector2 outsideNormal = FindOutwardNormal(MapOrigin, startWall);
            var endPoleNames = FindEndPolesOnWallSegment(startWall, outsideNormal);
            SendAndLogWallSegment(endPoleNames, 0);
        }


    }
}
