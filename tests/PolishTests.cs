/*
 * Checks behaviour that spans the app: texts chosen from the phone language, localized strings
 * with arguments and a debug mode, sounds and vibration per sound id, the frame-rate drop when the
 * screen goes untouched, loading of saved lists, and the gradient colours on a Text mesh. Each
 * test builds its own AppHarness. The sound checks read the AudioSource.Played list and the
 * Handheld.VibrateCount counter, taking a mark first so that only later plays are compared.
 */
using System.Collections.Generic;
using System.Linq;
using Localization;
using UnityEngine;
using UnityEngine.UI;
using WelsaRix;
using Xunit;

namespace Game.Tests
{
    public class PolishTests
    {
        /// <summary>
        /// German expects the same texts as English.
        /// </summary>
        [Theory]
        [InlineData(SystemLanguage.English, "PLAY", "Terms of use and privacy policy", "Favorites")]
        [InlineData(SystemLanguage.French, "JOUER", "Conditions d'utilisation et politique de confidentialité", "Favoris")]
        [InlineData(SystemLanguage.German, "PLAY", "Terms of use and privacy policy", "Favorites")]
        public void Localization_HomeAndPopupTextsComeFromThePhoneLanguage(SystemLanguage language, string play, string title, string favorites)
        {
            using (AppHarness app = new AppHarness(configure: o => o.Language = language))
            {
                app.StartToHome();
                app.RunUntil(() => app.Shows(ControllerViewID.PolicyAndTermsView), 5f, "terms popup");
                SongData songs = SongData.Instance;
                // Also waits for the song categories, since the favorites name is read from
                // SongData.
                app.RunUntil(() => songs.GetCategory(songs.CAROUSEL_CATEGORY_NAME_FAVORITES) != null, 10f, "song categories");
                string screen = app.Screen();
                Assert.Contains("text \"" + play + "\"", screen);
                Assert.Contains("text \"" + title + "\"", screen);
                Assert.Equal(favorites, songs.GetCategory(songs.CAROUSEL_CATEGORY_NAME_FAVORITES).name);
            }
        }

        [Fact]
        public void LocalizedString_FillsItsArguments_IdZeroIsEmpty_DebugModeShowsTheId()
        {
            using (AppHarness app = new AppHarness())
            {
                app.Run(4.5f);
                LocalizationManager loc = LocalizationManager.Instance;
                // The argument list fills the text's slot, so "50 coins" lands inside the
                // sentence.
                Assert.Equal("Buy this item for 50 coins?", loc.GetLocalizedString(LocalizationManager.PP_BUY_THIS_ITEM, new List<object> { "50 coins" }));
                // Id 0 gives an empty string.
                Assert.Equal(string.Empty, loc.GetLocalizedString(0));
                loc.isDebugMode = true;
                // Debug mode puts the id in brackets before the text.
                Assert.Equal("[2657] OK", loc.GetLocalizedString(LocalizationManager.META_PP_OK));
            }
        }

        [Fact]
        public void Sounds_ATapPlaysItsSound_AndASoundWithoutClipPlaysNothing()
        {
            using (AppHarness app = new AppHarness())
            {
                app.StartToHome();
                app.RunUntil(() => app.Shows(ControllerViewID.PolicyAndTermsView), 5f, "terms popup");
                // Takes a mark on the sound list and the vibration count, so only the taps below
                // are compared.
                int mark = AudioSource.Played.Count, vibrations = Handheld.VibrateCount;
                app.Tap("Canvas/TermsAndPolicyPopUp/_acceptToggle");
                app.Tap("Canvas/TermsAndPolicyPopUp/_acceptToggle");
                app.Tap("Canvas/TermsAndPolicyPopUp/_acceptToggle");
                app.Tap("Canvas/TermsAndPolicyPopUp/_iAcceptButton");
                // Four taps give three sounds: one of the three toggle taps plays nothing, and the
                // accept tap plays Snap.
                Assert.Equal(new[] { "Checkbox_On", "Checkbox_On", "Snap" }, AppHarness.SoundsSince(mark));
                // None of these taps vibrates.
                Assert.Equal(vibrations, Handheld.VibrateCount);
                Assert.Empty(EngineLoop.Exceptions);
            }
        }

        [Fact]
        public void SoundModes_FirstRandomShuffleSequence_AndVibrate()
        {
            using (AppHarness app = new AppHarness())
            {
                app.StartToHome();
                // Snap plays its single clip on every call.
                Assert.Equal(new[] { "Snap", "Snap" }, AppHarness.Play(SoundIDEnum.Snap, 2));
                string[] keys = { "KeyboardType_1", "KeyboardType_2", "KeyboardType_3" };
                // Twenty KeyboardType plays all draw from its three clips.
                Assert.All(AppHarness.Play(SoundIDEnum.KeyboardType, 20), clip => Assert.Contains(clip, keys));
                List<string> crowd = AppHarness.Play(SoundIDEnum.CrowdsWow, 6);
                Assert.Equal(3, crowd.Take(3).Distinct().Count());
                // CrowdsWow plays six times as two rounds, each round holding three distinct
                // clips.
                Assert.Equal(3, crowd.Skip(3).Distinct().Count());
                // RecapScoreIncrement goes through its clips in order and wraps back to _1 on the
                // fourth play.
                Assert.Equal(new[] { "RecapScoreIncrement_1", "RecapScoreIncrement_2", "RecapScoreIncrement_3", "RecapScoreIncrement_1" }, AppHarness.Play(SoundIDEnum.RecapScoreIncrement, 4));
                int vibrations = Handheld.VibrateCount;
                // Vibrate plays no clip but adds one vibration.
                Assert.Empty(AppHarness.Play(SoundIDEnum.Vibrate, 1));
                Assert.Equal(vibrations + 1, Handheld.VibrateCount);
            }
        }

        [Fact]
        public void FrameRate_DropsAfterTenSecondsWithoutTouch_AndATapRestoresIt()
        {
            using (AppHarness app = new AppHarness())
            {
                app.StartToHome();
                app.FinishFirstRun();
                // Waits until a view sets the full rate before the idle time is measured.
                app.RunUntil(() => Application.targetFrameRate == (int)FPSManager.FPSValue.MAX_FPS, 5f, "a full-rate view");
                app.Run(9.5f);
                Assert.Equal((int)FPSManager.FPSValue.MAX_FPS, Application.targetFrameRate);
                app.Run(1f);
                // 9.5 s with no touch keeps MAX_FPS. One more second reaches 10.5 s, past the 10 s
                // limit, and the rate drops to MIN_FPS.
                Assert.Equal((int)FPSManager.FPSValue.MIN_FPS, Application.targetFrameRate);
                app.Tap("Canvas");
                // A tap brings back the full rate at once, with no frames run.
                Assert.Equal((int)FPSManager.FPSValue.MAX_FPS, Application.targetFrameRate);
            }
        }

        /// <summary>A list never set is saved as an empty one, as the engine writes it, so played songs can be counted.</summary>
        [Fact]
        public void SavedData_AListNeverSet_LoadsBackAsAnEmptyList()
        {
            using (AppHarness app = new AppHarness())
            {
                app.StartToHome();
                // playedSongs is never set on a fresh start, yet it loads as an empty list.
                Assert.Empty(DatasManager.Instance.LoadTracking().playedSongs);
            }
        }

        [Fact]
        public void GradientText_MeshGetsThePaletteColoursFromBottomToTop()
        {
            using (AppHarness app = new AppHarness())
            {
                app.StartToHome();
                Text count = app.View<HomeView>().GetComponentInChildren<HomeLoading>()._allSongText;
                // Takes the palette for the enum's default value, which the assertions expect on
                // the count text.
                ColorObject palette = ColorToolManager.Instance.RetrieveColor(default(GradiantColorType));
                List<KeyValuePair<float, Color32>> mesh = AppHarness.MeshColours(count);
                Assert.NotEmpty(mesh);
                // Vertices are keyed by height. The lowest ones must all carry bottomColor and the
                // highest topColor.
                float bottom = mesh.Min(v => v.Key), top = mesh.Max(v => v.Key);
                Assert.All(mesh.Where(v => v.Key == bottom), v => Assert.Equal(palette.bottomColor, v.Value));
                Assert.All(mesh.Where(v => v.Key == top), v => Assert.Equal(palette.topColor, v.Value));
            }
        }
    }
}
