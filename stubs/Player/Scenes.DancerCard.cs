// Scene data of the dancer card part (what the editor would have saved): the mini dancer card in
// the header's dancer card button, the dancer card popup with its stat cards, the edit popup with
// its name field, avatar and flag grids, and the host's card in the cover flow's slave panel.
using System;
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using Localization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using WelsaRix;

namespace PlayerHost
{
    public static partial class Scenes
    {
        static partial void DancerCardData(GameObject core, GameObject canvas, List<Component> components)
        {
            // The mini dancer card shows with the header, inside its dancer card button.
            HeaderView header = canvas.GetComponentInChildren<HeaderView>(true);
            GameObject slot = Path(header.gameObject, "_dancerCardButton");
            SceneData.Set(header, "_dancerCardButton", slot.GetComponent<RectTransform>());
            HeaderMiniDancerCardView mini = canvas.GetComponentInChildren<HeaderMiniDancerCardView>(true);
            mini.transform.SetParent(slot.transform, false);
            mini.gameObject.SetActive(true);
            PlayerProfile(mini.gameObject);
            SceneData.Set(mini, "_avatarImage", mini.transform.Find("Avatar").GetComponent<RawImage>());
            SceneData.Set(mini, "_playerName", mini.transform.Find("Name").GetComponent<Text>());

            // The dancer card: the player's profile, then the stat cards.
            DancerCardPopup popup = canvas.GetComponentInChildren<DancerCardPopup>(true);
            PlayerProfile(Child(popup.gameObject, "Profile"));
            foreach (Type card in new[] { typeof(AverageScoreDancerCard), typeof(kCalBurnedDancerCard), typeof(BiggestGroupDancerCard),
                typeof(SongsTotalContainer), typeof(StarsTotalContainer), typeof(HighScoreDancerCard), typeof(LatestDancesDancerCard) })
            {
                components.Add(Child(popup.gameObject, card.Name).AddComponent(card));
            }
            HighScoreDancerCard highScore = popup.GetComponentInChildren<HighScoreDancerCard>(true);
            SceneData.Set(popup, "_highScoreDancerCard", highScore);
            LatestDancesDancerCard latestDances = popup.GetComponentInChildren<LatestDancesDancerCard>(true);
            SceneData.Set(popup, "_latestDancesDancerCard", latestDances);
            GameObject row = Child(latestDances.gameObject, "prefabLatestDance");
            EngineLoop.MarkAsPrefab(row);
            LatestDanceItem item = row.AddComponent<LatestDanceItem>();
            item.date = Child(row, "date").AddComponent<Text>();
            item.songTitle = Child(row, "songTitle").AddComponent<Text>();
            item.ranking = LocText(row, "ranking");
            item.score = Child(row, "score").AddComponent<Text>();
            latestDances.prefabLatestDance = item;

            // The edit popup: its profile preview, the avatar and flag tabs and their grids.
            EditDancerCardPopupView edit = canvas.GetComponentInChildren<EditDancerCardPopupView>(true);
            GameObject preview = PlayerProfile(Child(edit.gameObject, "Profile"));
            Animator avatarPreview = preview.transform.Find("Avatar").gameObject.AddComponent<Animator>();
            Animator flagPreview = preview.transform.Find("Flag").gameObject.AddComponent<Animator>();
            ToggleGroup tabs = Child(edit.gameObject, "Tabs").AddComponent<ToggleGroup>();
            foreach (string tab in new[] { "_avatarToggle", "_flagToggle" })
            {
                GameObject go = Child(edit.gameObject, tab);
                go.AddComponent<Animator>();
                Toggle toggle = go.AddComponent<Toggle>();
                SceneData.DefaultParts(toggle);
                toggle.group = tabs;
                SceneData.Set(edit, tab, toggle);
            }

            GameObject gridPrefab = Child(edit.gameObject, "GridContainerEditDC");
            EngineLoop.MarkAsPrefab(gridPrefab);
            gridPrefab.AddComponent<HorizontalLayoutGroup>();
            GridContainerEditDC grid = gridPrefab.AddComponent<GridContainerEditDC>();
            AvatarItem avatarItem = Cell(edit.gameObject, "AvatarItem").AddComponent<AvatarItem>();
            FlagItem flagItem = Cell(edit.gameObject, "FlagItem").AddComponent<FlagItem>();
            SceneData.Set(grid, "_avatarItemPrefab", avatarItem);
            SceneData.Set(grid, "_flagItemPrefab", flagItem);
            components.Add(avatarItem);
            components.Add(flagItem);

            GameObject avatarGrid = Child(edit.gameObject, "_avatarGrid");
            SceneData.Set(edit, "_avatarGrid", avatarGrid);
            ScrollerEditDCAvatar avatars = avatarGrid.AddComponent<ScrollerEditDCAvatar>();
            avatars.scrollerGridContainer = GridScroller(avatarGrid);
            avatars.gridContainerPrefab = grid;
            avatars.avatarPrefab = avatarItem.gameObject;
            SceneData.Set(avatars, "_avatarAnimator", avatarPreview);
            SceneData.Set(avatars, "_animatorEditDC", edit.GetComponent<Animator>());

            GameObject flagGrid = Child(edit.gameObject, "_flagGrid");
            SceneData.Set(edit, "_flagGrid", flagGrid);
            ScrollerEditDCFlag flags = flagGrid.AddComponent<ScrollerEditDCFlag>();
            flags.scrollerGridContainer = GridScroller(flagGrid);
            flags.gridContainerPrefab = grid;
            flags.flagPrefab = flagItem.gameObject;
            SceneData.Set(flags, "_flagAnimator", flagPreview);
            SceneData.Set(flags, "_animatorEditDC", edit.GetComponent<Animator>());
            flagGrid.SetActive(false);

            // The host's card in the cover flow's slave panel (the panel a player who is not the
            // host sees).
            CoverFlowView cover = canvas.GetComponentInChildren<CoverFlowView>(true);
            GameObject slave = Path(cover.gameObject, "_slaveAnimator");
            SceneData.Set(cover, "_slaveAnimator", slave.GetComponent<Animator>() ?? slave.AddComponent<Animator>());
            GameObject host = Child(slave, "MasterCard");
            Child(host, "Frame").AddComponent<Image>();
            host.transform.Find("Frame").gameObject.AddComponent<MasterColor>();
            Child(host, "Avatar").AddComponent<MasterAvatar>();
            Labelled<MasterName>(host, "Name");
            Labelled<MasterLevel>(host, "Level");
            Child(host, "Flag").AddComponent<MasterFlag>();
        }

        /// <summary>
        /// The player's own card: avatar, name, level, flag, the VIP and host badges and the
        /// player's colour, each a child carrying the component that keeps it up to date.
        /// </summary>
        private static GameObject PlayerProfile(GameObject parent)
        {
            Child(parent, "Avatar").AddComponent<RawImage>();
            parent.transform.Find("Avatar").gameObject.AddComponent<GetAvatarSongOrPlayer>();
            Labelled<PlayerName>(parent, "Name");
            Child(parent, "Level").AddComponent<PlayerLevel>();
            Child(parent, "Flag").AddComponent<PlayerFlag>();
            Child(parent, "VIPBadge").AddComponent<PlayerVIP>();
            Child(parent, "HostBadge").AddComponent<PlayerMaster>();
            Child(parent, "Colour").AddComponent<Image>();
            parent.transform.Find("Colour").gameObject.AddComponent<PlayerColor>();
            return parent;
        }

        /// <summary>A text shown through a LocalizedText, then the component that sets it.</summary>
        private static void Labelled<T>(GameObject parent, string name) where T : Component
        {
            LocText(parent, name).gameObject.AddComponent<T>();
        }

        private static LocalizedText LocText(GameObject parent, string name)
        {
            return Child(parent, name).AddComponent<LocalizedText>();
        }

        /// <summary>A cell prefab of the grids: a button the size of one item.</summary>
        private static GameObject Cell(GameObject parent, string name)
        {
            GameObject go = Child(parent, name);
            EngineLoop.MarkAsPrefab(go);
            go.AddComponent<Button>();
            go.GetComponent<RectTransform>().sizeDelta = new Vector2(100f, 100f);
            return go;
        }

        /// <summary>The scroller of a grid: six items a row, rows one under the other.</summary>
        private static EnhancedScroller GridScroller(GameObject grid)
        {
            grid.GetComponent<RectTransform>().sizeDelta = new Vector2(600f, 400f);
            GameObject go = Child(grid, "Scroller");
            go.GetComponent<RectTransform>().sizeDelta = new Vector2(600f, 400f);
            ScrollRect scroll = go.AddComponent<ScrollRect>();
            SceneData.DefaultParts(scroll);
            scroll.content.gameObject.AddComponent<VerticalLayoutGroup>();
            go.AddComponent<EventTrigger>();
            return go.AddComponent<EnhancedScroller>();
        }
    }
}
