// Dancer card helpers: a player the server already keeps (first run and first song done, and with
// danced: stats and a best score) and a phone save that knows the player and its last dance, both
// written the way the server's store and LastDancePlayerData (DatasManager's PlayerInfo.json) write
// them; opening the card from the header's mini dancer card; reading what the screen shows.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.UI;
using WelsaRix;

namespace Game.Tests
{
    public sealed partial class AppHarness
    {
        public const string DancerId = "dancercardtest0000000001";
        public const string MiniCard = "Canvas/HeaderView/_dancerCardButton/HeaderMiniDancerCardView/";
        public const string CardPopup = "Canvas/DancerCardPopup/";
        public const string EditPopup = "Canvas/EditDancerCardPopupView/";
        public const string AvatarCells = EditPopup + "_avatarGrid/Scroller/Viewport/Content/Cell 0/";
        public const string FlagCells = EditPopup + "_flagGrid/Scroller/Viewport/Content/Cell 0/";
        public const string HostCard = "Canvas/CoverFlowView/_slaveAnimator/MasterCard/";

        /// <summary>A server whose store holds Ada (avatar 2 of the unlocked 1 to 3, flag FR).</summary>
        public static GameServer StartServerWithDancer(bool danced = true)
        {
            PlayerRecord p = new PlayerRecord { Id = DancerId, PublicId = "dancer000001", Name = "Ada", Avatar = 2, Country = "FR", OfferedCoins = 30, Xp = 2500 };
            p.FtueDatas = "{\"viewSaves\":[],\"states\":[{\"state\":\"Welcome\",\"val\":\"1\"},{\"state\":\"SongComplete\",\"val\":\"1\"}]}";
            p.UnlockedAvatars.AddRange(new[] { 1, 2, 3 });
            if (danced)
            {
                p.TotalDances = 4;
                p.ScoreSum = 24000;
                p.LargestDanceRoom = 3;
                p.DanceStreak = 2;
                p.KcalBurned = 57;
                p.Highscores["LemonRocket"] = 8200;
            }
            string store = NewDataPath();
            Directory.CreateDirectory(store);
            File.WriteAllText(Path.Combine(store, "players.json"), JsonSerializer.Serialize(new List<PlayerRecord> { p }, new JsonSerializerOptions { IncludeFields = true }));
            return StartServer(new GameServerOptions { DataDir = store });
        }

        /// <summary>A phone data folder whose save knows Ada, the last room and (danced) the last dance.</summary>
        public static string PhoneWithDancer(bool danced = true, long lastRoom = 0)
        {
            string dir = NewDataPath();
            DatasManager.PlayerSaveJSON save = new DatasManager.PlayerSaveJSON { playerID = DancerId, lastRoomNumber = lastRoom };
            if (danced)
            {
                save.lastDancesPlayed.Add(new LastDancePlayed { date = "Tue 4 March 18:40", ranking = 1, songTitle = "Lemon Rocket Parade", score = 8200 });
            }
            Directory.CreateDirectory(Path.Combine(dir, "GameDatas"));
            File.WriteAllText(Path.Combine(dir, "GameDatas", DatasManager.PLAYER_INFO_DATAS), JsonUtility.ToJson(save));
            return dir;
        }

        /// <summary>Home, its play button (the cover flow and the header), then the mini dancer card.</summary>
        public void OpenDancerCard()
        {
            StartToHome();
            Tap("Canvas/HomeView/_playButton");
            RunUntil(() => GameObject.Find(MiniCard + "_danceCardButton")?.GetComponent<Button>().interactable == true && UIManager.Instance.IsInputsActive, 10f, "mini dancer card");
            Tap(MiniCard + "_danceCardButton");
            RunUntil(() => Shows(ControllerViewID.DancerCardPopup) && UIManager.Instance.IsInputsActive, 5f, "dancer card");
        }

        public void OpenEditCard()
        {
            OpenDancerCard();
            Tap(CardPopup + "_editProfileButton");
            RunUntil(() => Shows(ControllerViewID.EditDancerCardPopup) && UIManager.Instance.IsInputsActive, 5f, "edit popup");
        }

        /// <summary>A finger on a grid cell, by its path as the screen shows it (name[n] for the n-th copy).</summary>
        public void TapCell(string path)
        {
            RunUntil(() => PlayerHost.Phone.FindRanked(path) != null, 5f, "cell " + path);
            Phone.Tap(path);
            Run(0.3f);
        }

        public void TypeInto(string path, string text) { Phone.Execute("type " + path + " " + text, false); }

        /// <summary>The text, or the name of the image's texture, shown at the path; "" when nothing is.</summary>
        public static string ShownAt(string path)
        {
            GameObject go = PlayerHost.Phone.FindRanked(path);
            Text text = go?.GetComponent<Text>();
            RawImage image = go?.GetComponent<RawImage>();
            return text != null ? text.text : image?.texture?.name ?? "";
        }
    }
}
