// The Unity player's part, played by a console program: it sets what the phone would report,
// registers the scenes, runs the frame loop and takes the user's touches as commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PlayerHost
{
    public class PhoneOptions
    {
        public string DataPath = Path.Combine(Path.GetTempPath(), "welsarix-player");
        public string Version = "1.0.0";
        public SystemLanguage Language = SystemLanguage.English;
        public bool Tablet;
        public string Server;

        public static PhoneOptions Parse(string[] args)
        {
            PhoneOptions o = new PhoneOptions();
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--data": o.DataPath = value; i++; break;
                    case "--version": o.Version = value; i++; break;
                    case "--language": o.Language = (SystemLanguage)Enum.Parse(typeof(SystemLanguage), value, true); i++; break;
                    case "--server": o.Server = value; i++; break;
                    case "--tablet": o.Tablet = true; break;
                    default: throw new ArgumentException("unknown option " + args[i]);
                }
            }
            return o;
        }
    }

    public class Phone
    {
        private readonly PhoneOptions _options;
        private readonly TextWriter _out;

        public Phone(PhoneOptions options, TextWriter output)
        {
            _options = options;
            _out = output;
        }

        /// <summary>Sets up the device and loads the first scene, as the engine does at launch.</summary>
        public void Start()
        {
            EngineLoop.Reset();
            EngineConfig.PersistentDataPath = _options.DataPath;
            EngineConfig.Version = _options.Version;
            EngineConfig.Language = _options.Language;
            if (_options.Tablet)
            {
                EngineConfig.ScreenWidth = 1600;
                EngineConfig.ScreenHeight = 2560;
                EngineConfig.ScreenDpi = 320f;
                EngineConfig.DeviceModel = "Tablet";
            }
            if (string.IsNullOrEmpty(_options.Server)) { PlayerPrefs.DeleteKey(WelsaRix.MasterNetManager.SERVER_SETTING_KEY); }
            else { PlayerPrefs.SetString(WelsaRix.MasterNetManager.SERVER_SETTING_KEY, _options.Server); }
            Application.UrlOpened += url => _out.WriteLine("open url: " + url);
            Scenes.Register(_options);
            UnityEngine.SceneManagement.SceneManager.LoadNow("Splash");
        }

        /// <summary>Runs frames covering the given time, each frame lasting step seconds.</summary>
        public void Run(float seconds, float step = 1f / 30f)
        {
            for (float t = 0; t < seconds; t += step) { EngineLoop.Frame(step); }
        }

        /// <summary>Runs frames at the real clock's pace for the given time.</summary>
        public void RunRealTime(float seconds)
        {
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            double last = 0;
            do
            {
                System.Threading.Thread.Sleep(15);
                double now = watch.Elapsed.TotalSeconds;
                EngineLoop.Frame((float)(now - last));
                last = now;
            } while (last < seconds);
        }

        /// <summary>Carries out one command line; returns false on quit.</summary>
        public bool Execute(string line, bool realTime)
        {
            string[] parts = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) { return true; }
            string arg = parts.Length > 1 ? parts[1] : string.Empty;
            switch (parts[0])
            {
                case "quit":
                    return false;
                case "tap":
                    Tap(arg);
                    break;
                case "type":
                    string[] typed = arg.Split(new[] { ' ' }, 2);
                    Find(typed[0])?.GetComponent<InputField>()?.TypeText(typed.Length > 1 ? typed[1] : string.Empty);
                    break;
                case "key":
                    Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true));
                    break;
                case "accel":
                    float[] v = arg.Split(' ').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                    Input.acceleration = new Vector3(v[0], v[1], v[2]);
                    break;
                case "scan":
                    if (!QRCodeDecodeController.Scan(arg)) { _out.WriteLine("(no camera is reading)"); }
                    break;
                case "wait":
                    float seconds = float.Parse(arg, CultureInfo.InvariantCulture);
                    if (realTime) { RunRealTime(seconds); } else { Run(seconds); }
                    return true;
                case "screen":
                    break;
                default:
                    _out.WriteLine("unknown command: " + parts[0]);
                    return true;
            }
            if (realTime) { RunRealTime(0.1f); } else { Run(0.1f); }
            return true;
        }

        private GameObject Find(string path)
        {
            GameObject go = GameObject.Find(path);
            if (go == null) { _out.WriteLine("nothing at " + path); }
            return go;
        }

        /// <summary>A finger on the object: pointer down, up and click, as the event system sends them.</summary>
        public void Tap(string path)
        {
            GameObject go = Find(path);
            if (go == null) { return; }
            Input.AddTouch(Vector2.zero, TouchPhase.Began);
            if (EventSystem.current == null || !EventSystem.current.isActiveAndEnabled)
            {
                _out.WriteLine("(the screen takes no touch right now)");
                return;
            }
            PointerEventData data = new PointerEventData(EventSystem.current) { pointerPress = go };
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerClickHandler);
        }

        /// <summary>What the phone shows: the active views with their visible texts, buttons and images.</summary>
        public string Screen()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("== screen (scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + ") ==");
            bool hasCanvas = EngineLoop.Roots().Any(r => r.name == "Canvas");
            foreach (GameObject root in EngineLoop.Roots().Where(r => r.activeInHierarchy && (!hasCanvas || r.name == "Canvas")))
            {
                IEnumerable<Transform> views = root.name == "Canvas" ? root.transform.Cast<Transform>() : new[] { root.transform };
                foreach (Transform view in views.Where(v => v.gameObject.activeInHierarchy))
                {
                    List<string> lines = new List<string>();
                    Describe(view, PathOf(view), lines);
                    if (lines.Count == 0 && root.name != "Canvas") { continue; }
                    sb.AppendLine("[" + PathOf(view) + "]");
                    foreach (string l in lines) { sb.AppendLine("  " + l); }
                }
            }
            return sb.ToString();
        }

        private static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }

        private static void Describe(Transform t, string path, List<string> lines)
        {
            if (!t.gameObject.activeInHierarchy) { return; }
            foreach (Component c in t.GetComponents<Component>())
            {
                if (c is Behaviour b && !b.enabled) { continue; }
                switch (c)
                {
                    case Text text when text.text.Length > 0 && text.color.a > 0:
                        lines.Add("text \"" + text.text.Replace("\n", "\\n") + "\"");
                        break;
                    case Button button:
                        lines.Add("button " + path + (button.IsInteractable() ? "" : " (disabled)"));
                        break;
                    case Toggle toggle:
                        lines.Add("toggle " + path + (toggle.isOn ? " [on]" : " [off]"));
                        break;
                    case InputField input:
                        lines.Add("input " + path + " \"" + input.text + "\"");
                        break;
                    case Image image when image.sprite != null:
                        lines.Add("image " + path + " " + image.sprite.name);
                        break;
                    case RawImage raw when raw.texture != null:
                        lines.Add("image " + path + " " + raw.texture.name);
                        break;
                }
            }
            foreach (Transform child in t.Cast<Transform>().ToArray()) { Describe(child, path + "/" + child.name, lines); }
        }
    }
}
