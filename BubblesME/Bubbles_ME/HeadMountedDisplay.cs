/*
 * Lets the user take over a selected figure's camera and fly it in first person, with everything
 * driven by messenger events. Selecting a figure stores it, its NodeSync, its child VRCam and that
 * camera's depth-of-field override, and shows the VR button and camera settings. ToggleVRMode
 * enters the mode: it hides the main UI, touch input and the figure's meshes, and powers up the
 * camera components. It then enables this component, so Update reads keys and mouse each frame and
 * moves the figure. Camera-setting messages change the focus, aperture, focal length, field of
 * view and letterbox rect, but only while a figure with a VRCam is held. Exiting, or deselecting
 * the figure, reverses all of this and syncs the figure's final position.
 */
using DraraVel.Eventing;
using UnityEngine;
using UnityEngine.UI;
using FendaTo.Framework;
using Bubbles;
using Bubbles_ME_UI;
using RestIntegration;
using TMPro;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.XR.ARFoundation;

namespace Bubbles_ME
{
    public class HeadMountedDisplay : MonoBehaviour
    {
        public static bool isVREnabled = true;
        public GameObject ARCamPrefab;
        public GameObject HelpText;
        public GameObject VRButton;
        public Image VRButtonImage;
        public Sprite VREnable;
        public Sprite VRDisable;
        public GameObject OtherCameraButtons;
        /// <summary>
        /// Set to the VRCam's camera object by PlacePoint; Update does nothing while this is null,
        /// and mouse pitch is written to its local X angle.
        /// </summary>
        private GameObject currentARCam;

        /// <summary>
        /// Flipped only inside ToggleVRMode, so which branch a toggle runs depends on this value
        /// beforehand.
        /// </summary>
        public bool VRMode = false;

        private TouchManager TM
        {
            get { return TouchManager.Instance; }
        }

        private WallTracing WT
        {
            get { return WallTracing.Instance; }
        }

        /// <summary>
        /// The figure being driven; it moves, and its local position is pushed to Node whenever
        /// motion stops.
        /// </summary>
        private BaseNodeController CurrentFigure = null;

        public Transform camTransform;
        public Transform AppliancesParent;

        [SerializeField] private Slider heightSlider;

        private const float MouseSensitivity = 5f;
        private const float MinAngleX = -60f;
        private const float MaxAngleX = 60f;
        /// <summary>
        /// Mouse pitch gathered over frames in degrees and clamped to MinAngleX..MaxAngleX. Its
        /// negation becomes the camera's X angle, so upward mouse motion tilts the view up.
        /// </summary>
        private float rotationY = 0f;

        /// <summary>
        /// Rebuilt from the keyboard on every VR frame by CheckInputs; MovingForward can also be
        /// set from a button through MoveForward.
        /// </summary>
        private bool MovingForward = false;
        private bool MovingLeft = false;
        private bool MovingRight = false;
        private bool MovingBackward = false;

        /// <summary>
        /// Raw mouse axis deltas for the current frame; any nonzero value counts as movement.
        /// </summary>
        private float LookUp;
        private float LookRight;

        public GameObject MoveButton;
        public CameraViewSettings CameraSettingsPanel;
        /// <summary>
        /// Listeners are added in Start and InitMoveSpeed and all released in OnDestroy.
        /// </summary>
        protected ODD_Messenger Messenger = new ODD_Messenger();

        public Volume postProcessingVolume;
        /// <summary>
        /// Taken from the current VRCam's Post volume profile with TryGet; the focus, aperture and
        /// focal-length handlers write into it directly.
        /// </summary>
        private DepthOfField depthOfFieldSettings;
        public TextMeshProUGUI aspectValue;
        public TextMeshProUGUI focusValue;
        public TextMeshProUGUI apertureValue;
        public Slider ApertureSlider;
        public VolumeProfile AutoExposureVolumeProfile;
        public VolumeProfile ManualVolumeProfile;

        public VRCam currentVRCam = null;
        public NodeSync Node = null;

        [SerializeField] private TextMeshProUGUI TMP_Altitude = null;
        [SerializeField] private float MovementSpeed = 2;
        [SerializeField] private TextMeshProUGUI TMP_MovementSpeed = null;
        /// <summary>
        /// Keeps InitMoveSpeed from registering the same listener twice when it is called again.
        /// </summary>
        private bool MoveSpeedInit = false;

        /// <summary>
        /// The camera handlers registered here all return early until FigureInScene has stored a
        /// figure and its VRCam.
        /// </summary>
        private void Start()
        {
            VRButtonImage.sprite = VREnable;

            Messenger.AddMessageListener(OnNodeSelection, "ME_ASSET_NODE_SELECTED");
            Messenger.AddMessageListener(OnNodeDeSelection, "ME_ASSET_NODE_DESELECTED");
            
            Messenger.AddMessageListener(OnCameraAspectChanged, "CameraAspectChanged");
            Messenger.AddMessageListener(OnCameraFOVChanged, "CameraFOVChanged");
            Messenger.AddMessageListener(OnCameraFocusChanged, "CameraFocusChanged");
            Messenger.AddMessageListener(OnCameraEnableExposureSettingsChanged, "CameraEnableExposureSettingsChanged");
            Messenger.AddMessageListener(OnCameraApertureChanged, "CameraApertureChanged");
            Messenger.AddMessageListener(OnCameraFocalLengthChanged, "CameraFocalLengthChanged");
            Messenger.AddMessageListener(OnCameraAltitudeChanged, "CameraAltitudeChanged");
            Messenger.AddMessageListener(OnCameraPitchChanged, "CameraPitchChanged");
            Messenger.AddMessageListener(OnCameraSpeedChanged, "CameraSpeedChanged");

            UpdateMovementSpeedText();
        }

        private void OnCameraPitchChanged(string eventFilter, params object[] p)
        {
            if (CurrentFigure == null || currentVRCam == null) return;

            var pVal = Messenger.ParseParam<float>(p, 0);
        }
        
        private void OnCameraAltitudeChanged(string eventFilter, params object[] p)
        {
            if (CurrentFigure == null || currentVRCam == null) return;
        }

        /// <summary>
        /// Writes into the depth-of-field override of whichever profile is currently on the VRCam's
        /// volume.
        /// </summary>
        private void OnCameraFocalLengthChanged(string eventFilter, params object[] p)
        {
            if (CurrentFigure == null || currentVRCam == null) return;

            var fVal = Messenger.ParseParam<float>(p, 0);
            depthOfFieldSettings.focalLength.value = fVal;
        }
        
        private void OnCameraApertureChanged(string eventFilter, params object[] p)
        {
            if (CurrentFigure == null || currentVRCam == null) return;

            var fVal = Messenger.ParseParam<float>(p, 0);
            depthOfFieldSettings.aperture.value = fVal;
        }
        
        /// <summary>
        /// Swaps the VRCam volume between the auto-exposure and manual profiles and carries the
        /// focus distance across. postProcessingVolume is that same Volume, so the TryGet below
        /// picks up the newly assigned profile's depth-of-field component. The old distance is read
        /// first because the new profile has its own value.
        /// </summary>
        private void OnCameraEnableExposureSettingsChanged(string eventFilter, params object[] p)
        {
            if (CurrentFigure == null || currentVRCam == null) return;

            var bVal = Messenger.ParseParam<bool>(p, 0);

            var val = depthOfFieldSettings.focusDistance.value;
            
            if (bVal)
            {
                currentVRCam.Post.profile = AutoExposureVolumeProfile;
            }
            else
            {
                currentVRCam.Post.profile = ManualVolumeProfile;
            }
            
            postProcessingVolume.profile.TryGet(out depthOfFieldSettings);
            depthOfFieldSettings.focusDistance.value = val;
            
        }

        /// <summary>
        /// Besides the post-processing focus, the camera's CameraRaycast is told the new distance.
        /// </summary>
        private void OnCameraFocusChanged(string eventFilter, params object[] p)
        {
            if (CurrentFigure == null || currentVRCam == null) return;

            var fVal = Messenger.ParseParam<float>(p, 0);

            depthOfFieldSettings.focusDistance.value = fVal;
            currentVRCam.VRCamera.transform.GetComponent<CameraRaycast>().UpdateFocusDistance(fVal);
        }

        private void OnCameraFOVChanged(string eventFilter, params object[] p)
        {
            if (CurrentFigure == null || currentVRCam == null) return;

            var fVal = Messenger.ParseParam<float>(p, 0);
            currentVRCam.VRCamera.fieldOfView = fVal;
        }

        private void OnCameraAspectChanged(string eventFilter, params object[] p)
        {
            if (CurrentFigure == null || currentVRCam == null) return;

            var fVal = Messenger.ParseParam<float>(p, 0);

            // Turns the requested aspect into a fraction of the screen's height. For 2.39 on a
            // 1920x1080 screen (1.778), the ratio is about 1.344 and the height about 0.744. The
            // offset is then (1 - 0.744) / 2 ≈ 0.128, which gives bars above and below. A narrower
            // request, such as 1.333, makes the height 1.333 and the y offset negative.
            fVal = fVal / (Screen.width / (float) Screen.height);

            //make a new rect
            var rect = new Rect
            {
                width = 1f,
                height = 1f / fVal
            };

            //calculate difference
            var diff = 1f - rect.height;
            // Halving the leftover height splits it evenly between top and bottom, which keeps the
            // view centred.
            diff = diff / 2;
            rect.y = diff;

            rect.x = 0f;

            //apply changes
            currentVRCam.VRCamera.rect = rect;
        }
        
        /// <summary>
        /// Adds the received delta to the current speed and stores it truncated to an int, so a
        /// speed of 2.5 is saved as 2.
        /// </summary>
        private void OnCameraSpeedChanged(string eventFilter, params object[] p)
        {
            if (CurrentFigure == null || currentVRCam == null) return;

            //get the param
            var val = Messenger.ParseParam<float>(p, 0);
            //add to the MovementSpeed
            MovementSpeed += val;
            //save out
            Prefs.SetIntPref("FendaTo_MoveSpeed", (int)MovementSpeed);
        }

        private void OnDestroy()
        {
            Messenger.Destroy();
        }

        /// <summary>
        /// XOR means opposite keys held together cancel: forward plus backward alone is not
        /// movement. Any mouse delta is.
        /// </summary>
        private bool isMoving
        {
            get
            {
                return (MovingForward ^ MovingBackward)
                       || (MovingLeft ^ MovingRight)
                       || LookUp != 0 || LookRight != 0;
            }
        }

        /// <summary>
        /// Null payloads are ignored; a non-null figure is always handled as being in the scene.
        /// </summary>
        public void OnNodeSelection(string messageName, params object[] p)
        {
            Debug.Log("OnNodeSelection");
            var asset = Messenger.ParseParam<BaseNodeController>(p, 0);
            if (asset != null)
            {
                FigureInScene(true, asset);
            }
        }

        /// <summary>
        /// Matches the event type from the message name against the held figure's UniqueId. VRMode
        /// is forced true so that ToggleVRMode always runs its exit branch, restoring UI and meshes
        /// before the references are cleared. FigureSelected runs first because it reads
        /// CurrentFigure.
        /// </summary>
        public void OnNodeDeSelection(string messageName, params object[] p)
        {
            Debug.Log("OnNodeSelection");
            var asset = Messenger.ParseEventType(messageName);

            if (CurrentFigure != null && asset == CurrentFigure.UniqueId)
            {
                FigureSelected(false, false);
                VRMode = true;
                ToggleVRMode();
                CurrentFigure.UpdateSyncData(false);
                CurrentFigure = null;
                currentVRCam = null;
                currentARCam = null;
                Node = null;
            }
        }

        /// <summary>
        /// Only called from Update after its VR-mode guard, so releasing Escape here always leaves
        /// VR mode.
        /// </summary>
        private void CheckInputs()
        {
            MovingForward = Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow);
            MovingRight = Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow);
            MovingLeft = Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow);
            MovingBackward = Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow);

            LookUp = Input.GetAxis("Mouse Y");
            LookRight = Input.GetAxis("Mouse X");

            if (Input.GetKeyUp(KeyCode.Escape))
            {
                ToggleVRMode();
            }
        }

        /// <summary>
        /// The previous frame's motion state is captured before CheckInputs overwrites it. The
        /// switch from moving to still is therefore caught exactly once, and only then is the
        /// position sent through Node, not on every frame of motion.
        /// </summary>
        private void Update()
        {
            if (!VRMode || currentARCam == null || camTransform == null)
                return;

            var moving = isMoving;
            CheckInputs();

            if (!isMoving)
            {
                if (moving)
                {
                    Node.UpdatePosition(CurrentFigure.transform.localPosition, true);
                }

                return;
            }

            MoveFigure();
        }

        /// <summary>
        /// Builds a direction from the camera's forward and right vectors, where forward beats
        /// backward and right beats left. It applies yaw to the figure and pitch to the camera,
        /// then translates. The sum is not normalised: forward plus right at zero pitch has length
        /// √2, so at speed 2 the figure covers about 2.83 units per second. With AllowMovement off,
        /// only looking is applied.
        /// </summary>
        private void MoveFigure()
        {
            if (!CurrentFigure) return;

            Vector3 move = new Vector3();
            if (currentVRCam.AllowMovement)
            {
                if (MovingForward)
                    move += this.currentVRCam.VRCamera.transform.forward;
                else if (MovingBackward)
                    move -= this.currentVRCam.VRCamera.transform.forward;

                if (MovingRight)
                    move += this.currentVRCam.VRCamera.transform.right;
                else if (MovingLeft)
                    move -= this.currentVRCam.VRCamera.transform.right;
            }

            // New yaw equals the figure's current Y angle plus five degrees per unit of horizontal
            // mouse delta.
            var mouseX = this.camTransform.transform.localEulerAngles.y + LookRight * MouseSensitivity;
            rotationY += LookUp * MouseSensitivity;
            rotationY = Mathf.Clamp(rotationY, MinAngleX, MaxAngleX);

            currentARCam.transform.localEulerAngles = new Vector3(-rotationY, 0, 0);

            this.camTransform.transform.localEulerAngles =
                new Vector3(0, mouseX, 0);
            // Translate works in the figure's own space. Rotating by the inverse yaw turns the
            // world-space camera directions into the figure's axes, given that its rotation is
            // only that yaw.
            this.CurrentFigure.transform.Translate(
                Quaternion.Inverse(Quaternion.Euler(0f, mouseX, 0f)) * move * Time.deltaTime * MovementSpeed);

            // The figure is never left below world y = 0, and figures whose VRCam is MovementOnly
            // are held exactly at ground level.
            if ((currentVRCam.MovementOnly && CurrentFigure.transform.position.y > 0) ||
                CurrentFigure.transform.position.y < 0)
            {
                CurrentFigure.transform.position = new Vector3(CurrentFigure.transform.position.x, 0,
                    CurrentFigure.transform.position.z);
            }
        }

        /// <summary>
        /// Sets the camera's world height to the slider value; currentARCam must already have been
        /// set by PlacePoint.
        /// </summary>
        public void HeightSliderChanged()
        {
            var pos = currentARCam.transform.position;
            pos.y = heightSlider.value;
            currentARCam.transform.position = pos;
        }

        /// <summary>
        /// Only figures flagged VREnabled are taken; any other input clears all held references. A
        /// MovementOnly camera gets the VR button but no settings panel. A figure without a VRCam
        /// gets the settings panel with the button hidden.
        /// </summary>
        public void FigureInScene(bool inScene, BaseNodeController figure)
        {
            if (figure != null && figure.VREnabled)
            {
                CurrentFigure = figure;

                Node = figure.NodeSyncComponent;

                if (VRButtonImage != null)
                {
                    if (!VRMode)
                        VRButtonImage.sprite = VREnable;
                }

                MoveButton.SetActive(false);
                camTransform = figure.transform;

                currentVRCam = figure.GetComponentInChildren<VRCam>();
                if (currentVRCam != null)
                {
                    postProcessingVolume = currentVRCam.Post;
                    postProcessingVolume.profile.TryGet(out depthOfFieldSettings);
                    FigureSelected(inScene, !currentVRCam.MovementOnly);
                }
                else
                {
                    FigureSelected(false, true);
                }
            }
            else
            {
                CurrentFigure = null;
                currentVRCam = null;
                currentARCam = null;
                Node = null;
            }
        }

        /// <summary>
        /// Runs when VR mode is entered. It hides every mesh under the figure, inactive ones
        /// included, and ToggleVRMode turns them back on at exit. Storing currentARCam here is what
        /// lets Update start moving the figure.
        /// </summary>
        public void PlacePoint()
        {
            if (CurrentFigure != null)
            {
                foreach (MeshRenderer m in CurrentFigure.GetComponentsInChildren<MeshRenderer>(true))
                {
                    m.enabled = false;
                }
            }
            else
            {
                VRButton.SetActive(false);
                CameraSettingsPanel.ShowSettings(false, null);
                return;
            }

            // camTransform is set together with CurrentFigure in FigureInScene, so reaching the
            // else branch means no figure transform is held.
            if (camTransform != null)
            {
                if (currentVRCam != null)
                {
                    currentARCam = currentVRCam.VRCamera.gameObject;

                    postProcessingVolume = currentVRCam.Post;
                    postProcessingVolume.profile.TryGet(out depthOfFieldSettings);
                }
            }
            else
            {
                OtherCameraButtons.SetActive(true);
                FigureSelected(false, false);
            }
        }

        /// <summary>
        /// Button-driven forward motion; on release it syncs the position, so Node and
        /// CurrentFigure must both be set.
        /// </summary>
        public void MoveForward(bool move)
        {
            MovingForward = move;

            if (!isMoving)
            {
                Node.UpdatePosition(CurrentFigure.transform.localPosition, true);
            }
        }

        /// <summary>
        /// Reads CurrentFigure.UniqueId, so callers must keep the figure set until after this call.
        /// </summary>
        public void FigureSelected(bool on, bool showCameraSettings)
        {
            VRButton.SetActive(on);
            CameraSettingsPanel.ShowSettings(showCameraSettings, CurrentFigure.UniqueId);

            UpdateAltitudeText();

            if (currentVRCam != null)
                currentVRCam.VRSettings.SetActive(on);
        }

        /// <summary>
        /// Broadcasts the new state with this object's name, hides the cursor while in VR, and
        /// hides or shows the main UI.
        /// </summary>
        public void ToggleVRMode()
        {
            VRMode = !VRMode;
            Messenger.SendMessage("VR_MODE", "SET", this.gameObject.name, VRMode);

            Cursor.visible = !VRMode;

            UIManager.Instance.ToggleMainUI(!VRMode);

            if (VRMode)
            {
                //override the stops.
                Messenger.SendMessageImmediate("ORIENTATION_OVERRIDE", "SET", true, true, true, true);
                // The exit branch disables this component, so it must be re-enabled here for
                // Update to run again.
                this.enabled = true;
                OtherCameraButtons.SetActive(false);
                VRButtonImage.sprite = VRDisable;
                TM.enabled = false;
                // Called after the touch manager is off; it hides the figure and hands its camera
                // to Update.
                PlacePoint();
                WT.EnableDoorColors(false);
                if (currentVRCam != null)
                {
                    currentVRCam.ARSession.enabled = true;
                    currentVRCam.VRCamera.enabled = true;
                    currentVRCam.GyroPose.enabled = true;
                    currentVRCam.ARManager.enabled = true;
                }

                return;
            }
            else
            {
                Messenger.SendMessageImmediate("ORIENTATION_OVERRIDE", "REVERT");
                // With the component disabled, Update and the Escape check stop until VR mode is
                // entered again.
                this.enabled = false;
                UIManager.Instance.ToggleMode();
                if (CurrentFigure != null)
                {
                    CurrentFigure.UpdateSyncData(false);

                    Messenger.SendMessage("ME_SELECTED_OBJECT_ROTATE");

                    // The camera's local rotation is reset so the next entry starts looking
                    // straight ahead. A figure without a VRCam has no camera to turn off.
                    if (currentVRCam != null)
                    {
                        // The camera's local rotation is cleared here, but rotationY keeps its
                        // accumulated pitch.
                        currentVRCam.VRCamera.transform.localRotation = Quaternion.identity;
                        currentVRCam.ARSession.enabled = false;
                        currentVRCam.VRCamera.enabled = false;
                        currentVRCam.GyroPose.enabled = false;
                        currentVRCam.ARManager.enabled = false;
                    }
                }

                OtherCameraButtons.SetActive(true);
                VRButtonImage.sprite = VREnable;
                TM.enabled = true;
                WT.EnableDoorColors(true);
                if (CurrentFigure != null)
                {
                    foreach (MeshRenderer m in CurrentFigure.GetComponentsInChildren<MeshRenderer>(true))
                    {
                        m.enabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Converts world height in metres to feet: y = 1.5 shows about 4.92126 ft, printed with
        /// default float formatting.
        /// </summary>
        public void UpdateAltitudeText()
        {
            if (CurrentFigure == null) return;

            var value = CurrentFigure.transform.position.y * 3.28084f;

            TMP_Altitude.text = $"{value} ft";
        }

        /// <summary>
        /// Moves along the figure's local up by whole units, accepting only results above -1.524.
        /// From y = 0, a step of -1 reaches -1, and a second -1 step is refused. The next
        /// MoveFigure call lifts any negative height back to 0.
        /// </summary>
        public void OnAltitudeChange(int mod)
        {
            if ((CurrentFigure.transform.position.y + mod) > -1.524)
            {
                CurrentFigure.transform.Translate(new Vector3(0, (float) mod, 0));
                UpdateAltitudeText();
                Node.UpdatePosition(CurrentFigure.transform.localPosition, true);
            }
        }

        /// <summary>
        /// A stored speed of 0 is treated as no preference, so the serialised default stays. The
        /// settings panel's visibility comes from the bool preference, and CurrentFigure must be
        /// set because that path reads its UniqueId.
        /// </summary>
        public void InitMoveSpeed()
        {
            float iPref = Prefs.GetIntPref("FendaTo_MoveSpeed");
            if (iPref != 0f)
                MovementSpeed = iPref;

            OnGetMovementSpeedOn(false, true);

            UpdateMovementSpeedText();

            if (!MoveSpeedInit)
            {
                Messenger.AddMessageListener(OnGetMovementSpeedOn, "OnGetMovementSpeedOn");
                MoveSpeedInit = true;
            }
        }

        /// <summary>
        /// Messenger entry point: the bool payload is used directly instead of the stored
        /// preference.
        /// </summary>
        public void OnGetMovementSpeedOn(string filter, params object[] p)
        {
            var on = Messenger.ParseParam<bool>(p, 0);
            OnGetMovementSpeedOn(on, false);
        }

        /// <summary>
        /// When fromPrefs is true, the passed flag is ignored and the stored preference, defaulting
        /// to false, decides.
        /// </summary>
        public void OnGetMovementSpeedOn(bool on, bool fromPrefs = true)
        {
            bool doOn = false;

            if (fromPrefs)
            {
                doOn = Prefs.GetBoolPref("FendaTo_MovementSpeed", false);
            }
            else
            {
                doOn = on;
            }

            CameraSettingsPanel.ShowSettings(doOn, CurrentFigure.UniqueId);
        }

        private void UpdateMovementSpeedText()
        {
            TMP_MovementSpeed.text = MovementSpeed.ToString();
        }

        /// <summary>
        /// Speed has no floor, so it can reach 0 or go negative, which reverses movement. A stored
        /// 0 is later read by InitMoveSpeed as missing and replaced by the default.
        /// </summary>
        public void OnSpeedChange(int mod)
        {
            MovementSpeed += mod;
            UpdateMovementSpeedText();
            Prefs.SetIntPref("FendaTo_MoveSpeed", (int)MovementSpeed);
        }
        
    }
}
