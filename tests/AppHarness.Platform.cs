// Helpers for the platform services' tests: the plug-in stand-ins start fresh (as in a new process),
// and a returning player's start (first run done) is where Home runs its normal flow.
using System;
using System.Linq;
using System.Reflection;
using GameServerStandIn;
using PlayerHost;
using UnityEngine;
using WelsaRix;

namespace Game.Tests
{
    public sealed partial class AppHarness
    {
        public static AppHarness Fresh(GameServer server = null, Action<PhoneOptions> configure = null, string dataPath = null)
        {
            foreach (Type t in new[] { typeof(ChromecastLauncher), typeof(CastDefaultUI), typeof(UTNotifications.Manager) })
            {
                t.GetField("s_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            }
            UbiServices.EventClient.PushedEvents.Clear();
            return new AppHarness(server, dataPath, configure: configure);
        }

        /// <summary>
        /// A start on Home after a first run (terms accepted, welcome seen) with the same server and
        /// data (the first start's folder is kept, the returning one deletes it).
        /// </summary>
        public static AppHarness Returning(GameServer server, Action<PhoneOptions> configure = null)
        {
            AppHarness first = Fresh(server);
            first.StartToHome();
            first.FinishFirstRun();
            AppHarness app = Fresh(server, configure, first.Options.DataPath);
            app.StartToHome();
            return app;
        }

        /// <summary>The web view of the generic web popup, once it exists.</summary>
        public UniWebView WebView() { return View<GenericWebViewPopUp>().GetComponentsInChildren<UniWebView>(true).FirstOrDefault(w => w && w.name.EndsWith("(Clone)")); }

        public bool Active(string path) { return GameObject.Find(path) != null; }

        public void WaitShown(ControllerViewID id) { RunUntil(() => Shows(id), 5f, id + " shown"); }

        /// <summary>Runs a deep link as the popups and notifications do; the list gets the view it showed.</summary>
        public System.Collections.Generic.List<ControllerViewID> Link(string url)
        {
            System.Collections.Generic.List<ControllerViewID> shown = new System.Collections.Generic.List<ControllerViewID>();
            DeepLinkManager.Instance.HandleDeepLink(url, () => true, shown.Add);
            return shown;
        }
    }
}
