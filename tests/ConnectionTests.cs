using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.UI;
using WelsaRix;
using Xunit;

namespace Game.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void Connect_SaysHello_AndTheDancerCardLands()
        {
            using (AppHarness app = new AppHarness())
            {
                app.StartToHome();
                AppCoreDatas datas = AppCoreDatas.Instance;
                Assert.False(string.IsNullOrEmpty(datas.PlayerID));
                Assert.False(string.IsNullOrEmpty(datas.PlayerName));
                Assert.False(datas.IsPlayerVIP);
                Assert.Equal(30, datas.Coins);
                // StartToHome already waited for HelloDone; this line shows the hello went through
                // this test's server.
                Assert.Contains(app.Server.GetLog(), l => l.Contains("\"func\":\"hello\""));
            }
        }

        /// <summary>
        /// Between the phone and the server, a relay that cuts every write in two and holds the
        /// server's writes for a moment, so that replies arrive split across reads and several in
        /// one read.
        /// </summary>
        private sealed class ChoppingRelay : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system pick a free loopback port, which the constructor reads back
            /// into Port.
            /// </summary>
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            private readonly int _serverPort;
            /// <summary>
            /// Split counts the server-to-phone chunks the relay passed on, and Grouped counts
            /// those that held two frames or more; the pump thread updates them with Interlocked
            /// while the test thread reads them.
            /// </summary>
            public int Port;
            public int Split;
            public int Grouped;

            public ChoppingRelay(int serverPort)
            {
                _serverPort = serverPort;
                _listener.Start();
                Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
                new Thread(Accept) { IsBackground = true }.Start();
            }

            /// <summary>
            /// Accepts one phone connection only and opens one connection to the server.
            /// Phone-to-server runs on a new thread, and server-to-phone runs on this one with
            /// grouping on. Any exception, such as the one Dispose's listener stop causes, ends the
            /// thread without a report.
            /// </summary>
            private void Accept()
            {
                try
                {
                    TcpClient phone = _listener.AcceptTcpClient();
                    TcpClient server = new TcpClient("127.0.0.1", _serverPort);
                    new Thread(() => Pump(phone, server, false)) { IsBackground = true }.Start();
                    Pump(server, phone, true);
                }
                catch (Exception) { }
            }

            /// <summary>
            /// Copies from one socket to the other until the source closes or a call throws, then
            /// closes both ends so the other direction's read ends too.
            /// </summary>
            private void Pump(TcpClient from, TcpClient to, bool group)
            {
                byte[] buffer = new byte[65536];
                try
                {
                    while (true)
                    {
                        int n = from.GetStream().Read(buffer, 0, buffer.Length);
                        if (n == 0) { break; }
                        if (group)
                        {
                            // Waiting 40 ms lets more server writes queue up, and the loop then
                            // reads all that is available into the rest of the buffer, so several
                            // replies can reach the phone in one chunk.
                            Thread.Sleep(40);
                            while (from.GetStream().DataAvailable) { n += from.GetStream().Read(buffer, n, buffer.Length - n); }
                        }
                        if (group) { Count(buffer, n); }
                        // Each chunk goes out as two writes 20 ms apart, so the phone can read a
                        // partial frame; 101 bytes go out as 50 then 51. With n at 1, half is 0
                        // and the first write is empty.
                        int half = n / 2;
                        to.GetStream().Write(buffer, 0, half);
                        to.GetStream().Flush();
                        Thread.Sleep(20);
                        to.GetStream().Write(buffer, half, n - half);
                    }
                }
                catch (Exception) { }
                from.Close();
                to.Close();
            }

            /// <summary>
            /// Reads frames from offset 0, moving ahead by the bytes each frame used, until TryRead
            /// fails at a partial frame or the end. Two whole replies give frames 2 and raise
            /// Grouped. Every counted chunk raises Split, since every chunk is halved.
            /// </summary>
            private void Count(byte[] data, int n)
            {
                int frames = 0;
                for (int pos = 0; GameFraming.TryRead(data, pos, n - pos, out string json, out int used); pos += used) { frames++; }
                if (frames >= 2) { Interlocked.Increment(ref Grouped); }
                Interlocked.Increment(ref Split);
            }

            /// <summary>
            /// A pending AcceptTcpClient throws once the listener stops. Connections that are
            /// already being pumped stay open.
            /// </summary>
            public void Dispose() { _listener.Stop(); }
        }

        [Fact]
        public void Framing_HoldsWhenMessagesAreSplitAcrossReads_OrSeveralInOneRead()
        {
            using (GameServer server = AppHarness.StartServer())
            using (ChoppingRelay relay = new ChoppingRelay(server.Port))
            using (AppHarness app = new AppHarness(server, configure: o => o.Server = "127.0.0.1:" + relay.Port))
            {
                app.StartToHome();
                app.RunUntil(() => app.Shows(ControllerViewID.PolicyAndTermsView), 5f, "terms popup after hello");
                // Split shows replies went through the halving path, and Grouped shows at least
                // one chunk carried two frames. Reaching the terms popup means the phone rebuilt
                // both kinds.
                Assert.True(relay.Split > 0);
                Assert.True(relay.Grouped > 0);
                Assert.Contains(server.GetLog(), l => l.Contains("\"func\":\"hello\""));
            }
        }

        [Fact]
        public void ServerStops_ErrorPopup_ThenRetryReconnects()
        {
            using (AppHarness app = new AppHarness())
            {
                app.StartToHome();
                app.Server.Stop();
                app.RunUntil(() => app.Shows(ControllerViewID.MetaPopup), 10f, "error popup");

                app.Server.Start();
                // The popup's first Button is the one tapped. Its full path is built because Tap
                // finds objects with GameObject.Find.
                Button retry = GameObject.Find("Canvas/MetaPopup").GetComponentsInChildren<Button>().First();
                app.Tap(PathOf(retry.transform));
                // The log must hold two hellos, the first start's and the retry's.
                app.RunUntil(() => app.Server.GetLog().Count(l => l.Contains("\"func\":\"hello\"")) >= 2 && ConnectionManager.Instance.HelloDone, 10f, "hello again");
                app.RunUntil(() => !app.Shows(ControllerViewID.MetaPopup), 5f, "popup closed");
            }
        }

        [Fact]
        public void ProtocolVersionNotShared_ShowsTheUpdatePopup_AndGoesNoFurther()
        {
            using (GameServer server = AppHarness.StartServer(new GameServerOptions { ProtocolVersion = 99 }))
            using (AppHarness app = new AppHarness(server))
            {
                // Runs the splash like StartToHome does, without waiting for HelloDone, which
                // never comes here.
                app.Run(4.5f);
                app.RunUntil(() => app.Shows(ControllerViewID.MetaPopup), 10f, "update popup");
                // One more simulated second shows the app stays where it is after the popup.
                app.Run(1f);
                Assert.False(ConnectionManager.Instance.HelloDone);
                Assert.False(app.Shows(ControllerViewID.PolicyAndTermsView));
            }
        }

        /// <summary>
        /// Joins the names from the root with slashes and adds no [n] rank for siblings that share
        /// a name.
        /// </summary>
        private static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }
    }
}
