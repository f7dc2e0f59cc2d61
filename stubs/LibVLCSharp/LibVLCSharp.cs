// Stand-in for LibVLCSharp 4.x (as shipped in VLC for Unity): no native libvlc, so players keep their state and decode no video
// (no size, no frames, no tracks).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LibVLCSharp
{
	public enum LogLevel { Debug = 0, Notice = 2, Warning = 3, Error = 4 }
	public enum TrackType { Unknown = -1, Audio = 0, Video = 1, Text = 2 }

	public static partial class Core
	{
		/// <summary>
		/// Nothing is loaded here; LibVLCSharp's Initialize finds and loads the native libvlc
		/// libraries.
		/// </summary>
		public static void Initialize(string libvlcDirectoryPath = null) { }
	}

	public sealed partial class LogEventArgs : EventArgs
	{
		public LogLevel Level { get; }
		public string FormattedLog { get; }
		public string SourceFile { get; }
		public uint? SourceLine { get; }
	}

	public partial class LibVLC : IDisposable
	{
		public LibVLC(bool enableDebugLogs, params string[] options) { }
		public event EventHandler<LogEventArgs> Log;
		public string Changeset => "";
		public void Dispose() { }
	}

	public partial class Media : IDisposable
	{
		public Media(Uri uri, params string[] options) { }
		public void Dispose() { }
	}

	public partial class MediaTrack
	{
		public string Id { get; internal set; }
		public string Language { get; internal set; }
	}

	public sealed partial class MediaTrackList : IEnumerable<MediaTrack>, IDisposable
	{
		readonly List<MediaTrack> m_Tracks = new List<MediaTrack>();
		public IEnumerator<MediaTrack> GetEnumerator() => m_Tracks.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
		public void Dispose() { }
	}

	public partial class MediaPlayer : IDisposable
	{
		public MediaPlayer(LibVLC libVLC) { }
		public Media Media { get; set; }
		public bool Mute { get; set; }
		public bool IsPlaying { get; private set; }
		public long Time { get; private set; }

		/// <summary>
		/// Play only checks that a Media is set; nothing plays, so Time never advances by itself.
		/// </summary>
		public bool Play() { IsPlaying = Media != null; return IsPlaying; }
		public Task<bool> PlayAsync() => Task.FromResult(Play());
		public void Pause() { IsPlaying = false; }
		public void Stop() { IsPlaying = false; Time = 0; }
		public Task StopAsync() { Stop(); return Task.CompletedTask; }
		public void SetTime(long time, bool fast) { Time = Math.Max(0, time); }

		/// <summary>No video is decoded, so the size is unknown (false, both zero).</summary>
		public bool Size(uint num, ref uint px, ref uint py) { px = 0; py = 0; return false; }
		/// <summary>No frame is ever ready.</summary>
		public IntPtr GetTexture(uint width, uint height, out bool updated) { updated = false; return IntPtr.Zero; }
		public MediaTrackList Tracks(TrackType type) => new MediaTrackList();
		public void Select(MediaTrack track) { }
		public void Dispose() { IsPlaying = false; }
	}
}
