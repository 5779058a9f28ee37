// Stand-in for the Unity engine's services: attributes, Time, Debug, PlayerPrefs (a JSON file under
// persistentDataPath), Application, Screen, Input, SystemInfo, Handheld. Values the real player
// would read from the device are set by the Player program through EngineConfig.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class PropertyAttribute : Attribute { }

    public sealed class HeaderAttribute : PropertyAttribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    public sealed class RangeAttribute : PropertyAttribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    public sealed class TooltipAttribute : PropertyAttribute
    {
        public readonly string tooltip;
        public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        /// <summary>
        /// Both constructors drop their arguments, while Unity keeps the menu name and order for
        /// the editor's Add Component menu.
        /// </summary>
        public AddComponentMenu(string menuName) { }
        public AddComponentMenu(string menuName, int order) { }
    }

    /// <summary>What the real player would read from the phone; the Player program sets it at start.</summary>
    public static class EngineConfig
    {
        public static string PersistentDataPath = Path.Combine(Path.GetTempPath(), "welsarix-data");
        public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
        public static string Version = "0.0.0";
        public static RuntimePlatform Platform = RuntimePlatform.Android;
        public static SystemLanguage Language = SystemLanguage.English;
        public static int ScreenWidth = 1080;
        public static int ScreenHeight = 1920;
        public static float ScreenDpi = 420f;
        public static string DeviceModel = "Phone";
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish,
        French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish,
        Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese,
        ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public static string persistentDataPath { get { Directory.CreateDirectory(EngineConfig.PersistentDataPath); return EngineConfig.PersistentDataPath; } }
        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
        public static string dataPath { get { return AppContext.BaseDirectory; } }
        public static string temporaryCachePath { get { return Path.GetTempPath(); } }
        public static string version { get { return EngineConfig.Version; } }
        /// <summary>
        /// The identifier is fixed here, where Unity gives the bundle identifier set in the player
        /// settings.
        /// </summary>
        public static string identifier { get { return "com.example.controller"; } }
        public static string productName { get { return "Controller"; } }
        public static string unityVersion { get { return "2018.4.0f1"; } }
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return true; } }
        public static bool runInBackground { get; set; }
        public static RuntimePlatform platform { get { return EngineConfig.Platform; } }
        public static SystemLanguage systemLanguage { get { return EngineConfig.Language; } }
        private static int s_targetFrameRate = -1;
        public static int targetFrameRate { get { return s_targetFrameRate; } set { if (value != s_targetFrameRate) { s_targetFrameRate = value; FrameRateChanged?.Invoke(value); } } }
        /// <summary>Raised when the target frame rate changes: the Player prints it, the stand-in for the display.</summary>
        public static event Action<int> FrameRateChanged;
        /// <summary>
        /// Always reports a local network here, while Unity gives the device's current connection
        /// state, including NotReachable.
        /// </summary>
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

        /// <summary>Raised when OpenURL is called: the Player prints it, the stand-in for the phone's browser.</summary>
        public static event Action<string> UrlOpened;
        public static readonly List<string> OpenedUrls = new List<string>();

        public static void OpenURL(string url)
        {
            OpenedUrls.Add(url);
            UrlOpened?.Invoke(url);
        }

        /// <summary>True once the phone was asked to put the app in the background (the activity's moveTaskToBack).</summary>
        public static bool InBackground { get; internal set; }

        internal static void MoveToBackground()
        {
            InBackground = true;
            Debug.Log("Application: moved to the background");
        }

        public static bool QuitRequested { get; private set; }
        /// <summary>
        /// Only sets the flag and nothing stops, whereas Unity closes the player.
        /// </summary>
        public static void Quit() { QuitRequested = true; }

        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod)
        {
            delegateMethod?.Invoke(string.Empty, false, "no advertising identifier on this device");
            return false;
        }
    }

    public static class Time
    {
        public static float deltaTime { get { return EngineLoop.DeltaTime * timeScale; } }
        public static float unscaledDeltaTime { get { return EngineLoop.DeltaTime; } }
        /// <summary>
        /// The same value as deltaTime with no smoothing, unlike Unity, which smooths it over
        /// recent frames.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float fixedDeltaTime { get { return EngineLoop.FixedStep; } set { EngineLoop.FixedStep = value; } }
        /// <summary>
        /// All four clocks read the same value here, so time ignores timeScale and
        /// timeSinceLevelLoad never restarts, whereas in Unity time slows or stops with timeScale
        /// and timeSinceLevelLoad restarts on each scene load.
        /// </summary>
        public static float time { get { return (float)EngineLoop.Now; } }
        public static float unscaledTime { get { return (float)EngineLoop.Now; } }
        public static float realtimeSinceStartup { get { return (float)EngineLoop.Now; } }
        public static float timeSinceLevelLoad { get { return (float)EngineLoop.Now; } }
        public static int frameCount { get { return EngineLoop.FrameCount; } }
        public static float timeScale { get; set; } = 1f;
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public class Logger
    {
        public bool logEnabled { get; set; } = true;
    }

    public static class Debug
    {
        public static readonly Logger unityLogger = new Logger();
        public static bool isDebugBuild { get { return true; } }

        /// <summary>Every line logged, for the Player and the tests; printed to standard error.</summary>
        public static event Action<LogType, string> Logged;

        private static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            Logged?.Invoke(type, text);
            // Errors and exceptions are still printed, and Logged is still raised, when logEnabled
            // is false, whereas Unity's logEnabled set to false stops all logging.
            if (unityLogger.logEnabled || type == LogType.Error || type == LogType.Exception)
            {
                Console.Error.WriteLine("[" + type + "] " + text);
            }
        }

        public static void Log(object message) { Write(LogType.Log, message); }
        /// <summary>
        /// The context object is ignored here, while Unity uses it to highlight that object in the
        /// editor.
        /// </summary>
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception); }
        public static void LogException(Exception exception, Object context) { Write(LogType.Exception, exception); }
        public static void Assert(bool condition) { if (!condition) { Write(LogType.Assert, "Assertion failed"); } }
        public static void Assert(bool condition, object message) { if (!condition) { Write(LogType.Assert, message); } }
        /// <summary>
        /// Both have empty bodies: nothing is drawn and nothing pauses, unlike Unity's scene view
        /// line and editor pause.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void Break() { }
    }

    /// <summary>Kept in a JSON file under persistentDataPath, written on Save and on each change.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> s_values;
        private static string s_loadedFrom;

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        private static Dictionary<string, object> Values
        {
            get
            {
                if (s_values == null || s_loadedFrom != FilePath)
                {
                    s_loadedFrom = FilePath;
                    s_values = File.Exists(FilePath)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, object>()
                        : new Dictionary<string, object>();
                }
                return s_values;
            }
        }

        /// <summary>
        /// Each change is written to disk at once, unlike Unity, which writes on Save or when the
        /// application quits.
        /// </summary>
        private static void Set(string key, object value) { Values[key] = value; Save(); }

        public static void SetString(string key, string value) { Set(key, value); }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Values.TryGetValue(key, out object v) && (v is long || v is int) ? Convert.ToInt32(v) : defaultValue; }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Values.TryGetValue(key, out object v) && (v is double || v is float) ? Convert.ToSingle(v) : defaultValue; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
        public static void Save() { File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented)); }
    }

    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = 3 }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public struct Resolution
    {
        public int width, height, refreshRate;
    }

    public static class Screen
    {
        public static int width { get { return EngineConfig.ScreenWidth; } }
        public static int height { get { return EngineConfig.ScreenHeight; } }
        public static float dpi { get { return EngineConfig.ScreenDpi; } }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        /// <summary>
        /// The orientation is only stored and nothing rotates, while Unity turns the screen when it
        /// is set.
        /// </summary>
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }
        public static bool fullScreen { get; set; } = true;
        /// <summary>
        /// The whole screen is given here, with no cut-outs taken off, unlike Unity on phones with
        /// notches.
        /// </summary>
        public static Rect safeArea { get { return new Rect(0, 0, width, height); } }
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
        /// <summary>
        /// The fullscreen argument is ignored and fullScreen keeps its value, while Unity also sets
        /// full screen mode.
        /// </summary>
        public static void SetResolution(int w, int h, bool fullscreen) { EngineConfig.ScreenWidth = w; EngineConfig.ScreenHeight = h; }
    }

    public static class SystemInfo
    {
        public static string operatingSystem { get { return "Android OS 9 / API-28"; } }
        public static string deviceModel { get { return EngineConfig.DeviceModel; } }
        public static string deviceName { get { return EngineConfig.DeviceModel; } }
        /// <summary>
        /// A fixed identifier, the same on every run and device, unlike Unity's per-device value.
        /// </summary>
        public static string deviceUniqueIdentifier { get { return "0000000000000000"; } }
        public static string graphicsDeviceVendor { get { return "None"; } }
        public static string graphicsDeviceName { get { return "None"; } }
        public static int systemMemorySize { get { return 4096; } }
        public static bool supportsRenderTextures { get { return true; } }
        public static bool supportsAccelerometer { get { return true; } }
        /// <summary>
        /// Answers true for every format, while Unity checks what the graphics device supports.
        /// </summary>
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) { return true; }
    }

    public static class Handheld
    {
        /// <summary>How many times the phone vibrated; the stand-in for the motor.</summary>
        public static int VibrateCount { get; private set; }
        public static void Vibrate() { VibrateCount++; Debug.Log("Handheld: vibrate"); }
    }
}
