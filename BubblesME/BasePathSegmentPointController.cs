/*
 * A marker at one end of a path segment node. It sits on the affected node's edge for its
 * controlled dimension and turns to face the affected transform. AttemptMove keeps it a minimum
 * distance from the inverse marker, moves it and checks snapping, then carries linked point
 * markers along or pulls them onto it. SetSnapParent and CheckMarkerSnap keep the marker's snap
 * parent matched to the affected node's, and SnapSyncd records whether they agree. SetVisible
 * reads that flag and the snap state to choose the collider trigger mode and black paint.
 */
using FendaTo.Framework;
using DraraVel;
using UnityEngine;

public class BasePathSegmentPointController : BaseMorphMarkerNodeController
{
    /// <summary>
    /// True when the last snap target matched the affected node's snap parent, or was a point whose
    /// node shares that parent; while snapped, OnMoved lets only synced markers move, and
    /// SetVisible leaves only unsynced snapped markers painted.
    /// </summary>
    public bool SnapSyncd = true;

    private MeshRenderer MarkerMeshRenderer;

    /// <summary>
    /// The object last passed to SetSnapParent, which differs from SnappedParent because the marker
    /// always snaps to its node's parent instead.
    /// </summary>
    protected BaseNodeController LastSnappedParent = null;

    private BasePathSegmentNodeController SegmentParentNode
    {
        get { return ParentNode as BasePathSegmentNodeController; }
    }

    #region Initialization
    public override void Init(BaseFactory factory, string uniqueID = "", string templateName = "", bool newNode = false)
    {
        CollisionFX.Paintable = true;
        ControllerType = "PathSegmentPoint";
        base.Init(factory, uniqueID, templateName, newNode);

        // Set after base.Init; CheckMarkerSnap doubles this base value while snapped and restores
        // it otherwise.
        CollisionFX.OriginalSnapDistance = 1.4f;

        MarkerMeshRenderer = GetComponent<MeshRenderer>();
        OrgMeshRenderer = new MeshRenderer[] { MarkerMeshRenderer };
        MarkerRenderer = MarkerMeshRenderer;

        // Fixed uniform scale of 0.25 on every axis.
        Vector3 ls = transform.localScale;
        ls.x = 0.25f;
        ls.y = 0.25f;
        ls.z = 0.25f;
        transform.localScale = ls;

        // Visible only while the affected node is selected.
        SetVisible(AffectedNodeParent.IsSelected);

        // Sharing a snap parent with the affected node means vertical XY movement; any other
        // snapped case moves in XZ.
        if (IsSnapped)
        {
            if (SnappedParent != null && AffectedNodeParent.SnappedParent == SnappedParent)
                SetMoveMode(MoveMode.XY);
            else SetMoveMode(MoveMode.XZ);
        }
    }
    #endregion

    private Vector3 EnabledScale = new Vector3(.25f, .25f, .25f);

    private Vector3 DisbledScale = new Vector3(.2f, .2f, .2f);

    /// <summary>
    /// A point has no extent, so every edge position is the marker's own position.
    /// </summary>
    public override Vector3 PositionAtTopEdge
    {
        get { return transform.position; }
    }
    public override Vector3 PositionAtBottomEdge
    {
        get { return transform.position; }
    }
    public override Vector3 PositionAtLeftEdge
    {
        get { return transform.position; }
    }
    public override Vector3 PositionAtRightEdge
    {
        get { return transform.position; }
    }

    /// <summary>
    /// Width puts the marker on the node's right edge (left when inverse), height on top (bottom),
    /// depth on back (front); any other dimension keeps the affected transform's position.
    /// </summary>
    protected override void SetPositionFromAffectedTransform()
    {
        Vector3 ng1 = AffectedTransform.position;
        if (ControlledDimension == Dimension.width)
        {

            ng1 = IsInverse ? AffectedNodeParent.PositionAtLeftEdge : AffectedNodeParent.PositionAtRightEdge;
        }
        if (ControlledDimension == Dimension.height)
        {

            ng1 = IsInverse ? AffectedNodeParent.PositionAtBottomEdge : AffectedNodeParent.PositionAtTopEdge;
        }
        if (ControlledDimension == Dimension.depth)
        {

            ng1 = IsInverse ? AffectedNodeParent.PositionAtFrontEdge : AffectedNodeParent.PositionAtBackEdge;
        }

        transform.position = (ng1);
        AlignArrowMarkers();
    }

    #region Overriden Methods

    #region Visual and moving related
    /// <summary>
    /// Vertical arrows stay hidden whatever the show argument is.
    /// </summary>
    public override void ShowVerticalMoveArrows(bool show = true)
    {
        if (MoveVerticalArrowRenderer != null) MoveVerticalArrowRenderer.enabled = false;
        if (MoveVerticalArrowCollider != null) MoveVerticalArrowCollider.enabled = false;
    }

    public override void ShowExtendMoveArrows(bool show = true)
    {
        // With linked markers and left and right edges differing in height by more than 0.0005
        // (say y 0 and 0.5), extend arrows appear only while the node is snapped.
        if (LinkedMarkers.Count > 0 && !MathUtils.FaultTolerantEquals(AffectedNodeParent.PositionAtLeftEdge.y, AffectedNodeParent.PositionAtRightEdge.y, 0.0005))
        {
            show = show && AffectedNodeParent.IsSnapped;
        }

        if (MoveArrowRenderer != null) MoveArrowRenderer.enabled = show;
        if (MoveArrowCollider != null) MoveArrowCollider.enabled = show;
        if (ExtendCollider != null) ExtendCollider.enabled = show;
    }

    public override void AlignArrowMarkers()
    {
        // LookAt points forward at the affected transform, then a 90° turn about Y (−90° when
        // inverse) leaves forward across that line.
        this.transform.LookAt(AffectedTransform.position);
        this.transform.rotation = this.transform.rotation * Quaternion.Euler(0, IsInverse ? -90 : 90, 0);

        if (MoveVerticalArrow != null)
        {
            MoveVerticalArrow.up = Vector3.up;
        }
    }

    public override void SetMoveMode(MoveMode mode)
    {
        // A marker sharing its node's snap parent is always moved to XY, even when XZ is
        // requested.
        if (SnappedParent != null && AffectedNodeParent.SnappedParent == SnappedParent && mode == MoveMode.XZ) mode = MoveMode.XY;
        base.SetMoveMode(mode);
    }
    #endregion

    public override bool CanLinkMarker(BaseMorphMarkerNodeController m)
    {
        // Only other path segment points can be linked.
        return m as BasePathSegmentPointController != null;
    }

    public override void AddLinkedMarker(BaseMorphMarkerNodeController informingNode, Collider nodeCollider)
    {
        base.AddLinkedMarker(informingNode, nodeCollider);

        // Broadcast after the base link is recorded, carrying this marker's id.
        Messenger.SendMessage("SegmentPointConnected", UniqueId);
    }

    public override void UpdateAffectedTransform(bool allowYMovement = false)
    {
        // Always passes true, so Y movement is allowed whatever the caller asks.
        base.UpdateAffectedTransform(true);
    }

    public override void OnMoved(string eventFilter, params object[] p)
    {
        GameObject movedObject = Messenger.ParseParam<GameObject>(p, 1);
        bool allowMove = true;

        // Drags on the extend plane or move arrow always pass; other moves pass when unsnapped
        // only if not vertically aligned, and when snapped only if SnapSyncd.
        if (movedObject.transform != ExtendPlane && movedObject.transform != MoveArrow)
        {
            allowMove = SnapSyncd || !VerticalAligned && !IsSnapped;
            if (!IsSnapped) allowMove = !VerticalAligned;
        }

        if (allowMove) base.OnMoved(eventFilter, p);
    }

    public override void AttemptMove(Vector3 newPos, Vector2? rawDelta = null, Vector3? ClampDirectionVector = null, Vector2? XYPos = null, Transform trackingObject = null)
    {
        newPos = LockMovement(newPos, rawDelta, ClampDirectionVector, XYPos, trackingObject);

        // The markers validate that a marker doesn't move too close to the other and fix it accordingly.

        if (Vector3.Distance(newPos, InverseMarkerTransform.position) < MinimumMeters)
        {
            // Pushes the position out along the line from the inverse marker, e.g. MinimumMeters 1
            // and newPos 0.4 along +x becomes 1 along +x; a position exactly on it gives a zero
            // direction and stays put.
            Vector3 vector = newPos - InverseMarkerTransform.position;
            newPos = InverseMarkerTransform.position + MinimumMeters * vector.normalized;
        }

        // Taken before MoveAndCheckSnap moves the marker, and reused for linked pairs.
        Vector3 vectorMove = newPos - transform.position;

        MoveAndCheckSnap(vectorMove, ClampDirectionVector);

        foreach (var linkedMarker in LinkedMarkers.Values)
        {
            if (linkedMarker != null)
            {
                /*  If the linked marker's node is vertical aligned and not snapped, or not snapped to the same thing
                 *  --> move the linked marker pair along
                 *  --> otherwise move the linked marker to our marker
                 */
                if (linkedMarker.ParentNode.VerticalAligned && !linkedMarker.ParentNode.IsSnapped || linkedMarker.ParentNode.SnappedParent != SnappedParent)
                {
                    linkedMarker.MoveMarkerPairs(vectorMove);
                }
                else
                {
                    // Uses the position after snapping, so the linked marker lands exactly on this
                    // one.
                    linkedMarker.Move(transform.position - linkedMarker.transform.position, false);
                }
            }
        }
    }

    protected override void SetSnapParent(BaseNodeController snapObject, BaseSnapPoint snapProxy = null)
    {
        // Decides sync from the object hit, before it is replaced below by the node's snap parent.
        SnapSyncd = snapObject == AffectedNodeParent.SnappedParent;
        if (snapObject as BasePathSegmentPointController != null)
        {
            BasePathSegmentPointController bpp = snapObject as BasePathSegmentPointController;
            SnapSyncd = SnapSyncd || bpp.AffectedNodeParent.SnappedParent == AffectedNodeParent.SnappedParent;
        }

        // An unsynced marker within 1.5 × SnapDistance (2.1 for 1.4) of its last valid snap point
        // is pulled back to the last crossed parent edge, or to that point when clamping returns
        // zero, and the snap parent is left unchanged.
        if (!SnapSyncd && LastValidSnapPoint != null && Vector3.Distance(transform.position, LastValidSnapPoint.Value) < SnapDistance * 1.5f)
        {
            Vector3 vector = ClampToLastCrossedParentEdge(transform.position, AffectedTransform.position);
            if (vector == Vector3.zero) vector = LastValidSnapPoint.Value;
            transform.position = vector;
            // After the pull-back, the marker counts as synced exactly when its node has a snap
            // parent.
            SnapSyncd = AffectedNodeParent.SnappedParent != null;
        }
        else
        {
            if (LastSnappedParent != snapObject || SnappedParent != AffectedNodeParent.SnappedParent)
            {
                LastSnappedParent = snapObject;
                // Snaps to the affected node's parent rather than the object hit, so the marker
                // and its node share one snap parent.
                snapObject = AffectedNodeParent.SnappedParent;
                base.SetSnapParent(snapObject);

                SetMoveMode(SnappedParent == null ? MoveMode.XZ : MoveMode.XY);
                SetVisible(AffectedNodeParent.IsSelected);
            }
        }
    }

    public override void SetVisible(bool visible = true)
    {
        base.SetVisible(visible);

        bool isTrigger = true;
        bool paint = false;

        if (!visible)
        {
            // Hidden markers only get a 0.75 collider radius; trigger and paint state are left as
            // they were.
            MarkerCollider.radius = 0.75f;
        }
        else
        {
            // Snapped and synced: trigger, unpainted; snapped and unsynced: trigger, black;
            // unsnapped: solid and black when vertically aligned, otherwise trigger and unpainted.
            if (IsSnapped)
            {
                if (SnapSyncd)
                {
                    isTrigger = true;
                    paint = false;
                }
                else
                {
                    isTrigger = true;
                    paint = true;
                }
            }
            else
            {
                isTrigger = !VerticalAligned;
                paint = VerticalAligned;
            }

            if (MarkerCollider != null) MarkerCollider.isTrigger = isTrigger;

            // Unpainting also clears the highlight, and only happens when currently painted.
            if (paint)
            {
                PaintAsset(Color.black);
            }
            else if (Painted)
            {
                UnPaintAsset();
                SetHighlight(null);
            }
        }
    }

    /// <summary>
    /// Checks snap and also forces the affectedNode to snap to the other object to ensure all the markers move with the parent.
    /// </summary>
    public override bool CheckMarkerSnap(Vector3? clampDirectionVector = null)
    {
        bool snapped = base.CheckMarkerSnap(clampDirectionVector);

        // Triggers only when this marker and its inverse marker share a parent that the node
        // lacks; the node snaps there with its current position and forward.
        if (SnappedParent != null && SnappedParent == InverseMarkerNode.SnappedParent && AffectedNodeParent.SnappedParent != SnappedParent)
        {
            AffectedNodeParent.SnapTo(SnappedParent, AffectedTransform.position, AffectedTransform.forward);
        }

        // A snapped marker gets double the base distance (1.4 becomes 2.8), so it must be dragged
        // further to leave its snap.
        if (snapped) CollisionFX.SnapDistance = CollisionFX.OriginalSnapDistance * 2;
        else CollisionFX.SnapDistance = CollisionFX.OriginalSnapDistance;
        return snapped;
    }

    /// <summary>
    /// True only when snapped and forward matches, under Unity's vector equality, the parent axis
    /// for the node's alignment: left needs −right, right needs right, and forward or backward
    /// accept either ±forward; other alignments give false.
    /// </summary>
    public bool CheckSnapForwardAligned()
    {
        if (IsSnapped)
        {

            switch (AffectedNodeParent.SnappedForwardAlignment)
            {
                case ForwardAlignment.Left:
                    return transform.forward == -SnappedParent.transform.right;
                case ForwardAlignment.Right:
                    return transform.forward == SnappedParent.transform.right;
                case ForwardAlignment.Forward:
                    return transform.forward == SnappedParent.transform.forward || transform.forward == -SnappedParent.transform.forward;
                case ForwardAlignment.Backward:
                    return transform.forward == -SnappedParent.transform.forward || transform.forward == SnappedParent.transform.forward;
            }
        }
        return false;
    }
    #endregion
}
