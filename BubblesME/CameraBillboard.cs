/*
 * Shows a security camera feed above a node. On start it hides its screen and polls each frame
 * until a parent NodeSync exposes a node. It then reads that node's camera id and source, asks
 * SecuritySystemManager for RTSP URLs and plays the preview stream. Messenger events toggle the
 * preview screen and the click detector, and a click opens a full-screen popup with the HD URL
 * once the player has loaded.
 */
using EvnoTra.SecuritySystems;
using EvnoTra.SecuritySystems.Misc;
using EvnoTra.SecuritySystems.VLC;
using FendaTo.Framework;
using DraraVel.Eventing;
using RestIntegration;
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;

public class CameraBillboard : MonoBehaviour
{
    [SerializeField] private GameObject _backgroundPlane;
    [SerializeField] private ClickDetector _viewClickDetector;
    [SerializeField] private BaseVLCStream _vlcStream;
    /// <summary>
    /// Completed with the node once GetAssetNode finds one; Start awaits it before calling Init.
    /// </summary>
    private TaskCompletionSource<NodeModel> assetStatusTaskSource;
    private Task assetStatusTask;
    private NodeModel AssetNode;
    private BaseNodeController BNC;
    [SerializeField] string _previewURL;
    [SerializeField] string _hdURL;
    protected ODD_Messenger Messenger = new ODD_Messenger();

    public async void Start()
    {
        Bubbles_ME_UI.UIManager.Instance.ForceSetCameraPreviewToggle(false);
        SetScreen(false);

        Messenger.AddMessageListener(HandleShowHideFeedPreview, "ToggleCameraFeedPreview");
        Messenger.AddMessageListener(ToggleClickDetector, "ToggleClickDetector");

        assetStatusTaskSource = new TaskCompletionSource<NodeModel>();
        StartCoroutine(ContinuousRetry());

        AssetNode = await assetStatusTaskSource.Task;

        Init();
    }

    private async void Init()
    {
        BNC = BaseNodeController.GetByID(AssetNode.UuId);
        if(BNC != null)
        {
          string CurrentCameraId = BNC.GetObjectProperty<string>("CurrentCameraId", "");

          // Falls back to the Demo source when the node has no stored source.
          SecuritySystemType CurrentCameraSource = BNC.GetObjectProperty<SecuritySystemType>("CurrentCameraSource", SecuritySystemType.Demo);

          _viewClickDetector.gameObject.SetActive(true);

          var type = CurrentCameraSource;

          (int state, string previewURL, string fullSize) = await SecuritySystemManager.GetFeedURL(type, CurrentCameraId, EvnoTra.SecuritySystems.FeedFormat.rtsp);
          _previewURL = previewURL;
          _hdURL = fullSize;
          // Playback starts, and then UpdateFeedPreview(false) hides the plane, the click detector
          // and the stream until a ToggleCameraFeedPreview message shows them.
          PlayTuhmbnailFeeds();
          UpdateFeedPreview(false);
        }
    }

    private void PlayTuhmbnailFeeds()
    {
        if (string.IsNullOrEmpty(_previewURL) && string.IsNullOrEmpty(_hdURL))
            return;

      // The preview URL wins; with no preview URL the HD URL plays instead.
      string url = string.IsNullOrEmpty(_previewURL) ? _hdURL : _previewURL;

      if(_vlcStream != null)
        _vlcStream.Play(url);
    }

    public void UpdateFeedURLs(string previewURL, string hdURL)
    {
        _previewURL = previewURL;
        _hdURL = hdURL;

        PlayTuhmbnailFeeds();
    }

    /// <summary>
    /// Runs synchronously and returns a finished task. The source is completed only when the node
    /// is non-null, so a missing node just leads to another attempt.
    /// </summary>
    public Task GetAssetNode()
    {
        var result = GetComponentInParent<NodeSync>().Node;
        if (assetStatusTaskSource != null && !assetStatusTaskSource.Task.IsCompleted && result != null)
            assetStatusTaskSource.TrySetResult(result);
        return Task.CompletedTask;
    }

    private IEnumerator ContinuousRetry()
    {
        while (assetStatusTaskSource != null && !assetStatusTaskSource.Task.IsCompleted)
        {
            if (assetStatusTask == null || assetStatusTask.IsCompleted)
            {
                assetStatusTask = GetAssetNode();
            }
            // The task is already complete, so this wait passes at once, and the end-of-frame wait
            // paces the loop to one attempt per frame.
            yield return new WaitUntil(() => assetStatusTask.IsCompleted);
            Debug.Log("Waiting for asset node");
            yield return new WaitForEndOfFrame();
        }
    }

  private void HandleShowHideFeedPreview(string eventFilter, params object[] p)
  {
        bool show = Messenger.ParseParam<bool>(p, 0);

        UpdateFeedPreview(show);
  }

    private void UpdateFeedPreview(bool isVisible)
    {
        SetScreen(isVisible);
    }

    public void HandleViewClicked()
    {
        // Clicks over UI elements are ignored.
        if (EventSystem.current.IsPointerOverGameObject())
            return;

        if (string.IsNullOrEmpty(_hdURL) || _vlcStream == null)
            return;

        // With a loaded player, the popup gets the HD URL as its second parameter, which
        // FullScreenCameraFeedPopup reads at index 1. Otherwise thumbnail playback is started
        // again.
        if (_vlcStream.IsPlayerLoaded)
        {
            Messenger.SendMessage("ShowPopup", new object[] { "FullScreenCameraPopup", _hdURL });
            return;
        }

        PlayTuhmbnailFeeds();
    }

    private void SetScreen(bool isOn)
    {
        if (_backgroundPlane != null)
            _backgroundPlane.SetActive(isOn);

        if (_viewClickDetector != null)
            _viewClickDetector.gameObject.SetActive(isOn);

        if (_vlcStream != null)
            _vlcStream.gameObject.SetActive(isOn);
    }

  public void ToggleClickDetector(string filter, object[] p)
  {
    // Does nothing when no stream is assigned.
    if (_vlcStream == null)
      return;

    bool value = Messenger.ParseParam<bool>(p, 0);
    _viewClickDetector.gameObject.SetActive(value);
  }

  private void OnDestroy()
  {
    Messenger.Destroy();
  }
}
