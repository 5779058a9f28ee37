/*
 * Tests for the platform services: analytics, deep links, server popups, notifications, settings,
 * sign-in, maintenance, terms, web view, rate-us, cast and the tablet screen. Each test builds an
 * AppHarness, drives it with taps and frame runs, and checks the app's singletons or the text of
 * Phone.Screen(). Fresh clears the plug-in singletons and the pushed analytics events. Returning
 * runs one start through the first run, then starts again on that data folder, so it lands on Home
 * as a returning player. StartToHome has to come before any tap, because it waits for the hello
 * and for Home.
 */
using System.Collections.Generic;
using System.Linq;
using GameServerStandIn;
using UbiServices;
using UnityEngine;
using WelsaRix;
using Xunit;
using V = WelsaRix.ControllerViewID;

namespace Game.Tests
{
    /// <summary>
    /// Every test wraps its harness in using, so Dispose resets the engine loop and deletes the
    /// data folder. A server the test started itself is left running until its own outer using
    /// disposes it, after the app.
    /// </summary>
    public class PlatformTests
    {
        /// <summary>
        /// The close button of the generic web popup. Tests tap it to dismiss the page a PushUrl
        /// opens, and take its presence as the sign that a page finished loading.
        /// </summary>
        private const string WebClose = "Canvas/GenericWebViewPopUp/_closeViewbutton";

        /// <summary>
        /// Fresh cleared EventClient.PushedEvents, so the login event found here was pushed by this
        /// start alone. A non-null SessionId on it shows the analytics session was already open
        /// when the hello's events went out.
        /// </summary>
        [Fact]
        public void Analytics_SessionOpensBeforeTheHello_WhoseEventsGoInIt()
        {
            using (AppHarness app = AppHarness.Fresh())
            {
                app.StartToHome();
                app.RunUntil(() => EventClient.PushedEvents.Any(e => e.Name == "player.login"), 5f, "login event");
                EventInfoBase login = EventClient.PushedEvents.First(e => e.Name == "player.login");
                Assert.NotNull(login.SessionId);
                // Checks only that an installDate string field is present and that its value
                // starts with 2, not the full value.
                Assert.Contains("\"installDate\":\"2", login.JsonText);
            }
        }

        [Fact]
        public void DeepLink_AppLinkShowsItsView_OtherUrlsTheWebViewWithThePlayerId()
        {
            // HandleDeepLink reports each view it showed through the callback Link passes in. The
            // returned list can therefore still fill after Link returns, which is why each check
            // waits before asserting.
            using (AppHarness app = AppHarness.Fresh())
            {
                app.StartToHome();
                List<V> shown = app.Link("welsarix://webviewpopup?tab=1");
                app.WaitShown(V.WebViewPopup);
                Assert.Equal(new[] { V.WebViewPopup }, shown);

                // In a web link, the id=player parameter is replaced by the player's ID in the URL
                // actually loaded, and the other parameters are kept as they are. The assert at
                // 521 checks exactly that.
                shown = app.Link(app.Server.BaseUrl + "help/news?id=player&from=home");
                app.RunUntil(() => app.WebView() != null && app.WebView().IsShown, 5f, "web page");
                Assert.Equal(app.Server.BaseUrl + "help/news?id=" + AppCoreDatas.Instance.PlayerID + "&from=home", app.WebView().LoadedUrl);
                Assert.Equal(new[] { V.GenericWebView }, shown);
            }
        }

        [Fact]
        public void DeepLink_UnknownViewShowsNothing_NoLinkIsDropped()
        {
            // An app-scheme link to a view name the app does not know calls back once with V.None.
            // Text that is not a link calls back nothing. The one second of frames gives any late
            // callback time to arrive before the lists are checked.
            using (AppHarness app = AppHarness.Fresh())
            {
                app.StartToHome();
                List<V> unknown = app.Link("welsarix://NoSuchView");
                List<V> noLink = app.Link("no link");
                app.Run(1f);
                Assert.Equal(new[] { V.None }, unknown);
                Assert.Empty(noLink);
            }
        }

        [Fact]
        public void ServerPopup_ShowsTheMessageAndImage_ItsButtonRunsTheLink()
        {
            // The server queues a message whose button link is an app-scheme link. The PushUrl
            // with displayNextPopup=true opens a web page at start, and the message popup comes up
            // once that page is closed.
            using (GameServer server = AppHarness.StartServer())
            {
                server.AddMessage("New songs are here!", "welsarix://WebViewPopup");
                using (AppHarness app = AppHarness.Returning(server, o => o.PushUrl = server.BaseUrl + "help/news?displayNextPopup=true"))
                {
                    app.Tap(WebClose);
                    app.WaitShown(V.DynamicPopup);
                    // Screen() lists texts as text "…" and images by their paths, so these checks
                    // find the message and its image in the popup.
                    Assert.Contains("text \"New songs are here!\"", app.Screen());
                    Assert.Contains("image Canvas/DynamicPopUp/_popUpImage", app.Screen());
                    app.Tap("Canvas/DynamicPopUp/_weblinkOpen");
                    app.WaitShown(V.WebViewPopup);
                }
            }
        }

        [Fact]
        public void ServerPopup_ShopLinkOpensTheShop_WhichBackCloses()
        {
            using (GameServer server = AppHarness.StartServer())
            {
                server.AddMessage("Coins on sale!", "welsarix://ShopView");
                using (AppHarness app = AppHarness.Returning(server, o => o.PushUrl = server.BaseUrl + "help/news?displayNextPopup=true"))
                {
                    app.Tap(WebClose);
                    app.WaitShown(V.DynamicPopup);
                    app.Tap("Canvas/DynamicPopUp/_weblinkOpen");
                    // The shop has a longer timeout and also waits for the loading view to go and
                    // for inputs to be active. Only then is the shop really the current page and
                    // able to take the back key.
                    app.RunUntil(() => app.Shows(V.ShopView) && !app.Shows(V.LoadingView) && UIManager.Instance.IsInputsActive, 15f, "shop open");
                    Assert.Equal(V.ShopView, UIManager.Instance.CurrentPage);
                    // Escape plays the part of the phone's back button. The test expects the cover
                    // flow, not Home, to be the current page after the shop closes.
                    app.Phone.Execute("key Escape", false);
                    app.RunUntil(() => !app.Shows(V.ShopView), 5f, "shop closed");
                    Assert.Equal(V.CoverFlowView, UIManager.Instance.CurrentPage);
                }
            }
        }

        [Fact]
        public void DeepLink_IntoASong_OnAPairedPhone_OpensTheListOnItsCategoryWithTheSongSelected()
        {
            // One data path is shared by two harnesses on one server. The first harness joins the
            // server's room from the header's join button and the keypad, then is disposed.
            string data = AppHarness.NewDataPath();
            using (GameServer server = AppHarness.StartServerWithReturningPlayer())
            {
                using (AppHarness first = new AppHarness(server, data))
                {
                    first.OpenOnBoardingFromHeader();
                    first.JoinOnKeyPad(server.RoomNumber.ToString());
                    first.WaitJoined();
                }
                // The phone rejoins its room at start; the list's rest on no song must not undo the link.
                using (AppHarness app = AppHarness.Fresh(server, o => o.PushUrl = "welsarix://CoverFlowView?categoryID=nightshift&songID=TeacupThunder", data))
                {
                    app.StartToHome();
                    // The linked song is opened in its category's expanded view. The extra second
                    // of frames lets a late reset of the list show up before the asserts check
                    // that the view, the pairing and the song's selection all remain.
                    app.WaitShown(V.CoverExpandView);
                    app.Run(1f);
                    Assert.True(AppCoreDatas.Instance.IsPaired);
                    Assert.True(app.Shows(V.CoverExpandView));
                    Assert.True(app.SongItem("TeacupThunder", "nightshift").Selected);
                }
            }
        }

        [Fact]
        public void Notifications_TappedPushRunsItsLink_WalletFullIsScheduled()
        {
            using (GameServer server = AppHarness.StartServer())
            using (AppHarness app = AppHarness.Returning(server, o => o.PushUrl = "welsarix://WebViewPopup"))
            {
                // A PushUrl acts as a tapped push, so its link's web popup shows at start.
                // Notification id 1 must be scheduled with the wallet-full text, at a trigger time
                // later than now on the local clock.
                app.WaitShown(V.WebViewPopup);
                UTNotifications.ScheduledNotification full = UTNotifications.Manager.Instance.Notifications.Single(n => n.id == 1);
                Assert.Equal("Your coin wallet is full. Come back and dance!", full.text);
                Assert.True(full.triggerAt > System.DateTime.Now);
            }
        }

        [Fact]
        public void Settings_ShowIdsAndServerLinks_ALinkOpensTheWebView()
        {
            using (GameServer server = AppHarness.StartServer())
            using (AppHarness app = AppHarness.Returning(server))
            {
                // Returning without CastDevices, so the phone finds no cast device.
                Assert.False(app.Active("Canvas/HomeView/_chromecastButton")); // no cast device found
                // The info button opens the settings popup. It must show the version, the player's
                // ID labelled DCID and the DNA profile ID labelled USID.
                app.Tap("Canvas/HomeView/_infoButton");
                app.WaitShown(V.WebViewPopup);
                string screen = app.Screen(), id = AppCoreDatas.Instance.PlayerID;
                Assert.Contains("text \"v1.0.0\"", screen);
                Assert.Contains("text \"DCID : " + id + "\"", screen);
                Assert.Contains("text \"USID : " + DNAManager.Instance.profileID + "\"", screen);
                app.Tap("Canvas/WebViewPopUp/_webViewButtonParent/Help and FAQ_Button");
                // WebClose appearing marks the FAQ page as loaded. Its URL carries the language
                // and the player's ID as dcid.
                app.RunUntil(() => app.Active(WebClose), 5f, "page loaded");
                Assert.Equal(server.BaseUrl + "help/faq?lang=en&dcid=" + id, app.WebView().LoadedUrl);
            }
        }

        [Fact]
        public void SignIn_TurnedOn_SaysHelloAgainAsTheSignedInPlayer_AndClosesTheSettings()
        {
            // The returning player's record has FirstPartyId "local-player", and the phone starts
            // signed in, so the settings toggle starts on.
            using (GameServer server = AppHarness.StartServerWithReturningPlayer())
            using (AppHarness app = AppHarness.Fresh(server))
            {
                const string Toggle = "Canvas/WebViewPopUp/_webViewButtonParent/_togglePrefabObj(Clone)";
                app.StartToHome();
                app.Tap("Canvas/HomeView/_infoButton");
                app.Tap(Toggle); // signed in at the start: off first
                app.RunUntil(() => !app.Shows(V.LoadingView), 5f, "signed out");
                Assert.False(FirstPartyManager.Instance.HasSignIn);
                // Hellos are counted after the sign-out, and the Disconnected handler is
                // registered only now, so both counts cover the sign-in alone.
                int hellos = server.GetLog().Count(l => l.Contains("recv") && l.Contains("\"func\":\"hello\""));
                int disconnections = 0;
                EventManager.Instance.RegisterEvent(this, EventSignal.Disconnected, o => disconnections++);
                app.Tap(Toggle);
                // Passes only once the server has received one more hello than before that carries
                // the signed-in player's first-party ID.
                app.RunUntil(() => server.GetLog().Count(l => l.Contains("recv") && l.Contains("\"func\":\"hello\",") && l.Contains("\"firstPartyId\":\"local-player\"")) > hellos, 5f, "hello again");
                app.RunUntil(() => !app.Shows(V.WebViewPopup) && !app.Shows(V.LoadingView), 5f, "settings closed");
                app.Run(1f);
                // After a second of frames there must be no MetaPopup, the sign-in must be
                // allowed, and no disconnection event may have fired.
                Assert.False(app.Shows(V.MetaPopup));
                Assert.True(AppCoreDatas.Instance.IsGPGAllowed);
                Assert.Equal(0, disconnections); // a sign-in is no lost link
            }
        }

        [Fact]
        public void Maintenance_InProgress_ShowsHomeWithItsPopup()
        {
            using (GameServer server = AppHarness.StartServerWithReturningPlayer())
            using (AppHarness app = AppHarness.Fresh(server))
            {
                app.StartToHome();
                // Maintenance is set on the server after Home is shown. The play tap then makes
                // the cover flow ask the server, because CheckMaintenance is on.
                server.SetMaintenance(-5, 30, -10);
                app.View<CoverFlowView>().CheckMaintenance = true; // as the end of a dance sets it
                app.Tap("Canvas/HomeView/_playButton");
                app.RunUntil(() => app.Screen().Contains("The game is under maintenance."), 10f, "maintenance popup");
                // With maintenance in progress the app stays on Home and shows the maintenance
                // popup text there.
                Assert.True(app.Shows(V.HomeView));
            }
        }

        [Fact]
        public void Maintenance_ToCome_IsAnnouncedOnTheSongListAtItsNoticeTime_NoneGivesNothing()
        {
            using (GameServer server = AppHarness.StartServerWithReturningPlayer())
            using (AppHarness app = AppHarness.Fresh(server))
            {
                app.StartToHome();
                server.SetMaintenance(20, 50, 0.05);
                app.View<CoverFlowView>().CheckMaintenance = true; // as the end of a dance sets it
                app.Tap("Canvas/HomeView/_playButton");
                // ComputeMaintenanceNotifDelay returning true means a notice time still lies
                // ahead. Until that time no MetaPopup shows; then the notice text appears while
                // the song list stays on screen.
                app.RunUntil(() => app.Shows(V.CoverFlowView) && MasterNetManager.Instance.ComputeMaintenanceNotifDelay(), 5f, "maintenance found with its notice ahead");
                Assert.False(app.Shows(V.MetaPopup));
                app.RunUntil(() => app.Screen().Contains("Maintenance coming up"), 10f, "notice");
                Assert.True(app.Shows(V.CoverFlowView));

                // With the maintenance cleared, ManageMaintenance is asked directly and the test
                // waits for its single answer. The answer must be a null maintenance, after which
                // no notice delay remains.
                server.ClearMaintenance();
                List<(WSManager.Maintenance, bool)> found = new List<(WSManager.Maintenance, bool)>();
                MasterNetManager.Instance.ManageMaintenance((m, inProgress) => found.Add((m, inProgress)));
                app.RunUntil(() => found.Count == 1, 10f, "asked again");
                Assert.Null(found[0].Item1);
                Assert.False(MasterNetManager.Instance.ComputeMaintenanceNotifDelay());
            }
        }

        [Fact]
        public void Terms_PrivacyButtonOpensThePrivacyPolicy_EulaButtonTheEula()
        {
            // This start stops before the first run is finished, so the terms popup is still shown
            // over Home and its buttons can be tapped.
            using (AppHarness app = AppHarness.Fresh())
            {
                app.StartToHome();
                app.Tap("Canvas/TermsAndPolicyPopUp/_privacyPolicyBtn");
                app.RunUntil(() => app.WebView() != null, 5f, "web view");
                Assert.Contains("/privacypolicy/", app.WebView().url);
                // The loading view and the web popup are hidden through UIManager directly, not by
                // a tap. The EULA button is then tried on the same terms popup.
                UIManager.Instance.HideView(V.LoadingView);
                UIManager.Instance.HideView(V.GenericWebView);
                app.RunUntil(() => !app.Shows(V.GenericWebView), 5f, "closed");
                app.Tap("Canvas/TermsAndPolicyPopUp/_eulaBtn");
                app.RunUntil(() => app.WebView() != null && app.WebView().url.Contains("/eula/"), 5f, "eula");
            }
        }

        [Fact]
        public void WebView_PageThatFailsToLoad_HidesTheLoadingViewAndShowsClose()
        {
            using (AppHarness app = AppHarness.Fresh())
            {
                app.StartToHome();
                app.FinishFirstRun();
                // The server has no page at this path. The load must end, the loading view must be
                // hidden, and the close button must be shown so the player can leave.
                app.Link(app.Server.BaseUrl + "no-such-page");
                app.RunUntil(() => app.WebView() != null && !app.WebView().IsLoading, 5f, "load ended");
                app.RunUntil(() => !app.Shows(V.LoadingView), 5f, "loading view hidden");
                Assert.True(app.Active(WebClose));
            }
        }

        [Fact]
        public void RateUs_OnTheCountedSession_YesOpensTheStore_NoTheSupportMail()
        {
            using (GameServer server = AppHarness.StartServer())
            using (AppHarness app = AppHarness.Returning(server))
            {
                // A returning start is a session on which the rate-us popup is due. Yes opens the
                // store link and sets the session count to -1.
                Assert.True(UIManager.Instance.ShouldDisplayRateUsPP());
                app.Tap("Canvas/RateUsPopup/_yesButton");
                app.RunUntil(() => Application.OpenedUrls.Count > 0, 5f, "store");
                Assert.Equal("market://details?id=com.example.partyapp", Application.OpenedUrls[0]);
                Assert.Equal(-1, DatasManager.Instance.playerSaveJson.sessionCountRateUsPP);

                // The popup is shown again by hand so that its No button can be checked too, which
                // opens a support mail link.
                UIManager.Instance.ShowView(V.RateUsPopup);
                app.Tap("Canvas/RateUsPopup/_noButton");
                app.RunUntil(() => Application.OpenedUrls.Count > 1, 5f, "mail");
                Assert.StartsWith("mailto:support_en@mail.example?body=", Application.OpenedUrls[1]);
            }
        }

        [Fact]
        public void Cast_ButtonListsTheDevices_ConnectsToThePickedOne_AndDisconnects()
        {
            // Two cast devices are offered. The first list element is the first device.
            using (GameServer server = AppHarness.StartServer())
            using (AppHarness app = AppHarness.Returning(server, o => o.CastDevices = new[] { "Living room TV", "Bedroom TV" }))
            {
                ChromecastLauncher launcher = ChromecastLauncher.GetInstance();
                app.Tap("Canvas/HomeView/_chromecastButton");
                app.Tap("Canvas/CastListDialogPopUp/contentPanel/listElementPrefab(Clone)/button");
                app.RunUntil(() => launcher.IsAppConnected(), 5f, "connected");
                Assert.Equal("Living room TV", launcher.GetSelectedCastDevice().DeviceName);

                app.Tap("Canvas/HomeView/_chromecastButton");
                // Closing the disconnect dialog with its close button must leave the TV connected.
                app.Tap("Canvas/CastDisconnectDialogPopup/closeButton");
                app.RunUntil(() => !app.Shows(V.CastDisconnectDialogPopup), 5f, "dialog closed");
                Assert.True(launcher.IsAppConnected());

                app.Tap("Canvas/HomeView/_chromecastButton");
                app.Tap("Canvas/CastDisconnectDialogPopup/_disconnectToggle");
                app.WaitShown(V.MetaPopup);
                Assert.False(launcher.IsAppConnected());
                // The screen dump shows the popup's line break as the two characters backslash and
                // n, so the expected text escapes it.
                Assert.Contains("The TV has been disconnected.\\nLiving room TV", app.Screen());

                // Opened again after that disconnect, the dialog shows its toggle on and leaves the new TV connected.
                app.TapPopupButton("Canvas/MetaPopup/_containerButton/genericButton(Clone)");
                app.RunUntil(() => !app.Shows(V.MetaPopup) && UIManager.Instance.IsInputsActive, 5f, "popup closed");
                app.Tap("Canvas/HomeView/_chromecastButton");
                // The list element ranked [1] is the second device. Phone.Tap is called without
                // the harness's wait for the element to be there.
                app.Phone.Tap("Canvas/CastListDialogPopUp/contentPanel/listElementPrefab(Clone)[1]/button");
                app.RunUntil(() => launcher.IsAppConnected(), 5f, "connected again");
                app.Tap("Canvas/HomeView/_chromecastButton");
                app.Run(1f);
                // Reopened after the earlier disconnect and a new connection, the dialog shows and
                // the second device stays connected.
                Assert.True(app.Shows(V.CastDisconnectDialogPopup));
                Assert.True(launcher.IsAppConnected());
                Assert.Equal("Bedroom TV", launcher.GetSelectedCastDevice().DeviceName);
            }
        }

        [Fact]
        public void Tablet_LoadsTheGamePageFromTheSettingsHost_AfterARetry()
        {
            using (GameServer server = AppHarness.StartServer())
            using (AppHarness app = AppHarness.Fresh(server, o => o.Tablet = true))
            {
                // The server is stopped before the splash runs, so the tablet's first load fails
                // and shows the error popup. The server is started again before retry is tapped,
                // and the game page then loads from the server's base URL with minimalUI and the
                // language.
                server.Stop();
                app.Run(4.5f);
                app.RunUntil(() => app.Active("SecondScreen/_errorPopup"), 10f, "error popup");
                server.Start();
                app.Tap("SecondScreen/_errorPopup/_retryButton");
                UniWebView page = null;
                app.RunUntil(() => (page = GameObject.Find("SecondScreen/webViewObj(Clone)")?.GetComponent<UniWebView>()) != null && page.IsShown, 10f, "game page");
                Assert.Equal(server.BaseUrl + "?minimalUI&lang=en", page.LoadedUrl);
            }
        }
    }
}
