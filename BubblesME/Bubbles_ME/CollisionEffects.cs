/*
 * Holds one placed asset's behaviour settings, such as scaling, snapping, stacking, copying and
 * highlight materials, plus the edge it snaps to and its marker bubbles. Awake caches the first
 * BoxCollider found on the object or its children and every child Renderer, and turns that
 * collider into a trigger. Start then hands the GameObject to the menu controller. Unity runs
 * every Awake before any Start, so SelfCol and renderers are already filled when the menu
 * initializes.
 */
using UnityEngine;
using DraraVel;
using FendaTo.Framework;
using Bubbles_ME_Data;
using DraraVel.Eventing;
using BubblesUtil;
using SimpleJSON;

namespace Bubbles_ME
{
    public class CollisionEffects : MonoBehaviour
    {
        public enum axis { x,
            y,
            z,
            xz,
            all}
        public enum Alignment { Horizontal, Vertical }
        public enum BooleanType { None, Operator, Receiver };

        public enum CollisionState { Scaleable, ScaleWhileSnapped, Snapable, Snapped, UnSnapped, Stackable, Stacked, UnStacked, HorizontalyLockable, VerticalyLockable, Rotateable, RotateWhileSnapped, HorizontalAligned, VerticalAligned, SingleSelect, Rotatable,
            SnapModeCenter,
            SnapModeEdge}
        /// <summary>
        /// The upper-case names share values with Top, Bottom, Left and Right, so LEFT == Left is
        /// true and either name may come back from ToString.
        /// </summary>
        public enum EdgeType { None, Top, Bottom, Left, Right, Front, Back, TopLeft, TopRight, BottomLeft, BottomRight, LEFT = Left, RIGHT = Right, UP = Top, DOWN = Bottom }

        [Header("Settings")]
        public string AssetTypeId;
        public bool Scaleable;
        public bool ScaleWhileSnapped;
        public bool Rotatable = true;
        public bool RotateWhileSnapped;
        public bool ScaleSymetrically;
        public bool ScaleWithWorld;
        public axis WorldScaleAxis;
        public bool ScaleHeight;
        public axis ScaleAxis = axis.xz;
        public bool SnapableToEdge;
        public bool Stackable;
        public bool Floatable;
        public bool HorizontalyLockable;
        public bool VerticalyLockable;
        public bool Snapable = true;
        public bool MultiSelect;
        public bool IsSnapPoint;
        public bool IsStackPoint;
        public bool AttachOnQuickCopy;
        public bool ForceAttachCopyToEdge;
        public bool AllowQuickCopy = true;
        public bool GroupCopy;
        public bool GroupHighlight;
        public bool Paintable;
        public bool Transparent;
        public bool AnchorToFloor;
        public bool VR;
        public bool Annotation;
        public bool IconHide;
        public Alignment ScaleAlignment;
        public Alignment SnappedAlignment;
        public BooleanType booleanType;
        public Transform BooleanObject;
        public Material NormalMaterial;
        public Material LockedMaterial;
        public Material LockedTransparentMaterial;
        public Material TransparentMaterial;
        public Material HighlightMaterial;
        public Material HighlightTransparentMaterial;
        public Vector3 DefaultRotation;
        public EdgeType SnapEdge = EdgeType.Back;
        public GameObject RotateMakerPosition;

        [Header("Static Bubbles")]
        public BubbleMarker[] StaticBubbles;
        /// <summary>
        /// Created at field initialization so that Start can call Initialize on it without a null
        /// check.
        /// </summary>
        public DynamicMenu.MenuBarController MenuController = new DynamicMenu.MenuBarController();
        public float CollisionRadius = 0.5f;
        public float SnapDistance = 1f;
        
        [HideInInspector]
        public BoxCollider SelfCol;

        [HideInInspector]
        public float OriginalSnapDistance = 1f;
        /// <summary>
        /// Assigned only in Awake here, so it stays null until Awake has run.
        /// </summary>
        public Renderer[] renderers { get; protected set; }


        private void Awake()
        {
            // Returns null when no BoxCollider exists, which the next check allows for.
            SelfCol = gameObject.GetComponentInChildren<BoxCollider>();
            renderers = gameObject.GetComponentsInChildren<Renderer>();
            // A trigger reports overlaps without pushing other colliders away.
            if (SelfCol != null ){SelfCol.isTrigger = true;}
        }

        private void Start() 
        {
            MenuController.Initialize(gameObject);
        }
    }
    
}
