using System.Linq;
using System.Text.Json.Nodes;
using GameServerStandIn;
using UnityEngine;
using WelsaRix;
using Xunit;
using static Game.Tests.AppHarness;

namespace Game.Tests
{
    public class DancerCardTests
    {
        [Fact]
        public void OpenCard_ShowsTheStatsAndTheLastDances()
        {
            using (GameServer server = StartServerWithDancer())
            using (AppHarness app = new AppHarness(server, PhoneWithDancer()))
            {
                app.OpenDancerCard();
                // Only the avatar is waited for; the other values are asserted at once.
                app.RunUntil(() => ShownAt(CardPopup + "Profile/Avatar") == "2", 10f, "the player's avatar");
                Assert.Equal("Ada", ShownAt(CardPopup + "Profile/Name"));
                Assert.Equal("FR", ShownAt(CardPopup + "Profile/Flag"));
                // Numbers show thousands separators, so 6000 reads "6,000".
                Assert.Equal("6,000", ShownAt(CardPopup + "AverageScoreDancerCard/_averageScore"));
                Assert.Equal("4", ShownAt(CardPopup + "AverageScoreDancerCard/_totalDances"));
                // Count and label are read separately and joined with a space: "Players" at 3
                // here, "Player" at 0 in the no-dance test.
                Assert.Equal("3 Players", ShownAt(CardPopup + "BiggestGroupDancerCard/_biggestGroup") + " " + ShownAt(CardPopup + "BiggestGroupDancerCard/_playerLabel"));
                Assert.Equal("57", ShownAt(CardPopup + "kCalBurnedDancerCard/_kCalBurned"));
                Assert.Equal("2", ShownAt(CardPopup + "kCalBurnedDancerCard/_danceStreak"));
                Assert.Equal("Lemon Rocket Parade 8,200", ShownAt(CardPopup + "HighScoreDancerCard/_songTitle") + " " + ShownAt(CardPopup + "HighScoreDancerCard/_score"));
                string row = CardPopup + "LatestDancesDancerCard/containerPrefabLatestDance/prefabLatestDance(Clone)/";
                // Reads the row's date, title, ranking and score in that order and joins them with
                // | for one comparison.
                Assert.Equal("Tue 4 March 18:40|Lemon Rocket Parade|1|8,200", string.Join("|", new[] { "date", "songTitle", "ranking", "score" }.Select(f => ShownAt(row + f))));
            }
        }

        [Fact]
        public void NoDanceYet_HidesTheLatestDancesAndTheHighScore()
        {
            // false gives a dancer with no dances recorded.
            using (GameServer server = StartServerWithDancer(false))
            using (AppHarness app = new AppHarness(server, PhoneWithDancer(false)))
            {
                app.OpenDancerCard();
                // GameObject.Find returns null for objects that are absent or inactive, so both
                // parts must be missing or hidden.
                Assert.Null(GameObject.Find(CardPopup + "LatestDancesDancerCard"));
                Assert.Null(GameObject.Find(CardPopup + "HighScoreDancerCard"));
                Assert.Equal("0 Player", ShownAt(CardPopup + "BiggestGroupDancerCard/_biggestGroup") + " " + ShownAt(CardPopup + "BiggestGroupDancerCard/_playerLabel"));
            }
        }

        [Fact]
        public void Edit_NameAvatarAndFlag_ReachTheServer_AndANewStartShowsThem()
        {
            using (GameServer server = StartServerWithDancer())
            {
                // The first app is disposed before the second starts, and the server outlives
                // both.
                using (AppHarness app = new AppHarness(server, PhoneWithDancer()))
                {
                    app.OpenEditCard();
                    // Ranked paths count copies as name, [1], [2], so [2] is the third avatar
                    // cell. The next line finds no [3], so only three cells are offered.
                    app.RunUntil(() => ShownAt(AvatarCells + "AvatarItem(Clone)[2]/_avatarImage") == "3", 10f, "the unlocked avatars");
                Assert.Null(PlayerHost.Phone.FindRanked(AvatarCells + "AvatarItem(Clone)[3]"));
                    app.TypeInto(EditPopup + "_playerEditName", "Bea");
                    app.TapCell(AvatarCells + "AvatarItem(Clone)[2]");
                    app.Tap(EditPopup + "_flagToggle");
                    // The third flag cell shows DE before it is tapped.
                    Assert.Equal("DE", ShownAt(FlagCells + "FlagItem(Clone)[2]/_flagImage"));
                    app.TapCell(FlagCells + "FlagItem(Clone)[2]");
                    app.Tap(EditPopup + "_saveBtn");
                    app.RunUntil(() => !app.Shows(ControllerViewID.EditDancerCardPopup), 5f, "edit popup closed");
                    // Waits until the server's stored card has the new name, then checks its
                    // avatar and country.
                    app.RunUntil(() => server.GetDancerCard(DancerId)["pName"].ToString() == "Bea", 5f, "update kept");
                    JsonObject card = server.GetDancerCard(DancerId);
                    Assert.Equal("3 DE", card["avatar"] + " " + card["country"]);
                }
                // A new start on the same server must show the edited card.
                using (AppHarness again = new AppHarness(server, PhoneWithDancer()))
                {
                    again.OpenDancerCard();
                    again.RunUntil(() => ShownAt(MiniCard + "Avatar") == "3", 10f, "the new avatar");
                    Assert.Equal("Bea DE", ShownAt(MiniCard + "Name") + " " + ShownAt(MiniCard + "Flag"));
                }
            }
        }

        [Fact]
        public void Edit_AnEmptyName_IsNotTaken()
        {
            using (GameServer server = StartServerWithDancer())
            using (AppHarness app = new AppHarness(server, PhoneWithDancer()))
            {
                app.OpenEditCard();
                app.TypeInto(EditPopup + "_playerEditName", "");
                app.Tap(EditPopup + "_saveBtn");
                // Half a simulated second gives any save time to happen.
                app.Run(0.5f);
                Assert.True(app.Shows(ControllerViewID.EditDancerCardPopup));
                // The popup stays open with its validation message, the local name is still Ada,
                // and no empty pName reaches the server.
                Assert.NotNull(GameObject.Find(EditPopup + "_inputValidation"));
                Assert.Equal("Ada", AppCoreDatas.Instance.PlayerName);
                Assert.DoesNotContain(server.GetLog(), l => l.Contains("\"pName\":\"\""));
            }
        }

        [Fact]
        public void BackFromEdit_RestoresWhatWasThereWhenItOpened()
        {
            using (GameServer server = StartServerWithDancer())
            using (AppHarness app = new AppHarness(server, PhoneWithDancer()))
            {
                app.OpenEditCard();
                app.TypeInto(EditPopup + "_playerEditName", "Zoe");
                // The unranked name is the first avatar copy.
                app.TapCell(AvatarCells + "AvatarItem(Clone)");
                app.Tap(EditPopup + "_flagToggle");
                app.TapCell(FlagCells + "FlagItem(Clone)[1]");
                // Before saving, the mini card already shows the picked avatar 1 and flag CA.
                Assert.Equal("1 CA", ShownAt(MiniCard + "Avatar") + " " + ShownAt(MiniCard + "Flag"));

                app.Tap(EditPopup + "_backBtn");
                app.RunUntil(() => !app.Shows(ControllerViewID.EditDancerCardPopup), 5f, "edit popup closed");
                AppCoreDatas datas = AppCoreDatas.Instance;
                // Local data and the mini card are both back to Ada 2 FR, and none of the changed
                // values reached the server.
                Assert.Equal("Ada 2 FR", datas.PlayerName + " " + datas.AvatarID + " " + datas.FlagID);
                Assert.Equal("Ada 2 FR", ShownAt(MiniCard + "Name") + " " + ShownAt(MiniCard + "Avatar") + " " + ShownAt(MiniCard + "Flag"));
                Assert.DoesNotContain(server.GetLog(), l => l.Contains("Zoe") || l.Contains("\"country\":\"CA\""));
            }
        }

        [Fact]
        public void InARoom_TheHostsCardAndBadge_FollowControllerChanged()
        {
            using (GameServer server = StartServerWithDancer())
            using (AppHarness app = new AppHarness(server, PhoneWithDancer(true, server.RoomNumber)))
            {
                app.StartToHome();
                app.RunUntil(() => AppCoreDatas.Instance.IsPaired, 10f, "paired again with the last room");
                app.Tap("Canvas/HomeView/_playButton");
                CanvasGroup hostBadge = null;
                // The badge is kept from the condition so later waits can read its alpha; 1 means
                // this phone's player is host.
                app.RunUntil(() => (hostBadge = GameObject.Find(MiniCard + "HostBadge")?.GetComponent<CanvasGroup>()) != null && hostBadge.alpha == 1f, 10f, "host badge");

                // Another controller named Zed takes the room, so the host card must show Zed and
                // the badge fades to 0.
                server.ChangeController("Zed");
                app.RunUntil(() => ShownAt(HostCard + "Name") == "Zed" && hostBadge.alpha == 0f, 5f, "guest host");
                Assert.Equal("CA", ShownAt(HostCard + "Flag"));
                // The guest's avatar comes from MasterAvatarID, and it must differ from the
                // player's own 2.
                app.RunUntil(() => ShownAt(HostCard + "Avatar") == AppCoreDatas.Instance.MasterAvatarID.ToString(), 10f, "guest's avatar");
                Assert.NotEqual("2", ShownAt(HostCard + "Avatar"));

                // With no name, control returns to this player, and card and badge go back to Ada,
                // 2 and FR.
                server.ChangeController();
                app.RunUntil(() => ShownAt(HostCard + "Name") == "Ada" && ShownAt(HostCard + "Avatar") == "2" && hostBadge.alpha == 1f, 5f, "host again");
                Assert.Equal("FR", ShownAt(HostCard + "Flag"));
            }
        }
    }
}
