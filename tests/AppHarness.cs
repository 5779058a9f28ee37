// Starts the app the way the Player does (same scenes, same start), on its own data folder, with
// the GameServer stand-in in this process when a test needs it. The splash runs on a simulated
// clock; what talks to the server runs on the real clock.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using GameServerStandIn;
using PlayerHost;
using UnityEngine;
using WelsaRix;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public sealed partial class AppHarness : IDisposable
    {
        public readonly Phone Phone;
        public readonly StringWriter Output = new StringWriter();
        public readonly PhoneOptions Options;
        public readonly GameServer Server;
        private readonly bool _ownsServer;

        public AppHarness(GameServer server = null, string dataPath = null, bool withServer = true, Action<PhoneOptions> configure = null)
        {
            ResetStatics();
            Options = new PhoneOptions { DataPath = dataPath ?? NewDataPath() };
            if (withServer)
            {
                _ownsServer = server == null;
                Server = server ?? StartServer();
                Options.Server = "127.0.0.1:" + Server.Port;
            }
            configure?.Invoke(Options);
            Phone = new Phone(Options, Output);
            Phone.Start();
        }

        public static string NewDataPath() { return Path.Combine(Path.GetTempPath(), "welsarix-tests", Guid.NewGuid().ToString("N")); }

        public static GameServer StartServer(GameServerOptions options = null)
        {
            options = options ?? new GameServerOptions();
            options.Port = 0;
            options.Log = TextWriter.Null;
            options.CountdownMs = 300;
            GameServer server = new GameServer(options);
            server.Start();
            return server;
        }

        /// <summary>Runs frames on a simulated clock (no waiting).</summary>
        public void Run(float seconds) { Phone.Run(seconds); }

        /// <summary>Runs frames on the real clock until the condition holds; fails after the timeout.</summary>
        public void RunUntil(Func<bool> condition, float timeoutSeconds = 10f, string what = null)
        {
            Stopwatch watch = Stopwatch.StartNew();
            double last = 0;
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > timeoutSeconds)
                {
                    throw new TimeoutException("not reached: " + (what ?? "condition") + "\n" + Phone.Screen());
                }
                System.Threading.Thread.Sleep(10);
                double now = watch.Elapsed.TotalSeconds;
                EngineLoop.Frame((float)(now - last));
                last = now;
            }
        }

        /// <summary>Splash, then scene Main, then Home connected to the server.</summary>
        public void StartToHome()
        {
            Run(4.5f);
            RunUntil(() => ConnectionManager.Instance.HelloDone, 10f, "hello answered");
            RunUntil(() => View<HomeView>().IsShowed, 5f, "Home shown");
        }

        /// <summary>The first-run screens: accept the terms, then leave the welcome screen.</summary>
        public void FinishFirstRun()
        {
            RunUntil(() => Shows(ControllerViewID.PolicyAndTermsView), 5f, "terms popup");
            Tap("Canvas/TermsAndPolicyPopUp/_acceptToggle");
            Tap("Canvas/TermsAndPolicyPopUp/_iAcceptButton");
            RunUntil(() => Shows(ControllerViewID.WelcomeView), 5f, "welcome screen");
            Tap("Canvas/WelcomeView/_nextBtn");
            RunUntil(() => UIManager.Instance.IsFTUEWelcomeDone() && Server.GetLog().Any(l => l.Contains("ftueDatas") && l.Contains("Welcome")), 5f, "welcome saved");
        }

        public T View<T>() where T : ControllerView { return UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault() ?? GameObject.Find("Canvas").GetComponentInChildren<T>(true); }

        public bool Shows(ControllerViewID id) { return UIManager.Instance.GetController(id).IsShowed; }

        public string Screen() { return Phone.Screen(); }

        /// <summary>A finger on the object, once the screen takes touches again.</summary>
        public void Tap(string path)
        {
            RunUntil(() => UnityEngine.EventSystems.EventSystem.current != null && GameObject.Find(path) != null, 5f, "touchable " + path);
            Phone.Tap(path);
            Run(0.05f);
        }

        /// <summary>A fresh process: the app's singletons and the engine's state start empty.</summary>
        private static void ResetStatics()
        {
            EngineLoop.Reset();
            OnePF.OpenIAB.NewPhone();
            UnityEngine.Debug.unityLogger.logEnabled = true;
            foreach (Type type in typeof(AppCoreManager).Assembly.GetTypes())
            {
                foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
                {
                    if (!f.IsLiteral && !f.IsInitOnly && (f.Name == "s_instance" || f.Name == "<Instance>k__BackingField")) { f.SetValue(null, null); }
                }
            }
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            if (_ownsServer) { Server?.Dispose(); }
            try { Directory.Delete(Options.DataPath, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
