// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvents that call their
// listeners for real.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    public enum PersistentListenerMode { EventDefined, Void, Object, Int, Float, String, Bool }

    public abstract class UnityEventBase
    {
        /// <summary>
        /// In this stub there are never persistent listeners: the count is always 0, method names
        /// are empty and targets are null, while Unity reports the listeners set up in the
        /// Inspector; only listeners added with AddListener run here.
        /// </summary>
        public int GetPersistentEventCount() { return 0; }
        public string GetPersistentMethodName(int index) { return string.Empty; }
        public Object GetPersistentTarget(int index) { return null; }
        public abstract void RemoveAllListeners();
        /// <summary>
        /// Does nothing here; in Unity it switches a persistent listener off or limits it to editor
        /// or runtime calls.
        /// </summary>
        public void SetPersistentListenerState(int index, UnityEventCallState state) { }
    }

    public enum UnityEventCallState { Off, EditorAndRuntime, RuntimeOnly }

    public abstract class UnityEventList<TAction> : UnityEventBase where TAction : Delegate
    {
        protected readonly List<TAction> Listeners = new List<TAction>();
        public void AddListener(TAction call) { Listeners.Add(call); }
        public void RemoveListener(TAction call) { Listeners.Remove(call); }
        public override void RemoveAllListeners() { Listeners.Clear(); }
        public int ListenerCount { get { return Listeners.Count; } }
    }

    [Serializable]
    public class UnityEvent : UnityEventList<UnityAction>
    {
        public void Invoke() { foreach (UnityAction a in Listeners.ToArray()) { a(); } }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventList<UnityAction<T0>>
    {
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Listeners.ToArray()) { a(arg0); } }
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1> : UnityEventList<UnityAction<T0, T1>>
    {
        public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> a in Listeners.ToArray()) { a(arg0, arg1); } }
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1, T2> : UnityEventList<UnityAction<T0, T1, T2>>
    {
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (UnityAction<T0, T1, T2> a in Listeners.ToArray()) { a(arg0, arg1, arg2); } }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public bool isLoaded { get { return name != null; } }
        public bool IsValid() { return name != null; }
    }

    /// <summary>Scenes are built in code by the Player: each name maps to a builder it registers.</summary>
    public static class SceneManager
    {
        public static readonly Dictionary<string, Action> Builders = new Dictionary<string, Action>();
        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        private static Scene s_active;
        private static string s_pending;
        public static readonly List<string> LoadRequests = new List<string>();

        public static Scene GetActiveScene() { return s_active; }

        public static int sceneCount { get { return s_active.name == null ? 0 : 1; } }

        /// <summary>Like the engine, the switch happens at the end of the current frame.</summary>
        public static void LoadScene(string sceneName)
        {
            LoadRequests.Add(sceneName);
            s_pending = sceneName;
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadScene(sceneName); }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            LoadScene(sceneName);
            AsyncOperation op = new AsyncOperation();
            sceneLoaded += Done;
            void Done(Scene s, LoadSceneMode m) { sceneLoaded -= Done; op.Complete(); }
            return op;
        }

        internal static void ResetScenes()
        {
            s_active = new Scene();
            s_pending = null;
            LoadRequests.Clear();
        }

        /// <summary>Builds a scene now (the Player's first scene, or a pending switch).</summary>
        public static void LoadNow(string sceneName)
        {
            if (!Builders.TryGetValue(sceneName, out Action build))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            EngineLoop.UnloadScene();
            s_active = new Scene { name = sceneName, buildIndex = s_active.buildIndex + 1 };
            EngineLoop.BeginLoad();
            build();
            EngineLoop.EndLoad();
            Debug.Log("Scene loaded: " + sceneName);
            sceneLoaded?.Invoke(s_active, LoadSceneMode.Single);
        }

        internal static void LoadPending()
        {
            if (s_pending == null) { return; }
            string name = s_pending;
            s_pending = null;
            LoadNow(name);
        }
    }
}

namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsTrue(bool condition) { if (!condition) { Debug.LogError("Assertion failed"); } }
        public static void IsTrue(bool condition, string message) { if (!condition) { Debug.LogError(message); } }
        public static void IsFalse(bool condition) { IsTrue(!condition); }
        public static void IsFalse(bool condition, string message) { IsTrue(!condition, message); }
        public static void IsNotNull(object value) { IsTrue(value != null); }
        public static void IsNotNull(object value, string message) { IsTrue(value != null, message); }
        public static void IsNull(object value) { IsTrue(value == null); }
        public static void AreEqual<T>(T expected, T actual) { IsTrue(Equals(expected, actual)); }
        public static void AreEqual<T>(T expected, T actual, string message) { IsTrue(Equals(expected, actual), message); }
    }
}
