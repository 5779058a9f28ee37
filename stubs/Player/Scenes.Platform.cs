// Scene data of the platform services (what the editor would have saved): the cast device list's
// row prefab, the cast disconnect dialog's toggle, and scene "Ipad", the tablet's second screen.
using System.Collections.Generic;
using Localization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using WelsaRix;

namespace PlayerHost
{
    public static partial class Scenes
    {
        static partial void PlatformData(GameObject core, GameObject canvas, List<Component> components)
        {
            // One row of the cast device list: the device's name and status, and the button that picks it.
            CastListDialogPopUp castList = canvas.GetComponentInChildren<CastListDialogPopUp>(true);
            GameObject row = SceneData.Prefab(castList, "listElementPrefab", typeof(CastListButton));
            CastListButton rowButton = row.GetComponent<CastListButton>();
            rowButton.nameLabel = Child(row, "nameLabel").AddComponent<Text>();
            rowButton.statusLabel = Child(row, "statusLabel").AddComponent<Text>();
            rowButton.button = Child(row, "button").AddComponent<Button>();

            // The cast disconnect dialog's toggle is saved on: only turning it off disconnects.
            CastDisconnectDialogPopup castDisconnect = canvas.GetComponentInChildren<CastDisconnectDialogPopup>(true);
            Toggle disconnectToggle = Child(castDisconnect.gameObject, "_disconnectToggle").AddComponent<Toggle>();
            disconnectToggle.gameObject.AddComponent<Animator>();
            SceneData.DefaultParts(disconnectToggle);
            disconnectToggle.isOn = true;
            SceneData.Set(castDisconnect, "_disconnectToggle", disconnectToggle);
        }

        /// <summary>
        /// Scene "Ipad", loaded by the splash on a tablet-sized screen: the second screen (its web
        /// view shows the game's web page), its loading text, and the error popup with its retry
        /// button shown when the page's host can't be reached.
        /// </summary>
        public static void BuildIpad()
        {
            new GameObject("LocalizationManager").AddComponent<LocalizationManager>();
            new GameObject("EventSystem").AddComponent<EventSystem>();

            GameObject root = new GameObject("SecondScreen");
            SecondScreen screen = root.AddComponent<SecondScreen>();
            GameObject loading = LocalizedLabel(root, "_loadingText", 2682).gameObject;
            loading.SetActive(false);
            SceneData.Set(screen, "_loadingText", loading);
            SceneData.Set(screen, "_TabletView", Child(root, "_TabletView"));
            GameObject popup = Child(root, "_errorPopup");
            SceneData.Set(screen, "_errorPopup", popup);
            SceneData.Set(screen, "_headerText", LocalizedLabel(popup, "_headerText", 3138));
            SceneData.Set(screen, "_bodyText", LocalizedLabel(popup, "_bodyText", 3432));
            GameObject retry = Child(popup, "_retryButton");
            retry.AddComponent<Button>();
            LocalizedLabel(retry, "Label", 2759);
            SceneData.Set(screen, "_retryButton", retry);
            SceneData.Prefab(screen, "webViewObj", typeof(UniWebView));
            SceneData.Fill(screen);
        }

        private static LocalizedText LocalizedLabel(GameObject parent, string name, int locId)
        {
            LocalizedText text = Label(parent, name);
            SceneData.Set(text, "_locId", locId);
            return text;
        }
    }
}
