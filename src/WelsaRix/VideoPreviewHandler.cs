/*
 * Plays a streamed preview video into an inline raw image and, on request, into a shared
 * full-screen container found by tag in the scene. Awake takes the full-screen pieces from that
 * container. OnEnable subscribes to the player's started and loop-point events and to the
 * VideoPreviewPlay event, whose payload URL starts playback. LaunchVideo picks inline or
 * full-screen mode and shows a cover while the player is not prepared, and Play fades that cover
 * out once playback starts. Reaching the end deactivates the object and stops. All fades go
 * through one LeanTween helper that also switches the faded object on or off.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Localization;

namespace WelsaRix
{
    public class VideoPreviewHandler : MonoBehaviour
    {

        //Video player ref
        VideoPlayer _videoPlayer;

        //Video textures
        [Header("Video handling")]
        [SerializeField]
        RenderTexture _renderTexture; //Render texture, set up in the inspector, can be jd3_p1to9/p10/ep2

        //Textures overwritten by the corresponding render texture set up in inspector
        [Header("Textures raw images")]
        [SerializeField]
        RawImage _textureVideo; //Title part1 render texture from inspector (or part 2 ep2)
        /// <summary>
        /// Not serialized: Awake takes it from the first child of the tagged full-screen object,
        /// and it is shown or hidden as full-screen mode changes.
        /// </summary>
        GameObject _containerFullScreen;
        RawImage _textureFullScreenVideo;

        //Loading
        [Header("Loading")]
        [SerializeField]
        GameObject _loadingFeedback; //Loading feedback to enable/disable when loading the video
        

        /// <summary>
        /// Lives on the full-screen container; the listener added in Awake flips between
        /// full-screen and inline display.
        /// </summary>
        Button _fullscreenBtnOnTexture;

        CanvasGroup _videoFullScreenLoad;

        RectTransform _fullScreenRotate;

        CanvasGroup _alphaVideo;
        CanvasGroup _alphaVideoFullScreen;

        /// <summary>
        /// Set by LaunchVideo and flipped by the on-texture button; _HandleRotFullScreen reads it
        /// every frame.
        /// </summary>
        bool _fullScreen;

        //States
        bool _isPlaying;
        public bool IsPlaying
        {
            get { return _isPlaying; }
        }

        public bool IsFullScreen
        {
            get { return _fullScreen; }
        }

        /// <summary>
        /// Last orientation seen while in full screen. It starts at the enum default (Unknown), so
        /// the first full-screen frame with a landscape reading applies a rotation.
        /// </summary>
        DeviceOrientation _deviceRotation;

        bool _isLoaded;

        /// <summary>
        /// Shown on the full-screen loading overlay while the player prepares. It is assigned
        /// through TextureStoredCover and stays null if never set.
        /// </summary>
        Texture _textureStoredCover;

        public Texture TextureStoredCover
        {
            get
            {
                return _textureStoredCover;
            }

            set
            {
                _textureStoredCover = value;
            }
        }

        [Header("Tween fade")]
        [SerializeField]
        float _tweenDuration = 0.2f;

        [SerializeField]
        LeanTweenType _tweenType;

        /// <summary>
        /// If no object carries the tag, FindGameObjectWithTag yields null and the following
        /// GetChild call throws, so the tagged container must exist before this runs.
        /// </summary>
        void Awake()
        {
            //FullScreen prep
            GameObject videoContainer = GameObject.FindGameObjectWithTag(FULL_SCREEN_VIDEO_TAG);
            _containerFullScreen = videoContainer.transform.GetChild(0).gameObject;
            ContainerFullScreenVideo containerFullScreen = videoContainer.GetComponent<ContainerFullScreenVideo>();

            _textureFullScreenVideo = containerFullScreen.textureFullScreenVideo;
            _fullscreenBtnOnTexture = containerFullScreen.fullscreenBtnOnTexture;
            _videoFullScreenLoad = containerFullScreen.loadCoverAlpha;
            _fullScreenRotate = containerFullScreen.fullScreenRotate;

            _alphaVideo = _textureVideo.GetComponent<CanvasGroup>();
            _alphaVideoFullScreen = _textureFullScreenVideo.GetComponent<CanvasGroup>();
            // The sound is picked from the new mode: SwipeClick when entering full screen,
            // LeaveSwipe when leaving.
            _fullscreenBtnOnTexture.onClick.AddListener(() =>
            {
                _fullScreen = !_fullScreen;
                _FullScreenDisplay();

                AudioManagerScript.Instance.Play(_fullScreen ? SoundIDEnum.SwipeClick : SoundIDEnum.LeaveSwipe, 1);
            });

            _videoPlayer = GetComponent<VideoPlayer>();
        }

        void Start()
        {
            // Frees the render texture's contents, clearing any frame it still holds before the
            // first playback.
            _videoPlayer.targetTexture.Release();
        }

        void OnEnable()
        {
            _textureVideo.gameObject.SetActive(true);
            // Both images start fully transparent, so nothing shows until Play or
            // _FullScreenDisplay fades them in.
            _alphaVideo.alpha = 0;
            _alphaVideoFullScreen.alpha = 0;
            _isLoaded = false;
            // These subscriptions are paired with removals in OnDisable, so re-enabling does not
            // add duplicate handlers.
            _videoPlayer.started += Play;
            _videoPlayer.loopPointReached += _OnPlaybackFinished;
            EventManager.Instance.RegisterEvent(this, EventSignal.VideoPreviewPlay, _LoadVideo);
            DNAManager.Instance.SendPreviewStart();

            _loadingFeedback.SetActive(false);
        }

        void OnDisable()
        {
            _videoPlayer.started -= Play;
            _videoPlayer.loopPointReached -= _OnPlaybackFinished;

            // Stop reports the stop with _trackingHasFullScreen, so that flag is cleared only
            // after Stop has used it.
            Stop();
            EventManager.Instance.UnregisterEvent(this);

            _trackingHasFullScreen = false;

            _loadingFeedback.SetActive(false);
        }

        void Update()
        {
            _isPlaying = _videoPlayer.isPlaying;

            _HandleRotFullScreen();
        }

        /// <summary>
        /// Records whether this session went full screen for stop tracking. For example,
        /// LaunchVideo(true) before the player is prepared turns on the loading feedback, fades the
        /// cover overlay to 1 and the inline image to 0, activates the container, hides the inline
        /// image and fades the full-screen texture in.
        /// </summary>
        public void LaunchVideo(bool fullscreen)
        {
            _fullScreen = fullscreen;

            _trackingHasFullScreen = _fullScreen;
            _loadingFeedback.SetActive(!_videoPlayer.isPrepared);
            if (!_videoPlayer.isPrepared)
            {
                _FadeInOutAlpha(_videoFullScreenLoad, 1);
                _FadeInOutAlpha(_alphaVideo, 0);
            }

            // Assigned on every launch, so a changed cover takes effect on the next launch.
            _videoFullScreenLoad.GetComponent<RawImage>().texture = _textureStoredCover;

            _containerFullScreen.SetActive(fullscreen);
            _textureVideo.gameObject.SetActive(!fullscreen);
            _FullScreenDisplay();
        }
        bool _trackingHasFullScreen;
        const string FULL_SCREEN_VIDEO_TAG = "FullScreenVideoTag";

        /// <summary>
        /// When leaving full screen, the inline image fades back only if the player is already
        /// prepared; otherwise Play fades it in once playback starts.
        /// </summary>
        void _FullScreenDisplay()
        {
            _containerFullScreen.SetActive(_fullScreen);
            if (_fullScreen)
            {
                _FadeInOutAlpha(_alphaVideoFullScreen, 1);
            }
            else
            {
                _FadeInOutAlpha(_alphaVideoFullScreen, 0);
                if (_videoPlayer.isPrepared)
                    _FadeInOutAlpha(_alphaVideo, 1);
            }
        }

        /// <summary>
        /// Runs every frame but does nothing outside full screen, so _deviceRotation is not updated
        /// then. LandscapeLeft sets z to -90 and LandscapeRight sets it to 90. Any other
        /// orientation keeps the current rotation.
        /// </summary>
        void _HandleRotFullScreen()
        {
            if (!_fullScreen)
            {
                return;
            }

            DeviceOrientation orientation = Input.deviceOrientation;

            if (orientation != _deviceRotation)
            {
                Quaternion rotation = _fullScreenRotate.transform.rotation;

                if (orientation == DeviceOrientation.LandscapeLeft)
                    rotation = Quaternion.Euler(rotation.x, rotation.y, -90);
                if (orientation == DeviceOrientation.LandscapeRight)
                    rotation = Quaternion.Euler(rotation.x, rotation.y, 90);

                _fullScreenRotate.transform.rotation = rotation;
            }

            _deviceRotation = orientation;
        }

        /// <summary>
        /// The payload must be a PreviewVideo; any other type makes the cast throw.
        /// </summary>
        void _LoadVideo(object obj)
        {
            string videoUrl = ((PreviewVideo)obj).url;
            _FillURLVideoPlay(videoUrl);
        }

        /// <summary>
        /// A null or empty URL is ignored and nothing plays.
        /// </summary>
        void _FillURLVideoPlay(string videoURL)
        {
            if (!string.IsNullOrEmpty(videoURL))
            {
                _videoPlayer.url = videoURL;
                _videoPlayer.Play();
                _FullScreenDisplay();
            }
        }

        /// <summary>
        /// Handler for the player's started event. It acts only if the player is prepared, and then
        /// removes the loading feedback and cover and reveals the inline image.
        /// </summary>
        public void Play(VideoPlayer r)
        {
            if (_videoPlayer == null) return;

            if (_videoPlayer.isPrepared)
            {
                _isPlaying = true;
                _isLoaded = true;

				_loadingFeedback.SetActive (false);
                _FadeInOutAlpha(_videoFullScreenLoad, 0);
                _FadeInOutAlpha(_alphaVideo, 1);
            }
        }

        /// <summary>
        /// Sets the stop type to end-of-video before deactivating. SetActive(false) runs OnDisable
        /// at once, which unsubscribes and calls Stop.
        /// </summary>
        void _OnPlaybackFinished(VideoPlayer videoPlayerFinishhed)
        {
            _isLoaded = false;

            if (_fullScreen)
            {
                _containerFullScreen.SetActive(false);
                _textureFullScreenVideo.GetComponent<CanvasGroup>().alpha = 0;
            }
            DNAManager.Instance.previewVideoStop = DNAManager.PreviewVideoStopType.EndOfVideo;
            gameObject.SetActive(false);
            Stop();
        }

        /// <summary>
        /// Does nothing if no VideoPlayer was found. Otherwise it stops playback, clears the render
        /// texture, hides the inline image and reports whether the session used full screen.
        /// </summary>
        public void Stop()
        {
            if (_videoPlayer == null) return;

            _isPlaying = false;
            _isLoaded = false;
            _videoPlayer.Stop();
            _videoPlayer.targetTexture.Release();
            _textureVideo.gameObject.SetActive(false);
            DNAManager.Instance.SendPreviewStop(_trackingHasFullScreen);
        }

        /// <summary>
        /// A target of 1 activates the object before tweening so the fade is visible. A target of 0
        /// deactivates it only when the tween completes. Each tween starts from the current alpha,
        /// so a new fade continues from wherever an earlier one left off.
        /// </summary>
        void _FadeInOutAlpha(CanvasGroup canvasFade, int targetAlpha)
        {
            if (targetAlpha == 1)
            {
                canvasFade.gameObject.SetActive(true);
            }
            LeanTween.value(gameObject, (float val) =>
            {
                canvasFade.alpha = val;
            }, canvasFade.alpha, targetAlpha, _tweenDuration).
                setEase(_tweenType).
                setOnComplete(() =>
                {
                    if(targetAlpha == 0)
                        canvasFade.gameObject.SetActive(false);
                });
        }
    }
}
