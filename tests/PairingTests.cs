/*
 * Covers joining a game room as the phone controller by typing the room number on the key pad, by
 * scanning a QR code, and by auto-pairing on a later start, as well as leaving, being kicked and
 * the room closing. Each test drives the app through AppHarness against a GameServer whose
 * RoomNumber is the right code, and RoomNumber + 1 serves as a wrong one. Results are read from
 * AppCoreDatas (room, pairing, controller role), from the saved player data in DatasManager, and
 * from Sent, which counts the messages the app sent by name. Tests that use NewDataPath share
 * saved data between two harnesses to model two starts of one phone.
 */
using System.Linq;
using GameServerStandIn;
using Localization;
using WelsaRix;
using Xunit;

namespace Game.Tests
{
    public class PairingTests
    {
        /// <summary>
        /// Fetches the localized text for an id, so join feedback can be compared with the exact
        /// string the app shows.
        /// </summary>
        private static string Loc(int id) { return LocalizationManager.Instance.GetLocalizedString(id); }

        [Fact]
        public void RoomCodeOnTheKeyPad_JoinsAsController_AndSavesPairingDone()
        {
            using (AppHarness app = new AppHarness())
            {
                // Brings the app to the onboarding view, which these tests use for both the key
                // pad and QR scans.
                app.OpenOnBoarding();
                app.JoinOnKeyPad(app.Server.RoomNumber.ToString());
                app.WaitJoined();
                Assert.Equal(app.Server.RoomNumber, AppCoreDatas.Instance.roomNumber);
                // With no other controller set on the server, the phone that joins becomes the
                // controller.
                Assert.True(AppCoreDatas.Instance.PlayerIsMaster);
                Assert.True(UIManager.Instance.IsFTUEPairingDone());
                // lastRoomNumber is the saved room that NextStart_AutoPairsIntoTheLastRoom expects
                // a later start to rejoin.
                Assert.Equal(app.Server.RoomNumber, DatasManager.Instance.playerSaveJson.lastRoomNumber);
            }
        }

        /// <summary>A wrong room is an answer: the join timer stops, so the link is not dropped 15 s later.</summary>
        [Fact]
        public void WrongRoomCode_ShowsWrongRoom_KeepsTheLink_AndTheKeyPadTriesAgain_AnEmptyCodeSendsNothing()
        {
            using (AppHarness app = new AppHarness())
            {
                app.OpenOnBoarding();
                app.Tap(AppHarness.OnBoarding + "_joinRoomButton");
                app.Run(0.5f);
                // Tapping join with nothing typed sends no checkRoomController message.
                Assert.Equal(0, app.Sent("checkRoomController"));

                // RoomNumber + 1 is never the server's room, so the server answers with a wrong
                // room.
                app.JoinOnKeyPad((app.Server.RoomNumber + 1).ToString());
                app.RunUntil(() => app.JoinFeedback() == Loc(2768), 10f, "wrong room shown");
                Assert.False(AppCoreDatas.Instance.IsPaired);
                // The room check fails before any joinRoom is sent.
                Assert.Equal(0, app.Sent("joinRoom"));

                // Runs past the 15 s mark. If the join timer were still running, the link would
                // drop here and an error popup would appear.
                app.Run(16f);
                Assert.True(ConnectionManager.Instance.Connected);
                Assert.False(app.Shows(ControllerViewID.MetaPopup));
                // The same key pad takes a second, correct code and joins.
                app.JoinOnKeyPad(app.Server.RoomNumber.ToString());
                app.WaitJoined();
            }
        }

        [Fact]
        public void QRCodeWithARoom_Joins_AndACodeWithoutOneIsRefused()
        {
            using (AppHarness app = new AppHarness())
            {
                app.OpenOnBoarding();
                app.Phone.Execute("scan https://example.invalid/pair", false);
                // A code with no r parameter is refused at once with a feedback text, and the
                // server is never asked.
                Assert.Equal(Loc(3316), app.JoinFeedback());
                Assert.Equal(0, app.Sent("checkRoomController"));

                // Lets the refusal feedback pass before the next scan.
                app.Run(3.5f);
                // The r query parameter carries the room number that is checked and joined.
                app.Phone.Execute("scan https://example.invalid/pair?r=" + app.Server.RoomNumber, false);
                app.WaitJoined();
                Assert.Equal(app.Server.RoomNumber, AppCoreDatas.Instance.roomNumber);
            }
        }

        /// <summary>The QR code step is hidden by the result and shown again, so the reader reads the next code.</summary>
        [Fact]
        public void QRCodeOfAWrongRoom_ShowsWrongRoom_ThenTheRightRoomsCodeJoins()
        {
            using (AppHarness app = new AppHarness())
            {
                app.OpenOnBoarding();
                app.Phone.Execute("scan https://example.invalid/pair?r=" + (app.Server.RoomNumber + 1), false);
                app.RunUntil(() => app.JoinFeedback() == Loc(2768), 10f, "wrong room shown");
                app.Run(3.5f);
                // After the wrong room feedback, the onboarding view is back on screen, so the
                // next scan is read.
                Assert.True(app.Shows(ControllerViewID.OnBoardingView));
                app.Phone.Execute("scan https://example.invalid/pair?r=" + app.Server.RoomNumber, false);
                app.WaitJoined();
                Assert.Equal(app.Server.RoomNumber, AppCoreDatas.Instance.roomNumber);
            }
        }

        [Fact]
        public void LeaveFromTheRoomView_SendsLeaveRoom_AndGoesHome()
        {
            using (AppHarness app = new AppHarness())
            {
                app.OpenOnBoarding();
                app.JoinOnKeyPad(app.Server.RoomNumber.ToString());
                app.WaitJoined();
                // Waits for the lobby with inputs active before the unboard button is tapped.
                app.RunUntil(() => app.Shows(ControllerViewID.LobbyView) && UIManager.Instance.IsInputsActive, 10f, "the song's lobby");
                app.Tap("Canvas/HeaderView/_roomView/_unboardButton");
                app.RunUntil(() => app.Shows(ControllerViewID.MetaPopup) && UIManager.Instance.IsInputsActive, 5f, "leave confirmation");
                app.TapRanked(AppHarness.LeaveYes);
                // Confirming the leave sends exactly one leaveRoom message.
                app.RunUntil(() => app.Sent("leaveRoom") == 1, 5f, "leaveRoom sent");
                app.RunUntil(() => app.View<HomeView>().IsShowed, 5f, "Home");
                Assert.False(AppCoreDatas.Instance.IsPaired);
                // After leaving, the server's room has no players left.
                Assert.Empty(app.Server.PlayersInRoom());
            }
        }

        /// <summary>
        /// Runs once with the server's kick command and once with its close command. Both must end
        /// unpaired on Home.
        /// </summary>
        [Theory]
        [InlineData("kick")]
        [InlineData("close")]
        public void KickedOrRoomClosed_GoesHome_AndForgetsTheRoom(string command)
        {
            using (AppHarness app = new AppHarness())
            {
                app.OpenOnBoarding();
                app.JoinOnKeyPad(app.Server.RoomNumber.ToString());
                app.WaitJoined();
                app.Server.RunCommand(command);
                app.RunUntil(() => !AppCoreDatas.Instance.IsPaired && app.View<HomeView>().IsShowed, 5f, "Home after " + command);
                // The saved last room goes back to 0, so the next start has no room to auto-pair
                // into.
                Assert.Equal(0, DatasManager.Instance.playerSaveJson.lastRoomNumber);
            }
        }

        /// <summary>The server forgets a kicked player's screen, so the next start does not pair again on its own.</summary>
        [Fact]
        public void AfterAKick_TheNextStartDoesNotRejoin()
        {
            string data = AppHarness.NewDataPath();
            using (GameServer server = AppHarness.StartServer())
            {
                // Not disposed: the phone's data stay for the next start.
                AppHarness first = new AppHarness(server, data);
                first.OpenOnBoarding();
                first.JoinOnKeyPad(server.RoomNumber.ToString());
                first.WaitJoined();
                server.RunCommand("kick");
                first.RunUntil(() => !AppCoreDatas.Instance.IsPaired, 5f, "kicked");
                using (AppHarness again = new AppHarness(server, data))
                {
                    again.StartToHome();
                    // As in NextStart_AutoPairsIntoTheLastRoom, two registerForAutoPairing
                    // messages are awaited, but here no pairing follows.
                    again.RunUntil(() => again.Sent("registerForAutoPairing") == 2, 10f, "auto-pairing asked");
                    again.Run(2f);
                    // Two more seconds without pairing show that the server did not place the
                    // phone back in the room.
                    Assert.False(AppCoreDatas.Instance.IsPaired);
                    Assert.Equal(1, again.Sent("joinRoom"));
                }
            }
        }

        [Fact]
        public void JoinWhileAnotherControls_IsNotController_ShowsTheHostsCard_UntilControllerChanged()
        {
            using (GameServer server = AppHarness.StartServerWithReturningPlayer())
            using (AppHarness app = new AppHarness(server))
            {
                // Another name is made controller on the server before this phone joins.
                server.RunCommand("controller Bob");
                app.OpenOnBoardingFromHeader();
                app.JoinOnKeyPad(server.RoomNumber.ToString());
                app.WaitJoined();
                Assert.False(AppCoreDatas.Instance.PlayerIsMaster);
                // MasterName holds the controller name the server sent.
                Assert.Equal("Bob", AppCoreDatas.Instance.MasterName);
                // The host's card reads the host when the song list shows again: Home, then Play.
                app.TapWhenReady("Canvas/HeaderView/_backButtonAnim");
                app.WaitShown(ControllerViewID.HomeView);
                app.TapWhenReady("Canvas/HomeView/_playButton");
                // Home then Play shows the song list again, and that is when the host card reads
                // the current host.
                app.RunUntil(() => AppHarness.ShownAt(AppHarness.HostCard + "Name") == "Bob", 5f, "host's card");
                // Takes the last logged controllerGlobalLevel value, the text between the key's
                // colon and the next comma. For example, "controllerGlobalLevel":12,"x" gives 12.
                string sent = server.GetLog().Last(l => l.Contains("\"controllerGlobalLevel\":")).Split("\"controllerGlobalLevel\":")[1].Split(',')[0];
                // The host card shows the same level the server sent.
                Assert.Equal(sent, AppHarness.ShownAt(AppHarness.HostCard + "Level"));

                // Making this phone's own name the controller turns PlayerIsMaster on without a
                // new join.
                server.RunCommand("controller " + AppCoreDatas.Instance.PlayerName);
                app.RunUntil(() => AppCoreDatas.Instance.PlayerIsMaster, 5f, "controller changed");
            }
        }

        [Fact]
        public void NextStart_AutoPairsIntoTheLastRoom()
        {
            string data = AppHarness.NewDataPath();
            using (GameServer server = AppHarness.StartServer())
            {
                using (AppHarness first = new AppHarness(server, data))
                {
                    first.OpenOnBoarding();
                    first.JoinOnKeyPad(server.RoomNumber.ToString());
                    first.WaitJoined();
                }
                using (AppHarness again = new AppHarness(server, data))
                {
                    again.StartToHome();
                    // No tap happens here: the room number returns to the server's room by
                    // auto-pairing alone.
                    again.RunUntil(() => AppCoreDatas.Instance.roomNumber == server.RoomNumber, 10f, "auto-paired");
                    // registerForAutoPairing was sent twice during this start.
                    Assert.Equal(2, again.Sent("registerForAutoPairing"));
                }
            }
        }
    }
}
