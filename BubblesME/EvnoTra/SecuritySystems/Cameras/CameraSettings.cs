/*
 * Lets the user pick a security-system source and then a camera from two dropdowns, fetches the
 * camera list and feed URLs through SecuritySystemManager, and plays the chosen feed on a VLC
 * stream. SetBubblesPopup must run before Start, because Start reads the saved source from the
 * popup and the first source change reads the saved camera name from it. A source change refills
 * the camera dropdown and then calls ApplyCamera, while a camera change calls ApplyCamera
 * directly. ApplyCamera gets the URLs, plays the HD one and passes both to the billboard if one is
 * set. Both dropdowns stay locked while these awaits run, and the message box, icon color and
 * progress bar report each stage.
 */
using System.Threading.Tasks;
using EvnoTra.SecuritySystems.Data;
using EvnoTra.SecuritySystems.VLC;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace EvnoTra.SecuritySystems.Cameras
{
    public class CameraSettings : MonoBehaviour
    {
        [SerializeField]
        private TMP_Dropdown _securitySystemDropdown;

        [SerializeField]
        private TMP_Dropdown _cameraDropdown;

        [SerializeField]
        private TMP_Text _cameraLoadingText;

        [SerializeField]
        private Image _infoIcon;

        [SerializeField]
        private Image _progressBar;

        [SerializeField]
        private GameObject _loadingBar;

        [SerializeField]
        private GameObject _syncingIcon;

        [SerializeField]
        private GameObject _messageBox;

        [Header("Colors")]
        [SerializeField]
        private Color _infoColor;

        [SerializeField]
        private Color _warningColor;

        [SerializeField]
        private Color _errorColor;

        [Header("CameraScreen")]
        [SerializeField]
        private BaseVLCStream _vlcStream;

        private PopupCreateBubble _bubblePopup;
        private CameraBillboard _cameraBillboard;
        public System.Action<string> OnSettingsUpdated;
        /// <summary>
        /// Set from the chosen CameraOptionData, and read by GetSelectedCameraUrls for the EagleEye
        /// case.
        /// </summary>
        private SecurityCameraData _selectedCamera;
        /// <summary>
        /// True only until the first HandleSecuritySystemChanged call. That call skips the
        /// same-source check and restores the saved camera by name.
        /// </summary>
        private bool _isInit;
        /// <summary>
        /// Starts at the enum's default value and is compared with each new dropdown option to skip
        /// reselecting the same source.
        /// </summary>
        private SecuritySystemType _selectedSource;

        private async void Start()
        {
            _vlcStream.gameObject.SetActive(true);
            _securitySystemDropdown.onValueChanged.AddListener(HandleSecuritySystemChanged);
            _cameraDropdown.onValueChanged.AddListener(HandleCameraValueChanged);

            // Set before the dropdown value is assigned. Whichever call into
            // HandleSecuritySystemChanged runs first, the change event or the explicit call below,
            // is treated as the initial one. A later call for the same source returns early.
            _isInit = true;
            _securitySystemDropdown.value = (int)_bubblePopup.CurrentCameraSource;
            _securitySystemDropdown.RefreshShownValue();
            HandleSecuritySystemChanged((int)_bubblePopup.CurrentCameraSource);
        }

        public void SetBubblesPopup(PopupCreateBubble bubblePopup)
        {
            _bubblePopup = bubblePopup;
        }

        public void SetCameraBillboard(CameraBillboard cameraBillboard)
        {
            _cameraBillboard = cameraBillboard;
        }

        private async void HandleCameraValueChanged(int index)
        {
            // Placeholder entries are plain OptionData, so picking them does nothing. These
            // include "Fetching Cameras...", "No Cameras Found" and the Demo entry.
            if (_cameraDropdown.options[index].GetType() != typeof(CameraOptionData))
            {
                return;
            }

            // Both dropdowns are locked so no other selection can start while the feed request is
            // pending. The finally block unlocks them even if ApplyCamera throws.
            _securitySystemDropdown.interactable = false;
            _cameraDropdown.interactable = false;
            try
            {
                _selectedCamera = (_cameraDropdown.options[index] as CameraOptionData).CameraData;
                await ApplyCamera();
            }
            finally
            {
                _cameraDropdown.interactable = true;
                _securitySystemDropdown.interactable = true;
            }
        }

        private async void HandleSecuritySystemChanged(int securitySystemOption)
        {
            // The flag is read and cleared together, so only one call ever counts as the initial
            // one.
            bool isInitExecution = _isInit;
            _isInit = false;

            if (!isInitExecution)
            {
                // Negative indices and reselecting the current source are ignored, except on the
                // initial call. Without that exception, a saved source equal to the default
                // _selectedSource would never load.
                if ((securitySystemOption < 0) || ((int)_selectedSource) == securitySystemOption)
                {
                    return;
                }
            }

            // The message widgets are optional, so each use of them is null-checked.
            if (_cameraLoadingText != null && _infoIcon != null && _messageBox!=null)
            {
                _cameraLoadingText.text = "Fetching Cameras...";
                _infoIcon.color = _infoColor;
                _messageBox.SetActive(true);
            }

            _cameraDropdown.options.Clear();
            _cameraDropdown.options.Add(new TMP_Dropdown.OptionData("Fetching Cameras..."));
            _cameraDropdown.RefreshShownValue();
            _cameraDropdown.interactable = false;
            _securitySystemDropdown.interactable = false;
            SetProgressBar(true, 0f);

            // The current feed is stopped before switching, so the old camera does not keep
            // playing during the fetch.
            StopCameraFeed();

            int fetchCamerasResponseCode = 0;
            // This is assigned before the first await, so a re-entrant call for the same source
            // sees it and returns.
            _selectedSource = (SecuritySystemType)securitySystemOption;

            switch (_selectedSource)
            {
                case SecuritySystemType.Demo:
                    _cameraDropdown.options.Clear();
                    // Demo shows a single plain option, and ApplyCamera chooses the feed from
                    // _selectedSource rather than from this option.
                    _cameraDropdown.options.Add(new TMP_Dropdown.OptionData(SecuritySystemManager.InitCameraName));
                    _cameraDropdown.RefreshShownValue();
                    break;

                case SecuritySystemType.EagleEye:
                    
                    fetchCamerasResponseCode = await FetchCameras();
                    if (fetchCamerasResponseCode == 200)
                    {
                        // On the first run, the saved camera is restored by name. If no option
                        // matches, the dropdown keeps its current value, and the camera shown there
                        // is the one ApplyCamera below uses.
                        if (isInitExecution)
                        {
                            for (int i = 0; i < _cameraDropdown.options.Count; i++)
                            {
                                if (_cameraDropdown.options[i].text == _bubblePopup.CurrentCameraName)
                                {
                                    _cameraDropdown.value = i;
                                    _cameraDropdown.RefreshShownValue();
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // After a manual source change, the option at index 1 is selected,
                            // which is the second fetched camera.
                            _cameraDropdown.value = 1;
                            _cameraDropdown.RefreshShownValue();
                        }

                        // The camera is taken from the shown option here, so ApplyCamera below
                        // uses it even if setting the value raised no change event. With a 200
                        // response and no cameras, the options list is empty and _selectedCamera
                        // keeps its earlier value.
                        if (_cameraDropdown.options.Count > 0 && _cameraDropdown.options[_cameraDropdown.value] is CameraOptionData shownCamera)
                            _selectedCamera = shownCamera.CameraData;
                    }
                    else
                    {
                        // If the message widgets are missing, break leaves the switch and still
                        // reaches ApplyCamera, instead of taking the early return below.
                        if (_infoIcon == null || _cameraLoadingText == null)
                        {
                            break;
                        }

                        // A 401 and any other 4xx response get the warning color. Anything else
                        // gets the error color, such as 503 or 0.
                        if (fetchCamerasResponseCode == 401)
                        {
                            _infoIcon.color = _warningColor;
                        }
                        else if (fetchCamerasResponseCode >= 400 && fetchCamerasResponseCode < 500)
                        {
                            _infoIcon.color = _warningColor;
                        }
                        else
                        {
                            _infoIcon.color = _errorColor;
                        }

                        // The code is appended to the message, for example "[503]".
                        _cameraLoadingText.text = $"Couldn't fetch any cameras. Please try again later. [{fetchCamerasResponseCode}]";
                        _cameraDropdown.options.Clear();
                        _cameraDropdown.options.Add(new TMP_Dropdown.OptionData("No Cameras Found"));
                        _cameraDropdown.RefreshShownValue();
                        _cameraDropdown.interactable = true;
                        _securitySystemDropdown.interactable = true;
                        SetProgressBar(false, 0f);
                        // ApplyCamera is skipped, and the dropdowns are unlocked so the user can
                        // choose again.
                        return;    
                    }
                    break;
            }

            // Reached by Demo, by a successful EagleEye fetch, and by the EagleEye failure path
            // when the message widgets are missing.
            await ApplyCamera();
            _cameraDropdown.interactable = true;
            _securitySystemDropdown.interactable = true;
            SetProgressBar(false, 0f);
        }

        /// <summary>
        /// Clears the camera options whatever the result, so on failure the dropdown is empty until
        /// the caller adds a placeholder. Each camera becomes a CameraOptionData whose text is its
        /// DeviceName, which is the name the initial restore matches against. The response code is
        /// returned unchanged.
        /// </summary>
        private async Task<int> FetchCameras()
        {
            (int responseCode, SecurityCameraData[] cameras) = await SecuritySystemManager.FetchEagleEyeCameras();
            _cameraDropdown.options.Clear();

            if (cameras == null || cameras.Length == 0)
            {
                return responseCode;
            }

            foreach (var camera in cameras)
            {
                var cameraOption = new CameraOptionData
                {
                    CameraData = camera,
                    text = camera.DeviceName
                };
                _cameraDropdown.options.Add(cameraOption);
            }

            _cameraDropdown.RefreshShownValue();
            return responseCode;
        }

        /// <summary>
        /// Saves the source and camera name to the popup before requesting the URLs, so the choice
        /// is stored even if the request fails. Demo supplies only the HD URL, so its preview URL
        /// stays empty. If the source matches neither case, the code stays 0 and both URLs are
        /// empty.
        /// </summary>
        private async Task<(string,string)> GetSelectedCameraUrls()
        {
            string previewURL = "";
            string hdURL = "";

            int previewResponseCode = 0;

            if (_cameraLoadingText != null && _infoIcon != null && _messageBox!=null)
            {
                _cameraLoadingText.text = "Fetching Camera Feed...";
                _infoIcon.color = _infoColor;
                SetProgressBar(true, 0f);
                _messageBox.SetActive(true);
            }

            switch (_selectedSource)
            {
                case SecuritySystemType.Demo:
                    _bubblePopup.SaveCameraConfig(_selectedSource, SecuritySystemManager.InitCameraName);
                    (int,string) demoResponse = await SecuritySystemManager.GetPublicInitFeedURL();
                    previewResponseCode = demoResponse.Item1;
                    hdURL = demoResponse.Item2;
                    break;

                case SecuritySystemType.EagleEye:

                    // The EagleEye path passes _selectedCamera, so it needs a camera chosen
                    // earlier from the fetched list.
                    _bubblePopup.SaveCameraConfig(_selectedSource, _selectedCamera.DeviceName);
                    (int,string,string) eagleEyeResponse = await SecuritySystemManager.GetEagleEyeCameraFeedURLs(_selectedCamera, FeedFormat.rtsp);
                    previewResponseCode = eagleEyeResponse.Item1;
                    previewURL = eagleEyeResponse.Item2;
                    hdURL = eagleEyeResponse.Item3;

                    break;
            }

            // On success only the message box is hidden, and ApplyCamera hides the progress bar
            // afterwards.
            if (previewResponseCode == 200)
            {
                if (_messageBox!=null)
                {
                    _messageBox.SetActive(false);
                }
            }
            else
            {
                if (_infoIcon != null && _cameraLoadingText != null)
                {
                    if (previewResponseCode == 401)
                    {
                        _infoIcon.color = _warningColor;
                    }
                    else if (previewResponseCode >= 400 && previewResponseCode < 500)
                    {
                        _infoIcon.color = _warningColor;
                    }
                    else if (previewResponseCode == 0)
                    {
                        _infoIcon.color = _warningColor;
                    }
                    else
                    {
                        _infoIcon.color = _errorColor;
                    }

                    _cameraLoadingText.text = $"Couldn't get camera feed URL. Please select another camera or try again later. [{previewResponseCode}]";
                }
            }

            return (previewURL,hdURL);
        }

        /// <summary>
        /// Does nothing unless both bar objects are set. The icons are swapped only when both icons
        /// are present: the syncing icon shows while busy and the info icon shows otherwise. The
        /// progress value goes straight into fillAmount.
        /// </summary>
        public void SetProgressBar(bool status, float progress)
        {
            if (_loadingBar == null || _progressBar == null)
            {
                return;
            }

            _loadingBar.SetActive(status);
            _progressBar.fillAmount = progress;

            if (_infoIcon == null || _syncingIcon == null)
            {
                return;
            }

            _syncingIcon.gameObject.SetActive(status);
            _infoIcon.gameObject.SetActive(!status);
        }

        /// <summary>
        /// Only the HD URL is played, and the preview URL goes only to the billboard. The billboard
        /// is updated even when the URLs are empty. The progress bar is hidden at the end whether
        /// or not a URL was found.
        /// </summary>
        private async Task ApplyCamera()
        {
            (string previewURL,string hdURL) = await GetSelectedCameraUrls();
            if (!string.IsNullOrEmpty(hdURL))
            {
                LoadCameraFeed(hdURL);
            }
            else
            {
                Debug.LogError("Couldn't get HD URL!");
            }

            if (_cameraBillboard != null)
            {
                _cameraBillboard.UpdateFeedURLs(previewURL, hdURL);
            }
            
            SetProgressBar(false, 100f);
        }

        /// <summary>
        /// Guards against empty URLs from both ApplyCamera and the error paths before handing the
        /// URL to the stream.
        /// </summary>
        private void LoadCameraFeed(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                Debug.LogWarning("Feed URL is empty!");
                return;
            }

            _vlcStream.Play(url, true);
        }

        private void StopCameraFeed()
        {
            _vlcStream.Stop();
        }
    }
}
