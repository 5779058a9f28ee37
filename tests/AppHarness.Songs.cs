// Helpers of the songs tests: a server whose player comes back (tutorials done, a high score), a
// catalogue copy the test may change, the cover flow reached from Home, its song items, and what
// the phone saved of the catalogue.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GameServerStandIn;
using UnityEngine;
using WelsaRix;

namespace Game.Tests
{
    public sealed partial class AppHarness
    {
        /// <summary>A server that knows this phone's player: the tutorials done and Cardboard Comet danced (7650).</summary>
        public static GameServer StartServerWithReturningPlayer(string catalogueDir = null, int xp = 0, int[] unlockedAvatars = null)
        {
            string dir = NewDataPath();
            Directory.CreateDirectory(dir);
            string states = string.Join(",", new[] { "Welcome", "CoverflowLimit", "Pairing", "SongComplete", "CoverflowUnlock", "FreeSongNoCoins", "FreeSongRotate" }.Select(s => "{\"state\":\"" + s + "\",\"val\":\"1\"}"));
            var record = new
            {
                Id = "returning", FirstPartyId = "local-player", Name = "Local Player", OfferedCoins = 30,
                LastRegenMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), UnlockedAvatars = unlockedAvatars ?? new[] { 1, 2, 3 }, Xp = xp,
                Highscores = new Dictionary<string, int> { { "CardboardComet", 7650 } },
                FtueDatas = "{\"viewSaves\":[],\"states\":[" + states + "]}",
            };
            File.WriteAllText(Path.Combine(dir, "players.json"), System.Text.Json.JsonSerializer.Serialize(new[] { record }));
            return StartServer(new GameServerOptions { DataDir = dir, CatalogueDir = catalogueDir });
        }

        /// <summary>A copy of the server's catalogue; edit(text) may change its catalogue.json.</summary>
        public static string CopyCatalogue(Func<string, string> edit = null)
        {
            string target = CopyTree(Path.Combine(AppContext.BaseDirectory, "Catalogue"));
            EditCatalogue(target, edit ?? (s => s));
            return target;
        }

        /// <summary>A copy of the phone's data folder, for a next start (this one goes when the app is disposed).</summary>
        public string CopyData() { return CopyTree(Options.DataPath); }

        private static string CopyTree(string source)
        {
            string target = NewDataPath();
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string to = Path.Combine(target, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(file, to);
            }
            return target;
        }

        public static void EditCatalogue(string dir, Func<string, string> edit)
        {
            string file = Path.Combine(dir, "catalogue.json");
            File.WriteAllText(file, edit(File.ReadAllText(file)));
        }

        public static string SetVersion(string catalogue, string songId, int version)
        {
            return Regex.Replace(catalogue, "(\"id\": \"" + songId + "\"[^}]*\"version\": )\\d+", "${1}" + version);
        }

        /// <summary>Home, its play button, then the cover flow with its rows.</summary>
        public void OpenCoverFlow()
        {
            StartToHome();
            Tap("Canvas/HomeView/_playButton");
            RunUntil(() => Shows(ControllerViewID.CoverFlowView) && SongItem("CardboardComet", "warmup") != null, 10f, "cover flow rows");
            Run(0.1f); // the items' first frames: their Start gives their buttons the click action
        }

        /// <summary>A tap once the screen takes touches (no view moving, no click being carried out).</summary>
        public void TapWhenReady(string path)
        {
            RunUntil(() => UIManager.Instance.IsInputsActive, 5f, "inputs active");
            Tap(path);
        }

        /// <summary>The item showing the song in the category's row (one with its button shown).</summary>
        public ChooseSongItem SongItem(string songId, string category)
        {
            return UnityEngine.Object.FindObjectsOfType<ChooseSongItem>()
                .FirstOrDefault(i => i.SongID == songId && i.Category == category && i.transform.Find("_button").gameObject.activeSelf);
        }

        public void TapSong(string songId, string category)
        {
            TapWhenReady(SongPath(SongItem(songId, category).transform) + "/_button");
        }

        private static string SongPath(Transform t) { return t.parent == null ? t.name : SongPath(t.parent) + "/" + t.name; }

        /// <summary>The songs GameDatas/SongSave.json records (none while it is being written).</summary>
        public DatasManager.SongSave[] SavedSongs()
        {
            try
            {
                string json = File.ReadAllText(Path.Combine(Options.DataPath, "GameDatas", "SongSave.json"));
                return JsonUtility.FromJson<DatasManager.SongSaveJSON>(json).songSaveList.ToArray();
            }
            catch (Exception e) when (e is IOException || e is ArgumentException || e is NullReferenceException || e is Newtonsoft.Json.JsonException)
            {
                return new DatasManager.SongSave[0];
            }
        }

        public string[] BundleRequests() { return Server.GetLog().Where(l => l.Contains("/bundle.zip")).ToArray(); }
    }
}
