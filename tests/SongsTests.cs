/*
 * Checks the song catalogue on a simulated phone against a local game server: download and
 * on-device saving, fetching only changed songs on a later start, browse rows and expanded covers,
 * the preview video, favourites, search words and filters, and a song bundle the server refuses.
 * Tests that edit the catalogue or restart work on copies of the catalogue directory and data
 * path. After a run, its data is copied out and handed to the next harness as if the app were
 * started again. The Results helper reads the song IDs currently listed in the search view, and
 * the search tests compare against it right after each typed query or filter choice.
 */
using System.IO;
using System.Linq;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.Video;
using WelsaRix;
using Xunit;

namespace Game.Tests
{
    public class SongsTests
    {
        [Fact]
        public void Catalogue_IsDownloadedAndSaved_AndASecondStartFetchesOnlyWhatChanged()
        {
            // A private copy, so the version edit below does not change the catalogue other tests
            // use.
            string catalogue = AppHarness.CopyCatalogue();
            string data = AppHarness.NewDataPath();
            using (GameServer server = AppHarness.StartServer(new GameServerOptions { CatalogueDir = catalogue }))
            using (AppHarness app = new AppHarness(server, data))
            {
                app.StartToHome();
                // Done when all four songs are saved at version 1, each with its big cover on the
                // device.
                app.RunUntil(() => app.SavedSongs().Count(s => s.version == 1 && s.bigCoverOnDevice) == 4, 10f, "4 songs saved");
                Assert.True(File.Exists(Path.Combine(data, "SongData/LemonRocket/moves/LemonRocket_moves0.json")));
                Assert.True(File.Exists(Path.Combine(data, "SongBigCover/LemonRocket_BC.jpg")));
                // Copies the data before the harness is disposed, so the second start opens it as
                // existing saved state.
                data = app.CopyData();
            }
            // Only TeacupThunder changes version, which should make it the only song fetched
            // again.
            AppHarness.EditCatalogue(catalogue, c => AppHarness.SetVersion(c, "TeacupThunder", 2));
            using (GameServer server = AppHarness.StartServer(new GameServerOptions { CatalogueDir = catalogue }))
            using (AppHarness app = new AppHarness(server, data))
            {
                app.StartToHome();
                app.RunUntil(() => app.SavedSongs().Any(s => s.IDSong == "TeacupThunder" && s.version == 2 && s.bigCoverOnDevice), 10f, "version 2 saved");
                // Exactly one bundle request for TeacupThunder; none for the unchanged songs.
                Assert.Single(app.BundleRequests(), l => l.Contains("/songs/TeacupThunder/"));
                // The second server is new, so its log holds only this start's requests. One cover
                // fetch means the other saved covers were reused.
                Assert.Single(server.GetLog(), l => l.Contains("_cover.jpg"));
            }
        }

        [Fact]
        public void Browse_RowsShowTheCategories_ATapExpandsTheSongWithItsHighScore()
        {
            using (GameServer server = AppHarness.StartServerWithReturningPlayer())
            using (AppHarness app = new AppHarness(server))
            {
                app.OpenCoverFlow();
                string screen = app.Screen();
                // The quote characters make each name match only as a whole quoted text.
                foreach (string text in new[] { "Warm-Up Corner", "Night Shift", "Lemon Rocket Parade", "DJ Sock Drawer" }) { Assert.Contains('"' + text + '"', screen); }
                // A returning player gets no first-run category.
                Assert.DoesNotContain("Your First Dance", screen);

                app.TapSong("CardboardComet", "warmup");
                app.RunUntil(() => app.Shows(ControllerViewID.CoverExpandView), 5f, "expanded");
                // Keeps only the part before the cover flow's section, so the names and the 7,650
                // high score must appear in the expanded view, not in the rows behind it.
                string expanded = app.Screen().Split("[Canvas/CoverFlowView]")[0];
                foreach (string text in new[] { "Cardboard Comet", "Pixel Gran", "7,650" }) { Assert.Contains('"' + text + '"', expanded); }
            }
        }

        [Fact]
        public void FirstRun_OnlyTheFirstDanceCategoryExpands_AndWithoutFavouriteButton()
        {
            using (AppHarness app = new AppHarness())
            {
                app.StartToHome();
                // A fresh player still on the first run, so only the first-dance category can
                // expand.
                app.FinishFirstRun();
                app.RunUntil(() => app.SongItem("LemonRocket", "firstdance") != null, 10f, "first dance row");
                app.Run(0.1f);
                // A warm-up song tapped during the first run becomes the current song, but its
                // cover does not expand.
                app.TapSong("CardboardComet", "warmup");
                app.Run(1f);
                Assert.Equal("CardboardComet", GameManager.Instance.CurrentSongID);
                Assert.False(app.Shows(ControllerViewID.CoverExpandView));

                app.TapSong("LemonRocket", "firstdance");
                app.RunUntil(() => app.Shows(ControllerViewID.CoverExpandView), 5f, "expanded");
                // The expanded first-dance cover has no favourite button.
                Assert.DoesNotContain("_favoriteBtn", app.Screen());
            }
        }

        [Fact]
        public void Preview_TheExpandedCoverAsksForTheVideo_ThePlayerGetsItsUrl()
        {
            using (GameServer server = AppHarness.StartServerWithReturningPlayer())
            using (AppHarness app = new AppHarness(server))
            {
                app.OpenCoverFlow();
                app.TapSong("TeacupThunder", "nightshift");
                // With ?. and == true, a missing player counts the same as one not playing yet.
                app.RunUntil(() => Object.FindObjectOfType<VideoPlayer>()?.isPlaying == true, 5f, "preview playing");
                Assert.Contains(server.GetLog(), l => l.Contains("\"getPreviewVideo\",\"song\":\"TeacupThunder\""));
                // The player's URL is the server base URL plus the song's preview path, as asked
                // for by getPreviewVideo.
                Assert.Equal(server.BaseUrl + "songs/TeacupThunder/preview.mp4", Object.FindObjectOfType<VideoPlayer>().url);
            }
        }

        [Fact]
        public void Favourite_AddsToTheFavouritesRowAndTellsTheServer_ASecondTapRemoves()
        {
            using (GameServer server = AppHarness.StartServerWithReturningPlayer())
            using (AppHarness app = new AppHarness(server))
            {
                app.OpenCoverFlow();
                // The favourites row uses the category name SongData defines, not a fixed string.
                string favourites = SongData.Instance.CAROUSEL_CATEGORY_NAME_FAVORITES, song = "MidnightLaundromat";
                app.TapSong(song, "nightshift");
                app.RunUntil(() => app.Shows(ControllerViewID.CoverExpandView), 5f, "expanded");

                app.TapWhenReady("Canvas/CoverExpandView/_favoriteBtn");
                app.RunUntil(() => app.SongItem(song, favourites) != null, 5f, "favourites row");
                // The row appears locally first; WaitForLog then lets the server's
                // addSongToFavorites request arrive within its wait.
                Assert.True(server.WaitForLog(l => l.Contains("addSongToFavorites\",\"song\":\"" + song), 5000));

                app.TapWhenReady("Canvas/CoverExpandView/_favoriteBtn");
                app.RunUntil(() => app.SongItem(song, favourites) == null, 5f, "favourite removed");
                Assert.True(server.WaitForLog(l => l.Contains("removeSongFromFavorites\",\"song\":\"" + song), 5000));
                // The returning player starts with no favourites, so after add and remove the list
                // is empty again.
                Assert.Empty(AppCoreDatas.Instance.favoriteSongIds);
            }
        }

        [Fact]
        public void Search_FindsTheSongsHoldingEveryWord_NoMatchIsEmpty_AndTheFilterNarrows()
        {
            using (GameServer server = AppHarness.StartServerWithReturningPlayer())
            using (AppHarness app = new AppHarness(server))
            {
                app.OpenCoverFlow();
                app.TapWhenReady("Canvas/CoverFlowView/_searchViewButton");
                // An empty query lists all four songs.
                app.RunUntil(() => app.Shows(ControllerViewID.SearchView) && Results(app).Length == 4, 5f, "all songs listed");

                // Each word must match somewhere in a song's title or artist, and case is ignored:
                // "GRAN" finds Cardboard Comet through its artist, Pixel Gran.
                app.Phone.Execute("type Canvas/SearchView/_inputField comet GRAN", false);
                Assert.Equal(new[] { "CardboardComet" }, Results(app));
                app.Phone.Execute("type Canvas/SearchView/_inputField teacup thunder", false);
                Assert.Equal(new[] { "TeacupThunder" }, Results(app));
                app.Phone.Execute("type Canvas/SearchView/_inputField comet thunder", false);
                // The two words belong to different songs, so nothing holds both and the list is
                // empty.
                Assert.Empty(Results(app));
                // The view's animator must then have ResultFound set to 1.
                Assert.Equal(1, app.View<SearchView>().GetComponent<Animator>().GetInteger("ResultFound"));

                app.Phone.Execute("type Canvas/SearchView/_inputField o", false);
                // A single letter still filters: three of the four songs contain it.
                Assert.Equal(3, Results(app).Length);
                app.TapWhenReady("Canvas/SearchView/_dropDownFilter");
                app.TapWhenReady("Canvas/SearchView/_dropDownFilter/Dropdown List/Item 2: Near a reward");
                // The filter narrows the current three results down to one.
                Assert.Equal(new[] { "CardboardComet" }, Results(app));
            }
        }

        /// <summary>
        /// After a dance the filters follow the new high scores: the song danced is no longer never
        /// played; near a reward keeps the song past half its level whose avatar is still to win.
        /// </summary>
        [Fact]
        public void SearchFilters_AfterADance_FollowTheHighScores()
        {
            using (GameServer server = AppHarness.StartServerWithReturningPlayer())
            using (AppHarness app = new AppHarness(server))
            {
                // Joins a LemonRocket lobby from the warm-up row so that a dance can be started
                // and scored.
                app.JoinAndOpenLobby("LemonRocket", "warmup", true);
                app.Tap("Canvas/LobbyView/_startButton");
                app.RunUntil(() => app.Shows(ControllerViewID.DanceView), 10f, "dance view");
                // The server's end command finishes the dance.
                server.RunCommand("end");
                // Two entries mean the LemonRocket score has joined the one high score the
                // returning player already had.
                app.RunUntil(() => app.Shows(ControllerViewID.RecapScoreView) && AppCoreDatas.Instance.ListHighScore.Count == 2, 10f, "high scores after the dance");
                app.Tap("Canvas/RecapScoreView/_buttonsContainer/_continueBtn");
                app.RunUntil(() => app.Shows(ControllerViewID.CoverFlowView), 10f, "cover flow");
                app.TapWhenReady("Canvas/CoverFlowView/_searchViewButton");
                app.RunUntil(() => app.Shows(ControllerViewID.SearchView) && Results(app).Length == 4, 5f, "all songs listed");
                app.TapWhenReady("Canvas/SearchView/_dropDownFilter");
                app.TapWhenReady("Canvas/SearchView/_dropDownFilter/Dropdown List/Item 1: Never played");
                // LemonRocket has now been played, so only the other two songs count as never
                // played. Sorting makes the check independent of list order.
                Assert.Equal(new[] { "MidnightLaundromat", "TeacupThunder" }, Results(app).OrderBy(s => s));
                app.TapWhenReady("Canvas/SearchView/_dropDownFilter");
                app.TapWhenReady("Canvas/SearchView/_dropDownFilter/Dropdown List/Item 2: Near a reward");
                // LemonRocket is not near a reward after this dance, so the filter still gives
                // only CardboardComet.
                Assert.Equal(new[] { "CardboardComet" }, Results(app));
            }
        }

        [Fact]
        public void FailedDownload_ABundleTheServerRefuses_IsNotRecordedAsPresent_AndIsAskedForTwiceOnly()
        {
            // A listed song whose bundle the server lacks.
            string catalogue = AppHarness.CopyCatalogue(c => c.Replace("\"songs\": [\n", "\"songs\": [\n{ \"id\": \"GhostParade\", \"name\": \"G\", \"artist\": \"A\" },\n"));
            using (GameServer server = AppHarness.StartServer(new GameServerOptions { CatalogueDir = catalogue }))
            using (AppHarness app = new AppHarness(server))
            {
                app.StartToHome();
                // Waits until the four real songs are saved and GhostParade's bundle has been
                // refused more than once.
                app.RunUntil(() => app.SavedSongs().Count(s => s.version == 1) == 4 && app.BundleRequests().Count(l => l.Contains("GhostParade/bundle.zip -> 404")) > 1, 10f, "ghost refused");
                // The refused song must not be saved with a version, or a later start would treat
                // it as present.
                Assert.DoesNotContain(app.SavedSongs(), s => s.IDSong == "GhostParade" && s.version > 0);
                // No song folder is left behind by the failed download.
                Assert.False(Directory.Exists(Path.Combine(app.Options.DataPath, "SongData/GhostParade")));
                app.Run(2f); // retried once, then left for the next song list
                // After two more seconds the count is still two, so no further requests followed.
                Assert.Equal(2, app.BundleRequests().Count(l => l.Contains("GhostParade/bundle.zip -> 404")));
            }
        }

        private static string[] Results(AppHarness app)
        {
            // Only active items with a song ID count, so hidden or empty list entries are never
            // reported as results.
            return app.View<SearchView>().GetComponentsInChildren<ChooseSongItem>().Where(i => i.gameObject.activeInHierarchy && i.SongID != null).Select(i => i.SongID).ToArray();
        }
    }
}
