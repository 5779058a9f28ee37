// Stand-in for the Unity player's loop: the objects of the loaded scenes, the life-cycle messages
// in Unity's order (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy),
// coroutines, Invoke, deferred Destroy and scene switches. The Player program calls Frame().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private class State
        {
            public bool Awoken;
            public bool Started;
            public bool EnableCalled;
        }

        private class Invocation
        {
            public MonoBehaviour Target;
            public string Method;
            public double Time;
            public float Repeat;
        }

        private static readonly List<GameObject> s_roots = new List<GameObject>();
        private static readonly Dictionary<Component, State> s_states = new Dictionary<Component, State>();
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly List<Invocation> s_invokes = new List<Invocation>();
        private static readonly List<KeyValuePair<Object, double>> s_toDestroy = new List<KeyValuePair<Object, double>>();
        private static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();
        private static List<Component> s_loading;
        private static double s_fixedTime;

        /// <summary>Exceptions thrown by scripts during callbacks; logged, and kept for tests to read.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        public static double Now { get; private set; }
        public static float DeltaTime { get; private set; }
        public static int FrameCount { get; private set; }
        public static float FixedStep = 0.02f;

        /// <summary>Puts the loop back to its first state: no objects, clock at zero.</summary>
        public static void Reset()
        {
            s_roots.Clear();
            s_states.Clear();
            s_coroutines.Clear();
            s_invokes.Clear();
            s_toDestroy.Clear();
            Exceptions.Clear();
            s_loading = null;
            Now = 0;
            s_fixedTime = 0;
            FrameCount = 0;
            DeltaTime = 0;
            SceneManagement.SceneManager.ResetScenes();
            Application.InBackground = false;
            Application.OpenedUrls.Clear();
            AudioSource.Played.Clear();
        }

        /// <summary>Makes an object stand as a prefab: it does not run, and Instantiate copies it as running objects.</summary>
        public static void MarkAsPrefab(GameObject go) { go._prefab = true; }

        internal static void Register(GameObject go) { if (!s_roots.Contains(go)) { s_roots.Add(go); } }

        internal static void Unregister(GameObject go) { s_roots.Remove(go); }

        public static IEnumerable<GameObject> Roots() { return s_roots.Where(r => !r._destroyed).ToArray(); }

        public static IEnumerable<GameObject> AllGameObjects()
        {
            List<GameObject> all = new List<GameObject>();
            foreach (GameObject root in Roots()) { Walk(root, all); }
            return all;
        }

        private static void Walk(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform c in go.transform.Children.ToArray()) { Walk(c.gameObject, all); }
        }

        private static IEnumerable<Component> Behaviours(GameObject go)
        {
            List<GameObject> all = new List<GameObject>();
            Walk(go, all);
            return all.SelectMany(g => g.Components.ToArray()).Where(c => c is Behaviour).ToArray();
        }

        // ---- scene loading: components added while loading wake up together at the end ----

        public static void BeginLoad() { s_loading = new List<Component>(); }

        public static void EndLoad()
        {
            List<Component> loaded = s_loading;
            s_loading = null;
            foreach (Component c in loaded) { Woken(c); }
        }

        internal static void SetActiveSilently(GameObject go, bool value)
        {
            if (go.activeSelf != value)
            {
                List<Component> keep = s_loading;
                s_loading = keep ?? new List<Component>();
                go.SetActive(value);
                s_loading = keep;
            }
        }

        // ---- life cycle ----

        private static State StateOf(Component c)
        {
            if (!s_states.TryGetValue(c, out State s)) { s = new State(); s_states[c] = s; }
            return s;
        }

        internal static void ResetComponentState(Component c) { s_states.Remove(c); c._destroyed = false; }

        internal static void Added(Component c)
        {
            if (s_loading != null) { s_loading.Add(c); return; }
            Woken(c);
        }

        internal static void Instantiated(GameObject root)
        {
            if (s_loading != null) { s_loading.AddRange(Behaviours(root)); return; }
            foreach (Component c in Behaviours(root)) { Woken(c); }
        }

        private static void Woken(Component c)
        {
            if (c._destroyed || !(c is Behaviour b) || !c.gameObject.activeInHierarchy) { return; }
            State s = StateOf(c);
            if (!s.Awoken)
            {
                s.Awoken = true;
                Call(c, "Awake");
            }
            if (b.enabled && !s.EnableCalled && !c._destroyed && c.gameObject.activeInHierarchy)
            {
                s.EnableCalled = true;
                Call(c, "OnEnable");
            }
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            if (s_loading != null) { return; }
            foreach (Component c in Behaviours(go))
            {
                if (active) { Woken(c); }
                else { Disabled(c); }
            }
        }

        internal static void EnabledChanged(Behaviour b, bool enabled)
        {
            if (s_loading != null) { return; }
            if (enabled) { Woken(b); }
            else { Disabled(b); }
        }

        private static void Disabled(Component c)
        {
            State s = StateOf(c);
            if (s.EnableCalled)
            {
                s.EnableCalled = false;
                Call(c, "OnDisable");
            }
            if (c is MonoBehaviour mb && !c.gameObject.activeInHierarchy) { StopAllCoroutines(mb); }
        }

        internal static void ScheduleDestroy(Object obj, float t) { s_toDestroy.Add(new KeyValuePair<Object, double>(obj, Now + t)); }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) { return; }
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.Children.ToArray()) { DestroyNow(child.gameObject); }
                foreach (Component c in go.Components.ToArray()) { DestroyComponent(c); }
                go._destroyed = true;
                if (go.transform.parent != null) { go.transform.parent.Children.Remove(go.transform); }
                s_roots.Remove(go);
            }
            else if (obj is Transform tr) { DestroyNow(tr.gameObject); }
            else if (obj is Component comp)
            {
                DestroyComponent(comp);
                comp.gameObject.Components.Remove(comp);
            }
            else { obj._destroyed = true; }
        }

        private static void DestroyComponent(Component c)
        {
            if (c._destroyed) { return; }
            if (c is Behaviour)
            {
                State s = StateOf(c);
                if (s.EnableCalled) { s.EnableCalled = false; Call(c, "OnDisable"); }
                if (s.Awoken) { Call(c, "OnDestroy"); }
                if (c is MonoBehaviour mb) { StopAllCoroutines(mb); CancelInvoke(mb, null); }
            }
            c._destroyed = true;
            s_states.Remove(c);
        }

        /// <summary>Sends a message to every live behaviour (OnApplicationPause, OnApplicationQuit, ...).</summary>
        public static void Broadcast(string message, params object[] args)
        {
            foreach (GameObject root in Roots())
            {
                foreach (Component c in Behaviours(root)) { if (c.gameObject.activeInHierarchy) { Call(c, message, args); } }
            }
        }

        // ---- the frame ----

        /// <summary>Runs one frame that lasts dt seconds.</summary>
        public static void Frame(float dt)
        {
            DeltaTime = dt;
            Now += dt;
            FrameCount++;
            Input.BeginFrame();
            // Runs as many fixed steps as fit into the elapsed time, with no cap. Unity limits the
            // catch-up by Time.maximumDeltaTime. For example, a 1-second frame with FixedStep 0.02
            // runs FixedUpdate 50 times here.
            while (s_fixedTime + FixedStep <= Now)
            {
                s_fixedTime += FixedStep;
                ForEachRunning("FixedUpdate", false);
            }
            ForEachRunning("Update", true);
            RunCoroutines(false);
            RunInvokes();
            ForEachRunning("LateUpdate", false);
            RunCoroutines(true);
            foreach (KeyValuePair<Object, double> d in s_toDestroy.Where(d => d.Value <= Now).ToArray())
            {
                s_toDestroy.Remove(d);
                DestroyNow(d.Key);
            }
            SceneManagement.SceneManager.LoadPending();
        }

        private static void ForEachRunning(string message, bool startFirst)
        {
            foreach (GameObject root in Roots())
            {
                foreach (Component c in Behaviours(root))
                {
                    if (c._destroyed || !((Behaviour)c).isActiveAndEnabled) { continue; }
                    State s = StateOf(c);
                    if (!s.Awoken) { continue; }
                    if (!s.Started)
                    {
                        // A behaviour that has not started skips the FixedUpdate and LateUpdate
                        // passes and gets Start only in the Update pass. In Unity, Start runs
                        // before the first FixedUpdate, so a new behaviour misses its FixedUpdate
                        // for the frame here.
                        if (!startFirst) { continue; }
                        s.Started = true;
                        Call(c, "Start");
                        if (c._destroyed || !((Behaviour)c).isActiveAndEnabled) { continue; }
                    }
                    Call(c, message);
                }
            }
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + ":" + name;
            if (s_methods.TryGetValue(key, out MethodInfo m)) { return m; }
            for (Type t = type; t != null && m == null; t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            }
            s_methods[key] = m;
            return m;
        }

        private static void Call(Component c, string message, params object[] args)
        {
            MethodInfo m = FindMethod(c.GetType(), message);
            if (m == null) { return; }
            try
            {
                object[] callArgs = m.GetParameters().Length == 0 ? null : args.Length == 0 ? new object[m.GetParameters().Length] : args;
                object result = m.Invoke(c, callArgs);
                if (result is IEnumerator routine && c is MonoBehaviour mb) { StartCoroutine(mb, routine); }
            }
            catch (TargetInvocationException e) { Report(e.InnerException); }
        }

        internal static void CallMessage(MonoBehaviour mb, string message, object value)
        {
            if (value == null) { Call(mb, message); } else { Call(mb, message, value); }
        }

        public static void Report(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine(owner, routine);
            if (routine == null) { co.Done = true; return co; }
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                co.Done = true;
                return co;
            }
            s_coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, object routine)
        {
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                if (co.Owner != owner) { continue; }
                if (routine == co || co.Stack.Contains(routine as IEnumerator) || (routine is string s && co.Name == s)) { Finish(co); }
            }
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in s_coroutines.Where(c => c.Owner == owner).ToArray()) { Finish(co); }
        }

        private static void Finish(Coroutine co)
        {
            co.Done = true;
            s_coroutines.Remove(co);
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                if (co.Done || co.Owner._destroyed) { Finish(co); continue; }
                if (co.StartedFrame == FrameCount && !endOfFrame) { continue; }
                if ((co.Waiting is WaitForEndOfFrame) != endOfFrame) { continue; }
                if (IsWaiting(co)) { continue; }
                Step(co);
            }
        }

        private static bool IsWaiting(Coroutine co)
        {
            object w = co.Waiting;
            switch (w)
            {
                case null: return false;
                case WaitForSeconds s: return Now < co.WaitUntilTime;
                case WaitForSecondsRealtime r: return Now < co.WaitUntilTime;
                case CustomYieldInstruction c: return c.keepWaiting;
                case Coroutine other: return !other.Done;
                case AsyncOperation op: return !op.isDone;
                // WaitForFixedUpdate and other unknown yields land here and stop waiting at once,
                // so the coroutine resumes after Update. Unity resumes a WaitForFixedUpdate after
                // the next FixedUpdate.
                default: return false;
            }
        }

        private static void Step(Coroutine co)
        {
            co.StartedFrame = FrameCount;
            while (co.Stack.Count > 0)
            {
                IEnumerator top = co.Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Report(e); Finish(co); return; }
                if (co.Done) { return; }
                if (!more) { co.Stack.Pop(); continue; }
                object current = top.Current;
                if (current is IEnumerator nested) { co.Stack.Push(nested); continue; }
                co.Waiting = current;
                if (current is WaitForSeconds s) { co.WaitUntilTime = Now + s.Seconds; }
                else if (current is WaitForSecondsRealtime r) { co.WaitUntilTime = Now + r.waitTime; }
                return;
            }
            Finish(co);
        }

        // ---- Invoke ----

        internal static void Invoke(MonoBehaviour target, string method, float time, float repeat)
        {
            s_invokes.Add(new Invocation { Target = target, Method = method, Time = Now + time, Repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour target, string method)
        {
            s_invokes.RemoveAll(i => i.Target == target && (method == null || i.Method == method));
        }

        internal static bool IsInvoking(MonoBehaviour target, string method) { return s_invokes.Any(i => i.Target == target && i.Method == method); }

        private static void RunInvokes()
        {
            foreach (Invocation i in s_invokes.Where(i => i.Time <= Now).ToArray())
            {
                if (i.Repeat > 0) { i.Time += i.Repeat; } else { s_invokes.Remove(i); }
                if (i.Target && i.Target.isActiveAndEnabled) { Call(i.Target, i.Method); }
            }
        }

        /// <summary>Destroys every root object not kept by DontDestroyOnLoad (a scene switch).</summary>
        internal static void UnloadScene()
        {
            foreach (GameObject root in Roots().Where(r => !r._dontDestroy).ToArray()) { DestroyNow(root); }
        }
    }
}
