/*
 * Decides whether a node dropped near this point should snap to, or stack on, the node that owns
 * the point. After the framework finishes init, SystemInitComplete finds the owning
 * BaseNodeController above the parent, makes the box collider solid and shares the owner's
 * connected-objects dictionary. RegisterCollision then checks both nodes' flags, measures the drop
 * position against the collider's edges and hands the object to SnapTo or StackOn. The edge
 * properties read the collider and the local scale, so they need SelfCol to be set first.
 */
using DraraVel;
using DraraVel.Network;
using DraraVel.Utilities;
using System.Collections.Generic;
using UnityEngine;

namespace FendaTo.Framework
{
    public class BaseSnapPoint : ODD_Behaviour
    {
        public BaseNodeController MasterController { get; protected set; }
        protected Dictionary<string, BaseNodeController> ConnectedObjects;
        protected BoxCollider SelfCol;

        protected override void Reset()
        {
            base.Reset();
            // Because of the ?. operator, BehaviourId becomes null when no NetIDGen instance
            // exists at reset time.
            BehaviourId = NetIDGen.Instance()?.nextId().ToString();
        }

        protected override void SystemInitComplete()
        {
            base.SystemInitComplete();
            // The search starts at the parent, so a controller on this point's own object is never
            // picked; passing true includes inactive objects.
            MasterController = transform.parent.GetComponentInParent<BaseNodeController>(true);
            SelfCol = GetComponent<BoxCollider>();
            if (SelfCol != null)
            {
                SelfCol.isTrigger = false;
            }

            if (MasterController != null)
            {
                // This is the same dictionary instance the owner holds, so removals made here
                // change the owner's connections.
                ConnectedObjects = MasterController.ConnectedObjectsDictionary;
            }
        }

        public virtual bool RegisterCollision(BaseNodeController collisionObject, Vector3 newPos)
        {
            bool result = false;
            if (collisionObject != null && MasterController != null)
            {
                bool snapRegistration = collisionObject.Snapable && MasterController.CollisionFX.IsSnapPoint;
                bool stackRegistration = collisionObject.Stackable && (MasterController.CollisionFX.Stackable || MasterController.CollisionFX.IsStackPoint);
                if (snapRegistration || stackRegistration)
                {
                    // An object already attached to a different controller is refused.
                    if (collisionObject.SnappedParent != null && collisionObject.SnappedParent != MasterController)
                    {
                        return false;
                    }

                    // The object is removed before the distance test, so one that ends up out of
                    // range is also left disconnected from the owner.
                    ConnectedObjects.Remove(collisionObject.UniqueId);
                    Vector3 newObjectPosition = newPos;
                    Vector3 fromCenter = newPos;
                    Vector3 newRotation = collisionObject.transform.forward;
                    float threshold = collisionObject.CollisionFX.SnapDistance;
                    float dist = threshold + 1;
                    // When both kinds of registration apply, snapping wins. Snap distance is
                    // measured horizontally to the line through the front edge along the right
                    // axis. For example, with a threshold of 0.5, a newPos 0.3 from that line
                    // snaps, while one 0.7 away returns false.
                    if (snapRegistration)
                    {
                        newRotation = transform.forward;
                        fromCenter = TrigUtilities.NearestPointOnLine(PositionAtFrontEdge, transform.right, newPos);
                        fromCenter.y = newPos.y;
                        dist = Vector3.Distance(newPos, fromCenter);
                    }
                    else
                    {
                        // Stacking measures distance to the nearest point on the collider bounds,
                        // but places the object at its own current x and z, lifted to the height
                        // of the top edge.
                        fromCenter = SelfCol.ClosestPointOnBounds(newObjectPosition);
                        dist = Vector3.Distance(newPos, fromCenter);
                        fromCenter = collisionObject.transform.position;
                        fromCenter.y = PositionAtTopEdge.y;
                    }

                    if (dist <= threshold)
                    {
                        if (snapRegistration)
                        {
                            collisionObject.SnapTo(MasterController, fromCenter, newRotation, this);
                        }
                        else
                        {
                            collisionObject.StackOn(MasterController, fromCenter, this, true);
                        }

                        result = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Each edge sits half the collider size, times the local scale, from the pivot. For
        /// example, size.z 2 and localScale.z 1.5 put the front edge 1.5 units forward. The top
        /// edge also adds the collider centre's y offset.
        /// </summary>
        public virtual Vector3 PositionAtFrontEdge => transform.position + transform.forward * (SelfCol.size.z * transform.localScale.z / 2);
        public virtual Vector3 PositionAtRightEdge => transform.position + transform.right * (SelfCol.size.x * transform.localScale.x / 2);
        public virtual Vector3 PositionAtLeftEdge => transform.position + -transform.right * (SelfCol.size.x * transform.localScale.x / 2);
        public virtual Vector3 PositionAtTopEdge => transform.position + (transform.up * (SelfCol.size.y * transform.localScale.y / 2)) + transform.up * SelfCol.center.y;

        protected virtual Vector3 NearestPointOnCenter(Vector3 checkPoint)
        {
            // Projects checkPoint onto the line through the right edge that runs toward the left
            // edge.
            return TrigUtilities.NearestPointOnLine(PositionAtRightEdge, PositionAtRightEdge - PositionAtLeftEdge, checkPoint);
        }
    }
}
