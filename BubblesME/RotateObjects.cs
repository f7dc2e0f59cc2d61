/*
 * Drives an on-screen rotate and move gizmo for the selected unlocked Furnishing node, all wired
 * through message listeners registered in Awake. Selection messages store the node, its GameObject
 * and its CollisionEffects in shared fields, scale the gizmo and place it via RefreshRotateMarker.
 * Touch-move messages either turn the node from the drag position on the rotate marker or forward
 * a move to it, while snap-button presses turn it to a fixed heading. After a change,
 * RefreshRotateMarker realigns the gizmo to the node, moves it above the node's bounds and lights
 * the snap sprite matching the current heading.
 */
using FendaTo.Framework;
using Bubbles_ME;
using DraraVel.Eventing;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RotateObjects : MonoBehaviour
{
    /// <summary>
    /// Points to the most recently awakened instance, because Awake overwrites it each time one
    /// starts.
    /// </summary>
    public static RotateObjects Instance;

    [SerializeField]
    GameObject RotationFrame;

    [SerializeField]
    private GameObject MoveIcon;

    [SerializeField]
    private GameObject RotateMarker;
    [SerializeField]
    private SpriteRenderer[] SnapButtons;
    [SerializeField]
    private bool Rotating;

    Vector3 RotationAxis = Vector3.up;

    [SerializeField]
    private GameObject[] RotateMarkers;


    /// <summary>
    /// Holds every listener registration made in Awake and is destroyed together with this
    /// component.
    /// </summary>
    protected ODD_Messenger Messenger = new ODD_Messenger();
    protected Vector3 RotateMarkerOffset3D = Vector3.zero;
    protected Vector2 RotateMarkerOffset2D = Vector2.zero;
    /// <summary>
    /// Index into SnapButtons of the sprite RefreshSnapSprites last enabled. It starts at 0, so the
    /// first refresh disables button 0 before choosing.
    /// </summary>
    private int CurrSnapButton;
    bool IsActivelyRotating;
    IEnumerator coroutine;

    private void OnDestroy()
    {
        Messenger.Destroy();
    }

    private void Awake()
    {
        Instance = this;

        // Captured before any selection rescales the gizmo, so OnNodeSelection scales from the
        // authored size instead of compounding earlier scales.
        OriginalScale = transform.localScale;

        // Selection and deselection messages carry the BaseNodeController at parameter 0.
        // Selection also carries a gizmo scale at parameter 3.
        Messenger.AddMessageListener(OnNodeSelection, "ME_ASSET_NODE_SELECTED");
        Messenger.AddMessageListener(OnNodeDeSelection, "ME_ASSET_NODE_DESELECTED");

        // rotation marker
        Messenger.AddMessageListener(OnSelected, "SELECT_OBJECT", string.IsNullOrEmpty(RotateMarker.tag) ? RotateMarker.name : RotateMarker.tag);

        // snap button
        Messenger.AddMessageListener(OnSnapped, "SELECT_OBJECT", "SnapButton");

        Messenger.AddMessageListener(OnAssetUpdate, "AssetUpdate");

        // OnMoved tells rotate-marker drags and move-sprite drags apart by the event type parsed
        // from the filter.
        Messenger.AddMessageListener(OnMoved, "TOUCH_MOVING");

        Messenger.AddMessageListener(OnShowMoveMarker, "ShowMoveMarker");
        Messenger.AddMessageListener(OnShowRotationFrame, "OnShowRotationFrame");
        // Snapping, unsnapping, stacking and unstacking share one handler, since each can change
        // where the marker sits and whether the move icon shows.
        Messenger.AddMessageListener(OnObjectSnapped, "ME_OBJECT_SNAPPED");
        Messenger.AddMessageListener(OnObjectSnapped, "ME_OBJECT_UNSNAPPED");
        Messenger.AddMessageListener(OnObjectSnapped, "ME_OBJECT_STACKED");
        Messenger.AddMessageListener(OnObjectSnapped, "ME_OBJECT_UNSTACKED");

        Debug.Log("Awake (58)");
        // Neither the move icon nor the rotation frame is visible until a selection or message
        // turns them on.
        MoveIcon.SetActive(false);
        ShowRotationFrame(false);
    }
    private void OnAssetUpdate(string eventFilter, object[] p)
    {
        try
        {

            if (RotationController != null)
            {
                // Refreshes only when the updated asset is the node being rotated, whose id is
                // compared against the event type parsed from the filter.
                if (Messenger?.ParseEventType(eventFilter) == RotationController.UniqueId)
                {
                    RefreshRotateMarker();
                }
            }
        } catch (Exception)
        {

        }
    }

    private void OnObjectSnapped(string eventFilter, object[] p)
    {

        // Reacts only when the snapped or stacked node is the one held by the gizmo.
        BaseNodeController node = Messenger.ParseParam<BaseNodeController>(p, 0);
        if (RotationController == node)
        {
            RefreshRotateMarker();
            // The icon shows when the node is unsnapped, or snapped but lockable on neither axis.
            // A snapped, horizontally lockable node hides it.
            bool show = !RotationController.IsSnapped ||
                    (!RotationController.HorizontalyLockable && !RotationController.VerticalyLockable);

            MoveIcon.SetActive(show);
            ShowRotationFrame(false);
        }
    }

    private void OnShowMoveMarker(string eventFilter, object[] p)
    {
        // Parameter 0 chooses icon visibility, and the rotation frame is hidden either way.
        bool show = Messenger.ParseParam<bool>(p, 0);

        MoveIcon.SetActive(show);
        ShowRotationFrame(false);
        Debug.Log($"OnShowMoveMarker [{show}] (68)");
    }

    public void OnSelected(string messageName, params object[] p)
    {
        // Marks the rotate marker as picked only while a rotation object is held.
        if (RotationObject != null)
        {
            IsSelected = true;
        }
    }

    /// <summary>
    /// Selection state that OnNodeSelection sets together and OnNodeDeSelection clears together.
    /// </summary>
    private BaseNodeController RotationController;
    CollisionEffects RotationCE;
    GameObject RotationObject;
    bool IsSelected;

    public void OnNodeSelection(string messageName, params object[] p)
    {
        BaseNodeController node = Messenger.ParseParam<BaseNodeController>(p, 0);

        // Only unlocked nodes of the Furnishing factory type take the gizmo. Any other selection
        // leaves the previously held node in place.
        if (node != null && node.FactoryType == "Furnishing" && !node.Locked)
        {
            RotationController = node;
            RotationObject = RotationController.gameObject;
            // Parameter 3 is the gizmo scale. For example, 0.5 halves the authored size, while 0
            // or -2 fall back to 1 and keep it.
            float Scale = Messenger.ParseParam<float>(p, 3);
            if (Scale <= 0)
            {
                Scale = 1;
            }
            // If the controller's GameObject is gone, the controller and effects are dropped and
            // scale and icon are left untouched.
            if (RotationObject == null)
            {
                RotationCE = null;
                RotationController = null;
                return;
            }

            transform.localScale = OriginalScale * Scale;

            // The CollisionEffects may sit on a child. When none exists, RotationCE stays null and
            // the marker falls back to the bounds center.
            RotationCE = RotationObject.GetComponentInChildren<CollisionEffects>();
            RefreshRotateMarker();
            bool show = !RotationController.IsSnapped ||
                    (!RotationController.HorizontalyLockable && !RotationController.VerticalyLockable);
            MoveIcon.SetActive(show);
        }
    }

    public void OnNodeDeSelection(string messageName, params object[] p)
    {

        BaseNodeController node = Messenger.ParseParam<BaseNodeController>(p, 0);
        if (node != null)
        {
            // Only deselecting the held node drops the selection state and hides the move icon.
            // Deselecting any node still hides the rotation frame.
            if (node == RotationController)
            {
                RotationObject = null;
                RotationCE = null;
                RotationController = null;
                MoveIcon.SetActive(false);
            }
            ShowRotationFrame(false);
        }
    }


    void AlignToController()
    {
        if (RotationController != null)
        {
            RotationAxis = RotationController.transform.up;

            // Every rotation is reset before being set again, so the alignment depends only on the
            // node's current state and not on earlier refreshes.
            transform.rotation = Quaternion.identity;
            RotationFrame.transform.rotation = Quaternion.identity;
            RotateMarker.transform.rotation = Quaternion.identity;
            // For a node snapped to a vertical surface, the gizmo faces the parent's snap
            // direction and is then tipped 90 degrees about its own x axis.
            if (RotationController.IsSnappedVertical)
            {
                transform.forward = RotationController.ParentSnapForward;
                transform.Rotate(Vector3.right, 90f);
            }
            // The marker copies the node's world rotation, which RefreshSnapSprites later reads
            // back as a local yaw.
            RotateMarker.transform.rotation = RotationController.transform.rotation;

            // The 90 degree x tilt lays the move icon flat, and its yaw follows the node.
            MoveIcon.transform.eulerAngles = new Vector3(90f, RotationController.transform.eulerAngles.y, 0f);

        }
    }

    /// <summary>
    /// listen for every movement when an object is selected
    /// this object as forward marker for object movement
    /// </summary>
    /// <param name="filter"></param>
    /// <param name="parameters"></param>
    private void OnMoved(string filter, params object[] parameters)
    {
        if (RotationController != null)
        {
            // The event type names the dragged object: RotateMarker turns the node and Move Sprite
            // moves it.
            string filterType = Messenger.ParseEventType(filter);
            if (filterType == "RotateMarker")
            {
                Vector3 forward = RotateMarker.transform.forward;
                // Parameter 3 is the drag point in world space, used on horizontal surfaces.
                // Parameter 4 is its screen position, used on vertical ones.
                Vector3 forwardPosition = Messenger.ParseParam<Vector3>(parameters, 3);

                if (RotationController.IsSnappedVertical)
                {
                    Vector2 forwardPosition2D = Messenger.ParseParam<Vector2>(parameters, 4);

                    // get transform position in screen coords
                    Vector2 screenPoint = Camera.main.WorldToScreenPoint(this.transform.position);
                    // get forward position in screen coords
                    Vector2 forwardScreenPoint = Camera.main.WorldToScreenPoint(RotationController.transform.forward);


                    // get forward position in world coords
                    Vector3 forwardWorldPoint = Camera.main.ScreenToWorldPoint(forwardPosition2D);


                    // calculate forward markers' signed angle relative to screenspace up
                    float screenSpaceAngle = Vector2.SignedAngle(Vector2.up, forwardPosition2D - screenPoint);

                    // calculate signed angle between the controller and the rotation frame, relative to world up
                    float wallSignedAngle = -Vector3.SignedAngle(RotationController.transform.forward, -RotationFrame.transform.forward, RotationController.transform.up);
                    // Rotates by the difference between the drag's screen angle and the node's
                    // present angle to the frame, so no turn happens once they agree. For example,
                    // a drag straight right of the gizmo gives a screen angle of -90, since
                    // Vector2.SignedAngle counts counterclockwise as positive.
                    RotationController.Rotate(Vector3.up, screenSpaceAngle - wallSignedAngle);


                } else
                {
                    // Flattening the drag point to the marker's height keeps the angle in the
                    // horizontal plane. For example, with the marker facing +z and the drag point
                    // 1 unit along +x, the signed angle about up is 90 and the node is turned by
                    // 90.
                    forwardPosition.y = RotateMarker.transform.position.y;

                    // calculate relative forward marker position
                    forward = forwardPosition - RotateMarker.transform.position;

                    // calculate signed angle between the marker and selected objects' forward vector.
                    float angle = Vector3.SignedAngle(RotateMarker.transform.forward, forward, Vector3.up);

                    // rotate the primary selected object
                    RotationController.Rotate(Vector3.up, angle);
                }

            }
            else if (filterType == "Move Sprite")
            {
                // The position is corrected only when more than one node is selected. A single
                // selection passes the raw position straight to the node.
                if (BaseNodeController.MultiSelectList.Count > 1)
                {
                    // the new location passed into OnMoved is the position of our rotate marker, not the object.
                    // we need to make up this difference before we move, otherwise we could end up with inconsistent movements on multi-select.
                    Vector3 deltaVector = Messenger.ParseParam<Vector3>(parameters, 0) - transform.position;
                    
                    // alter parameters to reflect the true position of object, calculating from current position of the RotationController + the delta vector
                    parameters[0] = RotationController.transform.position + deltaVector;
                }
                // The node performs the move itself, using the caller's parameter array, which may
                // have been edited in place above.
                RotationController.OnMoved(filter, parameters);
            }
            // Runs after every touch move while a node is held, whatever the event type, so the
            // gizmo follows the node.
            RefreshRotateMarker();

        }
    }



    private void OnSnapped(string messageName, params object[] p)
    {
        // A snap press is ignored while the node reports IsLocked. The lock is read only when
        // RotationCE is set; otherwise the node counts as unlocked.
        bool locked = (RotationCE != null ? RotationController.IsLocked : false);
        // Parameter 2 carries the pressed snap button.
        GameObject Snap_Button = Messenger.ParseParam<GameObject>(p, 2);
        if (Snap_Button != null && !locked)
        {
            SnapRotation(Snap_Button);
        }
    }
    private void OnShowRotationFrame(string filter, object[] p)
    {
        bool on = Messenger.ParseParam<bool>(p, 0);
        ShowRotationFrame(on);
    }

    void ShowRotationFrame(bool on)
    {
        RotationFrame.SetActive(on);
    }
    private void OnTurnMarkerOff(string messageName, params object[] p)
    {
        OnTurnMarkerOff();
    }

    private void OnTurnMarkerOff()
    {
        // Hides every extra rotate marker. A null or empty array does nothing.
        if (RotateMarkers != null && RotateMarkers.Length > 0)
        {
            foreach (GameObject go in RotateMarkers)
            {
                go.SetActive(false);
            }
        }
    }

    private void OnTurnMarkerOn(string messageName, params object[] p)
    {
        // Shows the extra markers only when the node has CollisionEffects, after the gizmo has
        // been placed.
        if (RotationCE != null)
        {
            RefreshRotateMarker();
            if (RotateMarkers != null && RotateMarkers.Length > 0)
            {
                foreach (GameObject go in RotateMarkers)
                {
                    go.SetActive(true);
                }
            }
        }
    }
    /// <summary>
    /// Authored local scale recorded in Awake.
    /// </summary>
    private Vector3 OriginalScale;

    public void RefreshRotateMarker()
    {
        if (RotationController != null)
        {
            // Alignment must come first, because RefreshSnapSprites reads the marker rotation that
            // AlignToController sets.
            AlignToController();

            Vector3 controllerRotationEuler = RotationController.transform.localEulerAngles; ;
            Vector3 controllerForward = RotationController.transform.forward.normalized;

            CollisionEffects.EdgeType snapEdge = CollisionEffects.EdgeType.Top;

            // The top edge of the bounds is used unless the node is snapped vertically by its top
            // edge, in which case the bottom edge is used.
            if (RotationController.IsSnappedVertical && RotationController.CollisionFX.SnapEdge == CollisionEffects.EdgeType.Top)
                snapEdge = CollisionEffects.EdgeType.Bottom;

            Vector3 SnapMarkerCenter = RotationController.GetSelectBoundsCenter(snapEdge);
            
            // A RotateMakerPosition object on the node's effects overrides the bounds-derived
            // point.
            if((RotationCE != null && RotationCE.RotateMakerPosition))
                SnapMarkerCenter = RotationCE.RotateMakerPosition.transform.position;    

            // initial offset so rotate frame and icon aren't right at the transform origin
            SnapMarkerCenter.y += 0.03f;

            // The gizmo origin ends 0.03 above the chosen point, so a point at y 1.0 puts it at
            // 1.03.
            transform.position = SnapMarkerCenter;
            Vector3 fwd = BaseNodeController.MultiSelectList.Count > 1 ? Vector3.forward : Vector3.forward;


            RefreshSnapSprites();

        }
    }

    public void SnapRotation(GameObject Snap_Button)
    {
        Vector3 SnapMarkerRotation = Snap_Button.transform.parent.eulerAngles;
        // get current signed angle, then compare to desired angle and rotate by the difference
        float angleToRotate = Vector3.SignedAngle(RotationController.transform.forward, Snap_Button.transform.parent.forward, RotationController.transform.up);
        // Example: node forward +z and button parent forward +x, measured around up +y, give a
        // signed angle of 90.
        RotationController.Rotate(Vector3.up, angleToRotate);

        RefreshRotateMarker();
    }
    /// <summary>
    /// Needs at least four SnapButtons, indexed 0 to 3 for headings 0, 90, 180 and 270.
    /// </summary>
    public void RefreshSnapSprites()
    {
        // The previously lit button is turned off before choosing, so this method leaves at most
        // one sprite lit.
        SnapButtons[CurrSnapButton].enabled = false;
        // The marker's local yaw, rounded to whole degrees, picks the button. For example, 89.6
        // rounds to 90 and lights button 1, and 359.6 rounds to 360, which maps to button 0.
        switch (Mathf.RoundToInt(RotateMarker.transform.localRotation.eulerAngles.y))
        {
            case 0:
            case 360:
                CurrSnapButton = 0;
                break;
            case 90:
                CurrSnapButton = 1;
                break;
            case 180:
                CurrSnapButton = 2;
                break;
            case 270:
                CurrSnapButton = 3;
                break;
            // A heading off the right angles, such as 45, leaves the sprite off and keeps the old
            // CurrSnapButton.
            default:
                return;
        }

        SnapButtons[CurrSnapButton].enabled = true;
    }
}
