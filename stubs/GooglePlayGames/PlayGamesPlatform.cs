// Plain stand-in for the games services plug-in (third-party GooglePlayGames), not its code: once
// activated it is UnityEngine.Social's platform, whose local user signs in on the device at once
// (no account service is reached) and can sign out; achievements are kept in memory.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        private static PlayGamesPlatform s_instance;
        private readonly PlayGamesLocalUser _localUser = new PlayGamesLocalUser();
        private readonly Dictionary<string, double> _progress = new Dictionary<string, double>();
        private readonly Dictionary<string, int> _steps = new Dictionary<string, int>();

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (s_instance == null) { s_instance = new PlayGamesPlatform(); }
                return s_instance;
            }
        }

        /// <summary>Makes this the platform behind UnityEngine.Social.</summary>
        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            _Log("activated");
            return Instance;
        }

        public ILocalUser localUser { get { return _localUser; } }

        public IReadOnlyDictionary<string, double> AchievementProgress { get { return _progress; } }
        public IReadOnlyDictionary<string, int> AchievementSteps { get { return _steps; } }

        public void SignOut()
        {
            _localUser.SignOut();
            _Log("signed out");
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            bool ok = _localUser.authenticated;
            if (ok) { _progress[achievementID] = Math.Max(progress, _progress.TryGetValue(achievementID, out double p) ? p : 0); }
            _Log("achievement " + achievementID + " at " + progress + (ok ? string.Empty : " refused: not signed in"));
            if (callback != null) { callback(ok); }
        }

        public void IncrementAchievement(string achievementID, int steps, Action<bool> callback)
        {
            bool ok = _localUser.authenticated;
            if (ok) { _steps[achievementID] = (_steps.TryGetValue(achievementID, out int s) ? s : 0) + steps; }
            _Log("achievement " + achievementID + " +" + steps + " step(s)" + (ok ? string.Empty : " refused: not signed in"));
            if (callback != null) { callback(ok); }
        }

        /// <summary>
        /// Only writes a log line, even with DebugLogEnabled off; the plug-in instead opens its
        /// achievements screen here.
        /// </summary>
        public void ShowAchievementsUI() { Debug.Log("PlayGamesPlatform: achievements shown"); }

        private static void _Log(string text)
        {
            if (DebugLogEnabled) { Debug.Log("PlayGamesPlatform: " + text); }
        }
    }

    /// <summary>The device's player: signs in at once.</summary>
    public class PlayGamesLocalUser : ILocalUser
    {
        public string userName { get { return authenticated ? "Local Player" : string.Empty; } }
        public string id { get { return authenticated ? "local-player" : string.Empty; } }
        public bool authenticated { get; private set; }

        public void Authenticate(Action<bool> callback)
        {
            authenticated = true;
            if (callback != null) { callback(true); }
        }

        public void Authenticate(Action<bool, string> callback)
        {
            authenticated = true;
            if (callback != null) { callback(true, null); }
        }

        internal void SignOut() { authenticated = false; }
    }
}
