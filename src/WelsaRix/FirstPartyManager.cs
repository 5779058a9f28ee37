using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;

	namespace WelsaRix 
	{
	
		public class FirstPartyManager : Manager
		{
			private bool _isSignIn;

			private string _authType;
			private string _stopCause = null;

			private int _playTime;
			private int _isPayingSession;

			//time tracking
			private ScalableTimer _sessionTimer;
		

			//Achievements
			private const string STAR_DANCER_ACHIVEMENT = "STAR_DANCER_ACHIEVEMENT_ID";
			private const string GOLD_DANCER_ACHIVEMENT = "GOLD_DANCER_ACHIEVEMENT_ID";
			private const string EXPERT_DANCER_ACHIVEMENT = "EXPERT_DANCER_ACHIEVEMENT_ID";
			private const string PERFECT_DANCER_ACHIVEMENT = "PERFECT_DANCER_ACHIEVEMENT_ID";
			private const string DANCE_MASTER_ACHIVEMENT = "DANCE_MASTER_ACHIEVEMENT_ID";

			public FirstPartyManager()
			{
				_sessionTimer = new ScalableTimer();
				_sessionTimer.StartTimer();
				PlayGamesPlatform.DebugLogEnabled = true;
				PlayGamesPlatform.Activate();
			}

		public int IsPayingSession
		{
			set {_isPayingSession = value; }
			get {return _isPayingSession; }
		}

		public string AuthType
		{
			get {return _authType; }
			set {_authType = value; }
		}

		public bool HasSignIn
		{
			get { return _isSignIn; }
			set { _isSignIn = value; }
		}

        public string GetGameCenterUserID {
			get {
				return AppCoreDatas.Instance.gameCenterID;
			}
			set {
                AppCoreDatas.Instance.gameCenterID = value;
            }
		}

		#region Implementation Manager
		private static FirstPartyManager s_instance = null;
		public static FirstPartyManager Instance 
		{
			get {
				return s_instance;
			}
		}

		public override void Init()
		{
			if (s_instance != null) return;
			
			s_instance = this; 
		}
		#endregion

        #region Connect
        public void SignIn(UnityAction onComplete)
		{
			AuthType = "GooglePlay";

			Social.localUser.Authenticate(success =>
			{
				if (success || Social.localUser.authenticated)
				{
					_isSignIn = true;

					Debug.Log("FirstPartyManager : Logged in Successfully");

                    GetGameCenterUserID = Social.localUser.id;

                    AppCoreDatas.Instance.firstPartyUserName = Social.localUser.userName;
                    AppCoreDatas.Instance.IsGPGAllowed = true;
                    onComplete();
                }
				else
				{
					Debug.Log("FirstPartyManager: Failed to authenticate");

                    AppCoreDatas.Instance.IsGPGAllowed = false;
					AuthType = "Guest";
                    onComplete();
                }
			});
		}

        public void OnGPGToggle(bool isOn, UnityAction onComplete)
        {
			if (isOn) {
				SignIn(()=>{
					MasterNetManager.Instance.ManageReboot(MasterNetManager.States.ConnectedGameServer, false);
					DNAManager.Instance.SendPlayerLogin();
					onComplete();
				});
			} else {
				PlayGamesPlatform.Instance.SignOut();
				_isSignIn = false;
				DNAManager.Instance.SendPlayerLogin();
				onComplete();
			}           
        }

		private void _ConnexionCallBack(bool success)
		{
		}
		#endregion

		#region Achievements

        public string GetStarDancerResourceID
        {
            get
            {
                return STAR_DANCER_ACHIVEMENT;
            }
        }
        public string GetGoldDancerResourceID
        {
            get
            {
                return GOLD_DANCER_ACHIVEMENT;
            }
        }
        public string GetExpertDancerResourceID
        {
            get
            {
                return EXPERT_DANCER_ACHIVEMENT;
            }
        }
        public string GetPerfectDancerResourceID
        {
            get
            {
                return PERFECT_DANCER_ACHIVEMENT;
            }
        }
        public string GetDanceMasterResourceID
        {
            get
            {
                return DANCE_MASTER_ACHIVEMENT;
            }
        }

		public string GetGoogleUserID
		{
			get{
				return AppCoreDatas.Instance.googleID;
			}
			set{
				AppCoreDatas.Instance.googleID = value;
			}
		}

        public void ShowAchievement()
        {
            if (Social.localUser.authenticated)
            {
                Social.ShowAchievementsUI();
            }
            else
            {
                Debug.Log("FirstPartyManager: Unable to connect to google play services");
            }
        }

        public bool IsUserAuthenticated()
        {
#if UNITY_ANDROID
            return Social.localUser.authenticated;
#elif UNITY_IOS
            return Social.localUser.authenticated;
#else
            return false;
#endif
        }

        public void UnLockAchievement(string resourceId)
        {
            if( _isSignIn)
            {
                Social.ReportProgress(resourceId, 100, (bool success) =>
                {
                    if (success)
                    {
                        Debug.Log("FirstPartyManager: You have successfully Unlock the achievment");
                    }
                    else
                    {
                        Debug.Log("FirstPartyManager: You have failed to Unlock the achievment");
                    }
                });
            }
        }

        public void IncrementalAchievement(string resourceId, int stepNo)
        {
            if (_isSignIn)
            {
				PlayGamesPlatform.Instance.IncrementAchievement(resourceId, stepNo, (bool success) =>
                {
                    if (success)
                    {
                        Debug.Log("FirstPartyManager: You have successfully Unlock the Incremental achievement");
                    }
                    else
                    {
                        Debug.Log("FirstPartyManager: You have failed to Unlock the Incremental achievement");
                    }
                });
            }
        }

		public void UnlockStarDancerAchievement()
		{
			UnLockAchievement(STAR_DANCER_ACHIVEMENT);
		}

		public void UnlockExpertDancerAchievement()
		{
			UnLockAchievement(EXPERT_DANCER_ACHIVEMENT);
		}

		public void UnlockGoldDancerAchievement(int numberOfMoves)
		{
			IncrementalAchievement(GOLD_DANCER_ACHIVEMENT, numberOfMoves);
		}

		public void UnlockPerfectDancerAchievement(int numberOfMoves)
		{
			IncrementalAchievement(PERFECT_DANCER_ACHIVEMENT, numberOfMoves);
		}

		public void UnlockDanceMasterAchievement(int songPlayedCount)
		{
			IncrementalAchievement(DANCE_MASTER_ACHIVEMENT, songPlayedCount);
		}
		#endregion
	}
}
