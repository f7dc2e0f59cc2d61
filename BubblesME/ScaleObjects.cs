/*
 * Keeps an editing gizmo on one selected node: it listens for messenger events, places edge and
 * corner handles around the node, and turns drags on those handles into a new scale and centre for
 * the node's DragScale. A single-node selection stores the node and its vertical flag, finds its
 * CollisionEffects component and box collider, and picks the asset or cabinet handle set by scale
 * axis. TOUCH_MOVING events on the ScaleMarker layer move the hit handle. UpdateScale then derives
 * new extents from that handle and its opposite handle, and RefreshScaleMarkerPos moves the
 * handles back onto the node's reported edge points. Width and height labels are rewritten from
 * the node's local scale, in meters or in feet and inches.
 */
using UnityEngine;
using Bubbles;
using Bubbles_ME;
using DraraVel.Utilities;
using DraraVel;
using DraraVel.Eventing;
using DraraVel.Raycast;
using FendaTo.Framework;

/// <summary>
/// Awake leaves the object inactive, so the gizmo stays hidden until a selection or a scale-mode
/// event turns it on.
/// </summary>
public class ScaleObjects : MonoBehaviour
{
    /// <summary>
    /// Set in Awake with no check, so with more than one instance this holds the one that woke
    /// last.
    /// </summary>
    public static ScaleObjects Instance;

    /// <summary>
    /// The two handle sets are switched by the node's scale axis: the cabinet set is shown for the
    /// xz axis and the asset set for any other axis.
    /// </summary>
    [SerializeField]    private GameObject AssetScale;
    [SerializeField]    private GameObject CabinetScale;
    [SerializeField]    private Transform ScaleBox;
    [SerializeField]    private Transform Lines;
    /// <summary>
    /// AdjustLines reads indices 0 to 3, so this needs at least four lines, in the order top,
    /// bottom, left, right.
    /// </summary>
    [SerializeField]    private Transform[] ScaleLines;
    /// <summary>
    /// Anchor placed VerticalOffset above the node's top edge. The four mode markers below are
    /// moved to its position on each refresh, and OnDestroy renames it.
    /// </summary>
    [SerializeField]    private Transform MoveMarker;
    [SerializeField]    private Transform HorizontalMoveMarker;
    [SerializeField]    private Transform VerticalMoveMarker;
    [SerializeField]    private Transform LockMoveMarker;
    [SerializeField]    private Transform FreeMoveMarker;
    /// <summary>
    /// In the floor layout the corners sit at the node's front and back left/right points. In the
    /// upright layout they sit at its bottom left/right points raised to the top and bottom edge
    /// heights.
    /// </summary>
    [SerializeField]    private Transform TopRight;
    [SerializeField]    private Transform TopLeft;
    [SerializeField]    private Transform BottomRight;
    [SerializeField]    private Transform BottomLeft;
    /// <summary>
    /// RefreshScaleMarkerPos places Top at the node's bottom (or front) edge and Bottom at its top
    /// (or back) edge.
    /// </summary>
    [SerializeField]    private Transform Top;
    [SerializeField]    private Transform Right;
    [SerializeField]    private Transform Bottom;
    [SerializeField]    private Transform Left;
    /// <summary>
    /// A second pair of side handles, placed at the node's bottom left/right points even in the
    /// upright layout. Drags on them change only the X scale.
    /// </summary>
    [SerializeField]    private Transform ScaleLeft;
    [SerializeField]    private Transform ScaleRight;

    /// <summary>
    /// Converted to meters in UpdateScale and combined with each new axis length through
    /// MathUtils.Min.
    /// </summary>
    [SerializeField]    private float MinimumInches = 9f;
    /// <summary>
    /// The plain pair is shown for vertical nodes and the Horizontal pair for the others. All four
    /// receive the same strings in UpdateMeasurement.
    /// </summary>
    [SerializeField]    private TMPro.TextMeshPro WidthScaleText;
    [SerializeField]    private TMPro.TextMeshPro HeightScaleText;
    [SerializeField]    private TMPro.TextMeshPro HorizontalWidthScaleText;
    [SerializeField]    private TMPro.TextMeshPro HorizontalHeightScaleText;

    [SerializeField]    private float UIOffset = 0.3f;

    // Collision Effects
    private CollisionEffects CE;
    // The node that this asset scale object belongs to
    private BaseNodeController ScaleObject;
    // Flag of whether this asset scale object is selected
    private bool IsSelected;

    // for checking if mouse is on top
    protected BoxCollider Scl_Col;

    /// <summary>
    /// Lift applied to the move marker above the top edge. It is also the lowest y a corner handle
    /// may be dragged to in the upright layout.
    /// </summary>
    const float VerticalOffset = 0.01f;
    /// <summary>
    /// Also used as the lowest y, and as the margin below the snapped parent's top, for Top/Bottom
    /// handles in the upright layout.
    /// </summary>
    const float CaseMentWidth = 0.039f; //Cabinet case measurement width for cabinets
    /// <summary>
    /// Reads false while no node is tracked, so callers need no null check of their own.
    /// </summary>
    private bool IsSnappedVertical
    {
        get
        {
            return ScaleObject != null && ScaleObject.IsSnappedVertical;
        }
    }

    // Reference to Message Class    
    protected ODD_Messenger Messenger = new ODD_Messenger();

    Vector2 LastPositionLeft;
    Vector2 LastPositionRight;

    /// <summary>
    /// IsVisible gates drag handling and becomes true only for a Scaleable node. IsVertical comes
    /// from the selection event's second parameter and chooses the upright or floor layout.
    /// IsMeasurementVisible keeps the last label toggle so that it can be reapplied on the next
    /// selection.
    /// </summary>
    bool IsVisible;
    bool IsVertical;
    bool IsMeasurementVisible;

    /// <summary>
    /// Calls Destroy on the messenger that Awake registered its listeners with, then prefixes the
    /// move marker's name.
    /// </summary>
    private void OnDestroy()
    {

        Messenger.Destroy();
        MoveMarker.name = "DELETED-" + MoveMarker.name;
    }

    /// <summary>
    /// Every handler is registered before the object is deactivated. The listeners live on the
    /// plain Messenger object rather than on the GameObject.
    /// </summary>
    void Awake()
    {
        Instance = this;

        Messenger.AddMessageListener(OnNodeSelection, "ME_ASSET_NODE_SELECTED");
        Messenger.AddMessageListener(OnNodeDeSelection, "ME_ASSET_NODE_DESELECTED");

        // Only SELECT_OBJECT events filtered to the ScaleMarker layer reach OnSelected.
        Messenger.AddMessageListener(OnSelected, "SELECT_OBJECT", SelectLayerComponent.ScaleMarker.ToString());
        Messenger.AddMessageListener(OnTurnMarkerOn, "ME_SELECTED_OBJECT_SCALE");
        Messenger.AddMessageListener(OnTurnMarkerOff, "ME_SELECTED_OBJECT_ROTATE");
        Messenger.AddMessageListener(OnSelectUp, "SELECT_OBJECT_UP");
        Messenger.AddMessageListener(OnMoved, "TOUCH_MOVING");

        // Snapping and unsnapping share one handler, which reshows the handle set and resets the
        // move markers.
        Messenger.AddMessageListener(OnObjectSnapped, "ME_OBJECT_SNAPPED");
        Messenger.AddMessageListener(OnObjectSnapped, "ME_OBJECT_UNSNAPPED");
        // The three lock events share one handler, which tells them apart by event name.
        Messenger.AddMessageListener(OnLockMoveMentToSelectPlane, "LockMoveMentToPlaneH");
        Messenger.AddMessageListener(OnLockMoveMentToSelectPlane, "LockMoveMentToPlaneV");
        Messenger.AddMessageListener(OnLockMoveMentToSelectPlane, "LockMoveMentToPlaneAll");

        Messenger.AddMessageListener(OnShowScale, "OnShowScale"); //used for stairs to hide in some cases such as holes, etc
        Messenger.AddMessageListener(OnUpdateNodeScale, "UpdateNodeScale");
        Messenger.AddMessageListener(OnToggleScaleVisibility, "ToggleWallHeightTabs", "scale");

        // All four move-mode markers start hidden. MoveMarker itself is left as it is.
        ResetMoveMarkers();

        this.gameObject.SetActive(false);
        WidthScaleText.gameObject.SetActive(false);
        HeightScaleText.gameObject.SetActive(false);
        HorizontalWidthScaleText.gameObject.SetActive(false);
        HorizontalHeightScaleText.gameObject.SetActive(false);

    }
    private void OnUpdateNodeScale(string eventFilter, params object[] p)
    {
        // The event type part of the filter carries a node id, so only an UpdateNodeScale aimed at
        // the tracked node repositions the handles.
        var evType = Messenger.ParseEventType(eventFilter);
        if (ScaleObject != null && evType == ScaleObject.UniqueId)
        {
            RefreshScaleMarkerPos();
        }
    }
    private void OnToggleScaleVisibility(string messageName, params object[] p)
    {
        var evType = Context.BasicContext.EventManager.ParseEventType(messageName);
        // Parameter 0 is the new visibility. All four labels are hidden first, so that only the
        // pair matching the current layout can end up shown.
        this.IsMeasurementVisible = Messenger.ParseParam<bool>(p, 0);
        WidthScaleText.gameObject.SetActive(false);
        HeightScaleText.gameObject.SetActive(false);
        HorizontalWidthScaleText.gameObject.SetActive(false);
        HorizontalHeightScaleText.gameObject.SetActive(false);
        if (IsVertical)
        {
            WidthScaleText.gameObject.SetActive(IsMeasurementVisible);
            HeightScaleText.gameObject.SetActive(IsMeasurementVisible);
        }
        else
        {
            HorizontalWidthScaleText.gameObject.SetActive(IsMeasurementVisible);
            HorizontalHeightScaleText.gameObject.SetActive(IsMeasurementVisible);
        }
        // With no tracked node the label text is left unchanged.
        UpdateMeasurement();
    }
    private void UpdateMeasurement()
    {
        // Width comes from local scale x. Height comes from local scale z, or from y for vertical
        // nodes. Both are multiplied by UIManager.MeasurementScale.
        if (ScaleObject != null)
        {
            float currentScale = BubblesAppManager.CurrentWorldScale;
            float val1 = ScaleObject.transform.localScale.x;
            float val2 = ScaleObject.transform.localScale.z;
            if (IsVertical)
            {
                val2 = ScaleObject.transform.localScale.y;
            }
            float Width = Bubbles_ME_UI.UIManager.MeasurementScale * val1;
            float Height = Bubbles_ME_UI.UIManager.MeasurementScale * val2;

            // Meters print with two decimals. Otherwise the value is treated as inches and split
            // into feet and inches.
            if(Bubbles_ME_UI.UIManager.IsMeters)
            {
                WidthScaleText.text = Width.ToString("F2");
                HeightScaleText.text = Height.ToString("F2");
                HorizontalWidthScaleText.text = Width.ToString("F2");
                HorizontalHeightScaleText.text = Height.ToString("F2");
            }
            else
            {
                // Feet come from the rounded value and inches from the unrounded remainder. For
                // 30.4: Round gives 30, 30/12 is 2.5 and floors to 2, and inches is
                // RoundToInt(6.4), which is 6, so the text is 2'6". For 35.8: Round gives 36, so
                // feet is 3 and inches is RoundToInt(-0.2), which is 0, so the text is 3'.
                int feet = Mathf.FloorToInt(Mathf.Round(Width) / 12);
                int inches = Mathf.RoundToInt(Width - (feet * 12));

                // An inch part of zero or less drops the inch mark. For example, 24 gives 2'.
                if (inches > 0)
                {
                    WidthScaleText.text = string.Format("{0}'{1}\"", feet, inches);
                    HorizontalWidthScaleText.text = string.Format("{0}'{1}\"", feet, inches);
                }
                else
                {
                    WidthScaleText.text = string.Format("{0}'", feet);
                    HorizontalWidthScaleText.text = string.Format("{0}'", feet);
                }

                // Height is split the same way. For example, 23.4 gives 1 foot and
                // RoundToInt(11.4), which is 11, so the text is 1'11".
                feet = Mathf.FloorToInt(Mathf.Round(Height) / 12);
                inches = Mathf.RoundToInt(Height - (feet * 12));

                if (inches > 0)
                {
                    HeightScaleText.text = string.Format("{0}'{1}\"", feet, inches);
                    HorizontalHeightScaleText.text = string.Format("{0}'{1}\"", feet, inches);
                }
                else
                {
                    HeightScaleText.text = string.Format("{0}'", feet);
                    HorizontalHeightScaleText.text = string.Format("{0}'", feet);
                }
            }
        }
    }
    void ResetMoveMarkers()
    {
        HorizontalMoveMarker.gameObject.SetActive(false);
        VerticalMoveMarker.gameObject.SetActive(false);
        LockMoveMarker.gameObject.SetActive(false);
        FreeMoveMarker.gameObject.SetActive(false);
    }

    // For Stairs asset to show or hide the scale -
    // usually the AssetScale gameobject will get enabled on load or adding asset 
    // so this is to turn off if needed
    private void OnShowScale(string filter, params object[] p)
    {
        // Reads the scale axis from the CollisionEffects found at selection, so a node must have
        // been selected first. The xz axis toggles the cabinet set and any other axis toggles the
        // asset set.
        var ShowScale = Messenger.ParseParam<bool>(p, 0);

        switch (this.CE.ScaleAxis)
        {
            case CollisionEffects.axis.xz:
                {
                    CabinetScale.SetActive(ShowScale);
                    
                    break;
                }
            default:
                {
                    AssetScale.SetActive(ShowScale);
                    break;
                }
        }

    }

    private void OnObjectSnapped(string eventFilter, params object[] p)
    {
        // Reacts only when parameter 0 is the tracked node.
        if (ScaleObject == Messenger.ParseParam<BaseNodeController>(p, 0))
        {
            // The handle set matching the scale axis is reshown only when the node can be scaled.
            if(ScaleObject.Scaleable)
            {
                switch (this.CE.ScaleAxis)
                {
                    case CollisionEffects.axis.xz:
                        {
                            CabinetScale.SetActive(true);
                            break;
                        }
                    default:
                        {

                            AssetScale.SetActive(true);
                            break;
                        }
                }
            }            
            // After a snap change the move markers are reset to the unlocked state, and the
            // handles are moved to the node's new edges.
            SetLockMoveMarker(false, false);
            RefreshScaleMarkerPos();
        }
    }
    private void OnLockMoveMentToSelectPlane(string eventFilter, params object[] p)
    {
        // The filter carries two parts: the event name chooses the mode, and the event type must
        // equal the tracked node's UniqueId.
        string eventName = Messenger.ParseEventName(eventFilter);
        string eventType = Messenger.ParseEventType(eventFilter);
        if (ScaleObject != null && ScaleObject.UniqueId == eventType)
        {
            // H maps to XZ, V maps to Y and All maps to XY. Each mode is then shown through
            // SetLockMoveMarker.
            switch (eventName)
            {
                case "LockMoveMentToPlaneH":
                    setMoveMarker(BaseNodeController.MoveMode.XZ);
                    break;
                case "LockMoveMentToPlaneV":
                    setMoveMarker(BaseNodeController.MoveMode.Y);
                    break;
                case "LockMoveMentToPlaneAll":
                    setMoveMarker(BaseNodeController.MoveMode.XY);
                    break;
            }
        }
    }
    void SetLockMoveMarker(bool LockHorizontalToPlane, bool LockVerticalToPlane)
    {
        // Needs a tracked node. For a snapped node that can lock in some direction, (false,false)
        // shows the horizontal marker, plus the free marker when the node is vertical or snapped
        // vertical. (false,true) shows only the vertical marker and (true,true) shows only the
        // lock marker. A node that is not snapped or not lockable gets all four markers hidden.
        if (ScaleObject.IsSnapped && (ScaleObject.HorizontalyLockable || ScaleObject.VerticalyLockable))
        {
            bool LockToPlane = false;
            bool FreeMove = false;
            // Neither lock shows the horizontal marker. A vertical-only lock shows the vertical
            // marker.
            HorizontalMoveMarker.gameObject.SetActive(!LockHorizontalToPlane && !LockVerticalToPlane);
            VerticalMoveMarker.gameObject.SetActive(LockVerticalToPlane && !LockHorizontalToPlane);
            if (LockHorizontalToPlane && LockVerticalToPlane)
            {
                LockToPlane = true;
                FreeMove = false;
            }
            else if (!LockHorizontalToPlane && !LockVerticalToPlane)
            {
                //Should also check if it is in vertical position
                FreeMove = IsVertical || IsSnappedVertical;
            }
            LockMoveMarker.gameObject.SetActive(LockToPlane);
            FreeMoveMarker.gameObject.SetActive(FreeMove);
        }
        else
        {
            ResetMoveMarkers();
        }
    }
    private void OnTurnMarkerOff(string messageName, params object[] p)
    {
        // Switching to rotate mode hides the whole gizmo and clears IsVisible, so later drags are
        // ignored.
        IsVisible = false;

        if (this.gameObject != null)
        {
            this.gameObject.SetActive(false);
        }
    }

    private void OnTurnMarkerOn(string messageName, params object[] p)
    {
        // Entering scale mode shows the gizmo only for a tracked Scaleable node. The handles are
        // placed first so they appear on the node's edges.
        IsVisible = false;

        if (ScaleObject != null )
        {
            var scl = ScaleObject.Scaleable;

            RefreshScaleMarkerPos();

            IsVisible = scl;
        }

        if (this.gameObject != null)
        {
            this.gameObject.SetActive(IsVisible);
        }

        var on = Messenger.ParseParam<bool>(p, 0);
    }

    /// <summary>
    /// Return true if this asset scale is selected
    /// </summary>
    /// <returns></returns>
    bool GetIsSelected()
    {
        return IsSelected;
    }

    /// <summary>
    /// Callback function when a touch moves
    /// </summary>
    /// <param name="filter"></param>
    /// <param name="parameters"></param>
    private void OnMoved(string filter, params object[] parameters)
    {
        // Drags are ignored until a selection has found a box collider and the gizmo is visible.
        if (Scl_Col != null && IsVisible)
        {

            // Only moves on the ScaleMarker layer resize the node. Any other touch move just keeps
            // the handles on the node.
            if (Messenger.ParseEventType(filter) == SelectLayerComponent.ScaleMarker.ToString())
            {
                // Called message contains hit position and GameObject hit.
                Vector3 HitPos = Messenger.ParseParam<Vector3>(parameters, 0);
                // Parameter 1 is the handle that was hit and parameter 2 is the touch delta.
                GameObject HitObject = Messenger.ParseParam<GameObject>(parameters, 1);
                Vector2 deltaPos = Messenger.ParseParam<Vector2>(parameters, 2);

                // The axes come from the gizmo's transform, which RefreshScaleMarkerPos aligns to
                // the node, so drags are measured in the node's rotated frame. Snapped-vertical
                // nodes use world up as the depth axis.
                Vector3 movedFwrd = this.transform.right;
                Vector3 movedUp = this.transform.up;
                Vector3 HorizontalDirection = IsSnappedVertical ? Vector3.up : this.transform.forward;

                Vector3 OriginalScale;
                float distAlongDirLeftRight=0, distAlongDirUpDown=0;
                Transform hitTransform = HitObject.transform;
                // Edge handles move on the depth axis, side handles on the right axis, and any
                // other handle, such as a corner, on both axes.
                if (hitTransform == Top || hitTransform == Bottom)
                {
                    if (IsVertical || IsSnappedVertical)
                    {
                        // In the upright layout the amount comes from the touch delta at 80 delta
                        // units per world unit, so a delta.y of 40 moves the handle 0.5.
                        distAlongDirUpDown = deltaPos.y / 80f;
                    }
                    else
                    {
                        // Otherwise the handle follows the hit point projected onto the depth
                        // axis, measured from the handle's current position.
                        distAlongDirUpDown = TrigUtilities.DistanceAlongDirectionBetweenAB(HorizontalDirection, hitTransform.position, HitPos);
                    }
                }
                else if (hitTransform == Left || hitTransform == Right || hitTransform == ScaleLeft || hitTransform == ScaleRight)
                {
                    distAlongDirLeftRight = TrigUtilities.DistanceAlongDirectionBetweenAB(movedFwrd, hitTransform.position, HitPos);
                }
                else
                {
                    if (IsVertical || IsSnappedVertical)
                    {
                        distAlongDirUpDown = deltaPos.y / 80f;
                        distAlongDirLeftRight= TrigUtilities.DistanceAlongDirectionBetweenAB(movedFwrd, hitTransform.position, HitPos);
                    }
                    else
                    {
                        distAlongDirLeftRight = TrigUtilities.DistanceAlongDirectionBetweenAB(movedFwrd, hitTransform.position, HitPos);
                        distAlongDirUpDown = TrigUtilities.DistanceAlongDirectionBetweenAB(HorizontalDirection, hitTransform.position, HitPos);
                    }

                    // MoveVal is the smaller magnitude, so that a corner drag can change both axes
                    // by the same amount. For example, 0.3 and -0.1 give a MoveVal of 0.1.
                    float MoveVal = Mathf.Min(Mathf.Abs(distAlongDirUpDown), Mathf.Abs(distAlongDirLeftRight));

                    // These two signs describe how the corner layout currently lies against the
                    // gizmo axes. They decide whether the two axes move with opposite signs or
                    // with equal signs.
                    float topLeftToTopRight = TrigUtilities.DistanceAlongDirectionBetweenAB(movedFwrd, TopLeft.position, TopRight.position);
                    var tlbl = TrigUtilities.DistanceAlongDirectionBetweenAB(HorizontalDirection, TopLeft.position, BottomLeft.position) > 0;

                    bool negX = topLeftToTopRight < 0;
                    bool negY = tlbl;

                    // The MoveVal branches keep the up/down sign and give left/right the opposite
                    // sign: 0.3 and -0.1 become 0.1 and -0.1. The Min branches give both axes the
                    // smaller signed value: 0.3 and -0.1 both become -0.1.
                    if (hitTransform == TopLeft || hitTransform == BottomRight)
                    {
                        if (!negX)
                        {
                            if (!negY)
                            {
                                if (distAlongDirUpDown > 0)
                                {
                                    distAlongDirUpDown = MoveVal;
                                    distAlongDirLeftRight = -MoveVal;
                                }
                                else
                                {
                                    distAlongDirUpDown = -MoveVal;
                                    distAlongDirLeftRight = MoveVal;
                                }
                            }
                            else
                            {
                                distAlongDirLeftRight = distAlongDirUpDown = Mathf.Min(distAlongDirUpDown, distAlongDirLeftRight);
                            }
                        }
                        else
                        {
                            distAlongDirLeftRight = distAlongDirUpDown = Mathf.Min(distAlongDirUpDown, distAlongDirLeftRight);
                        }
                    }
                    else if (hitTransform == TopRight || hitTransform == BottomLeft)
                    {
                        if (!negX)
                        {
                            if (!negY)
                            {
                                distAlongDirLeftRight = distAlongDirUpDown = Mathf.Min(distAlongDirUpDown, distAlongDirLeftRight);
                            }
                            else
                            {
                                if (distAlongDirUpDown > 0)
                                {
                                    distAlongDirUpDown = MoveVal;
                                    distAlongDirLeftRight = -MoveVal;
                                }
                                else
                                {
                                    distAlongDirUpDown = -MoveVal;
                                    distAlongDirLeftRight = MoveVal;
                                }
                            }
                        }
                        else
                        {
                            if (distAlongDirUpDown > 0)
                            {
                                distAlongDirUpDown = MoveVal;
                                distAlongDirLeftRight = -MoveVal;
                            }
                            else
                            {
                                distAlongDirUpDown = -MoveVal;
                                distAlongDirLeftRight = MoveVal;
                            }
                        }
                    }
                }

                // The handle's position before the move is saved, then the handle is shifted along
                // both axes. UpdateScale derives the new size from where the handle ends up.
                OriginalScale = hitTransform.position;
                hitTransform.position += movedFwrd * distAlongDirLeftRight;
                hitTransform.position += HorizontalDirection * distAlongDirUpDown; //added this line for support rotation

                UpdateScale(hitTransform, OriginalScale);

                // The handles are moved back onto the node's new edges, so the dragged handle does
                // not drift away from the box.
                RefreshScaleMarkerPos();
            }
            else
            {
                RefreshScaleMarkerPos();
                IsSelected = GetIsSelected();
            }
        }
    }

    public void OnSelected(string messageName, params object[] p)
    {
        // Marks the gizmo selected when a scale handle is pressed. Nothing happens while no node
        // is tracked.
        if (ScaleObject != null)
        {
            var nm = Messenger.ParseEventType(messageName);

            IsSelected = true;
        }
    }

    public void OnSelectUp(string messageName, params object[] p)
    {
        var nm = Messenger.ParseEventType(messageName);
        // On release the handles are realigned whatever the layer. Only a release on the
        // ScaleMarker layer pushes the node's sync data.
        if (ScaleObject != null && CE != null && CE.SelfCol != null)
        {
            RefreshScaleMarkerPos();
            if (nm == SelectLayerComponent.ScaleMarker.ToString())
            {
                ScaleObject.UpdateSyncData(false);
            }
        }
    }

    public void OnNodeSelection(string messageName, params object[] p)
    {
        // Only a single-node selection is tracked. With zero or several nodes selected, the gizmo
        // is cleared and hidden.
        if (BaseNodeController.MultiSelectList.Count == 1)
        {
            // Retrieve node settings from parameter from the called messages.
            ScaleObject = null;
            // Parameter 0 is the node and is read at once, so the event must carry one. Parameter
            // 1 is its vertical flag.
            ScaleObject = Messenger.ParseParam<BaseNodeController>(p, 0);
            var scale = ScaleObject.Scaleable;
            var rotate = ScaleObject.Rotatable;
            IsVertical = Messenger.ParseParam<bool>(p, 1);

            IsVisible = false;

            CabinetScale.SetActive(false);
            // The collider taken from the node's CollisionEffects later turns world distances into
            // scale factors.
            CE = ScaleObject.GetComponentInChildren<CollisionEffects>();
            if (CE != null)
            {
                Scl_Col = CE.SelfCol;
            }

            if (ScaleObject != null  )
            {
                // The asset handles are the default. The xz scale axis swaps in the cabinet
                // handles.
                AssetScale.SetActive(true);
                CabinetScale.SetActive(false);


                switch (this.CE.ScaleAxis)
                {
                    case CollisionEffects.axis.xz:
                        {
                            AssetScale.SetActive(false);
                            CabinetScale.SetActive(true);
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }

                // The handles are placed before the gizmo is shown. It becomes visible only for
                // Scaleable nodes.
                RefreshScaleMarkerPos();
                IsVisible = scale;

                // The move markers follow the node's current MovingMode.
                setMoveMarker();
            }
            if (this.gameObject != null)
            {
                this.gameObject.SetActive(IsVisible);
            }
            // The labels are reset, then the pair for this layout takes the last toggled
            // visibility.
            WidthScaleText.gameObject.SetActive(false);
            HeightScaleText.gameObject.SetActive(false);
            HorizontalWidthScaleText.gameObject.SetActive(false);
            HorizontalHeightScaleText.gameObject.SetActive(false);

            if(IsVertical)
            {
                WidthScaleText.gameObject.SetActive(IsMeasurementVisible);
                HeightScaleText.gameObject.SetActive(IsMeasurementVisible);
            }
            else
            {
                HorizontalWidthScaleText.gameObject.SetActive(IsMeasurementVisible);
                HorizontalHeightScaleText.gameObject.SetActive(IsMeasurementVisible);
            }
            UpdateMeasurement();
        }
        else
        {
            // A multi-selection or an empty selection releases the node, so handlers that check
            // ScaleObject stop acting.
            this.ScaleObject = null;
            if (this.gameObject != null)
            {
                this.gameObject.SetActive(false);
            }
            this.IsVisible = false;
        }
    }

    // Callback when a node is de-selected
    public void OnNodeDeSelection(string messageName, params object[] p)
    {
        
        // Deselection of any node other than the tracked one is ignored, so an event for another
        // node does not hide the gizmo of the current one.
        BaseNodeController ButtonScaleObject = Messenger.ParseParam<BaseNodeController>(p, 0);
        if (ButtonScaleObject != null && this.ScaleObject == ButtonScaleObject)
        {
            this.ScaleObject = null;
            if (this.gameObject != null)
            {
                this.gameObject.SetActive(false);
            }
            this.IsVisible = false;
        }
    }
    void setMoveMarker(BaseNodeController.MoveMode mode)
    {
        // XZ frees both directions, Y locks only the vertical direction and XY locks both. Any
        // other mode changes nothing.
        switch (mode)
        {
            case BaseNodeController.MoveMode.XZ:
                SetLockMoveMarker(false, false);
                break;
            case BaseNodeController.MoveMode.Y:
                SetLockMoveMarker(false, true);
                break;
            case BaseNodeController.MoveMode.XY:
                SetLockMoveMarker(true, true);
                break;
        }
    }
    void setMoveMarker()
    {
        // Uses the tracked node's own MovingMode and does nothing when no node is tracked.
        if (ScaleObject != null)
        {
            setMoveMarker(ScaleObject.MovingMode);
        }
    }

    /// <summary>
    /// Update the scale of the scale object according to the original 
    /// position of the hit scale marker and moved hit scale marker
    /// </summary>
    /// <param name="movedMarkerTransform"></param>
    /// <param name="MovedMarkerOriginalPosition"></param>
    private void UpdateScale(Transform movedMarkerTransform, Vector3 MovedMarkerOriginalPosition)
    {
        // Each branch takes the opposite handle as the fixed edge, measures from it to the moved
        // handle along a gizmo axis, and divides by the collider size on that axis. For example,
        // Left and Right 2 apart with a collider size.x of 0.5 give a newX of 4.
        Vector3 oldScale = ScaleObject.transform.localScale;
        Vector3 pos = ScaleObject.transform.position;
        Vector3 OriginalEdge = movedMarkerTransform.position;
        Vector3 OtherEdge = movedMarkerTransform.position;
        CollisionEffects.EdgeType moveType = CollisionEffects.EdgeType.None;
        float newX = oldScale.x;
        float newY = oldScale.y;
        float newZ = oldScale.z;
        Vector3 newScale = ScaleObject.transform.localScale;

        // MinimumInches in meters is combined with each axis below.
        float Min_MeterScale = MathUtils.InchesToMeters(MinimumInches);

        if (movedMarkerTransform == Top || movedMarkerTransform == Bottom)
        {
            moveType = (movedMarkerTransform == Top) ? CollisionEffects.EdgeType.Top : CollisionEffects.EdgeType.Bottom;
            OtherEdge = (movedMarkerTransform == Top) ? Bottom.position : Top.position;
            // Upright Top/Bottom: the handle's y is held between CaseMentWidth and the snapped
            // parent's top minus CaseMentWidth. A handle dragged to y 0.01 is raised to 0.039.
            if (IsVertical)
            {
                var tempPos = movedMarkerTransform.position;
                if (tempPos.y < CaseMentWidth) tempPos.y = CaseMentWidth;
                if ((ScaleObject.IsSnapped && tempPos.y > ScaleObject.SnappedParent.PositionAtTopEdge.y - CaseMentWidth)) tempPos.y = ScaleObject.SnappedParent.PositionAtTopEdge.y - CaseMentWidth;
                movedMarkerTransform.position = tempPos;
                // Height is the straight-line distance between the two edge handles divided by the
                // collider's size.y.
                newY = Vector3.Distance(movedMarkerTransform.position, OtherEdge);
                newY /= Scl_Col.size.y;
            }
            else
            {
                // In the floor layout, depth is measured along the gizmo's forward axis, or along
                // world up when the node is snapped vertical.
                newZ = TrigUtilities.DistanceAlongDirectionBetweenAB((IsSnappedVertical ? Vector3.up :transform.forward), movedMarkerTransform.position, OtherEdge);
                newZ /= Scl_Col.size.z;
            }
        }
        else if (movedMarkerTransform == Left || movedMarkerTransform == Right)
        {
            moveType = (movedMarkerTransform == Left) ? CollisionEffects.EdgeType.Left : CollisionEffects.EdgeType.Right;
            OtherEdge = (movedMarkerTransform == Left) ? Right.position : Left.position;
            // Left/Right drags change only X, with the opposite side handle as the fixed edge.
            newX = TrigUtilities.DistanceAlongDirectionBetweenAB(transform.right, OtherEdge, movedMarkerTransform.position);
            newX /= Scl_Col.size.x;
        }
        else if (movedMarkerTransform == ScaleLeft || movedMarkerTransform == ScaleRight)
        {
            // Handled like Left/Right, but the fixed edge is the other scale handle.
            moveType = (movedMarkerTransform == ScaleLeft) ? CollisionEffects.EdgeType.Left : CollisionEffects.EdgeType.Right;
            OtherEdge = (movedMarkerTransform == ScaleLeft) ? ScaleRight.position : ScaleLeft.position;
            newX = TrigUtilities.DistanceAlongDirectionBetweenAB(transform.right, OtherEdge, movedMarkerTransform.position);
            newX /= Scl_Col.size.x;
        }
        else if (movedMarkerTransform == TopLeft || movedMarkerTransform == TopRight)
        {
            // A top corner pairs with the diagonally opposite bottom corner, so X and the second
            // axis both change.
            moveType = (movedMarkerTransform == TopLeft) ? CollisionEffects.EdgeType.TopLeft : CollisionEffects.EdgeType.TopRight;
            OtherEdge = (movedMarkerTransform == TopLeft) ? BottomRight.position : BottomLeft.position;
            newX = TrigUtilities.DistanceAlongDirectionBetweenAB(transform.right, movedMarkerTransform.position, OtherEdge);
            newX /= Scl_Col.size.x;
            if (IsVertical)
            {
                var tempPos = movedMarkerTransform.position;
                // The corner clamp uses VerticalOffset as its floor and the snapped parent's top
                // as its ceiling, with no CaseMentWidth margin.
                if (tempPos.y < VerticalOffset) tempPos.y = VerticalOffset;
                if ((ScaleObject.IsSnapped && tempPos.y > ScaleObject.SnappedParent.PositionAtTopEdge.y)) tempPos.y = ScaleObject.SnappedParent.PositionAtTopEdge.y;
                movedMarkerTransform.position = tempPos;
                // Upright corner height is measured along the gizmo's forward axis, which
                // RefreshMarkerAlignment has tilted for vertical nodes.
                newY = TrigUtilities.DistanceAlongDirectionBetweenAB(transform.forward, movedMarkerTransform.position, OtherEdge);
                newY /= Scl_Col.size.y;
            }
            else
            {
                newZ = TrigUtilities.DistanceAlongDirectionBetweenAB((IsSnappedVertical ? Vector3.up : transform.forward), movedMarkerTransform.position, OtherEdge);
                newZ /= Scl_Col.size.z;
            }
        }
        else if (movedMarkerTransform == BottomLeft || movedMarkerTransform == BottomRight)
        {
            // Bottom corners mirror the top corners, pairing with the opposite top corner.
            moveType = (movedMarkerTransform == BottomLeft) ? CollisionEffects.EdgeType.BottomLeft : CollisionEffects.EdgeType.BottomRight;
            OtherEdge = (movedMarkerTransform == BottomLeft) ? TopRight.position : TopLeft.position;
            newX = TrigUtilities.DistanceAlongDirectionBetweenAB(transform.right, movedMarkerTransform.position, OtherEdge);
            newX /= Scl_Col.size.x;
            if (IsVertical)
            {
                var tempPos = movedMarkerTransform.position;
                if (tempPos.y < VerticalOffset) tempPos.y = VerticalOffset;
                if ((ScaleObject.IsSnapped && tempPos.y > ScaleObject.SnappedParent.PositionAtTopEdge.y)) tempPos.y = ScaleObject.SnappedParent.PositionAtTopEdge.y;
                movedMarkerTransform.position = tempPos;
                newY = TrigUtilities.DistanceAlongDirectionBetweenAB(transform.forward, movedMarkerTransform.position, OtherEdge);
                newY /= Scl_Col.size.y;
            }
            else
            {
                newZ = TrigUtilities.DistanceAlongDirectionBetweenAB((IsSnappedVertical ? Vector3.up : transform.forward), movedMarkerTransform.position, OtherEdge);
                newZ /= Scl_Col.size.z;
            }
        }

        // Signs are dropped, so dragging a handle past its fixed edge still gives a positive size.
        newX = MathUtils.Min(Mathf.Abs(newX), Min_MeterScale);
        newY = MathUtils.Min(Mathf.Abs(newY), Min_MeterScale);
        newZ = MathUtils.Min(Mathf.Abs(newZ), Min_MeterScale);

        newScale = new Vector3(Mathf.Abs(newX), Mathf.Abs(newY), Mathf.Abs(newZ));
        // The new centre is the midpoint of the moved and fixed handles. In the floor layout y is
        // reset to the node's current height, so resizing does not lift the node.
        pos = (movedMarkerTransform.position + OtherEdge) / 2;
        if (!(IsVertical || IsSnappedVertical))
        {
            pos.y = ScaleObject.transform.position.y;
        }

        // DragScale receives the centre, the scale, which edge moved and false. The labels are
        // refreshed after it.
        ScaleObject.DragScale(pos, newScale, moveType,false);
        UpdateMeasurement();
    }

    // Update the position based on the asset scale
    public void RefreshScaleMarkerPos()
    {

        // Every handle position comes from the node's reported edge points. This has to run after
        // any change to the node for the handles to match.
        if (ScaleObject != null)
        {
            Vector3 pos = ScaleObject.transform.position;
            // Upright nodes anchor the gizmo at the node's position and floor nodes at its bottom
            // edge.
            transform.position = pos;
            if(!IsVertical)
            {
                transform.position = ScaleObject.PositionAtBottomEdge;
            }

            Quaternion Rot = ScaleObject.transform.rotation;
            transform.rotation = Rot;
            

            // The move marker sits VerticalOffset above the top edge, and the four mode markers
            // share its position.
            pos = ScaleObject.PositionAtTopEdge;
            pos.y += VerticalOffset;
            MoveMarker.transform.position = pos;
            
            HorizontalMoveMarker.transform.position = MoveMarker.transform.position;
            VerticalMoveMarker.transform.position = MoveMarker.transform.position;
            LockMoveMarker.transform.position = MoveMarker.transform.position;
            FreeMoveMarker.transform.position = MoveMarker.transform.position;

            // For upright nodes, alignment also moves the gizmo to the node's position and zeroes
            // the markers' local positions, overriding the positions just set.
            RefreshMarkerAlignment();

            Vector3 TopEdge = ScaleObject.PositionAtTopEdge;
            Vector3 BottomEdge = ScaleObject.PositionAtBottomEdge;
            Vector3 LeftEdge = ScaleObject.PositionAtLeftEdgeBottom;
            Vector3 RightEdge = ScaleObject.PositionAtRightEdgeBottom;

            Vector3 FLeftEdge = ScaleObject.PositionAtLeftEdgeFront;
            Vector3 BLeftEdge = ScaleObject.PositionAtLeftEdgeBack;
            Vector3 FRightEdge = ScaleObject.PositionAtRightEdgeFront;
            Vector3 BRightEdge = ScaleObject.PositionAtRightEdgeBack;

            // ScaleLeft and ScaleRight keep the bottom left/right points. Left and Right are
            // overwritten below for upright nodes.
            Left.position = LeftEdge;
            Right.position = RightEdge;
            ScaleLeft.position = LeftEdge;
            ScaleRight.position = RightEdge;

            if (IsVertical)
            {
                Left.position = ScaleObject.PositionAtLeftEdge;
                Right.position = ScaleObject.PositionAtRightEdge;
                TopEdge = ScaleObject.PositionAtTopEdge;
                BottomEdge = ScaleObject.PositionAtBottomEdge;

                // The upright corners are the bottom left/right points raised to the top edge
                // height, then lowered to the bottom edge height.
                LeftEdge.y = TopEdge.y;
                RightEdge.y = TopEdge.y;
                TopLeft.position = LeftEdge;
                TopRight.position = RightEdge;
                LeftEdge.y = BottomEdge.y;
                RightEdge.y = BottomEdge.y;
                BottomLeft.position = LeftEdge;
                BottomRight.position = RightEdge;

            }
            else
            {
                pos = ScaleObject.PositionAtBottomEdge;
                pos.y += VerticalOffset;
                // In the floor layout the front edge plays the bottom role and the back edge the
                // top role. The corner heights are taken from those edges.
                BottomEdge = ScaleObject.PositionAtFrontEdgeBottom;
                TopEdge = ScaleObject.PositionAtBackEdgeBottom;

                FLeftEdge.y = BottomEdge.y;
                FRightEdge.y = BottomEdge.y;
                BLeftEdge.y = TopEdge.y;
                BRightEdge.y = TopEdge.y;

                TopLeft.position = FLeftEdge;
                TopRight.position = FRightEdge;
                BottomLeft.position = BLeftEdge;
                BottomRight.position = BRightEdge;
            }

            // The Top handle goes to BottomEdge and Bottom goes to TopEdge. UpdateScale uses only
            // the distance and the midpoint between them, so the swap does not change its result.
            Top.position = BottomEdge;
            Bottom.position = TopEdge;

            AdjustLines();
        }
    }
    void AdjustLines()
    {
        Vector3 pos1 = TopLeft.position;
        Vector3 pos2 = TopRight.position;
        Vector3 pos3 = Top.position;
        for (int i = 0; i < 4; i++)
        {
            Transform line = ScaleLines[i];
            switch(i)
            {
                case 1:
                    pos1 = BottomLeft.position;
                    pos2 = BottomRight.position;
                    pos3 = Bottom.position;
                    break;
                case 2:
                    pos1 = TopLeft.position;
                    pos2 = BottomLeft.position;
                    pos3 = Left.position;
                    break;
                case 3:
                    pos1 = TopRight.position;
                    pos2 = BottomRight.position;
                    pos3 = Right.position;
                    break;
            }
            Vector3 dir = pos1 - pos2;
            float dist = Vector3.Distance(pos1, pos2);
            line.position = pos3;
            // Each line's x scale becomes the distance between its corners, for example 1.5 for
            // corners 1.5 apart. Its rotation is left unchanged.
            line.localScale = new Vector3(dist, line.localScale.y, line.localScale.z);
        }
    }

    public void RefreshMarkerAlignment()
    {
        // Needs a tracked node. For upright nodes the gizmo is tilted to -90 on x, keeping its y
        // and z angles. It is then recentred on the node with the move markers at its origin.
        this.transform.rotation = this.ScaleObject.transform.rotation;
        if (IsVertical)
        {
            this.transform.eulerAngles = new Vector3(-90, this.transform.eulerAngles.y, this.transform.eulerAngles.z);

            this.MoveMarker.transform.localPosition = Vector3.zero ;
            this.HorizontalMoveMarker.transform.localPosition = Vector3.zero;
            this.VerticalMoveMarker.transform.localPosition = Vector3.zero;
            this.LockMoveMarker.transform.localPosition = Vector3.zero;
            this.FreeMoveMarker.transform.localPosition = Vector3.zero;
            this.transform.position = ScaleObject.transform.position;
        }
    }
}
