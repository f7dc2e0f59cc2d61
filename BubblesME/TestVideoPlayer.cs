/*
 * Plays a network video stream at half opacity on the camera's near plane as soon as the component
 * starts.
 */
using UnityEngine;
using UnityEngine.Video;

public class TestVideoPlayer : MonoBehaviour
{
  void Start()
  {
    var vp = GetComponent<VideoPlayer>();
    vp.playOnAwake = false;
    vp.renderMode = VideoRenderMode.CameraNearPlane;
    vp.targetCameraAlpha = .5f;
    vp.url = "rtsp://rtsp.c013.eagleeyenetworks.com:554/media/streams/main/rtsp?esn=YOUR_CAMERA_ESN&stream_session=YOUR_STREAM_SESSION&access_token=YOUR_ACCESS_TOKEN";
    vp.loopPointReached += EndReached;
    vp.Play();
  }

  void EndReached(VideoPlayer vp)
  {
    // Each time the end is reached, the speed drops to a tenth: 1, then 0.1, then 0.01.
    vp.playbackSpeed = vp.playbackSpeed / 10.0F;
  }
}
