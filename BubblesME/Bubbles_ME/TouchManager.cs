using System;
using System.Collections.Generic;
using FendaTo.Framework;
using Unity.XR.CoreUtils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using static Bubbles_ME_Data.MEData;
using static SpacialFunctions;

namespace Bubbles_ME
{
    /// <summary>
    /// Awake stores this component in the static Instance, so the last one to awaken is the one
    /// reachable there; Start subscribes it to the force-select and control-lockout messages.
    /// </summary>
    public class TouchManager : MyMonoBehaviour
    {
        public static bool CTRL;
        public static TouchManager Instance;
        /// <summary>
        /// Vertical lift of the long-press indicator, as a fraction of the canvas height added in
        /// LongTapIndicator; 0.05 raises it by 5% of the canvas height above the touch point.
        /// </summary>
        public float Indiactor_Height = 0.05f;
        private WallTracing WT => WallTracing.Instance;
        /// <summary>
        /// The setter takes one of three paths based on the change: false to true selects, true to
        /// false releases, and true to true drags, but only while MovingTap is set and PauseMoving
        /// is clear. Setting false while already false does nothing. DoTouchHeld sets true on every
        /// held frame so that the drag path runs.
        /// </summary>
        public bool TouchCurrentlyDown
        {
            get => localTouchCurrentlyDown;
            set
            {
                // Both flags are false when the value is unchanged, which sends control to the
                // drag branch further down.
                var turnedOnTouch = value && value != localTouchCurrentlyDown;
                var turnedOffTouch = !value && value != localTouchCurrentlyDown;

                // The backing field is updated before any early return below, so a touch on an
                // ignored layer still counts as down even though no object is recorded.
                localTouchCurrentlyDown = value;
                if (turnedOnTouch || turnedOffTouch)
                {
                    if (turnedOnTouch)
                    {
                        string newTouchedObjectIdentifier = "";
                        // Cleared first so a touch on empty space raycasts at height 0 and does
                        // not keep the node controller from the previous touch.
                        TouchOffsetHeight = 0;
                        LastTouchedNodeController = null;
                        if (SelectTapInfo != null && SelectTapInfo.RaycastedObject != null)
                        {
                            GameObject touchedObj = SelectTapInfo.RaycastedObject;

                            // Objects whose layer bit is missing from AllHitMask are ignored; for
                            // example, layer 5 tests bit 1<<5 = 32 against the mask. The
                            // identifier is emptied and no SELECT_OBJECT is sent, so an ordinary
                            // release afterwards returns early without announcing anything.
                            if ((1 << touchedObj.layer & AllHitMask) == 0)
                            {
                                TouchedObjectIdentifier = string.Empty;
                                return;
                            }
                            
                            // The touched object's world Y becomes the height argument for every
                            // GetWorldPositionVector call made for this touch and its drag.
                            TouchOffsetHeight = touchedObj.transform.position.y;

                            // The controller may sit on the hit object or on any parent, so child
                            // meshes of a node still resolve to that node.
                            if (!touchedObj.TryGetComponent(out LastTouchedNodeController))
                            {
                                LastTouchedNodeController = touchedObj.GetComponentInParent<BaseNodeController>();
                            }
                            
                            // The identifier comes from the node's UniqueId first, then the tag,
                            // then the object name when the tag is empty or Unity's default
                            // "Untagged". For example, an untagged object named Floor with no node
                            // above it gives "Floor".
                            newTouchedObjectIdentifier = LastTouchedNodeController?.UniqueId ?? (
                                string.IsNullOrEmpty(SelectTapInfo.TouchTag) || SelectTapInfo.TouchTag == "Untagged" ?
                                    SelectTapInfo.Obj_name : 
                                    SelectTapInfo.TouchTag);
                        }

                        // The ray goes through the touch point minus TouchObjOffset; for example,
                        // a touch at (500,300) with offset (20,10) casts through (480,290).
                        var screenPointToRay = ViewingCamera.ScreenPointToRay(SingleTapInfo.TouchPosition - SingleTapInfo.TouchObjOffset);
                        var posToTouchMask = GetWorldPositionVector(
                            screenPointToRay,
                            AllHitMask, TouchOffsetHeight);

                        // This is the baseline screen point for the first TOUCH_MOVING delta of
                        // the drag.
                        LastScreenTouchPoint = SingleTapInfo.TouchPosition;
                        // On a miss, LastMovingTouchPosition keeps its value from an earlier
                        // touch.
                        if (posToTouchMask != null)
                        {
                            LastMovingTouchPosition = posToTouchMask.Value;
                        }

                        // Sent before TouchedObjectIdentifier is reassigned, so the fourth
                        // argument carries the previously touched identifier and listeners can
                        // compare old with new.
                        aja.SendMessageImmediate("SELECT_OBJECT", newTouchedObjectIdentifier, "TouchManager", 
                            TouchedObjectIdentifier, SelectTapInfo.TouchTag, SelectTapInfo.RaycastedObject,
                            LastMovingTouchPosition, LastScreenTouchPoint);

                        TouchedObjectIdentifier = newTouchedObjectIdentifier;
                        
                        // Decides whether a one-finger drag in 3D orbits the camera in
                        // RotateOneFinger. It is on for Floor or RoomPlane, and for anything that
                        // is not an already selected node. It is forced off when the identifier
                        // contains Marker, Measuer or Move.
                        bool stationFixtureAndNotSelected = LastTouchedNodeController == null || !LastTouchedNodeController.IsSelected;
                        if (TouchedObjectIdentifier.Contains("Marker") ||
                            TouchedObjectIdentifier.Contains("Measuer") || TouchedObjectIdentifier.Contains("Move"))
                            stationFixtureAndNotSelected = false;

                        if ((TouchedObjectIdentifier == "Floor" || TouchedObjectIdentifier == "RoomPlane" ) || stationFixtureAndNotSelected)
                        {
                            RotateCameraOnMove = true;
                        }
                        else
                        {
                            RotateCameraOnMove = false;
                        }
                    }
                    else
                    {
                        // The release counts as a double tap when DoDoubleTap has set IsDoubleTap,
                        // or when Alt or Command is held, which lets a single mouse click act as
                        // one.
                        if (IsDoubleTap ||
                            Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt) ||
                            Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand))
                        {
                            // Identifiers containing Marker or Measuer get no DoubleTap message
                            // and go straight to clearing RotateCameraOnMove.
                            if (!TouchedObjectIdentifier.Contains("Marker") &&
                                !TouchedObjectIdentifier.Contains("Measuer"))
                            {
                                // Unlike the press ray, this ray has no TouchObjOffset applied.
                                var ray = ViewingCamera.ScreenPointToRay(SingleTapInfo.TouchPosition);
                                var hitTestPlaneNoUI = GetWorldPositionVector(ray, AllHitMask, TouchOffsetHeight);
                                // A miss returns before RotateCameraOnMove is cleared, so it keeps
                                // the value set at the press.
                                if (hitTestPlaneNoUI == null)
                                {
                                    return;
                                }
                                
                                LastMovingTouchPosition = (Vector3)hitTestPlaneNoUI;
                                aja.SendMessageImmediate("DoubleTap", TouchedObjectIdentifier, "TouchManager",
                                    TouchedObjectIdentifier, LastMovingTouchPosition, ray);
                            }
                        }
                        else
                        {
                            // Releases with an empty identifier send nothing; this covers a press
                            // that hit nothing and one on a layer outside AllHitMask.
                            if(string.IsNullOrEmpty(TouchedObjectIdentifier))
                                return;

                            // Stays at the world origin if the floor ray misses.
                            var MovingTouchPosition3D = Vector3.zero;

                            var ray = ViewingCamera.ScreenPointToRay(SingleTapInfo.TouchPosition);
                            // The drop point is taken against FloorMask, while the rotation below
                            // is found against AllHitMask.
                            var posToFloorMask = GetWorldPositionVector(ray, FloorMask, TouchOffsetHeight);
                            if (posToFloorMask != null)
                            {
                                MovingTouchPosition3D = posToFloorMask.Value;
                            }

                            var rotation = SpacialFunctions.FindRotationToPlane(SingleTapInfo.TouchPosition, ViewingCamera, AllHitMask);

                            // Markers are reported on release but do not become the selected
                            // object.
                            if (!TouchedObjectIdentifier.Contains("Marker"))
                            {
                                SelectedObjectIdentifier = TouchedObjectIdentifier;
                            }

                            // MovingTap tells listeners whether this release ends a drag or a
                            // plain tap.
                            aja.SendMessageImmediate("SELECT_OBJECT_UP", TouchedObjectIdentifier, "TouchManager",
                                ray, MovingTouchPosition3D, MovingTap, rotation, LastTouchedNodeController);
                        }

                        // Every completed release turns one-finger orbiting off until the next
                        // press decides again.
                        RotateCameraOnMove = false;
                    }
                }
                else
                {
                    // Drag path, reached when the setter receives true while already true.
                    // PauseMoving skips frames in which the finger did not move since the previous
                    // frame.
                    if (localTouchCurrentlyDown && MovingTap && !PauseMoving)
                    {
                        // SelectTapInfo still refers to the object hit at press time, so the same
                        // object is reported for the whole drag.
                        var objectToMove = SelectTapInfo.RaycastedObject;

                        // Two floor hits are computed: the one shifted by TouchObjOffset is stored
                        // as LastMovingTouchPosition, and the one straight under the finger is
                        // sent separately.
                        var screenPointToRay = ViewingCamera.ScreenPointToRay(MovingTapInfo.TouchPosition - SingleTapInfo.TouchObjOffset);
                        var posToFloorMask = GetWorldPositionVector(screenPointToRay, FloorMask, TouchOffsetHeight);
                        
                        var posToFloorMaskNoDelta = GetWorldPositionVector(ViewingCamera.ScreenPointToRay(MovingTapInfo.TouchPosition), FloorMask, TouchOffsetHeight);

                        if (posToFloorMask != null)
                        {
                            LastMovingTouchPosition = posToFloorMask.Value;
                        }

                        // The delta is measured from the previous drag frame, not from the press;
                        // for example, a last point of (500,300) and a current point of (530,320)
                        // give (30,20).
                        var actualMouseDelta = MovingTapInfo.TouchPosition - LastScreenTouchPoint;
                        LastScreenTouchPoint = MovingTapInfo.TouchPosition;
                        aja.SendMessageImmediate("TOUCH_MOVING", TouchedObjectIdentifier,
                            LastMovingTouchPosition, objectToMove, actualMouseDelta, posToFloorMaskNoDelta, MovingTapInfo.TouchPosition);
                        
                    }
                }
            }
        }
        
        /// <summary>
        /// True on any device type other than Handheld, so the editor and desktop builds also take
        /// the mouse path in GetTouches.
        /// </summary>
        public static bool IsUnitySimulator => UnityEngine.Device.SystemInfo.deviceType != DeviceType.Handheld; 
        public bool TouchChanged { get; set; }

        [Header("GameObject References")] 
        /// <summary>
        /// Parent to walls. Shows if a node cannot be spawned in
        /// </summary>
        public GameObject WallsParent;

        /// <summary>
        /// The identity of the selected GameObject
        /// </summary>
        public string SelectedObjectIdentifier;
        /// <summary>
        /// Identity of last selected GameObject
        /// </summary>
        string LastSelectedObjectIdentifier; // Not used
        /// <summary>
        /// Identity of the last touched GameObject
        /// </summary>
        string TouchedObjectIdentifier;
        
        /// <summary>
        /// Set on each press by the TouchCurrentlyDown setter and cleared on release;
        /// RotateOneFinger orbits the camera only while it is true.
        /// </summary>
        bool RotateCameraOnMove;


        [Header("Input")]
        /// <summary>
        /// Determines if the touch is long enough to be considered a select input
        /// </summary>
        public bool SelectTap;
        /// <summary>
        /// Determines if the touch needs to move node or camera
        /// </summary>
        public bool MovingTap;
        /// <summary>
        /// Determines if the last touch was far away enough to move an object
        /// </summary>
        public bool PauseMoving;
        /// <summary>
        /// Determines if the touch is doubled
        /// </summary>
        public bool DoubleTouch;
        /// <summary>
        /// Determines if the touch is tripled
        /// </summary>
        public bool TripleTouch;
        /// <summary>
        /// Used to determine if the touch is a double tap
        /// </summary>
        private bool TimeDoubleTap;
        /// <summary>
        /// Seconds since the current tap window opened. GetTouches advances it only while
        /// TimeDoubleTap is set. It returns to 0 on a fresh press, when a release is parked, and
        /// when a second press arrives during the wait.
        /// </summary>
        private float NEW_DoubleTapTimer;
        /// <summary>
        /// True between a quick release and either a second tap or the timeout. On timeout,
        /// GetTouches replays the parked release through DoTouchUp.
        /// </summary>
        private bool TouchUpWaiting;
        /// <summary>
        /// Position of the parked release; DoTouchUp receives it when the wait times out.
        /// </summary>
        private Vector2 WaitingTouchPosition;
        /// <summary>
        /// Set by DoDoubleTap just before the release runs; the TouchCurrentlyDown setter reads it
        /// to choose the DoubleTap message.
        /// </summary>
        private bool IsDoubleTap;
        /// <summary>
        /// The range of which a touch can be considered a double tap
        /// </summary>
        public const float NEW_DoubleTapTimerRange = .15f;
        /// <summary>
        /// The range of which a touch can be considered a double tap
        /// </summary>
        public const float DoubleTapTimerRange = 0.25f;
        /// <summary>
        /// The range in which a touch can be considered a single tap
        /// </summary>
        public const float SingleTapTimerRange = 0.25f;
        /// <summary>
        /// The range in which a touch can be considered a long tap
        /// </summary>
        public const float LongTapTimerRange = 0.510f;
        /// <summary>
        /// The length of which the touch has been done for
        /// </summary>
        private float SingleTapTimer;
        /// <summary>
        /// Camera doing the viewing of the world
        /// </summary>
        public Camera ViewingCamera;
        /// <summary>
        /// Determines the start of a game object
        /// </summary>
        private Vector2[] TouchStart;
        /// <summary>
        /// Determines the end of a game object
        /// </summary>
        private Vector2[] TouchEnd;
        /// <summary>
        /// Determines the the 2D vector of the touch
        /// </summary>
        private Vector2[] TouchVectors;
        /// <summary>
        /// Camera Start Position
        /// </summary>
        private Vector3 CamStartPos;
        /// <summary>
        /// Camera start rotation
        /// </summary>
        private Quaternion CamStartRot;
        /// <summary>
        /// Camera start zoom
        /// </summary>
        private float CamStartZoom;
        /// <summary>
        /// Determines if a gesture has been started
        /// </summary>
        private bool StartGesture;
        
        [Header("TouchInfo")]
        /// <summary>
        /// Information for double tap touches
        /// </summary>
        public TouchInfo DoubleTapInfo;
        /// <summary>
        /// Information for single tap touches
        /// </summary>
        public TouchInfo SingleTapInfo;
        /// <summary>
        /// Information for moving tap touches
        /// </summary>
        public TouchInfo MovingTapInfo;
        /// <summary>
        /// Information for selecting tap touches
        /// </summary>
        public TouchInfo SelectTapInfo;
        /// <summary>
        /// Information for long tap touches
        /// </summary>
        public TouchInfo LongTapInfo;

        [Header("Camera Obj")] 
        /// <summary>
        /// GameObject for the camera
        /// </summary>
        public GameObject ViewCam;
        /// <summary>
        /// Determines where the pivot is inside the scene
        /// </summary>
        public GameObject CamPivot;
        /// <summary>
        /// GameObject for the rotation of the camera
        /// </summary>
        public GameObject CamRot;
        /// <summary>
        /// Determines if the app is 2D
        /// </summary>
        public bool Two_D = true;
        /// <summary>
        /// Determines the post processing layer
        /// </summary>
        public PostProcessLayer PPL;
        /// <summary>
        /// The zoom in min for 3D views
        /// </summary>
        public float ZoomInMin = -3;
        /// <summary>
        /// The lighting object in the browser
        /// </summary>
        public GameObject WebGLLighting;
        
        
        [Header("Misc.")]
        /// <summary>
        /// The length based on the screen resolution
        /// </summary>
        private float ScreenDiag = 0;
        /// <summary>
        /// The screen resolution
        /// </summary>
        public Vector2 ScreenRes;
        /// <summary>
        /// The threshold in which the camera has to zoom
        /// </summary>
        private float ZoomThreshold = 0;
        /// <summary>
        /// The magnitude the 2D scroll has passed
        /// </summary>
        private float ScrollMagnitude2D = 0;
        /// <summary>
        /// The magnitude the 3D scroll has passed
        /// </summary>
        private float ScrollMagnitude3D = 0;

        /// <summary>
        /// PanCamera multiplies the screen-fraction offset by the orthographic size times
        /// PanSpeed2D in 2D, or by the camera distance times PanSpeed3D in 3D.
        /// </summary>
        private float PanSpeed3D = 1.5f;
        private float PanSpeed2D = 3;

        /// <summary>
        /// ZoomCamera divides a magnitude by ScreenDiag and multiplies it by ZoomSpeed; ScrollSpeed
        /// turns one wheel notch into 25 units of magnitude.
        /// </summary>
        private float ZoomSpeed = 100;
        private float ScrollSpeed = 25;
        /// <summary>
        /// Starting 3D distance from the pivot, used as a negative local Z by Awake and
        /// ResetCamera.
        /// </summary>
        private float DefaultZoomMagnitude = 26;

        /// <summary>
        /// The current gesture that has been performed
        /// </summary>
        private TouchGesture CurrentGesture;
        /// <summary>
        /// Two-finger gesture class. It is fixed on the first frame both fingers have moved and
        /// returns to None whenever touch variables are reset.
        /// </summary>
        private enum TouchGesture { None, Pan, Zoom }
        /// <summary>
        /// The material the game objects are
        /// </summary>
        public Material GrayMat;
        /// <summary>
        /// The material the game objects are
        /// </summary>
        public Material BlueMat;
        /// <summary>
        /// The material the game objects are
        /// </summary>
        public Material GreenMat;
        /// <summary>
        /// The UI game button for POV
        /// </summary>
        public GameObject POVButton;
        
        
        [Header("UI")]
        /// <summary>
        /// The rectangular area of the canvas
        /// </summary>
        public RectTransform LongTapCanvas;
        /// <summary>
        /// The UI for the timer
        /// </summary>
        public RectTransform LongTapTimerUI;
        /// <summary>
        /// The Mask for which shows the UI
        /// </summary>
        public RectTransform LongTapTimerMask;
        /// <summary>
        /// Determines if the user is allowed to use the UI Timer
        /// </summary>
        private bool LongTapUI = false;

        /// <summary>
        /// Previous camera position
        /// </summary>
        private Vector3 PrevCamPos3D;
        /// <summary>
        /// Previous camera rotation
        /// </summary>
        private Quaternion PrevCamRot3D;
        /// <summary>
        /// Previous zoom value
        /// </summary>
        private float PrevZoomValue2D;

        /// <summary>
        /// World point of the latest successful hit on press, drag or double tap. It is sent with
        /// SELECT_OBJECT, TOUCH_MOVING and DoubleTap, and keeps its old value when a raycast
        /// misses.
        /// </summary>
        private Vector3 LastMovingTouchPosition;
        /// <summary>
        /// Screen point of the previous press or drag frame, used for the per-frame TOUCH_MOVING
        /// delta.
        /// </summary>
        private Vector2 LastScreenTouchPoint;
        
        /// <summary>
        /// World Y of the object hit at the press, or 0 when nothing was hit; it is the height
        /// argument of each GetWorldPositionVector call for that touch.
        /// </summary>
        private float TouchOffsetHeight = 0;

        /// <summary>
        /// The last touched game object's controller
        /// </summary>
        private BaseNodeController LastTouchedNodeController;

        /// <summary>
        /// Backing field of TouchCurrentlyDown. Writing it directly skips the select, release and
        /// drag messages the property sends.
        /// </summary>
        private bool localTouchCurrentlyDown;

        /// <summary>
        /// Resolves the camera and caches the screen size once, so ScreenDiag and ScreenRes keep
        /// their startup values. The 3D defaults seeded here are what Start's MoveTo3D applies: 26
        /// units behind the pivot, 30° pitch and 180° yaw.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            Instance = this;
            ViewingCamera = ViewCam.GetComponent<Camera>();
            // Screen diagonal in pixels; 1920x1080 gives about 2202.9. ZoomCamera divides by it,
            // so a pinch across the same fraction of the screen zooms equally at any resolution.
            ScreenDiag = Mathf.Sqrt(Mathf.Pow(Screen.width, 2) + Mathf.Pow(Screen.height, 2));
            ScreenRes = new Vector2(Screen.width, Screen.height);
            PrevCamPos3D = new Vector3(0, 0, -DefaultZoomMagnitude);
            PrevCamRot3D.eulerAngles = new Vector3(30, 180, 0);
        }

        /// <summary>
        /// Set on the first frame a pan key goes down. It is cleared in MockMouseGestures on a
        /// frame with no direction key held where neither camera branch ran.
        /// </summary>
        bool UserIsPanningWithKeyboard = false;
        private Vector3 KeyCameraDelta = Vector3.zero;
        /// <summary>
        /// Virtual drag pixels added per frame for each held key axis.
        /// </summary>
        private float KeyCameraMoveSpeed = 2;
        /// <summary>
        /// The arrays hold one start, end and vector slot per touch index, up to 10. MoveTo3D then
        /// applies the 3D pose that Awake seeded.
        /// </summary>
        private void Start()
        {
            aja.AddMessageListener(OnNodeForceSelect, "ME_NODE_FORCE_SELECT");
            aja.AddMessageListener(ControlLockOut, "CONTROL_LOCKOUT");
            TouchStart = new Vector2[10];
            TouchEnd = new Vector2[10];
            TouchVectors = new Vector2[10];
            MoveTo3D();
            ControlsLockedOut = false;
        }

        /// <summary>
        /// Set by CONTROL_LOCKOUT; while true, MockMouseGestures applies no mouse or key pan, no
        /// orbit and no wheel or Q/E zoom.
        /// </summary>
        bool ControlsLockedOut = false;
        /// <summary>
        /// Parameter 0 is read as a bool through aja.ParseParam.
        /// </summary>
        public void ControlLockOut(string eventName, params object[] p) {
            ControlsLockedOut = aja.ParseParam<bool>(p, 0);
        }

        /// <summary>
        /// Selects a node by identifier from outside touch input and sends SELECT_OBJECT_UP with
        /// only that identifier, with no ray, position or rotation. Null or empty parameter arrays
        /// are ignored.
        /// </summary>
        public void OnNodeForceSelect(string eventName, params object[] p)
        {
            if (p == null || p.Length == 0)
                return;

            SelectedObjectIdentifier = (string)p[0];
            aja.SendMessageImmediate("SELECT_OBJECT_UP", SelectedObjectIdentifier);
        }

        /// <summary>
        /// True only between a one-finger press that began off UI with RotateCameraOnMove set and
        /// that finger's release.
        /// </summary>
        bool rotatingCamera = false;
        /// <summary>
        /// All input is skipped while a catalog or measurement popup instance exists, so a touch
        /// still down when one opens is not released here until it closes.
        /// </summary>
        void Update()
        {
            if (PopupCatalog.Instance != null)
            {
                return;
            }
            if (PopupMeasurements.Instance != null)
            {
                return;
            }

            GetTouches();

            // Runs after GetTouches, so a press made this frame has its long-press enabling
            // cancelled before the next held frame.
            if (Bubbles_ME_UI.UIManager.Instance.isViewOnly)
            {
                LongTapUI = false;
                SingleTapInfo.EnableLongTap = false;
            }

            // Leaving the window while pressed forces the setter's release path, using the last
            // stored touch position.
            if (TouchCurrentlyDown && !IsMouseOverGameWindow(Input.mousePosition))
                TouchCurrentlyDown = false;
        }

        /// <summary>
        /// Touch count seen on the previous frame. A change resets every start and end point and
        /// the gesture, so adding or lifting a finger does not make the camera jump.
        /// </summary>
        int prevFingers;
        private void GetTouches()
        {
            if (prevFingers != Input.touchCount)
            {
                ResetTouchVariables();
                prevFingers = Input.touchCount;
            }
            // Mouse emulation runs alongside real touches on non-handheld devices.
            if (IsUnitySimulator) // Allows for testing in unity editor
            {
                MouseMockInput();
            }

            // Mouse buttons, the wheel and keys move the camera only on frames with no finger
            // down.
            if (Input.touchCount == 0)
            {
                MockMouseGestures();
            }

            switch (Input.touchCount)
            {
                case 0:
                {
                    break;
                }
                case 1:
                {    // Input.GetTouch(0) - 1st finger 
                    SingleFingerInputs();
                    break;
                }
                case 2:
                {    // Input.GetTouch(0) - 1st finger; Input.GetTouch(1) - 2nd finger
                    DoubleFingerInputs();
                    break;
                }
                // Three fingers are counted but start no gesture in this switch.
                case 3:
                {  // Input.GetTouch(0) - 1st finger; Input.GetTouch(1) - 2nd finger; Input.GetTouch(2) - 3rd finger
                    break;
                }
            }

            // A quick release parked by DoTouchUp is replayed here with its stored position once
            // the window has passed. This check runs before this frame's timer increment.
            if (TouchUpWaiting)
            {
                if (NEW_DoubleTapTimer > NEW_DoubleTapTimerRange)
                {
                    DoTouchUp(WaitingTouchPosition);
                }
            }

            if (TimeDoubleTap)
            {
                NEW_DoubleTapTimer += Time.deltaTime;
            }
        }

        
        /// <summary>
        /// Starts a new tap unless a tap window is still open. A press inside the window only
        /// restarts the timer when a release is parked, so the next release completes a double tap.
        /// Example: press at 0 s, release at 0.10 s (parked, timer 0), press at 0.20 s (timer 0.10
        /// reset to 0), release at 0.25 s (timer 0.05 ≤ 0.15) calls DoDoubleTap.
        /// </summary>
        private void DoTouchDown(Vector3 TouchPosition)
        {
            if (!TimeDoubleTap || NEW_DoubleTapTimer > NEW_DoubleTapTimerRange)
            {
                TimeDoubleTap = true;
                NEW_DoubleTapTimer = 0;
                TouchUpWaiting = false;
                IsDoubleTap = false;
                MovingTap = false;
                SelectTap = false;
                SingleTapTimer = 0f;
                // SelectTapInfo below is set to this same object, so DoTouchHeld's later writes to
                // SingleTapInfo.TouchPosition are also seen through SelectTapInfo.
                SingleTapInfo = new TouchInfo(0, TouchPosition, ViewingCamera);

                // Presses over UI return with SelectTap false and TouchCurrentlyDown unchanged, so
                // nothing is selected; touches tagged BubbleMarker pass even over UI.
                if (IsPointerOverUIObjectGlobal(TouchPosition) && SingleTapInfo.TouchTag != "BubbleMarker")
                {
                    return;
                }

                if (SingleTapInfo.TouchTag == "UI")
                {
                    return;
                }

                SelectTap = true;
                SelectTapInfo = SingleTapInfo;
                LongTapInfo = new TouchInfo(0, TouchPosition, ViewingCamera, false);
                // This captured camera state is the base that any following pan, orbit or zoom
                // offsets are applied to.
                CamStartPos = CamPivot.transform.localPosition;
                CamStartRot = CamRot.transform.localRotation;
                if (Two_D == true)
                {
                    CamStartZoom = ViewingCamera.orthographicSize;
                    ScrollMagnitude2D = 0;
                }
                else
                {
                    CamStartZoom = ViewCam.transform.localPosition.z;
                    ScrollMagnitude3D = 0;
                }

                LongTapUI = SingleTapInfo.EnableLongTap;
                // Runs the setter's select path, which resolves and announces the touched object.
                TouchCurrentlyDown = true;
            }
            else
            {
                if(TouchUpWaiting)
                    NEW_DoubleTapTimer = 0;
            }
        }
        /// <summary>
        /// Resets all variables that have been used to determine this specific touch. Manages the touch up event
        /// </summary>
        /// <param name="TouchPosition"></param>
        private void DoTouchUp(Vector3 TouchPosition)
        {
            if (SingleTapInfo == null)
                return;

            if (SingleTapInfo.TouchTag == "UI")
                return;

            // Inside the window, the release is either the second half of a double tap or is
            // parked for GetTouches to replay. Past the window, it is a real release. A press held
            // for 0.4 s releases here at once, because the timer has been running since the press.
            if (NEW_DoubleTapTimer <= NEW_DoubleTapTimerRange)
            {
                if (TouchUpWaiting)
                {
                    DoDoubleTap(TouchPosition);
                }
                else
                {
                    TouchUpWaiting = true;
                    WaitingTouchPosition = TouchPosition;
                    IsDoubleTap = false;
                    NEW_DoubleTapTimer = 0;
                }
            }
            else
            {
                // Closes the tap window so the next press starts a fresh tap.
                TimeDoubleTap = false;
                TouchUpWaiting = false;
                NEW_DoubleTapTimer = 0;
                IsDoubleTap = false;


                // The setter's release path runs before the UI check, so releases over UI still
                // announce SELECT_OBJECT_UP or DoubleTap.
                TouchCurrentlyDown = false;

                if (IsPointerOverUIObjectGlobal(TouchPosition) && SingleTapInfo.TouchTag != "BubbleMarker")
                {
                    return;
                }

                LongTapTimerMask.gameObject.SetActive(false);

                // After a mouse pan or orbit, only the gesture flags are cleared and MovingTap and
                // SelectTap keep their values.
                if (TripleTouch || DoubleTouch)
                {
                    TripleTouch = false;
                    DoubleTouch = false;
                }
                else
                {
                    MovingTap = false;
                    SelectTap = false;
                    SingleTapTimer = 0f;
                }
            }
        }


        /// <summary>
        /// Touch where the user is actively touching the screen
        /// </summary>
        /// <param name="TouchPosition"></param>
        private void DoTouchHeld(Vector3 TouchPosition)
        {
            // Over UI, held frames neither advance the long press nor drag, unless the touch is
            // tagged BubbleMarker.
            if (IsPointerOverUIObjectGlobal(TouchPosition) && SingleTapInfo.TouchTag != "BubbleMarker")
            {
                return;
            }

            if (SingleTapInfo == null || SingleTapInfo.TouchTag == "UI")
                return;


            SingleTapTimer += Time.deltaTime;

            // This method never clears MovingTap once it is set, so the touch stays a drag until
            // the release or a new press.
            if (Vector2.Distance(SingleTapInfo.TouchPosition, TouchPosition) > 13f) // Non-zero: to allow for pen jiggling motions
            {
                MovingTap = true;
            }

            if (MovingTap)
            {
                // While dragging, the reference point follows the finger each frame, so
                // PauseMoving is true exactly on frames with no movement since the previous one.
                PauseMoving = Vector2.Distance(SingleTapInfo.TouchPosition, TouchPosition) == 0;
                SingleTapInfo.TouchPosition = TouchPosition;
            }
            
            // Rebuilt on every held frame; the setter's drag path reads its TouchPosition.
            MovingTapInfo = new TouchInfo(0, TouchPosition, ViewingCamera, false);

            // Setting true while already down runs the setter's drag path, not a new selection.
            TouchCurrentlyDown = true;

            // Long-press progress continues only while the finger has not left the press point at
            // all.
            if (SingleTapInfo.TouchPosition == MovingTapInfo.TouchPosition && !MovingTap)
            {
                MovingTap = false;

                if (!LongTapUI)
                {
                    return;
                }

                // For example, 0.255 s held gives 0.255 / 0.51 = 0.5, which turns the indicator
                // halfway.
                var Percentage = Mathf.Min(1, SingleTapTimer / LongTapTimerRange);
                LongTapIndicator(Percentage, TouchPosition);

                // Past 0.51 s the long press fires once; clearing LongTapUI stops any further
                // TOUCH_LONG for this touch, because only DoTouchDown sets it again.
                if (SingleTapTimer > LongTapTimerRange)
                {
                    LongTapUI = false;
                    LongTapTimerMask.gameObject.SetActive(false);
                    MovingTap = false;
                    SingleTapTimer = 0f;

                    aja.SendMessageImmediate("TOUCH_LONG", TouchedObjectIdentifier, "", LongTapInfo.TouchTag);
                }
            }
            else
            {
                // Any movement cancels the long press for the rest of this touch.
                if (LongTapUI)
                {
                    LongTapUI = false;
                    LongTapTimerMask.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Handles touch frames reported as Stationary. It only advances the long-press timer and
        /// indicator, and it sets TouchCurrentlyDown again only while the long press is still
        /// pending.
        /// </summary>
        private void DoTouchStationary(Vector3 TouchPosition)
        {
            if (SingleTapInfo is null or {TouchTag: "UI"})
                return;

            if (!LongTapUI)
            {
                return;
            }

            SingleTapTimer += Time.deltaTime;

            var Percentage = Mathf.Min(1, SingleTapTimer / LongTapTimerRange);
            LongTapIndicator(Percentage, TouchPosition);

            if (SingleTapTimer > LongTapTimerRange)
            {
                LongTapUI = false;
                LongTapTimerMask.gameObject.SetActive(false);

                MovingTap = false;
                SingleTapTimer = 0f;

                aja.SendMessageImmediate("TOUCH_LONG", TouchedObjectIdentifier, "", LongTapInfo.TouchTag);
            }

            TouchCurrentlyDown = true;
        }

        /// <summary>
        /// Second release inside the window. It closes the window, records DoubleTapInfo and sets
        /// IsDoubleTap before releasing, so the setter sends DoubleTap instead of SELECT_OBJECT_UP.
        /// IsDoubleTap stays set until the next fresh press or parked release clears it.
        /// </summary>
        private void DoDoubleTap(Vector3 TouchPosition)
        {
            IsDoubleTap = true;
            TimeDoubleTap = false;
            TouchUpWaiting = false;
            NEW_DoubleTapTimer = 0;
            DoubleTapInfo = new TouchInfo(0, TouchPosition, ViewingCamera, false);

            TouchCurrentlyDown = false;
        }

        /// <summary>
        /// The edges count as inside: x from 0 to Screen.width and y from 0 to Screen.height,
        /// inclusive.
        /// </summary>
        bool IsMouseOverGameWindow(Vector3 TouchPosition) {
            return !(0f > TouchPosition.x || 0f > TouchPosition.y || Screen.width < TouchPosition.x || Screen.height < TouchPosition.y);
        }

        /// <summary>
        /// Allows for movement information from a mouse click without a touchscreen
        /// </summary>
        private void MouseMockInput()
        {
            // Mouse events outside the window are dropped, so a button released outside is not
            // seen here; the window check in Update releases such touches instead.
            if (!IsMouseOverGameWindow(Input.mousePosition))
                return;

            // Only one of down, up or held is handled per frame, in that order of priority.
            if (Input.GetMouseButtonDown(0))
            {
                DoTouchDown(Input.mousePosition);
            }
            else if (Input.GetMouseButtonUp(0) || (NEW_DoubleTapTimer > DoubleTapTimerRange && TouchUpWaiting))
            {
                // Also reached without a button event when a parked release has waited past
                // DoubleTapTimerRange (0.25 s); the current mouse position is used then.
                DoTouchUp(Input.mousePosition);
            }
            else if (Input.GetMouseButton(0))
            {
                DoTouchHeld(Input.mousePosition);
            }
        }
        
        /// <summary>
        /// Allows for Mouse Gestures from the 3 types of touchable operations
        /// </summary>
        /// <para>Left Click: Drag </para>
        /// <para>Middle Click: Panning (Moving)</para>
        /// <para>Right Click: Rotation (Orbit)</para>
        /// <para>Scroll Wheel: Zoom (In and out)</para>
        private void MockMouseGestures()
        {
            if (!IsMouseOverGameWindow(Input.mousePosition))
                return;

            // Control or Command changes are broadcast only on the frame the key goes down or up.
            var ctrlDown = Input.GetKeyDown(KeyCode.LeftControl) || Input.GetKeyDown(KeyCode.RightControl) || Input.GetKeyDown(KeyCode.LeftCommand) || Input.GetKeyDown(KeyCode.RightCommand);
            var ctrlUp = Input.GetKeyUp(KeyCode.LeftControl) || Input.GetKeyUp(KeyCode.RightControl) || Input.GetKeyUp(KeyCode.LeftCommand) || Input.GetKeyUp(KeyCode.RightCommand);

            if (ctrlDown)
            {
                aja.SendMessageImmediate("ControlKeyDown");
            }
            else if(ctrlUp)
            {
                aja.SendMessageImmediate("ControlKeyUp");
            }
            
            // The gesture flags are rebuilt every frame from the buttons held now.
            DoubleTouch = false;
            TripleTouch = false;
            // The middle button pans: its press frame captures the start point and the camera
            // base, and DoubleTouch selects the pan branch below.
            if (Input.GetMouseButton(2))
            {
                if (Input.GetMouseButtonDown(2))
                {
                    TouchStart[0] = Input.mousePosition;
                    CamStartPos = CamPivot.transform.localPosition;
                    CamStartRot = CamRot.transform.localRotation;

                    if (Two_D == true)
                    {
                        CamStartZoom = ViewingCamera.orthographicSize;
                        ScrollMagnitude2D = 0f;
                    }
                    else
                    {
                        CamStartZoom = ViewCam.transform.localPosition.z;
                        ScrollMagnitude3D = 0f;
                    }
                }

                DoubleTouch = true;

                if (Input.GetMouseButtonUp(2))    // On Release
                {
                    DoubleTouch = false;
                    ResetTouchVariables();
                }
            }
            else if (Input.GetMouseButton(1))
            {
                // The right button orbits in 3D through TripleTouch; the middle button takes
                // priority when both are held.
                if (Input.GetMouseButtonDown(1))
                {
                    TouchStart[0] = Input.mousePosition;
                    CamStartPos = CamPivot.transform.localPosition;
                    CamStartRot = CamRot.transform.localRotation;

                    if (Two_D == true)
                    {
                        CamStartZoom = ViewingCamera.orthographicSize;
                        ScrollMagnitude2D = 0f;
                    }
                    else
                    {
                        CamStartZoom = ViewCam.transform.localPosition.z;
                        ScrollMagnitude3D = 0f;
                    }
                }

                TripleTouch = true;

                if (Input.GetMouseButtonUp(1))    // On Release
                {
                    TripleTouch = true;
                    ResetTouchVariables();
                }
            }

            // All mouse and keyboard camera motion is skipped while a popup is visible or controls
            // are locked out.
            if (PopupManager.IsPopupVisible() == false && !ControlsLockedOut)
            {
                var keyUp = KeyCode.W;
                var keyUp2 = KeyCode.UpArrow;

                var keyDown = KeyCode.S;
                var keyDown2 = KeyCode.DownArrow;

                var keyLeft = KeyCode.A;
                var keyLeft2 = KeyCode.LeftArrow;

                var keyRight = KeyCode.D;
                var keyRight2 = KeyCode.RightArrow;

                var keyReset = KeyCode.Space;

                bool keyDownAnyKey =
                    Input.GetKeyDown(keyUp) ||
                    Input.GetKeyDown(keyUp2) ||
                    Input.GetKeyDown(keyRight) ||
                    Input.GetKeyDown(keyRight2) ||
                    Input.GetKeyDown(keyLeft) ||
                    Input.GetKeyDown(keyLeft2) ||
                    Input.GetKeyDown(keyDown) ||
                    Input.GetKeyDown(keyDown2);

                // The first pan-key frame seeds a virtual drag at the origin and captures the
                // camera base, so held keys extend one continuous drag.
                if (!UserIsPanningWithKeyboard && keyDownAnyKey)
                {
                    UserIsPanningWithKeyboard = true;
                    TouchEnd[0] = new Vector2(0, 0);
                    TouchStart[0] = new Vector2(0, 0);
                    CamStartPos = CamPivot.transform.localPosition;
                    CamStartRot = CamRot.transform.localRotation;
                }


                var up = Input.GetKey(keyUp) || Input.GetKey(keyUp2);
                var right = Input.GetKey(keyRight) || Input.GetKey(keyRight2);
                var left = Input.GetKey(keyLeft) || Input.GetKey(keyLeft2);
                var down = Input.GetKey(keyDown) || Input.GetKey(keyDown2);
                var reset = Input.GetKey(keyReset);

                bool keyPress = up || left || down || right;

                // Left and down give positive components. For example, W alone gives (0,-1),
                // scaled to (0,-2) per frame; after 30 frames TouchEnd[0] is (0,-60), and that is
                // what PanCamera receives.
                Vector2 KeyCameraDelta = new Vector2(Convert.ToInt32(left) - Convert.ToInt32(right), Convert.ToInt32(down) - Convert.ToInt32(up));
                KeyCameraDelta *= KeyCameraMoveSpeed;

                // Holding Space turns held direction keys from panning into orbiting.
                if ((DoubleTouch || keyPress) && !reset)
                {
                    if (keyPress)
                    {
                        TouchEnd[0] += KeyCameraDelta;
                    }
                    else
                    {
                        TouchEnd[0] = Input.mousePosition;
                    }

                    Vector2 Avg = (TouchEnd[0] - TouchStart[0]);

                    PanCamera(Avg);
                }
                else if (TripleTouch && !Two_D || (reset && keyPress))
                {
                    // The orbit branch is entered for a right-button drag in 3D, or for Space with
                    // a direction key. && binds tighter than ||, so Space with a direction key
                    // enters it in 2D as well.
                    if (reset)
                    {
                        TouchEnd[0] += KeyCameraDelta;
                    }
                    else
                    {
                        TouchEnd[0] = Input.mousePosition;
                    }
                    Vector2 Avg = (TouchEnd[0] - TouchStart[0]);

                    RotateCamera(Avg);
                }
                else if (!keyPress)
                {
                    // Ends the key drag once no direction key is held, so the next key press seeds
                    // a new start.
                    UserIsPanningWithKeyboard = false;
                }

                // Q zooms out and E zooms in by half a wheel notch each frame. The wheel takes
                // precedence and is ignored when PopupManager.GetNoMouseZoom is true; Q and E are
                // not.
                var controlPressed = Input.GetKey(KeyCode.Q) || Input.GetKey(KeyCode.E);

                if ((Input.mouseScrollDelta.y != 0.0f && !PopupManager.GetNoMouseZoom()) || controlPressed)
                {
                    float ScrollDirection = 0;
                    if (Input.mouseScrollDelta.y != 0.0f)
                    {
                        ScrollDirection = Input.mouseScrollDelta.y;
                    }
                    else if (Input.GetKey(KeyCode.Q))
                        ScrollDirection = -0.5f;
                    else if (Input.GetKey(KeyCode.E))
                        ScrollDirection = 0.5f;
                        
                    if (Two_D == true)
                    {
                        // The accumulated magnitude is stored only when ZoomCamera reports a
                        // change off the near limit, so pushing past that limit builds no reserve.
                        // For example, in 2D one notch up gives 0 - 1 × 25 = -25.
                        var ScrollMagnitudeCache2D = ScrollMagnitude2D - ScrollDirection * ScrollSpeed;
                        if (ZoomCamera(ScrollMagnitudeCache2D))
                        {
                            ScrollMagnitude2D = ScrollMagnitudeCache2D;
                        }
                    }
                    else
                    {
                        var ScrollMagnitudeCache3D = ScrollMagnitude3D - ScrollDirection * ScrollSpeed;
                        if (ZoomCamera(ScrollMagnitudeCache3D))
                        {
                            ScrollMagnitude3D = ScrollMagnitudeCache3D;
                        }
                    }
                }
            }
        }

        private void SingleFingerInputs()
        {
            // Marks the camera as not moving for wall tracing, then maps this finger's phase onto
            // the tap handlers.
            WallTracing.Instance.MovingCamera = false;
            Touch touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Began)
            {
                DoTouchDown(touch.position);
            }
            else if (touch.phase == TouchPhase.Ended)  // On Release
            {
                DoTouchUp(touch.position);
            }
            else if (touch.phase == TouchPhase.Moved)
            {
                // The following allows for moving the camera after the double tap timer is reached after a long hold. This sets the MovingTap off to allow for camera movement as opposed to node movement
                if (MovingTap || Vector2.Distance(SingleTapInfo.TouchPosition, touch.position) > 33)
                {
                    // Until a drag has begun, moves within 33 pixels of the tap point are ignored,
                    // so for real fingers the 13-pixel check in DoTouchHeld is only reached past
                    // 33 pixels.
                    DoTouchHeld(touch.position);
                }
            }
            else if(touch.phase == TouchPhase.Stationary)
            {
                DoTouchStationary(touch.position);
            }

            // Runs after the phase handler, so a press on this frame has already decided
            // RotateCameraOnMove.
            if (!Two_D)
            {
                RotateOneFinger();
            }
        }

        private void DoubleFingerInputs()
        {
            // Set on every two-finger frame and cleared by SingleFingerInputs.
            WallTracing.Instance.MovingCamera = true;

            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch touch = Input.GetTouch(i);

                // Each new finger resets its own start point and captures the camera base for the
                // pinch or pan.
                if (touch.phase == TouchPhase.Began)                // Setting inputs that occur at touch
                {
                    DoubleTouch = true;
                    ResetTouchVariables(i);
                    StartGesture = true;
                    CamStartPos = CamPivot.transform.localPosition;
                    CamStartRot = CamRot.transform.localRotation;
                    if (Two_D == true)
                    {
                        CamStartZoom = ViewingCamera.orthographicSize;
                    }
                    else
                    {
                        CamStartZoom = ViewCam.transform.localPosition.z;
                    }
                }
                else if (touch.phase == TouchPhase.Ended) // On Release
                {
                    ResetTouchVariables(i);
                    StartGesture = false;
                    DoubleTouch = false;
                    TripleTouch = false;
                }
                else if (touch.phase == TouchPhase.Moved)
                {
                    TouchEnd[i] = touch.position;
                }

                // Each vector is that finger's total offset since its start point.
                TouchVectors[i] = TouchEnd[i] - TouchStart[i];
            }

            if (StartGesture)
            {
                // No gesture is chosen until both fingers have moved.
                if (TouchVectors[0] == Vector2.zero || TouchVectors[1] == Vector2.zero)
                {
                    return;
                }
                Vector2 Avg;
                Vector2 CurrentTouchVector;
                Vector2 LastTouchVector;
                float Zoom;

                switch (CurrentGesture)
                {
                    case TouchGesture.None:
                        // Pan or pinch is decided once, by comparing the mean displacement with
                        // half the change in finger distance. Both fingers moving (40,0) give Avg
                        // (40,0) and Zoom 0, a pan. Fingers going from (100,0),(300,0) to
                        // (50,0),(350,0) give Avg 0 and Zoom (200 − 300)/2 = −50, a zoom in.
                        Avg = (TouchVectors[1] + TouchVectors[0])/2;    // Avg Distance travelled
                        CurrentTouchVector = (TouchStart[0] - TouchStart[1]);   // Touch ONE AND TWO Touch Start
                        LastTouchVector = (TouchEnd[0] - TouchEnd[1]);	// Touch One and Two End
                        Zoom = (CurrentTouchVector.magnitude - LastTouchVector.magnitude) / 2;   
                        if (Mathf.Abs(Avg.magnitude) > Mathf.Abs(Zoom))
                        {
                            CurrentGesture = TouchGesture.Pan;
                            PanCamera(Avg);
                        }
                        else
                        {
                            CurrentGesture = TouchGesture.Zoom;
                            ZoomCamera(Zoom);
                        }
                        break;
                    // Once chosen, the gesture stays until a reset, so a pan does not turn into a
                    // zoom partway through.
                    case TouchGesture.Pan:
                        Avg = (TouchVectors[1] + TouchVectors[0]) / 2;
                        PanCamera(Avg);
                        break;
                    case TouchGesture.Zoom:
                        CurrentTouchVector = (TouchStart[0] - TouchStart[1]);
                        LastTouchVector = ((TouchEnd[0] - TouchEnd[1]));
                        Zoom = (CurrentTouchVector.magnitude - LastTouchVector.magnitude) / 2;
                        ZoomCamera(Zoom);
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Rotates the camera around the selected object
        /// </summary>
        private void RotateOneFinger() // For rotating camera
        {
            // Orbiting is possible only when the press landed on something that allows it; Pole
            // and Marker tags opt out.
            if (RotateCameraOnMove)
            {
                if (SingleTapInfo.TouchTag.Contains("Pole"))
                    return;
                if (SingleTapInfo.TouchTag.Contains("Marker"))
                    return;

                Touch touch = Input.GetTouch(0);

                if (touch.phase == TouchPhase.Began)
                {
                    if (!IsPointerOverUIObjectGlobal(Input.mousePosition))
                    {
                        rotatingCamera = true;
                        TouchStart[0] = touch.position;
                        TouchEnd[0] = touch.position;
                        CamStartPos = CamPivot.transform.localPosition;
                        CamStartRot = CamRot.transform.localRotation;
                        if (Two_D == true)
                        {
                            CamStartZoom = ViewingCamera.orthographicSize;
                        }
                        else
                        {
                            CamStartZoom = ViewCam.transform.localPosition.z;
                        }
                    }
                }
                else if (touch.phase == TouchPhase.Ended) // On Release
                {
                    if (rotatingCamera)
                    {
                        TouchStart[0] = touch.position;
                        TouchEnd[0] = touch.position;
                        DoubleTouch = false;
                        TripleTouch = false;
                        rotatingCamera = false;
                    }
                }
                else if (touch.phase == TouchPhase.Moved)
                {
                    if (rotatingCamera)
                    {
                        TouchEnd[0] = touch.position;
                    }
                }

                if (Two_D)
                    return;

                // The orbit uses the total offset from where the finger went down, applied to the
                // rotation captured at that moment.
                Vector2 Avg = (TouchEnd[0] - TouchStart[0]);

                if (Avg == Vector2.zero)
                {
                    return;
                }
                    
                if (rotatingCamera)
                {
                    RotateCamera(Avg);
                }
            }
        }

        /// <summary>
        /// Averages the three fingers' offsets and rotates from the captured rotation; it works
        /// only in 3D and only once all three fingers have moved.
        /// </summary>
        private void TripleFingerInputs()
        {
            if (Two_D)
                return;
            
            WallTracing.Instance.MovingCamera = true;

            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch touch = Input.GetTouch(i);

                if (touch.phase == TouchPhase.Began)                // Setting inputs that occur at touch
                {
                    TripleTouch = true;
                    ResetTouchVariables(i);
                    CamStartPos = CamPivot.transform.localPosition;
                    CamStartRot = CamRot.transform.localRotation;
                    if (Two_D == true)
                    {
                        CamStartZoom = ViewingCamera.orthographicSize;
                    }
                    else
                    {
                        CamStartZoom = ViewCam.transform.localPosition.z;
                    }
                }
                else if (touch.phase == TouchPhase.Ended) // On Release
                {
                    ResetTouchVariables(i);
                    DoubleTouch = false;
                    TripleTouch = false;
                }
                else if (touch.phase == TouchPhase.Moved)
                {
                    TouchEnd[i] = touch.position;
                }

                TouchVectors[i] = TouchEnd[i] - TouchStart[i];
            }
            
            if (TouchVectors[0] == Vector2.zero || TouchVectors[1] == Vector2.zero || TouchVectors[2] == Vector2.zero)
            {
                return;
            }

            Vector2 Avg = (TouchVectors[2] + TouchVectors[1] + TouchVectors[0]) / 3;

            RotateCamera(Avg);
        }
        
        /// <summary>
        /// Resets the start and end of each current touch to its present position and clears the
        /// gesture; with no fingers down, only the gesture is cleared.
        /// </summary>
        private void ResetTouchVariables()
        {
            for (int i = 0; i < Input.touchCount; i++)
            {
                ResetTouchVariables(i);
            }
            CurrentGesture = TouchGesture.None;
        }

        /// <summary>
        /// Indices beyond the 10 array slots are ignored. Afterwards start equals end, so that
        /// touch's vector stays zero until it moves.
        /// </summary>
        private void ResetTouchVariables(int touchIndex)
        {
            if (touchIndex >= TouchStart.Length)
            {
                return;
            }
            Touch touch = Input.GetTouch(touchIndex);
            if (touchIndex < TouchStart.Length)
            {
                TouchStart[touchIndex] = touch.position;
                TouchEnd[touchIndex] = touch.position;
            }
            CurrentGesture = TouchGesture.None;
        }

        /// <summary>
        /// Sets the zoom from CamStartZoom plus a scaled input rather than from the current zoom,
        /// so callers pass the total magnitude since the gesture began. Returns false when the
        /// change is below ZoomThreshold or the result lands on the near limit; the wheel code then
        /// keeps its old magnitude.
        /// </summary>
        private bool ZoomCamera(float Input_Magnitude)
        {
            float newZoom;
            // For example, a magnitude of -25 on a 2202.9-pixel diagonal gives -25 / 2202.9 × 100
            // ≈ -1.13.
            float Zoom = Input_Magnitude / ScreenDiag * ZoomSpeed;
            // The near limit is an orthographic size of 1 in 2D and a local Z of ZoomInMin,
            // default -3, in 3D.
            float ZoomMin = Two_D ? 1 : ZoomInMin;

            if (Two_D == true)
            {
                newZoom = CamStartZoom + Zoom;

                if (newZoom < ZoomMin)
                {
                    newZoom = ZoomMin;
                }
                if (Mathf.Abs(ViewingCamera.orthographicSize - newZoom) < ZoomThreshold)
                {
                    return false;
                }

                ViewingCamera.orthographicSize = newZoom;

                return (newZoom != ZoomMin);
            }
            else
            {
                // In 3D the zoom is doubled and reversed, because the camera sits at negative Z.
                // For example, a start of -26 with Zoom 1.13 becomes -26 - 2.27 ≈ -28.27, farther
                // back.
                Zoom *= 2;
                newZoom = CamStartZoom - Zoom;

                // Keeps the camera's local Z at or below ZoomInMin.
                if (newZoom > ZoomMin)
                {
                    newZoom = ZoomMin;
                }
                if (Mathf.Abs(ViewCam.transform.localPosition.z - newZoom) < ZoomThreshold * 2)
                {
                    return false;
                }

                // Writing forward × newZoom also sets the camera's local X and Y to zero.
                ViewCam.transform.localPosition = Vector3.forward * newZoom;

                return (newZoom != ZoomMin);
            }
            
        }

        /// <summary>
        /// Moves the camera along the X and Z axes
        /// </summary>
        /// <param name="Avg"></param>
        private void PanCamera(Vector2 Avg)
        {
            // The offset is the drag as a negated fraction of the screen; for example, dragging
            // 192 pixels right on a 1920-wide screen gives NewPos.x = -0.1.
            var NewPos = new Vector3(-Avg.x / ScreenRes.x, 0, -Avg.y / ScreenRes.y);

            if (Two_D == true)
            {
                // Scaled by orthographic size times 3. With size 8 the pivot moves 2.4 units
                // (CamStartPos - NewPos), so the pan keeps pace with the view at any zoom.
                NewPos *= ViewingCamera.orthographicSize * PanSpeed2D;
                CamPivot.transform.localPosition = CamStartPos - NewPos;
            }
            else
            {
                // Scaled by the camera distance times 1.5, so a farther camera pans farther.
                NewPos *= -ViewCam.transform.localPosition.z * PanSpeed3D;

                // The pivot is yawed to the view heading only to map CamStartPos into that frame,
                // add the offset and map it back. Its rotation is then reset to identity, so the
                // pan follows the view direction without leaving the pivot turned.
                CamPivot.transform.localRotation = Quaternion.Euler(new Vector3(0, CamRot.transform.localEulerAngles.y, 0));
                Vector3 LocalPositon = CamPivot.transform.InverseTransformVector(CamStartPos) + NewPos;
                CamPivot.transform.localPosition = CamPivot.transform.TransformVector(LocalPositon);

                CamPivot.transform.rotation = Quaternion.identity;
            }
        }
        /// <summary>
        /// Moves the camera along the X and Y angle rotation. 
        /// </summary>
        /// <param name="Avg"></param>
        private void RotateCamera(Vector2 Avg)
        {
            // A full screen-width drag turns yaw by 360°, and a full screen-height drag changes
            // pitch by 360° before clamping. For example, dragging 108 pixels down on a 1080-high
            // screen adds 36°, so a pitch of 30° becomes 66°.
            Vector3 Rot = new Vector3(-Avg.y / ScreenRes.y, Avg.x / ScreenRes.x, 0);

            Rot.x = Rot.x * 360;
            Rot.y = Rot.y * 360;

            Vector3 rotation = CamStartRot.eulerAngles + Rot;
            // Euler angles read back from the quaternion lie in 0–360, and the sum is clamped to
            // 10–85; for example, 30 − 40 = −10 becomes 10.
            rotation.x = Mathf.Clamp(rotation.x, 10, 85);

            CamRot.transform.localRotation = Quaternion.Euler(rotation);
        }

        /// <summary>
        /// Moves the camera to a specified position.
        /// </summary>
        /// <param name="positionDelta"></param>
        private void MoveCamera(Vector3 positionDelta)
        {
            // Only the Z of the delta is used, as a zoom: it is scaled by ScrollSpeed and goes
            // through the same accumulate-and-commit path as the wheel.
            var scrollMagnitudeDest = positionDelta.z * ScrollSpeed;
            
            if (Two_D == true)
            {
                var endScrollMagnitude = ScrollMagnitude2D - scrollMagnitudeDest;

                if (ZoomCamera(endScrollMagnitude))
                {
                    ScrollMagnitude2D = endScrollMagnitude;
                }
            }
            else
            {
                var endScrollMagnitude = ScrollMagnitude3D - scrollMagnitudeDest;
                
                if (ZoomCamera(endScrollMagnitude))
                {
                    ScrollMagnitude3D = endScrollMagnitude;
                }
            }
        }
        
        /// <summary>
        /// True when any EventSystem raycaster reports a hit at the position, which includes
        /// physics raycasters if the scene has any.
        /// </summary>
        public bool IsPointerOverUIObjectGlobal(Vector3 Pos)
        {
            var eventDataCurrentPosition = new PointerEventData(EventSystem.current);
            eventDataCurrentPosition.position = new Vector2(Pos.x, Pos.y);
            var results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
            return results.Count > 0;
        }

        public Quaternion FindRotationToPlane(int layerMask)
        {
            // Uses the current drag position with the grab offset removed, matching the drag
            // raycast in the TouchCurrentlyDown setter.
            return SpacialFunctions.FindRotationToPlane(MovingTapInfo.TouchPosition - SingleTapInfo.TouchObjOffset, ViewingCamera, layerMask);
        }

        /// <summary>
        /// Resets the camera to the start position in the scene
        /// </summary>
        public void ResetCamera()
        {
            // 2D gives a top-down view, with the rotation node pitched 90°, the camera rolled 180°
            // and orthographic size 8. 3D gives the 26-unit, 30° pitch, 180° yaw pose that Awake
            // seeds.
            if (Two_D)
            {
                ViewCam.transform.localPosition = new Vector3(0, 0, -6);
                ViewCam.transform.localEulerAngles = new Vector3(0, 0, 180);
                CamPivot.transform.localPosition = new Vector3(0, 0, 0);
                CamPivot.transform.localEulerAngles = new Vector3(0, 0, 0);
                CamRot.transform.localEulerAngles = new Vector3(90, 0, 0);
                ViewingCamera.orthographicSize = 8f;
            }
            else
            {
                ViewCam.transform.localEulerAngles = new Vector3(0, 0, 0);
                CamPivot.transform.localPosition = new Vector3(0, 0, 0);
                CamPivot.transform.localEulerAngles = new Vector3(0, 0, 0);
                ViewCam.transform.localPosition = new Vector3(0, 0, -DefaultZoomMagnitude);
                CamRot.transform.localEulerAngles = new Vector3(30, 180f, 0);
            }
        }

        /// <summary>
        /// Set the camera to 2D mode
        /// </summary>
        public void MoveTo2D()
        {
            // Saves the 3D distance and the rotation node's world rotation for MoveTo3D to
            // restore, then looks straight down. CamStartZoom takes the saved 2D size so zooming
            // works from it until a gesture captures the base again.
            ViewingCamera.orthographic = true;
            PrevCamPos3D = ViewCam.transform.localPosition;
            PrevCamRot3D = CamRot.transform.rotation;
            CamRot.transform.localEulerAngles = new Vector3(90, 0, 0);
            ViewCam.transform.localEulerAngles = new Vector3(0, 0, 180);
            CamStartZoom = PrevZoomValue2D;
            ScrollMagnitude2D = 0f;
            ScrollMagnitude3D = 0f;
            TwoD_Change(true);
        }

        /// <summary>
        /// Set the camera to 3D mode
        /// </summary>
        public void MoveTo3D()
        {
            // Saves the orthographic size for the next MoveTo2D before switching to perspective.
            PrevZoomValue2D = ViewingCamera.orthographicSize;
            ViewingCamera.orthographic = false;
            ViewCam.transform.localEulerAngles = new Vector3(0, 0, 0);
            ViewCam.transform.localPosition = PrevCamPos3D;
            CamRot.transform.rotation = PrevCamRot3D;
            CamStartZoom = PrevCamPos3D.z;
            ScrollMagnitude2D = 0f;
            ScrollMagnitude3D = 0f;
            TwoD_Change(false);
        }

        /// <summary>
        /// If the camera is changed from 2D to 3D, show these differences
        /// </summary>
        /// <param name="TwoD_Status"></param>
        public void TwoD_Change(bool TwoD_Status)
        {
            // Reports the mode to the app, then updates Two_D, which every camera method branches
            // on.
            Bubbles.BubblesAppManager.Set3DMode(!TwoD_Status);

            Two_D = TwoD_Status;
            WT.EnableDoorColors(TwoD_Status);
        }

        /// <summary>
        /// The timer UI that counts down until a Long Click Menu is generated.
        /// </summary>
        /// <param name="Percentage"></param>
        private void LongTapIndicator(float Percentage, Vector2 Pos_)
        {
            // Skipped for touches whose RayObj_BM is active, or is static and not golden.
            if (ShouldNotShowTimmingBar())
            {
                return;
            }
            LongTapTimerMask.gameObject.SetActive(true);
            // Maps screen pixels to canvas units and adds Indiactor_Height. For example, a touch
            // at (960,540) on 1920x1080 with an 800x600 canvas gives (400, (0.5 + 0.05) × 600 =
            // 330).
            Vector2 Pos = new Vector2((Pos_.x / Screen.width) * LongTapCanvas.sizeDelta.x, ((Pos_.y / Screen.height) + Indiactor_Height) * LongTapCanvas.sizeDelta.y);
            LongTapTimerMask.anchoredPosition = Pos;
            // Rotation goes from 180° at 0% to 0° at 100%.
            LongTapTimerUI.localRotation = Quaternion.Euler(0, 0, 180 - Percentage * 180);
        }

        /// <summary>
        /// Returns true, which hides the bar, only when RayObj_BM exists and is either Active or
        /// has IsStaticBubble set with GoldenBubble clear; with no RayObj_BM it returns false.
        /// </summary>
        private bool ShouldNotShowTimmingBar() {
            bool showTimingBar = false;
            if (this.SingleTapInfo.RayObj_BM is not null) {
                showTimingBar = this.SingleTapInfo.RayObj_BM.Active ||
                                !this.SingleTapInfo.RayObj_BM.GoldenBubble &&
                                this.SingleTapInfo.RayObj_BM.IsStaticBubble;
            }
            return showTimingBar;
        }
    }
}
