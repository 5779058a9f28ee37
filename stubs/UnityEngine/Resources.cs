// Stand-in for the Unity engine's Resources and JsonUtility. Resources reads the files of
// src/Resources/ that the build copies beside the program (a .prefab file loads as a blank prefab);
// JsonUtility hands on to Newtonsoft.Json with Unity's rules (public fields and [SerializeField]
// private ones; missing lists made empty, lists never set written as empty ones).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] _bytes;
        public TextAsset() : this(string.Empty) { }
        public TextAsset(string text) { _bytes = System.Text.Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { _bytes = bytes; }
        public string text { get { return System.Text.Encoding.UTF8.GetString(_bytes); } }
        public byte[] bytes { get { return _bytes; } }
        public override string ToString() { return text; }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal int readyFrame;
        public Object asset { get; internal set; }
        /// <summary>As in the engine, an asynchronous load is done on a later frame, never in the frame that asked.</summary>
        public override bool isDone { get { return base.isDone && EngineLoop.FrameCount >= readyFrame; } protected internal set { base.isDone = value; } }
    }

    public static class Resources
    {
        private static readonly string[] s_imageExtensions = { ".png", ".jpg", ".jpeg" };

        private static string[] Candidates(string path)
        {
            string full = Path.Combine(EngineConfig.ResourcesPath, path.Replace('\\', '/'));
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) { return new string[0]; }
            string file = Path.GetFileName(full);
            return Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == file && !f.EndsWith(".meta")).ToArray();
        }

        private static Object LoadFile(string file, Type type)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            bool isImage = s_imageExtensions.Contains(Path.GetExtension(file).ToLowerInvariant());
            if (isImage && (type == null || type.IsAssignableFrom(typeof(Texture2D))))
            {
                Texture2D tex = new Texture2D(2, 2) { name = name };
                tex.LoadImage(File.ReadAllBytes(file));
                return tex;
            }
            if (isImage && type == typeof(Sprite))
            {
                Texture2D tex = new Texture2D(2, 2) { name = name };
                tex.LoadImage(File.ReadAllBytes(file));
                return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            }
            if (Path.GetExtension(file) == ".prefab" && (type == null || type == typeof(GameObject) || type == typeof(Object)))
            {
                // A blank prefab: an empty object out of the scene, whose copies (Instantiate) run.
                GameObject prefab = new GameObject(name, false);
                EngineLoop.MarkAsPrefab(prefab);
                return prefab;
            }
            if (!isImage && (type == null || type == typeof(TextAsset) || type == typeof(Object)))
            {
                return new TextAsset(File.ReadAllBytes(file)) { name = name };
            }
            return null;
        }

        public static Object Load(string path) { return Load(path, null); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            foreach (string file in Candidates(path))
            {
                Object o = LoadFile(file, systemTypeInstance);
                if (o != null) { return o; }
            }
            return null;
        }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, null); }

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            // The asset is loaded inside this call, so asset is already set while isDone is still
            // false, whereas Unity loads it in the background as frames run.
            ResourceRequest request = new ResourceRequest { asset = Load(path, type), readyFrame = EngineLoop.FrameCount + 1 };
            request.Complete();
            return request;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(EngineConfig.ResourcesPath, path);
            if (!Directory.Exists(dir)) { return new T[0]; }
            return Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => LoadFile(f, typeof(T)) as T).Where(o => o != null).ToArray();
        }

        public static Object[] LoadAll(string path) { return LoadAll<Object>(path); }

        /// <summary>
        /// An empty body, so the asset stays loaded here, while Unity unloads it from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }

        /// <summary>
        /// The operation is finished before it returns and nothing is freed, unlike Unity, which
        /// unloads assets no longer referenced as an asynchronous operation.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }

    public static class JsonUtility
    {
        private class UnityContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                List<MemberInfo> members = new List<MemberInfo>();
                for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsDefined(typeof(NonSerializedAttribute)) || f.IsInitOnly && !f.IsPublic) { continue; }
                        if (f.IsPublic || f.IsDefined(typeof(SerializeField))) { members.Add(f); }
                    }
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                if (IsList(p.PropertyType)) { p.ValueProvider = new EmptyListValueProvider(p.ValueProvider, p.PropertyType); }
                return p;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract c = base.CreateObjectContract(objectType);
                Func<object> creator = c.DefaultCreator;
                if (creator == null && !objectType.IsAbstract && objectType.GetConstructor(Type.EmptyTypes) == null)
                {
                    creator = () => System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(objectType);
                }
                if (creator != null)
                {
                    c.DefaultCreator = () =>
                    {
                        object o = creator();
                        FillEmptyLists(o);
                        return o;
                    };
                    c.DefaultCreatorNonPublic = false;
                }
                return c;
            }
        }

        /// <summary>As the engine, a list or array never set is written as an empty one.</summary>
        private class EmptyListValueProvider : IValueProvider
        {
            private readonly IValueProvider _inner;
            private readonly Type _type;
            public EmptyListValueProvider(IValueProvider inner, Type type) { _inner = inner; _type = type; }
            public void SetValue(object target, object value) { _inner.SetValue(target, value); }
            public object GetValue(object target) { return _inner.GetValue(target) ?? EmptyList(_type); }
        }

        private static bool IsList(Type type) { return type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>); }

        private static object EmptyList(Type type) { return type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : Activator.CreateInstance(type); }

        private static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            MissingMemberHandling = MissingMemberHandling.Ignore,
            NullValueHandling = NullValueHandling.Include,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Error = (s, e) => { e.ErrorContext.Handled = e.CurrentObject != null; },
        };

        private static void FillEmptyLists(object o)
        {
            for (Type t = o.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.GetValue(o) != null || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) { continue; }
                    if (IsList(f.FieldType)) { f.SetValue(o, EmptyList(f.FieldType)); }
                    else if (f.FieldType == typeof(string)) { f.SetValue(o, string.Empty); }
                }
            }
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type)
        {
            // A null or empty string gives null here, where Unity's JsonUtility throws an
            // ArgumentException because the document is empty.
            if (string.IsNullOrEmpty(json)) { return null; }
            return JsonConvert.DeserializeObject(json, type, s_settings);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite) { JsonConvert.PopulateObject(json, objectToOverwrite, s_settings); }

        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) { return string.Empty; }
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s_settings);
        }
    }
}
