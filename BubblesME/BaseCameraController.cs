/*
 * Drives a placed camera node in the editor. It loads lens and pose settings from the node's
 * object properties, clamps them and writes them back, and mirrors them onto a scaled view-frustum
 * mesh, a pitching child transform and the node's local height. UI events arrive through Messenger
 * listeners registered in Init, and each is routed into a property setter, so every change takes
 * the same clamp, store and refresh path. Selecting the node sends the UI a mask of editable
 * controls plus their current values and ranges. The arrow and frustum visibility flags are
 * static, so one toggle applies to every camera until the editor closes.
 */
using FendaTo.Framework;
using DraraVel.Utilities;
using UnityEngine;

public class BaseCameraController : BaseNodeController
{
    /// <summary>
    /// When false, CameraAngle still clamps and stores the value locally, but it neither saves it
    /// nor rotates PitchingCamera, and Pitch is left out of the selection mask.
    /// </summary>
    [SerializeField] private bool CanPitch = true;
    /// <summary>
    /// Gates CameraHeight, the UpdateCameraHeight call and the Altitude control the same way.
    /// </summary>
    [SerializeField] private bool CanAdjustHeight = true;
	
	#region Node Options
	/// <summary>
	/// Static, so every camera instance shares it; it is set by the CameraDirectionShow and
	/// CameraConeShow broadcasts and cleared in OnMEClosing.
	/// </summary>
	public static bool ShowDirectionArrow = false;
	public static bool ShowFrustumCone = false;
	#endregion

	#region Camera Settings

	[Header("Camera Settings")]
	[SerializeField] private CameraVisionCone _cameraVisionCone;
	[SerializeField] private Transform VisibleViewFrustum;
	[SerializeField] private Transform PitchingCamera;
	[SerializeField] private Transform CameraRig;
	
	[SerializeField] private float InitialCameraPitch;
	[SerializeField] private float InitialRigRotationOffset;

    [SerializeField] private float FocalLengthMax = 50f;
	/// <summary>
	/// Computed once in Init from the frustum's starting layout; UpdateFrustum multiplies it by the
	/// new y scale to push the frustum out from the camera.
	/// </summary>
	private float LocalFocalLengthScaleFactor;
	private float LocalFocalCenterDistance;
	
	[SerializeField] private float _frustumCeilingHeightMax = 20f;
	/// <summary>
	/// Extra distance added to that push, on top of the scaled part.
	/// </summary>
	[SerializeField] private float FrustumForwardOffset;

	[SerializeField] private Transform DirectionArrow;
	[SerializeField] private ParticleSystem Ring;

    [SerializeField] private float _frustumCeilingHeight = 9f;
    
    [SerializeField] private float focalLength = 15f;
    [SerializeField] private float fov = 60f;

    [SerializeField] private float cameraAngle = -45f;
    [SerializeField] private float cameraAngleMin = -90f;
    [SerializeField] private float cameraAngleMax = 90f;

    public float FrustumCeilingHeight
    {
        get => _frustumCeilingHeight;
        set
        {
            // The value is clamped to 1 up to the serialized maximum (20 by default) and saved.
            // The ring is stopped and cleared before the frustum is rebuilt and started again
            // afterwards, and ShowRing(true) only plays it when the frustum is active in the
            // hierarchy.
            _frustumCeilingHeight = Mathf.Clamp(value, 1, _frustumCeilingHeightMax);
            SetObjectProperty("CeilingHeight", _frustumCeilingHeight);
            ShowRing(false);
            UpdateFrustum();
            ShowRing(true);
        }
    }
    
    public float FocalLength
    {
        get => focalLength;
        set
        {
            focalLength = Mathf.Clamp(value, 1, FocalLengthMax);
            SetObjectProperty("FocalLength", focalLength);
            ShowRing(false);
            UpdateFrustum();
            ShowRing(true);
        }
    }
    
    public float FOV
    {
        get => fov;
        set
        {
            // The 10 to 160 range matches the bands UpdateFrustum handles and the range sent to
            // the UI on selection; unlike the other frustum setters, this one does not restart the
            // ring.
            fov = Mathf.Clamp(value, 10, 160);
            SetObjectProperty("FOV", fov);
            UpdateFrustum();
        }
    }

    public float CameraAngle
    {
        get => cameraAngle;
        set
        {
            // The clamp always applies, even when pitching is disabled; only the save and the
            // rotation depend on CanPitch.
            cameraAngle = Mathf.Clamp(value, -90, 90);
            if (CanPitch)
            {
                SetObjectProperty("CameraAngle", cameraAngle);
                UpdateCameraPitch();
            }
        }
    }


    [SerializeField] private float cameraHeight = 7f, cameraHeightMin = 1f, cameraHeightMax = 15f;
    public float CameraHeight
    {
        get => cameraHeight;
        set
        {
            cameraHeight = Mathf.Clamp(value, cameraHeightMin, cameraHeightMax);
            if (CanAdjustHeight)
            {
                SetObjectProperty("CameraHeight", cameraHeight);
                UpdateCameraHeight();
            } 
        }
    }

    public static string DefaultControllerType = "Camera";
	#endregion

	#region Methods

	public override void Init(BaseFactory factory, string uniqueID = "", string templateName = "", bool newNode = false)
	{
		// Set before base.Init runs.
		ControllerType			= "Camera";
		
		base.Init(factory, uniqueID, templateName, newNode);
		
		//Camera assets demand a smaller collision snap distance because of their small footprints
		CollisionFX.SnapDistance = 0.25f;
		CollisionFX.OriginalSnapDistance = 0.25f;
		
		//Anchor asset listeners
		Messenger.AddMessageListener(OnNodeForceSelect, "ME_NODE_FORCE_SELECT", UniqueId);
		Messenger.AddMessageListener(OnNodeSelection, "ME_ASSET_NODE_SELECTED", UniqueId);
		Messenger.AddMessageListener(OnNodeDeSelection, "ME_ASSET_NODE_DESELECTED", UniqueId);

        //UI Events
		Messenger.AddMessageListener(OnCameraFOVChanged, "CameraFOVChanged", UniqueId);
        Messenger.AddMessageListener(OnCameraFocalLengthChanged, "CameraFocalLengthChanged", UniqueId);
		Messenger.AddMessageListener(OnCameraAltitudeChanged, "AssetAltitudeChanged", UniqueId);
		Messenger.AddMessageListener(OnCameraPitchChanged, "CameraPitchChanged", UniqueId);
        // These three listeners have no UniqueId filter, so every camera receives them;
        // OnCameraViewSettingsChanged filters by id itself, and the other two update the shared
        // static flags.
        Messenger.AddMessageListener(OnCameraViewSettingsChanged, "CameraViewSettingsChanged");
        Messenger.AddMessageListener(OnCameraDirectionShow, "CameraDirectionShow");
        Messenger.AddMessageListener(OnCameraConeShow, "CameraConeShow");
        Messenger.AddMessageListener(OnCameraCeilingHeightChanged, "CameraCeilingHeightChanged", UniqueId);
		
		Messenger.AddMessageListener(OnObjectPropertiesUpdated, "ObjectPropertiesUpdated", UniqueId);
		Messenger.AddMessageListener(OnShowNodeDescriptors, "ShowNodeDescriptors", UniqueId);
        
        if (VisibleViewFrustum != null && PitchingCamera != null)
        {
            // Measured before the property setters below run, because the FocalLength setter calls
            // UpdateFrustum, which needs the factor. Example: a camera 3 units from the frustum
            // along its up axis and a frustum y scale of 150 give a factor of 0.02.
            LocalFocalCenterDistance = TrigUtilities.DistanceAlongDirectionBetweenAB(VisibleViewFrustum.up, PitchingCamera.position, VisibleViewFrustum.position);
            LocalFocalLengthScaleFactor = Mathf.Abs(LocalFocalCenterDistance) / VisibleViewFrustum.localScale.y;
		}

        // Each stored property, defaulting to the serialized field, goes through its setter, so it
        // is clamped, written back and applied.
        FocalLength = GetObjectProperty("FocalLength", focalLength, false);
        FOV = GetObjectProperty("FOV", fov, false);

        CameraAngle = GetObjectProperty("CameraAngle", cameraAngle, false);
		CameraHeight = GetObjectProperty("CameraHeight", cameraHeight, false);
		FrustumCeilingHeight = GetObjectProperty("CeilingHeight", _frustumCeilingHeight, false);


        // Everything starts hidden; the arrow and cone are then shown again only if the shared
        // flags and Descriptors allow it.
        if (_cameraVisionCone != null)
		{
			_cameraVisionCone.gameObject.SetActive(false);
		}

		if (VisibleViewFrustum != null)
		{
			VisibleViewFrustum.gameObject.SetActive(false);
		}

		if (DirectionArrow != null)
		{
			DirectionArrow.gameObject.SetActive(false);
		}
		
		ShowCameraDirection(ShowDirectionArrow);
		ShowCameraCone(ShowFrustumCone);
	}

	private void OnShowNodeDescriptors(string eventFilter, object[] p)
	{
		bool NodeSelected = Messenger.ParseParam<bool>(p);

		// A deselected node hides both; a selected one falls back to the shared flags.
		bool showArrow = NodeSelected ? ShowDirectionArrow : NodeSelected;
        bool showDirectionCone = NodeSelected ? ShowFrustumCone : NodeSelected;
		ShowCameraDirection(showArrow);
        ShowCameraCone(showDirectionCone);
    }
	protected void OnNodeForceSelect(string eventFilter, object[] p)
	{
		// The selection handler reads neither argument, so empty values are enough.
		OnNodeSelection("", null);
	}

    private void OnCameraPitchChanged(string eventFilter, object[] p)
    {
	    CameraAngle = Messenger.ParseParam<float>(p);
    }

	private void OnCameraAltitudeChanged(string eventFilter, object[] p)
	{
		CameraHeight = Messenger.ParseParam<float>(p);
    }

    private void OnCameraFocalLengthChanged(string eventFilter, object[] p)
    {
	    FocalLength = Messenger.ParseParam<float>(p);
    }

    private void OnCameraFOVChanged(string eventFilter, object[] p)
    {
	    FOV = Messenger.ParseParam<float>(p);
    }

    private void OnCameraViewSettingsChanged(string eventFilter, object[] p)
    {
	    // An empty event id applies to every camera; otherwise only the camera whose UniqueId
	    // matches acts.
	    string eventId = Messenger.ParseEventType(eventFilter);
		if (!string.IsNullOrEmpty(eventId) && eventId != UniqueId)
		{
			return;
		}
		
		bool enable = Messenger.ParseParam<bool>(p);
		if (VisibleViewFrustum != null)
		{
			VisibleViewFrustum.gameObject.SetActive(enable);
        }
    }

    private void OnCameraCeilingHeightChanged(string eventFilter, object[] p)
    {
	    FrustumCeilingHeight = Messenger.ParseParam<float>(p);
    }
	
	protected void OnNodeDeSelection(string eventFilter, object[] p)
	{
        //Frustum UI params
        ShowRing(false);

		Messenger.SendMessageImmediate("CameraDeSelected", UniqueId, this);
	}

    protected void OnNodeSelection(string eventFilter, object[] p)
    {   
        //Camera control type settings
        CameraViewSettings.CameraSettingsControl controlSettings = CameraViewSettings.CameraSettingsControl.None;

        if (VisibleViewFrustum != null)
        {
            controlSettings = CameraViewSettings.CameraSettingsControl.FOV | CameraViewSettings.CameraSettingsControl.FocalLength 
			                  | CameraViewSettings.CameraSettingsControl.CeilingHeight;
        }

        if (CanPitch)
        {
            controlSettings = controlSettings | CameraViewSettings.CameraSettingsControl.Pitch;
        }

        if (CanAdjustHeight)
        {
	        controlSettings = controlSettings |	CameraViewSettings.CameraSettingsControl.Altitude;
        }
        
        // CameraSelected goes out first, followed by one SetControlValues message per control
        // carrying its current value, minimum and maximum; altitude uses SetHeightControlValues
        // instead.
        Messenger.SendMessageImmediate("CameraSelected", this, controlSettings);

        //Camera UI params
        Messenger.SendMessageImmediate("SetControlValues", "Camera", 
            CameraViewSettings.CameraSettingsControl.FOV, this.fov, 10f, 160f);
        
        Messenger.SendMessageImmediate("SetControlValues", "Camera", 
            CameraViewSettings.CameraSettingsControl.FocalLength, this.focalLength, 1f, FocalLengthMax);
        
        Messenger.SendMessageImmediate("SetControlValues", "Camera", 
            CameraViewSettings.CameraSettingsControl.CeilingHeight, this._frustumCeilingHeight, 6f, _frustumCeilingHeightMax);

        if (CanPitch)
        {
            Messenger.SendMessageImmediate("SetControlValues", "Camera", 
                CameraViewSettings.CameraSettingsControl.Pitch, this.cameraAngle, cameraAngleMin, cameraAngleMax);
        }

        if (CanAdjustHeight)
        {
            Messenger.SendMessageImmediate("SetHeightControlValues", "Camera", 
                CameraViewSettings.CameraSettingsControl.Altitude, cameraHeight, cameraHeightMin, cameraHeightMax);
        }

        ShowRing(true);
    }

    private void ShowRing(bool show = true)
    {
	    if (Ring != null)
	    {
		    // The ring plays only when show is true and the frustum is visible; otherwise it is
		    // stopped and cleared, so no particles linger.
		    if (show && VisibleViewFrustum != null && VisibleViewFrustum.gameObject.activeInHierarchy)
		    {
			    Ring.Play();
		    }
		    else
		    {
			    Ring.Stop();
			    Ring.Clear();
		    }
        }
    }

    private void OnObjectPropertiesUpdated(string eventFilter, object[] p)
	{
		SyncProperties();
	}

	/// <summary>
	/// Reloads all five properties through their setters whenever the stored values are updated
	/// from elsewhere.
	/// </summary>
	private void SyncProperties()
    {
        //Camera Properties
		FocalLength = GetObjectProperty("FocalLength", focalLength, false);
		FOV = GetObjectProperty("FOV", fov, false);
        CameraAngle = GetObjectProperty("CameraAngle",cameraAngle, false);
        CameraHeight = GetObjectProperty("CameraHeight",cameraHeight, false);
		FrustumCeilingHeight = GetObjectProperty("CeilingHeight", _frustumCeilingHeight, false);
	}

	private void OnCameraConeShow(string eventFilter, object[] p)
	{
		if (VisibleViewFrustum != null)
		{
			// Cameras without a frustum leave the shared flag untouched.
			ShowFrustumCone = Messenger.ParseParam<bool>(p);
			ShowCameraCone(ShowFrustumCone);
		}
	}

	protected void ShowCameraCone(bool show = true)
	{
		if (VisibleViewFrustum != null)
		{
			// Descriptors works as a master switch: while it is false the cone stays hidden
			// whatever show says.
			show = show && Descriptors;
			VisibleViewFrustum.gameObject.SetActive(show);
		}
	}

	private void OnCameraDirectionShow(string eventFilter, object[] p)
	{
		if (DirectionArrow != null)
		{
			ShowDirectionArrow = Messenger.ParseParam<bool>(p);
			ShowCameraDirection(ShowDirectionArrow);
		}
	}

	protected void ShowCameraDirection(bool show = true)
	{
		if (DirectionArrow != null)
		{
			show = show && Descriptors;
			DirectionArrow.gameObject.SetActive(show);
        }
    }

	private void UpdateFrustum()
	{
        if (VisibleViewFrustum != null && PitchingCamera != null)
        {
            //Compute FOV to Size
            float diameterX = VisibleViewFrustum.localScale.x;
			// The frustum's height grows with focal length: a focal length of 15 gives 225.
			float diameterY = focalLength * 15;

			// Width grows linearly with FOV up to 90 degrees, with an added term above that.
			// Example: focalLength 15 and fov 60 give 2*(60/90)*225 = 300; fov 120 gives 600 +
			// 90*(30/70), about 638.6. Outside 10 to 160 the current x scale is kept.
			if (fov >= 10 && fov <= 90)
			{
				//These beautiful figures were achieved with trial and error. Enjoy them!
				diameterX = 2 * (fov / 90) * diameterY;
			}
			else if (fov > 90 && fov <= 160)
			{
				//OK I have high hopes we are approximating pig tits here, with the trig cancelled out
				diameterX = 2 * (fov / 90) * diameterY + (90 * ((fov - 90) / 70));
			}
			
			// X and z take the same width, so the base scales equally on both horizontal axes.
			VisibleViewFrustum.localScale = new Vector3(diameterX, diameterY, diameterX);
		
			//Set local position
			float offsetZ = -(LocalFocalLengthScaleFactor * diameterY + FrustumForwardOffset);
			
            // The position is reset to the camera before translating, so repeated updates do not
            // accumulate. Translate works in local space, so the shift runs along the frustum's
            // own up axis despite the name offsetZ.
            VisibleViewFrustum.position = PitchingCamera.position;
            VisibleViewFrustum.Translate(0, offsetZ, 0);
        }
    }
	
	private void UpdateCamera()
    {
        if (CanAdjustHeight)
        {
            UpdateCameraHeight();
        }
        if (CanPitch)
        {
            UpdateCameraPitch();
        }
    }

    public void UpdateCameraHeight()
    {
        var localPos = transform.localPosition;
		// Only local y changes, and x and z are preserved; the stored height goes through
		// MathUtils.FeetToMeters first.
		var convertedCamHeight = MathUtils.FeetToMeters(cameraHeight);
        localPos.y = convertedCamHeight;
        transform.localPosition = localPos;
        UpdateSyncData(false);

    }

    public void UpdateCameraPitch()
    {
        if (PitchingCamera != null)
        {
            // A positive cameraAngle becomes a negative x rotation. Example: an angle of -45 with
            // zero initial pitch and zero offset gives 45 degrees about local x.
            var syncRotation = Quaternion.Euler(-cameraAngle + InitialCameraPitch - InitialRigRotationOffset, 0, 0);
            PitchingCamera.transform.localRotation = syncRotation;
        }
    }

    public override Vector3 AlignSnap(Vector3 snapPoint)
	{
		// The stored height is reapplied after base snapping, and the snap point is returned as it
		// was passed in.
		base.AlignSnap(snapPoint);

		UpdateCameraHeight();

		return snapPoint;
	}

	protected override void RevertSnapAlignment()
	{
		base.RevertSnapAlignment();
		
		// Reapplies the stored height after the base revert as well.
		UpdateCameraHeight();
	}

	protected override void OnMEClosing(string eventFilter, object[] p)
    {
        // The shared flags are reset before the base handler runs, so the next editor session
        // starts with arrows and cones hidden.
        ShowDirectionArrow = false;
        ShowFrustumCone = false;

        base.OnMEClosing(eventFilter, p);
	}
	#endregion

}
