/*
 * Plays a network video stream through a LibVLC instance shared by all components of this type and
 * hands its frames to a Unity texture that a subclass creates and shows. Start registers the
 * object's instance ID, creates the shared LibVLC when none exists and calls Play, which builds a
 * muted MediaPlayer for the stored URL and starts a polling coroutine. Each tick writes out queued
 * LibVLC log entries and asks the subclass for a texture until a first frame arrives. It restarts
 * once and then reports an error on timeout, and afterwards refreshes that texture. OnDestroy
 * disposes the shared LibVLC when no registered instance remains.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using LibVLCSharp;
using UnityEngine;

namespace EvnoTra.SecuritySystems.VLC
{
    public abstract class BaseVLCStream : MonoBehaviour
    {
        //this is supposed to be placed at the top level of the canvas GO, which contains two children ("Loading" and "Error") to display the respective icons
        [SerializeField] private GameObject LoggingIcon;
        //contains all the active "BaseVLCStream" GO instanceIDs
        private static List<int> playerObjectIds;
        
        //the player
        protected MediaPlayer _mediaPlayer;
        //a headless LibVLC instance
        private static LibVLC _libVLC { get; set; }
        //this is VLC's "texture2D" component, which we update every frame for display
        private Texture2D _vlcTexture;
        //whether the player is playing or not
        private bool playing;
        
        /// <summary>
        /// Polling rates in updates per second for GetTextureFromSource; 15 gives a wait of about
        /// 0.067 s between polls, 2 gives 0.5 s.
        /// </summary>
        private const int HIGH_UPDATE_FREQ = 15;
        private const int LOW_UPDATE_FREQ = 2;
        /// <summary>
        /// Seconds without a first frame before the player is restarted. PLAYER_TIMEOUT_IN_SEC is
        /// measured from the first attempt and, being equal, is already exceeded whenever a restart
        /// has happened, so the second expiry reports an error.
        /// </summary>
        private const int RESTART_TIMEOUT_IN_SEC = 5;
        private const int PLAYER_TIMEOUT_IN_SEC = 5;

        /// <summary>
        /// Instance ID registered in the shared playerObjectIds list, which OnDestroy uses as the
        /// count of users of the shared LibVLC.
        /// </summary>
        private int _thisObjId;
        /// <summary>
        /// Must return null while no frame is available; the polling loop calls it again each tick
        /// until it returns a texture, and afterwards only refreshes that texture.
        /// </summary>
        protected abstract Texture2D GenerateTexture();
        protected abstract void EnableLoadingScreen(bool status);
        protected abstract void ErrorOnLoad();
        
        /// <summary>
        /// Unity runs OnEnable before Start, so for the first instance the OnEnable call to Play
        /// returns early because the shared LibVLC does not exist yet, and this call is the one
        /// that starts playback. Derived overrides that call base.Start() first do their own setup
        /// after this Play has run.
        /// </summary>
        protected virtual void Start()
        {
            // The path is static and each instance writes the same value, so log entries from
            // every player go to this one file.
            _logFilePath = Application.persistentDataPath + "/vlc_data.log";
            //contains all the active "BaseVLCStream" GO instanceIDs
            if (playerObjectIds == null || playerObjectIds.Count == 0)
            {
                playerObjectIds = new List<int>();
            }
            _thisObjId = gameObject.GetInstanceID();
            //Add this objects instandID
            if (!playerObjectIds.Contains(_thisObjId))
            {
                playerObjectIds.Add(_thisObjId);
            }
            //Initialize "headless" LibVLCSharp 
            if (_libVLC == null)
            {
                // Core.Initialize loads the native LibVLC libraries, given the data folder as the
                // place to look, and runs only together with creating the shared instance.
                Core.Initialize(Application.dataPath);
                // Logging is off here, so LogVLCPlayer is not attached and nothing is added to the
                // log queue by this instance.
                _libVLC = InitializeVLC(false);
            }
            LoggingIcon.SetActive(false);
            Play();
        }        

        private static string _logFilePath;
        private static bool _logDebugMessages;
        private LibVLC InitializeVLC(bool enableLogs)
        {
            // The "--rtsp-tcp" option makes LibVLC carry RTSP streams over TCP instead of UDP.
            LibVLC libVLC = new LibVLC(enableLogs, "--rtsp-tcp");
            if (enableLogs)
            {
                // The handler only queues entries; the polling coroutine writes them out later on
                // Unity's main loop.
                libVLC.Log += LogVLCPlayer;
                Debug.Log(
                    $"[VLC Log] LibVLCSharp Version: {typeof(LibVLC).Assembly.GetName().Version}");
                Debug.Log($"[VLC Log] LibVLC verison and architecture: {libVLC.Changeset}");
            }

            return libVLC;
        }

        /// <summary>
        /// One queued LibVLC log entry; GetFullLog is the form written to the file and console,
        /// with the timestamp converted to UTC.
        /// </summary>
        private class LogData
        {
            public string Message;
            public string Source;
            public LogType LogType;
            public System.DateTime TimeStamp;

            public string GetFullLog()
            {
                return $"[{TimeStamp.ToUniversalTime()} UTC]{Message}\nSource:{Source}";
            }

            public string GetTimeStampMsg()
            {
                return $"[{TimeStamp.ToUniversalTime()} UTC]{Message}";
            }
        }

        /// <summary>
        /// Static and concurrent because the LibVLC log event can be raised off Unity's main thread
        /// while any player's coroutine drains the queue.
        /// </summary>
        private static ConcurrentQueue<LogData> _logMessages = new ConcurrentQueue<LogData>();
        
        //this is an EventHandler callback, so its signature has to be in this form
        private void LogVLCPlayer(object sender, LogEventArgs e)
        {
            try
            {
                LogData data = new LogData()
                {
                    Source = $"{e.SourceFile}:{e.SourceLine}",
                    TimeStamp = System.DateTime.Now
                };
                // Debug entries are dropped unless _logDebugMessages is true; Notice maps to a
                // plain Unity log, Warning to a warning and Error to an error.
                switch (e.Level)
                {
                    case LogLevel.Debug:
                        if (!_logDebugMessages)
                        {
                            return;
                        }
                        data.Message = $"[VLC Log][VLC Stream Log]\n{e.FormattedLog}";
                        data.LogType = LogType.Log;
                        break;
                    case LogLevel.Notice:
                        data.Message = $"[VLC Log][VLC Stream Notice]\n{e.FormattedLog}";
                        data.LogType = LogType.Log;
                        break;
                    case LogLevel.Warning:
                        data.Message = $"[VLC Log][VLC Stream Warning]\n{e.FormattedLog}";
                        data.LogType = LogType.Warning;
                        break;
                    case LogLevel.Error:
                        data.Message = $"[VLC Log][VLC Stream Error]\n{e.FormattedLog}";
                        data.LogType = LogType.Error;
                        break;
                }
                _logMessages.Enqueue(data);
            }
            catch (System.Exception ex)
            {
                // A failure while building the entry is reported to the console and that entry is
                // not queued.
                Debug.LogError($"[VLC Log]\nException caught while trying to log:\n{ex}");
            }
        }

        /// <summary>
        /// An empty URL is ignored and leaves the previously stored URL and rate untouched;
        /// otherwise both are stored, so later calls to Play(), such as from OnEnable, reuse them.
        /// </summary>
        public virtual void Play(string feedURL, bool useHighFreqPlayer = false)
        {
            if (string.IsNullOrEmpty(feedURL))
            {
                return;
            }
            _feedURL = feedURL;
            _isPlayerHighFreq = useHighFreqPlayer;

            Play();
        }
        
        private bool _isPlayerHighFreq;
        private string _feedURL;

        public bool IsPlayerLoaded;
        
        /// <summary>
        /// Returns without effect when no URL is stored, the shared LibVLC is missing, or the
        /// object is inactive, since Unity cannot start a coroutine on an inactive object. With
        /// refreshMedia true, the default, current playback is stopped and a new Media is built
        /// from the stored URL.
        /// </summary>
        public void Play(bool refreshMedia = true)
        {
            if (string.IsNullOrEmpty(_feedURL))
            {
                return;
            }

            if (_libVLC == null || !gameObject.activeInHierarchy)
            {
                return;
            }
            
            // Stays false until the polling loop obtains the first texture.
            IsPlayerLoaded = false;
            if (_mediaPlayer == null)
            {
                _mediaPlayer = new MediaPlayer(_libVLC);
            }

            if (_mediaPlayer.Media == null || refreshMedia)
            {
                // Stop halts any running polling loop and clears the texture, so the new media
                // starts from the loading state and GenerateTexture builds a fresh texture at the
                // new stream's size.
                Stop();
                // System.Uri throws on a string that is not an absolute URI, so a malformed stored
                // URL surfaces here.
                _mediaPlayer.Media = new Media(new System.Uri(_feedURL));
            }

            _mediaPlayer.Mute = true;
            _mediaPlayer.Play();
            
            if (_isPlayerHighFreq)
            {
                StartCoroutine(GetTextureFromSource(HIGH_UPDATE_FREQ));
            }
            else
            {
                StartCoroutine(GetTextureFromSource(LOW_UPDATE_FREQ));
            }
        }

        /// <summary>
        /// Same setup as Play but with the URL given directly and without the LibVLC check. The
        /// polling loop is started only if the object is active, and the returned task is the
        /// player's own PlayAsync.
        /// </summary>
        protected virtual Task PlayAsync(string feedURL, bool useHighFreqPlayer, bool refresh)
        {
            if (string.IsNullOrEmpty(feedURL))
            {
                return Task.CompletedTask;
            }

            _feedURL = feedURL;
            _isPlayerHighFreq = useHighFreqPlayer;
            
            IsPlayerLoaded = false;
            if (_mediaPlayer == null)
            {
                _mediaPlayer = new MediaPlayer(_libVLC);
            }

            if (_mediaPlayer.Media == null || refresh)
            {
                Stop();
                _mediaPlayer.Media = new Media(new System.Uri(feedURL));
            }

            _mediaPlayer.Mute = true;
            var playTask = _mediaPlayer.PlayAsync();
            if (gameObject.activeInHierarchy)
            {
                if (useHighFreqPlayer)
                {
                    StartCoroutine(GetTextureFromSource(HIGH_UPDATE_FREQ));
                }
                else
                {
                    StartCoroutine(GetTextureFromSource(LOW_UPDATE_FREQ));
                }
            }
            return playTask;
        }

        /// <summary>
        /// Unlike Stop, this keeps the media and the current texture; only the polling loop and the
        /// playing state are stopped.
        /// </summary>
        public void Pause()
        {
            StopAllCoroutines();
            playing = false;
            IsPlayerLoaded = false;
            //pausing the player
            if (_mediaPlayer != null && _mediaPlayer.IsPlaying)
            {
                _mediaPlayer.Pause();
            }
        }

        public virtual void Stop()
        {
            // Coroutines are stopped first so the polling loop cannot touch the player or the
            // texture after the player stops.
            StopAllCoroutines();
            
            playing = false;
            IsPlayerLoaded = false;
            
            _mediaPlayer?.Stop();
            // A null texture sends the next polling loop back to GenerateTexture and the timeout
            // checks.
            _vlcTexture = null;
        }

        /// <summary>
        /// Mirrors Stop but returns the player's stop task, or a completed task when no player
        /// exists.
        /// </summary>
        public virtual Task StopAsync()
        {
            StopAllCoroutines();

            playing = false;
            IsPlayerLoaded = false;
            
            Task stopTask = Task.CompletedTask;
            if (_mediaPlayer != null)
            {
                stopTask = _mediaPlayer?.StopAsync();
            }
            _vlcTexture = null;
            return stopTask;
        }

        /// <summary>
        /// The loop runs until Pause or Stop clears playing and stops the coroutine. The pause
        /// between ticks is 1/freqPerSec in scaled game time, while the timeouts below use real
        /// time.
        /// </summary>
        private IEnumerator GetTextureFromSource(float freqPerSec)
        {
            // A loop already marked as playing makes this one wait one frame, after which it sets
            // the flag and runs anyway.
            if (playing)
            {
                yield return null;
            }
            playing = true;
            var origTime = Time.realtimeSinceStartup;
            var startTime = origTime;
            var waitTime = 1f / freqPerSec;
            EnableLoadingScreen(true);
            while (playing)
            {
                //check for log messages
                if (_logMessages != null && _logMessages.Count > 0)
                {
                    // The log file is opened in append mode only when entries are waiting, and it
                    // is closed once the queue is emptied in this tick.
                    using (StreamWriter w = File.AppendText(_logFilePath))
                    {
                        //while log messages are not empty, go through each one and log them to file
                        while (_logMessages.TryDequeue(out LogData l))
                        {
                            w.WriteLine("\n" + l.GetFullLog());
                            
                            switch (l.LogType)
                            {
                                case LogType.Error:
                                case LogType.Exception:
                                    Debug.LogError(l.GetFullLog());                              
                                    break;
                                case LogType.Warning:
                                    Debug.LogWarning(l.GetFullLog());
                                    break;
                                default:
                                    Debug.Log(l.GetFullLog());
                                    break;
                            }
                        }
                    }
                }
                
                //if the texture has not been initialized, initialize it
                if (_vlcTexture == null)
                {
                    //check if the stream has timed out
                    var checkTime = Time.realtimeSinceStartup;
                    //connection attempt has timed out
                    if (checkTime - startTime > RESTART_TIMEOUT_IN_SEC)
                    {
                        //player has timed out, pusblish the error
                        if (startTime > origTime && checkTime - origTime > PLAYER_TIMEOUT_IN_SEC)
                        {
                            // Example: starting at time 100, no frame by 105.1 triggers a restart
                            // and moves startTime to about 105.1. If there is still no frame by
                            // about 110.2, startTime is past origTime and 10.2 s have passed since
                            // the first attempt, so playback is stopped and the error is shown.
                            Stop();
                            ErrorOnLoad();
                            // Stop() has already stopped all coroutines, so this one does not
                            // resume after this yield.
                            yield return null;
                        }
                        //restart the player
                        _mediaPlayer.Stop();
                        // The player is stopped and started again one frame apart, and the timeout
                        // window restarts from that point.
                        yield return new WaitForEndOfFrame();
                        _mediaPlayer.Play();

                        startTime = Time.realtimeSinceStartup;
                    }
                    
                    // GenerateTexture is also tried on the tick of a restart; a non-null result
                    // ends the loading state and marks the player loaded.
                    _vlcTexture = GenerateTexture();
                    
                    if (_vlcTexture != null)
                    {
                        EnableLoadingScreen(false);
                        IsPlayerLoaded = true;
                    }
                }
                else
                {
                    //get the current frame texture
                    var texture = _mediaPlayer.GetTexture((uint) _vlcTexture.width, (uint) _vlcTexture.height,
                        out var updated);
                    
                    //update the current frame to the game engine
                    if (updated)
                    {
                        // Repoints the Unity texture at LibVLC's latest native frame, at the size
                        // of the texture created from the first frame; ticks with no new frame
                        // leave it as is.
                        _vlcTexture.UpdateExternalTexture(texture);
                    }
                }

                yield return new WaitForSeconds(waitTime);
            }
        }

        /// <summary>
        /// refreshMedia defaults to true, so re-enabling rebuilds the media from the stored URL and
        /// restarts the loop.
        /// </summary>
        private void OnEnable()
        {
            Play();
        }

        private void OnDisable()
        {
            // Stopping on disable also ends the polling loop and releases the current texture
            // reference.
            Stop();
        }

        /// <summary>
        /// Each instance disposes its own player. The shared LibVLC is disposed only when the last
        /// registered instance ID is gone, and the next Start creates a new one.
        /// </summary>
        private void OnDestroy()
        {
            if (_mediaPlayer != null)
            {
                _mediaPlayer?.Stop();
                _mediaPlayer?.Dispose();
                _mediaPlayer = null;
            }

            var thisID = gameObject.GetInstanceID();
            if (playerObjectIds != null && playerObjectIds.Contains(thisID))
            {
                playerObjectIds.Remove(thisID);
            }
            if (playerObjectIds == null || playerObjectIds.Count == 0)
            {
                _libVLC?.Dispose();
                _libVLC = null;
            }
        }
    }
}
