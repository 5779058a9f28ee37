// The scenes of the app, built in code: what the editor would have saved. Each scene is a set of
// GameObjects carrying the real components of src/; SceneData fills their object references.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using WelsaRix;

namespace PlayerHost
{
    public static class Scenes
    {
        public static void Register(PhoneOptions options)
        {
            SceneManager.Builders["Splash"] = BuildSplash;
            SceneManager.Builders["Main"] = BuildMain;
        }

        /// <summary>The splash: one image showing the splash pictures in turn (blank placeholders).</summary>
        public static void BuildSplash()
        {
            GameObject splash = new GameObject("Splash");
            SplashScreen screen = splash.AddComponent<SplashScreen>();
            SceneData.Fill(screen);
            SceneData.Set(screen, "_splashImages", new[] { SceneData.BlankSprite("splash_1"), SceneData.BlankSprite("splash_2") });
        }

        public static void BuildMain()
        {
            new GameObject("EventSystem").AddComponent<EventSystem>();
            GameObject canvas = new GameObject("Canvas");
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<CanvasScaler>();
        }
    }
}
