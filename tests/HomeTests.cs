/*
 * Drives the whole app through AppHarness and checks what the Home screen shows and how it reacts.
 * Each test builds its harness in a using block, so it is disposed when the test ends. Where two
 * harnesses share one server and one data path, they model two starts of the same phone: what the
 * first start saved, such as the accepted terms or the finished welcome, is read by the second.
 * Waits go through RunUntil with a timeout and a label, and Screen returns a text dump that the
 * assertions search for control paths and texts.
 */
using System.Linq;
using UnityEngine;
using WelsaRix;
using Xunit;

namespace Game.Tests
{
    public class HomeTests
    {
        [Fact]
        public void Start_ReachesHome_WithItsButtons()
        {
            using (AppHarness app = new AppHarness())
            {
                app.StartToHome();
                string screen = app.Screen();
                Assert.Contains("button Canvas/HomeView/_playButton", screen);
                Assert.Contains("button Canvas/HomeView/_infoButton", screen);
                // Checks that nothing was recorded in EngineLoop.Exceptions while the app started
                // and reached Home.
                Assert.Empty(EngineLoop.Exceptions);
            }
        }

        [Fact]
        public void FirstRun_TermsThenWelcome_AndASecondStartSkipsThem()
        {
            // One fresh data path for both harnesses below, so the second start reads what the
            // first one saved.
            string data = AppHarness.NewDataPath();
            using (GameServerStandIn.GameServer server = AppHarness.StartServer())
            {
                using (AppHarness app = new AppHarness(server, data))
                {
                    app.StartToHome();
                    app.RunUntil(() => app.Shows(ControllerViewID.PolicyAndTermsView), 5f, "terms popup");
                    // Before the toggle is tapped, the screen dump lists the accept button as
                    // disabled.
                    Assert.Contains("_iAcceptButton (disabled)", app.Screen());

                    // The toggle is tapped first, so the accept button is enabled by the time it
                    // is tapped.
                    app.Tap("Canvas/TermsAndPolicyPopUp/_acceptToggle");
                    app.Tap("Canvas/TermsAndPolicyPopUp/_iAcceptButton");
                    app.RunUntil(() => app.Shows(ControllerViewID.WelcomeView), 5f, "welcome screen");
                    app.Tap("Canvas/WelcomeView/_nextBtn");
                    app.RunUntil(() => UIManager.Instance.IsFTUEWelcomeDone(), 5f, "welcome done");
                    // Waits for a server log line holding both ftueDatas and Welcome, so the
                    // welcome step is stored on the server as well as on the phone.
                    app.RunUntil(() => server.GetLog().Any(l => l.Contains("ftueDatas") && l.Contains("Welcome")), 5f, "welcome saved on the server");
                }

                using (AppHarness again = new AppHarness(server, data))
                {
                    again.StartToHome();
                    // Runs one more second, so a late terms or welcome popup would have had time
                    // to appear before the negative checks.
                    again.Run(1f);
                    Assert.False(again.Shows(ControllerViewID.PolicyAndTermsView));
                    Assert.False(again.Shows(ControllerViewID.WelcomeView));
                    Assert.True(again.View<HomeView>().IsShowed);
                }
            }
        }

        /// <summary>Once the songs and avatars are in, Home's count climbs to the number of songs, once per connection.</summary>
        [Fact]
        public void SongCount_ClimbsToTheNumberOfSongs_AgainAfterALostLink()
        {
            using (GameServerStandIn.GameServer server = AppHarness.StartServerWithReturningPlayer())
            using (AppHarness app = new AppHarness(server))
            {
                app.StartToHome();
                // _allSongText is the Text whose content climbs to the song count.
                UnityEngine.UI.Text count = app.View<HomeView>().GetComponentInChildren<HomeLoading>()._allSongText;
                // This server setup holds four songs, so the count ends at "4".
                app.RunUntil(() => count.text == "4", 10f, "the song count");
                app.Run(2f);
                // After two more seconds there is exactly one play of the count loop sound, so the
                // climb ran once for this connection.
                Assert.Single(AudioSource.Played, "UI_MapCountLoop");

                // Stopping the server drops the link, and the app answers with MetaPopup.
                server.Stop();
                app.RunUntil(() => app.Shows(ControllerViewID.MetaPopup), 10f, "error popup");
                // The server is back up before the popup button is tapped, so the retry can
                // reconnect.
                server.Start();
                app.TapPopupButton("Canvas/MetaPopup/_containerButton/genericButton(Clone)");
                // A second play of the loop sound with the count back at "4" shows the climb ran
                // once more for the new connection.
                app.RunUntil(() => AudioSource.Played.Count(c => c == "UI_MapCountLoop") == 2 && count.text == "4", 10f, "the count again");
            }
        }

        [Fact]
        public void BackKey_HidesThePopup_AndOnHomeMovesTheAppToTheBackground()
        {
            string data = AppHarness.NewDataPath();
            using (GameServerStandIn.GameServer server = AppHarness.StartServer())
            {
                using (AppHarness first = new AppHarness(server, data))
                {
                    first.StartToHome();
                    // Finishing the first run here lets the second start land on Home without the
                    // terms or welcome screens in the way.
                    first.FinishFirstRun();
                }
                using (AppHarness app = new AppHarness(server, data))
                {
                    app.StartToHome();
                    app.Tap("Canvas/HomeView/_infoButton");
                    // Also waits for inputs to be active, so the back key is sent only once the
                    // popup is ready.
                    app.RunUntil(() => app.Shows(ControllerViewID.WebViewPopup) && UIManager.Instance.IsInputsActive, 5f, "settings popup");

                    // Escape is the back key. With the popup up, it hides the popup and leaves the
                    // app in the foreground.
                    app.Phone.Execute("key Escape", false);
                    app.RunUntil(() => !app.Shows(ControllerViewID.WebViewPopup), 5f, "popup hidden");
                    Assert.True(app.View<HomeView>().IsShowed);
                    Assert.False(Application.InBackground);

                    // Waits for inputs again after the popup closes, before the second back key.
                    app.RunUntil(() => UIManager.Instance.IsInputsActive, 5f, "home ready");
                    app.Phone.Execute("key Escape", false);
                    // On Home with no popup, the back key moves the app to the background. This is
                    // checked at once, with no frames run in between.
                    Assert.True(Application.InBackground);
                }
            }
        }
    }
}
