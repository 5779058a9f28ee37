// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component,
// Behaviour, MonoBehaviour): a plain in-memory version that the Player drives. Not the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        private static int s_nextId;
        private readonly int _instanceId = ++s_nextId;
        internal bool _destroyed;

        private string _name;
        public virtual string name { get { return _name; } set { _name = value; } }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() { return _instanceId; }

        /// <summary>
        /// Gives the short type name, as "Player (GameObject)"; Unity writes the
        /// namespace-qualified name, as "Player (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        public override bool Equals(object other) { return ReferenceEquals(this, other) || (other == null && _destroyed); }

        public override int GetHashCode() { return _instanceId; }

        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o._destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a._destroyed;
            bool bNull = ReferenceEquals(b, null) || b._destroyed;
            if (aNull || bNull) { return aNull && bNull; }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (!obj) { return; }
            EngineLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) { EngineLoop.DestroyNow(obj); }

        /// <summary>
        /// Here the mark goes on the root of the given object's hierarchy, so passing a child keeps
        /// its whole tree alive; Unity only honours DontDestroyOnLoad for root objects and warns
        /// for others.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) { go.transform.root.gameObject._dontDestroy = true; }
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original, null); }

        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }

        /// <summary>
        /// worldPositionStays is ignored: the call goes the same way as Instantiate(original,
        /// parent), which sets the parent with worldPositionStays false; Unity keeps the copy's
        /// world position when it is true.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent); }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T t = (T)Instantiate((Object)original, null);
            GameObject go = t as GameObject ?? (t as Component)?.gameObject;
            if (go != null) { go.transform.position = position; go.transform.rotation = rotation; }
            return t;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            T t = Instantiate(original, parent);
            GameObject go = t as GameObject ?? (t as Component)?.gameObject;
            if (go != null) { go.transform.position = position; go.transform.rotation = rotation; }
            return t;
        }

        public static Object Instantiate(Object original) { return Instantiate(original, (Transform)null); }

        public static Object Instantiate(Object original, Transform parent)
        {
            if (original is GameObject go) { return Cloner.Clone(go, parent); }
            if (original is Component c)
            {
                GameObject clone = Cloner.Clone(c.gameObject, parent);
                int index = Array.IndexOf(c.gameObject.GetComponents<Component>(), c);
                return clone.GetComponents<Component>()[index];
            }
            Object copy = (Object)original.MemberwiseClone();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object { return FindObjectsOfType(typeof(T), includeInactive).Cast<T>().FirstOrDefault(); }

        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }

        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }

        private static bool IsInPrefab(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent) { if (t.gameObject._prefab) { return true; } }
            return false;
        }

        public static Object[] FindObjectsOfType(Type type) { return FindObjectsOfType(type, false); }

        public static Object[] FindObjectsOfType(Type type, bool includeInactive)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in EngineLoop.AllGameObjects())
            {
                if (!go.activeInHierarchy && !(includeInactive && !IsInPrefab(go))) { continue; }
                if (type.IsInstanceOfType(go)) { found.Add(go); }
                found.AddRange(go.Components.Where(c => type.IsInstanceOfType(c)));
            }
            return found.ToArray();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        internal bool _dontDestroy;
        private bool _activeSelf = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, true) { }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type t in components) { AddComponent(t); }
        }

        internal GameObject(string name, bool register)
        {
            this.name = name;
            Components.Add(new RectTransform { gameObject = this });
            if (register) { EngineLoop.Register(this); }
        }

        public Transform transform { get { return (Transform)Components[0]; } }
        public GameObject gameObject { get { return this; } }
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf { get { return _activeSelf; } }
        public bool activeInHierarchy { get { return _activeSelf && !_prefab && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        /// <summary>A prefab stays out of the running scene; its copies (Instantiate) run.</summary>
        internal bool _prefab;
        public bool isStatic { get; set; }
        /// <summary>
        /// Always the active scene here; in Unity an object reports the scene it belongs to, which
        /// differs for objects kept by DontDestroyOnLoad or loaded additively.
        /// </summary>
        public SceneManagement.Scene scene { get { return SceneManagement.SceneManager.GetActiveScene(); } }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) { return; }
            bool wasActive = activeInHierarchy;
            _activeSelf = value;
            bool isActive = activeInHierarchy;
            if (wasActive != isActive) { EngineLoop.ActiveChanged(this, isActive); }
        }

        public bool CompareTag(string t) { return tag == t; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type) && Components[0].GetType() == type) { return Components[0]; }
            Component c = (Component)Activator.CreateInstance(type, true);
            AttachComponent(c);
            EngineLoop.Added(c);
            return c;
        }

        internal void AttachComponent(Component c)
        {
            c.gameObject = this;
            foreach (RequireComponent req in c.GetType().GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (t != null && !t.IsAbstract && GetComponent(t) == null) { AddComponent(t); }
                }
            }
            Components.Add(c);
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type) { return Components.FirstOrDefault(c => !c._destroyed && type.IsInstanceOfType(c)); }

        public Component GetComponent(string type) { return Components.FirstOrDefault(c => !c._destroyed && c.GetType().Name == type); }

        public T[] GetComponents<T>() { return Components.Where(c => !c._destroyed && c is T).Cast<T>().ToArray(); }

        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        /// <summary>
        /// Without includeInactive, objects switched off under the searched object are skipped; the
        /// state of the searched object's own parents is not looked at (views look up their parts
        /// while still hidden).
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            found.AddRange(GetComponents<T>());
            foreach (Transform child in transform.Children.ToArray()) { Collect(child.gameObject, includeInactive, found); }
            return found.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeSelf) { return; }
            found.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform.Children.ToArray()) { Collect(child.gameObject, includeInactive, found); }
        }

        public T GetComponentInParent<T>() { return GetComponentsInParent<T>().FirstOrDefault(); }

        public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy) { found.AddRange(t.gameObject.GetComponents<T>()); }
            }
            return found.ToArray();
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }

        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }

        /// <summary>
        /// options is not read here; in Unity RequireReceiver makes a message that no component
        /// handles an error.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            foreach (Component c in Components.ToArray())
            {
                if (c is MonoBehaviour mb) { EngineLoop.CallMessage(mb, methodName, value); }
            }
        }

        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            for (Transform t = transform; t != null; t = t.parent) { t.gameObject.SendMessage(methodName, value, options); }
        }

        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (Transform t in transform.GetComponentsInChildren<Transform>(true)) { t.gameObject.SendMessage(methodName, parameter, options); }
        }

        /// <summary>Finds an active object by name, or by a path of names separated by '/'.</summary>
        public static GameObject Find(string name)
        {
            string path = name.TrimStart('/');
            string[] parts = path.Split('/');
            foreach (GameObject root in EngineLoop.Roots())
            {
                if (!root.activeInHierarchy) { continue; }
                if (parts.Length > 1)
                {
                    if (root.name != parts[0]) { continue; }
                    Transform t = root.transform.Find(string.Join("/", parts.Skip(1)));
                    if (t != null && t.gameObject.activeInHierarchy) { return t.gameObject; }
                    continue;
                }
                foreach (Transform t in root.GetComponentsInChildren<Transform>())
                {
                    if (t.name == name) { return t.gameObject; }
                }
            }
            return null;
        }

        public static GameObject FindWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }

        public static GameObject FindGameObjectWithTag(string tag) { return FindWithTag(tag); }

        /// <summary>
        /// A tag that no active object carries gives an empty array here, whatever the tag; Unity
        /// throws when the tag is not defined in its tag list.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return EngineLoop.AllGameObjects().Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject { get { return _gameObject; } internal set { _gameObject = value; } }
        public override string name { get { return _gameObject != null ? _gameObject.name : base.name; } set { if (_gameObject != null) { _gameObject.name = value; } else { base.name = value; } } }
        public Transform transform { get { return _gameObject.transform; } }
        public string tag { get { return _gameObject.tag; } set { _gameObject.tag = value; } }

        public bool CompareTag(string t) { return _gameObject.tag == t; }
        public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return _gameObject.GetComponent(type); }
        public Component GetComponent(string type) { return _gameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return _gameObject.GetComponents<T>(); }
        public void GetComponents<T>(List<T> results) { _gameObject.GetComponents(results); }
        public T GetComponentInChildren<T>() { return _gameObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return _gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return _gameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return _gameObject.GetComponentsInChildren<T>(includeInactive); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { _gameObject.GetComponentsInChildren(includeInactive, results); }
        public T GetComponentInParent<T>() { return _gameObject.GetComponentInParent<T>(); }
        public T[] GetComponentsInParent<T>() { return _gameObject.GetComponentsInParent<T>(); }
        public T[] GetComponentsInParent<T>(bool includeInactive) { return _gameObject.GetComponentsInParent<T>(includeInactive); }
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { _gameObject.SendMessage(methodName, value, options); }
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { _gameObject.BroadcastMessage(methodName, parameter, options); }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) { return; }
                _enabled = value;
                if (gameObject != null && gameObject.activeInHierarchy) { EngineLoop.EnabledChanged(this, value); }
            }
        }

        public bool isActiveAndEnabled { get { return _enabled && gameObject != null && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public bool useGUILayout { get; set; }

        public Coroutine StartCoroutine(IEnumerator routine) { return EngineLoop.StartCoroutine(this, routine); }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = EngineLoop.FindMethod(GetType(), methodName);
            object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
            return StartCoroutine((IEnumerator)m.Invoke(this, args));
        }

        public void StopCoroutine(Coroutine routine) { EngineLoop.StopCoroutine(this, routine); }

        public void StopCoroutine(IEnumerator routine) { EngineLoop.StopCoroutine(this, routine); }

        public void StopCoroutine(string methodName) { EngineLoop.StopCoroutine(this, methodName); }

        public void StopAllCoroutines() { EngineLoop.StopAllCoroutines(this); }

        public void Invoke(string methodName, float time) { EngineLoop.Invoke(this, methodName, time, -1f); }

        public void InvokeRepeating(string methodName, float time, float repeatRate) { EngineLoop.Invoke(this, methodName, time, repeatRate); }

        public void CancelInvoke() { EngineLoop.CancelInvoke(this, null); }

        public void CancelInvoke(string methodName) { EngineLoop.CancelInvoke(this, methodName); }

        public bool IsInvoking(string methodName) { return EngineLoop.IsInvoking(this, methodName); }

        public static void print(object message) { Debug.Log(message); }
    }

    /// <summary>Copies a hierarchy the way Instantiate does: references inside the copied tree point at the copies.</summary>
    internal static class Cloner
    {
        public static GameObject Clone(GameObject original, Transform parent)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject root = CloneTree(original, map);
            root.name = original.name + "(Clone)";
            foreach (Object copy in map.Values.ToArray()) { Remap(copy, map); }
            if (parent != null) { root.transform.SetParent(parent, false); }
            else { EngineLoop.Register(root); }
            EngineLoop.Instantiated(root);
            return root;
        }

        private static GameObject CloneTree(GameObject original, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(original.name, false);
            copy.tag = original.tag;
            copy.layer = original.layer;
            EngineLoop.SetActiveSilently(copy, original.activeSelf);
            map[original] = copy;
            Transform originalTransform = original.transform;
            Transform copyTransform = copy.transform;
            if (originalTransform.GetType() != copyTransform.GetType())
            {
                copy.Components[0] = (Component)Activator.CreateInstance(originalTransform.GetType(), true);
                copy.Components[0].gameObject = copy;
                copyTransform = copy.transform;
            }
            copyTransform.CopyValuesFrom(originalTransform);
            map[originalTransform] = copyTransform;
            foreach (Component c in original.Components.Skip(1))
            {
                if (c._destroyed) { continue; }
                Component cc = (Component)c.MemberwiseCloneInternal();
                EngineLoop.ResetComponentState(cc);
                cc.gameObject = copy;
                copy.Components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in originalTransform.Children.ToArray())
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.SetParentSilently(copyTransform);
            }
            return copy;
        }

        private static void Remap(Object copy, Dictionary<Object, Object> map)
        {
            if (copy is Transform || copy is GameObject) { return; }
            for (Type t = copy.GetType(); t != null && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.Name == "_gameObject") { continue; }
                    object value = f.GetValue(copy);
                    if (value is Object o && map.TryGetValue(o, out Object replacement)) { f.SetValue(copy, replacement); }
                    else if (value is Array array && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
                    {
                        Array newArray = (Array)array.Clone();
                        for (int i = 0; i < newArray.Length; i++)
                        {
                            if (newArray.GetValue(i) is Object e && map.TryGetValue(e, out Object r)) { newArray.SetValue(r, i); }
                        }
                        f.SetValue(copy, newArray);
                    }
                    else if (value is IList list && value.GetType().IsGenericType && typeof(Object).IsAssignableFrom(value.GetType().GetGenericArguments()[0]))
                    {
                        IList newList = (IList)Activator.CreateInstance(value.GetType());
                        foreach (object e in list) { newList.Add(e is Object eo && map.TryGetValue(eo, out Object r) ? r : e); }
                        f.SetValue(copy, newList);
                    }
                    else if (value is ICloneableEvent ev) { f.SetValue(copy, ev.CloneFor(map)); }
                    // Listeners added from code are not copied: each copy gets its own empty event.
                    else if (value is Events.UnityEventBase) { f.SetValue(copy, Activator.CreateInstance(value.GetType())); }
                }
            }
        }
    }

    internal interface ICloneableEvent
    {
        object CloneFor(Dictionary<Object, Object> map);
    }

    public static class ObjectCloneExtension
    {
        internal static object MemberwiseCloneInternal(this Object o)
        {
            return typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, null);
        }
    }
}
