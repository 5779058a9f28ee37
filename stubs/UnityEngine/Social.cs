// Stand-in for UnityEngine.Social and UnityEngine.SocialPlatforms: a local user that signs in
// on the device (no account service is reached).
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        void Authenticate(Action<bool> callback);
        void Authenticate(Action<bool, string> callback);
        bool authenticated { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ShowAchievementsUI();
    }

    /// <summary>The phone's own user: signs in at once, as a local player.</summary>
    public class LocalUser : ILocalUser
    {
        public string userName { get; set; } = "Local Player";
        public string id { get; set; } = "local-player";
        public bool authenticated { get; private set; }

        public void Authenticate(Action<bool> callback)
        {
            authenticated = true;
            callback?.Invoke(true);
        }

        public void Authenticate(Action<bool, string> callback)
        {
            authenticated = true;
            callback?.Invoke(true, null);
        }
    }

    public class Local : ISocialPlatform
    {
        public ILocalUser localUser { get; } = new LocalUser();

        /// <summary>
        /// Progress is only logged and kept nowhere, unlike Unity's local platform, which records
        /// it for the user; the callback only tells whether the user has signed in.
        /// </summary>
        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Debug.Log("Social: achievement " + achievementID + " at " + progress);
            callback?.Invoke(localUser.authenticated);
        }

        public void ShowAchievementsUI() { Debug.Log("Social: achievements shown"); }
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    public static class Social
    {
        public static ISocialPlatform Active { get; set; } = new Local();
        public static ILocalUser localUser { get { return Active.localUser; } }
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
        public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
    }
}
