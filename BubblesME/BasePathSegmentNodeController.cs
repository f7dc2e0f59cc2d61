/*
 * Manages path segments in a Unity scene. Each segment is a node with a left and a right marker,
 * and the markers linked to them define the previous and next segments. Each segment also keeps a
 * list of path ids, saved through SetObjectProperty. Static methods treat a path as the set of
 * segments that carry its id, or whose BaseName equals it while their list is empty. They create,
 * rename, extend, delete, highlight and paint those sets, and send BasicContext messages. Instance
 * methods walk the segment graph recursively, using a comma-joined string of UniqueIds as the
 * visited set. SelectedPath and the path-edit flag are static and shared: while path edit is on,
 * painting a segment adds SelectedPath to it and unpainting removes it. Heights are read and
 * written in feet but stored as transform y in meters.
 */
using System.Collections.Generic;
using System.Linq;
using FendaTo.Framework;
using UnityEngine;
using DraraVel.Network;
using DraraVel.Context;


/// <summary>
/// Direction comes from the markers. Segments linked to the left marker count as previous, and
/// segments linked to the right marker count as next.
/// </summary>
public class BasePathSegmentNodeController : BaseNodeController
{
    /// <summary>
    /// Path ids this segment explicitly belongs to, usually "name~:~id". Init reloads the list from
    /// the "PathList" object property, and every method that changes it writes it back. GetPathList
    /// hands out this same instance.
    /// </summary>
    protected List<string> PathList = new List<string>();

    //Height
    [SerializeField] private float segmentHeight = 1;
    /// <summary>
    /// The min and max are only passed as the range in "SetHeightControlValues" messages; the
    /// SegmentHeight setter does not clamp to them.
    /// </summary>
    [SerializeField] private float segmentHeightMin = 1.0f;
    [SerializeField] private float segmentHeightMax = 15f;
    /// <summary>
    /// Activated in SelectNode when the segment ends up selected; may be left unassigned, which is
    /// checked for null.
    /// </summary>
    [SerializeField] private GameObject DirectionArrow;

    /// <summary>
    /// Matches the ControllerType that Init assigns.
    /// </summary>
    public static string DefaultControllerType = "PathSegment";

    /// <summary>
    /// Shared by every segment. Null or empty means no path is selected. SelectPath compares
    /// against it to decide whether anything changes.
    /// </summary>
    public static string SelectedPath { get; protected set; }

    /// <summary>
    /// Converts transform.position.y from meters to feet. The setter ignores changes within 0.005
    /// ft, so UpdateObjectHeight (marker relink, sync, UI refresh) only runs for real moves.
    /// </summary>
    public float SegmentHeight
    {
        get
        {
            return MathUtils.MetersToFeet(transform.position.y);
        }

        set
        {
            if (!MathUtils.FaultTolerantEquals(SegmentHeight, value, 0.005f))
            {
                var pos = transform.position;
                pos.y = MathUtils.FeetToMeters(value);
                transform.position = pos;
                UpdateObjectHeight();
            }
        }
    }

    /// <summary>
    /// The getter falls back to SegmentHeight when there is no left marker. The setter moves only
    /// the left marker's y, then propagates the change through UpdateSegmentEdgeHeightValues.
    /// </summary>
    public float LeftEdgeHeight
    {
        get
        {
            if (LeftMarker != null)
            {
                return MathUtils.MetersToFeet(LeftMarker.position.y);
            }

            return SegmentHeight;
        }

        set
        {
            if (!MathUtils.FaultTolerantEquals(LeftEdgeHeight, value, 0.005f))
            {
                var pos = LeftMarker.position;
                pos.y = MathUtils.FeetToMeters(value);
                LeftMarker.position = pos;
                UpdateSegmentEdgeHeightValues();
            }
        }
    }

    /// <summary>
    /// Same as LeftEdgeHeight, but for the right marker.
    /// </summary>
    public float RightEdgeHeight
    {
        get
        {
            if (RightMarker != null)
            {
                return MathUtils.MetersToFeet(RightMarker.position.y);
            }

            return SegmentHeight;
        }

        set
        {
            if (!MathUtils.FaultTolerantEquals(RightEdgeHeight, value, 0.005f))
            {
                var pos = RightMarker.position;
                pos.y = MathUtils.FeetToMeters(value);
                RightMarker.position = pos;
                UpdateSegmentEdgeHeightValues();
            }
        }
    }

    //Previous Connected Segments
    public List<BasePathSegmentNodeController> PreviousSegment
    {
        get
        {
            // Collects the parent segment of each marker linked to the left marker, skipping
            // linked markers that are not path segment points. Order follows the link dictionary's
            // Values.
            var output = new List<BasePathSegmentNodeController>();
            foreach (var marker in LeftMarkerController.GetLinkedMarkers().Values)
            {
                if (marker is BasePathSegmentPointController)
                {
                    var segment = (marker as BasePathSegmentPointController).ParentNode as BasePathSegmentNodeController;
                    output.Add(segment);
                }
            }

            return output;
        }
    }

    //Connected Segment if this is the forwards path
    public List<BasePathSegmentNodeController> NextSegment
    {
        get
        {
            // Same walk as PreviousSegment, but over the right marker's links, giving the segments
            // that follow this one.
            var output = new List<BasePathSegmentNodeController>();
            foreach (var marker in RightMarkerController.GetLinkedMarkers().Values)
            {
                if (marker is BasePathSegmentPointController)
                {
                    var segment = (marker as BasePathSegmentPointController).ParentNode as BasePathSegmentNodeController;
                    output.Add(segment);
                }
            }

            return output;
        }
    }


    /// <summary>
    /// Returns null for a null or empty id, and also when the id resolves to a node that is not a
    /// path segment.
    /// </summary>
    public static BasePathSegmentNodeController GetPathSegment(string segmentID)
    {
        if (!string.IsNullOrEmpty(segmentID))
        {
            return GetByID(segmentID) as BasePathSegmentNodeController;
        }

        return null;
    }

    public static List<BasePathSegmentNodeController> GetAllPathSegments()
    {
        return GetBaseNodes<BasePathSegmentNodeController>();
    }

    /// <summary>
    /// Membership rule: a segment with an empty PathList matches by its BaseName, otherwise only by
    /// its list. For example, "Path Segment 3" with no paths is returned for "Path Segment 3", but
    /// once it holds any path id it is not. A null or empty name yields an empty list.
    /// </summary>
    public static List<BasePathSegmentNodeController> GetSegmentsOfPath(string pathName)
    {
        var nodes = GetBaseNodes<BasePathSegmentNodeController>();
        var output = new List<BasePathSegmentNodeController>();
        if (!string.IsNullOrEmpty(pathName))
        {
            foreach (var baseNode in nodes)
            {
                if (baseNode.PathList.Count == 0)
                {
                    if (baseNode.BaseName == pathName)
                    {
                        output.Add(baseNode);
                    }
                }
                else
                {
                    if (baseNode.PathList.Contains(pathName))
                    {
                        output.Add(baseNode);
                    }
                }
            }
        }

        return output;
    }

    /// <summary>
    /// Collects the nodes each segment's left and right markers are snapped to, in segment order.
    /// An asset shared by two adjacent segments is added once per segment, so it can appear twice.
    /// </summary>
    public static List<BaseNodeController> GetAssetsOnPath(string pathName)
    {
        var output = new List<BaseNodeController>();

        if (!string.IsNullOrEmpty(pathName))
        {
            foreach (var segment in GetSegmentsOfPath(pathName))
            {
                var left = segment.LeftMarkerController.SnappedParent;
                var right = segment.RightMarkerController.SnappedParent;
                if (left != null)
                {
                    output.Add(left);

                }

                if (right != null)
                {
                    output.Add(right);
                }
            }
        }

        return output;
    }

    /// <summary>
    /// De-duplication happens after prettifying. With prettyNames, "Main~:~5" and "Main~:~9"
    /// collapse into a single "Main".
    /// </summary>
    public static List<string> GetAllPathsBySegment(string segmentID, bool prettyNames=false)
    {
        var output = new List<string>();
        if (!string.IsNullOrEmpty(segmentID))
        {
            var segment = GetPathSegment(segmentID);
            if (segment != null)
            {
                foreach (var path in segment.PathList)
                {
                    string pathName=prettyNames==true?GetPrettyPathName(path):path;
                    if (!output.Contains(pathName))
                    {
                        output.Add(pathName);
                    }
                }

            }
        }

        return output;
    }

    /// <summary>
    /// Union of every segment's explicit path ids in first-seen order. Segments matched only by
    /// BaseName contribute nothing.
    /// </summary>
    public static List<string> GetAllPaths(bool prettyNames=false)
    {
        var output = new List<string>();
        var segments = GetAllPathSegments();
        foreach (var segment in segments)
        {

            foreach (var path in segment.GetPathList())
            {
                string pathName = prettyNames == true ? GetPrettyPathName(path) : path;
                if (!output.Contains(pathName))
                {
                    output.Add(pathName);
                }
            }
        }

        return output;
    }

    //Static Statement
    public static void SelectPath(string pathName = "", Color? c=null, bool select = false, bool paintPath = false)
    {

        // Runs even when pathName is already selected. In that case nothing else happens: no
        // re-highlight and no "PathSelected" message.
        DeSelectAllNodes();
        if (SelectedPath != pathName)
        {
            // The previous path is unhighlighted by name before SelectedPath is blanked. Blanking
            // it before UnPaintAssets matters because this class's UnPaintAsset removes
            // SelectedPath from a segment while path edit is on; an empty value keeps the old
            // path's membership intact.
            UnHighlightPath(SelectedPath, false);
            SelectedPath = "";
            UnPaintAssets();

            SelectedPath = pathName;

            // An empty pathName just clears the selection. Painting is chosen over highlighting
            // only when paintPath is set.
            if (!string.IsNullOrEmpty(pathName))
            {
                if (paintPath)
                {
                    PaintPath(pathName, c);
                }
                else
                {
                    HighlightPath(pathName, c);
                }
            }

            if (select)
            {
                SelectCurrentPath();

            }

            // Sent immediately with the new name, which may be empty when the selection was
            // cleared.
            BasicContext.SendMessageImmediate("PathSelected", pathName);
        }
    }

    /// <summary>
    /// Re-activates every segment of the selected path (a hidden layer may have disabled them) and
    /// selects any that are not already selected.
    /// </summary>
    private static void SelectCurrentPath()
    {
        if (string.IsNullOrEmpty(SelectedPath))
        {
            DeSelectAllNodes();
            return;
        }

        var segments = GetSegmentsOfPath(SelectedPath);
        foreach (var segment in segments)
        {
            segment.gameObject.SetActive(true);
            if (!segment.IsSelected)
            {
                segment.DoSelect(false);
            }
        }
    }

    /// <summary>
    /// Each segment's PaintAsset override also adds SelectedPath to that segment when path edit is
    /// on.
    /// </summary>
    public static void PaintPath(string pathName, Color? c, bool unpaintAssets = false)
    {
        if (unpaintAssets)
        {
            UnPaintAssets();
        }

        var segments = GetSegmentsOfPath(pathName);

        foreach (var segment in segments)
        {
            segment.PaintAsset(c);
        }
    }




    /// <summary>
    /// When a color is given, a new URP unlit material is created on every call. Without a color,
    /// SetHighlight receives null. An empty name unhighlights SelectedPath instead.
    /// </summary>
    public static void HighlightPath(string pathName, Color? c, bool deselect=true)
    {
        if (!string.IsNullOrEmpty(pathName))
        {

            Material m = null;
            if (c != null)
            {
                m = new Material(Shader.Find("Universal Render Pipeline/Unlit"));
                m.color = (Color)c;
                
            }
            HighlightPath(pathName,deselect, m);
        }
        else
        {
            UnHighlightPath();
        }
    }


    private static Material HighlightMaterial = null;

    /// <summary>
    /// The segment list is fetched before the old highlight is cleared. UnHighlightPath("", false)
    /// targets the current SelectedPath without deselecting, and it does not change any PathList.
    /// Segments hidden by their layer are activated so the highlight shows.
    /// </summary>
    public static void HighlightPath(string pathName, bool deselect=true, Material m = null)
    {
        if (!string.IsNullOrEmpty(pathName))
        {

            var segList = GetSegmentsOfPath(pathName);
            UnHighlightPath("",false);
            if (m!= null)
            {
                HighlightMaterial = m;
            }

            if (deselect)
            {
                DeSelectAllNodes();
            }

            foreach (var segment in segList)
            {
                segment.gameObject.SetActive(true);
                segment.SetHighlight(m);    
            }
        }
    }




    /// <summary>
    /// An empty pathName falls back to SelectedPath. Each segment's visibility is restored from the
    /// layer state for its ControllerType; then it is deselected and unhighlighted.
    /// </summary>
    public static void UnHighlightPath(string pathName="", bool deselectAll = true)
    {

        if (deselectAll)
        {
            DeSelectAllNodes();
        }

        if (string.IsNullOrEmpty(pathName))
        {
            pathName = SelectedPath;
        }

        if (!string.IsNullOrEmpty(pathName))
        {
            var segList = GetSegmentsOfPath(pathName);
            foreach (var segment in segList)
            {
                segment.gameObject.SetActive(!Layers.Layer.IsLayerHidden(segment.ControllerType));
                segment.SelectNode(false, false);
                segment.RemoveHighlight();
            }
        }
    }

    /// <summary>
    /// Wraps a full path id; PrettyName strips the "~:~" suffix.
    /// </summary>
    public class PathModel
    {
        public string name;

        public string PrettyName
        {
            get { return GetPrettyPathName(name); }
        }

        public PathModel(string path)
        {
            name = path;
        }

        /// <summary>
        /// Compares full ids, so "Main~:~5" and "Main~:~9" are different even though both show as
        /// "Main". The object casts below avoid recursing into this operator.
        /// </summary>
        public static bool operator ==(PathModel a, PathModel b)
        {
            // If both are null, or both are same instance, return true.
            if (System.Object.ReferenceEquals(a, b))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            // Return true if the fields match:
            return a.name == b.name;
        }

        public static bool operator !=(PathModel a, PathModel b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            // If parameter is null return false.
            if (obj == null)
            {
                return false;
            }

            return this == obj;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// Swaps the pretty part of the id and keeps the suffix. For example, name "Main~:~42" with
    /// newName "Loop" becomes "Loop~:~42". SelectedPath, segments and runs are renamed before the
    /// model is mutated. The message carries the new id plus the old id and the same, now-updated
    /// model instance.
    /// </summary>
    public static PathModel RenamePath(PathModel pathModel, string newName)
    {
        if (!string.IsNullOrEmpty(pathModel.name))
        {
            var oldName = pathModel.PrettyName;
            var newID = pathModel.name.Replace(oldName, newName);

            if (pathModel.name == SelectedPath)
            {
                SelectedPath = newID;
            }

            // Segments matched only by a BaseName equal to the old id are included too;
            // RenameSegmentPath gives them the new id explicitly.
            foreach (var segment in GetSegmentsOfPath(pathModel.name))
            {
                segment.RenameSegmentPath(pathModel.name, newID);
            }

            Run.RenameRunPath(pathModel.name, newID);
            var lastName = pathModel.name;
            pathModel.name = newID;

            BasicContext.SendMessage("PathUpdated",  newID, new object[]{lastName, pathModel});

        }

        return pathModel;
    }

    /// <summary>
    /// Exactly two segments are treated as endpoints: the path is the connected route between them,
    /// including intermediates. If no route exists, no segment gets the path, but "PathCreated" is
    /// still sent. Any other count uses the given list as-is.
    /// </summary>
    public static void CreatePath(string pathName, List<BasePathSegmentNodeController> segments)
    {
        var newPathName = CreateUniquePathName(pathName);

        var links = segments;

        if (segments.Count == 2)
        {
            links = segments[0].GetConnectedRouteToSegment(segments[1]);
        }

        foreach (var segment in links)
        {
            segment.AddPath(newPathName);
        }

        DeSelectAllNodes();
        BasicContext.SendMessage("PathCreated", newPathName);
    }

    /// <summary>
    /// A single segment is joined to the path through the route to the nearest segment already on
    /// it; that segment is part of the route, and AddPath skips it. Without a route, only the given
    /// segments are added.
    /// </summary>
    public static void ExtendPath(string pathName, List<BasePathSegmentNodeController> segments)
    {

        if (!string.IsNullOrEmpty(pathName))
        {

            var links = segments;

            if (segments.Count == 1)
            {
                links = segments[0].GetConnectedRouteToPath(pathName);
            }

            if (links.Count == 0)
            {
                links = segments;
            }

            // Clearing SelectedPath stops AddPath from re-highlighting the whole path once per
            // added segment. It also means a later SelectPath with this name is not treated as a
            // no-op.
            if (SelectedPath == pathName)
            {
                SelectedPath = "";
            }

            foreach (var segment in links)
            {
                segment.AddPath(pathName);
            }

            BasicContext.SendMessage("PathExtended", pathName);
        }
    }

    /// <summary>
    /// Appends "~:~" and the next network id. If NetIDGen.Instance() is null, the null-conditional
    /// call yields null and the result ends in the bare separator.
    /// </summary>
    public static string CreateUniquePathName(string pathName)
    {
        return pathName + "~:~" + NetIDGen.Instance()?.nextId();
    }

    /// <summary>
    /// Returns the text before the first "~:~". Names without the separator, such as "Path*:[3]",
    /// come back whole.
    /// </summary>
    public static string GetPrettyPathName(string pathName)
    {
        return pathName.Split("~:~")[0];
    }

    /// <summary>
    /// Sum of each segment's straight-line marker-to-marker distance in world units. Order and
    /// connectivity are not considered.
    /// </summary>
    public static float GetPathLength(string pathName)
    {
        float length = 0;
        var segments = GetSegmentsOfPath(pathName);
        foreach (var segment in segments)
        {
            length += segment.GetSegmentLength();
        }

        return length;
    }

    /// <summary>
    /// A selected path is first deselected through SelectPath(""), which also unhighlights it and
    /// broadcasts "PathSelected" with an empty name. Then runs and segments drop the id.
    /// </summary>
    public static void DeletePath(string pathName)
    {
        if (!string.IsNullOrEmpty(pathName))
        {
            if (pathName == SelectedPath)
            {
                SelectPath("");
            }
            Run.RemovePath(pathName);
            var segments = GetSegmentsOfPath(pathName);
            foreach (var segment in segments)
            {
                segment.RemoveSegmentPath(pathName);
            }

            BasicContext.SendMessage("PathDeleted", pathName);
        }
    }

    /// <summary>
    /// Every other segment must be reachable from the first. For [A,B,C], the routes A→B and A→C
    /// are checked. A single segment counts as connected; an empty list does not.
    /// </summary>
    public static bool CheckIfConnected(List<BasePathSegmentNodeController> segments)
    {
        if (segments.Count > 1)
        {

            var leadSegment = segments[0];
            for (int i = 1; i < segments.Count; i++)
            {
                var connected = leadSegment.GetConnectedRouteToSegment(segments[i]);
                if (connected.Count == 0)
                {
                    return false;
                }
            }
        }

        return segments.Count > 0;
    }

    private static bool _PathEdit = false;
    private static Color? _PathEditColor=null;
    /// <summary>
    /// Turning path edit on switches to single selection with the stored color, or yellow if there
    /// is none; turning it off returns to multi selection. _PathEditColor must be set before this
    /// setter runs.
    /// </summary>
    private static bool PathEdit
    {
        get => _PathEdit;
        set
        {
            if (value)
            {
                SetSelectionMode(SelectionMode.Single, _PathEditColor??Color.yellow);
            }
            else
            {
                SetSelectionMode(SelectionMode.Multi);
            }
            _PathEdit = value;
        }
    }

    /// <summary>
    /// Turning path edit off also discards the color, so the next activation falls back to yellow
    /// unless a color is passed.
    /// </summary>
    public static void SetPathEdit(bool on = true, Color? pathColor = null)
    {
        if (!on)
        {
            pathColor = null;
        }

        _PathEditColor = pathColor;
        PathEdit = on;
    }

    /// <summary>
    /// Straight distance between the two markers' world positions; any bend in between is not
    /// measured.
    /// </summary>
    public float GetSegmentLength()
    {
        return Vector3.Distance(LeftMarker.position, RightMarker.position);
    }

    /// <summary>
    /// A listed id is replaced in place, keeping its position in the list. A segment that belonged
    /// only through its BaseName gets the new id added. The list is re-saved whenever pathName is
    /// non-empty, even if nothing matched.
    /// </summary>
    public void RenameSegmentPath(string pathName, string newName)
    {
        if (!string.IsNullOrEmpty(pathName))
        {

            if (PathList.Contains(pathName))
            {
                var index = PathList.FindIndex((s) => { return s == pathName; });
                if (index != -1)
                {
                    PathList[index] = newName;
                }
            }
            else
            {

                if (BaseName == pathName)
                {
                    AddPath(newName);
                }
            }
            SetObjectProperty("PathList", PathList, true);
        }
    }

    /// <summary>
    /// Saves only when the id was present. Once the last id is removed, the segment falls back to
    /// BaseName matching in GetSegmentsOfPath.
    /// </summary>
    public void RemoveSegmentPath(string pathName)
    {


        if (PathList.Contains(pathName))
        {
            PathList.Remove(pathName);
            SetObjectProperty("PathList", PathList, true);
        }

    }

    /// <summary>
    /// Returns the live list, not a copy, so callers that modify it change this segment without
    /// saving.
    /// </summary>
    public List<string> GetPathList()
    {
        return PathList;
    }

    /// <summary>
    /// Ignores empty or duplicate ids. When the added id is the selected path, the whole path is
    /// re-highlighted, which through the color overload also deselects all nodes.
    /// </summary>
    public void AddPath(string pathName, Color? c=null)
    {
        if (!string.IsNullOrEmpty(pathName))
        {
            if (!PathList.Contains(pathName))
            {
                PathList.Add(pathName);
                SetObjectProperty("PathList", PathList, true);

                if (SelectedPath == pathName)
                {
                    HighlightPath(pathName, c);
                }
            }
        }
    }

    /// <summary>
    /// Adds the ids to this segment and to everything reachable through NextSegment. traverseString
    /// holds the visited UniqueIds, so a loop stops at a segment already on the string.
    /// </summary>
    public void PushPathForward(List<string> pathList, string traverseString="")
    {
        if (!traverseString.Contains(UniqueId))
        {
            traverseString += "," + UniqueId;
            foreach (var path in pathList)
            {
                AddPath(path);
            }

            foreach (var segment in NextSegment)
            {
                segment.PushPathForward(pathList, traverseString);
            }
        }
    }

    /// <summary>
    /// Copies path ids from the immediate previous segments only; it does not recurse further back.
    /// </summary>
    public void GetBackwardPath()
    {
        foreach (var segment in PreviousSegment)
        {
            foreach (var path in segment.GetPathList())
            {
                AddPath(path);
            }
        }
    }

    /// <summary>
    /// Checks the explicit list only, unlike GetSegmentsOfPath, which also matches by BaseName.
    /// </summary>
    public bool IsOnPath(string path)
    {
        return PathList.Contains(path);
    }

    /// <summary>
    /// Depth-first search, forwards first and then backwards. The route comes back target-first and
    /// ends with this segment. For example, with A→B→C, A.GetConnectedRouteToSegment(C) returns
    /// [C,B,A]. The result is empty if there is no route or this segment was already visited.
    /// Strings are passed by value, so the visited set only grows along the current branch; sibling
    /// calls do not see each other's visits.
    /// </summary>
    public List<BasePathSegmentNodeController> GetConnectedRouteToSegment(BasePathSegmentNodeController searchSegment, string traverseString = "")
    {
        var output = new List<BasePathSegmentNodeController>();
        if (!traverseString.Contains(UniqueId))
        {
            traverseString += "," + UniqueId;
            if (searchSegment == this)
            {
                output.Add(this);
            }            
            else
            {
                //issues when attempting backwards search first need to end 1 way search if there is a loop
                bool ableToSearch=false;
                // Forward search runs only if at least one next segment is still unvisited.
                foreach (var segment in NextSegment)
                {
                    if (!traverseString.Contains(segment.UniqueId))
                    {
                        ableToSearch = true;
                        break;
                    }
                }

                if (ableToSearch)
                {
                    foreach (var segment in NextSegment)
                    {
                        var fulfilled = segment.GetConnectedRouteToSegment(searchSegment, traverseString);
                        if (fulfilled.Count > 0)
                        {
                            output.AddRange(fulfilled);
                            output.Add(this);
                            break;
                        }
                    }
                }

                // The backward search is skipped entirely if any previous segment is already on
                // the route string. For example, after arriving at C forward from B, C will not
                // turn back. It also runs only when the forward search found nothing.
                bool ableToSearch2 = true;
                foreach (var segment in PreviousSegment)
                {
                    if (traverseString.Contains(segment.UniqueId))
                    {
                        ableToSearch2 = false;
                        break;
                    }
                }

                if (ableToSearch2 && output.Count==0)
                {
                    foreach (var segment in PreviousSegment)
                    {
                        var fulfilled = segment.GetConnectedRouteToSegment(searchSegment, traverseString);
                        if (fulfilled.Count > 0)
                        {
                            output.AddRange(fulfilled);
                            output.Add(this);
                            break;
                        }
                    }
                }
            }
        }

        return output;
    }

    /// <summary>
    /// Same search as GetConnectedRouteToSegment, but it stops at the first segment whose explicit
    /// list holds pathName; that segment comes first in the result and this one last. Here forward
    /// search is skipped if any next segment was already visited.
    /// </summary>
    public List<BasePathSegmentNodeController> GetConnectedRouteToPath(string pathName, string traverseString = "")
    {
        var output = new List<BasePathSegmentNodeController>();
        if (!traverseString.Contains(UniqueId))
        {
            traverseString += "," + UniqueId;
            if (IsOnPath(pathName))
            {
                output.Add(this);
            }
            else
            {
                //issues when attempting backwards search first need to end 1 way search if there is a loop
                bool ableToSearch=true;
                foreach (var segment in NextSegment)
                {
                    if (traverseString.Contains(segment.UniqueId))
                    {
                        ableToSearch = false;
                        break;
                    }
                }

                if (ableToSearch)
                {
                    foreach (var segment in NextSegment)
                    {
                        var fulfilled = segment.GetConnectedRouteToPath(pathName, traverseString);
                        if (fulfilled.Count > 0)
                        {
                            output.AddRange(fulfilled);
                            output.Add(this);
                            break;
                        }
                    }
                }

                if (output.Count == 0)
                {
                    bool ableToSearch2 = true;
                    foreach (var segment in PreviousSegment)
                    {
                        if (traverseString.Contains(segment.UniqueId))
                        {
                            ableToSearch2 = false;
                            break;
                        }
                    }

                    if (ableToSearch2)
                    {
                        foreach (var segment in PreviousSegment)
                        {
                            var fulfilled = segment.GetConnectedRouteToPath(pathName, traverseString);
                            if (fulfilled.Count > 0)
                            {
                                output.AddRange(fulfilled);
                                output.Add(this);
                                break;
                            }
                        }
                    }
                }
            }
        }

        return output;
    }

    /// <summary>
    /// After the base selection, a selected segment announces itself, sends altitude and ceiling
    /// "SegmentSelected" messages, and fills the height control. The control gets the height in
    /// feet, the min/max range, and the right edge before the left edge.
    /// </summary>
    public override void SelectNode(bool isSelected = true, bool forceMultiSelect = false)
    {
        base.SelectNode(isSelected, forceMultiSelect);
        if (IsSelected)
        {
            Messenger.SendMessage("ME_ASSET_NODE_SELECTED", UniqueId,this, VerticalAligned, false,  MultiSelectList?.Count);
            var refHeight = MathUtils.MetersToFeet(gameObject.transform.position.y);
            Messenger.SendMessage("SegmentSelected",
                    this, CameraViewSettings.CameraSettingsControl.Altitude);

            Messenger.SendMessage("SegmentSelected", this, CameraViewSettings.CameraSettingsControl.CeilingHeight);

            Messenger.SendMessage("SetHeightControlValues", "Segment", UniqueId,
                CameraViewSettings.CameraSettingsControl.None, refHeight, segmentHeightMin, segmentHeightMax, RightEdgeHeight, LeftEdgeHeight);


            //Direction Arrow Object
            if (DirectionArrow != null)
            {
               DirectionArrow.SetActive(isSelected);
            }
        }


    }

    /// <summary>
    /// Paths whose only segment is this one are collected first and deleted afterwards, because
    /// DeletePath removes ids from this PathList and the list cannot change while it is being
    /// iterated.
    /// </summary>
    public override void DeleteNode()
    {

        //Remove any paths only by this segment
        List<string> deletePaths = new List<string>();
        foreach (var path in PathList)
        {
            var segments = GetSegmentsOfPath(path);
            if (segments.Count == 1 && segments[0].UniqueId == UniqueId)
            {
                deletePaths.Add(path);
            }

        }

        foreach (var path in deletePaths)
        {
            DeletePath(path);
        }

        Messenger.SendMessage("PathSegmentDeleted", UniqueId);
        base.DeleteNode();
    }

    /// <summary>
    /// With more than one node selected, copying switches to group mode. A resulting segment copy
    /// starts with no paths and is named from the current segment count.
    /// </summary>
    public override BaseNodeController QuickCopy(RestIntegration.Point3 worldPos, bool selectOriginal = true, Vector3? anchorPoint = null, object props = null)
    {
        if (MultiSelectList.Count > 1)
        {
            CopyMode = CopyType.Group;
        }

        var copyNode = base.QuickCopy(worldPos, selectOriginal, anchorPoint, props);

        if (copyNode is BasePathSegmentNodeController)
        {
            var nodeCount = GetBaseNodes<BasePathSegmentNodeController>()?.Count ?? 1;
            ((BasePathSegmentNodeController)copyNode).PathList.Clear();
            ((BasePathSegmentNodeController)copyNode).BaseName = $"Path Segment {nodeCount}";
            

        }

        return copyNode;
    }

    /// <summary>
    /// Group copies get the same reset: an empty path list and a count-based name.
    /// </summary>
    public override BaseNodeController QuickGroupCopy(RestIntegration.Point3 worldPos, bool selectOriginal = true, Vector3? anchorPoint = null)
    {
        var copyNode = base.QuickGroupCopy(worldPos, selectOriginal, anchorPoint);

        if (copyNode is BasePathSegmentNodeController)
        {
            var nodeCount = GetBaseNodes<BasePathSegmentNodeController>()?.Count??1;
            ((BasePathSegmentNodeController)copyNode).PathList.Clear();
            ((BasePathSegmentNodeController)copyNode).BaseName = $"Path Segment {nodeCount}";
        }

        return copyNode;
    }

    /// <summary>
    /// SnapEdgePoint is read as an offset along the parent's right, up and forward axes without
    /// scale. For example, (1,0,2) places the segment at parent position + right·1 + forward·2. The
    /// segment is deselected first, and stacked attachments are realigned recursively after it
    /// moves.
    /// </summary>
    public override void RealignToParent()
    {
        if (IsSnapped || IsStacked)
        {

            if (IsSelected)
            {
                SelectNode(false);
            }
            var parent = IsSnapped ? SnappedParent : StackedParent;
            //calcualtes vector from world position
            var relativeRight = SnapEdgePoint.x * parent.transform.right;
            var relativeForward = SnapEdgePoint.z * parent.transform.forward;
            var relativeUp = SnapEdgePoint.y * parent.transform.up;
            var relativeWorldPoint = relativeRight + relativeForward + relativeUp;

            var worldPoint = (parent.transform.position + relativeWorldPoint);

            if (IsSnapped)
            {
                AlignSnap(Vector3.zero);
                if (IsSnappedVertical)
                {
                    // Multiplying the rotation by its own inverse and then the delta is the same
                    // as assigning SnappedRotationDelta directly.
                    transform.rotation *= Quaternion.Inverse(transform.rotation) * SnappedRotationDelta;
                }
            }
            else
            {
                // Stacked segments sit at the parent's top edge height and take the parent's
                // rotation combined with the stored delta.
                worldPoint.y = parent.PositionAtTopEdge.y;
                transform.rotation = parent.transform.rotation * StackedRotationDelta;
            }

            transform.position = worldPoint;

            foreach (var attachment in ConnectedObjects.Values)
            {
                if (attachment.IsStacked)
                {
                    (attachment as BaseNodeController).RealignToParent();
                }
            }

        }
    }

    protected override void OnLockMoveMentToSelectPlane(string eventFilter, object[] p)
    {
        base.OnLockMoveMentToSelectPlane(eventFilter, p);

        var info = Messenger.ParseEventName(eventFilter);
    }

    /// <summary>
    /// A double tap on this segment selects its whole connected network; taps on other objects go
    /// to the base handler.
    /// </summary>
    protected override void OnDoubleTap(string eventFilter, object[] p)
    {
        var hitObjectID = Messenger.ParseParam<string>(p, 0);
        if (hitObjectID == UniqueId)
        {
            SelectConnectedPathSegments();
        }
        else
        {
            base.OnDoubleTap(eventFilter, p);
        }

    }

    /// <summary>
    /// Flood-selects in both directions. Unlike the route searches, the returned visited string is
    /// fed back into the next sibling call, so each segment is entered at most once per fill.
    /// </summary>
    public string SelectConnectedPathSegments(string requestors="")
    {

        //highlight
        if (!IsSelected)
        {
            DoSelect(false);
        }
        requestors = requestors + "," + UniqueId;

        //check in the other direction
        foreach (var segment in NextSegment)
        {
            if (!requestors.Contains(segment.UniqueId))
            {
                requestors = segment.SelectConnectedPathSegments(requestors);
            }
        }

        foreach (var segment in PreviousSegment)
        {
            if (!requestors.Contains(segment.UniqueId))
            {
                requestors = segment.SelectConnectedPathSegments(requestors);
            }
        }

      
        return requestors;
    }

    /// <summary>
    /// Forward-only version of SelectConnectedPathSegments, following NextSegment with the same
    /// shared visited string.
    /// </summary>
    public string SelectForwardPath(string requestors = "")
    {
        if (!IsSelected)
        {
            DoSelect(false);
        }

        requestors = requestors + "," + UniqueId;
        foreach (var segment in NextSegment)
        {
            if (!requestors.Contains(segment.UniqueId))
            {
                requestors = segment.SelectForwardPath(requestors);
            }
        }

        return requestors;
    }

    /// <summary>
    /// Backward-only version, following PreviousSegment with the same shared visited string.
    /// </summary>
    public string SelectBackwardPath(string requestors = "")
    {
        if (!IsSelected)
        {
            DoSelect(false);
        }

        requestors = requestors + "," + UniqueId;
        foreach (var segment in PreviousSegment)
        {
            if (!requestors.Contains(segment.UniqueId))
            {
                requestors = segment.SelectBackwardPath(requestors);

            }
        }

        return requestors;
    }

    /// <summary>
    /// Resets the markers, relinks snapped markers on every morph marker, syncs the data, then
    /// refreshes the height UI.
    /// </summary>
    public override void UpdateObjectHeight()
    {
        //segment specific work to show the heights of its left/right marker if snapped and force sync to all items

        ResetMarkers();
        foreach (var marker in MorphMarkers)
        {
            marker.LinkSnappedMarkers(true, true);
        }

        UpdateSyncData();
        UpdateHeightValues();
    }

    public override void UpdateHeightValues()
    {
        // Refreshes the control only when this segment is the sole selection, so a multi-selection
        // does not show one segment's values.
        if (MultiSelectList.Count == 1 && IsSelected)
        {
            Messenger.SendMessageImmediate("SetHeightControlValues", "Segment", UniqueId,
                CameraViewSettings.CameraSettingsControl.None,
                SegmentHeight, segmentHeightMin, segmentHeightMax, RightEdgeHeight, LeftEdgeHeight);
        }

    }

    protected override void RegisterEventListeners()
    {
        // All listeners are filtered by UniqueId. Both dual-altitude events share one handler,
        // which tells them apart by a "2" in the event name.
        Messenger.AddMessageListener(OnSegmentAltitudeChanged, "AssetDualAltitudeChanged", UniqueId);
        Messenger.AddMessageListener(OnSegmentAltitudeIncrementalChanged, "AssetAltitudeIncremental_Changed", UniqueId);
        Messenger.AddMessageListener(OnSegmentAltitudeChanged, "AssetDualAltitude2Changed", UniqueId);
        Messenger.AddMessageListener(OnSetSegmentVertical, "SetSegmentVertical", UniqueId);
        Messenger.AddMessageListener(OnSetSegmentHorizontal, "SetSegmentHorizontal", UniqueId);
        base.RegisterEventListeners();
    }

    /// <summary>
    /// Switching to horizontal goes through the VerticalAligned setter and then refreshes heights,
    /// markers and sync data.
    /// </summary>
    void OnSetSegmentHorizontal(string eventFilter, object[] p)
    {
        VerticalAligned = false;
        UpdateObjectHeight();
    }

    void OnSetSegmentVertical(string eventFilter, object[] p)
    {
        VerticalAligned = true;
        UpdateObjectHeight();
    }



    //Attempt to simply hit auto detecting for vertical segments
    public override bool VerticalAligned
    {
        get
        {
            // The getter drops any stored "VerticalAligned" property and derives the value from
            // geometry. The segment is vertical when the edges differ in y but match exactly in x
            // and z. For example, edges (0,0,0) and (0,3,0) are vertical, while (1,3,0) is
            // horizontal. Reading the value also updates CollisionFX, and without CollisionFX the
            // result is false.
            RemoveObjectProperty("VerticalAligned", true);
            var left = PositionAtLeftEdge;
            //determine height based on markers
            if (left.y == PositionAtRightEdge.y)
            {
                if (CollisionFX != null)
                {
                    CollisionFX.ScaleAlignment = Bubbles_ME.CollisionEffects.Alignment.Horizontal;
                }
            }
            else
            {
                left.y = PositionAtRightEdge.y;
                if (left == PositionAtRightEdge)
                {
                    if (CollisionFX != null)
                    {
                        CollisionFX.ScaleAlignment = Bubbles_ME.CollisionEffects.Alignment.Vertical;
                    }
                }
                else
                {
                    if (CollisionFX != null)
                    {
                        CollisionFX.ScaleAlignment = Bubbles_ME.CollisionEffects.Alignment.Horizontal;
                    }
                }
            }

            return CollisionFX != null && CollisionFX.ScaleAlignment == Bubbles_ME.CollisionEffects.Alignment.Vertical;
        }

        set
        {
            // The setter only acts when CollisionFX exists. A later read recomputes the value from
            // edge positions, so it can override what was set.
            if (CollisionFX != null)
            {
                CollisionFX.ScaleAlignment = value ? Bubbles_ME.CollisionEffects.Alignment.Vertical : Bubbles_ME.CollisionEffects.Alignment.Horizontal;
                SetAlignment(value ? Bubbles_ME.CollisionEffects.Alignment.Vertical : Bubbles_ME.CollisionEffects.Alignment.Horizontal);
            }
            
        }
    }

    private void UpdateReverseMarkerConnection()
    {

        GetBackwardPath();
    }

    /// <summary>
    /// A segment with no path gets a generated name "Path*:[n]", where n is the count of distinct
    /// paths. This name has no "~:~" suffix. The segment's own id seeds the traverse string, so
    /// pushing forward never loops back here.
    /// </summary>
    private void UpdateForwardMarkerConnection()
    {
        if (PathList.Count == 0)
        {

            AddPath($"Path*:[{GetAllPaths().Count}]");
        }

        foreach (var segment in NextSegment)
        {
            segment.PushPathForward(PathList, UniqueId);
        }
    }

    /// <summary>
    /// When no BaseName was loaded, a default name is built from the segment count. PathList is
    /// read from the stored property, with the current list as the default. New nodes snap at the
    /// center and announce "PathSegmentCreated".
    /// </summary>
    public override void Init(BaseFactory factory, string uniqueID = "", string templateName = "", bool newNode = false)
    {

        ControllerType = "PathSegment";
        CopyMode = CopyType.Attach;

        base.Init(factory, uniqueID, templateName, newNode);
        if (string.IsNullOrEmpty(BaseName))
        {
            var nodeCount = GetBaseNodes<BasePathSegmentNodeController>()?.Count ?? 1;
            BaseName = $"Path Segment {nodeCount}";
        }

        PathList = GetObjectProperty("PathList", PathList);
        
        SegmentHeight = SegmentHeight;
        if (newNode)
        {
            SnappingMode = SnapMode.Center;
            Messenger.SendMessage("PathSegmentCreated", UniqueId);
        }

    }

    protected override void SetSnapParent(BaseNodeController snapObject, BaseSnapPoint snapProxy=null)
    {
        base.SetSnapParent(snapObject, snapProxy);
        if (SnappedParent == null)
        {
            // After unsnapping, reading VerticalAligned recomputes alignment from the edges, and
            // the setter applies it through SetAlignment.
            VerticalAligned = VerticalAligned;
        }

    }

    /// <summary>
    /// Left and Right face along the parent's right axis. Forward and Backward pick whichever of
    /// the parent's forward or its reverse is closer to the current forward, and update
    /// SnappedForwardAlignment to match. For example, with current forward (0,0,1) and parent
    /// forward (0,0,-1), distances 2 &gt; 0 keep facing (0,0,1) and the mode becomes Backward.
    /// </summary>
    public override Vector3 AlignSnap(Vector3 snapPoint)
    {
        var myForward = transform.forward;
        var vectorForwardToSnapForward = SnappedParent.transform.forward;

        var eulers = transform.eulerAngles;

        var fwdEvFwd = Vector3.Distance(myForward, vectorForwardToSnapForward);
        var fwdEvRev = Vector3.Distance(myForward, -vectorForwardToSnapForward);

        switch (SnappedForwardAlignment)
        {
            case ForwardAlignment.Left:
                transform.forward = -SnappedParent.transform.right;
                break;
            case ForwardAlignment.Right:
                transform.forward = SnappedParent.transform.right;
                break;
            case ForwardAlignment.Forward:
                if (fwdEvFwd > fwdEvRev)
                {
                    transform.forward = -vectorForwardToSnapForward;
                    SnappedForwardAlignment = ForwardAlignment.Backward;
                    
                }
                else
                {
                    transform.forward = vectorForwardToSnapForward;
                }
                break;
            case ForwardAlignment.Backward:
                if (fwdEvFwd > fwdEvRev)
                {
                    transform.forward = -vectorForwardToSnapForward;

                }
                else
                {
                    transform.forward = vectorForwardToSnapForward;
                    SnappedForwardAlignment = ForwardAlignment.Forward;
                }
                break;
        }

        //fix for forward and back to up sloping segment rotation
        eulers.x = transform.eulerAngles.x;
        // Together with the x copy above, only the original z roll survives; pitch and yaw come
        // from the new forward.
        eulers.y = transform.eulerAngles.y;
        Debug.LogWarning($"Eulers: {eulers}");
        transform.eulerAngles = eulers;

        // The snap point is returned unchanged; only the rotation is adjusted.
        return snapPoint;
    }

    /// <summary>
    /// Empty override, so the base revert does not run for segments.
    /// </summary>
    protected override void RevertSnapAlignment()
    {
    }

    public override void PaintAsset(Color? c)
    {
        base.PaintAsset(c);
        // In path edit, painting adds the selected path; AddPath ignores an empty SelectedPath.
        if (PathEdit)
        {
            AddPath(SelectedPath, c);
        }
    }

    public override void UnPaintAsset()
    {
        base.UnPaintAsset();
        // In path edit, unpainting removes the selected path from this segment and saves the list.
        if (PathEdit)
        {
            RemoveSegmentPath(SelectedPath);
        }
    }


    public override Vector3 PositionAtTopEdge
    {
        get
        {
            // A snapped segment reports its higher edge, which RealignToParent uses as the
            // stacking height; otherwise it reports the transform position.
            if (IsSnapped)
            {

                if (PositionAtRightEdge.y > PositionAtLeftEdge.y)
                {
                    return PositionAtRightEdge;
                }

                return PositionAtLeftEdge;
            }

            return transform.position;
        }
    }

    public override Vector3 PositionAtBottomEdge
    {
        get
        {
            // The lower of the two edges, with the left edge winning ties; this does not depend on
            // snapping.
            if (PositionAtRightEdge.y < PositionAtLeftEdge.y)
            {
                return PositionAtRightEdge;
            }

            return PositionAtLeftEdge;
        }
    }

    private void OnSegmentAltitudeChanged(string eventFilter, object[] p)
    {
        var edir = Messenger.ParseEventName(eventFilter);
        var changeValue = Messenger.ParseParam<float>(p, 0);

        // "AssetDualAltitude2Changed" sets the left edge and "AssetDualAltitudeChanged" the right.
        // Values are in feet.
        if (edir.Contains("2"))
        {
            LeftEdgeHeight = changeValue;
        }
        else
        {
            RightEdgeHeight = changeValue;
        }
    }

    private void OnSegmentAltitudeIncrementalChanged(string eventFilter, object[] p)
    {
        var edir = Messenger.ParseEventName(eventFilter);
        var changeValue = Messenger.ParseParam<float>(p, 0);

        // Both event variants add the delta in feet to SegmentHeight, moving the whole segment.
        if (edir.Contains("2"))
        {
            SegmentHeight += changeValue;
        }
        else
        {
            SegmentHeight += changeValue;
        }
    }

    public void UpdateSegmentEdgeHeightValues()
    {
        // Applies the edge marker change and relinks snapped markers so connected segments follow,
        // then syncs. Unlike UpdateObjectHeight, it does not refresh the height UI.
        RightMarkerController.UpdateAffectedTransform();
        foreach (var marker in MorphMarkers)
        {
            marker.LinkSnappedMarkers(true, true);
        }

        UpdateSyncData();
    }

}
