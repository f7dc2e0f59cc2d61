/*
 * Plays a streamed video through LibVLC, selects its Japanese subtitle track and shows the frames
 * on this object's renderer. Awake sets up LibVLC and starts playback, PlayPause creates the
 * player on demand and toggles it, and Update turns the player's native frame into a Unity
 * external texture while the playing flag is set.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using LibVLCSharp;

public class VLCSubtitles : MonoBehaviour
{

    private LibVLC _libVLC;
    private MediaPlayer _mediaPlayer;
    private const int seekTimeDelta = 5000; //5 seconds

    Texture2D tex;

    private bool playing = false;


    private void Awake()
    {
        // LibVLC must be created before PlayPause, which builds the MediaPlayer from it, so
        // playback begins as soon as the object wakes.
        Core.Initialize(Application.dataPath);
        _libVLC = new LibVLC(true);
        Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);
        PlayPause();

    }


    public void SeekForward()
    {
        Debug.Log("[VLC] Seeking forward !");
        // Time is in milliseconds, so at 12000 the player seeks to 17000.
        _mediaPlayer.SetTime(_mediaPlayer.Time + seekTimeDelta, false);
    }

    public void SeekBackward()
    {
        Debug.Log("[VLC] Seeking backward !");
        _mediaPlayer.SetTime(_mediaPlayer.Time - seekTimeDelta, false);
    }

    void OnDisable()
    {
        // The player is stopped and disposed before the LibVLC instance it was built from; nulling
        // both makes repeat calls skip through the null checks.
        _mediaPlayer?.Stop();
        _mediaPlayer?.Dispose();
        _mediaPlayer = null;
        _libVLC?.Dispose();
        _libVLC = null;
    }


    public async void PlayPause()
    {
        Debug.Log("[VLC] Toggling Play Pause !");
        if(_mediaPlayer == null)
        {
            _mediaPlayer = new MediaPlayer(_libVLC);
        }
        // Pausing leaves the playing flag set, so Update keeps reading frames.
        if(_mediaPlayer.IsPlaying)
        {
            _mediaPlayer.Pause();
        }
        else
        {
            playing = true;
            // Media is assigned only on the first start, so later toggles resume the same stream.
            if(_mediaPlayer.Media == null) { 
                _mediaPlayer.Media = new Media(new Uri("https://github.com/Matroska-Org/matroska-test-files/blob/master/test_files/test5.mkv?raw=true"));
            }
            await _mediaPlayer.PlayAsync();

            //ADDING THE SUBTITLE TRACK
            var tracks = _mediaPlayer.Tracks(TrackType.Text);

            foreach (MediaTrack track in tracks)
            {
                Debug.Log("Language " + track.Language + ", id " + track.Id);
            }
            // Exactly one text track must have the language code jpn, because Single throws on
            // zero or several matches.
            _mediaPlayer.Select(tracks.Single(t => t.Language.Equals("jpn")));
            tracks.Dispose();

        }
    }


    public void Stop()
    {
        Debug.Log("[VLC] Stopping Player !");
        playing = false;
        _mediaPlayer?.Stop();
        GetComponent<Renderer>().material.mainTexture = null;
        // Clearing the texture makes Update build a new one on the next start.
        tex = null;
    }

    void Update()
    {
        if (!playing)
            return;

        //Update Texture if it's not correct anymore
        if (tex == null)
        {
            uint height = 0;
            uint width = 0;
            // Width and height stay zero until video track 0 reports a size, so no texture is made
            // before the first real frame.
            _mediaPlayer.Size(0, ref width, ref height);
            var vlcTexture = _mediaPlayer.GetTexture(width, height, out bool updated);
            if (width != 0 && height != 0 && updated && vlcTexture != IntPtr.Zero)
            {
                Debug.Log("Creating texture with height " + height + " and width " + width);
                tex = Texture2D.CreateExternalTexture(
                    (int)width,
                    (int)height,
                    TextureFormat.RGBA32,
                    false,
                    true,
                    vlcTexture);
                GetComponent<Renderer>().material.mainTexture = tex;
            }
        }
        else if (tex != null)
        {

            // Once the texture exists, only the native pointer is swapped when VLC reports a new
            // frame.
            var vlcTexture = _mediaPlayer.GetTexture((uint)tex.width, (uint)tex.height, out bool updated);
            if (updated)
            {
                tex.UpdateExternalTexture(vlcTexture);
            }
        }

    }
}
