// Scene data of the songs part (what the editor would have saved): the cover flow's vertical
// scroller of category rows, each row a horizontal scroller of song items; the expanded cover with
// its texts, favourite button, click zone, video preview and full-screen video container; the
// search view's grid of results and its filter; and the name of the picture shown while a song's
// cover is not on the phone.
using System.Collections.Generic;
using System.Reflection;
using EnhancedUI.EnhancedScroller;
using Localization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;
using WelsaRix;

namespace PlayerHost
{
    public static partial class Scenes
    {
        private const float PhoneWidth = 1080f;
        private const float SongItemSize = 400f;

        static partial void SongsData(GameObject core, GameObject canvas, List<Component> components)
        {
            // The picture of a song whose cover is not on the phone yet (Resources/Textures/).
            SceneData.Set(core.GetComponentInChildren<UIManager>(), "_songCoverBaseName", "SongCoverBase");
            CoverFlowData(canvas, components);
            CoverExpandData(canvas, components);
            SearchData(canvas, components);
        }

        /// <summary>
        /// The cover flow: a vertical scroller (its controller beside it) whose cells are a
        /// category header, a row of songs and a footer; the cell prefabs sit under it.
        /// </summary>
        private static void CoverFlowData(GameObject canvas, List<Component> components)
        {
            CoverFlowView coverFlow = canvas.GetComponentInChildren<CoverFlowView>(true);
            GameObject list = Child(coverFlow.gameObject, "_scrollerCoverflow");
            ((RectTransform)list.transform).sizeDelta = new Vector2(PhoneWidth, 1500f);
            EnhancedScroller vertical = Scroller(list, false, 0f);
            list.AddComponent<EventTrigger>();
            list.AddComponent<Animator>();
            ScrollerCoverflowController controller = list.AddComponent<ScrollerCoverflowController>();
            controller.scrollerVerticalCoverflow = vertical;
            controller.hScrollerTweenType = EnhancedScroller.TweenType.easeInOutQuad;
            controller.hScrollerTweenTime = 0.3f;
            SceneData.Set(coverFlow, "_scrollerCoverflow", vertical);
            SceneData.Set(coverFlow, "_scrollerCoverflowController", controller);
            components.Add(controller);

            ChooseSongItem songItem = SongItemPrefab(list, "chooseSongItemPrefab", components);

            // A row: its scroller's content is its first child (the row's padder is that
            // content's second child, after the scroller's first padder).
            GameObject row = CellPrefab(list, "scrollerRowCoverflow", new Vector2(PhoneWidth, SongItemSize));
            EnhancedScroller horizontal = Scroller(row, true, 20f);
            ScrollerRowCoverflow rowCell = row.AddComponent<ScrollerRowCoverflow>();
            ScrollerItemController rowController = row.GetComponent<ScrollerItemController>();
            rowController.scrollerRowCoverflow = horizontal;
            rowController.chooseSongItemPrefab = songItem;
            rowController.hScrollerTweenType = EnhancedScroller.TweenType.easeOutQuad;
            rowController.hScrollerTweenTime = 0.25f;
            rowController.horizontalVelocityCap = 200f;
            SceneData.Set(rowController, "_easeDuration", 0.2f);
            SceneData.Set(rowController, "_easeType", LeanTweenType.easeInOutCirc);
            SceneData.Set(rowController, "_firstPadderDimensions", new Vector2(SongItemSize / 2f, SongItemSize));
            controller.scrollerRowCoverflow = rowCell;

            GameObject header = CellPrefab(list, "headerCategory", new Vector2(PhoneWidth, 80f));
            HeaderCategory headerCell = header.AddComponent<HeaderCategory>();
            headerCell.categoryName = Label(header, "categoryName");
            controller.headerCategory = headerCell;
            controller.footerCategory = CellPrefab(list, "footerCategory", new Vector2(PhoneWidth, 40f)).AddComponent<FooterCategory>();

            // The tutorials' instruction pages, shown by the FTUE background (the free songs' one has a button).
            foreach (string page in new[] { "FTUEInstructions", "FTUEInstructionsFreeSongs" })
            {
                GameObject go = Child(coverFlow.gameObject, page);
                go.SetActive(false);
                go.AddComponent<FTUEExtraInfo>();
                Label(go, "Text");
                if (page == "FTUEInstructionsFreeSongs") { Child(go, "Button").AddComponent<Button>(); }
            }
        }

        /// <summary>
        /// The expanded cover: cover image, artist and title in their text scrollers, stats, the
        /// favourite button, the zone that takes taps on the card, the video preview and the
        /// full-screen video container (tagged, its first child shown in full screen).
        /// </summary>
        private static void CoverExpandData(GameObject canvas, List<Component> components)
        {
            CoverExpandView expand = canvas.GetComponentInChildren<CoverExpandView>(true);
            GameObject cover = Child(expand.gameObject, "_coverImage");
            cover.AddComponent<CanvasGroup>();
            cover.AddComponent<AspectRatioFitter>();
            SceneData.Set(expand, "_coverImage", cover.AddComponent<RawImage>());
            foreach (string part in new[] { "Artist", "Song" })
            {
                TextScroller scroller = Child(expand.gameObject, "_textScroller" + part).AddComponent<TextScroller>();
                ((RectTransform)scroller.transform).sizeDelta = new Vector2(800f, 60f);
                LocalizedText label = Label(scroller.gameObject, part == "Artist" ? "_artistName" : "_songName");
                scroller.ScrolledText = label.GetComponent<Text>();
                SceneData.Set(expand, "_textScroller" + part, scroller);
                SceneData.Set(expand, part == "Artist" ? "_artistName" : "_songName", label);
            }
            GameObject stats = Child(expand.gameObject, "_statsContainer");
            stats.AddComponent<Animator>();
            SceneData.Set(expand, "_statsContainer", stats);
            SceneData.Set(expand, "_highscoreText", Child(stats, "_highscoreText").AddComponent<Text>());
            GameObject favorite = Child(expand.gameObject, "_favoriteBtn");
            favorite.AddComponent<Animator>();
            SceneData.Set(expand, "_favoriteBtn", favorite.AddComponent<Button>());
            TouchHoverRectTransform clickZone = Child(expand.gameObject, "_songClickZone").AddComponent<TouchHoverRectTransform>();
            SceneData.Set(expand, "_songClickZone", clickZone);
            components.Add(clickZone);

            GameObject preview = Child(expand.gameObject, "VideoPreviewHandler");
            RenderTexture target = new RenderTexture(512, 288, 0) { name = "_renderTexture" };
            preview.AddComponent<VideoPlayer>().targetTexture = target;
            VideoPreviewHandler handler = preview.AddComponent<VideoPreviewHandler>();
            SceneData.Set(handler, "_renderTexture", target);
            GameObject video = Child(preview, "_textureVideo");
            video.AddComponent<CanvasGroup>();
            // The inline and full-screen pictures show the player's render texture.
            RawImage inline = video.AddComponent<RawImage>();
            inline.texture = target;
            SceneData.Set(handler, "_textureVideo", inline);
            components.Add(handler);

            GameObject fullScreen = Child(expand.gameObject, "FullScreenVideo");
            fullScreen.tag = "FullScreenVideoTag";
            ContainerFullScreenVideo container = fullScreen.AddComponent<ContainerFullScreenVideo>();
            GameObject shown = Child(fullScreen, "Container");
            shown.SetActive(false);
            container._containerFullScreenVideo = (RectTransform)shown.transform;
            GameObject rotate = Child(shown, "fullScreenRotate");
            container.fullScreenRotate = (RectTransform)rotate.transform;
            GameObject fullVideo = Child(rotate, "textureFullScreenVideo");
            fullVideo.AddComponent<CanvasGroup>();
            container.textureFullScreenVideo = fullVideo.AddComponent<RawImage>();
            container.textureFullScreenVideo.texture = target;
            GameObject loadCover = Child(rotate, "loadCoverAlpha");
            loadCover.AddComponent<RawImage>();
            container.loadCoverAlpha = loadCover.AddComponent<CanvasGroup>();
            container.fullscreenBtnOnTexture = Child(rotate, "fullscreenBtnOnTexture").AddComponent<Button>();
        }

        /// <summary>The search view: its grid of results (one row of song items per cell) and the filter's options.</summary>
        private static void SearchData(GameObject canvas, List<Component> components)
        {
            SearchView search = canvas.GetComponentInChildren<SearchView>(true);
            GameObject list = Child(search.gameObject, "_scrollerGridContainer");
            ((RectTransform)list.transform).sizeDelta = new Vector2(PhoneWidth, 1500f);
            EnhancedScroller scroller = Scroller(list, false, 20f);
            list.AddComponent<EventTrigger>();
            ScrollerGridContainer grid = list.AddComponent<ScrollerGridContainer>();
            grid.scrollerGridContainer = scroller;
            grid.chooseSongItem = SongItemPrefab(list, "chooseSongItem", components);
            GameObject row = CellPrefab(list, "gridContainerPrefab", new Vector2(PhoneWidth, SongItemSize));
            HorizontalLayoutGroup rowLayout = row.AddComponent<HorizontalLayoutGroup>();
            rowLayout.spacing = 20f;
            rowLayout.padding = new RectOffset(20, 20, 0, 0);
            grid.gridContainerPrefab = row.AddComponent<GridContainer>();
            SceneData.Set(grid.gridContainerPrefab, "_chooseSongItemPrefab", grid.chooseSongItem);
            SceneData.Set(search, "_scrollerGridContainer", grid);
            components.Add(grid);

            Dropdown filter = Child(search.gameObject, "_dropDownFilter").AddComponent<Dropdown>();
            SceneData.DefaultParts(filter);
            filter.AddOptions(new List<string> { "All songs", "Never played", "Near a reward" });
            filter.RefreshShownValue();
            SceneData.Set(search, "_dropDownFilter", filter);
        }

        /// <summary>
        /// A scroller over its content (the object's first child), its ScrollRect added first as
        /// the scroller requires one; a row's is the ScrollRectEx that hands vertical drags on.
        /// </summary>
        private static EnhancedScroller Scroller(GameObject go, bool horizontal, float spacing)
        {
            ScrollRect scrollRect = horizontal ? go.AddComponent<ScrollRectEx>() : go.AddComponent<ScrollRect>();
            RectTransform content = (RectTransform)Child(go, "Container").transform;
            HorizontalOrVerticalLayoutGroup layout = horizontal ? (HorizontalOrVerticalLayoutGroup)content.gameObject.AddComponent<HorizontalLayoutGroup>() : content.gameObject.AddComponent<VerticalLayoutGroup>();
            layout.spacing = spacing;
            scrollRect.content = content;
            scrollRect.horizontal = horizontal;
            scrollRect.vertical = !horizontal;
            EnhancedScroller scroller = go.AddComponent<EnhancedScroller>();
            scroller.scrollDirection = horizontal ? EnhancedScroller.ScrollDirectionEnum.Horizontal : EnhancedScroller.ScrollDirectionEnum.Vertical;
            return scroller;
        }

        private static GameObject CellPrefab(GameObject owner, string name, Vector2 size)
        {
            GameObject go = Child(owner, name);
            EngineLoop.MarkAsPrefab(go);
            ((RectTransform)go.transform).sizeDelta = size;
            return go;
        }

        /// <summary>
        /// A song item: cover, title, artist, stats (best score and stars, hidden until played),
        /// badges, favourite icon (hidden until favourite) and the thumb button, which reports
        /// pointer down.
        /// </summary>
        private static ChooseSongItem SongItemPrefab(GameObject owner, string name, List<Component> components)
        {
            GameObject go = CellPrefab(owner, name, new Vector2(SongItemSize, SongItemSize));
            ChooseSongItem item = go.AddComponent<ChooseSongItem>();
            SceneData.Set(item, "_songName", Label(go, "_songName"));
            Text artist = Child(go, "_artistName").AddComponent<Text>();
            ((RectTransform)artist.transform).sizeDelta = new Vector2(SongItemSize, 40f);
            SceneData.Set(item, "_artistName", artist);
            // The cover picture and the favourite icon are under the button: an empty item hides
            // the button, and them with it.
            GameObject button = Child(go, "_button");
            SceneData.Set(item, "_thumbImg", Child(button, "_thumbImg").AddComponent<RawImage>());
            RawImage favorite = Child(button, "_favoriteIcon").AddComponent<RawImage>();
            favorite.texture = new Texture2D(4, 4) { name = "favorite" };
            favorite.gameObject.SetActive(false);
            SceneData.Set(item, "_favoriteIcon", favorite);
            GameObject stats = Child(go, "_statsContainer");
            stats.SetActive(false);
            SceneData.Set(item, "_statsContainer", stats);
            SceneData.Set(item, "_bestScore", Child(stats, "_bestScore").AddComponent<Text>());
            SceneData.Set(item, "_bestStars", Child(stats, "_bestStars").AddComponent<RawImage>());
            button.AddComponent<IPointDownHandlerEvent>();
            SceneData.Set(item, "_button", button.AddComponent<Button>());
            components.Add(item);
            return item;
        }
    }
}
