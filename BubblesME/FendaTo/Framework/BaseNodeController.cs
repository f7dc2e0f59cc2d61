using Bubbles_ME;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DraraVel;
using DraraVel.Context;
using DraraVel.Eventing;
using DraraVel.Network;
using DraraVel.Utilities;
using Bubbles_ME_UI;
using Bubbles;
using RestIntegration;
using Newtonsoft.Json;

namespace FendaTo.Framework
{
    /// <summary>
    /// Base controller for every placed object; subclasses extend it via virtual members. A static
    /// registry, the selection list and the selected node are shared by all instances.
    /// </summary>
    public class BaseNodeController :
        NET_OBJ<BaseNodeController>

    {

        /// <summary>
        /// Picks how a drag is turned into a target in LockMovement. A clamp direction vector, when
        /// given, overrides the mode. Y and XY raycast onto the snap parent and clamp to it, but
        /// only while the node is snapped. XZ passes the target through unchanged. None makes
        /// OnMoved ignore drags entirely.
        /// </summary>
        public enum MoveMode
        {            
            XZ,
            Y,
            XY,
            ClampDirection,
            None
        }

        /// <summary>
        /// Defaults to "Asset", and subclasses set their own value. It is compared as a plain
        /// string by the mixed-selection checks, by the controller-type queries, and by the wall
        /// and door special cases in snapping, deletion and syncing.
        /// </summary>
        public string ControllerType { get; protected set; } = "Asset";

        protected const float SnappedParentHorizontalEdgeOffset = 0.0508f;
        protected const float SnappedParentVerticalEdgeOffset = 0.03f;
        /// <summary>
        /// Inset kept between a snapped child and its parent's ends. ClampToParent applies it only
        /// when the child has a casement and otherwise uses a tiny margin, while CheckSnappedBounds
        /// applies it in every case.
        /// </summary>
        protected const float CaseMentWidth = .039f;

        /// <summary>
        /// Records which of the snap parent's axes this node's forward matched when it snapped.
        /// SetSnapAlignment sets it, AlignSnap turns it back into a facing, and AlignHorizontal and
        /// ClampToLastCrossedParentEdge read it.
        /// </summary>
        public enum ForwardAlignment
        {
            Forward,
            Backward,
            Left,
            Right
        }

        /// <summary>
        /// Chooses the QuickCopy branch. Default copies this node at the tap point with its scale,
        /// Attach stretches a copy out from this node's edge, and Group copies the whole selection
        /// with its layout.
        /// </summary>
        public enum CopyType
        {
            Default,
            Attach,
            Group,
        }

        /// <summary>
        /// States asked about by IsNodeMenuStateValid. The create modes read this node's CopyMode
        /// and the static DoubleTapMode, and the select modes read the size of the shared
        /// selection.
        /// </summary>
        public enum NodeMenuState
        {
            SingleSelectMode,
            MultiSelectMode,
            DefaultCreateMode,
            AttachCreateMode,
            GroupCreateMode,
            ChainWallCreateMode,
            WindowCreateMode,
            DoorCreateMode
        }

        /// <summary>
        /// Single empties the shared selection before each select, so only one node stays selected.
        /// Multi lets SelectNode append to MultiSelectList.
        /// </summary>
        public enum NodeSelectionMode
        {
            Single,
            Multi
        }

        /// <summary>
        /// Single and Multi are aliases, so Single equals Paint and Multi equals Select, and a
        /// comparison with Single matches Paint. In Paint mode a tap toggles painting instead of
        /// changing the selection.
        /// </summary>
        public enum SelectionMode
        {
            Select,
            Paint,
            Single = Paint,
            Multi = Select
        }

        /// <summary>
        /// Center snaps children to the parent's centre line, Edge to the nearest face line, and
        /// None turns off snapping and stacking checks in CheckCollisions.
        /// </summary>
        public enum SnapMode
        {
            Center,
            Edge,
            None
        }

        /// <summary>
        /// Two nodes count as equal when their GameObject names match, so distinct objects sharing
        /// a name collapse into one under Distinct.
        /// </summary>
        protected sealed class BaseNodeEqualityComparer : IEqualityComparer<BaseNodeController>
        {
            private static string GetUniqueId(BaseNodeController node)
            {
                // Uses the GameObject name, not UniqueId; renaming an object changes its identity
                // here and its hash code.
                return node.name;
            }

            /// <summary>
            /// Both arguments are read through their name, so passing a null node throws a
            /// NullReferenceException instead of comparing.
            /// </summary>
            public bool Equals(BaseNodeController b1, BaseNodeController b2)
            {
                return string.Equals(GetUniqueId(b1), GetUniqueId(b2));
            }

            public int GetHashCode(BaseNodeController obj)
            {
                return GetUniqueId(obj).GetHashCode();
            }
        }

        /// <summary>
        /// Backs SortComparer. A new case-insensitive comparer is built on every comparison.
        /// </summary>
        protected sealed class BaseNodeComparer : IComparer<BaseNodeController>
        {
            public int Compare(BaseNodeController x, BaseNodeController y)
            {
                // Orders by name ignoring case, so "Wall" and "wall" compare as equal.
                return new System.Collections.CaseInsensitiveComparer().Compare(x.name, y.name);
            }
        }

        /// <summary>
        /// Shared comparer instances. EqualityComparer is the one GetAllCollisions passes to
        /// Distinct, so hits there are de-duplicated by GameObject name.
        /// </summary>
        public static IComparer<BaseNodeController> SortComparer { get; } = new BaseNodeComparer();
        public static IEqualityComparer<BaseNodeController> EqualityComparer { get; } = new BaseNodeEqualityComparer();

        private readonly UnityEngine.Color UserOutlineColor = UnityEngine.Color.white;

        #region Networking
        /// <summary>
        /// Set when UpdateSyncData runs as a local-only update and cleared after
        /// UpdateSyncDataIfDirty pushes. Save-all, deselection and editor shutdown use it to push
        /// only nodes that have changes waiting.
        /// </summary>
        protected bool IsNodeSyncDirty = false;
        #endregion
        #region Data Members

        /// <summary>
        /// Backing list for LayerIDs. GetLayersFromProperties rebuilds it in place, but AddToLayer
        /// and RemoveFromLayer replace it with whatever list the layer system returns.
        /// </summary>
        private List<string> _LayerIDs = new List<string>();

        /// <summary>
        /// Set in Init when the template name is empty or contains "Dynamic". InitLayers leaves
        /// such nodes off every layer.
        /// </summary>
        protected bool IsDynamicObject = false;

        /// <summary>
        /// Children snapped or stacked onto this node, keyed by their UniqueId. AlignConstraints
        /// moves them with this node, UpdateSyncData cascades to them, DeleteNode deletes them,
        /// highlighting spreads to them, and receivers collect their cutters from this dictionary.
        /// </summary>
        protected Dictionary<string, BaseNodeController> ConnectedObjects = new Dictionary<string, BaseNodeController>();

        /// <summary>
        /// Subtracted from this node's height when DoDoubleTap projects the tap ray, so the
        /// double-tap copy is placed on a plane that much lower.
        /// </summary>
        protected float OffsetYPosition = 0;
        /// <summary>
        /// Reset on each touch down in OnSelected.
        /// </summary>
        protected Vector3 OffsetTouchDelta = Vector3.zero;
        /// <summary>
        /// Screen-space gap between the touch point and the object's centre. OnSelected sets it on
        /// touch down and LockMovement subtracts it from later touch positions.
        /// </summary>
        protected Vector2 OffsetTouchXYDelta = Vector2.zero;

        /// <summary>
        /// Copy of the collision component's scale alignment taken during Init.
        /// </summary>
        private CollisionEffects.Alignment CachedAlignment;
        /// <summary>
        /// Template this node was built from. QuickCopy compares DoubleTapModel with it to choose
        /// between copying this node and spawning another model, and QuickGroupCopy builds copies
        /// from it.
        /// </summary>
        public string TemplateName;
        /// <summary>
        /// Identifier of the factory that built the node, copied in Init. When it is set, the node
        /// listens for that factory's node-created message.
        /// </summary>
        public string FactoryType;
        protected bool UpdateDeselect;
        protected float DistanceFromCenter;
        public ForwardAlignment SnappedForwardAlignment;
        /// <summary>
        /// World height recorded at the end of Init. CollisionCheckPoint reports this height
        /// instead of the node's current one.
        /// </summary>
        private float OriginalHeight;
        /// <summary>
        /// Material most recently applied by OnSetAlpha. It is compared with the normal material to
        /// decide whether a fade still has to be undone.
        /// </summary>
        private Material SetMaterial;
        public bool EditingAnnotation;
        /// <summary>
        /// Material that RemoveHighlight puts back. Painting replaces it with the paint material,
        /// and UnPaintAsset restores the collision component's normal material.
        /// </summary>
        private Material CurrentNormalMaterial;
        /// <summary>
        /// Starting colour of each renderer, recorded in Init at the same index as OrgMeshRenderer.
        /// RemoveHighlight uses these colours when it has no material to apply.
        /// </summary>
        private Color[] CurrentNormalColor;
        /// <summary>
        /// Material most recently applied by SetHighlight. PaintAsset reuses it when it is called
        /// without a material.
        /// </summary>
        private Material Highlight;
        public GameObject PropertiesUI;
        private Vector3 LastCollisionCheckPoint;
        /// <summary>
        /// Serialized so renderers can be assigned on the prefab. Init searches the children only
        /// when this list is empty, and the list is exposed as OrgMeshRenderer.
        /// </summary>
        [SerializeField]
        private MeshRenderer[] MeshRendererList;
        private Renderer[] AllActiveRenderers;
        /// <summary>
        /// Smallest size allowed on each axis. Init converts it into MinimumMeters, which DragScale
        /// enforces.
        /// </summary>
        protected float MinimumInches = 9f;
        /// <summary>
        /// True after ResetMeshObject. It tells the next boolean cut to start again from the
        /// original mesh instead of cutting the previous result.
        /// </summary>
        private bool ResetBooleanComposite = true;

        public DynamicAssetModel dynamicAssetModel { get; protected set; }

        /// <summary>
        /// Shared by every node, so SetSelectionMode switches all nodes between selecting and
        /// painting at once.
        /// </summary>
        protected static SelectionMode SelectMode { get; set; } = SelectionMode.Select;
        /// <summary>
        /// Colour used when a tap paints a node in Paint mode. Null makes PaintAsset(Color?) fall
        /// back to the node's current highlight material.
        /// </summary>
        private static Color? PaintModeColor = null;

        /// <summary>
        /// Calling without a colour clears the stored paint colour as well as changing the mode.
        /// </summary>
        public static void SetSelectionMode(SelectionMode mode, Color? paintColor = null)
        {
            SelectMode = mode;
            PaintModeColor = paintColor;
        }

        /// <summary>
        /// Static, so it applies to every node. SelectNode overrides it for the length of one call
        /// when forceMultiSelect is set.
        /// </summary>
        public static NodeSelectionMode NodeSelectMode { get; protected set; } = NodeSelectionMode.Single;

        public static void SetNodeSelectionMode(NodeSelectionMode mode, bool affectSelected = true)
        {
            NodeSelectMode = mode;

            // Switching to single mode drops a multi-selection only when more than one node is
            // selected; one selected node stays selected.
            if (mode == NodeSelectionMode.Single && affectSelected && MultiSelectList.Count > 1)
            {
                DeSelectAllNodes();
            }
        }

        /// <summary>
        /// Most states report false while more than one node is selected, so per-object menu
        /// options hide during a group selection. A locked node reports every state as invalid.
        /// </summary>
        public bool IsStateValid(CollisionEffects.CollisionState state)
        {
            // Any state that has no case below stays false.
            bool valid = false;
            switch (state)
            {
                case CollisionEffects.CollisionState.Scaleable:
                    valid = Scaleable && !(MultiSelectList.Count > 1);
                    break;
                case CollisionEffects.CollisionState.Snapable:
                    valid = Snapable && !(MultiSelectList.Count > 1);
                    break;
                case CollisionEffects.CollisionState.Snapped:
                    valid = IsSnapped && !(MultiSelectList.Count > 1);
                    break;
                case CollisionEffects.CollisionState.UnSnapped:
                    // Also requires the node not to be stacked, so a stacked node that is not
                    // snapped still reports UnSnapped as invalid.
                    valid = !IsSnapped && !IsStacked && !(MultiSelectList.Count > 1);
                    break;
                case CollisionEffects.CollisionState.Stackable:
                    valid = Stackable && !(MultiSelectList.Count > 1);
                    break;
                case CollisionEffects.CollisionState.Stacked:
                    valid = IsStacked && !(MultiSelectList.Count > 1);
                    break;
                case CollisionEffects.CollisionState.UnStacked:
                    valid = !IsStacked && !(MultiSelectList.Count > 1);
                    break;
                case CollisionEffects.CollisionState.HorizontalyLockable:
                    valid = HorizontalyLockable && !(MultiSelectList.Count > 1);
                    break;
                case CollisionEffects.CollisionState.VerticalyLockable:
                    valid = VerticalyLockable && !(MultiSelectList.Count > 1);
                    break;
                case CollisionEffects.CollisionState.ScaleWhileSnapped:
                    valid = SnapScalable && !(MultiSelectList.Count > 1);
                    break;
                case CollisionEffects.CollisionState.RotateWhileSnapped:
                    valid = SnapRotatable && !(MultiSelectList.Count > 1);
                    break;
                // Rotation is the one state that ignores the multi-select count, so a group can
                // still be rotated.
                case CollisionEffects.CollisionState.Rotateable:
                    valid = Rotatable;
                    break;
                case CollisionEffects.CollisionState.HorizontalAligned:
                    // HorizontalAligned is the plain negation of VerticalAligned, limited to a
                    // single selection.
                    valid = !VerticalAligned && !(MultiSelectList.Count > 1);
                    break;
                case CollisionEffects.CollisionState.VerticalAligned:
                    valid = VerticalAligned && !(MultiSelectList.Count > 1);
                    break;
                case CollisionEffects.CollisionState.SingleSelect:
                    // The only case without a per-node flag, but the Locked check at the end still
                    // applies, so a locked node reports it as invalid.
                    valid = MultiSelectList.Count <= 1;
                    break;
                case CollisionEffects.CollisionState.SnapModeCenter:
                    valid = SnappingMode == SnapMode.Center && !(MultiSelectList.Count > 1);
                    break;
                case CollisionEffects.CollisionState.SnapModeEdge:
                    valid = SnappingMode == SnapMode.Edge && !(MultiSelectList.Count > 1);
                    break;
            }
            // Locked overrides every case, including Rotateable and SingleSelect.
            return valid && !Locked;
        }

        /// <summary>
        /// Unlike IsStateValid, this ignores Locked, so menu modes stay available on locked nodes.
        /// </summary>
        public bool IsNodeMenuStateValid(NodeMenuState state)
        {
            bool valid = false;
            switch (state)
            {
                case NodeMenuState.SingleSelectMode:
                    valid = MultiSelectList.Count <= 1;
                    break;
                case NodeMenuState.MultiSelectMode:
                    valid = MultiSelectList.Count > 1;
                    break;
                case NodeMenuState.DefaultCreateMode:
                    // Because && binds tighter than ||, this reads Default OR (Group AND single
                    // selection); Default is valid whatever the selection count.
                    valid = CopyMode == CopyType.Default || CopyMode == CopyType.Group && !(MultiSelectList.Count > 1);
                    break;
                case NodeMenuState.AttachCreateMode:
                    valid = CopyMode == CopyType.Attach && !(MultiSelectList.Count > 1);
                    break;
                case NodeMenuState.GroupCreateMode:
                    valid = CopyMode == CopyType.Group && MultiSelectList.Count > 1;
                    break;
                case NodeMenuState.ChainWallCreateMode:
                    // These three cases read the static DoubleTapMode, so they give the same
                    // answer on every node.
                    valid = DoubleTapMode == UIManager.TapCreateMode.chainWall;
                    break;
                case NodeMenuState.WindowCreateMode:
                    valid = DoubleTapMode == UIManager.TapCreateMode.window;
                    break;
                case NodeMenuState.DoorCreateMode:
                    valid = DoubleTapMode == UIManager.TapCreateMode.door;
                    break;
            }
            // States without a case return false.
            return valid;
        }

        /// <summary>
        /// This node's offset from its snap or stack parent, expressed in the parent's local frame
        /// by UpdateSnapEdgePoint. SnapTo and StackOn hold the world target in it for a moment
        /// before converting it back to local.
        /// </summary>
        protected Vector3 SnapEdgePoint = Vector3.zero;
        /// <summary>
        /// Rotation relative to the stacked parent. RealignToParent multiplies it back onto the
        /// parent's rotation.
        /// </summary>
        protected Quaternion StackedRotationDelta = Quaternion.identity;
        /// <summary>
        /// World rotation recorded while snapped. RealignToParent restores it for vertically
        /// snapped nodes.
        /// </summary>
        protected Quaternion SnappedRotationDelta = Quaternion.identity;

        /// <summary>
        /// Fallback used when no "MovingMode" property is stored.
        /// </summary>
        protected MoveMode _MovingMode = MoveMode.XZ;

        /// <summary>
        /// Display name: the node model's capiName when set, otherwise the GameObject name.
        /// </summary>
        public string BaseName
        {
            get
            {
                if (Node == null)
                    return name;
                if (Node.capiName == null)
                    return name;
                return Node.capiName;
            }
            set
            {
                // Only a real change writes the name, pushes sync data and announces the rename.
                // With no node model the assignment is dropped.
                if (Node != null && Node.capiName != value)
                {
                    Node.capiName = value;
                    // The push and the rename message both go out only after the model's name has
                    // changed.
                    UpdateSyncData(true);
                    Messenger.SendMessage("NodeNameUpdated", UniqueId);
                }
            }
        }

        /// <summary>
        /// Layer ids are stored as one comma-joined string under "layers". An empty or missing
        /// value gives an empty list. The list is rebuilt in place, so references held to LayerIDs
        /// see the new contents.
        /// </summary>
        protected List<string> GetLayersFromProperties()
        {
            _LayerIDs.Clear();

            var laydIDs = GetObjectProperty<string>("layers");

            if (!string.IsNullOrEmpty(laydIDs))
            {
                // Split keeps empty entries, so "a,,b" gives three ids with an empty one in the
                // middle.
                var idArray = laydIDs.Split(',');

                foreach (var id in idArray)
                    _LayerIDs.Add(id);
            }

            return _LayerIDs;
        }

        /// <summary>
        /// Joins ids with commas, e.g. ["default","kitchen"] becomes "default,kitchen". An empty
        /// list writes nothing, so the stored value keeps its last non-empty contents.
        /// </summary>
        protected void SetLayersToProperties()
        {
            var ids = "";

            foreach (var id in _LayerIDs)
            {
                // Leading empty ids are dropped, because ids stays empty until a non-empty id
                // arrives; for example ["", "a"] gives "a".
                if (string.IsNullOrEmpty(ids))
                    ids = id;
                else
                    ids = ids + "," + id;
            }

            if (!string.IsNullOrEmpty(ids))
                SetObjectProperty<string>("layers", ids, true);
        }

        /// <summary>
        /// The first layer counts as the primary one; an empty list gives "".
        /// </summary>
        public string GetLayer()
        {
            if (_LayerIDs.Count == 0)
                return "";

            return _LayerIDs[0];
        }

        public List<string> LayerIDs { get => _LayerIDs; protected set => _LayerIDs = value; }

        /// <summary>
        /// Reads as true when no "Prop_Access" property is stored.
        /// </summary>
        public bool PropertiesAccessable
        {
            get { return GetObjectProperty<bool>("Prop_Access", true); }
            set { SetObjectProperty<bool>("Prop_Access", value); }
        }

        public Dictionary<string, BaseNodeController> ConnectedObjectsDictionary { get => ConnectedObjects; }

        /// <summary>
        /// Stored as an object property so it is saved with the node. OnAssetCreationComplete reads
        /// it to reconnect after a load, and SetSnapParent keeps it in step with SnappedParent.
        /// </summary>
        public virtual string SnappedParentID
        {
            get { return GetObjectProperty<string>("SnappedParentID"); }
            protected set
            {
                // Writes only on a real change, since each property write triggers a sync update
                // and a network message.
                if (SnappedParentID != value)
                    SetObjectProperty<string>("SnappedParentID", value);
            }
        }

        /// <summary>
        /// Behaviour id of the snap point on the parent. After a load it is turned back into a
        /// component through GetSnapPointByID.
        /// </summary>
        public virtual string SnappedProxyID
        {
            get { return GetObjectProperty<string>("SnappedProxyID"); }
            protected set
            {
                if (SnappedProxyID != value)
                    SetObjectProperty<string>("SnappedProxyID", value);
            }
        }

        /// <summary>
        /// Live reference; only SnappedParentID is persisted. IsSnapped is true whenever this is
        /// set.
        /// </summary>
        public virtual BaseNodeController SnappedParent { get; protected set; } = null;
        public virtual BaseSnapPoint SnappedParentProxy { get; protected set; } = null;
        
        /// <summary>
        /// Points along the object's own up axis only while snapped to a Top or Bottom edge; in
        /// every other case it is zero.
        /// </summary>
        public virtual Vector3 ParentSnapForward
        {
            get
            {
                Vector3 ret = Vector3.zero;
                if (SnappedParent != null)
                {
                    switch (CollisionFX.SnapEdge)
                    {
                        case CollisionEffects.EdgeType.Top:
                            ret = transform.up;
                            break;
                        case CollisionEffects.EdgeType.Bottom:
                            ret = -transform.up;
                            break;
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Not persisted. OnAssetCreationComplete rediscovers it after a load by searching nearby
        /// nodes and comparing heights.
        /// </summary>
        public virtual BaseNodeController StackedParent { get; protected set; } = null;
        /// <summary>
        /// Zero until Init converts MinimumInches. DragScale compares every axis with it.
        /// </summary>
        public virtual float MinimumMeters { get; protected set; } = 0;

        /// <summary>
        /// Main node of the selection, shared by all instances. In a group it is the node selected
        /// last or, after a removal, the last one left in MultiSelectList.
        /// </summary>
        public static BaseNodeController SelectedNode { get; protected set; } = null;

        /// <summary>
        /// Child BaseSnapPoint components keyed by BehaviourId and filled in Init; a later child
        /// with the same id replaces an earlier one.
        /// </summary>
        protected Dictionary<string, BaseSnapPoint> SnapPoints = new Dictionary<string, BaseSnapPoint>();

        public BaseSnapPoint GetSnapPointByID(string id)
        {
            if (!string.IsNullOrEmpty(id) && SnapPoints.ContainsKey(id))
                return SnapPoints[id];
            return null;
        }

        /// <summary>
        /// When true, children follow this node in AlignConstraints and take on its highlight, and
        /// ResetConnections runs only when forced. The "ConstrainConnections" broadcast sets it on
        /// every node.
        /// </summary>
        public bool ConstrainConnections = true;
        public bool RotateEnabled { get; set; } = true;
        /// <summary>
        /// Registry of all live nodes by UniqueId. Init adds to it, OnDestroy and DeleteNode remove
        /// from it, and OnMEClosing empties it. OnSnapTo and OnStackOn index it directly, so an
        /// unknown id throws there.
        /// </summary>
        protected static Dictionary<string, BaseNodeController> BaseNodeDictionary = new Dictionary<string, BaseNodeController>();
        /// <summary>
        /// Every selected node, shared by all instances. In single mode it holds at most the main
        /// node. A count above one switches moving, rotating, menus and copying to their group
        /// behaviour.
        /// </summary>
        public static List<BaseNodeController> MultiSelectList = new List<BaseNodeController>();
        /// <summary>
        /// True while the selection holds more than one ControllerType. RemoveFromMultiSelectList
        /// recomputes it, and AddToMultiSelectList can set it.
        /// </summary>
        public static bool MixedSelect = false;

        /// <summary>
        /// Shared fade level written by OnSetAlpha. SetHighlight and RemoveHighlight choose
        /// transparent materials while it is below 0.95.
        /// </summary>
        public static float Alpha = 1.0f;

        /// <summary>
        /// Shared tap-create mode. SetMenuDefaults puts it back to quickCopy whenever a node is
        /// selected, snapped or stacked.
        /// </summary>
        public static Bubbles_ME_UI.UIManager.TapCreateMode DoubleTapMode = Bubbles_ME_UI.UIManager.TapCreateMode.quickCopy;
        /// <summary>
        /// Template that a double tap spawns. Empty means QuickCopy copies this node's own
        /// template.
        /// </summary>
        public static string DoubleTapModel = "";
        public static bool DoubleTapImmediate = true;
        private static int SyncCount = 0;

        /// <summary>
        /// Looks up a node by sync id; empty, null or unknown ids return null instead of throwing.
        /// </summary>
        public static BaseNodeController GetByID(string NodeSyncID)
        {
            if (!string.IsNullOrEmpty(NodeSyncID) && BaseNodeDictionary.ContainsKey(NodeSyncID))
                return BaseNodeDictionary[NodeSyncID];
            return null;
        }
        #endregion

        /// <summary>
        /// Reads Node for every registered node, so any node without a model throws here.
        /// </summary>
        public static List<BaseNodeController> GetAssetsByType(string assetType)
        {
            List<BaseNodeController> retList = new List<BaseNodeController>();
            foreach (BaseNodeController node in BaseNodeDictionary.Values)
            {
                if (node.Node.AssetTypeId == assetType)
                    retList.Add(node);
            }

            return retList;
        }
        #region Layers
        /// <summary>
        /// Dynamic objects skip layers entirely. Other nodes load their layers from properties and
        /// fall back to "default", so a node is never left on no layer.
        /// </summary>
        protected void InitLayers()
        {
            // Dynamic nodes skip every layer step, so their LayerIDs list stays empty.
            if (IsDynamicObject == false)
            {
                GetLayersFromProperties();

                if (LayerIDs.Count == 0)
                {
                    LayerIDs.Add("default");                    
                }

                // Hands the final list to the layer system so it can register this node on each
                // layer.
                Layers.Layer.InitLayers(this, LayerIDs);
            }
        }

        /// <summary>
        /// After clearing, the node goes back onto "default" only, keeping the one-layer minimum.
        /// </summary>
        public void ClearFromLayers(Layers.Layer.LayerType t = Layers.Layer.LayerType.Custom)
        {
            // The layer system removes the node from each listed layer while the list still names
            // them.
            Layers.Layer.ClearFromLayers(this, LayerIDs, t);
            LayerIDs.Clear();
            // The "layers" property is not rewritten here, so the stored value keeps its old ids
            // until the next SetLayersToProperties call.
            LayerIDs.Add("default");
        }

        public void AddToLayer(string layer, Layers.Layer.LayerType t = Layers.Layer.LayerType.Custom)
        {
            // A layer that is already listed is not added again, but the auto-layer check below
            // still runs.
            if (!LayerIDs.Contains(layer))
            {
                // Layers.Layer returns the updated list, which replaces this node's list.
                LayerIDs = Layers.Layer.AddToLayer(this, LayerIDs, layer, t);
                SetLayersToProperties();
            }
            // The first auto layer is remembered; later auto layers never replace it.
            if (t == Layers.Layer.LayerType.Auto && string.IsNullOrEmpty(AutoLayer))
            {
                AutoLayer = layer;
            }
        }

        /// <summary>
        /// There is no membership check; the layer system decides what the new list is. If the
        /// result is empty, the property write is skipped and the stored value keeps its previous
        /// ids.
        /// </summary>
        public void RemoveFromLayer(string layer, Layers.Layer.LayerType t = Layers.Layer.LayerType.Custom)
        {
            LayerIDs = Layers.Layer.RemoveFromLayer(this, LayerIDs, layer, t);
            SetLayersToProperties();
        }

        public bool IsAssetOnLayer(string layer)
        {
            // Exact, case-sensitive string match.
            return LayerIDs.Contains(layer);
        }
        #endregion

        /// <summary>
        /// The overloads below run over every registered node of type T.
        /// </summary>
        public static void LockNodes<T>(bool lockValue = true) where T : BaseNodeController
        {
            LockNodes<T>(GetBaseNodes<T>(), lockValue);
        }

        public static void LockNodes<T>(List<T> nodes, bool lockValue = true) where T : BaseNodeController
        {
            // Each node's LockNode sends its own message, so locking n nodes sends n lock
            // messages.
            foreach (T node in nodes)
            {
                BaseNodeController bnc = node as BaseNodeController;
                bnc.LockNode(lockValue);
            }
        }

        public static void ShowDescriptors<T>(bool show = true) where T : BaseNodeController
        {
            ShowDescriptors<T>(GetBaseNodes<T>(), show);
        }

        public static void ShowDescriptors<T>(List<T> nodes, bool show = true) where T : BaseNodeController
        {
            foreach (T node in nodes)
            {
                BaseNodeController bnc = node as BaseNodeController;
                bnc.ShowDescriptors(show);
            }
        }

        public static void ShowNodes<T>(bool show = true) where T : BaseNodeController
        {
            ShowNodes<T>(GetBaseNodes<T>(), show);
        }

        public static void ShowNodesByControllerType(string controllerType, bool show = true)
        {
            ShowNodes<BaseNodeController>(GetBaseNodesByControllerType(controllerType), show);

            // Broadcast after the local change, so other listeners can apply the same visibility
            // by controller type.
            BasicContext.SendMessage("ShowNodes", controllerType, show);
        }

        public static void ShowNodes<T>(List<T> nodes, bool show = true) where T : BaseNodeController
        {
            foreach (T node in nodes)
            {
                // Acts only on nodes whose visibility actually changes. A node being hidden is
                // deselected first so the selection never holds a hidden object.
                if (node.Hidden == show)
                {
                    BaseNodeController bnc = node as BaseNodeController;
                    if (!show && SelectedNode == bnc)
                    {
                        SelectedNode.SelectNode(false);
                    }
                    // Show runs with ignorePainted left at true, so a painted node stays active
                    // even while its Hidden flag flips.
                    bnc.Show(show);

                    // A BaseDoorController on the same GameObject marks the node as a door.
                    BaseDoorController door = bnc.gameObject.GetComponent<BaseDoorController>();

                    if (door != null)
                    {
                        // Doors also tell listeners about their new visibility.
                        BasicContext.SendMessage("OnShowLayer", door.UniqueId, "", show);
                    }
                }
            }
        }

        public static void SelectNodes<T>(bool select = true) where T : BaseNodeController
        {
            SelectNodes<T>(GetBaseNodes<T>(), select);
        }

        public static void SelectNodesByControllerType(string controllerType, bool select = true)
        {
            SelectNodes<BaseNodeController>(GetBaseNodesByControllerType(controllerType), select);
        }

        public static void SelectNodes<T>(List<T> nodes, bool select = true) where T : BaseNodeController
        {
            foreach (T node in nodes)
            {
                // Hidden nodes are skipped, so they never join a selection. Each visible node
                // joins as a forced multi-select.
                if (!node.Hidden)
                {
                    BaseNodeController bnc = node as BaseNodeController;
                    // forceMultiSelect lets every node join even in single mode. With select set
                    // to false the same call deselects each node instead.
                    bnc.SelectNode(select, true);
                }
            }
        }

        public static void RemoveAllAutoLayers()
        {
            // Only the remembered auto layer is cleared; layer membership is untouched. BaseNodes
            // returns a copy of the registry, so the loop is not affected by registry changes.
            foreach (BaseNodeController node in BaseNodes)
            {
                node.AutoLayer = "";
            }
        }

        #region Components

        /// <summary>
        /// Cached component references that the properties below fill in on first use.
        /// </summary>
        protected CollisionEffects LocalCollisionComponent;
        protected NodeSync LocalNodeSyncComponent;
        protected NodeModel LocalNodeModel;

        /// <summary>
        /// Created lazily. A CollisionEffects is added when none exists in the children, so this is
        /// non-null while the object is alive. The this != null test skips the lookup after the
        /// Unity object has been destroyed.
        /// </summary>
        public virtual CollisionEffects CollisionFX
        {
            get
            {
                if (LocalCollisionComponent == null && this != null)
                {
                    LocalCollisionComponent = GetComponentInChildren<CollisionEffects>();
                    if (LocalCollisionComponent == null)
                        LocalCollisionComponent = gameObject.AddComponent<CollisionEffects>();
                }
                return LocalCollisionComponent;

            }
            protected set { LocalCollisionComponent = value; }
        }

        /// <summary>
        /// Forwards to the collision component, so reading it may create that component.
        /// </summary>
        public DynamicMenu.MenuBarController MenuController { get { return CollisionFX.MenuController; } }

        public NodeSync NodeSyncComponent
        {
            get
            {
                // The child search is cached once something is found. When the object has no
                // NodeSync, the property stays null and searches again on every read.
                if (LocalNodeSyncComponent == null && this != null)
                    LocalNodeSyncComponent = gameObject.GetComponentInChildren<NodeSync>();
                return LocalNodeSyncComponent;
            }
        }

        /// <summary>
        /// Cached from the NodeSync component on first access; throws when there is no NodeSync.
        /// </summary>
        protected NodeModel Node
        {
            get
            {
                // Once cached, the model is kept, so a later change to the NodeSync's Node is not
                // picked up here.
                if (LocalNodeModel == null)
                    LocalNodeModel = NodeSyncComponent.Node;
                return LocalNodeModel;
            }
        }
        #endregion

        /// <summary>
        /// Returns the collider's previous enabled state so callers can put it back afterwards,
        /// e.g. around overlap queries that must not hit the node itself.
        /// </summary>
        public bool EnableNodeCollisions(bool enable = true)
        {
            // With no collision component or no collider nothing changes and false is returned, so
            // a later restore with that value has nothing to switch off.
            bool wasEnabled = false;
            if (CollisionFX != null && CollisionFX.SelfCol != null)
            {
                wasEnabled = CollisionFX.SelfCol.enabled;
                CollisionFX.SelfCol.enabled = enable;
            }
            return wasEnabled;
        }

        public static T GetSelectedNode<T>() where T : BaseNodeController
        {
            // Null when nothing is selected or the main node is not a T.
            return SelectedNode as T;
        }

        public static List<T> GetMultiSelectedNodes<T>() where T : BaseNodeController
        {
            // Keeps selection order and leaves out members of other types.
            List<T> retList = new List<T>();
            foreach (BaseNodeController node in MultiSelectList)
            {
                if (node is T typedNode)
                    retList.Add(typedNode);
            }
            return retList;
        }

        public static List<T> GetBaseNodes<T>() where T : BaseNodeController
        {
            List<T> retList = new List<T>();
            // Order follows dictionary enumeration, which Dictionary does not guarantee.
            foreach (BaseNodeController node in BaseNodeDictionary.Values)
            {
                if (node is T typedNode)
                    retList.Add(typedNode);
            }
            return retList;
        }

        public static List<BaseNodeController> GetBaseNodesByControllerType(string controllerType)
        {
            List<BaseNodeController> retList = new List<BaseNodeController>();
            foreach (BaseNodeController node in BaseNodeDictionary.Values)
            {
                // Exact string match on ControllerType.
                if (node.ControllerType == controllerType)
                    retList.Add(node);
            }
            return retList;
        }

        /// <summary>
        /// Selection is refused in view-only mode or while a create popup is open; in-progress move
        /// and rotate flags are cleared too.
        /// </summary>
        protected virtual bool GetIsSelected()
        {
            // Callers pass this result to SelectNode, so a refusal turns the tap into a deselect.
            if (UIManager.Instance.isViewOnly)
            {
                ClearUpdatingState();
                return false;
            }

            if (PopupCreateBubble.Instance != null)
            {
                ClearUpdatingState();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs only when the node was selected, so the deselect message goes out once. The copy
        /// mode also returns to the value captured at init.
        /// </summary>
        protected virtual void NotifyDeselected()
        {
            if (IsSelected)
            {
                IsSelected = false;
                // The copy mode captured in Init comes back on every deselect, undoing attach or
                // group modes chosen while the node was selected.
                CopyMode = OriginalCopyMode;

                // The last argument is the selection count at the moment of deselection, or null
                // when the list itself is null.
                Messenger?.SendMessageImmediate("ME_ASSET_NODE_DESELECTED", UniqueId, this, false, false, MultiSelectList?.Count);
                
                // Each non-null marker runs its own NotifyDeselected as well.
                foreach (BaseMorphMarkerNodeController marker in MorphMarkers)
                {
                    if (marker != null)
                        marker.NotifyDeselected();
                }
            }
        }

        protected virtual void SendOperationMessage()
        {
            // Nodes that scale only while snapped, but are not snapped now, announce rotate rather
            // than scale.
            if (CollisionFX.ScaleWhileSnapped && !IsSnapped)
            {
                Messenger.SendMessage("ME_SELECTED_OBJECT_ROTATE");
                return;
            }
            // A node that scales only while snapped and is snapped now falls through to here and
            // announces scale, because Scaleable counts it as scaleable.
            if (Scaleable)
            {
                Messenger.SendMessage("ME_SELECTED_OBJECT_SCALE");
            }
        }

        /// <summary>
        /// Select mode highlights the node and adds it to the selection. Paint mode toggles paint
        /// instead of selecting. Hidden nodes ignore both.
        /// </summary>
        public virtual void SelectNode(bool isSelected = true, bool forceMultiSelect = false)
        {
            if (!Hidden)
            {
                if (isSelected)
                {
                    if (SelectMode == SelectionMode.Select)
                    {
                        // Highlighting first also deselects any selected children attached to this
                        // node (see SetHighlight) before this node joins the selection.
                        SetHighlight();
                        // forceMultiSelect switches to multi mode only for this call; the saved
                        // mode is restored right after the node is added.
                        NodeSelectionMode memSelectMode = NodeSelectMode;
                        if (forceMultiSelect)
                            NodeSelectMode = NodeSelectionMode.Multi;
                        else if (NodeSelectMode == NodeSelectionMode.Single)
                            DeSelectAllNodes();

                        // SelectedNode is set before the list changes, so this node becomes the
                        // main node even when it joins an existing group.
                        SelectedNode = this;
                        AddToMultiSelectList();
                        NodeSelectMode = memSelectMode;

                        Messenger?.SendMessage("ME_ASSET_NODE_SELECTED", UniqueId, this, VerticalAligned, false, MultiSelectList?.Count);

                        // The shared rotation pivot moves to the group centroid and faces this
                        // node's forward, so a group rotates about its middle.
                        if (RotationParent != null)
                        {
                            RotationParent.transform.position = CalculateCentroid(MultiSelectList);
                            RotationParent.transform.forward = transform.forward;
                        }

                        // Records the local client as the selecting user; the deselect branch
                        // below resets it to Guid.Empty.
                        SetSelectedUserId(BasicContext.LocalClientID);
                        // Every select puts double-tap creation back to a quick copy of this
                        // node's template.
                        SetMenuDefaults();

                        // Selecting a cutting operator rebuilds the cut on its parent with a fresh
                        // mesh.
                        if (CollisionFX.booleanType == CollisionEffects.BooleanType.Operator && SnappedParent != null)
                            SnappedParent.UpdateConnectedOperations(true);
                    }
                    else if (SelectMode == SelectionMode.Paint)
                    {
                        // Paint mode toggles: a painted node is unpainted and an unpainted one is
                        // painted, and the message carries the new state.
                        if (Painted)
                        {
                            UnPaintAsset();

                            Messenger?.SendMessageImmediate("ME_ASSET_NODE_Painted", UniqueId, this, false);
                        }
                        else
                        {
                            PaintAsset(PaintModeColor);

                            Messenger?.SendMessageImmediate("ME_ASSET_NODE_Painted", UniqueId, this, true);
                        }
                    }
                }
                else
                {
                    // While an annotation is being edited, deselection is ignored entirely.
                    if (EditingAnnotation)
                        return;
                    foreach (BaseMorphMarkerNodeController marker in MorphMarkers)
                    {
                        // When a morph marker held the selection, it passes back to this parent
                        // before removal, so the following re-select step picks a node and not the
                        // marker.
                        if (SelectedNode == marker)
                        {
                            SelectedNode = this;
                            break;
                        }
                    }
                    // In multi mode another node is reselected after this one leaves; in single
                    // mode nothing is.
                    RemoveFromMultiSelectList(this, NodeSelectMode == NodeSelectionMode.Multi);
                    // The highlight is removed before NotifyDeselected, which itself does nothing
                    // unless IsSelected was still true.
                    RemoveHighlight();
                    if (gameObject != null)
                    {
                        OutlineObjects.Instance?.RemoveOutline(gameObject);
                    }
                    SetSelectedUserId(Guid.Empty);
                    NotifyDeselected();
                    // Pushes any local edits still waiting now that the node is released.
                    UpdateSyncDataIfDirty();
                }

                // Written last, so the branches above still see the previous value;
                // NotifyDeselected depends on that and clears the flag on its own.
                IsSelected = isSelected;

                // Markers are visible only while their parent is selected.
                foreach (BaseMorphMarkerNodeController marker in MorphMarkers)
                {
                    if (marker != null)
                        marker.SetVisible(IsSelected);
                }
            }
        }

        private void SetMenuDefaults()
        {
            // Called on select, snap and stack, so each of them ends an armed window, door or
            // chain-wall mode.
            DoubleTapMode = UIManager.TapCreateMode.quickCopy;
            DoubleTapModel = "";
        }

        /// <summary>
        /// Outside multi mode the list is emptied first, so it holds only this node. MixedSelect
        /// turns true once a node of a different ControllerType joins.
        /// </summary>
        protected virtual void AddToMultiSelectList()
        {
            // Outside multi mode the list is emptied without touching MixedSelect, so a flag set
            // by an earlier group can remain after the list is cleared here.
            if (NodeSelectMode != NodeSelectionMode.Multi)
                MultiSelectList.Clear();

            if (!MultiSelectList.Contains(this))
            {
                // Only the first member is compared with this node's type.
                if (MultiSelectList.Count > 0 && MultiSelectList[0].ControllerType != ControllerType)
                    MixedSelect = true;
                MultiSelectList.Add(this);
            }
        }

        /// <summary>
        /// Recomputes MixedSelect over the remaining nodes. When the removed node was the main one,
        /// the most recently added node takes over. An empty list clears SelectedNode.
        /// </summary>
        public static void RemoveFromMultiSelectList(BaseNodeController removeNode, bool reSelectNext = true)
        {
            if (MultiSelectList.Contains(removeNode))
            {
                MultiSelectList.Remove(removeNode);
                MixedSelect = false;
                if (MultiSelectList.Count > 0)
                {
                    string type = MultiSelectList[0].ControllerType;
                    foreach (var node in MultiSelectList)
                    {
                        if (node.ControllerType != type)
                        {
                            MixedSelect = true;
                            break;
                        }
                    }

                    // The last element is the most recent addition, since AddToMultiSelectList
                    // appends.
                    BaseNodeController nextSelectedNode = MultiSelectList[MultiSelectList.Count - 1];
                    if (SelectedNode == removeNode)
                        SelectedNode = nextSelectedNode;
                    // Re-selects SelectedNode, which may be a node other than removeNode when
                    // removeNode was not the main one.
                    if (reSelectNext)
                        SelectedNode.SelectNode(true, false);
                }
                else
                {
                    // An emptied list leaves no main node.
                    SelectedNode = null;
                }
            }
        }

        /// <summary>
        /// Returns a copy, so callers may loop over it while nodes are added to or removed from the
        /// registry.
        /// </summary>
        public static List<BaseNodeController> BaseNodes
        {
            get { return new List<BaseNodeController>(BaseNodeDictionary.Values); }
        }

        /// <summary>
        /// Based on the live parent reference, not on SnappedParentID.
        /// </summary>
        public virtual bool IsSnapped
        {
            get { return SnappedParent != null; }  
        }

        public virtual bool IsStacked
        {
            get { return StackedParent != null; }
        }

        /// <summary>
        /// Separate from Locked: UpdateSyncData writes this value into the node model, while Locked
        /// is the stored property that moves, menus and highlights check.
        /// </summary>
        public bool IsLocked { get; protected set; } = false;
        
        public virtual bool ScalesWithWorld
        {
            // When false, the unscaled getters and ScaleToWorld leave the scale alone and only
            // position follows the world scale.
            get { return CollisionFX != null && CollisionFX.ScaleWithWorld; }
        }

        public virtual bool ScaleHeight
        {
            get { return CollisionFX != null && CollisionFX.ScaleHeight; }
        }

        /// <summary>
        /// True when other nodes may snap onto this one, making it the target side; Snapable
        /// describes the side that moves.
        /// </summary>
        public virtual bool SnapPoint
        {
            get { return CollisionFX != null && CollisionFX.IsSnapPoint; }
        }

        /// <summary>
        /// Same idea for stacking: RegisterCollision accepts a stack when this is true or when this
        /// node is itself Stackable.
        /// </summary>
        public virtual bool StackPoint
        {
            get { return CollisionFX != null && CollisionFX.IsStackPoint; }
        }

        /// <summary>
        /// A stored property wins over the CollisionEffects default. Turning snapping off also
        /// detaches the node from its current parent.
        /// </summary>
        public virtual bool Snapable
        {
            get { return GetObjectProperty("Snapable", CollisionFX != null ? CollisionFX.Snapable : false); }
            set
            {
                // The component flag and the stored property are both written, so they agree
                // afterwards.
                if (CollisionFX != null)
                    CollisionFX.Snapable = value;
                SetObjectProperty<bool>("Snapable", value);
                if (!value)
                    UnSnap();
            }
        }

        public virtual bool SnapScalable
        {
            get { return CollisionFX != null ? CollisionFX.ScaleWhileSnapped : false; }
        }

        /// <summary>
        /// Same pattern as Snapable: the stored value wins, and disabling unstacks the node.
        /// </summary>
        public virtual bool Stackable
        {
            get { return GetObjectProperty("Stackable", CollisionFX != null ? CollisionFX.Stackable : false); }
            set
            {
                if (CollisionFX != null)
                    CollisionFX.Stackable = value;
                SetObjectProperty<bool>("Stackable", value);
                if (!value)
                    UnStack();
            }
        }

        /// <summary>
        /// A locked node is never scaleable. A node that scales only while snapped counts as
        /// scaleable only while snapped.
        /// </summary>
        public virtual bool Scaleable
        {
            get
            {
                return CollisionFX != null &&
                    (CollisionFX.Scaleable || (CollisionFX.ScaleWhileSnapped && IsSnapped))
                    && !Locked;
            }
        }

        /// <summary>
        /// Rotation needs CollisionFX.Rotatable and an unlocked node. It is also blocked for a
        /// scaleable node that is snapped, unless rotating while snapped or stacked is allowed.
        /// </summary>
        public virtual bool Rotatable
        {
            get
            {
                // Example: a scaleable node that is snapped gives false when rotating while
                // snapped is off, and true when it is on. A node that is not scaleable only needs
                // the Rotatable flag and no lock.
                return CollisionFX != null &&
                    ((!Scaleable || (Scaleable && !IsSnapped) || (CollisionFX.RotateWhileSnapped &&
                    (IsSnapped || IsStacked))) && CollisionFX.Rotatable)
                    && !Locked;
            }
        }

        public virtual bool SnapRotatable
        {
            // Only reads the component flag; whether the node is snapped right now is not checked.
            get { return CollisionFX != null && CollisionFX.RotateWhileSnapped; }
        }

        public virtual bool CanGroupCopy
        {
            get { return CollisionFX != null && CollisionFX.GroupCopy; }
        }

        public virtual bool VerticalAligned
        {
            // Reads the scale alignment, not the snapped alignment; IsSnappedVertical reports the
            // latter.
            get { return CollisionFX != null && CollisionFX.ScaleAlignment == CollisionEffects.Alignment.Vertical; }
            set
            {
                // Setting it only flips the component's alignment and does not move the object;
                // SetAlignment does the actual reorientation.
                if (CollisionFX != null)
                    CollisionFX.ScaleAlignment = value ? CollisionEffects.Alignment.Vertical : CollisionEffects.Alignment.Horizontal;
            }
        }

        /// <summary>
        /// Read-only in practice: the setter is empty, so the value comes only from stored
        /// properties.
        /// </summary>
        public bool LockMarkers
        {
            get { return GetObjectProperty("LockMarkers", false); }
            set { }
        }

        public bool IsSnappedVertical
        {
            // SnappedAlignment is written by AlignSnap, which marks Top and Bottom snap edges as
            // vertical.
            get { return CollisionFX != null && IsSnapped && CollisionFX.SnappedAlignment == CollisionEffects.Alignment.Vertical; }
        }

        public virtual bool HorizontalyLockable
        {
            get { return (CollisionFX != null) && (CollisionFX.HorizontalyLockable && IsSnapped); }
        }

        public virtual bool VerticalyLockable
        {
            get { return (CollisionFX != null) && (CollisionFX.VerticalyLockable && IsSnapped); }
        }

        public virtual bool VREnabled
        {
            // No null check, unlike most flags here; reading CollisionFX creates the component if
            // it is missing.
            get { return CollisionFX.VR; }
        }

        public virtual bool Annotation
        {
            get { return CollisionFX.Annotation; }
        }
        public bool Hidden
        {
            // Stored property, so it is synced. Init and OnEnable apply it to the GameObject's
            // active state.
            get { return GetObjectProperty("Hidden", false); }
            set { SetObjectProperty("Hidden", value); }
        }

        /// <summary>
        /// A painted node stays visible even when hidden, with only the Hidden flag changing,
        /// unless ignorePainted is false.
        /// </summary>
        public virtual void Show(bool show = true, bool ignorePainted = true)
        {
            // if written to hide this object, and this object is determined to be 'Painted', return/ignore hiding.
            if (!Painted || ignorePainted == false)
            {
                // Deselects before deactivating so the selection never keeps an inactive object.
                if (IsSelected)
                    SelectNode(false);

                Hidden = !show;
                // Deactivating a GameObject also stops its components from receiving Unity updates
                // until it is shown again.
                gameObject.SetActive(show);
            }
            else
            {
                Hidden = !show;
            }
        }

        public bool Locked
        {
            // Checked by Move, GroupMove, OnMoved, Scaleable, Rotatable, IsStateValid, DeleteNode,
            // OnDeleteNode and the highlight material choice.
            get { return GetObjectProperty("Locked", false); }
            set { SetObjectProperty("Locked", value); }
        }

        /// <summary>
        /// Sends the lock message before changing state. A selected node hides its markers while
        /// locked and refreshes its highlight, which picks the locked material.
        /// </summary>
        public virtual void LockNode(bool isLocked = true)
        {
            Messenger.SendMessage("NodeLocked", UniqueId, isLocked);

            // Writing the property pushes a property-change message of its own after the lock
            // message above.
            Locked = isLocked;
            if (IsSelected)
            {
                foreach (BaseMorphMarkerNodeController marker in MorphMarkers)
                {
                    if (marker != null)
                        marker.SetVisible(!isLocked);
                }
                SetHighlight();
            }
        }

        public bool Descriptors
        {
            // Reads as true when nothing is stored, so descriptors start visible.
            get { return GetObjectProperty("Descriptors", true); }
            set { SetObjectProperty("Descriptors", value); }
        }

        public virtual void ShowDescriptors(bool show = true)
        {
            // Stored, so Init reapplies it to loaded nodes.
            Descriptors = show;
            Messenger?.SendMessageImmediate("ShowNodeDescriptors", UniqueId, show);

            BubbleMarker[] staticBubbles = CollisionFX.StaticBubbles;
            if (staticBubbles != null)
            {
                for (int i = 0; i < staticBubbles.Length; i++)
                {
                    // Static bubbles appear only when both this node's flag and the global bubble
                    // switch are on. Once show turns false it stays false for the rest of the
                    // loop.
                    show = show && Bubbles.BubblesAppManager.ShowBubbles;
                    // HideMe receives show, so true makes the bubble visible despite the method's
                    // name.
                    staticBubbles[i].HideMe(show);
                }
            }
        }

        /// <summary>
        /// Only horizontal alignment re-checks collisions afterwards.
        /// </summary>
        protected void SetAlignment(CollisionEffects.Alignment alignment)
        {
            if (alignment == CollisionEffects.Alignment.Vertical)
            {
                AlignVertical();
                return;
            }

            AlignHorizontal();
            CheckCollisions(false);
        }

        /// <summary>
        /// Levels the object horizontally. A side whose marker is linked to another object stays
        /// fixed, and the object swings about it. With neither side linked, the lower edge is the
        /// pivot.
        /// </summary>
        protected virtual void AlignHorizontal()
        {
            Vector3 LeftPoint = PositionAtLeftEdge;
            Vector3 RightPoint = PositionAtRightEdge;

            // Read before transform.right changes, since changing it moves the edge positions.
            bool DownFlag = LeftPoint.y > RightPoint.y;
            if (SnappedParent != null)
            {
                // Left and Right alignments leave the right axis unchanged here.
                switch (SnappedForwardAlignment)
                {
                    case ForwardAlignment.Forward:
                        transform.right = SnappedParent.transform.right;
                        break;
                    case ForwardAlignment.Backward:
                        transform.right = -SnappedParent.transform.right;
                        break;                        
                }
            }
            else
            {
                // Assigning transform.right rebuilds the whole rotation from that axis, so a free
                // node is levelled to world x here before any pivoting.
                transform.right = Vector3.right;
            }

            // Pivot is the lower edge point, or the center when both edges are at the same height,
            // kept at the object's current x and z.
            Vector3 PivotPoint = (LeftPoint.y == RightPoint.y) ? transform.position : (LeftPoint.y < RightPoint.y) ? LeftPoint : RightPoint;
            PivotPoint.x = transform.position.x;
            PivotPoint.z = transform.position.z;

            Vector3 Adjustment = Vector3.zero;
            // Marker links decide which end stays fixed; a marker with no links counts as free.
            if (LeftMarkerController != null && LeftMarkerController.GetLinkedMarkers().Count > 0)
            {
                if (RightMarkerController == null || RightMarkerController.GetLinkedMarkers().Count == 0)
                {
                    // Rotates toward the right edge's new height while keeping the linked left end
                    // fixed; the adjustment moves the left edge back to where it was.
                    RightPoint.y = PositionAtRightEdge.y;
                    transform.right = (RightPoint - transform.position).normalized;
                    Adjustment = LeftPoint - PositionAtLeftEdge;
                }
                else
                {
                    // Both ends linked: the pivot shares the object's x and z, so only its height
                    // changes, to that of the lower edge.
                    Adjustment = PivotPoint - transform.position;
                }
                
            }
            else if (RightMarkerController != null && RightMarkerController.GetLinkedMarkers().Count > 0)
            {
                if (LeftMarkerController == null || LeftMarkerController.GetLinkedMarkers().Count == 0)
                {
                    LeftPoint.y = PositionAtLeftEdge.y;
                    // The vector points from the centre toward the left end, so it is negated to
                    // give the right axis.
                    transform.right = -(LeftPoint - transform.position).normalized;
                    Adjustment = RightPoint - PositionAtRightEdge;
                }
                else
                {
                    Adjustment = PivotPoint - transform.position;
                }
            }
            else
            {
                // Neither end linked: both edge heights are read again after the axis reset and
                // the object turns toward them.
                LeftPoint.y = PositionAtLeftEdge.y;
                RightPoint.y = PositionAtRightEdge.y;
                // DownFlag, taken before the reset, says the left end was higher; the right axis
                // then points away from the left end, and otherwise toward the right end.
                if (DownFlag)
                    transform.right = -(LeftPoint - transform.position).normalized;
                else
                    transform.right = (RightPoint - transform.position).normalized;
                

                Adjustment = PivotPoint - transform.position;
            }
            // One translation at the end moves the anchor point back to where it was before the
            // rotation.
            transform.position += Adjustment;

            // Markers follow the new pose before links are rebuilt and the change is synced.
            ResetMarkers();
            UpdateMarkers(true);
            UpdateSyncData();
            UpdateHeightValues();
        }

        /// <summary>
        /// Stands the object upright, pointing its right axis along world up or down. A linked side
        /// stays put as the anchor. Does nothing to the pose if already vertical, though markers
        /// and sync still refresh.
        /// </summary>
        protected virtual void AlignVertical()
        {
            if (!VerticalAligned)
            {
                Vector3 LeftPoint = PositionAtLeftEdge;
                Vector3 RightPoint = PositionAtRightEdge;

                // Lower edge as pivot, as in AlignHorizontal, except that here it keeps its own x
                // and z.
                Vector3 PivotPoint = (LeftPoint.y == RightPoint.y) ? transform.position : (LeftPoint.y < RightPoint.y) ? LeftPoint : RightPoint;
                Vector3 Adjustment = Vector3.zero;
                if (LeftMarkerController != null && LeftMarkerController.GetLinkedMarkers().Count > 0)
                {
                    // The right axis points down when the right edge was the lower one, and up
                    // otherwise.
                    transform.right = (PivotPoint == RightPoint) ? -Vector3.up : Vector3.up;
                    if (RightMarkerController == null || RightMarkerController.GetLinkedMarkers().Count == 0)
                    {
                        Adjustment = LeftPoint - PositionAtLeftEdge;
                    }
                    else
                    {
                        // Both ends linked: the object shifts by half its width along its new
                        // right axis.
                        Adjustment = PositionAtRightEdge - transform.position;
                    }
                }
                else if (RightMarkerController != null && RightMarkerController.GetLinkedMarkers().Count > 0)
                {
                    transform.right = (PivotPoint == LeftPoint) ? Vector3.up : -Vector3.up;
                    if (LeftMarkerController == null || LeftMarkerController.GetLinkedMarkers().Count == 0)
                    {
                        Adjustment = RightPoint - PositionAtRightEdge;
                    }
                    else
                    {
                        Adjustment = PositionAtLeftEdge - transform.position;
                    }
                }
                else
                {
                    // Unlinked: the object stands up with its right axis pointing to world up.
                    transform.right = Vector3.up;
                    // Lower edge after standing up; with right pointing up this is the left edge.
                    Vector3 CurrentPosition = (PositionAtLeftEdge.y == PositionAtRightEdge.y) ? transform.position : (PositionAtLeftEdge.y < PositionAtRightEdge.y) ? PositionAtLeftEdge : PositionAtRightEdge;
                    if (LeftPoint.y != RightPoint.y)
                    {
                        // Heights differed: the new lower edge is moved onto the old lower edge.
                        Adjustment = PivotPoint - CurrentPosition;
                    }
                    else
                    {
                        // Heights matched: the object rises by half its width, so its old centre
                        // becomes its new lower end.
                        Adjustment = PositionAtRightEdge - transform.position;
                    }
                }
                transform.position += Adjustment;

                foreach (BaseMorphMarkerNodeController marker in MorphMarkers)
                {
                    // Markers of an upright object hide their vertical move arrows.
                    marker.ShowVerticalMoveArrows(false);
                }
            }

            // Runs whether or not the object was already vertical.
            ResetMarkers();
            UpdateMarkers(true);
            UpdateSyncData();
            UpdateHeightValues();
        }

        /// <summary>
        /// Empty hook for subclasses.
        /// </summary>
        public virtual void UpdateObjectHeight() { }

        /// <summary>
        /// Empty hook for subclasses; AlignHorizontal and AlignVertical call it after syncing.
        /// </summary>
        public virtual void UpdateHeightValues() { }

        /// <summary>
        /// x and z are divided by the world scale so stored positions are independent of it; y is
        /// stored as is. E.g. local x 3 at world scale 2 is stored as 1.5.
        /// </summary>
        public virtual Vector3 UnscaledSyncPosition
        { 
            get { return new Vector3(transform.localPosition.x / AffectiveScale, transform.localPosition.y, transform.localPosition.z / AffectiveScale); }
        }

        /// <summary>
        /// Rotation does not depend on the world scale, so it is synced as it is.
        /// </summary>
        public virtual Quaternion SyncRotation { get { return transform.localRotation;} }
        /// <summary>
        /// Takes the world scale out only on the axes set to scale with the world; a world scale of
        /// 0 would divide by zero.
        /// </summary>
        public virtual Vector3 UnscaledSyncScale
        {
            get
            {
                Vector3 scale = transform.localScale;
                if (ScalesWithWorld)
                {
                    // Example: world scale 2 on the y axis only turns local scale (1, 4, 1) into
                    // (1, 2, 1).
                    float x = CollisionFX.WorldScaleAxis == CollisionEffects.axis.x || CollisionFX.WorldScaleAxis == CollisionEffects.axis.all ? transform.localScale.x / AffectiveScale : transform.localScale.x;
                    float y = CollisionFX.WorldScaleAxis == CollisionEffects.axis.y || CollisionFX.WorldScaleAxis == CollisionEffects.axis.all ? transform.localScale.y / AffectiveScale : transform.localScale.y;
                    float z = CollisionFX.WorldScaleAxis == CollisionEffects.axis.z || CollisionFX.WorldScaleAxis == CollisionEffects.axis.all ? transform.localScale.z / AffectiveScale : transform.localScale.z;

                    scale = new Vector3(x, y, z);
                }
                return scale;
            }
        }

        /// <summary>
        /// Removes the node from the selection without reselecting another and drops it from the
        /// registry before the base class tears down.
        /// </summary>
        protected override void OnDestroy()
        {
            // reSelectNext is false, so a node being destroyed never makes another node the
            // selection.
            RemoveFromMultiSelectList(this, false);
            BaseNodeDictionary.Remove(UniqueId);
            // The messenger is torn down before the base class runs its own OnDestroy.
            Messenger.Destroy();

            base.OnDestroy();
        }

        #region Sync Logic
        public void SyncProperties(bool syncToNetwork = false)
        {
            // Announces the change, optionally runs this node's network sync, then pushes to the
            // server. SetObjectProperties calls this after a bulk load.
            Messenger.SendMessageImmediate("ObjectPropertiesUpdated", UniqueId);

            if (syncToNetwork)
            {
                NetworkSync();
            }

            UpdateSyncData(true);
        }

        /// <summary>
        /// Moves a value from a renamed key: reads the old key, deletes it, and uses its value as
        /// the default for the new key.
        /// </summary>
        public virtual Tt GetUpdatedObjectProperty<Tt>(string oldKey, string key, Tt defaultValue = default(Tt), bool syncToNetwork = false)
        {
            Tt result = base.GetObjectProperty<Tt>(oldKey, defaultValue);
            // Removing the old key also runs a local sync update through RemoveObjectProperty.
            RemoveObjectProperty(oldKey);

            // A value already stored under the new key wins; the old key's value is only the
            // fallback.
            return base.GetObjectProperty<Tt>(key, result);
        }

        public virtual Tt GetObjectProperty<Tt>(string key, Tt defaultValue = default(Tt), bool syncToNetwork = false)
        {
            // syncToNetwork plays no part in the read.
            return base.GetObjectProperty(key, defaultValue);
        }

        /// <summary>
        /// Sync data and the network message go out only when the base class reports the value
        /// actually changed.
        /// </summary>
        public virtual void SetObjectProperty<Tt>(string key, Tt value, bool syncToNetwork = true)
        {
            if (base.SetObjectProperty<Tt>(key, value))
            {
                // A local update; it marks the node dirty rather than pushing.
                UpdateSyncData();

                if(syncToNetwork)
                    Messenger.SendNetworkMessage("PropertyChange", UniqueId, key, value);
            }
        }

        public virtual void RemoveObjectProperty(string key, bool syncToNetwork = true)
        {
            // syncToNetwork is not passed on, so no network message is sent for a removal.
            base.RemoveObjectProperty(key);
            UpdateSyncData();
        }

        public override void SetObjectProperties(byte[] props, bool syncToNetwork = true)
        {
            if (props != null)
            {
                // During Init the sync updates that follow do nothing, because InitComplete is not
                // yet set.
                base.SetObjectProperties(props, syncToNetwork);
                SyncProperties(syncToNetwork);
                // After the push inside SyncProperties, this local update leaves IsNodeSyncDirty
                // set, so the next save-all pushes the node again.
                UpdateSyncData();
            }
        }

        #endregion

        /// <summary>
        /// Reuses an existing component of type T on the object or adds one, then runs Init.
        /// Returns null when ownerObject is null.
        /// </summary>
        public static T GetInstance<T>(GameObject ownerObject, BaseFactory factory, string uniqueID = "", string templateName = "", bool newNode = false) where T: BaseNodeController
        {
            T newController = default(T);
            if (ownerObject != null)
            {

                if (!ownerObject.TryGetComponent<T>(out newController))
                    newController = ownerObject.AddComponent<T>();

                // Init also runs on a reused component, so calling GetInstance twice on the same
                // object initialises the same controller twice.
                newController.Init(factory, uniqueID, templateName, newNode);
            }
            return newController;
        }

        /// <summary>
        /// Takes a NodeSync from outside before Init, since Init reads the node model through it.
        /// </summary>
        public static T GetDynamicInstance<T>(GameObject ownerObject, NodeSync fSync, string uniqueID = "") where T : BaseNodeController
        {
            T newController = default(T);
            if (ownerObject != null)
            {

                if (!ownerObject.TryGetComponent<T>(out newController))
                    newController = ownerObject.AddComponent<T>();

                // Set before Init so NodeSyncComponent returns this component instead of searching
                // the children.
                newController.LocalNodeSyncComponent = fSync;
                newController.Init(null, uniqueID);
            }

            return newController;
        }

        /// <summary>
        /// Empty hook; subclasses copy their own state from baseObject when MutateObjectType
        /// replaces a controller.
        /// </summary>
        public virtual void Clone(BaseNodeController baseObject)
        {

        }

        /// <summary>
        /// Swaps the controller type on the same GameObject: a T is attached with the same
        /// NodeSync, copies state through Clone, and the old component is destroyed. The id is kept
        /// unless newID is given.
        /// </summary>
        public static T MutateObjectType<T>(BaseNodeController baseObject, string newID = "") where T : BaseNodeController
        {
            T newController = default(T);
            if (baseObject != null)
            {
                newController = BaseNodeController.GetDynamicInstance<T>(baseObject.gameObject, baseObject.NodeSyncComponent, newID == "" ? baseObject.UniqueId : newID);
                newController.Clone(baseObject);
                // Only the old component is destroyed; the GameObject and its NodeSync stay.
                GameObject.Destroy(baseObject);
            }

            return newController;
        }

        /// <summary>
        /// One pivot object shared by all nodes for group rotation; the first Init creates it.
        /// </summary>
        private static GameObject RotationParent;

        /// <summary>
        /// Gates UpdateSyncData and OnSave. Set at the end of Init when the floor is ready, and
        /// otherwise by OnAssetCreationComplete.
        /// </summary>
        protected bool InitComplete = false;
        
        /// <summary>
        /// Listeners filtered by UniqueId react only to messages aimed at this node; the rest react
        /// to broadcasts.
        /// </summary>
        protected virtual void RegisterEventListeners()
        {
            Messenger.AddMessageListener(OnSave, "SaveAllNodes");
            Messenger.AddMessageListener(OnSave, "SaveNode", UniqueId);
            Messenger.AddMessageListener(OnDeleteNode, "ConfirmDeleteNode", UniqueId);
            Messenger.AddMessageListener(OnDeleteNode, "MenuBarDeletePressed");
            Messenger.AddMessageListener(OnDeleteByTypeId, "OnDeleteByTypeId", UniqueId);
            // Only nodes built by a factory listen for that factory's creation message.
            if (!string.IsNullOrEmpty(FactoryType)) 
                Messenger.AddMessageListener(OnInitNewNode, "ME_FACTORY_CREATED_NODE", FactoryType);
            Messenger.AddMessageListener(OnSelected, "SELECT_OBJECT", UniqueId);
            Messenger.AddMessageListener(OnSelectedUp, "SELECT_OBJECT_UP");
            Messenger.AddMessageListener(OnMoved, "TOUCH_MOVING", UniqueId);
            // Several unrelated UI events all deselect this node through OnDeselectNode.
            Messenger.AddMessageListener(OnDeselectNode, "MESubRibbonSelected");
            Messenger.AddMessageListener(OnDeselectNode, "MERibbonSelected");
            Messenger.AddMessageListener(OnDeselectNode, "MERibbonDeSelected");
            Messenger.AddMessageListener(OnDeselectNode, "ROOM_SETTINGS_ACTIVE", "TOGGLE");
            Messenger.AddMessageListener(OnDeselectNode, "ShowPopup");
            Messenger.AddMessageListener(OnDeselectNode, "MenubarMenu");
            Messenger.AddMessageListener(OnSetUserIDSelectObject, "SetUserIdSelectObject", UniqueId);
            Messenger.AddMessageListener(OnUpdateConnectedOperations, "UpdateConnectedOperations", UniqueId);
            Messenger.AddMessageListener(OnAddNetworkConnectedObject, "AddNetworkConnectedObject", UniqueId);
            Messenger.AddMessageListener(OnUnSnap, "UnSnap", UniqueId);
            Messenger.AddMessageListener(OnUnStack, "UnStack", UniqueId);
            Messenger.AddMessageListener(OnSnapTo, "SnapTo", UniqueId);
            Messenger.AddMessageListener(OnStackOn, "StackOn", UniqueId);
            Messenger.AddMessageListener(OnConstrainConnections, "ConstrainConnections");
            Messenger.AddMessageListener(OnAssetCreationComplete, "MELoadedAndReady");
            Messenger.AddMessageListener(OnDirtyReset, "ME_ASSET_CLEAR_DIRTY");
            Messenger.AddMessageListener(OnWorldScaleUpdated, "WorldScaleUpdated");
            Messenger.AddMessageListener(OnScaleUpdated, "ScaleUpdated");
            Messenger.AddMessageListener(OnSetCopyType, "SetCopyType", UniqueId);
            Messenger.AddMessageListener(OnSetGroupCopy, "SetGroupCopy", UniqueId);
            Messenger.AddMessageListener(OnSetAttachCopy, "SetAttachCopy", UniqueId);
            Messenger.AddMessageListener(OnLockMoveMentToSelectPlane, "LockMoveMentToPlaneH", UniqueId);
            Messenger.AddMessageListener(OnLockMoveMentToSelectPlane, "LockMoveMentToPlaneV", UniqueId);
            Messenger.AddMessageListener(OnLockMoveMentToSelectPlane, "LockMoveMentToPlaneAll", UniqueId);
            Messenger.AddMessageListener(OnSnapEnabled, "SnapEnabled", UniqueId);
            Messenger.AddMessageListener(OnSnapDisabled, "SnapDisabled", UniqueId);
            Messenger.AddMessageListener(OnStackEnabled, "StackEnabled", UniqueId);
            Messenger.AddMessageListener(OnSetTapCreateMode, "SetTapCreateMode", UniqueId);
            // Filtered by "Assets" rather than by id, so every node fades together.
            Messenger.AddMessageListener(OnSetAlpha, "SetAlpha", "Assets");
            Messenger.AddMessageListener(OnDoubleTap, "DoubleTap");
            Messenger.AddMessageListener(OnSnapModeChange, "SnapModeChange", UniqueId);
            Messenger.AddMessageListener(OnMoveModeChange, "MoveModeChange", UniqueId);
            Messenger.AddMessageListener(OnMEClosing, "MEClosing");
        }

        /// <summary>
        /// Editor shutdown clears the shared static selection, registry and alpha, since statics
        /// outlive the scene.
        /// </summary>
        protected virtual void OnMEClosing(string eventFilter, object[] p)
        {
            SelectedNode = null;
            Alpha = 1;
            if (MultiSelectList.Count > 0)
                MultiSelectList.Clear();
            if (BaseNodeDictionary.Count > 0)
                BaseNodeDictionary.Clear();
            // Runs last and pushes this node if it is dirty; the InitComplete and floor checks
            // still apply to that push.
            UpdateSyncDataIfDirty();
        }

        protected void OnSnapModeChange(string eventFilter, object[] p)
        {
            // The mode name arrives as the second parameter and is parsed by SetSnapMode(string).
            string val = p.ParseParam<string>(1);
            SetSnapMode(val);
        }

        protected void OnMoveModeChange(string eventFilter, object[] p)
        {
            // The mode name arrives as the second parameter and is parsed by SetMoveMode(string).
            string val = p.ParseParam<string>(1);
            SetMoveMode(val);
        }

        /// <summary>
        /// Fallback for when no "SnappingMode" property is stored; starts as Edge.
        /// </summary>
        protected BaseNodeController.SnapMode _SnappingMode = BaseNodeController.SnapMode.Edge;
        public virtual BaseNodeController.SnapMode SnappingMode
        {
            get { return GetObjectProperty<BaseNodeController.SnapMode>("SnappingMode", _SnappingMode); }
            protected set
            {
                // Both the stored property and the fallback are written, so they agree.
                SetObjectProperty<BaseNodeController.SnapMode>("SnappingMode", value);
                _SnappingMode = value;
            }
        }

        /// <summary>
        /// Reads from the stored property, but the setter only updates the fallback field. A stored
        /// "MovingMode" value overrides any later SetMoveMode call.
        /// </summary>
        public virtual MoveMode MovingMode
        {
            get { return GetObjectProperty<MoveMode>("MovingMode", _MovingMode); }
            protected set { _MovingMode = value; }
        }

        public virtual void SetSnapMode(SnapMode mode)
        {
            // Does not update markers; only the string overload forwards to them.
            SnappingMode = mode;
        }

        /// <summary>
        /// "None" and "Off" both disable snapping, "Edge" picks edge mode, and any other string,
        /// including null, falls back to Center.
        /// </summary>
        public virtual void SetSnapMode(string mode)
        {
            switch(mode)
            {
                case "None":
                case "Off":
                    SetSnapMode(SnapMode.None);
                    break;
                case "Edge":
                    SetSnapMode(SnapMode.Edge);
                    break;
                default:
                    SetSnapMode(SnapMode.Center);
                    break;
            }

            foreach (BaseMorphMarkerNodeController marker in MorphMarkers)
            {
                if (marker != null)
                    marker.SetSnapMode(mode);
            }
        }

        public virtual void SetMoveMode(MoveMode mode)
        {
            // Only the fallback changes, so a stored "MovingMode" property still wins when the
            // mode is read.
            MovingMode = mode;
        }

        /// <summary>
        /// Unknown or null strings fall back to XZ. Markers get the raw string.
        /// </summary>
        public virtual void SetMoveMode(string mode)
        {
            switch (mode)
            {
                case "None":
                    SetMoveMode(MoveMode.None);
                    break;
                case "XY":
                    SetMoveMode(MoveMode.XY);
                    break;
                case "Y":
                    SetMoveMode(MoveMode.Y);
                    break;
                case "ClampDirection":
                    SetMoveMode(MoveMode.ClampDirection);
                    break;
                default:
                    SetMoveMode(MoveMode.XZ);
                    break;
            }

            foreach (BaseMorphMarkerNodeController marker in MorphMarkers)
            {
                if (marker != null)
                    marker.SetMoveMode(mode);
            }
        }

        public string ObjectType
        {
            // Reads as ControllerType when nothing is stored.
            get { return GetObjectProperty<string>("ObjectType", ControllerType); }
            set { SetObjectProperty<string>("ObjectType", value); }
        }

        /// <summary>
        /// Order matters: properties are deserialized before anything reads them, the sync id is
        /// set before listeners and registry entries are keyed on it, and layers load after
        /// properties. Exceptions are logged so one bad asset does not stop the load.
        /// </summary>
        public virtual void Init(BaseFactory factory, string uniqueID = "", string templateName = "", bool newNode = false)
        {
            try
            {
                // A missing template name, or one containing "Dynamic", marks the node dynamic;
                // dynamic nodes skip layer setup.
                if (string.IsNullOrEmpty(templateName) || templateName.Contains("Dynamic"))
                    IsDynamicObject = true;

                // Every node is made paintable, which also lets SetHighlight and RemoveHighlight
                // apply their materials.
                CollisionFX.Paintable = true;

                // Remembers the copy mode set on the component before Init, so deselection and the
                // copy-type events can return to it.
                OriginalCopyMode = CopyMode;

                // Converted once here; DragScale reads the result afterwards.
                MinimumMeters = MathUtils.InchesToMeters(MinimumInches);
                // Default drag-scale behaviour; SetDragScaleDelegate can replace it.
                _ScaleAndMove = DoScaleAndMove;
                // Properties load from the model's attribute string before any property getter
                // below, such as Hidden, Descriptors or layers, is read. A failure is only logged
                // and Init carries on with whatever loaded.
                if (!DeserializeAttributes(Node.Attributes))
                    Debug.LogWarning("Attributes Corrupt For Asset: " + templateName + " - " + Node.UuId);


                // Created once and held in a static, so all nodes share the same pivot.
                if (RotationParent == null)
                {
                    RotationParent = new GameObject("BaseNodeGroupRotationParent");
                }

                Factory = factory;
                // Null when there is no factory, as for dynamic instances.
                FactoryType = Factory?.FactoryIdentifier;
                TemplateName = templateName;
                SetMaterial = CollisionFX.NormalMaterial;
                CurrentNormalMaterial = CollisionFX.NormalMaterial;   // Saving the normal material since this can change when the object is painted

                BaseSnapPoint[] snapPoints = gameObject.GetComponentsInChildren<BaseSnapPoint>();
                foreach (BaseSnapPoint snapPoint in snapPoints)
                {
                    // Keyed by BehaviourId; SnappedProxyID refers to these keys.
                    SnapPoints[snapPoint.BehaviourId] = snapPoint;
                }

                // Removes any Rigidbody so physics never moves placed objects.
                Rigidbody rb = gameObject.GetComponentInChildren<Rigidbody>();
                if (rb != null)
                    Destroy(rb);

                // GetComponentInChildren also looks at this object itself, so a mesh filter here
                // comes first.
                OrgMeshFilter = GetComponentInChildren<MeshFilter>();
                // A serialized renderer list wins; the children are searched only when it is
                // empty.
                if(OrgMeshRenderer == null || OrgMeshRenderer.Length == 0)
                    OrgMeshRenderer = GetComponentsInChildren<MeshRenderer>();
                    
                Casement = GetComponentInChildren<NodeCasement>();
                    
                if (Casement != null)
                {
                    // The casement is given this node as its owner; Scale calls Prepare and
                    // WrapParent on it.
                    Casement.OriginalParentNode = this;
                }

                if (CollisionFX != null)
                {
                    if (OrgMeshRenderer != null && OrgMeshRenderer.Length > 0)
                    {
                        CurrentNormalColor = new Color[OrgMeshRenderer.Length];
                        for (int i = 0; i < OrgMeshRenderer.Length; i++)
                        {
                            try
                            {
                                // Records each renderer's starting colour so unhighlighting can
                                // restore it. Renderers whose material has no _Color keep the
                                // default colour.
                                if (OrgMeshRenderer[i].material.HasProperty("_Color"))
                                    CurrentNormalColor[i] = OrgMeshRenderer[i].material.color;
                            }
                            catch (Exception) { }
                        }

                        // Receivers, which have openings cut into them, use the first renderer's
                        // object as the mesh to cut.
                        if (CollisionFX.booleanType == CollisionEffects.BooleanType.Receiver)
                        {
                            MeshObject = OrgMeshRenderer[0].gameObject;
                        }
                    }
                    // Snap distance starts at 1 on every node. SnapTo doubles it and a failed
                    // collision check restores it.
                    CollisionFX.SnapDistance = 1.0f;
                    CollisionFX.OriginalSnapDistance = 1.0f;
                    CachedAlignment = CollisionFX.ScaleAlignment;
                }

                // An explicit id wins, otherwise the model's id is used. This must happen before
                // listeners are registered, because many of them filter by UniqueId.
                SetSyncID(string.IsNullOrEmpty(uniqueID) ? Node?.UuId : uniqueID);
                       
                RegisterEventListeners();
                // Marker controllers are created here, with ids built from the model id.
                InitMorphMarkers();
                AllActiveRenderers = GetComponentsInChildren<Renderer>();
                OriginalHeight = transform.position.y;
                // Until this line GetByID cannot find the node.
                BaseNodeDictionary[UniqueId] = this;
                // Applies the stored Hidden flag to the GameObject.
                gameObject.SetActive(!Hidden);

                // Runs after the properties have loaded, because layer ids come from the "layers"
                // property.
                InitLayers();

                // Loaded nodes rescale from stored unscaled values to the current world scale.
                // Snapped ones only record the scale and follow their parent.
                if (!newNode)
                {
                    if (IsSnapped)
                    {
                        AffectiveScale = BubblesAppManager.CurrentWorldScale;
                    }
                    ScaleToWorld(BubblesAppManager.CurrentWorldScale);
                    ShowDescriptors(Descriptors);
                }
                else
                {
                    AffectiveScale = BubblesAppManager.CurrentWorldScale;
                    // New nodes take the prefab name as display name. The sync this triggers is
                    // gated by InitComplete, which a fresh controller has not yet set.
                    BaseName = Node.prefabName;

                    if (LayerIDs != null && LayerIDs.Count > 0)
                    {
                        // A new node takes the lock and descriptor state of its first layer.
                        LockNode(Layers.Layer.GetLayerLockState(GetLayer()));
                        ShowDescriptors(Layers.Layer.GetLayerDescriptorState(GetLayer()));
                        Layers.Layer.ShowLayers(LayerIDs, true);
                    }

                    // Builds the quaternion directly from the stored x, y, z with w fixed at 1,
                    // without normalizing it.
                    transform.rotation = new Quaternion(CollisionFX.DefaultRotation.x, CollisionFX.DefaultRotation.y, CollisionFX.DefaultRotation.z, 1);

                    Layers.Layer.LocalRefreshLayers();
                    if (Layers.Layers.Instance != null)
                        Layers.Layers.Instance.ListAllLayers();

                    UpdateSyncData(true);
                }
            }
            catch (Exception e)
            {
                // An exception stops the rest of the setup but not the completion check below.
                Debug.LogException(e);
            }
            // Init is marked complete only once the floor is loaded; until then, sync updates are
            // suppressed.
            if (this != null && FloorManager.FloorLoadedAndReady)
                InitComplete = true;
        }
        private void OnEnable()
        {
            // A node reactivated while its stored Hidden flag is set is switched straight back
            // off.
            if (isActiveAndEnabled && Hidden)
            {
                gameObject.SetActive(!Hidden);
            }
        }
        /// <summary>
        /// After the scene loads, the stored snap parent and proxy are reconnected. When the parent
        /// is missing, the node searches nearby for a snap target and then for a stack base it
        /// rests on.
        /// </summary>
        public virtual void OnAssetCreationComplete(string messageName, params object[] p)
        {
            if (this != null && CollisionFX != null && CollisionFX.SelfCol != null)
            {
                // Restores the uncut mesh before the connections below are rebuilt.
                ResetMeshObject();

                if (Snapable)
                {
                    BaseNodeController snappedObject = GetByID(SnappedParentID);
                    if (snappedObject != null)
                    {
                        // The proxy is looked up on the reconnected parent by its stored behaviour
                        // id.
                        SnappedParentProxy = snappedObject.GetSnapPointByID(SnappedProxyID);
                    }

                    if (snappedObject == null)
                    {
                        // The stale id is cleared before searching nearby.
                        SnappedParentID = "";
                        Collider[] collisions = GetDetectedCollisions(CollisionFX.CollisionRadius);
                        if (collisions != null && collisions.Length > 0)
                        {
                            foreach (Collider collision in collisions)
                            {
                                // The overlap buffer is filled from the front, so the first null
                                // marks the end of the hits.
                                if (collision == null)
                                    break;
                                // Only targets whose axes match this node's forward, or its up
                                // axis for Top and Bottom snaps, are accepted;
                                // GetSnapForwardAligned also records which axis matched.
                                if (collision != null && collision.transform.TryGetComponent<BaseNodeController>(out var collisionController) 
                                    && collisionController != this 
                                    && collisionController.SnapPoint
                                    && GetSnapForwardAligned(collisionController))
                                {
                                    collisionController.InitCollision(this);
                                    // The loop does not stop at the first match, so when several
                                    // targets qualify the last one becomes the parent.
                                    SetSnapParent(collisionController);
                                    UpdateSnapEdgePoint();
                                }
                            }
                        }
                    }
                    else
                    {
                        snappedObject.InitCollision(this);
                        // Known parent: the link is restored with the stored proxy and the current
                        // offset is recorded, without moving the node.
                        SetSnapParent(snappedObject, SnappedParentProxy);
                        UpdateSnapEdgePoint();
                    }
                }
                if (CollisionFX != null)
                {
                    // Uses the component's flag rather than the stored Stackable property.
                    if (CollisionFX.Stackable && !IsSnapped)
                    {
                        Collider[] collisions = GetDetectedCollisions(CollisionFX.CollisionRadius);
                        if (collisions != null && collisions.Length > 0)
                        {
                            foreach (Collider collision in collisions)
                            {
                                if (collision == null)
                                    break;
                                if (collision != null && collision.transform.TryGetComponent<BaseNodeController>(out var collisionController) && collisionController != this)
                                {
                                    if (collisionController.Stackable ||
                                    collisionController.StackPoint)
                                    {
                                        // Stacks only when this node's bottom meets the other
                                        // node's top, within tolerance.
                                        if (collisionController.PositionAtTopEdge.y.FaultTolerantEquals(PositionAtBottomEdge.y))
                                        {
                                            collisionController.InitCollision(this);
                                            StackedParent = collisionController;
                                            // As with snapping, a later match replaces an earlier
                                            // one.
                                            UpdateSnapEdgePoint();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Rebuilds cuts now that the connections are restored.
                UpdateConnectedOperations();                
            }
            // Set even when the collider checks were skipped, so saving and syncing can start.
            InitComplete = true;
        }

        /// <summary>
        /// Empty hook for subclasses.
        /// </summary>
        public virtual void OnLayerLoadComplete(string messageName, params object[] p)
        {

        }

        /// <summary>
        /// With no markers set up, they are found by child name. With existing markers, list order
        /// is left, right, top, bottom. Controllers are made only when both left and right exist.
        /// </summary>
        protected virtual void InitMorphMarkers()
        {
            if (MorphMarkers.Count == 0)
            {
                LeftMarker = transform.Find("MorphMarkerL");
                RightMarker = transform.Find("MorphMarkerR");
                TopMarker = transform.Find("MorphMarkerT");
                BottomMarker = transform.Find("MorphMarkerB");
            }
            else
            {
                LeftMarker = (MorphMarkers.Count > 0) ? MorphMarkers[0].transform : null;
                RightMarker = (MorphMarkers.Count > 1) ? MorphMarkers[1].transform : null;
                TopMarker = (MorphMarkers.Count > 2) ? MorphMarkers[2].transform : null;
                BottomMarker = (MorphMarkers.Count > 3) ? MorphMarkers[3].transform : null;
            }

            if (LeftMarker != null && RightMarker != null)
            {
                // Marker ids are the parent's id plus the marker object name, so they stay unique
                // and stable across sessions.
                LeftMarkerController = GetInstance<BaseMorphMarkerNodeController>(LeftMarker.gameObject, Factory, Node?.UuId + "." + LeftMarker.name);
                RightMarkerController = GetInstance<BaseMorphMarkerNodeController>(RightMarker.gameObject, Factory, Node?.UuId + "." + RightMarker.name);
                // Only a fresh list gets the left and right controllers appended. Top and bottom
                // markers are found but get no controllers here.
                if (MorphMarkers.Count == 0)
                {
                    MorphMarkers.Add(LeftMarkerController);
                    MorphMarkers.Add(RightMarkerController);
                }

                // Markers use the parent's normal, highlight and transparent materials so they
                // look like the parent.
                LeftMarkerController.CollisionFX.NormalMaterial = CollisionFX.NormalMaterial;
                LeftMarkerController.CollisionFX.HighlightMaterial = CollisionFX.HighlightMaterial;
                LeftMarkerController.CollisionFX.TransparentMaterial = CollisionFX.TransparentMaterial;

                RightMarkerController.CollisionFX.NormalMaterial = CollisionFX.NormalMaterial;
                RightMarkerController.CollisionFX.HighlightMaterial = CollisionFX.HighlightMaterial;
                RightMarkerController.CollisionFX.TransparentMaterial = CollisionFX.TransparentMaterial;
            }
        }

        public virtual void OnInitNewNode(string messageName, params object[] p)
        {
            // Every node from the same factory receives this message; only the node whose
            // GameObject is parameter 0 reacts.
            GameObject nodeObject = p.ParseParam<GameObject>(0);
            if (gameObject == nodeObject)
            {
                bool selectNode = p.ParseParam<bool>(1);

                // Parameter 1 decides whether the new node is force-selected.
                if (selectNode)
                    Messenger.SendMessageImmediate("ME_NODE_FORCE_SELECT", NodeSyncComponent.UniqueId, "", UniqueId);
            }
        }

        /// <summary>
        /// Fades only transparent-capable nodes. Below 0.95 a transparent material is used. At 0.45
        /// or lower the collider turns solid, so fading objects stop being pass-through.
        /// </summary>
        private void OnSetAlpha(string eventFilter, object[] p)
        {
            if (OrgMeshRenderer != null && CollisionFX.Transparent)
            {
                bool reset = p.ParseParam<bool>(1);
                // A reset forces full opacity whatever parameter 0 says.
                float val = reset ? 1 : p.ParseParam<float>(0);
                // Alpha is static and reset to 1 before the check, so the last node to handle the
                // event decides the shared value.
                Alpha = 1;
                if (val < 0.95f)
                {
                    Alpha = val;
                    SetMaterial = IsSelected ? CollisionFX.HighlightTransparentMaterial : CollisionFX.TransparentMaterial;
                    Color c = SetMaterial.color;
                    // Keeps the alpha between 0.1 and 1.
                    c.a = MathUtils.Max(MathUtils.Min(val, 1), 0.1f);
                    SetMaterial.color = c;
                    if (BooleanRenderer != null)
                        BooleanRenderer.material = SetMaterial;

                    foreach (MeshRenderer renderer in OrgMeshRenderer)
                    {
                        renderer.material = SetMaterial;
                    }

                    if (val <= 0.45f)
                        CollisionFX.SelfCol.isTrigger = false;
                    else
                        CollisionFX.SelfCol.isTrigger = true;
                }
                else
                {
                    // Skipped when the normal material is already applied, so an opaque node is
                    // not touched again.
                    if (SetMaterial != CollisionFX.NormalMaterial)
                    {
                        // A selected node gets its highlight back, or the locked material if it is
                        // locked; others get the normal material.
                        SetMaterial =
                            IsSelected ?
                            Locked ? CollisionFX.LockedMaterial : CollisionFX.HighlightMaterial :
                            CollisionFX.NormalMaterial;


                        if(BooleanRenderer != null)
                            BooleanRenderer.material = SetMaterial;

                        // Restores every renderer.
                        foreach (MeshRenderer renderer in OrgMeshRenderer)
                        {
                            renderer.material = SetMaterial;
                        }

                        CollisionFX.SelfCol.isTrigger = true;
                    }
                }

                if (reset)
                    CollisionFX.SelfCol.enabled = true;
            }
        }

        /// <summary>
        /// When another user selects this node, the local selection drops, along with any nodes
        /// linked through its markers.
        /// </summary>
        protected virtual void OnSetUserIDSelectObject(string eventFilter, object[] p)
        {
            Guid userId = p.ParseParam<Guid>(0);
            if (userId != BasicContext.LocalClientID)
            {
                SelectNode(false, false);

                foreach (BaseMorphMarkerNodeController marker in MorphMarkers)
                {
                    if (marker != null && marker.IsLinked)
                    {
                        foreach (BaseMorphMarkerNodeController marker1 in marker.GetLinkedMarkers().Values)
                        {
                            // Owners of linked markers are deselected as well, so linked
                            // neighbours leave the local selection together with this node.
                            marker1.ParentNode.SelectNode(false, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A single node takes the full constrained move. A group moves by keeping each member's
        /// offset from this node. Height always stays the same.
        /// </summary>
        public virtual void OnMoved(string eventFilter, params object[] parameters)
        {
            if (IsSelected && !Locked && MovingMode != MoveMode.None)
            {
                // Parameters 0, 2 and 4 carry the target world position, the touch screen point
                // and the scaled touch position.
                Vector3 newPos = parameters.ParseParam<Vector3>(0);
                Vector2 touchScreenPoint = parameters.ParseParam<Vector2>(2);
                Vector2 touchScaledPosition = parameters.ParseParam<Vector2>(4);

                // Height is pinned here; only LockMovement's Y and XY modes can change it.
                newPos.y = transform.position.y;

                if (MultiSelectList.Count <= 1)
                {
                    // The screen point goes in as rawDelta and the scaled position as XYPos, so
                    // only the single-node path gets snapping and clamping.
                    AttemptMove(newPos, touchScreenPoint, null, touchScaledPosition, null);
                    AlignConstraints();
                }
                else
                {
                    Vector3 TransformPos = transform.position;
                    // Group members skip LockMovement and collision checks; GroupMove sets their
                    // positions directly.
                    GroupMove(newPos);
                    foreach (BaseNodeController node in MultiSelectList)
                    {
                        if (node != this)
                        {
                            // Offsets are taken from this node's position saved before it moved,
                            // so the group stays rigid.
                            Vector3 Delta = node.transform.position - TransformPos;
                            node.GroupMove(newPos + Delta);
                            // Marking each member as moving lets its own DoSelect commit the move
                            // on release.
                            node.IsMoving = true;
                        }
                    }
                }
                IsMoving = true;
            }
        }

        /// <summary>
        /// Deselects when the selection moves to something else. Markers of this node, the snap
        /// button and any id containing "Marker" are left alone.
        /// </summary>
        protected virtual void SelectChange(string SelectedId, BaseNodeController selectedNode = null)
        {
            if (IsSelected && SelectedId != "SnapButton" && !SelectedId.Contains("Marker"))
            {
                if (selectedNode != null)
                {
                    foreach (BaseMorphMarkerNodeController marker in MorphMarkers)
                    {
                        // When the new selection is one of this node's markers, the marker is
                        // marked selected and this node stays selected.
                        if (marker != null && marker.UniqueId == SelectedId)
                        {
                            marker.IsSelected = true;
                            return;
                        }
                    }
                }
                // In multi mode, choosing another node keeps this one selected; in single mode, or
                // when the new selection is not a node, this one deselects.
                if (selectedNode == null || NodeSelectMode != NodeSelectionMode.Multi)
                    SelectNode(false, false);
            }
        }

        /// <summary>
        /// On release after a drag, commits the move: the pivot is recentred, connections are
        /// re-checked and every moved node is pushed to the server. Without a drag, the tap toggles
        /// selection.
        /// </summary>
        public virtual void DoSelect(bool touchMoving)
        {
            if (!Hidden)
            {
                if (IsSelected)
                {
                    if (IsMoving)
                    {
                        IsMoving = false;

                        // Recentres the group pivot after the drag, so the next group rotation
                        // turns about the new centroid.
                        RotationParent.transform.position = CalculateCentroid(MultiSelectList);

                        // Not forced, so it does nothing while ConstrainConnections is on.
                        ResetConnections();

                        // Pushes this node; in a group every member pushes again below, this one
                        // included.
                        UpdateSyncData(true);

                        if (MultiSelectList.Count > 1)
                        {
                            foreach (var node in MultiSelectList)
                            {
                                node.UpdateSyncData(true);
                            }
                        }

                        if (SnappedParent != null)
                        {
                            // A cutter moved on a receiver asks the receiver to rebuild its cut.
                            if(CollisionFX.booleanType == CollisionEffects.BooleanType.Operator && SnappedParent.CollisionFX.booleanType == CollisionEffects.BooleanType.Receiver)
                                SnappedParent.UpdateConnectedOperations();
                        }
                    }
                    else
                    {
                        if (!touchMoving && NodeSelectMode == NodeSelectionMode.Multi)
                        {
                            // A tap on an already selected node in multi mode deselects it through
                            // SelectChange.
                            SelectChange(UniqueId);
                        }
                        else if (!touchMoving && NodeSelectMode == NodeSelectionMode.Single && MultiSelectList.Count > 1)
                        {
                            // In single mode, tapping one member of a remaining group shrinks the
                            // selection to just this node.
                            SelectNode();
                        }
                    }
                }
                else
                {
                    if (!touchMoving)
                    {
                        // GetIsSelected can refuse, in view-only mode or with a create popup open,
                        // which turns this into a deselect.
                        SelectNode(GetIsSelected());
                        ResetMarkers();
                    }
                }


                foreach (BaseMorphMarkerNodeController marker in MorphMarkers)
                {
                    if (marker != null)
                    {
                        // After any release, markers relink to snapped neighbours and recheck
                        // their own snaps.
                        marker.LinkSnappedMarkers(true, false);
                        marker.CheckMarkerSnap();
                    }
                }
            }
        }

        /// <summary>
        /// Stores the screen offset between touch and object centre, so drags keep the object under
        /// the finger without jumping.
        /// </summary>
        protected virtual void OnSelected(string eventFilter, params object[] p)
        {
            string whatAmI = eventFilter.ParseEventType();
            Vector2 TouchDownPosition = p.ParseParam<Vector2>(4);
            GameObject go = p.ParseParam<GameObject>(2);

            OffsetTouchDelta = Vector3.zero;
            OffsetTouchXYDelta = Vector2.zero;
            // Screen position of the pressed object from parameter 2, which can be a different
            // object from this node.
            Vector2 gameObjectXY = (Vector2)Camera.main.WorldToScreenPoint(go.transform.position);
            OffsetTouchXYDelta = TouchDownPosition - gameObjectXY;

        }

        /// <summary>
        /// Paint mode toggles paint only on the tapped node. Select mode decides whether this node
        /// handles the release or passes the selection on.
        /// </summary>
        protected virtual void OnSelectedUp(string eventFilter, params object[] p)
        {
            string selectedID = eventFilter.ParseEventType();

            if (SelectMode == SelectionMode.Select)
            {
                // In multi mode, releases on things that are not registered nodes are ignored; in
                // single mode every release is handled.
                if (GetByID(selectedID) != null || NodeSelectMode != NodeSelectionMode.Multi)
                {
                    bool TouchMoving = p.ParseParam<bool>(2);
                    BaseNodeController ActualDown = p.ParseParam<BaseNodeController>(4);

                    // Parameter 4 names the object actually pressed; null falls back to the main
                    // node.
                    if (ActualDown == null)
                        ActualDown = SelectedNode;

                    bool doSelect = false;
                    if (TouchMoving)
                    {
                        // After a group drag, every member in the selection treats the release as
                        // its own so each one commits its move.
                        if (MultiSelectList.Count > 1 && MultiSelectList.Contains(this) && MultiSelectList.Contains(ActualDown))
                        {
                            doSelect = true;
                        }
                        else if (SelectedNode == this)
                        {
                            // A single-node drag is committed only by the main node.
                            doSelect = true;
                        }
                    }
                    else
                    {
                        // A plain tap is handled only by the node that was tapped.
                        if (selectedID == UniqueId)
                        {
                            doSelect = true;
                        }
                    }
                    if (doSelect)
                    {
                        DoSelect(TouchMoving);
                    }
                    else if(!TouchMoving && IsSelected && !selectedID.Contains("Measurement"))
                    {
                        BaseNodeController Selecteds = p.ParseParam<BaseNodeController>(4);
                        SelectChange(selectedID, Selecteds);
                    }
                }

                // Cleared on every node after any select-mode release.
                IsMoving = false;
            }
            else if (selectedID == UniqueId)
            {
                // Paint mode: only the tapped node toggles its paint.
                if (Painted)
                {
                    UnPaintAsset();

                    Messenger?.SendMessageImmediate("ME_ASSET_NODE_Painted", UniqueId, this, false);
                }
                else
                {
                    PaintAsset(PaintModeColor);

                    Messenger?.SendMessageImmediate("ME_ASSET_NODE_Painted", UniqueId, this, true);
                }
            }
        }

        public static void UpdateAllNodes()
        {
            foreach (BaseNodeController node in BaseNodeDictionary.Values)
            {
                // Forced, so every node rechecks its attached objects even while
                // ConstrainConnections is on.
                node.ResetConnections(true);
            }
        }

        /// <summary>
        /// The list is copied and emptied before deselecting, because each SelectNode(false) would
        /// otherwise change the list while it is being looped over.
        /// </summary>
        public static void DeSelectAllNodes()
        {
            if (MultiSelectList != null && MultiSelectList.Count > 1)
            {
                BaseNodeController[] SelectArray = new BaseNodeController[MultiSelectList.Count];
                MultiSelectList.CopyTo(SelectArray, 0);
                MultiSelectList.Clear();

                foreach (BaseNodeController node in SelectArray)
                {
                    // Each SelectNode(false) now finds itself missing from the emptied list, so no
                    // chain of reselection starts.
                    node.SelectNode(false, false);
                }
                SelectedNode = null;
            }
            else if (SelectedNode != null)
            {
                // With one node or none in the list, deselecting the main node is enough.
                SelectedNode.SelectNode(false, false);
            }
        }

        /// <summary>
        /// Removes the node, its markers and everything attached to it. Nothing happens while the
        /// node is locked or while six or more nodes are selected.
        /// </summary>
        public virtual void DeleteNode()
        {
            if (MultiSelectList.Count < 6 && !Locked)
            {
                ClearFromLayers();
                // Taken out of the selection and the registry directly, without the reselect logic
                // of RemoveFromMultiSelectList.
                MultiSelectList.Remove(this);
                BaseNodeDictionary.Remove(UniqueId);
                NotifyDeselected();

                BaseMorphMarkerNodeController[] allMarkers = new BaseMorphMarkerNodeController[MorphMarkers.Count];
                MorphMarkers.CopyTo(allMarkers, 0);
                foreach (BaseMorphMarkerNodeController marker in allMarkers)
                {
                    if (marker != null)
                    {
                        // Each marker unlinks from its neighbours before being destroyed at once.
                        marker.UnLinkSnappedMarkers();
                        DestroyImmediate(marker.gameObject);
                    }
                }
                MorphMarkers.Clear();

                // Copied first, because deleting children changes ConnectedObjects through
                // RemoveConnection.
                BaseNodeController[] allObjects = new BaseNodeController[ConnectedObjects.Values.Count];
                ConnectedObjects.Values.CopyTo(allObjects, 0);
                foreach (BaseNodeController node in allObjects)
                {
                    if (node != null)
                    {
                        // Each child is unsnapped without a network message and then deleted under
                        // the same lock and count rules, so a locked child stays behind.
                        node.UnSnap(false);
                        node.DeleteNode();
                    }
                }

                BubbleMarker[] staticBubbles = CollisionFX.StaticBubbles;
                if (staticBubbles != null)
                {
                    for (int i = 0; i < staticBubbles.Length; i++)
                    {
                        // Bubble markers are deleted by message, using their model ids.
                        Messenger.SendMessageImmediate("ConfirmDeleteNode", staticBubbles[i]?.Node?.UuId );
                    }
                }

                // Removes this node from its parent's children, which also makes the parent
                // rebuild its cuts.
                if (SnappedParent != null)
                    SnappedParent.RemoveConnection(UniqueId);

                if (NodeSyncComponent != null)
                {
                    // Doors send extra door and properties messages before the model is deleted.
                    if (Node.PrefabName == "Door")
                    {
                        Messenger.SendMessage("TelneliaDoorLockUnlockDelete", Node.UuId);
                        Messenger.SendMessage("DoorSensorDelete", Node.UuId);
                        Messenger.SendMessage("PropertiesUpdate");
                    }
                    // Deleting the synced model goes through NodeSync.
                    NodeSyncComponent.DeleteMe();
                }

                Layers.Layer.LocalRefreshLayers();
                if (Layers.Layers.Instance != null)
                    Layers.Layers.Instance.ListAllLayers();
            }
        }

        /// <summary>
        /// Only a selected node, or a delete sent by a marker, removes itself. The wall follow-up
        /// runs only for a node that removed itself; the annotation follow-up runs whenever the
        /// count and lock checks pass.
        /// </summary>
        protected virtual void OnDeleteNode(string eventFilter, params object[] p)
        {
            if (MultiSelectList.Count < 6 && !Locked)
            {
                string sentFromMe = eventFilter.ParseEventName();
                string senderType = eventFilter.ParseEventSender();
                // A menu-bar delete reaches every node, so only selected nodes act on it.
                bool deleted = IsSelected || senderType == "MorphMarker";
                if (deleted)
                {
                    DeleteNode();
                }
                // The cached model is still readable after DeleteNode, so these follow-up checks
                // can run.
                if (Node.Type == NodeType.Asset)
                {
                    if (deleted && Node.PrefabName == "Wall")
                    {
                        Estimates.EstimateData.RemoveBaseNodeWall(this);
                        Messenger.SendMessage("PropertiesUpdate");
                    }
                    else if (Node.PrefabName == "AnnotationText" && !UserData.AnnotationExists())
                    {
                        Messenger.SendMessage("OnAllAnnotationsDeleted");
                    }
                }
            }
        }

        private void OnDeleteByTypeId(string eventFilter, object[] p)
        {
           // Filtered by this node's id, so no selection check is made; DeleteNode's lock and
           // count rules still apply.
           DeleteNode();
        }

        protected virtual void OnDeselectNode(string eventFilter, object[] parameters)
        {
            if (IsSelected)
            {
                // Stays selected when the event asks not to deselect or when the properties panel
                // is open.
                if (eventFilter.ParseEventType() == "DoNotForceDeselect" || PopupManager.PropertiesEnabled)
                {
                    return;
                }        
                SelectNode(false, false);
            }
        }

        /// <summary>
        /// Saves only once init and the floor are ready, and ignores saves this client sent itself.
        /// Save-all pushes only dirty nodes.
        /// </summary>
        protected virtual void OnSave(string eventFilter, object[] p)
        {
            if (this != null && InitComplete && FloorManager.FloorLoadedAndReady )
            {
                if (!BasicContext.IsMessageSenderMe(eventFilter.ParseEventSender()))
                {
                    if(eventFilter.ParseEventName() == "SaveAllNodes")
                    {
                        UpdateSyncDataIfDirty();
                    }
                    else
                    {
                        UpdateSyncData();
                    }

                    // Clears any move or rotate flags once saved.
                    ClearUpdatingState();
                }
            }
        }

        protected virtual void OnCheckCollisions(string eventFilter, object[] p)
        {
            // Ignores this client's own echoes; the recheck sends nothing to the network.
            if (!BasicContext.IsMessageSenderMe(eventFilter.ParseEventSender()))
            {
                CheckCollisions(false);
            }
        }

        /// <summary>
        /// Holds children while ArchiveConnections has detached them; RestoreConnections adds them
        /// back and empties it.
        /// </summary>
        protected List<BaseNodeController> ConnectionsArchive = new List<BaseNodeController>();

        public virtual void OnConstrainConnections(string eventFilter, object[] p)
        {
            ConstrainConnections = p.ParseParam<bool>(0);
        }

        public void OnDirtyReset(string eventFilter, object[] p)
        {
            // Rebuilds cuts from the original mesh.
            UpdateConnectedOperations(true);
        }

        /// <summary>
        /// An empty id applies the change to every node. The target height divided by each unscaled
        /// axis gives a ratio, and zero results become 1 so no axis collapses. The bottom stays
        /// anchored at y 0.
        /// </summary>
        private void OnScaleUpdated(string eventFilter, object[] p)
        {
            if (this != null)
            {
                string id = eventFilter.ParseEventType();
                if(string.IsNullOrEmpty(id) || id == UniqueId)
                {
                    if (ScaleHeight)
                    {
                        float height = p.ParseParam<float>(0);
                        Vector3 val = p.ParseParam<Vector3>(1);

                        if (height != 0)
                        {
                            // Example: height 3 with an unscaled x of 1.5 gives an x ratio of 2.
                            // val then multiplies each ratio, and a zero component in val leaves
                            // that axis unchanged.
                            float xScale = height / UnscaledSyncScale.x;
                            float yScale = height / UnscaledSyncScale.y;
                            float zScale = height / UnscaledSyncScale.z;

                            Vector3 scale = Vector3.Scale(val, new Vector3(xScale, yScale, zScale));
                            scale.x = scale.x == 0 ? 1 : scale.x;
                            scale.y = scale.y == 0 ? 1 : scale.y;
                            scale.z = scale.z == 0 ? 1 : scale.z;
                            var localScale = Vector3.Scale(transform.localScale, scale);
                            AnchorBottomYScale(localScale, 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Snapped nodes just record the new scale because they follow their parent; free nodes are
        /// repositioned and rescaled.
        /// </summary>
        private void OnWorldScaleUpdated(string eventFilter, object[] p)
        {
            if (this != null)
            {
                // The new world scale is parameter 1.
                float worldScale = p.ParseParam<float>(1);

                // Children are rechecked, forced, before this node moves.
                ResetConnections(true);

                if (IsSnapped)
                {
                    AffectiveScale = worldScale;
                }
                else
                {
                    ScaleToWorld(worldScale);
                }

                UpdateSyncData(true);
            }
        }

        /// <summary>
        /// World scale last applied to this node; the unscaled getters divide by it. It starts at
        /// 1.
        /// </summary>
        private float AffectiveScale = 1;

        /// <summary>
        /// Converts stored unscaled values to world scale. E.g. stored x 1.5 at world scale 2 gives
        /// local x 3. Must run before AffectiveScale is updated, since the unscaled getters divide
        /// by the old value.
        /// </summary>
        public void ScaleToWorld(float worldScale)
        {
            Vector3 syncPos = UnscaledSyncPosition;
            Vector3 sPos = new Vector3(syncPos.x * worldScale, syncPos.y, syncPos.z * worldScale);
            transform.localPosition = sPos;

            Vector3 syncScale = UnscaledSyncScale;
            if (ScalesWithWorld)
            {
                float x = (CollisionFX.WorldScaleAxis == CollisionEffects.axis.x || CollisionFX.WorldScaleAxis == CollisionEffects.axis.all) ? syncScale.x * worldScale : syncScale.x;
                float y = (CollisionFX.WorldScaleAxis == CollisionEffects.axis.y || CollisionFX.WorldScaleAxis == CollisionEffects.axis.all) ? syncScale.y * worldScale : syncScale.y;
                float z = (CollisionFX.WorldScaleAxis == CollisionEffects.axis.z || CollisionFX.WorldScaleAxis == CollisionEffects.axis.all) ? syncScale.z * worldScale : syncScale.z;

                Vector3 sSca = new Vector3(x, y, z);

                // Passes update as false; Scale still runs its own local sync update.
                Scale(sSca, false, true);
            }
            else if (Casement != null)
            {
                // A node with a casement is rescaled to its current size so the casement wraps it
                // again.
                Scale(transform.localScale, false, true);
            }

            AffectiveScale = worldScale;
        }

        /// <summary>
        /// Per node and public. QuickCopy forces Group whenever more than one node is selected, and
        /// the copy events change it.
        /// </summary>
        public CopyType CopyMode;
        /// <summary>
        /// Captured in Init; deselection and the copy events fall back to it.
        /// </summary>
        private CopyType OriginalCopyMode;
        /// <summary>
        /// p[0] picks Attach and p[1] picks Group, with Attach winning when both are true. Neither
        /// restores the mode captured at init.
        /// </summary>
        private void OnSetCopyType(string eventFilter, object[] p)
        {
            if (p.ParseParam<bool>(0) == true)
            {
                CopyMode = CopyType.Attach;
            }
            else if (p.ParseParam<bool>(1) == true)
            {
                CopyMode = CopyType.Group;
            }
            else
            {
                CopyMode = OriginalCopyMode;
            }
        }


        private void OnSetAttachCopy(string eventFilter, object[] p)
        {
            // Same rule as OnSetCopyType, with a single flag.
            if (p.ParseParam<bool>(0) == true)
            {
                CopyMode = CopyType.Attach;
            }
            else
            {
                CopyMode = OriginalCopyMode;
            }
        }

        private void OnSetGroupCopy(string eventFilter, object[] p)
        {
            if (p.ParseParam<bool>(0) == true)
            {
                // Same rule as OnSetAttachCopy, for group copies.
                CopyMode = CopyType.Group;
            }
            else
            {
                CopyMode = OriginalCopyMode;
            }
        }

        protected virtual void OnLockMoveMentToSelectPlane(string eventFilter, object[] p)
        {
            // Three event names share this handler, and the name picks the mode. They set only the
            // fallback, so a stored "MovingMode" property overrides them.
            string eventName = eventFilter.ParseEventName();
            switch(eventName)
            {
                case "LockMoveMentToPlaneH":
                    SetMoveMode(MoveMode.XZ);
                    break;
                case "LockMoveMentToPlaneV":
                    SetMoveMode(MoveMode.Y);
                    break;
                case "LockMoveMentToPlaneAll":
                    SetMoveMode(MoveMode.XY);
                    break;
            }
        }

        private void OnSnapEnabled(string eventFilter, object[] p)
        {
            // Snapping and stacking are made exclusive here; switching one off also unsnaps or
            // unstacks through the property setters.
            Snapable = true;
            Stackable = false;
        }

        private void OnSnapDisabled(string eventFilter, object[] p)
        {
            Snapable = false;
            Stackable = false;
        }

        private void OnStackEnabled(string eventFilter, object[] p)
        {
            Snapable = false;
            Stackable = true;
        }

        /// <summary>
        /// Window and door picks set the model to spawn and fall back to quick copy, so a double
        /// tap creates that model.
        /// </summary>
        private void OnSetTapCreateMode(string eventFilter, object[] p)
        {
            // Other modes, such as chain wall, stay as given and leave DoubleTapModel unchanged.
            DoubleTapMode = p.ParseParam<UIManager.TapCreateMode>(0);
            if (DoubleTapMode == UIManager.TapCreateMode.window)
            {
                DoubleTapModel = "Window";
                DoubleTapMode = UIManager.TapCreateMode.quickCopy;
            }
            else if (DoubleTapMode == UIManager.TapCreateMode.door)
            {
                DoubleTapModel = "Door";
                DoubleTapMode = UIManager.TapCreateMode.quickCopy;
            }
        }

        /// <summary>
        /// Empty hook for subclasses.
        /// </summary>
        protected virtual void AdjustSyncData() { }

        /// <summary>
        /// Set during drags and cleared on release, on save and by ClearUpdatingState.
        /// </summary>
        public bool IsMoving { get; protected set; } = false;
        public bool IsRotating { get; protected set; } = false;
        public bool IsStretching { get; protected set; } = false;
        /// <summary>
        /// Set at the end of SelectNode and cleared by NotifyDeselected.
        /// </summary>
        public bool IsSelected { get; protected set; } = false;

        public bool NetActive { get => NetCommActive; set => NetCommActive = value; }

        protected virtual void OnDoubleTap(string eventFilter, object[] p)
        {
            // A broadcast; only the main node acts, and not when parameter 0 names the node
            // itself.
            if (SelectedNode == this &&
                p.ParseParam<string>(0) != UniqueId)
            {
                // Parameter 2 carries the touch ray.
                Ray ray = p.ParseParam<Ray>(2);
                DoDoubleTap(ray);
            }
        }

        protected virtual void DoDoubleTap(Ray doubleTapTouchRay)
        {
            // Projects the ray onto a plane at this node's height minus OffsetYPosition, then
            // copies there without reselecting the original.
            Point3 Temp = SpacialFunctions.GetWorldPosition(doubleTapTouchRay, Bubbles_ME_Data.MEData.All3DHitMask, transform.position.y - OffsetYPosition);
            QuickCopy(Temp, false);
        }

        /// <summary>
        /// Casts from pos toward the parent and returns where the ray hits the parent, shifted back
        /// by the edge offset. Returns zero when the parent is not hit within the first 10 hits.
        /// </summary>
        protected virtual Vector3 ClampToLastCrossedParentEdge(Vector3 pos, Vector3 pointOnParent)
        {
            Vector3 offset = Vector3.zero;
            if (SnappingMode != SnapMode.Center)
            {
                // Outside Center mode both points shift by the gap from the parent's centre to its
                // front face, so the ray runs along that face; Backward flips the shift.
                offset = SnappedParent.transform.position - SnappedParent.PositionAtFrontEdge;
                switch(SnappedForwardAlignment)
                {
                    case ForwardAlignment.Backward:
                        offset = -offset;
                        break;
                    case ForwardAlignment.Forward:
                        break;
                    case ForwardAlignment.Left:
                        break;
                    case ForwardAlignment.Right:
                        break;
                }
                
                pos += offset;
                pointOnParent += offset;
            }
            RaycastHit[] hitData = new RaycastHit[10];
            // Up to 10 hits, in no guaranteed order; the first empty slot ends the list.
            Physics.RaycastNonAlloc(pos, (pointOnParent - pos).normalized, hitData);
            foreach (RaycastHit hit in hitData)
            {

                if (hit.transform == null)
                    break;


                if (hit.transform == SnappedParent.transform)
                {
                    // The offset is taken back out of the hit point, returning it to the face the
                    // caller asked about.
                    return hit.point - offset;
                }
            }
            return Vector3.zero;
        }

        /// <summary>
        /// Keeps a snapped object within its parent's top and bottom. Horizontally, if either end
        /// would pass the parent's ends, the move is cancelled and the current position kept, with
        /// the clamped height preserved.
        /// </summary>
        protected virtual Vector3 ClampToParent(Vector3 centerPos)
        {
            if (IsSnapped)
            {
                // Height this node's top would have if it were centred at centerPos.
                float inverseZ = centerPos.y + (PositionAtTopEdge.y - transform.position.y);
                // Parent's top, lowered by the casement width when a casement exists.
                float TopParent = SnappedParent.PositionAtTopEdge.y - ((Casement != null) ? CaseMentWidth : 0);
                // Height this node's bottom would have at centerPos.
                float inverseX = centerPos.y + (PositionAtBottomEdge.y - transform.position.y);
                float BottomParent = SnappedParent.PositionAtBottomEdge.y + ((Casement != null) ? CaseMentWidth : 0);

                // Parent's left and right ends, pulled in along this node's right axis by the
                // casement width or by a millimetre.
                Vector3 FrontParent = SnappedParent.PositionAtLeftEdge + ((Casement != null) ? transform.right.normalized * CaseMentWidth : transform.right.normalized * 0.001f);

                Vector3 BackParent = SnappedParent.PositionAtRightEdge - ((Casement != null) ? transform.right.normalized * CaseMentWidth : transform.right.normalized * 0.001f);
                
                if (inverseZ > TopParent)
                {
                    // Example: parent top at 2.5 and this node's top 0.5 above its centre caps the
                    // centre at 2.0.
                    centerPos.y = TopParent - (PositionAtTopEdge.y - transform.position.y);
                }
                else if (inverseX < BottomParent)
                {
                    centerPos.y = BottomParent - (PositionAtBottomEdge.y - transform.position.y);
                }

                float Validz = centerPos.y;
                
                Vector3 Front = centerPos + (PositionAtLeftEdge - transform.position);
                Vector3 Back = centerPos + (PositionAtRightEdge - transform.position);

                if (!TrigUtilities.IsPointCBetweenAB(FrontParent, BackParent, Front))
                {
                    
                    float Delta;
                    float frontDistance = Vector3.Distance(Front, FrontParent);
                    float backDistance = Vector3.Distance(Front, BackParent);

                    if (frontDistance < backDistance)
                        Delta = TrigUtilities.DistanceAlongDirectionBetweenAB(SnappedParent.transform.right, Front, FrontParent);
                    else
                        Delta = TrigUtilities.DistanceAlongDirectionBetweenAB(SnappedParent.transform.right, Front, BackParent);
                    centerPos = transform.position;
                }

                if (!TrigUtilities.IsPointCBetweenAB(FrontParent, BackParent, Back))
                {
                    float Delta;
                    float frontDistance = Vector3.Distance(Back, FrontParent);
                    float backDistance = Vector3.Distance(Back, BackParent);
                    

                    if (frontDistance < backDistance)
                        Delta = TrigUtilities.DistanceAlongDirectionBetweenAB(SnappedParent.transform.right, Back, FrontParent);
                    else
                        Delta = TrigUtilities.DistanceAlongDirectionBetweenAB(SnappedParent.transform.right, Back, BackParent);

                    centerPos = transform.position;
                }
            
                // The clamped height is put back even when the horizontal move was cancelled.
                centerPos.y = Validz;
            }
            return centerPos;
        }

        /// <summary>
        /// Turns a raw drag into a constrained target. A clamp direction projects the touch onto
        /// that axis. Y and XY modes, while snapped, raycast onto the parent and clamp to it. Other
        /// modes pass newPos through.
        /// </summary>
        protected virtual Vector3 LockMovement(Vector3 newPos, Vector2? rawDelta = null, Vector3? ClampDirectionVector = null, Vector2? XYPos = null, Transform trackingObject = null)
        {
            if (ClampDirectionVector != null)
            {
                Vector3 ClampDirection = (Vector3)ClampDirectionVector;
                // Applies the saved touch offset so the object does not jump to the finger.
                Vector2 OffsetCorrectedRay = (Vector2)XYPos - OffsetTouchXYDelta;
                newPos = transform.position;
                Ray camRay = Camera.main.ScreenPointToRay(OffsetCorrectedRay);
                RaycastHit[] hitData = new RaycastHit[10];
                // Hits are checked in array order until the tracking object is found; with no
                // match the node stays where it is.
                Physics.RaycastNonAlloc(camRay, hitData, Mathf.Infinity);
                foreach (RaycastHit hit in hitData)
                {

                    if (hit.transform == trackingObject)
                    {
                        newPos = hit.point;

                        float TravelPos = TrigUtilities.DistanceAlongDirectionBetweenAB(ClampDirection, trackingObject.position, newPos);
                        // Only the hit's distance along the clamp axis is kept, measured from the
                        // tracking object and applied from this node's current position.
                        newPos = transform.position + (ClampDirection * TravelPos);

                        break;
                    }
                }
            }
            else if (MovingMode == MoveMode.Y)
            {
                // Without a parent or a screen position, Y mode returns newPos unchanged.
                if (IsSnapped && XYPos != null)
                {
                    Vector2 OffsetCorrectedRay = (Vector2)XYPos - OffsetTouchXYDelta;
                    newPos = transform.position;
                    Ray camRay = Camera.main.ScreenPointToRay(OffsetCorrectedRay);
                    RaycastHit[] hitData = new RaycastHit[10];
                    Physics.RaycastNonAlloc(camRay, hitData);
                    foreach (RaycastHit hit in hitData)
                    {

                        if (hit.transform == null)
                            break;


                        if (hit.transform == SnappedParent.transform)
                        {
                            // Only the height follows the touch; x and z stay at the current
                            // position.
                            newPos.y = hit.point.y;
                            newPos = ClampToParent(newPos);
                            break;
                        }
                    }
                }
            }
            else if(MovingMode == MoveMode.XY)
            {
                if (IsSnapped && XYPos != null)
                {
                    Vector2 OffsetCorrectedRay = (Vector2)XYPos - OffsetTouchXYDelta;
                    newPos = transform.position;
                    Ray camRay = Camera.main.ScreenPointToRay(OffsetCorrectedRay);
                    RaycastHit[] hitData = new RaycastHit[10];
                    Physics.RaycastNonAlloc(camRay, hitData);
                    foreach (RaycastHit hit in hitData)
                    {

                        if (hit.transform == null)
                            break;


                        if (hit.transform == SnappedParent.transform)
                        {
                            // XY mode takes the full hit point on the parent, then clamps it.
                            newPos = hit.point;
                            newPos = ClampToParent(newPos);
                            break;
                        }
                    }
                }
            }

            return newPos;
        }

        public virtual void AttemptMove(Vector3 newPos, Vector2? rawDelta = null, Vector3? ClampDirectionVector = null, Vector2? XYPos = null, Transform trackingObject = null)
        {
            Vector3 movePos = LockMovement(newPos, rawDelta, ClampDirectionVector, XYPos, trackingObject);
            // Skips the move when the constraints leave the position unchanged.
            if (movePos != transform.position)
                Move(movePos, true);
        }

        /// <summary>
        /// Locked nodes ignore moves. After collisions, when a marker snaps and shifts, the whole
        /// node shifts by the same amount; only the first snapping marker is applied.
        /// </summary>
        public virtual void Move(Vector3 pos, bool checkCollisions = false)
        {
            if (!Locked)
            {
                transform.position = pos;

                if (checkCollisions)
                    CheckCollisions(false);

                foreach (BaseMorphMarkerNodeController marker in MorphMarkers)
                {
                    if (marker != null)
                    {
                        marker.UpdatePosition();

                        if (checkCollisions)
                        {
                            Vector3 beforePos = marker.transform.position;
                            marker.CheckMarkerSnap();
                            Vector3 markerDelta = marker.transform.position - beforePos;
                            if (markerDelta != Vector3.zero)
                            {
                                transform.position += markerDelta;
                                foreach (BaseMorphMarkerNodeController doubleMarker in MorphMarkers)
                                    doubleMarker.UpdatePosition();
                                break;
                            }
                        }
                    }
                }

                // Children follow once the final position is settled.
                AlignConstraints();
            }
        }

        public virtual void GroupMove(Vector3 pos)
        {
            if (!Locked)
            {
                // Markers move by the same delta instead of recomputing their positions; no
                // collision checks run.
                Vector3 Delta = pos - transform.position;
                transform.position = pos;
                foreach (BaseMorphMarkerNodeController marker in MorphMarkers)
                {
                    if (marker != null)
                        marker.GroupMove(Delta);
                }
                AlignConstraints();
            }
        }

        public virtual void Rotate(Vector3 axis, float angle, bool update = true)
        {
            if (MultiSelectList.Count <= 1)
            {
                transform.Rotate(axis, angle);
                // Reuses the quaternion overload for the follow-up updates.
                Rotate(transform.rotation);
            }
            else
            {
                GroupRotate(axis, angle, update);
            }
        }

        public virtual void Rotate(Quaternion rot, bool update = true)
        {
            if (MultiSelectList.Count <= 1)
            {
                transform.rotation = rot;

                // Records the new rotation relative to any parent before the children realign.
                UpdateRotationDelta();
                foreach (BaseMorphMarkerNodeController marker in MorphMarkers)
                {
                    // Linked markers stay where they are.
                    if (marker != null && !marker.IsLinked)
                        marker.UpdatePosition();
                }
                AlignConstraints();

                // Rotation moves cutters, so cuts are rebuilt here and on other clients.
                NetworkUpdateConnectedOperations(true);
                UpdateSyncData();
            }
            else
            {
                GroupRotate(rot, update);
            }
        }


        /// <summary>
        /// Members are parented to the shared pivot for the rotation and then put back on their own
        /// parents, so they keep their relative layout.
        /// </summary>
        public virtual void GroupRotate(Vector3 axis, float angle, bool update = true)
        {
            Dictionary<Transform, Transform> parents = new Dictionary<Transform, Transform>();
            foreach (BaseNodeController node in MultiSelectList)
            {
                // Each member's original parent is saved so it can be restored exactly.
                parents[node.transform] = node.transform.parent;
                node.transform.parent = RotationParent.transform;
            }

            // Rotating the pivot carries every member with it.
            RotationParent.transform.Rotate(axis, angle);

            foreach (Transform xform in parents.Keys)
            {
                xform.parent = parents[xform];
            }

            foreach (BaseNodeController node in MultiSelectList)
            {
                foreach (BaseMorphMarkerNodeController marker in node.MorphMarkers)
                {
                    if (marker != null && !marker.IsLinked)
                        marker.UpdatePosition();
                }
                node.AlignConstraints();

                node.NetworkUpdateConnectedOperations(true);
                node.UpdateSyncData();
            }
        }

        public virtual void GroupRotate(Quaternion rot, bool update = true)
        {
            Dictionary<Transform, Transform> parents = new Dictionary<Transform, Transform>();
            foreach (BaseNodeController node in MultiSelectList)
            {
                parents[node.transform] = node.transform.parent;
                node.transform.parent = RotationParent.transform;
            }

            // Sets the pivot's rotation outright instead of adding to it, so members turn by the
            // difference from the pivot's previous rotation.
            RotationParent.transform.rotation = rot;

            foreach (Transform xform in parents.Keys)
            {
                xform.parent = parents[xform];
            }

            foreach (BaseNodeController node in MultiSelectList)
            {
                foreach (BaseMorphMarkerNodeController marker in node.MorphMarkers)
                {
                    if (marker != null && !marker.IsLinked)
                        marker.UpdatePosition();
                }
                node.AlignConstraints();

                node.NetworkUpdateConnectedOperations(true);
                node.UpdateSyncData();
            }
        }

        /// <summary>
        /// Any casement is prepared before the scale changes and wrapped to the new size after.
        /// Bubbles get the inverse scale so they keep their size on screen.
        /// </summary>
        public virtual void Scale(Vector3 scale, bool update = true, bool notify = true)
        {
            if (Casement != null)
            {
                Casement.Prepare();
            }

            Vector3 before = transform.localScale;
            // before is kept for the casement wrap at the end.
            transform.localScale = scale;

            Vector3 after = transform.localScale;

            if (CollisionFX.StaticBubbles != null)
            {
                for (int b = 0; b < CollisionFX.StaticBubbles.Length; b++)
                {
                    var bubblesT = CollisionFX.StaticBubbles[b].transform;

                    // Division by zero when any axis of the new scale is 0.
                    Vector3 parentScaleInverse = new Vector3(1 / after.x, 1 / after.y, 1 / after.z);
                    Quaternion bubblesRotation = bubblesT.localRotation;

                    bubblesT.localScale = Quaternion.Inverse(bubblesRotation) * parentScaleInverse;
                }
            }

            // A cutter on a receiver rechecks its snap and tells the receiver to rebuild the cut.
            if (CollisionFX.booleanType == CollisionEffects.BooleanType.Operator &&  SnappedParent != null)
            {
                CheckCollisions(true);
                SnappedParent.NetworkUpdateConnectedOperations(true);
            }

            AlignConstraints();
            NetworkUpdateConnectedOperations(true);

            ResetMarkers();
            // A local sync update only; the update and notify parameters do not change what this
            // method does.
            UpdateSyncData();

            if (Casement != null)
            {
                Casement.WrapParent(before, transform.localScale);
            }
        }


        public delegate void ScaleAndMoveDelegate(Vector3 newCenter, Vector3 newScale, CollisionEffects.EdgeType dragEdge, bool update = true);

        /// <summary>
        /// Set to DoScaleAndMove in Init and null before that, so invoking it earlier throws.
        /// </summary>
        private ScaleAndMoveDelegate _ScaleAndMove = null;

        public void SetDragScaleDelegate(ScaleAndMoveDelegate scaleAndMove)
        {
            _ScaleAndMove = scaleAndMove;
        }

        /// <summary>
        /// Rejects drags that would shrink any axis below the minimum, set at Init from
        /// MinimumInches.
        /// </summary>
        public void DragScale(Vector3 newCenter, Vector3 newScale, CollisionEffects.EdgeType dragEdge, bool update = true)
        {
            if (newScale.x >= MinimumMeters && newScale.y >= MinimumMeters && newScale.z >= MinimumMeters)
            {
                _ScaleAndMove.Invoke(newCenter, newScale, dragEdge, update);
            }
        }

        protected virtual void DoScaleAndMove(Vector3 newCenter, Vector3 newScale, CollisionEffects.EdgeType dragEdge, bool update = true)
        {
            if (transform.localScale != newScale)
            {
                // Scales first, then moves without collision checks; each step is skipped when
                // already at the target. dragEdge is not used here.
                Scale(newScale, update, false);
            }

            if (transform.position != newCenter)
            {
                Move(newCenter, false);
            }
        }

        /// <summary>
        /// Connections are detached while scaling so children and cuts do not follow the stretch,
        /// then reattached and re-checked.
        /// </summary>
        public void AnchorBottomYScale(Vector3 scale, float bottomAnchorPositionY = 0, bool update = true)
        {
            ArchiveConnections();
            Scale(scale, update);
            // Example: bottom at y 0.2 after scaling with an anchor of 0 drops the node by 0.2.
            AnchorYPosition(bottomAnchorPositionY);
            RestoreConnections();
            ResetConnections(true);
            UpdateSyncData();
        }

        protected void AnchorYPosition(float anchorY = 0)
        {
            float delta = PositionAtBottomEdge.y - anchorY;
            transform.position = new Vector3(transform.position.x, transform.position.y - delta, transform.position.z);
            ResetMarkers();
        }

        /// <summary>
        /// Limits movement along the object's right axis so it stays within its parent, less the
        /// casement width. The limits swap when it faces the opposite way.
        /// </summary>
        private Vector3 CheckSnappedBounds (Vector3 newPos)
        {
            Vector3 BoundsDeltaPos = Vector3.zero;
            float Delta;
            Vector3 Direction = transform.right;
            // Requested travel along this node's right axis.
            Delta = TrigUtilities.DistanceAlongDirectionBetweenAB(Direction, transform.position, newPos);
            float FrontMax = Delta;
            float BackMax = Delta;

            // An exact vector comparison decides whether this node faces the same way as its
            // parent.
            if (transform.right.normalized == SnappedParent.transform.right.normalized)
            {
                float FrontParent = TrigUtilities.DistanceAlongDirectionBetweenAB(Direction, PositionAtLeftEdge, SnappedParent.PositionAtLeftEdge);
                float BackParent = TrigUtilities.DistanceAlongDirectionBetweenAB(Direction, PositionAtRightEdge, SnappedParent.PositionAtRightEdge);
                FrontMax = FrontParent + CaseMentWidth;
                BackMax = BackParent - CaseMentWidth;
            }
            else
            {
                float FrontParent = TrigUtilities.DistanceAlongDirectionBetweenAB(Direction, PositionAtRightEdge, SnappedParent.PositionAtLeftEdge);
                float BackParent = TrigUtilities.DistanceAlongDirectionBetweenAB(Direction, PositionAtLeftEdge, SnappedParent.PositionAtRightEdge);
                FrontMax = BackParent - CaseMentWidth;
                BackMax = FrontParent + CaseMentWidth;
            }

            // Positive travel is capped at BackMax and negative travel at FrontMax; a limit
            // already on the wrong side clamps the travel to 0.
            if (Delta > 0)
            {
                if (Delta > BackMax)
                    Delta = BackMax < 0 ? 0 : BackMax;
            }
            else
            {
                if (Delta < FrontMax)
                    Delta = FrontMax > 0 ? 0 : FrontMax;
            }

            BoundsDeltaPos += Direction * Delta;
            return BoundsDeltaPos;
        }

        /// <summary>
        /// Restores the stored offset from the parent after the parent moves. Stacked nodes sit on
        /// the parent's top and keep their relative rotation. Nodes stacked on this one are
        /// realigned recursively.
        /// </summary>
        public virtual void RealignToParent()
        {
            if (IsSnapped || IsStacked)
            {
                // A selected child is deselected whenever its parent realigns it.
                if (IsSelected)
                    SelectNode(false, false);

                BaseNodeController parent = (IsSnapped) ? SnappedParent : StackedParent;

                // Rebuilds the parent's rotation applied to SnapEdgePoint one axis at a time,
                // turning the stored local offset back into world space.
                Vector3 PivotTranslation = SnapEdgePoint.x * parent.transform.right;
                
                Vector3 PivotForward = SnapEdgePoint.z * parent.transform.forward;

                Vector3 pivotLength = SnapEdgePoint.y * parent.transform.up;
                Vector3 inverseTranslation = PivotTranslation + PivotForward + pivotLength;
   
                Vector3 newLocalPosition = parent.transform.position + inverseTranslation;
                if (IsSnapped)
                {
                    // Called with zero only to reapply the facing; the returned point is ignored.
                    AlignSnap(Vector3.zero);
                    if (IsSnappedVertical)
                        transform.rotation *= Quaternion.Inverse(transform.rotation) * SnappedRotationDelta;
                }
                else
                {
                    // Stacked children sit exactly on the parent's top.
                    newLocalPosition.y = parent.PositionAtTopEdge.y;
                    transform.rotation = parent.transform.rotation * StackedRotationDelta;
                }
                transform.position = newLocalPosition;
                

                foreach (BaseNodeController child in ConnectedObjects.Values)
                {
                    // Only stacked children recurse from here; other children are moved through
                    // AlignConstraints.
                    if (child.IsStacked)
                        child.RealignToParent();
                }
            }
        }

        /// <summary>
        /// Faces the object to match the snap target. Top and bottom edges tip it 90 degrees to
        /// stand flat against the target, and snapPoint.y is raised so it does not sink below that
        /// edge.
        /// </summary>
        public virtual Vector3 AlignSnap(Vector3 snapPoint)
        {
            // A snap point proxy, when set, supplies the axes instead of the parent.
            Transform SnapTransform = (SnappedParentProxy != null) ? SnappedParentProxy.transform : SnappedParent.transform;
            float offsetY = 0;
            switch (SnappedForwardAlignment)
            {
                case ForwardAlignment.Left:
                    transform.forward = -SnapTransform.right;
                    break;
                case ForwardAlignment.Right:
                    transform.forward = SnapTransform.right;
                    break;
                case ForwardAlignment.Forward:
                    transform.forward = SnapTransform.forward;
                    break;
                case ForwardAlignment.Backward:
                    transform.forward = -SnapTransform.forward;
                    break;
            }

            // For other edges offsetY stays at the current height, so the check below never raises
            // snapPoint.
            offsetY = transform.position.y;

            switch (CollisionFX.SnapEdge)
            {
                case CollisionEffects.EdgeType.Top:
                    transform.Rotate(Vector3.right, -90);
                    offsetY = Math.Abs(PositionAtBackEdge.y - transform.position.y);
                    CollisionFX.SnappedAlignment = CollisionEffects.Alignment.Vertical;
                    break;
                case CollisionEffects.EdgeType.Bottom:
                    transform.Rotate(Vector3.right, 90);
                    offsetY = Math.Abs(PositionAtFrontEdge.y - transform.position.y);
                    CollisionFX.SnappedAlignment = CollisionEffects.Alignment.Vertical;
                    break;
                default:
                    CollisionFX.SnappedAlignment = CollisionEffects.Alignment.Horizontal;
                    break;
            }
            if (transform.position.y < offsetY)
                snapPoint.y = offsetY;

            return snapPoint;
        }

        /// <summary>
        /// Undoes the 90-degree tip from AlignSnap and drops the object to y 0.
        /// </summary>
        protected virtual void RevertSnapAlignment()
        {
            switch (CollisionFX.SnapEdge)
            {
                case CollisionEffects.EdgeType.Top:
                    transform.position = new Vector3(transform.position.x, 0, transform.position.z);
                    transform.Rotate(Vector3.right, 90);
                    break;
                case CollisionEffects.EdgeType.Bottom:
                    transform.position = new Vector3(transform.position.x, 0, transform.position.z);
                    transform.Rotate(Vector3.right, -90);
                    break;
            }
        }

        /// <summary>
        /// Compares exact vector equality, so the alignment is found only when the forward matches
        /// one of the parent's axes exactly. A proxy always counts as Forward.
        /// </summary>
        protected virtual bool SetSnapAlignment(BaseNodeController snapBase, Vector3? snapForward)
        {
            bool ret = false;
            if (SnappedParentProxy != null)
            {
                SnappedForwardAlignment = ForwardAlignment.Forward;
                ret = true;
            }
            else if (snapForward == snapBase.transform.forward)
            {
                SnappedForwardAlignment = ForwardAlignment.Forward;
                ret = true;
            }
            else if (snapForward == -snapBase.transform.forward)
            {
                SnappedForwardAlignment = ForwardAlignment.Backward;
                ret = true;
            }
            else if (snapForward == snapBase.transform.right)
            {
                SnappedForwardAlignment = ForwardAlignment.Right;
                ret = true;
            }
            else if (snapForward == -snapBase.transform.right)
            {
                SnappedForwardAlignment = ForwardAlignment.Left;
                ret = true;
            }

            // When false, SnappedForwardAlignment keeps its previous value.
            return ret;
        }

        private bool GetSnapForwardAligned(BaseNodeController snapBase, Vector3? snapForward = null)
        {
            // Top and Bottom snaps compare the up axis instead of forward, matching the 90-degree
            // tip in AlignSnap.
            if(snapForward == null)
                snapForward = transform.forward;
            switch (CollisionFX.SnapEdge)
            {
                case CollisionEffects.EdgeType.Top:
                    snapForward = transform.up;
                    break;
                case CollisionEffects.EdgeType.Bottom:
                    snapForward = transform.up;
                    break;
            }
            return SetSnapAlignment(snapBase, snapForward);
        }

        private Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Vector3 angles)
        {
            Vector3 dir = point - pivot; // get point direction relative to pivot
            dir = Quaternion.Euler(angles) * dir; // rotate it
            point = dir + pivot; // calculate rotated point
            return point;
        }

        /// <summary>
        /// Attached children follow this node when ConstrainConnections is on; the snap offset is
        /// stored again afterwards.
        /// </summary>
        public virtual void AlignConstraints()
        {
            if (ConstrainConnections)
            {
                foreach (BaseNodeController child in ConnectedObjects.Values)
                {
                    if (child != null)
                        child.RealignToParent();
                }
            }
            // Recording the offset after a move stops the next RealignToParent from pulling this
            // node back.
            if (IsSnapped)
                UpdateSnapEdgePoint();
        }
        #region Paint
        public bool Painted
        {
            get;
            protected set;
        } = false;

        public static void PaintAssets(List<BaseNodeController> assets, Color? c)
        {
            // A single unlit material is created and shared by every node in the list; a null
            // colour paints each node with its current highlight.
            Material m = null;
            if (c != null)
            {
                m = new Material(Shader.Find("Universal Render Pipeline/Unlit"));
                m.color = (Color)c;
            }
            PaintAssets(assets, m);
        }

        public static void PaintAssets(List<BaseNodeController> assets, Material m = null)
        {
            foreach (BaseNodeController node in assets)
            {
                node.PaintAsset(m);
            }
        }

        public virtual void PaintAsset(Color? c)
        {
            // Creates a new material on every call.
            Material m = null;
            if (c != null)
            {
                m = new Material(Shader.Find("Universal Render Pipeline/Unlit"));
                m.color = (Color)c;
            }
            PaintAsset(m);
        }

        /// <summary>
        /// A null material reuses the current highlight, which also becomes the node's normal
        /// material. Painting shows the node even when hidden.
        /// </summary>
        public void PaintAsset(Material m = null)
        {
            // Chained assignment: the previous highlight becomes both the paint and the new normal
            // material.
            if (m == null)
                m = CurrentNormalMaterial = Highlight;
            else
                CurrentNormalMaterial = m;
            SetHighlight(m);
            Painted = true;
            if (Hidden)
                gameObject.SetActive(true);
        }

        public void PaintAssetsByControllerType(string controllerType, Color? c)
        {
            PaintAssets(GetBaseNodesByControllerType(controllerType), c);
        }


        public virtual void UnPaintAsset()
        {
            // Hidden nodes that painting had shown go back to inactive.
            CurrentNormalMaterial = CollisionFX.NormalMaterial;
            RemoveHighlight();
            Painted = false;
            if (Hidden)
                gameObject.SetActive(false);
        }

        public static void UnPaintAssets(List<BaseNodeController> assets = null)
        {
            // No list means every registered node.
            if(assets == null)
                assets = GetBaseNodes<BaseNodeController>();
            foreach (BaseNodeController node in assets)
            {
                node.UnPaintAsset();
            }
        }

        public static void UnPaintAssetByControllerType(string controllerType)
        {
            UnPaintAssets(GetBaseNodesByControllerType(controllerType));
        }
        #endregion

        /// <summary>
        /// With no material given, the highlight picks transparent or opaque, and locked or normal,
        /// from alpha and lock state. Connected objects are highlighted with this node and lose
        /// their own selection.
        /// </summary>
        public void SetHighlight(Material m = null)
        {
            Highlight = m;
            if (Highlight == null)
                if (CollisionFX.Transparent)
                    Highlight = Alpha < 0.95f ?
                        Locked ? CollisionFX.LockedTransparentMaterial : CollisionFX.HighlightTransparentMaterial
                        : Locked ? CollisionFX.LockedMaterial : CollisionFX.HighlightMaterial;
                else
                    Highlight = Locked ? CollisionFX.LockedMaterial : CollisionFX.HighlightMaterial;
            // Init makes every node paintable, so this block normally runs.
            if (CollisionFX.GroupHighlight || CollisionFX.Paintable)
            {
                if (Highlight != null)
                {
                    if (OrgMeshRenderer != null)
                    {
                        foreach (MeshRenderer mesh in OrgMeshRenderer)
                        {
                            mesh.material = Highlight;
                        }
                    }
                    if (BooleanRenderer != null)
                    {
                        BooleanRenderer.material = Highlight;
                    }
                }
                else
                {
                    // With no material, each renderer is tinted with the default selection colour,
                    // or the locked one; failures on single renderers are ignored.
                    if (OrgMeshRenderer != null)
                    {
                        for (int i = 0; i < OrgMeshRenderer.Length; i++)
                        {
                            try
                            {
                                OrgMeshRenderer[i].material.color = Locked ? DesignWithBubblesService.Instance.DefaultLockedAssetSelectionColor : DesignWithBubblesService.Instance.DefaultAssetSelectionColor;
                            }
                            catch (Exception){}
                        }
                    }
                }
                if (ConstrainConnections)
                {
                    foreach (BaseNodeController node in ConnectedObjects.Values)
                    {
                        if (node != null)
                        {
                            // A child cannot stay separately selected while its parent is
                            // highlighted.
                            if (node.IsSelected)
                                node.SelectNode(false, false);
                            // Children choose their own highlight material from their own lock
                            // state and the shared alpha.
                            node.SetHighlight();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Restores the normal material, or the transparent one when faded. Connected objects that
        /// are not selected are restored too.
        /// </summary>
        public void RemoveHighlight()
        {
            Material mat;
            if (CollisionFX.Transparent)
                mat = Alpha < 0.95f ? CollisionFX.TransparentMaterial : CurrentNormalMaterial;
            else
                mat = CurrentNormalMaterial;

            if (mat == null)
            {
                // Falls back to the component's normal material.
                mat = CollisionFX.NormalMaterial;
            }

            if (CollisionFX.GroupHighlight || CollisionFX.Paintable)
            {
                if (mat != null)
                {
                    if (OrgMeshRenderer != null)
                    {
                        foreach (MeshRenderer mesh in OrgMeshRenderer)
                        {
                            mesh.material = mat;
                        }
                    }
                    if (BooleanRenderer != null)
                    {
                        BooleanRenderer.material = mat;
                    }
                }
                else
                {
                    if (OrgMeshRenderer != null)
                    {
                        for (int i = 0; i < OrgMeshRenderer.Length; i++)
                        {
                            // Restores the colours recorded in Init, renderer by renderer.
                            OrgMeshRenderer[i].material.color = CurrentNormalColor[i];
                        }
                    }
                }

                if (ConstrainConnections)
                {
                    foreach (BaseNodeController node in ConnectedObjects.Values)
                    {
                        if (node != null && !node.IsSelected)
                        {
                            node.RemoveHighlight();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// First auto layer the node joined; RemoveAllAutoLayers clears it.
        /// </summary>
        public string AutoLayer { get; set; } = null;

        public Transform LeftMarker { get; private set; }
        public Transform RightMarker { get; private set; }
        public Transform TopMarker { get; private set; }
        public Transform BottomMarker { get; private set; }
        /// <summary>
        /// Ordered left, right, top, bottom when filled before InitMorphMarkers; otherwise the left
        /// and right controllers are appended there.
        /// </summary>
        public List<BaseMorphMarkerNodeController> MorphMarkers = new List<BaseMorphMarkerNodeController>();

        public BaseMorphMarkerNodeController LeftMarkerController { get; private set; }
        public BaseMorphMarkerNodeController RightMarkerController { get; private set; }
        public BaseMorphMarkerNodeController TopMarkerController { get; private set; }
        public BaseMorphMarkerNodeController BottomMarkerController { get; private set; }

        public virtual void ResetMarkers()
        {
            // Repositions every marker after the parent's pose has changed.
            foreach (BaseMorphMarkerNodeController marker in MorphMarkers)
            {
                if (marker != null)
                    marker.UpdatePosition();
            }
        }

        public virtual void UpdateMarkers(bool clearLinks = false, bool sendToNetwork = true)
        {
            // Only a selected, unlocked node shows its markers and relinks them.
            if (IsSelected && !Locked)
            {
                foreach (BaseMorphMarkerNodeController marker in MorphMarkers)
                {
                    if (marker != null)
                    {
                        marker.SetVisible(true);
                        marker.LinkSnappedMarkers(clearLinks, sendToNetwork);
                    }
                }
            }
        }
        

        public Vector3 CollisionCheckPoint
        {
            get
            {
                // The getter also writes the Init height into the stored point before returning
                // it.
                LastCollisionCheckPoint.y = OriginalHeight;
                return LastCollisionCheckPoint;
            }
        }

        /// <summary>
        /// Registers the other node as connected when it can snap or stack onto this one. Walls
        /// also report doors snapped to them.
        /// </summary>
        protected virtual void InitCollision(BaseNodeController collisionObject)
        {
            // Same rules as RegisterCollision, but it only links and moves nothing.
            bool canSnap = collisionObject.Snapable && CollisionFX.IsSnapPoint;
            bool canStack = collisionObject.Stackable && (CollisionFX.Stackable || CollisionFX.IsStackPoint);

            if (canSnap || canStack)
            {
                AddConnectedObject(collisionObject);
                UpdateConnectedOperations();

                // A door found on a wall sends an extra snapped message.
                if (ControllerType == "Wall" && collisionObject.ControllerType == "Door")
                    Messenger.SendMessage("TelneliaDoorLockOrUnlockSetSnapped", collisionObject.Node.UuId, "", true);
            }
        }

        /// <summary>
        /// Tries to snap or stack collisionObject onto this node. A snap uses the nearest face
        /// line, or the centre line for a cut through a receiver. Returns true when within snap
        /// distance and an action ran.
        /// </summary>
        public virtual bool RegisterCollision(BaseNodeController collisionObject, Vector3 newPos)
        {
            bool found = false;

            if (collisionObject != null)
            {
                bool canSnap = collisionObject.Snapable && CollisionFX.IsSnapPoint;
                bool canStack = collisionObject.Stackable && (CollisionFX.Stackable || CollisionFX.IsStackPoint);

                if (canSnap || canStack)
                {
                    // A node snapped elsewhere cannot be taken over.
                    if (collisionObject.SnappedParent != null && collisionObject.SnappedParent != this)
                        return false;

                    // Any existing link is dropped first; SnapTo or StackOn adds it back if the
                    // snap succeeds.
                    ConnectedObjects.Remove(collisionObject.UniqueId);

                    Vector3 pos = newPos;
                    Vector3 snapClosestPoint = pos;
                    Vector3 snapForward = collisionObject.transform.forward;
                    float snapDistance = collisionObject.CollisionFX.SnapDistance;
                    float trigDistance = snapDistance + 1;

                    if (canSnap)
                    {
                        snapForward = transform.forward;
                        if (collisionObject.CollisionFX.SnapEdge == CollisionEffects.EdgeType.Front && collisionObject.CollisionFX.booleanType == CollisionEffects.BooleanType.Operator && CollisionFX.booleanType == CollisionEffects.BooleanType.Receiver)
                        {
                            // Cutters through a receiver snap onto the receiver's centre line.
                            Vector3 cutterPos = TrigUtilities.NearestPointOnLine(transform.position, transform.right, pos);
                            cutterPos.y = pos.y;

                            snapClosestPoint = cutterPos;
                            trigDistance = Vector3.Distance(pos, snapClosestPoint);

                        }
                        else
                        {
                            // Candidates are the nearest points on lines through the front, back,
                            // left and right faces, flattened to the drag height.
                            Vector3[] allSnapPoints = new Vector3[4];
                            allSnapPoints[0] = TrigUtilities.NearestPointOnLine(PositionAtFrontEdge, transform.right, pos);
                            allSnapPoints[1] = TrigUtilities.NearestPointOnLine(PositionAtBackEdge, transform.right, pos);
                            allSnapPoints[2] = TrigUtilities.NearestPointOnLine(PositionAtLeftEdge, transform.forward, pos);
                            allSnapPoints[3] = TrigUtilities.NearestPointOnLine(PositionAtRightEdge, transform.forward, pos);



                            // Each face has a matching facing for the snapped child.
                            Vector3[] allForwards = new Vector3[4];
                            allForwards[0] = snapForward;
                            allForwards[1] = -snapForward;
                            allForwards[2] = -transform.right;
                            allForwards[3] = transform.right;

                            allSnapPoints[0].y = pos.y;
                            allSnapPoints[1].y = pos.y;
                            allSnapPoints[2].y = pos.y;
                            allSnapPoints[3].y = pos.y;

                            float[] distances = new float[4];
                            distances[0] = Vector3.Distance(pos, allSnapPoints[0]);
                            distances[1] = Vector3.Distance(pos, allSnapPoints[1]);
                            distances[2] = Vector3.Distance(pos, allSnapPoints[2]);
                            distances[3] = Vector3.Distance(pos, allSnapPoints[3]);


                            trigDistance = Mathf.Min(distances);

                            // Only front and back faces count unless edge snapping is on, though
                            // the minimum distance is still taken over all four.
                            int maxSnapPoints = CollisionFX.SnapableToEdge ? 4 : 2;
                            for (int a = 0; a < maxSnapPoints; a++)
                            {
                                // On a tie the later face wins.
                                if (trigDistance == distances[a])
                                {
                                    snapClosestPoint = allSnapPoints[a];
                                    snapForward = allForwards[a];
                                }
                            }

                            // Center mode swaps in the nearest point on the centre line, while the
                            // distance test still uses the nearest face.
                            if (collisionObject.SnappingMode == SnapMode.Center)
                                snapClosestPoint = NearestPointOnCenter(pos);
                        }
                    }
                    else
                    {
                        // Stacking measures the distance to this node's collider bounds, then
                        // places the child at its own x and z on this node's top.
                        snapClosestPoint = CollisionFX.SelfCol.ClosestPointOnBounds(pos);
                        trigDistance = Vector3.Distance(pos, snapClosestPoint);

                        snapClosestPoint = collisionObject.transform.position;
                        snapClosestPoint.y = PositionAtTopEdge.y;
                    }

                    if (trigDistance <= snapDistance)
                    {
                        if (canSnap)
                        {
                            // This node is the parent; the collision object is the one that moves.
                            collisionObject.SnapTo(this, snapClosestPoint, snapForward);
                        }
                        else
                        {
                            collisionObject.StackOn(this, snapClosestPoint);
                        }
                        found = true;
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Ignores its own echo. Throws when the id is not in the registry.
        /// </summary>
        public virtual void OnAddNetworkConnectedObject(string eventFilter, object[] p)
        {
            if (!BasicContext.IsMessageSenderMe(eventFilter.ParseEventSender()))
            {
                string id = p.ParseParam<string>(0);
                BaseNodeController bnc = GetByID(id);

                // Same two-way check as AddConnectedObject, but no message is sent, so the link
                // does not echo back.
                if (!ConnectedObjects.ContainsValue(bnc) && !bnc.ObjectConnected(this))
                    ConnectedObjects[bnc.UniqueId] = bnc;
            }
        }

        public virtual void AddConnectedObject(BaseNodeController bnc)
        {
            // Refuses a link that already exists in either direction, so two nodes never parent
            // each other.
            if (!ConnectedObjects.ContainsValue(bnc) && !bnc.ObjectConnected(this))
            {
                ConnectedObjects[bnc.UniqueId] = bnc;
                Messenger.SendNetworkMessage("AddNetworkConnectedObject", UniqueId, bnc.UniqueId);
            }
        }

        public bool ObjectConnected(BaseNodeController bnc)
        {
            return ConnectedObjects.ContainsValue(bnc);
        }

        public virtual void CheckCollisions(bool sendToNetwork = true)
        {
            // Checks at the current position.
            CheckCollisions(transform.position, sendToNetwork);
        }

        /// <summary>
        /// Re-checks nearby objects for snap or stack targets. When none accepts, the node unsnaps,
        /// unstacks and resets its snap distance.
        /// </summary>
        public virtual void CheckCollisions(Vector3 newPos, bool sendToNetwork = true)
        {
            if (CollisionFX != null  && (Snapable || Stackable) && SnappingMode != SnapMode.None)
            {
                // Cuts are reset before the recheck and rebuilt at the end.
                ResetMeshObject();

                if (Snapable || Stackable)
                {
                    if (SnappingMode != SnapMode.None)
                    {

                        LastCollisionCheckPoint = transform.position;

                        bool boundsFound = false;

                        Collider[] collisions = null;
                        if (Snapable)
                        {
                            // Snapable nodes search a sphere of the collision radius around
                            // newPos.
                            collisions = GetDetectedCollisions(CollisionFX.CollisionRadius, newPos);
                        }
                        else if (Stackable)
                        {
                            // Stack-only nodes search a box the size of their own collider at
                            // their current position, not at newPos.
                            collisions = GetDetectedCollisions(CollisionFX.SelfCol);
                        }
                        if (collisions != null && collisions.Length > 0)
                        {
                            foreach (Collider collision in collisions)
                            {
                                if (collision == null)
                                    break;
                                // Ignores the floor plane and move sprite helpers, and this node's
                                // own markers below.
                                if (!collision.name.Contains("Plane") && !collision.name.Contains("Move Sprite") && collision != null)
                                {
                                    if (collision.transform.TryGetComponent<BaseNodeController>(out var collisionController))
                                    {
                                        // Skips itself, nodes already attached to it, and its own
                                        // left and right markers.
                                        if (collisionController != this
                                            && !ConnectedObjects.ContainsValue(collisionController)
                                            && collisionController != LeftMarkerController && collisionController != RightMarkerController)
                                        {
                                            bool result = collisionController.RegisterCollision(this, newPos);
                                            // Stays true once any target accepts, but every target
                                            // is still offered the node.
                                            boundsFound = boundsFound ? boundsFound : result;
                                        }
                                    }
                                    else if (collision.transform.TryGetComponent<BaseSnapPoint>(out var proxyController)
                                         && !ConnectedObjects.ContainsValue(proxyController.MasterController))
                                    {
                                        bool result = proxyController.RegisterCollision(this, newPos);
                                        boundsFound = boundsFound ? boundsFound : result;
                                    }
                                }
                            }
                        }

                        if (!boundsFound)
                        {
                            if (!IsSelected)
                                RemoveHighlight();

                            // No target accepted: the node unsnaps, its snap distance drops back
                            // from the doubled value, and it unstacks.
                            UnSnap();
                            CollisionFX.SnapDistance = CollisionFX.OriginalSnapDistance;

                            UnStack();
                        }
                    }
                }

                // Cuts are rebuilt whether or not anything changed.
                UpdateConnectedOperations();
            }
        }

        protected virtual Collider[] GetDetectedCollisions(float collisionRadius = 0)
        {
            // Returns null once the Unity object is gone.
            if (transform == null) 
                return null;
            return GetDetectedCollisions(collisionRadius, transform.position);
        }

        /// <summary>
        /// Turns off this node's collider during the overlap so it does not find itself. Results
        /// are limited to 20 hits; unused slots stay null.
        /// </summary>
        protected virtual Collider[] GetDetectedCollisions(float collisionRadius, Vector3 pos)
        {
            // A radius of 0 means the component's collision radius.
            if (collisionRadius == 0)
                collisionRadius = CollisionFX.CollisionRadius;

            bool originalEnabled = EnableNodeCollisions(false);

            Collider[] allCollisions = new Collider[20];
            Physics.OverlapSphereNonAlloc(pos, collisionRadius, allCollisions);

            EnableNodeCollisions(originalEnabled);

            return allCollisions;
        }

        protected virtual Collider[] GetDetectedCollisions(SphereCollider collider)
        {
            Collider[] allCollisions = new Collider[20];
            bool originalEnabled = EnableNodeCollisions(false);

            // Sphere at the node's position with the collider's radius; the collider's centre
            // offset and the object's scale are not applied.
            Physics.OverlapSphereNonAlloc(transform.position, collider.radius, allCollisions);

            EnableNodeCollisions(originalEnabled);

            return allCollisions;
        }

        /// <summary>
        /// Gets the current node and it's marker collisions, returning that data in a distinct BaseNode list
        /// </summary>
        public virtual List<BaseNodeController> GetAllCollisions()
        {
            List<Collider> allCollisions = new List<Collider>();
            // Marker and fallback searches use half the collision radius.
            float radius = CollisionFX.CollisionRadius / 2;
            if (CollisionFX.SelfCol != null )
            {
                // With a collider, the body search is a box half the node's local scale in each
                // direction, turned to its rotation.
                allCollisions = new List<Collider>(Physics.OverlapBox(transform.position, (transform.localScale / 2), transform.rotation));                
            }
            else
            {
                allCollisions.AddRange(GetDetectedCollisions(radius, transform.position));
            }

            if (LeftMarker != null )
            {
                allCollisions.AddRange(GetDetectedCollisions(radius, LeftMarker.position));
            }

            if (RightMarker != null)
            {
                allCollisions.AddRange(GetDetectedCollisions(radius, RightMarker.position));
            }

            List<BaseNodeController> baseNodes = new List<BaseNodeController>();
            foreach (Collider collision in allCollisions)
            {
                // Null slots from the fixed-size buffers are skipped.
                if (collision == null)
                    continue;
                if (collision != null && collision.TryGetComponent<BaseNodeController>(out var collisionController))
                {
                    baseNodes.Add(collisionController);
                }
            }


            // Duplicates by GameObject name are removed.
            return baseNodes.Distinct(EqualityComparer).ToList();
        }

        protected virtual Collider[] GetDetectedCollisions(BoxCollider collider)
        {
            Vector3 size = collider.size;
            Collider[] allCollisions = new Collider[20];
            bool originalEnabled = EnableNodeCollisions(false);

            // Box of the collider's size at the node's position and rotation; local scale is not
            // applied.
            Physics.OverlapBoxNonAlloc(transform.position, size/2, allCollisions, transform.rotation);

            EnableNodeCollisions(originalEnabled);

            return allCollisions;
        }

        /// <summary>
        /// Re-checks every attached object, but only when not constrained or when forced. The
        /// values are copied first because the checks change the dictionary.
        /// </summary>
        public virtual void ResetConnections(bool force = false)
        {
            if (ConstrainConnections == false || force == true)
            {
                ResetMeshObject();
                BaseNodeController[] ConnectedArray = new BaseNodeController[ConnectedObjects.Count];
                ConnectedObjects.Values.CopyTo(ConnectedArray, 0);

                foreach (BaseNodeController connected in ConnectedArray)
                {
                    // Each child reruns its own collision check, which can unsnap it.
                    connected.CheckCollisions();
                }
            }
        }

        public virtual void RemoveConnection(string id, bool updateOperations = true)
        {
            // Cuts are rebuilt locally and on other clients unless updateOperations is false, as
            // UnStack passes.
            ConnectedObjects.Remove(id);
            if(updateOperations)
                NetworkUpdateConnectedOperations(true);
        }

        public virtual void RemoveConnectedOperation(BaseNodeController bncOperator, bool reaply = false)
        {
            RemoveConnection(bncOperator.UniqueId);
            // With reaply the operator is removed and linked again, forcing a rebuild and a fresh
            // network add message.
            if (reaply)
                AddConnectedObject(bncOperator);
        }

        public virtual void NetworkUpdateConnectedOperations(bool resetMesh = false)
        {
            // Sends first, then updates locally; receivers skip their own echo in
            // OnUpdateConnectedOperations.
            Messenger.SendNetworkMessage("UpdateConnectedOperations", UniqueId, resetMesh);
            UpdateConnectedOperations(resetMesh);
        }

        public virtual void OnUpdateConnectedOperations(string eventFilter, object[] p)
        {
            string sender = eventFilter.ParseEventSender();
            if (CollisionFX != null && !BasicContext.IsMessageSenderMe(sender))
            {
                bool resetMesh = p.ParseParam<bool>(0);
                UpdateConnectedOperations(resetMesh);
            }
        }

        /// <summary>
        /// Receivers rebuild their cut mesh from all attached operators' boolean objects.
        /// </summary>
        public virtual void UpdateConnectedOperations(bool resetMesh = false)
        {
            if (CollisionFX != null)
            {
                if (resetMesh)
                    ResetMeshObject();

                if (ConnectedObjects.Count > 0)
                {
                    List<GameObject> BooleanObjects = new List<GameObject>();

                    foreach (BaseNodeController bnc in ConnectedObjects.Values)
                    {
                        if (bnc != null)
                        {
                            CollisionEffects connectedFX = bnc.CollisionFX;
                            // Only receivers gather cutters; for other nodes this loop collects
                            // nothing.
                            if (connectedFX != null && CollisionFX.booleanType == CollisionEffects.BooleanType.Receiver &&
                                connectedFX.booleanType == CollisionEffects.BooleanType.Operator && connectedFX.BooleanObject != null)
                            {
                                BooleanObjects.Add(connectedFX.BooleanObject.gameObject);
                            }
                        }
                    }

                    if (BooleanObjects.Count > 0)
                        PerformBooleanOperation(BooleanObjects.ToArray());
                }
            }
        }

        protected void ArchiveConnections()
        {
            // Moves every child into the archive and rebuilds the receiver mesh without cuts.
            ConnectionsArchive.Clear();
            foreach (BaseNodeController connected in ConnectedObjects.Values)
            {
                ConnectionsArchive.Add(connected);
            }
            ConnectedObjects.Clear();

            UpdateConnectedOperations(true);
        }

        protected void RestoreConnections()
        {
            ConnectedObjects.Clear();
            foreach (BaseNodeController connected in ConnectionsArchive)
            {
                // Re-adding goes through AddConnectedObject, so each child is announced on the
                // network again.
                AddConnectedObject(connected);
            }
            ConnectionsArchive.Clear();

            UpdateConnectedOperations(true);
        }

        /// <summary>
        /// Throws when targetID is not in the registry.
        /// </summary>
        public virtual void OnSnapTo(string eventFilter, object[] p)
        {
            if (!BasicContext.IsMessageSenderMe(eventFilter.ParseEventSender()))
            {
                string targetID = p.ParseParam<string>(0);
                Vector3 snapPoint = p.ParseParam<Vector3>(1);
                Vector3 snapForward = p.ParseParam<Vector3>(2);

                BaseNodeController bnc = BaseNodeDictionary[targetID];

                // Applies the snap locally only; NetworkSnapTo is the method that sends.
                SnapTo(bnc, snapPoint, snapForward);
            }
        }

        public virtual void NetworkSnapTo(BaseNodeController snapObject, Vector3 snapPoint, Vector3 snapForward)
        {
            // Sends the snap to other clients, then applies it here.
            Messenger.SendNetworkMessage("SnapTo", UniqueId, snapObject.UniqueId, snapPoint, snapForward);
            SnapTo(snapObject, snapPoint, snapForward);
        }

        /// <summary>
        /// Snaps onto snapObject. The snap distance doubles while snapped, so small moves do not
        /// break the snap.
        /// </summary>
        public virtual void SnapTo(BaseNodeController snapObject, Vector3 snapPoint, Vector3 snapForward, BaseSnapPoint proxy = null)
        {
            // The proxy is set first so that AlignSnap can read it.
            SnappedParentProxy = proxy;
            if (snapObject != null)
            {

                // The parent records the link before the snap moves this node.
                snapObject.AddConnectedObject(this);
                bool performedAction = true;
                bool alreadySnapped = false;
                // Snapping again to the same parent skips AlignSnap and the snapped message.
                if (SnappedParent == snapObject)
                {
                    alreadySnapped = true;
                    performedAction = false;
                }
                SetSnapParent(snapObject, proxy);

                // Example: an original distance of 1 becomes 2 while snapped, and CheckCollisions
                // puts it back to 1 when nothing accepts.
                CollisionFX.SnapDistance = CollisionFX.OriginalSnapDistance * 2;

                SetSnapAlignment(SnappedParent, snapForward);
                
                // The snap point keeps this node's current height.
                snapPoint.y = transform.position.y;
                if (!alreadySnapped)
                    snapPoint = AlignSnap(snapPoint);

                Vector3 pivot = snapPoint;
                // Offsets so the chosen edge, not the centre, lands on the snap point.
                Vector3 offset = transform.position - PositionAtEdge(CollisionFX.SnapEdge);
                SnapEdgePoint = pivot + offset;

                transform.position = SnapEdgePoint;
                // Stores the final offset in the parent's frame.
                UpdateSnapEdgePoint();

                if (IsSelected && performedAction)
                {
                    Messenger.SendMessage("ME_OBJECT_SNAPPED", this);
                    SendOperationMessage();
                    SetMenuDefaults();
                }
                // The parent rebuilds its cuts here and on other clients.
                SnappedParent.NetworkUpdateConnectedOperations(true);

                // A door snapped onto a wall sends extra door messages.
                if (ControllerType == "Door" && snapObject.ControllerType == "Wall")
                {
                    Messenger.SendMessage("TelneliaManagerInfoWallPlacement", Node.UuId, "", Node.UuId);
                    Messenger.SendMessage("TelneliaDoorLockOrUnlockSetSnapped", Node.UuId, "", true);
                }
            }
        }

        protected virtual void SetSnapParent(BaseNodeController snapObject = null, BaseSnapPoint snapProxy = null)
        {
            // Parent fields and markers change only when the parent actually changes.
            if(SnappedParent != snapObject)
            {
                SnappedParentID = snapObject == null ? "" : snapObject.UniqueId;
                SnappedParent = snapObject;
                foreach (BaseMorphMarkerNodeController marker in MorphMarkers)
                {
                    if(marker != null)
                        marker.SetSnapParent(snapObject);
                }
            }
            if(snapObject != snapProxy)
            {
                SnappedParentProxy = snapProxy;
                SnappedProxyID = snapProxy == null ? "" : snapProxy.BehaviourId;
            }
                
        }

        /// <summary>
        /// Stores this node's position in the parent's local frame, so RealignToParent can restore
        /// it.
        /// </summary>
        protected void UpdateSnapEdgePoint()
        {
            if (IsSnapped || IsStacked)
            {
                BaseNodeController parent = (IsSnapped) ? SnappedParent : StackedParent;
                SnapEdgePoint = transform.position;
                SnapEdgePoint -= parent.transform.position;
                // Example: parent at (2,0,0) turned 90 degrees about y and child at (2,0,1) give
                // an offset of (0,0,1), which becomes (-1,0,0) in the parent's frame.
                SnapEdgePoint = Quaternion.Inverse(parent.transform.rotation) * SnapEdgePoint;
                UpdateRotationDelta();
            }
        }

        protected void UpdateRotationDelta() 
        {
            // Stacked wins when both parents are set; the snapped delta is stored as a world
            // rotation, not as one relative to the parent.
            if (IsStacked)
            {
                StackedRotationDelta = Quaternion.Inverse(StackedParent.transform.rotation) * transform.rotation;
            }
            else if (IsSnapped)
            {
                SnappedRotationDelta = transform.rotation;
            }
        }

        public virtual void OnUnSnap(string eventFilter, object[] p)
        {
            if (!BasicContext.IsMessageSenderMe(eventFilter.ParseEventSender()))
            {
                UnSnap(false);
            }
            
            // The door messages are sent even for this client's own echo.
            if (Node.prefabName == "Door")
            {
                Messenger.SendMessage("TelneliaDoorLockOrUnlockWallPlacementShow", Node.UuId, "", false);
                Messenger.SendMessage("TelneliaDoorLockOrUnlockSetSnapped", Node.UuId, "", false);
            }
        }

        public virtual void UnSnap(bool sendToNetwork = true)
        {
            if (SnappedParent != null)
            {
                if (sendToNetwork)
                    Messenger.SendNetworkMessage("UnSnap", UniqueId);

                if (IsSelected)
                {
                    Messenger.SendMessage("ME_OBJECT_UNSNAPPED", this);
                    SendOperationMessage();
                }

                // The parent forgets this child before the snap state is cleared.
                SnappedParent.RemoveConnection(UniqueId);
                if (!IsSelected)
                    RemoveHighlight();
                SetSnapParent(null);
                // Undoes the Top or Bottom tip after the parent is cleared.
                RevertSnapAlignment();
            }
        }

        public virtual void OnStackOn(string eventFilter, object[] p)
        {
            if (!BasicContext.IsMessageSenderMe(eventFilter.ParseEventSender()))
            {
                string targetID = p.ParseParam<string>(0);
                Vector3 stackPoint = p.ParseParam<Vector3>(1);

                BaseNodeController bnc = BaseNodeDictionary[targetID];

                // Applied locally without resending.
                StackOn(bnc, stackPoint, null, false);
            }
        }

        /// <summary>
        /// Only lifts the node when the stack point is above it; otherwise it keeps its position
        /// but still links.
        /// </summary>
        public virtual void StackOn(BaseNodeController stackObject, Vector3 stackPoint, BaseSnapPoint proxy = null, bool sendToNetwork = true)
        {
            if(sendToNetwork)
                Messenger.SendNetworkMessage("StackOn", UniqueId, stackObject.UniqueId, stackPoint);

            stackObject.AddConnectedObject(this);

            bool performedAction = true;
            // performedAction turns false when stacking again on the same parent, which suppresses
            // the stacked message.
            if (StackedParent == stackObject)
                performedAction = false;


            if (stackPoint.y > transform.position.y)
            {
                StackedParent = stackObject;

                Vector3 pivot = stackPoint;
                // Offset from centre to bottom, so the bottom lands on the stack point; for
                // example a node 1 tall with no collider centre offset, lifted to a stack point at
                // y 2, ends centred at 2.5.
                Vector3 offset = transform.position - PositionAtBottomEdge;
                SnapEdgePoint = pivot + offset;

                transform.position = SnapEdgePoint;
            }

            UpdateSnapEdgePoint();

            if (IsSelected && performedAction)
            {
                Messenger.SendMessage("ME_OBJECT_STACKED", this);
                SetMenuDefaults();
            }
        }

        public virtual void StackOnProxy(BaseNodeController stackObject, Vector3 stackPoint, bool sendToNetwork = true)
        {
            
            // Same steps as StackOn.
            if (sendToNetwork)
                Messenger.SendNetworkMessage("StackOn", UniqueId, stackObject.UniqueId, stackPoint);

            stackObject.AddConnectedObject(this);

            bool performedAction = true;
            if (StackedParent == stackObject)
                performedAction = false;


            if (stackPoint.y > transform.position.y)
            {
                StackedParent = stackObject;

                Vector3 pivot = stackPoint;
                Vector3 offset = transform.position - PositionAtBottomEdge;
                SnapEdgePoint = pivot + offset;

                transform.position = SnapEdgePoint;
            }

            UpdateSnapEdgePoint();

            if (IsSelected && performedAction)
            {
                Messenger.SendMessage("ME_OBJECT_STACKED", this);
                SetMenuDefaults();
            }
        }

        public virtual void OnUnStack(string eventFilter, object[] p)
        {
            if (!BasicContext.IsMessageSenderMe(eventFilter.ParseEventSender()))
            {
                UnStack(false);
            }
        }

        /// <summary>
        /// The node drops to y 0 when unstacked.
        /// </summary>
        public virtual void UnStack(bool sendToNetwork = true)
        {
            if (StackedParent != null)
            {
                if (sendToNetwork)
                    Messenger.SendNetworkMessage("UnStack", UniqueId);

                if (IsSelected)
                {
                    Messenger.SendMessage("ME_OBJECT_UNSTACKED", this);
                }

                Vector3 newPos = transform.position;
                newPos.y = 0;
                transform.position = newPos;
                // The parent drops the link without rebuilding its cuts.
                StackedParent.RemoveConnection(UniqueId, false);
                if (!IsSelected)
                    RemoveHighlight();

                StackedParent = null;
            }
        }

        #region MeshData
        /// <summary>
        /// For receivers, the first renderer's object, used as the source mesh for boolean cuts.
        /// </summary>
        public GameObject MeshObject { get; protected set; }
        /// <summary>
        /// Current cut result; ResetMeshObject destroys it.
        /// </summary>
        public GameObject BoolResultMeshObject { get; protected set; }

        public MeshFilter OrgMeshFilter { get; protected set; }
        public MeshRenderer[] OrgMeshRenderer
        {
            get { return MeshRendererList; }
            protected set { MeshRendererList = value; }
        }
        /// <summary>
        /// Renderer of the cut result; the highlight and alpha code paint it along with the
        /// original renderers.
        /// </summary>
        public MeshRenderer BooleanRenderer { get; protected set; }

        /// <summary>
        /// The first cut after a reset starts from the original mesh; later cuts build on the
        /// previous result. The original renderers are hidden while the cut mesh shows.
        /// </summary>
        public void PerformBooleanOperation(GameObject CutObject)
        {
            if (MeshObject != null)
            {
                if (ResetBooleanComposite)
                {
                    BoolResultMeshObject = CSGUtilities.DoBooleanSubtraction(MeshObject, CutObject, null);
                    ResetBooleanComposite = false;
                }
                else
                {
                    BoolResultMeshObject = CSGUtilities.DoBooleanSubtraction(MeshObject, CutObject, BoolResultMeshObject);
                }

                if (BoolResultMeshObject != null)
                {
                    if (OrgMeshRenderer != null)
                    {
                        foreach (MeshRenderer renderer in OrgMeshRenderer)
                        {
                            renderer.enabled = false;
                        }
                    }
                    BooleanRenderer = BoolResultMeshObject.GetComponent<MeshRenderer>();
                }
            }
        }

        public void PerformBooleanOperation(GameObject[] CutObjects)
        {
            // Same as the single-cutter overload, with every cutter applied in one subtraction.
            if (MeshObject != null)
            {
                if (ResetBooleanComposite)
                {
                    BoolResultMeshObject = CSGUtilities.DoBooleanSubtraction(MeshObject, CutObjects, null);
                    ResetBooleanComposite = false;
                }
                else
                {
                    BoolResultMeshObject = CSGUtilities.DoBooleanSubtraction(MeshObject, CutObjects, BoolResultMeshObject);
                }

                if (BoolResultMeshObject != null)
                {
                    if (OrgMeshRenderer != null)
                    {
                        foreach (MeshRenderer renderer in OrgMeshRenderer)
                        {
                            renderer.enabled = false;
                        }
                    }
                    BooleanRenderer = BoolResultMeshObject.GetComponent<MeshRenderer>();
                }
            }
        }

        public void ResetMeshObject()
        {
            
            // Only receivers reset: the next cut is flagged to start fresh and the original
            // renderers are shown again.
            if(CollisionFX.booleanType == CollisionEffects.BooleanType.Receiver && OrgMeshRenderer != null)
            {
                ResetBooleanComposite = true;
                
                // DestroyImmediate removes the old result at once rather than at the end of the
                // frame.
                DestroyImmediate(BoolResultMeshObject);
                foreach (MeshRenderer renderer in OrgMeshRenderer)
                {
                    if (renderer != null)
                        renderer.enabled = true;
                }
            }
        }
        #endregion

        #region NodeSync
        /// <summary>
        /// Pushes only if a local-only update left the node dirty, then clears the flag.
        /// </summary>
        public virtual void UpdateSyncDataIfDirty()
        {
            if (IsNodeSyncDirty)
            {
                UpdateSyncData(true);
            }
            // Cleared even when nothing was pushed.
            IsNodeSyncDirty = false;
        }

        /// <summary>
        /// Local updates mark the node dirty. A push writes position, scale and attributes to the
        /// server and cascades to attached objects. Errors are swallowed.
        /// </summary>
        public virtual void UpdateSyncData(bool pushToRemote = false)
        {
            if (this != null && InitComplete && FloorManager.FloorLoadedAndReady)
            {
                try
                {
                    // A local update marks the node dirty and a push clears it.
                    IsNodeSyncDirty = !pushToRemote;
                    if (Node != null && !string.IsNullOrEmpty(UniqueId))
                    {
                        // Every update, local or pushed, announces the model to local listeners.
                        Messenger?.SendMessage("AssetUpdate", UniqueId, Node);
                    }

                    if (pushToRemote)
                    {
                        // Walls compare the model's stored position and scale, within a small
                        // tolerance, with the current values and report wall changes before the
                        // model's scale is replaced below.
                        if (ControllerType == "Wall")
                        {
                            Point3 Temp1 = new Point3(UnscaledSyncPosition, .00001f);                            
                            Point3 Temp2 = new Point3(UnscaledSyncScale, .00001f);

                            if (Node.Position != Temp1 || Node.Scale != Temp2)
                            {
                                RoomsFactory.Instance.WallsUpdated();
                            }
                        }
                        Node.Locked = IsLocked;
                        Node.Scale = new Point3(UnscaledSyncScale, .00001f);
                        // The marker is written before serializing, so a load can detect corrupt
                        // attributes.
                        base.SetObjectProperty<string>("VCHECK", "VALIDHASH");
                        Node.Attributes = SerializeAttributes();
                        // Position, rotation and scale go out in a form independent of the world
                        // scale.
                        NodeSyncComponent?.UpdateSyncData(UnscaledSyncPosition, SyncRotation, UnscaledSyncScale, pushToRemote);
                        ClearUpdatingState();
                    }

                    // Children sync with the same push flag, recursively.
                    foreach (BaseNodeController connected in ConnectedObjects.Values)
                    {
                        if (connected != null)
                            connected.UpdateSyncData(pushToRemote);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public static byte[] DeserializeNodeAttributes(string attributes)
        {
            // Decodes from base64 and then from JSON into bytes; malformed JSON returns null.
            string val = Encode.ToBase64DecodeTry(attributes);

            try
            {
                return JsonConvert.DeserializeObject<byte[]>(val);
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Attributes are base64 JSON of a byte array. When the marker is missing after loading,
        /// all properties are cleared and false is returned. Empty input counts as success.
        /// </summary>
        protected virtual bool DeserializeAttributes(string attributes)
        {
            string val = Encode.ToBase64DecodeTry(attributes);
            byte[] bytes = null;
            bool success = true;
            if (!string.IsNullOrEmpty(attributes) && !string.IsNullOrEmpty(val))
            {
                try
                {
                    bytes = JsonConvert.DeserializeObject<byte[]>(val);

                    // Loaded without a network message.
                    SetObjectProperties(bytes, false);

                    // The default is the expected marker itself, so a payload with no VCHECK entry
                    // passes; only a stored value that differs clears the properties.
                    if (GetObjectProperty<string>("VCHECK", "VALIDHASH") != "VALIDHASH")
                    {
                        ClearObjectProperties();
                        success = false;
                    }
                }
                catch (Exception)
                {
                    success = false;
                }
            }

            return success;
        }

        public static string SerializeNodeAttributes(byte[] objectProperties)
        {
            // Reverse of DeserializeNodeAttributes: JSON of the bytes, then base64.
            string result = Encode.ToBase64Encode(JsonConvert.SerializeObject(objectProperties, Formatting.None));

            return result;
        }

        private string SerializeAttributes()
        {
            // Serializes this node's current property bytes; QuickCopy also uses it to seed
            // copies.
            string result = Encode.ToBase64Encode(JsonConvert.SerializeObject(objectProperties, Formatting.None));

            return result;
        }
        #endregion

        /// <summary>
        /// Optional child wrapper found in Init; it changes clamp widths and how scaling wraps the
        /// node.
        /// </summary>
        public NodeCasement Casement;
        #region Factory
        /// <summary>
        /// Factory that built this node; QuickCopy and QuickGroupCopy create copies through it
        /// directly.
        /// </summary>
        protected BaseFactory Factory;

        /// <summary>
        /// Copies this node at worldPos, keeping height. Another model spawns fresh; Default copies
        /// scale; Attach can chain from an edge; Group copies every selected node with its offset.
        /// </summary>
        public virtual BaseNodeController QuickCopy(Point3 worldPos, bool selectOriginal = true, Vector3? anchorPoint = null, object props = null)
        {
            if (MultiSelectList.Count > 1)
            {
                // A group selection always copies as a group.
                CopyMode = CopyType.Group;
            }
            string nodeToSpawn = DoubleTapModel;
            worldPos.y = transform.position.y;
            BaseNodeController retNode = null;
            // Nodes that do not allow quick copy return null.
            if (CollisionFX.AllowQuickCopy && worldPos != null)
            {
                
                if (string.IsNullOrEmpty(nodeToSpawn))
                    nodeToSpawn = TemplateName;
                if (nodeToSpawn != TemplateName)
                {
                   
                    DeSelectAllNodes();
                    // Another template is spawned at zero scale with this node's attributes; no
                    // controller is returned for it.
                    Factory.Create(nodeToSpawn, worldPos, transform.localRotation, Vector3.zero, SerializeAttributes(), true);
                    worldPos.y = transform.position.y;
                }
                else if (CopyMode == CopyType.Default)
                {
                    DeSelectAllNodes();
                    GameObject createdQuick = Factory.Create(nodeToSpawn, worldPos, transform.localRotation, transform.localScale, SerializeAttributes(), !selectOriginal);
                    worldPos.y = transform.position.y;
                    if (createdQuick.TryGetComponent<BaseNodeController>(out var newDefaultController))
                    {
                        retNode = newDefaultController;
                        retNode.SetSnapMode(SnappingMode);

                        Vector3 vect = worldPos.ToVector3();
                        SyncCopy(newDefaultController, vect);
                        // The new copy ends up selected.
                        newDefaultController.SelectNode();
                    }
                }
                else if (CopyMode == CopyType.Attach)
                {
                    
                    // Attach copies start at zero scale, since AttachCopy or SyncCopy sets their
                    // size.
                    GameObject createdQuick = Factory.Create(nodeToSpawn, worldPos, transform.localRotation, Vector3.zero, SerializeAttributes(), false);
                    worldPos.y = transform.position.y;
                    if (createdQuick.TryGetComponent<BaseNodeController>(out var newDefaultController))
                    {
                        retNode = newDefaultController;
                        retNode.SetSnapMode(SnappingMode);

                        Vector3 worldPosVector = worldPos.ToVector3();

                        if (CollisionFX.AttachOnQuickCopy)
                        {
                            
                            AttachCopy(newDefaultController, worldPosVector, anchorPoint);
                        }
                        else
                        {
                            SyncCopy(newDefaultController, worldPosVector);
                        }
                    }
                }
                else
                {
                    Vector3 vect = worldPos.ToVector3();
                    // The selection is copied before DeSelectAllNodes empties it.
                    BaseNodeController[] SelectArray = new BaseNodeController[MultiSelectList.Count];
                    MultiSelectList.CopyTo(SelectArray, 0);
                    DeSelectAllNodes();

                    List<BaseNodeController> FinalSelect = new List<BaseNodeController>();
                    retNode = QuickGroupCopy(worldPos, false, anchorPoint);
                    retNode.SetSnapMode(SnappingMode);
                    FinalSelect.Add(retNode);

                    Point3 tempPos = worldPos;
                    Vector3 tempVect = Vector3.zero;

                    foreach (BaseNodeController node in SelectArray)
                    {
                        if (node != this)
                        {
                            retNode = null;
                            // Each other member is copied at the same offset from the new point as
                            // it had from this node.
                            tempVect = node.transform.position - transform.position;
                            tempPos = new Point3(vect + tempVect, .00001f);
                            FinalSelect.Add(node.QuickGroupCopy(tempPos, false, anchorPoint));
                        }
                    }

                    foreach (BaseNodeController node in FinalSelect)
                    {
                        // Sends a release event for each copy, naming this node as the pressed
                        // object, then rebuilds each copy's cuts.
                        Messenger.SendMessageImmediate("SELECT_OBJECT_UP", node.UniqueId, "", null, null, false, null, this);
                        node.NetworkUpdateConnectedOperations(true);
                    }
                }
            }

            if (retNode != null)
            {
                // The copy takes this node's copy modes and display name, then runs a local sync
                // update.
                retNode.CopyMode = CopyMode;
                retNode.OriginalCopyMode = OriginalCopyMode;
                retNode.Node.capiName = Node.capiName;
                retNode.UpdateSyncData();
            }

            return retNode;
        }

        public virtual BaseNodeController QuickGroupCopy(Point3 worldPos, bool selectOriginal = true, Vector3? anchorPoint = null)
        {
            BaseNodeController retNode = null;
            // Creates the copy and recursively copies its attached objects, relinking each to the
            // new copy.
            if (Factory.Create(TemplateName, worldPos, transform.localRotation, transform.localScale, Node.attributesString, false).TryGetComponent<BaseNodeController>(out var newDefaultController))
            {
                retNode = newDefaultController;
                Vector3 vect = worldPos.ToVector3();
                SyncCopy(newDefaultController, vect);

                foreach (BaseNodeController node in ConnectedObjects.Values)
                {
                    Vector3 posDelta = node.transform.position - transform.position;
                    Point3 tempPos = new Point3(vect + posDelta, .00001f);                   
                    // Each child copies in its own original mode.
                    node.CopyMode = node.OriginalCopyMode;
                    BaseNodeController tempNode = node.QuickCopy(tempPos);
                    // The child's copy is offered to the new parent copy, which snaps or stacks it
                    // in the same way as the original.
                    newDefaultController.RegisterCollision(tempNode, tempNode.transform.position);
                }

                if (retNode != null)
                {
                    retNode.Node.capiName = Node.capiName;
                }
            }

            return retNode;
        }

        protected virtual void SyncCopy(BaseNodeController CopyNode, Vector3 WorldVector)
        {
            
            // Moves the copy through the normal constrained path, then matches this node's height,
            // facing and scale.
            CopyNode.AttemptMove(WorldVector);
            CopyNode.transform.position = new Vector3(CopyNode.transform.position.x, transform.position.y,CopyNode.transform.position.z);
            CopyNode.transform.forward = transform.forward;
            CopyNode.Scale(transform.localScale);
            CopyNode.ResetMarkers();
            // Refreshes this node's markers, not the copy's.
            UpdateMarkers();
        }

        /// <summary>
        /// Stretches the copy from an anchor on this node to WorldVector. Its length is the
        /// distance and its centre the midpoint, e.g. anchor 0 to 4 gives length 4 centred at 2.
        /// Anchors past an end chain from the nearer marker.
        /// </summary>
        protected virtual bool AttachCopy(BaseNodeController CopyNode, Vector3 WorldVector, Vector3? anchorPoint)
        {
            // Without an anchor, the target is projected onto this node's centre line.
            Vector3 AnchorToEdgeVector = anchorPoint != null ? (Vector3)anchorPoint : TrigUtilities.NearestPointOnLine(transform.position, transform.right, WorldVector);
            WorldVector.y = AnchorToEdgeVector.y;
            bool chain = false;
            BaseMorphMarkerNodeController CopyMarker = null;

            // Anchors beyond either end, or any anchor when forced, move to the nearer end and
            // chain from it.
            if (!TrigUtilities.IsPointCBetweenAB(PositionAtLeftEdge, PositionAtRightEdge, AnchorToEdgeVector) || CollisionFX.ForceAttachCopyToEdge)
            {
                float TVL = Vector3.Distance(AnchorToEdgeVector, PositionAtLeftEdge);
                float TVR = Vector3.Distance(AnchorToEdgeVector, PositionAtRightEdge);
                AnchorToEdgeVector = PositionAtRightEdge;
                CopyMarker = RightMarkerController;
                if (TVL < TVR)
                {
                    AnchorToEdgeVector = PositionAtLeftEdge;
                    CopyMarker = LeftMarkerController;
                }
                chain = true;
            }
            
            WorldVector.y = AnchorToEdgeVector.y;

            CopyNode.CopyMode = CopyType.Attach;
            // The copy is force-selected before it is shaped.
            Messenger.SendMessageImmediate("ME_NODE_FORCE_SELECT", "", "", CopyNode.UniqueId);

            Vector3 Newbie = WorldVector - AnchorToEdgeVector;
            float newScale = Vector3.Distance(AnchorToEdgeVector, WorldVector);
            Vector3 newPivot = (AnchorToEdgeVector + WorldVector) / 2;

            CopyNode.AttemptMove(newPivot);

            // The copy points from the anchor toward the target.
            CopyNode.transform.right = Newbie.normalized;
            CopyNode.Scale(new Vector3(newScale, CopyNode.transform.localScale.y, CopyNode.transform.localScale.z));
            CopyNode.ResetMarkers();

            if (chain && CopyMarker != null)
            {
                // A chained copy is handed to the end marker that links them.
                CopyMarker.SetChainAnchor(CopyNode);
            }
                
            else
            {
                // Inside the span, the selection returns to this node.
                if (!chain)
                    Messenger.SendMessageImmediate("ME_NODE_FORCE_SELECT", "", "", UniqueId);

                CopyNode.UpdateMarkers();
                UpdateMarkers();
            }

            // True when the copy was chained from an end.
            return chain;
        }

        #endregion

        protected virtual void ClearUpdatingState()
        {
            // IsStretching is not touched.
            IsRotating = false;
            IsMoving = false;
        }

        /// <summary>
        /// Box-casts from the chosen edge outward and returns the distance to the first hit, or 0.
        /// Measuring back is skipped while snapped. In 2D the cast runs at height 1.5.
        /// </summary>
        public virtual float MeasureVectorDistance(CollisionEffects.EdgeType MeasureEdge, LayerMask layerMask, out Vector3 startPoint, out Vector3 endPoint)
        {
            RaycastHit Hit;
            float MeasureValue = 0;
            Vector3 SelectedPoint, MeasureDirection, BoxSize;
            endPoint = startPoint = SelectedPoint = transform.position;

            // Measuring starts from the chosen edge point.
            SelectedPoint = PositionAtEdge(MeasureEdge);

            MeasureDirection = (SelectedPoint - transform.position).normalized;


            switch (MeasureEdge)
            {
                case CollisionEffects.EdgeType.Front:
                    MeasureDirection = transform.forward;
                    break;
                case CollisionEffects.EdgeType.Back:
                    if (IsSnapped)
                        return 0;
                    MeasureDirection = -transform.forward;
                    break;
                case CollisionEffects.EdgeType.Right:
                    MeasureDirection = transform.right;
                    break;
                case CollisionEffects.EdgeType.Left:
                    MeasureDirection = -transform.right;
                    break;
                case CollisionEffects.EdgeType.Top:
                    MeasureDirection = transform.up;
                    break;
                case CollisionEffects.EdgeType.Bottom:
                    MeasureDirection = -transform.up;
                    break;
            }

            // A thin box as tall as the collider.
            BoxSize = new Vector3(.025f, CollisionFX.SelfCol.size.y, .025f);

            // 3d or 2d check, move ray to center and ensure propper cast size
            if (Bubbles.BubblesAppManager.AppIs3D == false)
            {
                SelectedPoint.y = 1.5f;
                BoxSize = new Vector3(.025f, 3, .025f);
            }



            if (Physics.BoxCast(SelectedPoint, BoxSize, MeasureDirection, out Hit, transform.rotation, Mathf.Infinity, layerMask))
            {
                Vector3 EndPoint = Hit.point;
                // The end point is levelled to the start height, so the distance ignores any
                // height difference at the hit.
                EndPoint.y = SelectedPoint.y;
                startPoint = SelectedPoint;
                endPoint = EndPoint;
                MeasureValue = Vector3.Distance(endPoint, startPoint);
            }

            return MeasureValue;
        }

        public Vector3 GetSelectBoundsCenter(CollisionEffects.EdgeType edge)
        {
            Vector3 ret = PositionAtEdge(edge);

            // With a group, the centroid of the selection is used at this edge's height.
            if (MultiSelectList.Count > 1)
            {
                float height = ret.y;
                ret = CalculateCentroid(MultiSelectList);
                ret.y = height;
            }
            return ret;
        }

        public virtual Vector3 PositionAtEdge(CollisionEffects.EdgeType edge)
        {
            // Without a collider, every edge is the centre.
            if (CollisionFX.SelfCol != null)
            {                
                switch (edge)
                {
                    case CollisionEffects.EdgeType.Top:
                        return PositionAtTopEdge;
                    case CollisionEffects.EdgeType.Bottom:
                        return PositionAtBottomEdge;
                    case CollisionEffects.EdgeType.Left:
                        return PositionAtLeftEdge;
                    case CollisionEffects.EdgeType.Right:
                        return PositionAtRightEdge;
                    case CollisionEffects.EdgeType.Front:
                        return PositionAtFrontEdge;
                    case CollisionEffects.EdgeType.Back:
                        return PositionAtBackEdge;
                }
            }
            return transform.position;            
        }
        
        /// <summary>
        /// Edge points use the collider size times local scale, e.g. size 2 times scale 1.5 gives
        /// 3, so the edge is 1.5 from centre. Only vertical edges add the collider's centre offset.
        /// </summary>
        public virtual Vector3 PositionAtTopEdge
        {
            get
            {
                float _h = CollisionFX.SelfCol.size.y * transform.localScale.y;
                Vector3 VPos = transform.up * _h / 2;
                return transform.position + VPos + transform.up * CollisionFX.SelfCol.center.y;
            }
        }

        public virtual Vector3 PositionAtBottomEdge
        {
            get
            {
                float _h = CollisionFX.SelfCol.size.y * transform.localScale.y;
                Vector3 VPos = -transform.up * _h / 2;
                return transform.position + VPos + transform.up * CollisionFX.SelfCol.center.y;
            }
        }

        public virtual Vector3 PositionAtRightEdge
        {
            get
            {
                float _w = CollisionFX.SelfCol.size.x * transform.localScale.x;
                Vector3 VPos = transform.right * _w / 2;
                return transform.position + VPos;
            }
        }

        public virtual Vector3 PositionAtRightEdgeTop
        {
            get
            {
                float _h = CollisionFX.SelfCol.size.y * transform.localScale.y;
                Vector3 VPos = transform.up * _h / 2;
                Vector3 Vec = PositionAtRightEdge;
                return Vec + VPos + transform.up * CollisionFX.SelfCol.center.y;
            }
        }

        public virtual Vector3 PositionAtRightEdgeBottom
        {
            get
            {
                float _h = CollisionFX.SelfCol.size.y * transform.localScale.y;
                Vector3 VPos = -transform.up * _h / 2;
                Vector3 Vec = PositionAtRightEdge;
                return Vec + VPos + transform.up * CollisionFX.SelfCol.center.y;
            }
        }

        public virtual Vector3 PositionAtRightEdgeFront
        {
            get
            {
                float _l = CollisionFX.SelfCol.size.z * transform.localScale.z;
                Vector3 VPos = transform.forward * _l / 2;
                Vector3 Vec = PositionAtRightEdge;
                return Vec + VPos;
            }
        }

        public virtual Vector3 PositionAtRightEdgeBack
        {
            get
            {
                float _l = CollisionFX.SelfCol.size.z * transform.localScale.z;
                Vector3 VPos = -transform.forward * _l / 2;
                Vector3 Vec = PositionAtRightEdge;
                return Vec + VPos;
            }
        }

        public virtual Vector3 PositionAtLeftEdge
        {
            get
            {
                float _w = CollisionFX.SelfCol.size.x * transform.localScale.x;
                Vector3 VPos = -transform.right * _w / 2;
                return transform.position + VPos;
            }
        }

        public virtual Vector3 PositionAtLeftEdgeTop
        {
            get
            {
                float _h = CollisionFX.SelfCol.size.y * transform.localScale.y;
                Vector3 VPos = transform.up * _h / 2;
                Vector3 Vec = PositionAtLeftEdge;
                return Vec + VPos + transform.up * CollisionFX.SelfCol.center.y;
            }
        }

        public virtual Vector3 PositionAtLeftEdgeBottom
        {
            get
            {
                float _h = CollisionFX.SelfCol.size.y * transform.localScale.y;
                Vector3 VPos = -transform.up * _h / 2;
                Vector3 Vec = PositionAtLeftEdge;
                return Vec + VPos + transform.up * CollisionFX.SelfCol.center.y;
            }
        }

        public virtual Vector3 PositionAtLeftEdgeFront
        {
            get
            {
                float _l = CollisionFX.SelfCol.size.z * transform.localScale.z;
                Vector3 VPos = transform.forward * _l / 2;
                Vector3 Vec = PositionAtLeftEdge;
                return Vec + VPos;
            }
        }

        public virtual Vector3 PositionAtLeftEdgeBack
        {
            get
            {
                float _l = CollisionFX.SelfCol.size.z * transform.localScale.z;
                Vector3 VPos = -transform.forward * _l / 2;
                Vector3 Vec = PositionAtLeftEdge;
                return Vec + VPos;
            }
        }

        public virtual Vector3 PositionAtFrontEdge
        {
            get
            {
                // Front and back edges use the collider's depth along forward and ignore the
                // collider's centre offset.
                float _l = CollisionFX.SelfCol.size.z * transform.localScale.z;
                Vector3 VPos = transform.forward * _l / 2;
                return transform.position + VPos;
            }
        }

        public virtual Vector3 PositionAtFrontEdgeBottom
        {
            get
            {
                float _h = CollisionFX.SelfCol.size.y * transform.localScale.y;
                Vector3 VPos = -transform.up * _h / 2;
                Vector3 Vec = PositionAtFrontEdge;
                return Vec + VPos + transform.up * CollisionFX.SelfCol.center.y;
            }
        }

        public virtual Vector3 PositionAtBackEdge
        {
            get
            {
                float _l = CollisionFX.SelfCol.size.z * transform.localScale.z;
                Vector3 VPos = -transform.forward * _l / 2;
                return transform.position + VPos;
            }
        }

        public virtual Vector3 PositionAtBackEdgeBottom
        {
            get
            {
                float _h = CollisionFX.SelfCol.size.y * transform.localScale.y;
                Vector3 VPos = -transform.up * _h / 2;
                Vector3 Vec = PositionAtBackEdge;
                return Vec + VPos + transform.up * CollisionFX.SelfCol.center.y;
            }
        }

        public virtual Vector3 TopFrontEdgeVector(out Vector3 LeftPoint)
        {
            // Corners are built from the world x and y of the top points and the z of the front
            // points; the result is the right corner minus the left.
            LeftPoint = new Vector3(PositionAtLeftEdgeTop.x, PositionAtLeftEdgeTop.y, PositionAtLeftEdgeFront.z);
            return new Vector3(PositionAtRightEdgeTop.x, PositionAtRightEdgeTop.y, PositionAtRightEdgeFront.z) - LeftPoint;
        }
        public virtual Vector3 TopBackEdgeVector(out Vector3 LeftPoint)
        {
            LeftPoint = new Vector3(PositionAtLeftEdgeTop.x, PositionAtLeftEdgeTop.y, PositionAtLeftEdgeBack.z);
            return new Vector3(PositionAtRightEdgeTop.x, PositionAtRightEdgeTop.y, PositionAtRightEdgeBack.z) - LeftPoint;
        }
        public virtual Vector3 TopEdgeVector(out Vector3 LeftPoint)
        {
            // Both ends use the top centre's z.
            LeftPoint = new Vector3(PositionAtLeftEdge.x, PositionAtTopEdge.y, PositionAtTopEdge.z);
            return new Vector3(PositionAtRightEdge.x, PositionAtTopEdge.y, PositionAtTopEdge.z) - LeftPoint;
        }

        public virtual Vector3 NearestPoint(Vector3 checkPoint, SnapMode edge = SnapMode.Center)
        {
            // Center uses the centre line; Edge and None both use the face lines.
            switch (edge)
            {
                case SnapMode.Center:
                    {
                        return NearestPointOnCenter(checkPoint);
                    }
                default:
                    {
                        return NearestPointOnEdge(checkPoint);
                    }
            }
        }

        /// <summary>
        /// Equal distances share a key, so a later edge overwrites an earlier one.
        /// </summary>
        public Vector3 NearestPointOnBounds(Vector3 position, SnapMode edge = SnapMode.Center)
        {
            Dictionary<float, Vector3> PointDictionary = new Dictionary<float, Vector3>();

            PointDictionary[UnityEngine.Vector3.Distance(position, PositionAtTopEdge)] = PositionAtTopEdge;
            PointDictionary[UnityEngine.Vector3.Distance(position, PositionAtBottomEdge)] = PositionAtBottomEdge;
            PointDictionary[UnityEngine.Vector3.Distance(position, PositionAtLeftEdge)] = PositionAtLeftEdge;
            PointDictionary[UnityEngine.Vector3.Distance(position, PositionAtRightEdge)] = PositionAtRightEdge;

            // Takes the minimum key, then projects the winning edge point again with NearestPoint.
            float Min = UnityEngine.Mathf.Min(PointDictionary.Keys.ToArray());

            return NearestPoint(PointDictionary[Min], edge);
        }

        protected virtual Vector3 NearestPointOnCenter(Vector3 checkPoint)
        {
            // Line through both side edges, which runs along the node's width through its centre.
            return TrigUtilities.NearestPointOnLine(PositionAtRightEdge, PositionAtRightEdge - PositionAtLeftEdge, checkPoint);
        }

        protected virtual Vector3 NearestPointOnEdge(Vector3 checkPoint)
        {
            // Same face search as RegisterCollision; checkPoint comes back unchanged when the
            // nearest face is one of the side faces ignored without edge snapping.
            Vector3 ret = checkPoint;
            Vector3[] allSnapPoints = new Vector3[4];
            allSnapPoints[0] = TrigUtilities.NearestPointOnLine(PositionAtFrontEdge, transform.right, checkPoint);
            allSnapPoints[1] = TrigUtilities.NearestPointOnLine(PositionAtBackEdge, transform.right, checkPoint);
            allSnapPoints[2] = TrigUtilities.NearestPointOnLine(PositionAtLeftEdge, transform.forward, checkPoint);
            allSnapPoints[3] = TrigUtilities.NearestPointOnLine(PositionAtRightEdge, transform.forward, checkPoint);

            allSnapPoints[0].y = checkPoint.y;
            allSnapPoints[1].y = checkPoint.y;
            allSnapPoints[2].y = checkPoint.y;
            allSnapPoints[3].y = checkPoint.y;

            float[] distances = new float[4];
            distances[0] = UnityEngine.Vector3.Distance(checkPoint, allSnapPoints[0]);
            distances[1] = UnityEngine.Vector3.Distance(checkPoint, allSnapPoints[1]);
            distances[2] = UnityEngine.Vector3.Distance(checkPoint, allSnapPoints[2]);
            distances[3] = UnityEngine.Vector3.Distance(checkPoint, allSnapPoints[3]);


            float min = UnityEngine.Mathf.Min(distances);

            int maxSnapPoints = CollisionFX.SnapableToEdge ? 4 : 2;
            for (int a = 0; a < maxSnapPoints; a++)
            {
                if (min == distances[a])
                {
                    ret = allSnapPoints[a];
                }
            }

            return ret;
        }

        /// <summary>
        /// A bounds centred exactly at the origin is treated as empty, so the next renderer
        /// replaces it.
        /// </summary>
        public Bounds GetMultiSelectObjectBounds()
        {
            Bounds retBounds = new Bounds();
            foreach (BaseNodeController node in MultiSelectList)
            {
                // Includes disabled renderers, unlike GetObjectBounds.
                for (int a = 0; a < node.CollisionFX.renderers.Length; a++)
                {
                    if (retBounds.center == Vector3.zero)
                    {
                        retBounds = node.CollisionFX.renderers[a].bounds;
                    }
                    else
                    {
                        retBounds.Encapsulate(node.CollisionFX.renderers[a].bounds);
                    }
                }
            }

            return retBounds;
        }

        public virtual Bounds GetObjectBounds()
        {
            Bounds retBounds = new Bounds();
            // Only enabled renderers count; with none, the result is a zero-size bounds at the
            // origin.
            for (int a = 0; a < CollisionFX.renderers.Length; a++)
            {
                if (CollisionFX.renderers[a].enabled)
                {
                    if (retBounds.center == Vector3.zero)
                    {
                        retBounds = CollisionFX.renderers[a].bounds;
                    }
                    else
                    {
                        retBounds.Encapsulate(CollisionFX.renderers[a].bounds);
                    }
                }
            }

            return retBounds;
        }

        /// <summary>
        /// An empty list divides by zero and gives NaN.
        /// </summary>
        public static Vector3 CalculateCentroid(List<BaseNodeController> nodes)
        {
            Vector3 ret = Vector3.zero;
            float totalX = 0;
            float totalY = 0;
            float totalZ = 0;
            foreach (BaseNodeController node in nodes)
            {
                totalX += node.transform.position.x;
                totalY += node.transform.position.y;
                totalZ += node.transform.position.z;
            }
            ret.x = totalX / nodes.Count;
            ret.y = totalY / nodes.Count;
            ret.z = totalZ / nodes.Count;
            return ret;
        }

        public List<string> SensorIDs { get => _SensorIDs; protected set => _SensorIDs = value; }
        private List<string> _SensorIDs = new List<string>();

        /// <summary>
        /// Sensor ids use the same comma-joined storage as layers.
        /// </summary>
        protected List<string> GetSensorFromProperties()
        {
            // Rebuilt in place from the comma-joined "sensors" property; empty ids between commas
            // are kept.
            _SensorIDs.Clear();
            var sensIDs = GetObjectProperty<string>("sensors");

            if (!string.IsNullOrEmpty(sensIDs))
            {
                var idArray = sensIDs.Split(',');

                foreach (var id in idArray)
                    _SensorIDs.Add(id);
            }

            return _SensorIDs;
        }

        protected void SetSensorToProperties()
        {
            // An empty list writes nothing, so the stored value keeps its previous ids, as with
            // layers.
            var ids = "";

            foreach (var id in _SensorIDs)
            {
                if (string.IsNullOrEmpty(ids))
                    ids = id;
                else
                    ids = ids + "," + id;
            }

            if (!string.IsNullOrEmpty(ids))
                SetObjectProperty<string>("sensors", ids, true);
        }

        public string GetSensor()
        {
            // First sensor id, or an empty string when there are none.
            if (_SensorIDs.Count == 0)
                return "";

            return _SensorIDs[0];
        }
    }
}
