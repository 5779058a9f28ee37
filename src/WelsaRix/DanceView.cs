/*
 * Runs the in-song dance screen: when shown it registers for song and score events, shows the
 * header and monetization modules, loads the coach picture into both coach images, applies the
 * player color and resets the score display. Each ScoreChanged event copies GameManager.finalScore
 * into totalScore, then refreshes the slider, the score text and the raceline stars, with a
 * delayed star sound when the lit count changes. ScoreCalculated ratings drive the gold move
 * effect and the move counters. SongEnd sends tracking, opens the recap view and records the song
 * toward the distinct-songs counter. Hiding removes the modules again and stops play.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;
using SgLib;
using Utils;

namespace WelsaRix
{
	public class DanceView : ControllerView
	{

		[Header("Coach Images")]
		[SerializeField] private RawImage _coachImage;
		[SerializeField] private RawImage _coachImageBis;

		[Header("Gold Move")]
		[SerializeField] private GameObject _goldMovePrefab;

		[Header("Gameplay")]
		[SerializeField] private GameObject _racelineStarPrefab;
		[SerializeField] private Text _scoreText;
		[SerializeField] private GameObject _starsContainer;
		[Header("Color")]
		[SerializeField] private Image _playerColorImage;
		[SerializeField] private Slider _sliderScore;

		[Header("Flag / Color")]
		[SerializeField] private RectTransform _flagCont;
		[SerializeField] private RectTransform _levelCont;

		private const float GOLDMOVE_EFFECT_TIME = 1f;
        private string _danceViewSongID;
        public string DanceViewSongID => _danceViewSongID;


        /// <summary>
        /// Payload of the last SongEnd event, kept so the public SongEnd method can pass it to
        /// tracking and to the recap view.
        /// </summary>
        private SongEnd _OnSongEndTracking;
        private GameObject _currentRatingObj;

        /// <summary>
        /// Seconds between a star lighting up and its sound.
        /// </summary>
        private float _delayStarsSound = 1f;

        private int totalScore;

        /// <summary>
        /// Star count last shown; UpdateScoreInfos compares it with the count for the new score to
        /// decide whether the stars and the sound need updating.
        /// </summary>
        private int _nrLitStars;
		private System.Collections.Generic.List<RacelineStar> _racelineStars = new System.Collections.Generic.List<RacelineStar>();

        public static bool isGoldMove = false;
        private string _coachPath;
        /// <summary>
        /// Frame rate profile requested each time this screen is shown or refocused.
        /// </summary>
        private FPSManager.FPSValue _FPSValue = FPSManager.FPSValue.MIN_FPS; 

		/// <summary>
		/// The same array serves as the modules to show and to hide, so both modules appear and
		/// disappear together with this screen.
		/// </summary>
		private readonly ControllerViewID[] _modules = new ControllerViewID[]
		{
			ControllerViewID.HeaderView,
			ControllerViewID.MonetizationView
		};

		protected override void _OnInitialize()
		{
			_id = ControllerViewID.DanceView;
			_type = ViewType.Screen;
			
			// Children come in hierarchy order and are stored reversed, so with a maximum of five
			// stars the list holds stars[4], stars[3], down to stars[0]. The container needs at
			// least GetMaxStar() star children.
			RacelineStar[] stars = _starsContainer.GetComponentsInChildren<RacelineStar>();
			for(int i = GameRule.GetMaxStar(); i > 0; i--)
				_racelineStars.Add(stars[i-1]);
		}

		public override ControllerViewID[] GetModulesToShow()
		{ 
			return _modules;
		}
		protected override void _OnPreShow(ControllerView contrViewToHide)
		{
            FPSManager.Instance.SetFPSForCurrentView(_FPSValue);

            AppCoreDatas.Instance.SongStartValue = null;

			_RegisterEvent(EventSignal.RacetrackColorUpdated, _ColorUpdated);
            _RegisterEvent(EventSignal.ScoreCalculated, _OnScoreCalculated);
            _RegisterEvent(EventSignal.ScoreChanged, _OnScoreChanged);
			_RegisterEvent(EventSignal.SongStart, _OnSongStart);
            _RegisterEvent(EventSignal.SongEnd, _OnSongEnd);

            _RegisterEvent(EventSignal.SongAborted, _OnSongAborted);
            UIManager view = UIManager.Instance;
            GameManager game = GameManager.Instance;

            HeaderView heddView = UIManager.Instance.GetController<HeaderView>(ControllerViewID.HeaderView);
            view.ShowView(heddView, contrViewToHide);
            heddView.RoomView(true);
            view.ShowView(ControllerViewID.MonetizationView, contrViewToHide);

            // Reset before _ScreenSetUp below so the slider, text and stars start from zero for
            // the new song.
            totalScore = 0;
            game.lastMapPlayed = game.CurrentSongID;
            _coachPath = SongData.Instance.GetSongCoachImageFileName(game.CurrentSongID, game.coachIndex);
            // The texture arrives in a callback and goes to both coach images; _ReleaseResources
            // frees it through the same _coachPath.
            ResourceManager.Instance.LoadTextureAsync(_coachPath, (Texture2D texture) => {
                _coachImage.texture = texture;
                _coachImageBis.texture = texture;
            });


            string flag = AppCoreDatas.Instance.FlagID;
			// Flag and level badges appear only when a flag ID is set, is not the literal "ZZ",
			// and the player level is above zero.
			bool isFlagDefined = !string.IsNullOrEmpty(flag) && flag!="ZZ" && AppCoreDatas.Instance.PlayerLevel > 0;
			_flagCont.gameObject.SetActive(isFlagDefined);
			_levelCont.gameObject.SetActive(isFlagDefined);

			// Applies the current color right away, since RacetrackColorUpdated only delivers
			// later changes.
			UnityEngine.Color32 color = view.ConvertArrayToColor();
			_ColorUpdated(color);

			// Stays hidden until a rating of 4 calls PlayGoldMoveEffect.
			_goldMovePrefab.SetActive(false);
            _TrackingDNADanceViewStart();

			_ScreenSetUp();
            UIManager.Instance.GetController<CoverFlowView>(ControllerViewID.CoverFlowView).CheckMaintenance = true;

            AudioManagerScript.Instance.Play(SoundIDEnum.ContinueDance, 1f);

            AudioManagerScript.Instance.Play(SoundIDEnum.Vibrate, 1f);
        }

		protected override void _OnReFocus(ControllerView popupHide)
		{
            FPSManager.Instance.SetFPSForCurrentView(_FPSValue);
        }

		public override ControllerViewID[] GetModulesToHide()
		{
			return _modules;
		}

		/// <summary>
		/// Hides the two modules shown in _OnPreShow, turns off the header's room mode and stops
		/// the game session.
		/// </summary>
		protected override void _OnPreHide(ControllerView contrViewToShow)
		{
			UIManager view = UIManager.Instance;
			view.HideView(ControllerViewID.MonetizationView, contrViewToShow);

			HeaderView heddView = UIManager.Instance.GetController<HeaderView>(ControllerViewID.HeaderView);
			view.HideView(heddView, contrViewToShow);


            heddView.RoomView(false);
			GameManager.Instance.StopPlay();
        }

		protected override IEnumerator _OnAnimateOut(UnityEngine.Events.UnityAction onComplete)
		{
            // There is no exit animation, so completion is reported at once.
            onComplete.Invoke();
            yield break;
        }	

		void OnApplicationPause(bool pauseStatus) {
			// Only a pause that happens while this screen is showing plays the vibrate sound.
			if(pauseStatus && IsShowed) {
				AudioManagerScript.Instance.Play(SoundIDEnum.Vibrate, 1f);
			}
		}

        protected override void _ReleaseResources() 
        {
            ResourceManager.Instance.DestroyResource(_coachPath);
        }

        private void _OnSongStart(object obj)
        {
            SongStart value = obj as SongStart;
            // GameManager receives the song start payload first, then the screen is refreshed from
            // the current totalScore.
            GameManager.Instance.GameStart(value);

            _ScreenSetUp();
        }

        private void _TrackingDNADanceViewStart()
        {
            DNAManager.Instance.SendLevelStart();
        }

        protected override bool _OnBack(bool fromKey)
        {
            return false;
        }

        protected override void _OnPlayerKicked(bool roomClosed) 
        {
            // A closed room and a kick map to separate stop reasons; no SongEnd payload exists
            // here, so null is sent.
            DNAManager.LevelStopReason reason = roomClosed ? DNAManager.LevelStopReason.RoomClosed : DNAManager.LevelStopReason.PlayerKicked;
            DNAManager.Instance.SendLevelStop(null, reason);
        }

        private void _OnScoreCalculated(object obj)
        {
            int rating = (obj as SimpleObject<int>).val;

            _HandleAchievementCalculation(rating);
        }

        private void _OnScoreChanged(object arg)
        {
            ScoreChangedData data = arg as ScoreChangedData;
            // The payload is not read; GameManager.finalScore already holds the move just scored.
            totalScore = GameManager.finalScore;

            UpdateScoreInfos();
        }

        private void _OnSongEnd(object obj)
        {
            _OnSongEndTracking = (SongEnd)obj;

            SongEnd();
        }

		/// <summary>
		/// Can also run without a fresh SongEnd event, in which case it reuses the last stored
		/// payload; that payload is null before any song has ended.
		/// </summary>
		public void SongEnd() 
		{ 
			// The onboarding step is sent only while the first-song tutorial is not yet complete.
			if (!UIManager.Instance.IsFTUESongCompleteDone()) {
				DNAManager.Instance.SendFTUEOnBoardingStep(DNAManager.FTUEOnBoardingStepType.FirstMap);
			}

            DNAManager.Instance.SendLevelStop(_OnSongEndTracking, DNAManager.LevelStopReason.MapFinished);

            RecapScoreView recapView = UIManager.Instance.GetController<RecapScoreView>(ControllerViewID.RecapScoreView);
            recapView.songEnd = _OnSongEndTracking;
            UIManager.Instance.ShowView(recapView);
           
            _UnlockDanceMasterAchievement();
		}

		private void _OnSongAborted(object obj)
		{
			DNAManager.Instance.SendLevelStop(null, DNAManager.LevelStopReason.PlayerQuitSong);
			UIManager.Instance.ShowView(ControllerViewID.CoverFlowView);
		}

		/// <summary>
		/// Counts distinct songs for a signed-in player. The current song ID is added to the
		/// tracked list and saved, and danceCount rises, only when the list has fewer than 20
		/// entries and lacks that ID. Replaying a song, or having 20 entries, leaves everything
		/// unchanged.
		/// </summary>
		private void _UnlockDanceMasterAchievement() 
		{
			if (FirstPartyManager.Instance.HasSignIn) {
				DatasManager.TrackingInfo trakingInfo = DNAManager.Instance.trackingInfo;
				if (trakingInfo == null || trakingInfo.playedSongs == null) {
					Debug.LogError("No tracking information available for the played songs achivement");
					return;
				}

				if (trakingInfo.playedSongs.Count < 20) {
					string songListID = GameManager.Instance.CurrentSongID;
					if (!trakingInfo.playedSongs.Contains(songListID)) {
						trakingInfo.playedSongs.Add(songListID);
						DatasManager.Instance.SaveTrackingInfo(trakingInfo);

						GameManager.Instance.danceCount++;
					}
				}
			}
		}
        
        private void _ColorUpdated(object obj)
        {
            // Unboxes the payload; anything other than a boxed Color32 throws
            // InvalidCastException.
            UnityEngine.Color32 colorObj = (UnityEngine.Color32)obj;

            if(_playerColorImage != null)
                _playerColorImage.color = colorObj;

			_sliderScore.fillRect.GetComponent<Image>().color = colorObj;
        }

		/// <summary>
		/// Rating 4 plays the gold move effect and rating 3 counts a perfect move. The counters
		/// rise only for signed-in players, and any other rating does nothing.
		/// </summary>
		private void _HandleAchievementCalculation(int rating)
		{
			// gold move 
			if (rating == 4) {
				PlayGoldMoveEffect();
				string resourceID = FirstPartyManager.Instance.GetGoldDancerResourceID;
				// incremnet the gold move correclty
				if (FirstPartyManager.Instance.HasSignIn) {
					GameManager.Instance.goldMoveCount++;
				}
			}

			if (rating == 3) {
				string resourceID = FirstPartyManager.Instance.GetPerfectDancerResourceID;
				if (FirstPartyManager.Instance.HasSignIn) {
					GameManager.Instance.perfectMoveCount++;
				}
			}
		}

        public void UpdateScoreInfos()
        {
            UpdateProgression();
            UpdateScoreText();

            int new_nrLitStars = GameRule.GetStarByScore(totalScore);
            // Stars are refreshed when the count changes, and also on every call while the count
            // is zero, so the first star keeps its next-reachable state. The sound plays only for
            // a nonzero count.
            if(_nrLitStars != new_nrLitStars || new_nrLitStars == 0) {
                _nrLitStars = new_nrLitStars;
                
                UpdateStars();
                if(_nrLitStars > 0)
                {
                    // The lambda reads _nrLitStars when the delay ends, so the sound matches the
                    // count at that moment; going from one to two stars plays Star02 one second
                    // later. Counts above 5 play no sound.
                    UIManager.Instance.DelayTimeCall(_delayStarsSound, () => {
                        switch (_nrLitStars)
                        {
                            case 1:
                                AudioManagerScript.Instance.Play(SoundIDEnum.Star01, 1f);
                                break;
                            case 2:
                                AudioManagerScript.Instance.Play(SoundIDEnum.Star02, 1f);
                                break;
                            case 3:
                                AudioManagerScript.Instance.Play(SoundIDEnum.Star03, 1f);
                                break;
                            case 4:
                                AudioManagerScript.Instance.Play(SoundIDEnum.Star04, 1f);
                                break;
                            case 5:
                                AudioManagerScript.Instance.Play(SoundIDEnum.Star05, 1f);
                                break;
                        }
                    });

                }
            }

        }

        public void UpdateProgression()
        {
            // Fraction of the maximum score; for example, 2500 out of 10000 puts the slider at
            // 0.25.
            _sliderScore.value = (float)totalScore / (float)GameManager.Instance.GetMaxScore();
        }

        public void UpdateScoreText()
        {
            _scoreText.text = StringProcessor.FormatScore(totalScore);
        }

        private void _ScreenSetUp()
        {
            UpdateScoreInfos();

            // HealthKit
            UnityHealthKit.SetStartDate();
        }

        private void PlayGoldMoveEffect()
        {
            // Deactivating first restarts the effect even when it is already active; it is hidden
            // again after GOLDMOVE_EFFECT_TIME seconds.
            _goldMovePrefab.SetActive(false);
            _goldMovePrefab.SetActive(true);
            UIManager.Instance.DelayTimeCall(GOLDMOVE_EFFECT_TIME, () => {
                _goldMovePrefab.SetActive(false);
            });
            AudioManagerScript.Instance.Play(SoundIDEnum.GoldMoveExplo, 1f);
        }

        public void UpdateStars()
        {
            int nLitStars = GameRule.GetStarByScore(totalScore);
            for (int i = 0; i < GameRule.GetMaxStar(); i++)
            {
                // Star i is lit once the threshold for star i+1 is reached. The star at index
                // nLitStars, which is the first unlit one, is flagged as next reachable, so with
                // two lit stars index 2 gets that flag.
                bool isLit = GameRule.GetScoreByStar(i + 1) <= totalScore;
                _racelineStars[i].UpdateStar(isLit, i == nLitStars);
            }
        }

        public void MaxGoldmove()
        {
            ConnectionManager.Instance.SendNotifyData("allGoldMoves");
        }

	}
}
