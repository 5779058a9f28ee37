// Stand-in for UnityEngine.Video.VideoPlayer: plays nothing; keeps the url and target it is given
// and raises the callbacks the scripts wait for (prepared, started, loop point reached after the
// clip's length).
namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip, Url }
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }
    public enum VideoAudioOutputMode { None, AudioSource, Direct }

    public class VideoClip : Object
    {
        public double length { get; set; } = 3.0;
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        private double _playStart = -1;
        private bool _startedSent;

        public event EventHandler started;
        public event EventHandler loopPointReached;
        public event EventHandler prepareCompleted;
        public event ErrorEventHandler errorReceived;

        public string url { get; set; }
        public VideoClip clip { get; set; }
        public VideoSource source { get; set; }
        public VideoRenderMode renderMode { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; }
        public RenderTexture targetTexture { get; set; }
        public bool isLooping { get; set; }
        public bool playOnAwake { get; set; }
        public bool waitForFirstFrame { get; set; }
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Setting time does nothing in this stub, unlike Unity, where it seeks; the value read
        /// also ignores playbackSpeed.
        /// </summary>
        public double time { get { return _playStart < 0 ? 0 : EngineLoop.Now - _playStart; } set { } }
        public double length { get { return clip != null ? clip.length : 3.0; } }
        public float playbackSpeed { get; set; } = 1f;

        /// <summary>
        /// Prepare finishes at once and raises prepareCompleted inside the call in this stub,
        /// unlike Unity, where preparing is asynchronous.
        /// </summary>
        public void Prepare()
        {
            isPrepared = true;
            prepareCompleted?.Invoke(this);
        }

        public void Play()
        {
            if (!isPrepared) { Prepare(); }
            isPlaying = true;
            _startedSent = false;
            // Play after Pause restarts the clock at zero in this stub, unlike Unity, which
            // resumes from the paused time.
            _playStart = EngineLoop.Now;
            Debug.Log("VideoPlayer: play " + (url ?? (clip != null ? clip.name : "")));
        }

        public void Pause() { isPlaying = false; }

        public void Stop()
        {
            isPlaying = false;
            isPrepared = false;
            _playStart = -1;
        }

        private void Update()
        {
            if (!isPlaying) { return; }
            if (!_startedSent)
            {
                _startedSent = true;
                started?.Invoke(this);
            }
            if (EngineLoop.Now - _playStart >= length)
            {
                _playStart = EngineLoop.Now;
                if (!isLooping) { isPlaying = false; }
                loopPointReached?.Invoke(this);
            }
        }
    }
}
