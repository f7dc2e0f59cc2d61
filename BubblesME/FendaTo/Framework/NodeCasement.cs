/*
 * Fits a frame of side pieces and corner caps around a node. Prepare records the current parent,
 * detaches the casement and resets its scale. WrapParent then aligns the casement with that
 * parent, scales each piece, moves it to the matching edge of the owning BaseNodeController, and
 * reattaches it. Sizing while detached keeps the parent's scale from multiplying the piece scales,
 * and Unity keeps world transforms when the parent is set again.
 */
using DraraVel;
using UnityEngine;

namespace FendaTo.Framework
{
    public class NodeCasement : ODD_Behaviour
    {
        [SerializeField] public Transform Top;
        [SerializeField] private Vector3 TopStaticScale;
        [SerializeField] public Transform Bottom;
        [SerializeField] private Vector3 BottomStaticScale;
        [SerializeField] public Transform Left;
        [SerializeField] private Vector3 LeftStaticScale;
        [SerializeField] public Transform Right;
        [SerializeField] private Vector3 RightStaticScale;

        [SerializeField] public Transform TopLeftCap;
        [SerializeField] public Transform TopRightCap;
        [SerializeField] public Transform BottomLeftCap;
        [SerializeField] public Transform BottomRightCap;
        [SerializeField] private Transform Boolean;

        private Transform OriginalParent;
        private BaseNodeController LocalOriginalParentNode;
        /// <summary>
        /// Resolved lazily from OriginalParent, which falls back to the current parent when unset;
        /// the setter overrides the lookup.
        /// </summary>
        public BaseNodeController OriginalParentNode
        {
            get
            {
                if (LocalOriginalParentNode == null)
                {
                    if (OriginalParent == null)
                    {
                        OriginalParent = transform.parent;
                    }

                    LocalOriginalParentNode = OriginalParent.GetComponentInParent<BaseNodeController>();
                }

                return LocalOriginalParentNode;
            }
            set => LocalOriginalParentNode = value;
        }

        public void Prepare()
        {
            // Only the first call records the parent, so calling Prepare again while detached
            // still keeps the original one.
            if (OriginalParent == null)
            {
                OriginalParent = transform.parent;
            }

            transform.parent = null;
            transform.localScale = Vector3.one;
        }

        public void WrapParent(Vector3 oldScale, Vector3 newScale)
        {
            if (OriginalParentNode != null)
            {
                transform.rotation = OriginalParent.rotation;
                if (Top != null)
                {
                    // Each static scale component that is exactly 1 is replaced by the matching
                    // newScale component; any other value stays fixed. For example, TopStaticScale
                    // (1, 0.05, 1) with newScale (3, 2, 4) gives (3, 0.05, 4).
                    Top.localScale = new Vector3(TopStaticScale.x == 1 ? newScale.x : TopStaticScale.x, TopStaticScale.y == 1 ? newScale.y : TopStaticScale.y, TopStaticScale.z == 1 ? newScale.z : TopStaticScale.z);
                    Top.position = OriginalParentNode.PositionAtTopEdge;
                }
                if (Bottom != null)
                {
                    Bottom.localScale = new Vector3(BottomStaticScale.x == 1 ? newScale.x : BottomStaticScale.x, BottomStaticScale.y == 1 ? newScale.y : BottomStaticScale.y, BottomStaticScale.z == 1 ? newScale.z : BottomStaticScale.z);
                    Bottom.position = OriginalParentNode.PositionAtBottomEdge;
                }
                if (Left != null)
                {
                    Left.localScale = new Vector3(LeftStaticScale.x == 1 ? newScale.x : LeftStaticScale.x, LeftStaticScale.y == 1 ? newScale.y : LeftStaticScale.y, LeftStaticScale.z == 1 ? newScale.z : LeftStaticScale.z);
                    Left.position = OriginalParentNode.PositionAtLeftEdge;
                }
                if (Right != null)
                {
                    Right.localScale = new Vector3(RightStaticScale.x == 1 ? newScale.x : RightStaticScale.x, RightStaticScale.y == 1 ? newScale.y : RightStaticScale.y, RightStaticScale.z == 1 ? newScale.z : RightStaticScale.z);
                    Right.position = OriginalParentNode.PositionAtRightEdge;
                }

                if (TopLeftCap != null)
                {
                    // Each cap takes its width from the adjacent side piece and its height and
                    // depth from the top or bottom piece, so the side pieces must be sized first.
                    TopLeftCap.localScale = new Vector3(Left.localScale.x, Top.localScale.y, Top.localScale.z);
                    TopLeftCap.position = OriginalParentNode.PositionAtLeftEdgeTop;
                }

                if (BottomLeftCap != null)
                {
                    BottomLeftCap.localScale = new Vector3(Left.localScale.x, Bottom.localScale.y, Bottom.localScale.z);
                    BottomLeftCap.position = OriginalParentNode.PositionAtLeftEdgeBottom;
                }

                if (TopRightCap != null)
                {
                    TopRightCap.localScale = new Vector3(Right.localScale.x, Top.localScale.y, Top.localScale.z);
                    TopRightCap.position = OriginalParentNode.PositionAtRightEdgeTop;
                }

                if (BottomRightCap != null)
                {
                    BottomRightCap.localScale = new Vector3(Right.localScale.x, Bottom.localScale.y, Bottom.localScale.z);
                    BottomRightCap.position = OriginalParentNode.PositionAtRightEdgeBottom;
                }

                if (Boolean != null)
                {
                    // Resetting to one and then unparenting turns the local scale into world
                    // scale. The 0.0381 added per axis is therefore in world units before the
                    // piece is reparented.
                    Boolean.localScale = Vector3.one;
                    Transform tempParent = Boolean.parent;
                    Boolean.parent = null;
                    Vector3 scale = Boolean.localScale;
                    Vector3 expandedScale = new Vector3(scale.x + 0.0381f, scale.y + 0.0381f, scale.z + 0.0381f);
                    Boolean.localScale = expandedScale;
                    Boolean.parent = tempParent;
                }

                // Reattaching keeps the world pose just computed.
                transform.parent = OriginalParent;
            }
        }
    }
}
