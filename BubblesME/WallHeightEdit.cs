/*
 * Drag handle for setting a wall node's height. The ShowScaleWallHeight On and Off messages pick
 * the node and show or hide the marker. While it is visible, touch moves tagged HeightMarker push
 * the marker along its up axis. UpdateAffectedTransform then turns the marker's distance from the
 * node's bottom edge into the node's y scale and sends ScaleUpdateComplete, which snaps the marker
 * back onto the top edge. Other touch moves realign it too. Releasing the marker resets the node's
 * connections and sync data, and deselecting the node hides the marker.
 */
using FendaTo.Framework;
using UnityEngine;
using Bubbles;

public class WallHeightEdit : MyMonoBehaviour
{
    BaseNodeController ScaleNode;

    bool IsVisible;

    [SerializeField]
    private RestIntegration.NodeSync WallSync;
    private Vector3 ScreenPos;
    private Vector3 prevPos;
    private Vector3 startScale;
    bool dragging;
    int dragFrames;

    private const string WallHeightTag = "HeightPole";

    bool EditMe = false;

    public override void Awake()
    {
        base.Awake();
        // Starts hidden; OnTurnMarkerOn shows it again.
        this.gameObject.SetActive(false);

        Messenger.AddMessageListener(OnNodeDeSelection, "ME_ASSET_NODE_DESELECTED");
        Messenger.AddMessageListener(OnTurnMarkerOn, "ShowScaleWallHeight", "On");
        Messenger.AddMessageListener(OnTurnMarkerOff, "ShowScaleWallHeight", "Off");

        Messenger.AddMessageListener(OnSelectUp, "SELECT_OBJECT_UP", "HeightMarker");
        Messenger.AddMessageListener(OnMoved, "TOUCH_MOVING");
        Messenger.AddMessageListener(OnScaleUpdateComplete, "ScaleUpdateComplete");
    }

    public void OnNodeDeSelection(string messageName, params object[] p)
    {
        BaseNodeController deselectedNode = Messenger.ParseParam<BaseNodeController>(p, 0);

        if (deselectedNode != null)
        {
            // Only the node being edited clears the marker; deselecting any other node leaves it
            // alone.
            if (ScaleNode == deselectedNode)
            {
                ScaleNode = null;
                if (this.gameObject != null)
                {
                    this.gameObject.SetActive(false);
                }
                IsVisible = false;
            }
        }
    }

    void OnScaleUpdateComplete(string eventFilter, object[] p)
    {
        AlignToScaleNode();
    }

    void OnMoved(string eventFilter, object[] p)
    {
        if (Messenger.ParseEventType(eventFilter) == "HeightMarker") 
        {
            if (ScaleNode != null && IsVisible)
            {
                Vector2 movedLocation = Messenger.ParseParam<Vector2>(p, 2);

                Vector3 moveDirVertical = this.transform.up;

                // The drag's y value is divided by 100: a y of 50 moves the marker 0.5 units along
                // its own up axis.
                float adjustFactor = movedLocation.y / 100;

                this.transform.position += moveDirVertical * adjustFactor;

                UpdateAffectedTransform();
            }
        }
        else
        {
            AlignToScaleNode();
        }
    }

    void OnSelectUp(string eventFilter, object[] p)
    {
        string senderId = Messenger.ParseEventType(eventFilter);

        if (ScaleNode != null)
        {
            ScaleNode.ResetConnections(true);
            ScaleNode.UpdateSyncData(false);
        }
    }

    void OnTurnMarkerOff(string eventFilter, object[] p)
    {
        if (this.gameObject != null)
        {
            this.gameObject.SetActive(false);
            IsVisible = false;
        }
    }

    void OnTurnMarkerOn(string eventFilter, object[] p)
    {
        // The node is stored even when null, and in that case the marker stays as it was.
        ScaleNode = Messenger.ParseParam<BaseNodeController>(p, 0);
        if (this.gameObject != null && ScaleNode != null)
        {
            AlignToScaleNode();
            this.gameObject.SetActive(true);
            IsVisible = true;
        }
    }

    protected void UpdateAffectedTransform()
    {
        Vector3 bottomEdge = ScaleNode.PositionAtBottomEdge;
        Vector3 curScale = ScaleNode.transform.localScale;
        // Vector3.Distance is never negative, so dragging below the bottom edge still gives a
        // positive height equal to that distance.
        float verticalScale = Vector3.Distance(this.transform.position, bottomEdge);
        Vector3 resizeVector = new Vector3(curScale.x, verticalScale, curScale.z);
        ScaleNode.AnchorBottomYScale(resizeVector);

        // This object's OnScaleUpdateComplete listener then realigns the marker to the resized
        // node's top edge.
        Messenger.SendMessageImmediate("ScaleUpdateComplete");
    }

    public void AlignToScaleNode()
    {
        if (this.gameObject != null && ScaleNode != null)
        {
            this.transform.position = ScaleNode.PositionAtTopEdge;

            // Matches the node's facing; OnMoved then drags along the marker's own up axis.
            this.transform.forward = ScaleNode.transform.forward;
        }
    }
}
