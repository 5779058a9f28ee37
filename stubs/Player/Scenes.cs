// The scenes of the app, built in code: what the editor would have saved. Each scene is a set of
// GameObjects carrying the real components of src/; SceneData fills their object references.
using System;
using System.Collections.Generic;
using System.Linq;
using Localization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using WelsaRix;

namespace PlayerHost
{
    public static partial class Scenes
    {
        public static void Register(PhoneOptions options)
        {
            // Unity's SceneManager loads scenes saved in the build and has no Builders table; here
            // each scene name maps to a method that makes the scene's objects in code, so a scene
            // holds only what its builder adds.
            SceneManager.Builders["Splash"] = BuildSplash;
            SceneManager.Builders["Main"] = BuildMain;
            SceneManager.Builders["Ipad"] = BuildIpad;
            SceneManager.sceneLoaded -= PopupsFadeOut;
            SceneManager.sceneLoaded += PopupsFadeOut;
        }

        /// <summary>The splash: one image showing the splash pictures in turn (blank placeholders).</summary>
        public static void BuildSplash()
        {
            GameObject splash = new GameObject("Splash");
            SplashScreen screen = splash.AddComponent<SplashScreen>();
            SceneData.Fill(screen);
            SceneData.Set(screen, "_splashImages", new[] { SceneData.BlankSprite("splash_1"), SceneData.BlankSprite("splash_2") });
        }

        /// <summary>
        /// Scene Main: the core object with the app-wide components (AppCoreManager adds the
        /// managers itself), the event system, and the canvas with one child per view. Home is the
        /// only view left active, so it is the one UIManager shows first.
        /// </summary>
        public static void BuildMain()
        {
            GameObject core = new GameObject("AppCoreManager");
            List<Component> components = new List<Component> { core.AddComponent<AppCoreManager>() };
            foreach (Type type in new[] { typeof(LocalizationManager), typeof(ColorToolManager), typeof(AudioManagerScript), typeof(CoroutineManager), typeof(OpenIABManager), typeof(MainNativeActivity) })
            {
                components.Add(Child(core, type == typeof(OpenIABManager) ? "OpenIAB" : type.Name).AddComponent(type));
            }
            foreach (string curve in new[] { "CoinsParticulesCurve1", "CoinsParticulesCurve2" })
            {
                GameObject go = Child(core, curve);
                go.AddComponent<ParticleSystem>();
                components.Add(go.AddComponent<ParticulesCurve>());
            }
            components.Add(Child(core, "UIManager").AddComponent<UIManager>());

            new GameObject("EventSystem").AddComponent<EventSystem>();

            GameObject canvas = new GameObject("Canvas");
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<CanvasScaler>();
            canvas.AddComponent<GraphicRaycaster>();
            IEnumerable<Type> viewTypes = typeof(ControllerView).Assembly.GetTypes()
                .Where(t => t.IsSubclassOf(typeof(ControllerView)) && !t.IsAbstract)
                .OrderBy(t => t.Name, StringComparer.Ordinal);
            foreach (Type type in viewTypes)
            {
                GameObject view = Child(canvas, type.Name);
                view.SetActive(type == typeof(HomeView));
                components.Add(view.AddComponent(type));
                if (view.GetComponent<Animator>() == null) { view.AddComponent<Animator>(); }
            }

            ViewData(core, canvas, components);
            foreach (Component c in components) { SceneData.Fill(c); }
        }

        // The scene data of each part of the app, in Scenes.<Part>.cs.
        static partial void PairingData(GameObject core, GameObject canvas, List<Component> components);
        static partial void SongsData(GameObject core, GameObject canvas, List<Component> components);
        static partial void DanceData(GameObject core, GameObject canvas, List<Component> components);
        static partial void ShopData(GameObject core, GameObject canvas, List<Component> components);
        static partial void DancerCardData(GameObject core, GameObject canvas, List<Component> components);
        static partial void PlatformData(GameObject core, GameObject canvas, List<Component> components);
        static partial void PolishData(GameObject core, GameObject canvas, List<Component> components);

        private static GameObject Path(GameObject root, string path)
        {
            GameObject current = root;
            foreach (string name in path.Split('/'))
            {
                Transform next = current.transform.Find(name);
                current = next != null ? next.gameObject : Child(current, name);
            }
            return current;
        }

        /// <summary>A child carrying a text and the localized text that fills it.</summary>
        private static LocalizedText Label(GameObject parent, string name)
        {
            GameObject go = Child(parent, name);
            go.AddComponent<Text>();
            return go.AddComponent<LocalizedText>();
        }

        /// <summary>
        /// A state of an animator's controller, as the editor saves it: entered by the trigger (or
        /// bool) <paramref name="parameter"/>, showing and hiding the children at the given paths,
        /// its clip raising the events on the object's scripts.
        /// </summary>
        private static AnimatorState State(string parameter, string[] show, string[] hide, params AnimationEvent[] events)
        {
            // Unity's AnimationClip.length is read-only and comes from the clip's curves; here it
            // is set to the time of the clip's last event, or 0 when the state raises no events,
            // so a state with events at 0.1 and 0.4 gets a clip 0.4 long.
            AnimationClip clip = new AnimationClip { name = parameter, length = events.Select(e => e.time).DefaultIfEmpty(0f).Max(), events = events };
            // Unity's AnimatorState carries no trigger name or lists of children to show and hide;
            // here the state itself holds them, and a null list becomes an empty one.
            return new AnimatorState { name = parameter, parameter = parameter, motion = clip, show = show ?? new string[0], hide = hide ?? new string[0] };
        }

        /// <summary>An event of a clip: the method it calls on the object's scripts at that time of the clip.</summary>
        private static AnimationEvent Event(string method, float time, string parameter = null)
        {
            return new AnimationEvent { functionName = method, time = time, stringParameter = parameter };
        }

        private static GameObject Child(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>The children that views look up by name or by component, and the prefabs they copy.</summary>
        private static void ViewData(GameObject core, GameObject canvas, List<Component> components)
        {
            GameObject home = canvas.transform.Find("HomeView").gameObject;
            Child(home, "Rays");
            components.Add(Child(home, "HomeLoading").AddComponent<HomeLoading>());

            GameObject dance = canvas.transform.Find("DanceView").gameObject;
            GameObject stars = Child(dance, "_starsContainer");
            SceneData.Set(dance.GetComponent<DanceView>(), "_starsContainer", stars);
            for (int i = 1; i <= GameRule.GetMaxStar(); i++) { components.Add(Child(stars, "Star" + i).AddComponent<RacelineStar>()); }

            GameObject ftue = canvas.transform.Find("FTUEBackgroundView").gameObject;
            ftue.AddComponent<Canvas>();
            foreach (string part in new[] { "BlockTop", "BlockBottom", "BlockLeft", "BlockRight" }.Concat(Enum.GetNames(typeof(FTUEBackgroundView.ZoneType)))) { Child(ftue, part); }
            Path(canvas, "MetaPopup/Shadow/Plate/Bottom");
            Path(canvas, "HeaderView/CoinGainContainer");

            GenericWebViewPopUp web = canvas.GetComponentInChildren<GenericWebViewPopUp>(true);
            SceneData.Prefab(web, "_webViewObject", typeof(UniWebView));
            Child(web.gameObject, "_closeViewbutton").AddComponent<Button>();
            SceneData.Set(web, "_closeViewbutton", web.transform.Find("_closeViewbutton").gameObject);
            SceneData.Prefab(canvas.GetComponentInChildren<TermsAndPolicyPopUp>(true), "_webViewObject", typeof(UniWebView));

            LobbyView lobby = canvas.GetComponentInChildren<LobbyView>(true);
            GameObject neverAlone = Child(lobby.gameObject, "_neverDanceAloneObj");
            neverAlone.AddComponent<Toggle>();
            SceneData.Set(lobby, "_neverDanceAloneObj", neverAlone);
            TermsAndPolicyPopUp terms = canvas.GetComponentInChildren<TermsAndPolicyPopUp>(true);
            SceneData.Set(terms, "_closeViewbutton", Child(terms.gameObject, "_closeViewbutton"));
            terms.transform.Find("_closeViewbutton").gameObject.AddComponent<Button>();

            OnBoardingView onBoarding = canvas.GetComponentInChildren<OnBoardingView>(true);
            components.Add(SceneData.Prefab(onBoarding, "_deviceItemPrefab", typeof(DeviceItem)).GetComponent<DeviceItem>());
            SceneData.Prefab(onBoarding, "_deviceItemLinePrefab");

            WebViewPopUp settings = canvas.GetComponentInChildren<WebViewPopUp>(true);
            GameObject toggle = SceneData.Prefab(settings, "_togglePrefabObj", typeof(Button));
            GameObject toggleButton = Child(toggle, "TogggleButton");
            toggleButton.AddComponent<Toggle>();
            toggleButton.AddComponent<Animator>();
            Child(toggleButton, "Label").AddComponent<Text>();
            toggleButton.transform.Find("Label").gameObject.AddComponent<LocalizedText>();
            GameObject link = SceneData.Prefab(settings, "_webViewButtonObj", typeof(Button));
            Child(link, "Label").AddComponent<Text>();

            PairingData(core, canvas, components);
            SongsData(core, canvas, components);
            DanceData(core, canvas, components);
            ShopData(core, canvas, components);
            DancerCardData(core, canvas, components);
            PlatformData(core, canvas, components);
            PolishData(core, canvas, components);

            UIManager uiManager = core.GetComponentInChildren<UIManager>();
            Child(uiManager.gameObject, "Loading").AddComponent<Animator>();
            GameObject button = Child(uiManager.gameObject, "genericButton");
            uiManager.genericButton = button.AddComponent<Button>();
            GameObject label = Child(button, "Content");
            label.AddComponent<Animator>();
            label.AddComponent<Text>();
            components.Add(label.AddComponent<LocalizedText>());
        }
    }
}
