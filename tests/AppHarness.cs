// Starts the app the way the Player does (same scenes, same start), on its own data folder, and
// runs frames on a simulated clock.
using System;
using System.IO;
using PlayerHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public sealed class AppHarness : IDisposable
    {
        public readonly Phone Phone;
        public readonly StringWriter Output = new StringWriter();
        public readonly PhoneOptions Options;

        public AppHarness(Action<PhoneOptions> configure = null)
        {
            Options = new PhoneOptions { DataPath = Path.Combine(Path.GetTempPath(), "welsarix-tests", Guid.NewGuid().ToString("N")) };
            configure?.Invoke(Options);
            Phone = new Phone(Options, Output);
            Phone.Start();
        }

        public void Run(float seconds) { Phone.Run(seconds); }

        public void Dispose()
        {
            UnityEngine.EngineLoop.Reset();
            UnityEngine.Debug.unityLogger.logEnabled = true;
            try { Directory.Delete(Options.DataPath, true); } catch (IOException) { }
        }
    }
}
