// Pairing helpers: open the onboarding popup as a user does (a song's cover tapped again in the
// cover flow while not paired) and type a room number on its keypad.
using System.Linq;
using UnityEngine;
using WelsaRix;

namespace Game.Tests
{
    public sealed partial class AppHarness
    {
        public const string OnBoarding = "Canvas/OnBoardingView/";
        public const string LeaveYes = "Canvas/MetaPopup/_containerButton/genericButton(Clone)[1]";

        /// <summary>A finger on an object found by its path as the screen shows it (name[1] for the second of a name).</summary>
        public void TapRanked(string path)
        {
            RunUntil(() => PlayerHost.Phone.FindRanked(path) != null, 5f, "touchable " + path);
            Phone.Tap(path);
            Run(0.05f);
        }

        /// <summary>
        /// From the start of a fresh phone: the first run, then the cover flow, where a song's cover
        /// tapped again while not paired opens the onboarding popup.
        /// </summary>
        public void OpenOnBoarding()
        {
            StartToHome();
            FinishFirstRun();
            for (int i = 0; i < 6 && !Shows(ControllerViewID.OnBoardingView); i++)
            {
                RunUntil(() => FirstCover() != null && UIManager.Instance.IsInputsActive, 10f, "a song's cover");
                Phone.Tap(PairingPath(FirstCover()));
                Run(0.5f);
            }
            RunUntil(() => Shows(ControllerViewID.OnBoardingView) && UIManager.Instance.IsInputsActive, 5f, "onboarding popup");
        }

        /// <summary>A returning player's song list, then the header's join button.</summary>
        public void OpenOnBoardingFromHeader()
        {
            OpenCoverFlow();
            TapWhenReady("Canvas/HeaderView/_roomView/_onboardButton");
            RunUntil(() => Shows(ControllerViewID.OnBoardingView) && UIManager.Instance.IsInputsActive, 5f, "onboarding popup");
        }

        private static Transform FirstCover()
        {
            return Object.FindObjectsOfType<ChooseSongItem>().Select(c => c.transform.Find("_button")).FirstOrDefault(b => b != null && b.gameObject.activeInHierarchy);
        }

        private static string PairingPath(Transform t) { return t.parent == null ? t.name : PairingPath(t.parent) + "/" + t.name; }

        /// <summary>The room number on the keypad, then the join button.</summary>
        public void JoinOnKeyPad(string digits)
        {
            foreach (char d in digits) { Tap(OnBoarding + "KeyPad/" + d); }
            Tap(OnBoarding + "_joinRoomButton");
        }

        public string JoinFeedback() { return GameObject.Find(OnBoarding + "_joinFeedbackText").GetComponent<UnityEngine.UI.Text>().text; }

        public int Sent(string func) { return Server.GetLog().Count(l => l.Contains("recv") && l.Contains("\"func\":\"" + func + "\"")); }

        /// <summary>Joined and the onboarding popup closed.</summary>
        public void WaitJoined()
        {
            RunUntil(() => AppCoreDatas.Instance.IsPaired, 10f, "room joined");
            RunUntil(() => !Shows(ControllerViewID.OnBoardingView), 10f, "onboarding closed");
        }
    }
}
