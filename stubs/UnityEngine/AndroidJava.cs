// Stand-in for the Unity engine's Java bridge (AndroidJavaClass/AndroidJavaObject). There is no
// Java here: the bridge answers as a phone would, by member name: the current activity (camera
// permission granted, free space, unique id), the package info, android.os.Build values and the
// device locale.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        protected readonly string ClassName;
        private readonly Dictionary<string, object> _fields = new Dictionary<string, object>();

        /// <summary>
        /// The constructor ignores the arguments and creates nothing; Unity builds a Java object
        /// from the named class with these constructor arguments.
        /// </summary>
        public AndroidJavaObject(string className, params object[] args) { ClassName = className; }

        private static readonly string[] s_languageCodes = { "af", "ar", "eu", "be", "bg", "ca", "zh", "cs", "da", "nl", "en", "et", "fo", "fi", "fr", "de", "el", "he", "hu", "is", "id", "it", "ja", "ko", "lv", "lt", "no", "pl", "pt", "ro", "ru", "sh", "sk", "sl", "es", "sv", "th", "tr", "uk", "vi", "zh", "zh" };

        private static object Answer(string member, object[] args)
        {
            switch (member)
            {
                case "currentActivity":
                case "getApplicationContext":
                case "getPackageManager":
                case "getPackageInfo":
                    return new AndroidJavaObject(member);
                case "getPackageName": return Application.identifier;
                case "firstInstallTime": return (long)(Directory.GetCreationTimeUtc(Application.persistentDataPath) - new DateTime(1970, 1, 1)).TotalMilliseconds;
                case "HasPermissionGranted": return true;
                case "moveTaskToBack":
                    Application.MoveToBackground();
                    return true;
                case "getUniqueId": return SystemInfo.deviceUniqueIdentifier;
                case "getFreeSize": return new DriveInfo(Path.GetPathRoot(Application.persistentDataPath)).AvailableFreeSpace;
                case "getProperty": return Environment.OSVersion.VersionString;
                case "INCREMENTAL": return "1";
                case "SDK_INT": return 28;
                case "DEVICE":
                case "MODEL": return SystemInfo.deviceModel;
                case "getLanguage":
                    int lang = (int)Application.systemLanguage;
                    return lang < s_languageCodes.Length ? s_languageCodes[lang] : "en";
                case "getCountry": return "US";
                default:
                    // An unknown member logs a warning and gives null (or the default value of T),
                    // while Unity throws an AndroidJavaException.
                    Debug.LogWarning("AndroidJavaObject: no answer for " + member);
                    return null;
            }
        }

        private static T Convert<T>(object value)
        {
            if (value == null) { return default(T); }
            if (value is T t) { return t; }
            return (T)System.Convert.ChangeType(value, typeof(T));
        }

        public void Call(string methodName, params object[] args) { Answer(methodName, args); }
        public T Call<T>(string methodName, params object[] args) { return Convert<T>(Answer(methodName, args)); }
        public void CallStatic(string methodName, params object[] args) { Answer(methodName, args); }
        public T CallStatic<T>(string methodName, params object[] args) { return Convert<T>(Answer(methodName, args)); }
        public T Get<T>(string fieldName) { return _fields.TryGetValue(fieldName, out object v) ? Convert<T>(v) : Convert<T>(Answer(fieldName, null)); }
        /// <summary>
        /// Set only stores the value in this object, and Get returns it ahead of the canned
        /// answers; Unity writes and reads the Java field itself.
        /// </summary>
        public void Set<T>(string fieldName, T val) { _fields[fieldName] = val; }
        public T GetStatic<T>(string fieldName) { return Get<T>(fieldName); }
        public void SetStatic<T>(string fieldName, T val) { Set(fieldName, val); }
        /// <summary>
        /// Always IntPtr.Zero, while Unity returns the JNI reference of the Java object.
        /// </summary>
        public IntPtr GetRawObject() { return IntPtr.Zero; }
        /// <summary>
        /// Does nothing, while Unity releases the Java reference here.
        /// </summary>
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public class AndroidJavaProxy
    {
        public readonly string javaInterface;
        public AndroidJavaProxy(string javaInterface) { this.javaInterface = javaInterface; }
    }
}
