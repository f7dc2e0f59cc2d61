using System.Collections.Generic;
using Bubbles_ME;
using DraraVel;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Collects the walls and openings drawn in the AR scene and hands them over as extrusion data
/// when the drawing is done.
/// </summary>
public class ExperienceHandler : ODD_Behaviour
{
    /// <summary>
    /// Set by the new floor popups before the AR scene loads; picks the LiDAR scene over the AR one.
    /// </summary>
    public static bool LiDarMode;

    [SerializeField] private AnchorPoint anchorPoint;
    [SerializeField] private int floorPlanSize = 512;

    private class Line
    {
        public Vector3 Start;
        public Vector3 End;
        public float Length;
        public bool IsWall;
    }

    private readonly List<Line> lines = new List<Line>();
    private readonly Stack<Line> undoneLines = new Stack<Line>();
    private Vector3? lastCorner;
    private bool placingOpening;

    /// <summary>
    /// Adds a corner where the anchor stands; from the second corner on, each corner closes a wall,
    /// or an opening after AddOpening.
    /// </summary>
    public void AddCorner()
    {
        Vector3 corner = anchorPoint != null ? anchorPoint.transform.position : Vector3.zero;
        if (lastCorner.HasValue)
        {
            AddPlaneCorner(lastCorner.Value, corner, Vector3.Distance(lastCorner.Value, corner), !placingOpening);
            placingOpening = false;
        }
        lastCorner = corner;
    }

    public void AddOpening()
    {
        placingOpening = true;
    }

    /// <summary>
    /// Adds one measured line from start to end; isWall false makes it an opening.
    /// </summary>
    public void AddPlaneCorner(Vector3 start, Vector3 end, float length, bool isWall)
    {
        lines.Add(new Line() { Start = start, End = end, Length = length, IsWall = isWall });
        undoneLines.Clear();
        lastCorner = end;
    }

    public void UndoLast()
    {
        if (lines.Count == 0)
            return;

        Line line = lines[lines.Count - 1];
        lines.RemoveAt(lines.Count - 1);
        undoneLines.Push(line);
        lastCorner = line.Start;
    }

    public void RedoLast()
    {
        if (undoneLines.Count == 0)
            return;

        Line line = undoneLines.Pop();
        lines.Add(line);
        lastCorner = line.End;
    }

    public void DeleteEverything()
    {
        lines.Clear();
        undoneLines.Clear();
        lastCorner = null;
        placingOpening = false;
    }

    /// <summary>
    /// Done hands the lines over as extrusion data with the floor plan image ("AR_DONE"); otherwise
    /// the AR scene is closed ("UI_CLOSE_AR").
    /// </summary>
    public void ARDone(bool done)
    {
        if (!done)
        {
            Messenger.SendMessage("UI_CLOSE_AR");
            return;
        }

        Extruded_Json extrusion = new Extruded_Json()
        {
            ImgWidth = floorPlanSize,
            ImgHeight = floorPlanSize,
            ScaleFactor = 1f,
            WallPosition = new List<WallPairs>(),
            DoorPosition = new List<WallPairs>(),
            WindowPosition = new List<WallPairs>(),
            Ext = true
        };

        foreach (Line line in lines)
        {
            WallPairs pair = new WallPairs()
            {
                WallPair = new WallPair()
                {
                    Points = new List<Point>() { new Point(line.Start.x, line.Start.z), new Point(line.End.x, line.End.z) }
                }
            };

            if (line.IsWall)
                extrusion.WallPosition.Add(pair);
            else
                extrusion.WindowPosition.Add(pair);
        }

        Texture2D floorPlan = new Texture2D(floorPlanSize, floorPlanSize);
        Messenger.SendMessage("AR_DONE", "", "", JsonConvert.SerializeObject(extrusion), floorPlan);
    }
}
