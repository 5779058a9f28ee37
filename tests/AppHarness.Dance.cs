// Dance helpers: pick a free song in the cover flow, join the room on the keypad it opens, pick the
// song again until its lobby shows,
// and move the phone (alternating readings) or hold it still.
using System.Linq;
using UnityEngine;
using WelsaRix;

namespace Game.Tests
{
    public sealed partial class AppHarness
    {
        /// <summary>
        /// From a fresh phone (a first-time or a returning player): a free song's cover tapped in the cover flow until the onboarding popup
        /// opens (not paired yet), the room joined on its keypad, then the cover again until the lobby shows.
        /// </summary>
        public void JoinAndOpenLobby(string songId, string category, bool returning = false)
        {
            if (returning) { OpenCoverFlow(); } else { StartToHome(); FinishFirstRun(); }
            TapCoverUntil("LemonRocket", returning ? "warmup" : "firstdance", () => Shows(ControllerViewID.OnBoardingView) || Shows(ControllerViewID.LobbyView) || AppCoreDatas.Instance.IsPaired, "onboarding popup", returning);
            if (!AppCoreDatas.Instance.IsPaired) { JoinOnKeyPad(Server.RoomNumber.ToString()); }
            RunUntil(() => AppCoreDatas.Instance.IsPaired, 10f, "room joined");
            Run(1f);
            TapCoverUntil(songId, category, () => Shows(ControllerViewID.LobbyView), "lobby of " + songId, returning);
        }

        private void TapCoverUntil(string songId, string category, System.Func<bool> shown, string what, bool expands)
        {
            for (int i = 0; i < 6 && !shown(); i++)
            {
                RunUntil(() => shown() || SongItem(songId, category) != null, 5f, "cover of " + songId);
                if (shown()) { break; }
                TapSong(songId, category);
                Run(0.5f);
                // Outside the first-run tutorial a first tap centres and expands the cover; the next one selects it.
                RunUntil(() => shown() || (UIManager.Instance.IsInputsActive && (!expands || SongItem(songId, category)?.Selected == true)), 5f, "inputs back");
            }
            RunUntil(shown, 5f, what);
        }

        /// <summary>A button of the meta popup once the popup has settled (its buttons take touches only then).</summary>
        public void TapPopupButton(string path)
        {
            RunUntil(() => View<MetaPopup>().IsReady && UIManager.Instance.IsInputsActive, 5f, "popup settled");
            TapRanked(path);
            Run(0.1f);
        }

        /// <summary>The phone turned the other way every tenth of a second (moving), or held still.</summary>
        public void Move(bool moving)
        {
            bool shake = System.Environment.TickCount / 100 % 2 == 0;
            Input.acceleration = moving ? new Vector3(shake ? 2f : -2f, shake ? -1f : 1f, 0.5f) : new Vector3(0f, 0f, -1f);
        }

        public string[] Ratings() { return Server.GetLog().Where(l => l.Contains("recv") && l.Contains("playerScoredPhone")).Select(l => l.Split("\"rating\":\"")[1].Split('"')[0]).ToArray(); }
    }
}
