/*
 * Drives one end handle of a resizable node. Each marker sits on one edge of the node found
 * through its NodeSync ancestor, and dragging it rescales and re-centres that node so the node
 * spans between this marker and its inverse on the opposite edge. Touch messages come in through
 * the Messenger listeners registered in Init and pass through AttemptMove and MoveAndCheckSnap,
 * where CheckMarkerSnap pulls the marker onto nearby markers or snap points. They end in
 * UpdateAffectedTransform, which rewrites the node's position, scale and axis. Markers resting on
 * each other share a mutual LinkedMarkers map, so moving one drags the others, and the map is
 * rebuilt when a drag ends. The node is removed through a ConfirmDeleteNode message when its two
 * ends come too close or both ends touch the same neighbour node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Bubbles_ME;

using DraraVel;
using DraraVel.Context;
using DraraVel.Eventing;
using DraraVel.Utilities;

using RestIntegration;

namespace FendaTo.Framework
{
	//<summary>
	//Base class for morph marker nodes.
	//</summary>
	public class BaseMorphMarkerNodeController : BaseNodeController
	{
		//<summary>
		//Dimensions that can be editted.
		//</summary>
		public enum Dimension
		{
			/// <summary>
			/// ControlledDimension picks from these values. The choice decides which edge pair
			/// SetPositionFromAffectedTransform places the marker on, and which scale axis and
			/// direction UpdateAffectedTransform rewrites.
			/// </summary>
			width,
			height,
			depth
		}
		//<summary>
		//The dimension that can be controlled on associated morph marker.
		//</summary>
		public Dimension ControlledDimension;

		public bool ControlWidth = true;
		public bool ControlHeight = false;
		public bool ControlDepth = false;

		/// <summary>
		/// Used in four ways: as the collision radius and snap distance handed to CollisionFX in
		/// Init, as the link distance in LinkSnappedMarkers, as the height tolerance for marker
		/// snaps, and as the smallest end-to-end gap CheckUnderMinimumMarkerDelta accepts before
		/// the node is deleted.
		/// </summary>
		protected float MinimumMarkerDelta = 0.0381f; // 1.5"
		/// <summary>
		/// Read from the sphere collider in Init and restored whenever the marker is shown or a
		/// drag ends. Hidden markers shrink the radius instead.
		/// </summary>
		protected float InitialColliderRadius = 0;
		/// <summary>
		/// Limits only how far CheckMarkerSnap reaches to another marker. Snap-point nodes are
		/// limited only by the detected collision set.
		/// </summary>
		protected float SnapDistance = 0.1524f; // 6"
		/// <summary>
		/// CheckMarkerSnap sets this while the marker lies on its own inverse marker.
		/// CheckUnderMinimumMarkerDelta then reports true, so releasing the drag deletes the node.
		/// </summary>
		protected bool DeleteMode = false;

        /// <summary>
        /// The transform that is actually resized: the NodeSync object above the marker, found in
        /// Init.
        /// </summary>
        protected Transform AffectedTransform;
        protected Vector3 AffectedTransformForward;
        protected CollisionEffects AffectedCollisionComponent;
        /// <summary>
        /// Controller that owns the resized node. Most properties and sync calls delegate to it,
        /// and edge positions come from it.
        /// </summary>
        protected BaseNodeController AffectedNodeParent;
		protected float InitialTransformY;
		private SpriteRenderer MarkerSpriteRenderer;
        protected Renderer MarkerRenderer;

		/// <summary>
		/// Falls back to 0 when Init found no controller above the NodeSync.
		/// </summary>
		public override float MinimumMeters
		{
			get
			{
				if(AffectedNodeParent != null)
				{
					return AffectedNodeParent.MinimumMeters;
				}
				else
				{
					return 0;
				}
			}
		}
		public BaseNodeController ParentNode
		{
			get
			{
				return AffectedNodeParent;
			}
		}
		protected Vector3 OrgExtendColliderSize;
		/// <summary>
		/// Size the extend box takes while an arrow drag runs. OnSelectedUp puts back
		/// OrgExtendColliderSize.
		/// </summary>
		protected Vector3 ExtendSize = new Vector3(10, 0.03f, 10);
		protected BoxCollider ExtendCollider;
		protected Color OrgMarkerColor;
        protected SphereCollider MarkerCollider;
		public Transform InverseMarkerTransform;
        protected BaseMorphMarkerNodeController LocalInverseMarkerNode;
        protected Transform MoveArrow;
        protected Transform ExtendPlane;

		protected Renderer MoveArrowRenderer;
		protected Collider MoveArrowCollider;
		protected Transform MoveVerticalArrow;
		protected Renderer MoveVerticalArrowRenderer;
		protected Collider MoveVerticalArrowCollider;

		protected Color OrgMoveArrowColor;
		public CollisionEffects.EdgeType Edge;
        protected SphereCollider InverseMarkerCollider;
		/// <summary>
		/// Markers currently resting on this one, keyed by their own sphere collider. Links are
		/// kept on both sides, and the collider key lets CheckMarkerSnap skip already linked
		/// markers with ContainsKey.
		/// </summary>
		protected Dictionary<Collider, BaseMorphMarkerNodeController> LinkedMarkers = new();

        /// <summary>
        /// Position where the last snap to a target other than the inverse marker landed.
        /// </summary>
        protected Vector3? LastValidSnapPoint = null;

	    /// <summary>
	    /// Looked up once from InverseMarkerTransform and then cached, so InverseMarkerTransform
	    /// must be set before first use. Init sets it.
	    /// </summary>
	    public BaseMorphMarkerNodeController InverseMarkerNode
	    {
	    	get
	    	{
			    if (LocalInverseMarkerNode == null)
			    {
				    LocalInverseMarkerNode = InverseMarkerTransform.GetComponent<BaseMorphMarkerNodeController>();
			    }

			    return LocalInverseMarkerNode;
	    	}
	    }
		public virtual BaseMorphMarkerNodeController LinkedParent { get; protected set; }
		/// <summary>
		/// True when either this marker or its node is snapped. The two lockable flags below and
		/// ShowMoveArrows follow it.
		/// </summary>
		public override bool IsSnapped
		{
			get
			{
				return base.IsSnapped || AffectedNodeParent.SnappedParent != null;
			}
		}
		public override bool IsStacked
		{
			get
			{
				return base.IsStacked || AffectedNodeParent.StackedParent != null;
			}
		}
		public override bool HorizontalyLockable
		{
			get
			{
				return IsSnapped;
			}
		}
		public override bool VerticalyLockable
		{
			get
			{
				return IsSnapped;
			}
		}
		/// <summary>
		/// Listeners given UniqueId hear only this marker's messages, and the LinkSnappedMarkers
		/// listener hears the node's id. The node-creation, linking and snap-degree listeners are
		/// added only when Init found a parent controller, so this must run after
		/// AffectedNodeParent is set.
		/// </summary>
		protected override void RegisterEventListeners()
		{
			Messenger.AddMessageListener(OnMoved, "TOUCH_MOVING", UniqueId);

			Messenger.AddMessageListener(OnSelectedUp, "SELECT_OBJECT_UP");
			Messenger.AddMessageListener(OnSelected, "SELECT_OBJECT", UniqueId);

			Messenger.AddMessageListener(OnUnLinkSnappedMarkers, "UnLinkSnappedMarkers", UniqueId);

			if(AffectedNodeParent != null)
			{
				Messenger.AddMessageListener(OnInitNewNode, "ME_FACTORY_CREATED_NODE");

				Messenger.AddMessageListener(OnLinkSnappedMarkers, "LinkSnappedMarkers", AffectedNodeParent.UniqueId);
				Messenger.AddMessageListener(OnSnapDegree, "SnapDegree", UniqueId);
			}

			Messenger.AddMessageListener(OnDoubleTap, "DoubleTap");

			Messenger.AddMessageListener(On3DModeSet, "3DModeSet");
		}

		private void On3DModeSet(string eventFilter, object[] p)
		{
			bool show = Messenger.ParseParam<bool>(p, 0);
			ShowVerticalMoveArrows(show);
		}

		private void OnUnLinkSnappedMarkers(string eventFilter, object[] p)
		{
			UnLinkSnappedMarkers();
		}
		/// <summary>
		/// Follows the node's mode. The setter discards the value.
		/// </summary>
		public override SnapMode SnappingMode { get { return AffectedNodeParent.SnappingMode; } protected set { } }
		public bool IsVisible { get; protected set; }
		/// <summary>
		/// True while at least one marker rests on this one.
		/// </summary>
		public bool IsLinked { get { return LinkedMarkers.Count > 0; } }

		public bool IsInverse { get; protected set; }

		//<summary>
		//Initialise the object.
		//</summary>
		//<param name="factory">
		//Factory that creates the object.
		//</param>
		//<param name="uniqueID">
		//Unique ID of object.
		//</param>
		//<param name="templateName">
		//Name of template.
		//</param>
		//<param name="newNode">
		//Flag denoting whether node is new.
		//</param>
		public override void Init(BaseFactory factory, string uniqueID = "", string templateName = "", bool newNode = false)
		{
			ControllerType = "MorphMarker";
			CollisionFX.Snapable = false;
			name = uniqueID;
			SetSyncID(uniqueID);
			Factory = factory;
			FactoryType = Factory?.FactoryIdentifier;
			NetCommActive = false;
			// The marker must sit under a NodeSync. Its transform becomes the node this marker
			// resizes, and the controller, collision component and forward axis are taken from it.
			NodeSync attachedNodeSync = GetComponentInParent<NodeSync>();
			AffectedTransform = attachedNodeSync.transform;
			AffectedNodeParent = attachedNodeSync.GetComponentInParent<BaseNodeController>();
			AffectedTransformForward = AffectedTransform.forward;
			AffectedCollisionComponent = attachedNodeSync.GetComponentInChildren<CollisionEffects>();
			MarkerCollider = GetComponent<SphereCollider>();
			MarkerSpriteRenderer = GetComponent<SpriteRenderer>();
			MarkerRenderer = MarkerSpriteRenderer;
			//** find components
			MoveArrow = transform.Find("MovementArrow");
			MoveArrowCollider = MoveArrow != null ? MoveArrow.GetComponentInChildren<CapsuleCollider>() : null;

			// Each lookup depends on the one before: the extend plane lives under the move arrow,
			// and its box collider under the plane. A missing piece leaves every later reference
			// in the chain null.
			if(MoveArrow != null)
			{
				ExtendPlane = MoveArrow.Find("ExtendCollider");
			}	
			if(ExtendPlane != null)
			{
				ExtendCollider = ExtendPlane.GetComponentInChildren<BoxCollider>();
			}
			if(ExtendCollider != null)
			{
				OrgExtendColliderSize = ExtendCollider.size;
				// Only the x and z of ExtendSize replace the collider's size during a drag. The
				// thickness stays as authored.
				ExtendSize.y = OrgExtendColliderSize.y;
			}
			MoveVerticalArrow = transform.Find("VerticalMovementArrow");
			if(MoveVerticalArrow != null)
			{
				MoveVerticalArrowCollider = MoveVerticalArrow.GetComponentInChildren<CapsuleCollider>();
			}
			if(MarkerSpriteRenderer != null)
			{
				OrgMarkerColor = MarkerSpriteRenderer.color;
			}
			//setup inverse marker references
			if(transform == AffectedNodeParent.RightMarker)
			{
				// The right marker is the primary end and the left one is the inverse. Edge,
				// IsInverse and the inverse reference decide which edge the marker is placed on
				// and which way UpdateAffectedTransform points the node's axis. The inverse
				// collider lookup below relies on this assignment.
				Edge = CollisionEffects.EdgeType.Right;
				IsInverse = false;
				InverseMarkerTransform = AffectedNodeParent.LeftMarker;
			}
			else if(transform == AffectedNodeParent.LeftMarker)
			{
				Edge = CollisionEffects.EdgeType.Left;
				IsInverse = true;
				InverseMarkerTransform = AffectedNodeParent.RightMarker;
			}
			if(MoveArrow != null)
			{
				MoveArrowRenderer = MoveArrow.GetComponentInChildren<Renderer>();
			}

			if(MoveVerticalArrow != null)
			{
				MoveVerticalArrowRenderer = MoveVerticalArrow.GetComponentInChildren<Renderer>();
			}
			// Runs after IsInverse is settled, because the edge chosen depends on it.
			SetPositionFromAffectedTransform();
			//*** setup refrences
			InverseMarkerCollider = InverseMarkerTransform.GetComponent<SphereCollider>();
			InitialTransformY = AffectedTransform.position.y;
			CollisionFX.CollisionRadius = MinimumMarkerDelta;
			CollisionFX.SnapDistance = MinimumMarkerDelta;
			// Placing the marker next to the node instead of under it keeps later scaling and
			// re-centring of the node from carrying the marker along.
			transform.parent = AffectedTransform.parent;
			// Fixed local scale for the marker, independent of the node's size.
			Vector3 newScale = transform.localScale;
			newScale.x = 0.4572f;
			newScale.y = 0.4572f;
			newScale.z = 4.114806f;
			transform.localScale = newScale;

			// Captured before SetVisible runs, so that showing the marker can restore this radius.
			InitialColliderRadius = MarkerCollider.radius;
			RegisterEventListeners();

			// Falls back to a box collider on the node when CollisionFX has no self collider.
			if(CollisionFX.SelfCol == null)
			{
				CollisionFX.SelfCol = AffectedTransform.GetComponentInChildren<BoxCollider>();
			}
			// The marker starts shown only if the node is already selected.
			SetVisible(AffectedNodeParent.IsSelected);
		}
		//<summary>
		//Callback for when a new node is being created.
		//</summary>
		//<param name="messageName">
		//Name of the event message.
		//</param>
		//<param name="p">
		//Parameters for event message.
		//</param>
		public override void OnInitNewNode(string messageName, params object[] p)
		{
			// Parameter 0 is the created object and parameter 1 the visibility. Messages about
			// other nodes are ignored.
			var gameObject = Messenger.ParseParam<GameObject>(p, 0);
			if(AffectedTransform.gameObject == gameObject)
			{
				var show = Messenger.ParseParam<bool>(p, 1);
				SetVisible(show);
			}
		}
		//<summary>
		//Set visibility of morph marker.
		//</summary>
		//<param name="visible">
		//Flag denoting whether to set visible.
		//</param>
		public virtual void SetVisible(bool visible = true)
		{
			// Guards against calls on a destroyed Unity object, whose == null comparison is true.
			if(this != null)
			{
				// A locked node keeps its markers hidden: a request to show does nothing, while
				// hiding still goes through.
				if(visible && AffectedNodeParent.Locked)
				{
				}
				else
				{
					IsVisible = visible;
					if(IsVisible)
					{
						Enable();
						MarkerCollider.radius = InitialColliderRadius;
					}
					else
					{
						// Hidden markers keep their collider enabled but shrink it to 0.125
						// instead of switching it off.
						MarkerCollider.radius = 0.125f;
					}
					if(MarkerRenderer != null)
					{
						MarkerRenderer.enabled  = visible;
					}
					ShowMoveArrows(visible);
				}
			}
		}
		//<summary>
		//Show marker control arrows.
		//</summary>
		//<param name="show">
		//Flag denoting whether to show arrows
		//</param>
		public void ShowMoveArrows(bool show = true)
		{
			// The vertical arrow is requested only for unsnapped markers.
			ShowVerticalMoveArrows(!IsSnapped && show);
			ShowExtendMoveArrows(show);
		}
		/// <summary>
		/// Switches the vertical arrow's renderer and collider off whatever show is passed.
		/// </summary>
		public virtual void ShowVerticalMoveArrows(bool show = true)
		{
			if(MoveVerticalArrowRenderer != null)
			{
				MoveVerticalArrowRenderer.enabled = false;
			}

			if(MoveVerticalArrowCollider != null)
			{
				MoveVerticalArrowCollider.enabled = false;
			}
		}
		public virtual void ShowExtendMoveArrows(bool show = true)
		{
			if(MoveArrowRenderer != null)
			{
				MoveArrowRenderer.enabled = show;
			}
			if(MoveArrowCollider != null)
			{
				MoveArrowCollider.enabled = show;
			}

			if(ExtendCollider != null)
			{
				ExtendCollider.enabled = show;
			}
		}
		//<summary>
		//Disable control mechanism.
		//</summary>
		public void Disable()
		{
			// Goes through SetVisible(false), so the collider stays enabled at its reduced radius.
			if(this != null && MarkerCollider != null)
			{
				SetVisible(false);
			}
		}
		//<summary>
		//Enable control mechanism.
		//</summary>
		public void Enable()
		{
			// Only re-enables the sphere collider. Renderers and arrows are left to SetVisible.
			if(this != null && MarkerCollider != null)
			{
				MarkerCollider.enabled = true;
			}
		}
		/// <summary>
		/// LockMovement may clamp the target first. The marker then moves and snaps, and every
		/// linked marker is moved onto this marker's final position through Move, which also
		/// resizes that marker's own node. A zero delta after clamping leaves everything untouched.
		/// </summary>
		public override void AttemptMove(Vector3 newPos, Vector2? rawDelta = null, Vector3? ClampDirectionVector = null, Vector2? XYPos = null, Transform trackingObject = null)
		{
			newPos = LockMovement(newPos, rawDelta, ClampDirectionVector, XYPos, trackingObject);
			Vector3 moveDelta = newPos - transform.position;
			if(moveDelta != Vector3.zero)
			{
				MoveAndCheckSnap(moveDelta, ClampDirectionVector);
				foreach(BaseMorphMarkerNodeController m in LinkedMarkers.Values)
				{
					if(m != null)
					{
						m.Move(transform.position - m.transform.position);
					}
				}
			}
		}
		/// <summary>
		/// Unlike GroupMove, this rescales the node after moving.
		/// </summary>
		public override void Move(Vector3 delta, bool checkCollisions = false)
		{
			transform.position += delta;
			UpdateAffectedTransform();
		}
		//<summary>
		//Move the morph marker as group request.
		//</summary>
		//<param name="delta">
		//Distance to move.
		//</param>
		public override void GroupMove(Vector3 delta)
		{
			// Does not call UpdateAffectedTransform, so the node is not resized.
			transform.position+=delta;
		}
		/// <summary>
		/// Keeps this marker in place while the node turns. The node is rotated and the shift this
		/// marker took is passed to the node's Move. If the gap to the inverse marker then shrank,
		/// the inverse marker is pushed back out to the old distance along the flattened direction
		/// between them.
		/// </summary>
		public override void Rotate(Quaternion rot, bool update = true)
		{
			float dist = Vector3.Distance(transform.position, InverseMarkerTransform.position);
			Vector3 oldPos = transform.position;
			AffectedNodeParent.Rotate(rot);
			Vector3 deltaS = oldPos-transform.position;
			AffectedNodeParent.Move(AffectedNodeParent.transform.position+deltaS);
			if(Vector3.Distance(transform.position, InverseMarkerTransform.position) < dist)
            {
				Vector3 d = InverseMarkerTransform.position - transform.position;
				d.y = 0;
				d.Normalize();
				Vector3 newPos = transform.position + d * dist;
				InverseMarkerNode.Move(newPos - InverseMarkerTransform.position);
            }
		}
		//<summary>
		//Move the associated marker pair.
		//</summary>
		//<param name="delta">
		//Distance to move.
		//</param>
		public void MoveMarkerPairs(Vector3 delta)
		{
			// Moving both ends by the same delta shifts the node without changing its length.
			transform.position += delta;
			InverseMarkerTransform.position += delta;
			UpdateAffectedTransform();
		}
		//<summary>
		//Perform movement if object is not snapped to another object.
		//</summary>
		//<param name="delta">
		//Distance to move.
		//</param>
		//<param name="clampDirectionVector">
		//Optional vector along which the object should be moved.
		//</param>
		public virtual Vector3 MoveAndCheckSnap(Vector3 delta, Vector3? clampDirectionVector = null, bool syncPairedMarkers = false)
		{
			// Links from an earlier drag are dropped when this move is not part of a running drag.
			Vector3 oldPosition = transform.position;
			if(!IsMoving)
			{
				UnLinkSnappedMarkers();
			}
			transform.position += delta;
			// oldPosition is taken after the delta is applied, so the returned vector and the
			// paired-marker shift hold only the correction CheckMarkerSnap made. Example: a delta
			// of (0.1, 0, 0) followed by a snap that pulls another 0.02 along x returns (0.02, 0,
			// 0), and with syncPairedMarkers the inverse marker moves 0.02 as well.
			oldPosition = transform.position;
			CheckMarkerSnap(clampDirectionVector);
			Vector3 diff = transform.position - oldPosition;
			if(syncPairedMarkers && diff != Vector3.zero)
			{
				InverseMarkerTransform.position += diff;
			}
			UpdateAffectedTransform();

			return transform.position - oldPosition;
		}
		/// <summary>
		/// Skipped during a drag, so the edge recalculation does not undo the touch-driven
		/// position.
		/// </summary>
		public void UpdatePosition()
		{
			if(!IsMoving)
			{
				SetPositionFromAffectedTransform();
			}
		}
		/// <summary>
		/// Picks the node's edge point for the controlled dimension. The inverse marker takes the
		/// left, bottom or front edge, and the other marker the right, top or back. The point is
		/// then lifted 0.01, so a width marker with IsInverse false lands at
		/// PositionAtRightEdgeBottom plus 0.01 in y.
		/// </summary>
		protected virtual void SetPositionFromAffectedTransform()
		{
			Vector3 dir = AffectedTransform.position;
			if(ControlledDimension == Dimension.width)
			{
				dir = IsInverse ? AffectedNodeParent.PositionAtLeftEdgeBottom : AffectedNodeParent.PositionAtRightEdgeBottom;
			}
			if(ControlledDimension == Dimension.height)
			{
				dir = IsInverse ? AffectedNodeParent.PositionAtBottomEdge : AffectedNodeParent.PositionAtTopEdge;
			}
			if(ControlledDimension == Dimension.depth)
			{
				dir = IsInverse ? AffectedNodeParent.PositionAtFrontEdge : AffectedNodeParent.PositionAtBackEdge;
			}
			dir.y+=0.01f;

			transform.position = dir;
			AlignArrowMarkers();			
		}
		/// <summary>
		/// Both arrows hover 0.1 above the node's top edge, over the marker. The horizontal arrow's
		/// right axis comes from the flattened vector from node centre to marker, negated for every
		/// edge but Right, so on a left/right pair both arrows point from the left marker toward
		/// the right one.
		/// </summary>
		public virtual void AlignArrowMarkers()
		{
			if(MoveArrow != null)
			{
				Vector3 a = transform.position;
				Vector3 b = transform.position - AffectedTransform.position;
				b.y = 0;
				a.y=AffectedNodeParent.PositionAtTopEdge.y + 0.1f;
				MoveArrow.position = a;
				MoveArrow.right = Edge == CollisionEffects.EdgeType.Right ? b.normalized : -b.normalized;
			}
			if(MoveVerticalArrow != null)
			{
				Vector3 a = transform.position;
				a.y = AffectedNodeParent.PositionAtTopEdge.y + 0.1f;
				MoveVerticalArrow.position = a;
				MoveVerticalArrow.right = Vector3.up;
			}
		}

		//<summary>
		//Update the links between snappable nodes of current node.
		//</summary>
		//<param name="clearLinks">
		//Flag denoting whether to clear existing links.
		//</param>
		//<param name="sendToNetwork">
		//Flag denoting whether to send the update to network.
		//</param>
		public virtual void SyncMarkers(bool clearLinks = false, bool sendToNetwork = true)
		{
			// Each linked marker is then re-linked and re-synced from a copied array. Relinking
			// with clearLinks unlinks through RemoveLinkedMarker on this marker, which would
			// change LinkedMarkers while it is being enumerated.
			LinkSnappedMarkers(clearLinks, sendToNetwork);
			AffectedNodeParent.UpdateSyncData();
			BaseMorphMarkerNodeController[] linked = new BaseMorphMarkerNodeController[LinkedMarkers.Count];
			LinkedMarkers.Values.CopyTo(linked, 0);
			foreach(BaseMorphMarkerNodeController t in linked)
			{
				if(t != null)
				{
					t.ResetConnections(true);
					t.LinkSnappedMarkers(clearLinks, sendToNetwork);
					t.AffectedNodeParent.UpdateSyncData();
				}
			}
		}

		/// <summary>
		/// Refreshes the node's height before pushing sync data. SnapToDegree calls this on the
		/// inverse marker after moving it.
		/// </summary>
		public virtual void Sync()
		{
			AffectedNodeParent.UpdateObjectHeight();
			AffectedNodeParent.UpdateSyncData();
		}
		//<summary>
		//Callback for when touch directed to object area removed.
		//</summary>
		//<param name="eventFilter">
		//Event filter describing event.
		//</param>
		//<param name="p">
		//Parameters for event callback.
		//</param>
		protected override void OnSelectedUp(string eventFilter, params object[] p)
		{
			var eventCode = "";
			// Handled only in Select mode. The release counts when it targets this marker, its
			// node, or the currently selected node.
			if(SelectMode == SelectionMode.Select)
			{
				eventCode = Messenger.ParseEventType(eventFilter);
				Vector3 worldPosition = Messenger.ParseParam<Vector3>(p, 1);
				var selObjUId = SelectedNode != null ? SelectedNode.UniqueId : "";
				if(eventCode == AffectedNodeParent.UniqueId || eventCode == UniqueId || selObjUId == AffectedNodeParent.UniqueId)
				{
					// End of a marker drag: the extend box shrinks back and the arrow collider
					// returns. Unless the ends are now too close, the linked markers and this one
					// are re-linked from scratch. ResetConnections then deletes the node if the
					// ends are too close or DeleteMode is set, and otherwise resets the node's
					// connections.
					if(IsMoving)
					{
						if(ExtendCollider != null)
						{
							MoveArrowCollider.enabled = true;
							ExtendCollider.size = OrgExtendColliderSize;
						}

						MarkerCollider.radius = InitialColliderRadius;
						if(!CheckUnderMinimumMarkerDelta())
						{
							BaseMorphMarkerNodeController[] markers = new BaseMorphMarkerNodeController[LinkedMarkers.Count];
							LinkedMarkers.Values.CopyTo(markers, 0);
							foreach(BaseMorphMarkerNodeController r in markers)
							{
								if(r != null)
								{
									r.ResetConnections(true);
									r.LinkSnappedMarkers(true);	
								}
							}
							LinkSnappedMarkers(true);
							AffectedNodeParent.UpdateHeightValues();
						}
						ResetConnections(true);

        				SetVisible(AffectedNodeParent.IsSelected);
						UpdateSyncData();
					}
					else
					{
						// With no marker drag, the links are rebuilt and broadcast if the node
						// itself was being dragged. A plain tap on this marker of a selected node
						// opens the wall UI at the release point.
						if((eventCode == AffectedNodeParent.UniqueId || selObjUId == AffectedNodeParent.UniqueId) && AffectedNodeParent.IsMoving)
						{
							LinkSnappedMarkers(true, true);
						}
						else if(AffectedNodeParent.IsSelected && eventCode == UniqueId)
						{
							Messenger.SendMessage("ME_OBJECT_WALL_UI_ACTIVATE", "POLE", UniqueId, 1, gameObject, worldPosition);
						}
					}
					
				}
				// Cleared for every release in Select mode, including releases aimed at other
				// objects.
				IsMoving = false;
			}
			
		}
		//<summary>
		//Callback for when object moveed.
		//</summary>
		//<param name="eventFilter">
		//Event filter describing event.
		//</param>
		//<param name="p">
		//Parameters for event callback.
		//</param>
		public override void OnMoved(string eventFilter, params object[] p)
		{
			// Hidden markers ignore drags. Parameters: 0 world position, 1 touched object, 2
			// screen delta, 4 raw delta.
			if(IsVisible)
			{
				Vector3 worldPosition = Messenger.ParseParam<Vector3>(p, 0);
				Vector2 deltaMove = Messenger.ParseParam<Vector2>(p, 2);
				GameObject touchPartObject = Messenger.ParseParam<GameObject>(p, 1);
				Vector2 rawDelta = Messenger.ParseParam<Vector2>(p, 4);

				Transform trackObj = touchPartObject.transform;
				Vector3? movPl = null;
				
				// A drag by the arrow or its extend plane tracks the touch on the extend box
				// instead. The box is enlarged to ExtendSize and turned from the camera direction
				// with an extra -90 degrees about its local x axis, and the arrow collider stays
				// off until OnSelectedUp. The move is clamped to the node's right axis for left
				// and right edges, or its up axis for top and bottom.
				if((ExtendPlane != null && touchPartObject.transform == ExtendPlane) || 
				   (MoveArrow != null && touchPartObject.transform == MoveArrow))
				{
					if(ExtendCollider != null)
					{
						trackObj = ExtendCollider.transform;
						MoveArrowCollider.enabled = false;
						ExtendCollider.size = ExtendSize;

						ExtendCollider.transform.LookAt(Camera.main.transform.position, Vector3.up);
						ExtendCollider.transform.rotation = ExtendCollider.transform.rotation * Quaternion.Euler(-90, 0, 0f);
					}

					if(Edge == CollisionEffects.EdgeType.Right || Edge == CollisionEffects.EdgeType.Left)
					{
						movPl = AffectedTransform.right;
					}
					else if(Edge == CollisionEffects.EdgeType.Top || Edge == CollisionEffects.EdgeType.Bottom)
					{
						movPl = AffectedTransform.up;
					}
				}
				else
				{
					// A drag on the marker itself keeps the marker at its current height.
					worldPosition.y = transform.position.y;
				}
				
				IsSelected = true;
				IsMoving = true;

				AttemptMove(worldPosition, deltaMove, movPl, rawDelta, trackObj);
			}
		}
		//<summary>
		//Callback for when link snapped markers event received.
		//</summary>
		//<param name="eventFilter">
		//Event filter describing event.
		//</param>
		//<param name="p">
		//Parameters for event callback.
		//</param>
		protected void OnLinkSnappedMarkers(string eventFilter, params object[] p)
		{
            // Ignores messages this client sent. Re-linking with sendToNetwork false keeps the
            // received update from being broadcast again.
            if (!BasicContext.IsMessageSenderMe(Messenger.ParseEventSender(eventFilter)))
            {
                bool clearLinks = Messenger.ParseParam<bool>(p, 0);
                LinkSnappedMarkers(clearLinks, false);
            }
		}
		//<summary>
		//Callback for on snap degree event received.
		//</summary>
		//<param name="eventFilter">
		//Event filter describing event.
		//</param>
		//<param name="p">
		//Parameters for event callback.
		//</param>
		private void OnSnapDegree(string eventFilter, object[] p)
		{
			// Anchors on the node of the first linked marker only. With no links, it falls back to
			// the snapped parent and keeps the current side.
			int degrees = Messenger.ParseParam<int>(p, 0);
			Vector3 touchPosition = Messenger.ParseParam<Vector3>(p, 1);
			if(LinkedMarkers.Count > 0)
			{
				foreach(BaseMorphMarkerNodeController m in LinkedMarkers.Values)
				{
					SnapToDegree(AffectedNodeParent, m.AffectedNodeParent, degrees, touchPosition);
					break;
				}
			}
			else if(SnappedParent != null)
			{
				SnapToDegree(AffectedNodeParent, SnappedParent, degrees, touchPosition, true);
			}
		}
		//<summary>
		//Callback for when current node is double tapped on.
		//</summary>
		//<param name="eventFilter">
		//Event filter describing event.
		//</param>
		//<param name="p">
		//Parameters for event callback.
		//</param>
		protected override void OnDoubleTap(string eventFilter, object[] p)
		{
			// Only the selected marker responds. Parameter 2 carries the touch ray.
			if(SelectedNode == this)
			{
				var KillerTouchId = Messenger.ParseParam<string>(p, 0);
				//only insert a wall if this id was NOT the killer.
				if(KillerTouchId != UniqueId)
				{
					Ray doubleTapTouchRay = Messenger.ParseParam<Ray>(p, 2);
					DoDoubleTap(doubleTapTouchRay);
				}
			}
		}
		//<summary>
		//Copy the affected node to where the double tap ray hits.
		//</summary>
		//<param name="doubleTapTouchRay">
		//Ray of the double tap touch.
		//</param>
		protected override void DoDoubleTap(Ray doubleTapTouchRay)
		{
			// The hit is sought at the marker's height. With no hit nothing is copied; otherwise
			// the node is copied to the hit, with this marker's position passed along.
			Point3 worldPosition = SpacialFunctions.GetWorldPosition(doubleTapTouchRay, Bubbles_ME_Data.MEData.All3DHitMask, transform.position.y);
			if(worldPosition == null)
			{
				return;
			}
			
			AffectedNodeParent.QuickCopy(worldPosition, false, transform.position);
		}
		/// <summary>
		/// Each marker of chainStart lying at this marker's position, by Unity's approximate
		/// Vector3 equality, makes its inverse the selected node, and the last match wins.
		/// chainStart's markers are then updated whether or not any matched.
		/// </summary>
		public void SetChainAnchor(BaseNodeController chainStart)
		{
			if(chainStart != null)
			{
				foreach(BaseMorphMarkerNodeController m in chainStart.MorphMarkers)
				{
					if(m.transform.position == transform.position)
					{
						SelectedNode = m.InverseMarkerNode;
					}
				}
				chainStart.UpdateMarkers(false, true);
			}
		}

		//<summary>
		//Snap current node to degrees if anchor node present.
		//</summary>
		//<param name="moveNode">
		//Node to move.
		//</param>
		//<param name="anchorNode">
		//Parent/anchor node.
		//</param>
		//<param name="degrees">
		//Degree offset from anchor node forward.
		//</param>
		private void SnapToDegreeOnSide(BaseNodeController moveNode, BaseNodeController anchorNode, int degrees)
		{
			// Only 90 is handled: the node's right axis is laid along the anchor's forward axis.
			// The sign depends on whether the node lies more than 90 degrees from that forward
			// axis, and on IsInverse. Other degree values change nothing.
			Vector3 dirToMover = moveNode.transform.position - transform.position;
			float checkDeg = TrigUtilities.AngleBetween(anchorNode.transform.forward, dirToMover, Vector3.one);

			if(degrees == 90)
			{
				if(checkDeg > 90)
				{
					if(IsInverse)
					{
						moveNode.transform.right = -anchorNode.transform.forward;
					}
					else
					{
						moveNode.transform.right = anchorNode.transform.forward;
					}
				}
				else
				{
					if(IsInverse)
					{
						moveNode.transform.right = anchorNode.transform.forward;
					}
					else
					{
						moveNode.transform.right = -anchorNode.transform.forward;
					}
				}
			}
		}

		/// <summary>
		/// Holds this marker still and moves the inverse marker so the node keeps its current
		/// length at the requested angle to the anchor, then syncs the inverse marker.
		/// </summary>
		private void SnapToDegree(BaseNodeController moveNode, BaseNodeController anchorNode, int degrees, Vector3 touchPosition, bool keepSide = false)
		{
			float dist = Vector3.Distance(transform.position, InverseMarkerTransform.position);
			Vector3 newPos = InverseMarkerTransform.position;

			Vector3 dirToHostWall = transform.position - anchorNode.transform.position;
			Vector3 dirToMover = moveNode.transform.position - transform.position;
			Vector3 dirToTouch = touchPosition - transform.position;

			// wallRight is perpendicular to the anchor's right and up axes. When both nodes are
			// snapped to the same parent, it is built from that parent's forward axis instead and
			// heights are kept; otherwise every vector is flattened.
			Vector3 wallRight = Vector3.Cross(anchorNode.transform.right, anchorNode.transform.up);

			if(anchorNode.IsSnapped && moveNode.IsSnapped && anchorNode.SnappedParent == moveNode.SnappedParent)
            {
				wallRight = Vector3.Cross(anchorNode.transform.right, anchorNode.SnappedParent.transform.forward);
            }
			else
            {
				dirToHostWall.y = 0;
				dirToMover.y = 0;
				dirToTouch.y = 0;
				wallRight.y = 0;
			}

			Vector3 anchorDir = dirToHostWall;
			float degreeTouch = TrigUtilities.AngleBetween(anchorDir, dirToTouch, Vector3.one);
			float degreesMover = TrigUtilities.AngleBetween(anchorDir, dirToMover, Vector3.one);
			float degreesRight = TrigUtilities.AngleBetween(anchorDir, wallRight, Vector3.one);

			// keepSide replaces the touch angle with the node's own angle, or one degree less when
			// the node lies more than 90 degrees from the anchor's forward axis. The 90 case below
			// then picks a side from the node's current placement instead of from the touch.
			if(keepSide)
			{
				float chk = TrigUtilities.AngleBetween(anchorNode.transform.forward, dirToMover, Vector3.one);
				if(chk > 90)
                {
					degreeTouch = degreesMover - 1;
				}
				else
                {
					degreeTouch = degreesMover;
				}
			}

			switch(degrees)
			{
				// For 90 the node is laid along +wallRight or -wallRight. The side flips with
				// whether the touch angle is below the node angle, and again with whether
				// wallRight lies within 91 degrees of the direction from the anchor.
				case 90 :
				if(degreeTouch < degreesMover)
				{
					if(degreesRight <= 91)
					{
						newPos = transform.position + (wallRight * (dist));
					}
					else
					{
						newPos = transform.position + (-wallRight * (dist));
					}
				}
				else
				{
					if(degreesRight > 91)
					{
						newPos = transform.position + (wallRight * (dist));
					}
					else
					{
						newPos = transform.position + (-wallRight * (dist));
					}
				}

				break;
				// 180 continues straight away from the anchor. Example: anchor at (0,0,0), this
				// marker at (2,0,0) and a length of 3 send the inverse marker to (5,0,0). Other
				// degree values leave newPos at the inverse marker's current position.
				case 180 :
				newPos = transform.position + (dirToHostWall.normalized * (dist));
				break;
			}
			InverseMarkerNode.AttemptMove(newPos);
			InverseMarkerNode.Sync();
		}
		/// <summary>
		/// Accepts every marker in this class. Both linking and snapping consult it, so an override
		/// can refuse either.
		/// </summary>
		public virtual bool CanLinkMarker(BaseMorphMarkerNodeController m)
		{
			return true;
        }
		public Dictionary<Collider, BaseMorphMarkerNodeController> GetLinkedMarkers()
		{
			return LinkedMarkers;
		}
		/// <summary>
		/// Called by the other side of a new link. An entry for the same collider is overwritten,
		/// and SetVisible reapplies the current visibility.
		/// </summary>
		public virtual void AddLinkedMarker(BaseMorphMarkerNodeController informingNode, Collider nodeCollider)
		{
			if(informingNode != null && nodeCollider != null)
			{
				LinkedMarkers[nodeCollider] = informingNode;

				SetVisible(IsVisible);
			}
		}
		public void RemoveLinkedMarker(Collider nodeCollider)
		{
			if(nodeCollider != null)
			{
				LinkedMarkers.Remove(nodeCollider);
			}
		}
		/// <summary>
		/// The marker is first put back on its edge. It is then linked to every other marker,
		/// excluding its own and its inverse, that lies closer than MinimumMarkerDelta. It jumps
		/// onto each such marker and registers itself there, so the link is mutual. The loop stops
		/// at the first null entry.
		/// </summary>
		public virtual void LinkSnappedMarkers(bool clearLinks = false, bool sendToNetwork = true)
		{
			if(sendToNetwork)
				Messenger.SendNetworkMessage("LinkSnappedMarkers", AffectedNodeParent.UniqueId, clearLinks, this);
			if(clearLinks)
			{
				UnLinkSnappedMarkers();
			}
			SetPositionFromAffectedTransform();
			var col = GetDetectedCollisions(CollisionFX.CollisionRadius);
			foreach(Collider n in col)
			{
				if(n == null)
				{
					break;
				}
				if(n != null && MarkerCollider != n && n != InverseMarkerCollider && n.TryGetComponent<BaseMorphMarkerNodeController>(out var m) && CanLinkMarker(m))
				{
					if(Vector3.Distance(m.transform.position, transform.position) < MinimumMarkerDelta)
					{
						transform.position = n.transform.position;
						if(n != null && m != null)
						{
							LinkedMarkers[n] = m;
							SetVisible(IsVisible);
						}
						m.AddLinkedMarker(this, MarkerCollider);
					}
				}
			}
			// Linking both ends of this node to the same neighbour node removes this node.
			if(CheckParentCollapse())
			{
				DeleteAffectedParent();
			}
			
		}
		/// <summary>
		/// Each partner drops its entry for this marker and has its collider enabled again before
		/// this side is cleared.
		/// </summary>
		public void UnLinkSnappedMarkers()
        {
			foreach(BaseMorphMarkerNodeController m in LinkedMarkers.Values)
			{
				m.RemoveLinkedMarker(MarkerCollider);
				m.Enable();
			}
			LinkedMarkers.Clear();
        }
		/// <summary>
		/// A node that is too short is deleted instead of reconnected.
		/// </summary>
		public override void ResetConnections(bool force = false)
		{
			if(CheckUnderMinimumMarkerDelta())
			{
				DeleteAffectedParent();
			}
			else
			{
				AffectedNodeParent.ResetConnections(force);
			}
		}

		/// <summary>
		/// Sent immediately rather than queued, with this controller attached.
		/// </summary>
		protected override void NotifyDeselected()
		{
			IsSelected = false;
            if (Messenger != null)
            {
                Messenger.SendMessageImmediate("ME_ASSET_NODE_DESELECTED", UniqueId, gameObject, false, this);
            }
		}


		/// <summary>
		/// True when a node linked at this end is also linked at the inverse end, so both ends of
		/// this node rest on the same other node. Example: this end is linked to a marker of node B
		/// and the inverse end to another marker of node B.
		/// </summary>
		private bool CheckParentCollapse()
        {
			List<BaseNodeController> markerHandles = new List<BaseNodeController>();
			foreach(var t in LinkedMarkers.Values)
			{
				if(t != null && t != this)
				{
					markerHandles.Add(t.AffectedNodeParent);
				}
			}
			if(markerHandles.Count > 0)
            {
				foreach(var t in InverseMarkerNode.LinkedMarkers.Values)
                {
					if(t != null)
					{
						if(markerHandles.Contains(t.AffectedNodeParent))
                        {
							return true;
                        }	
					}
                }
            }


			return false;
        }
		/// <summary>
		/// Measures the gap along the node's right axis only. Example: ends 0.02 apart along that
		/// axis fall under 0.0381 and count as too short, even if they are farther apart on other
		/// axes.
		/// </summary>
		private bool CheckUnderMinimumMarkerDelta()
		{
			var diff = TrigUtilities.DistanceAlongDirectionBetweenAB(AffectedTransform.right, InverseMarkerTransform.position, transform.position);
			var dist = Vector3.Distance(transform.position, InverseMarkerTransform.position);
			return (Mathf.Abs(diff) < MinimumMarkerDelta) || DeleteMode;
		}
		/// <summary>
		/// Puts the node halfway between the two markers, sets its scale on the controlled axis to
		/// their distance, and points that axis from the left marker toward the right one. Example:
		/// markers at (0,0,0) and (2,0,0) give a centre of (1,0,0) and a width scale of 2. Unless Y
		/// movement is allowed or the node is vertically aligned, the direction is flattened and
		/// the node keeps its height.
		/// </summary>
		public virtual void UpdateAffectedTransform(bool allowYMovement = false)
		{
			var affectedScale = AffectedTransform.localScale;
			Vector3 diff = InverseMarkerTransform.position - transform.position;
			Vector3 middlePos = (transform.position + InverseMarkerTransform.position) / 2;
			if(!allowYMovement && !AffectedNodeParent.VerticalAligned)
			{
				diff.y = 0;
				middlePos.y = AffectedTransform.position.y;
			}
			float scale = Vector3.Distance(transform.position, InverseMarkerTransform.position);
			AffectedTransform.position = middlePos;
			if(ControlledDimension == Dimension.width)
			{
				AffectedTransform.localScale = new Vector3(scale, affectedScale.y, affectedScale.z);
				AffectedTransform.right = IsInverse ? diff : -diff;
			}
			else if(ControlledDimension == Dimension.height)
			{
				AffectedTransform.localScale = new Vector3(affectedScale.x, scale, affectedScale.z);
				AffectedTransform.up = IsInverse ? diff : -diff;
			}
			else if(ControlledDimension == Dimension.depth)
			{
				AffectedTransform.localScale = new Vector3(affectedScale.x, affectedScale.y, scale);
				AffectedTransform.forward = IsInverse ? diff : -diff;
			}
			// Constraints and connected network operations follow the new shape, then both
			// markers' arrows are realigned.
			AffectedNodeParent.AlignConstraints();
			AffectedNodeParent.NetworkUpdateConnectedOperations(true);
			AlignArrowMarkers();
			
			InverseMarkerNode.AlignArrowMarkers();
		}
		/// <summary>
		/// Both ends drop their links before the delete request, so no partner marker keeps an
		/// entry pointing at this node's markers.
		/// </summary>
		protected virtual void DeleteAffectedParent()
		{
			UnLinkSnappedMarkers();
			InverseMarkerNode.UnLinkSnappedMarkers();
			Messenger.SendMessageImmediate("ConfirmDeleteNode", AffectedNodeParent.UniqueId, "MorphMarker");
		}
		/// <summary>
		/// Example: with MinimumMeters 0.3, the inverse marker at (0,0,0) and this marker at
		/// (0.1,0,0), this marker moves to (0.3,0,0).
		/// </summary>
		public virtual void CheckMinLength()
		{
			if(Vector3.Distance(transform.position, InverseMarkerTransform.position) < AffectedNodeParent.MinimumMeters)
			{
				Vector3 dir = InverseMarkerTransform.position - transform.position;
				// The marker is placed MinimumMeters from the inverse marker, on its own side.
				transform.position = InverseMarkerTransform.position - (dir.normalized * AffectedNodeParent.MinimumMeters);
			}
		}

		/// <summary>
		/// Runs only when snapping is on. DeleteMode is cleared on each call and set again only if
		/// the marker lands on its inverse. The loop stops at the first null collider and skips
		/// planes, move sprites, floors, this marker, the node's own collider and already linked
		/// markers.
		/// </summary>
		public virtual bool CheckMarkerSnap(Vector3? clampDirectionVector = null)
		{
			if(SnappingMode != SnapMode.None)
			{
				bool hitAnother = false;
				var col = GetDetectedCollisions(CollisionFX.CollisionRadius);
				DeleteMode = false;
				foreach(Collider n in col)
				{
					if(n == null)
					{
						break;
					}
					if(n.name.Contains("Plane") || n.name.Contains("Move Sprite") || n.name.Contains("Floor") || MarkerCollider == n || n == AffectedCollisionComponent.SelfCol || LinkedMarkers.ContainsKey(n))
					{
					}
					else
					{
						Vector3? setPos = null;
						bool isLinked = false;
						if(n.TryGetComponent<BaseNodeController>(out var b))
						{
							//*** link if abve another marker
							if(b is BaseMorphMarkerNodeController)
							{
								// Another marker is a target when linking is allowed, it is within
								// SnapDistance and, unless this marker is snapped, within
								// MinimumMarkerDelta in height. An unsnapped marker keeps its own
								// height, and a target at exactly this position is not used.
								BaseMorphMarkerNodeController m = b as BaseMorphMarkerNodeController;
								//** other collider is a marker node
								if(m != null && CanLinkMarker(m) && (IsSnapped || Mathf.Abs(n.transform.position.y - transform.position.y) < MinimumMarkerDelta) && Vector3.Distance(n.transform.position, transform.position) < SnapDistance)
								{
									Vector3 newSnapPos = n.transform.position;
									if(newSnapPos != transform.position)
									{
										if(!IsSnapped)
										{
											newSnapPos.y = transform.position.y;
										}
										setPos = newSnapPos;
										LinkedParent = m;
										isLinked = true;
									}
								}
							}
							else if(b.CollisionFX.IsSnapPoint)
							{
								// If a linked marker's name contains this snap-point node's name,
								// the whole check ends with false. Otherwise the marker goes to
								// the node's nearest point at its own height.
								Vector3 tipPos = transform.position;
								foreach(BaseMorphMarkerNodeController m in LinkedMarkers.Values)
								{
									if(m.name.Contains(b.name))
									{
										return false;
									}
								}
								Vector3 closestPoint = b.NearestPoint(tipPos, SnappingMode);
								closestPoint.y = transform.position.y;
								setPos = closestPoint;
							}
							if(setPos.HasValue)
							{
								transform.position = setPos.Value;

								// Landing on the inverse marker tints both red and sets
								// DeleteMode, so releasing deletes the node. Any other target
								// becomes the snap parent.
								if(n == InverseMarkerCollider)
                                {
									if(MarkerSpriteRenderer != null)
                                    {
										MarkerSpriteRenderer.color = Color.red;
										InverseMarkerNode.MarkerSpriteRenderer.color = Color.red;
									}
									DeleteMode = true;
								}
								else
								{
									SetSnapParent(b);
									hitAnother = true;
									LastValidSnapPoint = transform.position;
								}
								// A marker target ends the search, while a snap-point target can
								// still be overridden by later colliders.
								if(isLinked)
								{
									break;
								}

							}
							else
                            {
								// A controller collider that yields no target restores the colours
								// and clears DeleteMode and LinkedParent.
								if(MarkerSpriteRenderer != null)
								{
									MarkerSpriteRenderer.color = OrgMarkerColor;
									InverseMarkerNode.MarkerSpriteRenderer.color = OrgMarkerColor;
								}

								DeleteMode = false;
								LinkedParent = null;
							}
						}
					}
				}
				// Leaves the snap parent when nothing was hit on this pass.
				if(!hitAnother && SnappedParent != null)
				{
					SetSnapParent();
				}
			}
			return IsSnapped;


		}
		/// <summary>
		/// Read from the node; the setter discards the value.
		/// </summary>
		public override bool VerticalAligned
		{
			get
			{
				return AffectedNodeParent.VerticalAligned;
			}
			set
			{

			}
		}
						
		/// <summary>
		/// Forwards to the node and does nothing without one.
		/// </summary>
		public override void UpdateSyncData(bool pushToRemote = false)
		{
			if(AffectedNodeParent != null)
			{
				AffectedNodeParent.UpdateSyncData(pushToRemote);
			}
		}
		/// <summary>
		/// The marker's own x and z at the node's top height.
		/// </summary>
		public override Vector3 PositionAtTopEdge
		{
			get
			{
				return new Vector3(transform.position.x, AffectedNodeParent.PositionAtTopEdge.y, transform.position.z);
			}
		}

		/// <summary>
		/// Shared equality comparer instance for collections of markers.
		/// </summary>
		public static IEqualityComparer<BaseMorphMarkerNodeController> Comparer { get; } = new BaseNodeEqualityComparer();
	}
}
