/*
 * Drives an in-app camera screen with phone and tablet layouts. OpenCamera asks for webcam
 * permission, then OpenCameraUI picks the front and back devices, starts the back one and turns on
 * the per-frame loop. In that loop Update tracks orientation and FitToScreen rotates, mirrors and
 * sizes the live view. TakePhotoButton freezes the current frame into _currentPhoto for preview.
 * UseThisPhotoButton rotates that frame to suit orientation and camera, encodes it as PNG, shuts
 * the camera down and sends the bytes in a NodeImageSelected message. The _deviceIsTablet and
 * _isOnBackCamera flags choose which canvas, images and WebCamTexture each step uses.
 */
using System.Collections;
using System.Collections.Generic;
using Bubbles.Helpers;
using Bubbles_UI;
using Doozy.Runtime.Signals;
using UnityEngine;
using UnityEngine.UI;

public class OpenCamera_Original : MyMonoBehaviour {
	#region Private Serialized Variables
	#region GameObjects
	[SerializeField] private GameObject _mobileCameraCanvas;
	[SerializeField] private GameObject _tabletCameraCanvas;
	[SerializeField] private GameObject _mobilePhotoPreviewWindow;
	[SerializeField] private GameObject _tabletPhotoPreviewWindow;
	#endregion

	#region UploadImage
	[SerializeField] private UploadImage UploadImage;
	#endregion

	#region Images
	[SerializeField] private RawImage _mobilePhotoPreview;
	[SerializeField] private RawImage _tabletPhotoPreview;
	#endregion

	#region Animators
	[SerializeField] private Animator _mobilePhotoPreviewAnimator;
	[SerializeField] private Animator _tabletPhotoPreviewAnimator;
	#endregion
	#endregion

	#region Private Variables

	/// <summary>
	/// Only ever set to true, in OpenCamera, so once a tablet is detected the tablet widgets stay
	/// in use for this component's lifetime.
	/// </summary>
	private bool _deviceIsTablet = false;
	/// <summary>
	/// Gates Update: it is set once the cameras start in OpenCameraUI and cleared by TurnOffCamera.
	/// </summary>
	private bool _canStartUpdate = false;
	/// <summary>
	/// Starts false, so the SwitchCamerasButton call at the end of OpenCameraUI flips to the back
	/// camera. TurnOffCamera resets it to false before the next opening.
	/// </summary>
	private bool _isOnBackCamera = false;
	private bool _isCameraAvailable = false;
	private int _deviceOrientationID;

	/// <summary>
	/// Degrees of z rotation applied to the live view for each of the four orientations that
	/// lastOrientation can hold.
	/// </summary>
	private Dictionary<DeviceOrientation, int> orientationAngles;
	private DeviceOrientation lastOrientation;
	private WebCamTexture _backCamera;
	private WebCamTexture _frontCamera;
	private Texture2D _currentPhoto;
	private Sprite _currentPhotoSprite;

	#region RawImages
	public RawImage mobileBackground;
	public RawImage tabletBackground;
	#endregion

	#region AspectRatioFitters
	public AspectRatioFitter mobileFit;
	public AspectRatioFitter tabletFit;
	public AspectRatioFitter mobilePreviewFit;
	public AspectRatioFitter tabletPreviewFit;
	#endregion

	#endregion

	#region Start/Update Functions
	private void Awake() {
		orientationAngles = new Dictionary<DeviceOrientation, int>();
		orientationAngles.Add(DeviceOrientation.LandscapeLeft, 180);
		orientationAngles.Add(DeviceOrientation.LandscapeRight, 0);
		orientationAngles.Add(DeviceOrientation.Portrait, 90);
		orientationAngles.Add(DeviceOrientation.PortraitUpsideDown, 270);

		// lastOrientation starts at Portrait, and CheckOrientation only ever assigns one of the
		// four keys. This keeps every orientationAngles lookup valid, even before the device
		// reports an orientation.
		lastOrientation = DeviceOrientation.Portrait;
	}

	private bool IsPortrait() {
		if(lastOrientation == DeviceOrientation.Portrait) {
			return true;
		} else if(lastOrientation == DeviceOrientation.PortraitUpsideDown) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// checks device orientation and applies it when autorotation allows it
	/// </summary>
	private void CheckOrientation() {
		// FaceUp, FaceDown, Unknown and any orientation with autorotation disabled fall through,
		// leaving the previous lastOrientation in place.
		var pos = Input.deviceOrientation;
		if(pos == DeviceOrientation.Portrait && Screen.autorotateToPortrait) {
			lastOrientation = pos;
		} else if(pos == DeviceOrientation.PortraitUpsideDown && Screen.autorotateToPortraitUpsideDown) {
			lastOrientation = pos;
		} else if(pos == DeviceOrientation.LandscapeLeft && Screen.autorotateToLandscapeLeft) {
			lastOrientation = pos;
		} else if(pos == DeviceOrientation.LandscapeRight && Screen.autorotateToLandscapeRight) {
			lastOrientation = pos;
		}
	}

	private void Update() {
		if(_canStartUpdate) {
			CheckOrientation();
			FitToScreen();
		}
	}
	#endregion

	#region Camera Functions

	/// <summary>
	/// Builds a rotated and optionally mirrored copy by mapping each output pixel back into the
	/// source. Each pixel is shifted by minus half the output size, rotated by theta, shifted by
	/// half the source size, then has x or y negated. The mapped point is divided by the source
	/// size to give a UV for bilinear sampling.
	/// </summary>
	private Texture2D RotateTexture(Texture2D inputTexture, float theta, bool invertX, bool invertY) {
		// Half sizes use integer division, so an odd width such as 641 gives an offset of 320.
		Matrix4x4 offsetMatrix = Matrix4x4.Translate(new Vector3(inputTexture.width / 2, inputTexture.height / 2, 0));
		Matrix4x4 angleMatrix = Matrix4x4.Rotate(Quaternion.Euler(0, 0, theta));

		Texture2D returnTexture;

		//If 90 or 270 flip the orientation so we don't get a squashed image
		if(Mathf.Abs(theta) == 90 || Mathf.Abs(theta) == 270) {
			Debug.Log("Detected an orientation switch is needed");
			returnTexture = new Texture2D(inputTexture.height, inputTexture.width);
		} else {
			returnTexture = new Texture2D(inputTexture.width, inputTexture.height);
		}

		Matrix4x4 offsetMatrixTwo = Matrix4x4.Translate(new Vector3(-1 * returnTexture.width / 2, -1 * returnTexture.height / 2, 0));
		Matrix4x4 mat = Matrix4x4.Scale(new Vector3(invertX ? -1 : 1, invertY ? -1 : 1, 1)) * offsetMatrix * angleMatrix * offsetMatrixTwo;

		for(int x = 0; x < returnTexture.width; x++) {
			for(int y = 0; y < returnTexture.height; y++) {
				Vector4 vec = new Vector4(x, y, 1, 1);
				vec = mat * vec;

				returnTexture.SetPixel(x, y, inputTexture.GetPixelBilinear(vec.x / inputTexture.width, (float)vec.y / inputTexture.height));
			}
		}


		returnTexture.Apply();

		return returnTexture;
	}

	/// <summary>
	/// Runs every frame while the camera is active. The aspect ratio comes from the camera size
	/// (1280x720 gives about 1.78) and goes to both fitters. A uvRect width or height of -1 mirrors
	/// the image, and both rect transforms are turned by angle.
	/// </summary>
	private void TransformImage(WebCamTexture camera, AspectRatioFitter fit, AspectRatioFitter previewFit, RawImage background, RawImage preview, int angle, bool invertX) {
		float ratio = (float)camera.width / (float)camera.height;
		fit.aspectRatio = ratio;
		previewFit.aspectRatio = ratio;

		float scaleY = 1;
		if(camera.videoVerticallyMirrored) {
			scaleY = -1f;
		}

		float scaleX = 1;
		if(invertX) {
			scaleX = -1f;
		}

		// Only the uvRect width and height change; the x and y offsets are kept.
		preview.uvRect = new Rect(preview.uvRect.x, preview.uvRect.y, scaleX, scaleY);
		background.uvRect = new Rect(background.uvRect.x, background.uvRect.y, scaleX, scaleY);

		background.rectTransform.localEulerAngles = new Vector3(0, 0, angle);
		preview.rectTransform.localEulerAngles = new Vector3(0, 0, angle);
	}

	private void FitToScreen() {
		// Stays false when no WebCam device exists, so no transform is applied.
		if(!_isCameraAvailable) {
			return;
		}

		// Front-camera views pass invertX true so the live image is mirrored horizontally;
		// back-camera views are not mirrored.
		if(_deviceIsTablet) {
			if(_isOnBackCamera) {
				int angle = orientationAngles[lastOrientation];
				bool invertX = false;
				TransformImage(_backCamera, tabletFit, tabletPreviewFit, tabletBackground, _tabletPhotoPreview, angle, invertX);
			} else {
				var angle = orientationAngles[lastOrientation];
				var invertX = true;
				TransformImage(_frontCamera, tabletFit, tabletPreviewFit, tabletBackground, _tabletPhotoPreview, angle, invertX);
			}
		} else {
			if(_isOnBackCamera) {
				TransformImage(_backCamera, mobileFit, mobilePreviewFit, mobileBackground, _mobilePhotoPreview, orientationAngles[lastOrientation], false);
			} else {
				var angle = orientationAngles[lastOrientation];
				var invertX = true;
				TransformImage(_frontCamera, mobileFit, mobilePreviewFit, mobileBackground, _mobilePhotoPreview, orientationAngles[lastOrientation], invertX);
			}
		}
	}
	#endregion

	#region Button Functions

	#region Camera Buttons

	public void OpenCamera(UploadImage uploadImage) {
		// Four true values go with the SET_CAMERA override. REVERT_CAMERA is sent later by
		// UseThisPhotoButton and TurnOffCamera.
		aja.SendMessageImmediate("ORIENTATION_OVERRIDE", "SET_CAMERA", new object[] { true, true, true, true });

		// Kept so that a denied permission can close the sub menu named after this upload object.
		UploadImage = uploadImage;

		if(DeviceHelper.IsDeviceTablet()) {
			_deviceIsTablet = true;
		}

		StartCoroutine(RequestCameraAccess());
	}

	private IEnumerator RequestCameraAccess() {
		// Yields until the permission request completes before the result is checked.
		yield return Application.RequestUserAuthorization(UserAuthorization.WebCam);
		if(Application.HasUserAuthorization(UserAuthorization.WebCam)) {
			OpenCameraUI();
		} else {
			aja.SendMessage("CloseSubMenu", UploadImage.gameObject.name);
			Debug.Log("Did Not Recieve Authorization To Access");
		}
	}

	private void OpenCameraUI() {
		if(_deviceIsTablet) {
			_tabletCameraCanvas.SetActive(true);
		} else {
			_mobileCameraCanvas.SetActive(true);
		}

		WebCamDevice[] _allDevices = WebCamTexture.devices;

		if(_allDevices.Length == 0) {
			Debug.Log("No Camera Detected!");
			_isCameraAvailable = false;
			return;
		}

		// When several devices share a facing, the last one listed replaces the earlier ones.
		for(int i = 0; i < _allDevices.Length; i++) {
			if(_allDevices[i].isFrontFacing) {
				_frontCamera = new WebCamTexture(_allDevices[i].name, Screen.width, Screen.height);
			} else if(!_allDevices[i].isFrontFacing) {
				_backCamera = new WebCamTexture(_allDevices[i].name, Screen.width, Screen.height);
			}
		}

		// A single missing camera is only logged. With neither camera, the method returns and
		// leaves _isCameraAvailable and _canStartUpdate as they were.
		if(_frontCamera == null || _backCamera == null) {
			if(_frontCamera == null) {
				Debug.Log("Unable To Find Front Camera!");
			} else if (_backCamera == null) {
				Debug.Log("Unable To Find Back Camera!");
			}

			if(_frontCamera == null && _backCamera == null) {
				Debug.Log("Unable To Find Any Camera!");
				return;
			}
		}

		if(_backCamera != null) {
			_backCamera.Play();
		}

		// The back feed plays and is shown before SwitchCamerasButton runs. Since _isOnBackCamera
		// is still false at that point, the switch stops the front camera if there is one, plays
		// the back one and sets the flag to true.
		if(_deviceIsTablet) {
			tabletBackground.texture = _backCamera;
		} else {
			mobileBackground.texture = _backCamera;
		}

		_isCameraAvailable = true;
		_canStartUpdate = true;
		SwitchCamerasButton();
	}

	public void TakePhotoButton() {
		StartCoroutine(CO_TakePhoto());
	}

	/// <summary>
	/// Copies the camera's current pixels into a new texture. It flips the copy vertically only
	/// when the feed reports vertical mirroring; theta 0 keeps the size. It then shows the copy and
	/// slides the preview in through CanSlideIntoFrame.
	/// </summary>
	private void TakePhoto(WebCamTexture camera, RawImage photoPreview, GameObject photoPreviewWindow, Animator photoPreviewAnimator) {
		Texture2D photo = new Texture2D(camera.width, camera.height);
		photo.SetPixels(camera.GetPixels());
		photo.Apply();

		_currentPhoto = RotateTexture(photo, 0, false, camera.videoVerticallyMirrored);

		photoPreview.texture = _currentPhoto;

		photoPreviewWindow.SetActive(true);

		photoPreviewAnimator.SetBool("CanSlideIntoFrame", true);
	}

	/// <summary>
	/// Waits for the end of the frame so the pixels are read after the frame has been rendered.
	/// </summary>
	private IEnumerator CO_TakePhoto() {
		yield return new WaitForEndOfFrame();

		if(_isOnBackCamera) {
			if(_deviceIsTablet) {
				TakePhoto(_backCamera, _tabletPhotoPreview, _tabletPhotoPreviewWindow, _tabletPhotoPreviewAnimator);
			} else {
				TakePhoto(_backCamera, _mobilePhotoPreview, _mobilePhotoPreviewWindow, _mobilePhotoPreviewAnimator);
			}
		} else {
			if(_deviceIsTablet) {
				TakePhoto(_frontCamera, _tabletPhotoPreview, _tabletPhotoPreviewWindow, _tabletPhotoPreviewAnimator);
			} else {
				TakePhoto(_frontCamera, _mobilePhotoPreview, _mobilePhotoPreviewWindow, _mobilePhotoPreviewAnimator);
			}
		}
	}

	public void UseThisPhotoButton() {
		aja.SendMessageImmediate("ORIENTATION_OVERRIDE", "REVERT_CAMERA");
		// For the back camera the angle is the orientation angle, plus 180 in landscape. For the
		// front camera it is the negated angle, with x mirrored. For example, the back camera in
		// LandscapeLeft gives 180 + 180 = 360, which keeps the size; the front camera in Portrait
		// gives -90, which swaps width and height.
		var camera = _isOnBackCamera ? _backCamera : _frontCamera;
		var angle = orientationAngles[lastOrientation];
		angle *= _isOnBackCamera ? 1 : -1;
		angle += _isOnBackCamera && !IsPortrait() ? (180) : (0);

		Texture2D rotatedPhoto = RotateTexture(_currentPhoto, angle, !_isOnBackCamera, false);

		_currentPhotoSprite = Sprite.Create(rotatedPhoto, new Rect(0, 0, rotatedPhoto.width, rotatedPhoto.height), new Vector2(rotatedPhoto.width / 2, rotatedPhoto.height / 2));
		// The PNG is encoded from the sprite's texture, which is rotatedPhoto.
		byte[] bytes = _currentPhotoSprite.texture.EncodeToPNG();

		_mobilePhotoPreviewAnimator.SetBool("CanSlideIntoFrame", false);
		_tabletPhotoPreviewAnimator.SetBool("CanSlideIntoFrame", false);

		// The camera is turned off, with its canvas hidden, before NodeImageSelected is sent with
		// the bytes.
		TurnOffCamera();
		aja.SendMessage("NodeImageSelected", new object[] { bytes });
	}

	/// <summary>
	/// stopCamera may be null when only one side exists, but startCamera is played without a check.
	/// </summary>
	private void SwitchCamera(WebCamTexture stopCamera, WebCamTexture startCamera, RawImage background) {
		if(stopCamera != null) {
			stopCamera.Stop();
		}
		startCamera.Play();
		background.texture = startCamera;
	}

	public void SwitchCamerasButton() {
		// Without a back camera, switching does nothing. Without a front camera, a switch away
		// from the back camera is refused, so the view never moves to a missing feed.
		if(_backCamera == null) {
			return;
		}

		if(_frontCamera == null && _isOnBackCamera) {
			return;
		}

		if(_deviceIsTablet) {
			if(_isOnBackCamera) {
				SwitchCamera(_backCamera, _frontCamera, tabletBackground);
			} else {
				SwitchCamera(_frontCamera, _backCamera, tabletBackground);
			}
		} else {
			if(_isOnBackCamera) {
				SwitchCamera(_backCamera, _frontCamera, mobileBackground);
			} else {
				SwitchCamera(_frontCamera, _backCamera, mobileBackground);
			}
		}
		// Flipped after the swap so the flag names the camera now playing.
		_isOnBackCamera = !_isOnBackCamera;
	}

	/// <summary>
	/// Stops only the active camera and hides the preview window and camera canvas. It also resets
	/// _isOnBackCamera and _canStartUpdate, so the next OpenCamera again ends on the back camera.
	/// </summary>
	public void TurnOffCamera() {
		_canStartUpdate = false;

		aja.SendMessageImmediate("ORIENTATION_OVERRIDE", "REVERT_CAMERA");

		if(_isOnBackCamera) {
			_backCamera.Stop();
		} else if(_frontCamera != null) {
			_frontCamera.Stop();
		}

		if(_deviceIsTablet) {
			_tabletPhotoPreviewWindow.SetActive(false);
			tabletBackground.texture = _frontCamera;
			_isOnBackCamera = false;
			_tabletCameraCanvas.SetActive(false);
		} else {
			_mobilePhotoPreviewWindow.SetActive(false);
			mobileBackground.texture = _frontCamera;
			_isOnBackCamera = false;
			_mobileCameraCanvas.SetActive(false);
		}

		// CloseTakePicture is sent last, after the camera UI has been hidden.
		aja.SendMessageImmediate("CloseTakePicture");
	}
	#endregion

	#endregion
}
