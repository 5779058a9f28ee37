/*
 * Animates the score part of the recap. InitValues hides the rank, leader, hi-score and stars and
 * fires "Show". StartStep freezes the animator and tweens the score from 0 up to the server score,
 * updating the text, the progress bar and the stars on each update. When the tween ends, rank is
 * shown for maps with more than one player, then the hi-score check runs. Without a hi score,
 * onComplete fires directly; with one, it fires later through OnComplete, which HiScoreFXScript
 * calls.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace WelsaRix
{
	/// <summary>
	/// Score step
	/// </summary>
	public class ScoreStep : MonoBehaviour
	{
		#region CONSTANTS
		private const string STAR_EARNIN_TRIGGER	= "Earning";
		#endregion

		#region VARIABLES
		[Header( "RANK" )]
		[SerializeField]
		private GameObject	_playerRankObject;
		[SerializeField]
		private Text		_playerRank;
		
		[Header( "SCORE" )]
		[SerializeField]
		private Text		_playerScore;
		[SerializeField]
		private GameObject	_leaderObject;
		[SerializeField]
		private RectTransform	_hiScoreObject;
		[SerializeField]
		private RectTransform	_scoreContainerRect;
		[SerializeField]
		private RectTransform	_scoreProgressRect;
		
		[Header( "STARS" )]
		[SerializeField]
		private RectTransform	_starContainerObject;
		[SerializeField]
		private Animator[]	_stars;
		/// <summary>
		/// Count of stars lit so far; it is also the index of the next star to light.
		/// </summary>
		int                 _nrLitStars;

		[HideInInspector]
		public	Animator	animator;

		private float		_sliderMaxWidth;
		
		public UnityEngine.Events.UnityAction			onComplete;
		
		int _previousHiScore = -1;
		int _freshScore = -1;
		int _tweenID;
		
		float _scoreTweenMinDuration = 0.5f;
		float _scoreTweenMaxDuration = 2f;
		float _sliderMinRightSpace = 420f;

		#endregion

		#region BASE FUNCTIONS
		private void Awake()
		{
			animator		 = GetComponent<Animator>();
			
			Canvas canvasRoot = UIManager.Instance.CanvasRoot.GetComponentInParent<Canvas>();
			CanvasScaler scaler = canvasRoot.GetComponent<CanvasScaler>();

			// The bar width leaves 420 units on the right; for example, an xMax of 1000 gives a
			// maximum bar width of 580.
			_sliderMaxWidth = _scoreContainerRect.rect.xMax - _sliderMinRightSpace;
		}
		#endregion
        
		#region PUBLIC FUNCTIONS
		public void InitValues( UnityEngine.Events.UnityAction onCompleteCallback = null )
		{
			onComplete = onCompleteCallback;

			_playerRankObject.SetActive( false );
			_playerRank.text			= string.Empty;
			
			_leaderObject.SetActive( false );

			_hiScoreObject.gameObject.SetActive( false );
			_playerScore.text			= "0";

			for ( int i = 0; i < _stars.Length; ++i )
			{
				Animator star = _stars[i];
				star.ResetTrigger( STAR_EARNIN_TRIGGER );
				star.gameObject.SetActive( false );
			}
			_nrLitStars					= 0;
			
			animator.SetTrigger( "Show" );
		}

		public void StartStep()
		{
			// Speed 0 holds the animator while the tween runs; RecapScoreView sets it back to 1
			// when the step ends.
			animator.speed				= 0;
			_previousHiScore = SongData.Instance.GetHighestScoreFromID(GameManager.Instance.CurrentSongID);
			_freshScore = GameManager.Instance.ScoreFromServer;
			_Score( true );
		}

		private void _Score( bool tween = true )
		{
			int score = GameManager.Instance.ScoreFromServer;
			AudioManagerScript.Instance.Play( SoundIDEnum.RecapScoreIncrement, 1f);
			
			// The tween lasts 2 s times the score's share of the maximum: 6000 out of 12000 gives
			// 1 s, and tween false gives 0 s.
			float perc = (float)score/GameManager.Instance.GetMaxScore();

			LTDescr scoreTween = LeanTween.value( base.gameObject, val =>
			{
				int tweenScore				= (int)val;
				_playerScore.text			= StringProcessor.FormatScore( tweenScore );
				// The bar grows in proportion to the tweened value: 6000 out of 12000 on a
				// 580-wide bar gives a width of 290.
				_scoreProgressRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _sliderMaxWidth*val/GameManager.Instance.GetMaxScore());
				
				// Each update lights at most one star whenever the lit count differs from the star
				// count that GameRule gives for the current score.
				if ( _nrLitStars != GameRule.GetStarByScore( tweenScore ) )
				{
					_AddStar();
				}
			}, 0f, (float)score, tween ? _scoreTweenMaxDuration * perc : 0f )
			.setEase( LeanTweenType.linear )
			.setOnComplete(
				delegate()
				{
					AudioManagerScript.Instance.Stop( SoundIDEnum.RecapScoreIncrement );
					_Rank();
				}
			);
			// Kept so that Reset can cancel a running tween.
			_tweenID = scoreTween.uniqueId;
		}

		private void _Rank()
		{
			AppCoreDatas appCoreData = AppCoreDatas.Instance;
			// Rank appears only when the map count of players is not 1, and the leader badge and
			// winner sound appear only for rank 1.
			if ( appCoreData.NbPlayerMap != 1 ) {
				_playerRankObject.SetActive( true );
				_playerRank.text		= appCoreData.PlayerRank.ToString();
				if ( appCoreData.PlayerRank == 1 )
				{
					_leaderObject.SetActive( true );
					AudioManagerScript.Instance.Play( SoundIDEnum.Multiplayer_RankWinner, 1f);
				}
			}

			_HiScore();
		}

		private void _HiScore()
		{
			// A tie counts as a hi score: previous 5000 and fresh 5000 gives true, while a fresh
			// score of 0 never counts.
			bool isHiScore = _freshScore != 0 && _freshScore >= _previousHiScore;
			
			_hiScoreObject.gameObject.SetActive( isHiScore );
			if ( false == isHiScore ) {
				onComplete();
			}
		}

		private void _AddStar()
		{
			// Trying to part star again
			if ( _nrLitStars >= _stars.Length ) {
				return;
			}
			
			Animator star		= _stars[_nrLitStars];
			star.gameObject.SetActive( true );
			star.SetTrigger( STAR_EARNIN_TRIGGER );
			_nrLitStars++;
			_PlayStarSound( _nrLitStars );
			_UnlockStarsAchievement( _nrLitStars );
		}

		/// <summary>
		/// Values 1 to 5 each map to a sound; any other value plays nothing.
		/// </summary>
		private void _PlayStarSound( int starIndex )
		{
			switch ( starIndex )
			{
				case 1:
					AudioManagerScript.Instance.Play( SoundIDEnum.RecapStar1, 1f);
					break;
				case 2:
					AudioManagerScript.Instance.Play( SoundIDEnum.RecapStar2, 1f);
					break;
				case 3:
					AudioManagerScript.Instance.Play( SoundIDEnum.RecapStar3, 1f);
					break;
				case 4:
					AudioManagerScript.Instance.Play( SoundIDEnum.RecapStar4, 1f);
					break;
				case 5:
					AudioManagerScript.Instance.Play( SoundIDEnum.RecapStar5, 1f);
					break;
			}
		}

		//Call by HiScoreFXScript
		public void OnComplete()
		{
			onComplete();
		}

		public void Reset()
		{
			// The tween is cancelled first so its update callback stops writing the score and
			// stars after the reset.
			LeanTween.cancel( _tweenID );
			UIManager.Instance.WaitUntil( () => animator != null,
										  ()=>
										  {
											  animator.SetTrigger( "Reset" );
											  animator.speed		= 1;
										  }
										);
			_leaderObject.SetActive( false );
			_hiScoreObject.gameObject.SetActive( false );
			_playerRankObject.SetActive( false );
		}

		private void _ShiftText() {
			float scoreWidth = _playerScore.GetComponent<RectTransform>().rect.width;	
			float starCounterWidth = _starContainerObject.GetComponent<RectTransform>().rect.width;
			float currentPosition = _scoreProgressRect.rect.width + starCounterWidth + scoreWidth;
			
			// When the bar, star counter and score together fit within the hi-score width, the
			// hi-score is pivoted and aligned left; otherwise it is pivoted and aligned right. In
			// both cases x stays at 0.
			if (currentPosition <= _hiScoreObject.rect.width) {
				_hiScoreObject.anchoredPosition = new Vector2(0, _hiScoreObject.anchoredPosition.y);
				_hiScoreObject.pivot = new Vector2(0, _hiScoreObject.pivot.y);
				_hiScoreObject.GetComponent<Text>().alignment = TextAnchor.UpperLeft;
			}
			else {
				_hiScoreObject.anchoredPosition = new Vector2(0, _hiScoreObject.anchoredPosition.y);
				_hiScoreObject.pivot = new Vector2(1, _hiScoreObject.pivot.y);
				_hiScoreObject.GetComponent<Text>().alignment = TextAnchor.UpperRight;
			}
		}

		/// <summary>
		/// Called with the running lit count, so these fire as the third and fifth stars light.
		/// </summary>
		private void _UnlockStarsAchievement(int starNumber)
		{
			if (starNumber == 3) {
				FirstPartyManager.Instance.UnlockStarDancerAchievement();
			}
			else if (starNumber == 5) {
				FirstPartyManager.Instance.UnlockExpertDancerAchievement();
			}
		}
		#endregion
	}
}
