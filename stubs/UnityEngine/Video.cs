// Stand-in for Unity's UnityEngine.Video: VideoPlayer keeps its settings; no video is decoded or drawn, so playback never reaches its end.
using System;

namespace UnityEngine.Video
{
	public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }

	public partial class VideoPlayer : Behaviour
	{
		public delegate void EventHandler(VideoPlayer source);
		public event EventHandler loopPointReached;
		public string url { get; set; }
		public bool playOnAwake { get; set; } = true;
		public VideoRenderMode renderMode { get; set; } = VideoRenderMode.MaterialOverride;
		public float targetCameraAlpha { get; set; } = 1f;
		public float playbackSpeed { get; set; } = 1f;
		public void Play() { }
	}
}
