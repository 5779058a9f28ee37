/*
 * Plays songs from the lobby to the recap: a free song danced still and then moving, the recap's
 * steps and a replay, a coin song with no coins and then in a VIP room, and a quit from the
 * header. Tests reach the lobby with JoinAndOpenLobby and feed readings with Move. They compare
 * the ratings, the dance screen's text and the server log (Sent, GetLog) with what the phone
 * showed. Server commands such as "controller" and "vip on" change the room while the app runs.
 */
using System.Linq;
using UnityEngine.UI;
using WelsaRix;
using Xunit;

namespace Game.Tests
{
    public class DanceTests
    {
        /// <summary>
        /// The trailing slash lets child names be appended directly.
        /// </summary>
        private const string Recap = "Canvas/RecapScoreView/";

        /// <summary>Lobby, launch, a dance still then moving (the ratings follow the readings), the recap, then continue.</summary>
        [Fact]
        public void FreeSong_Launched_DancedStillThenMoving_RatingsDiffer_RecapThenContinue()
        {
            using (AppHarness app = new AppHarness())
            {
                app.JoinAndOpenLobby("LemonRocket", "firstdance");
                app.Tap("Canvas/LobbyView/_startButton");
                app.RunUntil(() => app.Shows(ControllerViewID.DanceView), 10f, "dance view");
                // Move runs inside the condition, so each loop of RunUntil feeds one more reading
                // until two ratings exist; false is the still phase.
                app.RunUntil(() => { app.Move(false); return app.Ratings().Length >= 2; }, 10f, "still moves scored");
                app.RunUntil(() => { app.Move(true); return app.Ratings().Length >= 6; }, 10f, "moving moves scored");
                string[] ratings = app.Ratings();
                // The first two ratings come from the still phase. Skip(3) leaves the third
                // unchecked, so only ratings from index 3 on must avoid "bad".
                Assert.All(ratings.Take(2), r => Assert.Equal("bad", r));
                Assert.DoesNotContain("bad", ratings.Skip(3));
                // A score other than "0" shows the moving phase earned points.
                Assert.NotEqual("0", app.View<DanceView>().transform.Find("_scoreText").GetComponent<Text>().text);

                app.RunUntil(() => app.Shows(ControllerViewID.RecapScoreView), 20f, "recap");
                // Exactly one end-of-song score is sent.
                Assert.Equal(1, app.Sent("playerEndScore"));
                Assert.NotEmpty(DatasManager.Instance.playerSaveJson.lastDancesPlayed);
                // Continue after the first dance: the dancer card to edit first.
                app.RunUntil(() => UnityEngine.GameObject.Find(Recap + "_buttonsContainer/_continueBtn") != null, 15f, "the recap's end");
                app.Tap(Recap + "_buttonsContainer/_continueBtn");
                app.RunUntil(() => app.Shows(ControllerViewID.EditDancerCardPopup), 10f, "dancer card after the first dance");
                app.Tap("Canvas/EditDancerCardPopupView/_saveBtn");
                app.RunUntil(() => app.Shows(ControllerViewID.CoverFlowView) && !app.Shows(ControllerViewID.EditDancerCardPopup), 10f, "song choice after the dancer card");
            }
        }

        /// <summary>A moving phone: the last score the dance screen shows is the final score it sends.</summary>
        [Fact]
        public void MovingPhone_TheDanceScreensLastScore_IsTheFinalScore()
        {
            using (AppHarness app = new AppHarness())
            {
                app.JoinAndOpenLobby("LemonRocket", "firstdance");
                app.Tap("Canvas/LobbyView/_startButton");
                app.RunUntil(() => app.Shows(ControllerViewID.DanceView), 10f, "dance view");
                app.RunUntil(() => { app.Move(true); return app.Sent("playerEndScore") == 1; }, 30f, "song end");
                // Takes the last playerEndScore line and the text between "totalScore": and the
                // next comma; a line with "totalScore":8200, gives "8200". FormatScore then
                // formats it the way the screen shows scores.
                string final = app.Server.GetLog().Last(l => l.Contains("\"func\":\"playerEndScore\"")).Split("\"totalScore\":")[1].Split(',')[0];
                Assert.Equal(Utils.StringProcessor.FormatScore(int.Parse(final)), app.View<DanceView>().transform.Find("_scoreText").GetComponent<Text>().text);
            }
        }

        /// <summary>
        /// The recap's steps in turn: the score counts up to the server's, the level bar goes from
        /// the level before the song to the one the server sends, the song's avatar (already owned)
        /// shows, then the replay button comes back.
        /// </summary>
        [Fact]
        public void Recap_CountsUpTheScore_RaisesTheLevel_ShowsTheAvatar_ThenReplay()
        {
            // With xp 990 the recap starts at level 1 and must end above it, and avatar 4 is
            // already among the unlocked ones.
            using (GameServerStandIn.GameServer server = AppHarness.StartServerWithReturningPlayer(xp: 990, unlockedAvatars: new[] { 1, 2, 3, 4 }))
            using (AppHarness app = new AppHarness(server))
            {
                app.JoinAndOpenLobby("LemonRocket", "warmup", true);
                app.Tap("Canvas/LobbyView/_startButton");
                // Readings are fed until the recap appears, for up to 40 seconds.
                app.RunUntil(() => { app.Move(true); return app.Shows(ControllerViewID.RecapScoreView); }, 40f, "recap");
                Text level = app.View<RecapScoreView>().transform.Find("_levelStepScript/levelObjectAnimator/_levelValue").GetComponent<Text>();
                // The level text must first show 1, the level before the song.
                app.RunUntil(() => level.gameObject.activeInHierarchy && level.text == "1", 10f, "the level before the song");
                // The replay button appears at the end of the recap's steps, so the final values
                // are checked only after it is found.
                app.RunUntil(() => UnityEngine.GameObject.Find(Recap + "_buttonsContainer/_replayBtn") != null, 10f, "replay at the end");

                Assert.True(AppCoreDatas.Instance.PlayerLevel > 1);
                Assert.Equal(AppCoreDatas.Instance.PlayerLevel.ToString(), level.text);
                string score = UnityEngine.GameObject.Find(Recap + "_scoreStepScript/_playerScore").GetComponent<Text>().text;
                Assert.NotEqual("0", score);
                // The counted-up score must equal the server's score, formatted the same way.
                Assert.Equal(Utils.StringProcessor.FormatScore(GameManager.Instance.ScoreFromServer), score);
                // AudioSource.Played records clip names; an increment clip shows the count-up
                // played sound.
                Assert.Contains(UnityEngine.AudioSource.Played, c => c.StartsWith("RecapScoreIncrement"));
                Assert.True(UnityEngine.GameObject.Find(Recap + "_scoreStepScript/Star1").activeSelf);
                // The ?. keeps the condition false until the Avatar object exists, then waits for
                // its texture.
                app.RunUntil(() => UnityEngine.GameObject.Find(Recap + "_rewardStepScript/avatarObjectAnimator/Avatar")?.GetComponent<RawImage>().texture != null, 10f, "the song's avatar");

                // Replayed, the song's calories count its own moves only: at most 7.2 kcal a
                // minute over its moves, from 2000 ms to 12500 ms (LemonRocket_moves0.json).
                app.Tap(Recap + "_buttonsContainer/_replayBtn");
                // TapWhenReady waits until the lobby takes touches again after the replay.
                app.TapWhenReady("Canvas/LobbyView/_startButton");
                app.RunUntil(() => app.Shows(ControllerViewID.DanceView), 10f, "the song again");
                app.RunUntil(() => { app.Move(true); return app.Shows(ControllerViewID.RecapScoreView); }, 40f, "second recap");
                // The last playerEndScore the server received, which is the second dance's.
                string endScore = server.GetLog().Last(l => l.Contains("recv") && l.Contains("\"func\":\"playerEndScore\""));
                // The value ends at a comma or at the closing brace when kcalBurned is the last
                // field.
                int kcal = int.Parse(endScore.Split("\"kcalBurned\":")[1].Split(',', '}')[0]);
                // The bound is 10500 / 60000 × 7.2 = 1.26, and the cast to int makes it 1, so kcal
                // must be 0 or 1.
                Assert.InRange(kcal, 0, (int)((12500 - 2000) / 60000f * 7.2f));
            }
        }

        [Fact]
        public void CoinSong_WithTooFewCoins_ShowsNotEnoughCoins_AndDoesNotLaunch()
        {
            // StartCoins 0 leaves the player unable to pay for a coin song.
            using (GameServerStandIn.GameServer server = AppHarness.StartServer(new GameServerStandIn.GameServerOptions { StartCoins = 0 }))
            using (AppHarness app = new AppHarness(server))
            {
                app.JoinAndOpenLobby("TeacupThunder", "nightshift");
                // Screen() lists texts as text "…" and buttons as button and path, so title and
                // price are matched as text lines.
                Assert.Contains("text \"Teacup Thunder\"", app.Screen());
                Assert.Contains("text \"10\"", app.Screen());
                app.Tap("Canvas/LobbyView/_startButton");
                app.RunUntil(() => app.Shows(ControllerViewID.CoinRegenPopup), 10f, "not enough coins");
                // With payment refused, no launch request is sent.
                Assert.Equal(0, app.Sent("songLaunch"));
                // A second controller takes the room: the lobby names who picks the song instead of the master's controls.
                server.RunCommand("controller Bob");
                app.RunUntil(() => app.Screen().Contains("text \"Bob is the room master and picks the song.\""), 5f, "master's name");
                // The start button is gone from the screen's button list.
                Assert.DoesNotContain("button Canvas/LobbyView/_startButton", app.Screen());
                // Master again: the controls come back and the other master's sentence goes.
                server.RunCommand("controller");
                app.RunUntil(() => app.Screen().Contains("button Canvas/LobbyView/_startButton"), 5f, "master's controls");
                Assert.DoesNotContain("Bob is the room master", app.Screen());
            }
        }

        /// <summary>In a VIP room a coin song starts without payment, and the lobby shows no price.</summary>
        [Fact]
        public void CoinSong_InAVipRoom_StartsWithoutPayment()
        {
            using (GameServerStandIn.GameServer server = AppHarness.StartServer(new GameServerStandIn.GameServerOptions { StartCoins = 0 }))
            using (AppHarness app = new AppHarness(server))
            {
                // RunCommand returns the server's reply, checked word for word.
                Assert.Equal("room VIP on", server.RunCommand("vip on"));
                app.JoinAndOpenLobby("TeacupThunder", "nightshift");
                Assert.True(AppCoreDatas.Instance.IsRoomVIP);
                // The price text is absent in a VIP room.
                Assert.DoesNotContain("text \"10\"", app.Screen());
                app.Tap("Canvas/LobbyView/_startButton");
                app.RunUntil(() => app.Shows(ControllerViewID.DanceView), 10f, "dance view");
                Assert.Equal(1, app.Sent("songLaunch"));
                // The song starts without a purchase request.
                Assert.Equal(0, app.Sent("virtualPayPerPlayPurchase"));
            }
        }

        [Fact]
        public void QuitSongFromTheHeader_SendsStopSong_AndGoesBackToTheCoverFlow()
        {
            // The quit is offered once the first song has been completed (a returning player).
            using (GameServerStandIn.GameServer server = AppHarness.StartServerWithReturningPlayer())
            using (AppHarness app = new AppHarness(server))
            {
                app.JoinAndOpenLobby("LemonRocket", "warmup", true);
                app.Tap("Canvas/LobbyView/_startButton");
                // Also waits for touches, because the next step taps the header.
                app.RunUntil(() => app.Shows(ControllerViewID.DanceView) && UIManager.Instance.IsInputsActive, 10f, "dance view");
                app.Tap("Canvas/HeaderView/_backButtonAnim");
                // Two popups in turn: the MetaPopup's generic button, then the leave confirmation.
                app.TapPopupButton("Canvas/MetaPopup/_containerButton/genericButton(Clone)");
                app.TapPopupButton(AppHarness.LeaveYes);
                // Exactly one stopSong, and the phone is back on the cover flow.
                app.RunUntil(() => app.Sent("stopSong") == 1 && app.Shows(ControllerViewID.CoverFlowView), 10f, "song stopped");
            }
        }
    }
}
