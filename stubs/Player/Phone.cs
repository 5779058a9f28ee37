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
        /// <summary>The names of the TV devices the cast plug-in finds.</summary>
        public string[] CastDevices = new string[0];
        /// <summary>The app is started by tapping a push notification with this deep link.</summary>
        public string PushUrl;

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
                    case "--cast-devices": o.CastDevices = value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries); i++; break;
                    case "--push": o.PushUrl = value; i++; break;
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
        private readonly System.Diagnostics.Stopwatch _clock = new System.Diagnostics.Stopwatch();
        private double _lastFrame;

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
            else
            {
                EngineConfig.ScreenWidth = 1080;
                EngineConfig.ScreenHeight = 1920;
                EngineConfig.ScreenDpi = 420f;
                EngineConfig.DeviceModel = "Phone";
            }
            if (string.IsNullOrEmpty(_options.Server)) { PlayerPrefs.DeleteKey(WelsaRix.MasterNetManager.SERVER_SETTING_KEY); }
            else { PlayerPrefs.SetString(WelsaRix.MasterNetManager.SERVER_SETTING_KEY, _options.Server); }
            Application.UrlOpened += url => _out.WriteLine("open url: " + url);
            AudioSource.ClipPlayed += clip => _out.WriteLine("sound: " + clip);
            Application.FrameRateChanged += fps => _out.WriteLine("frame rate: " + fps);
            ChromecastLauncher.Devices.Clear();
            for (int i = 0; i < _options.CastDevices.Length; i++) { ChromecastLauncher.Devices.Add(new CastDevice("tv-" + (i + 1), _options.CastDevices[i].Trim())); }
            if (_options.PushUrl != null)
            {
                UTNotifications.Manager.StartedFrom(new UTNotifications.ReceivedNotification("News", "Tap to open", 1, new Dictionary<string, string> { { "url", _options.PushUrl } }));
            }
            Scenes.Register(_options);
            UnityEngine.SceneManagement.SceneManager.LoadNow("Splash");
        }

        /// <summary>Runs frames covering the given time, each frame lasting step seconds.</summary>
        public void Run(float seconds, float step = 1f / 30f)
        {
            for (float t = 0; t < seconds; t += step) { EngineLoop.Frame(step); }
        }

        /// <summary>Runs frames at the real clock's pace for the given time. Each frame lasts the real
        /// time since the last frame, so the time between calls (waiting for a command) counts too.</summary>
        public void RunRealTime(float seconds)
        {
            if (!_clock.IsRunning) { _clock.Start(); }
            double end = _clock.Elapsed.TotalSeconds + seconds;
            do
            {
                System.Threading.Thread.Sleep(15);
                double now = _clock.Elapsed.TotalSeconds;
                EngineLoop.Frame((float)(now - _lastFrame));
                _lastFrame = now;
            } while (_lastFrame < end);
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
            GameObject go = GameObject.Find(path) ?? FindRanked(path);
            if (go == null) { _out.WriteLine("nothing at " + path); }
            return go;
        }

        /// <summary>
        /// An active object by a path as the screen shows it: among siblings of the same name (rows
        /// of a list, copies of one prefab) the first is "name", the next "name[1]", "name[2]", ...
        /// </summary>
        public static GameObject FindRanked(string path)
        {
            string[] parts = path.Split('/');
            Transform current = EngineLoop.Roots().FirstOrDefault(r => r.activeInHierarchy && r.name == parts[0])?.transform;
            foreach (string part in parts.Skip(1))
            {
                int open = part.EndsWith("]") ? part.LastIndexOf('[') : -1;
                string name = open > 0 ? part.Substring(0, open) : part;
                int rank = open > 0 && int.TryParse(part.Substring(open + 1, part.Length - open - 2), out int r) ? r : 0;
                current = current?.Cast<Transform>().Where(c => c.name == name).Skip(rank).FirstOrDefault();
            }
            return current != null && current.gameObject.activeInHierarchy ? current.gameObject : null;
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
            // The object gets down, up and click straight from its path, with no raycast from the
            // touch position as Unity's event system makes, so overlays covering it and
            // raycastTarget play no part here.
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
            foreach (ParticleSystem ps in EngineLoop.AllGameObjects().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<ParticleSystem>()).Where(p => p != null && p.particleCount > 0))
            {
                ParticleSystem.Particle[] particles = new ParticleSystem.Particle[ps.particleCount];
                ps.GetParticles(particles);
                sb.AppendLine("[" + PathOf(ps.transform) + "]");
                sb.AppendLine("  particles " + particles.Length + " at " + string.Join(" ", particles.Take(8).Select(p => string.Format(CultureInfo.InvariantCulture, "({0:0},{1:0})", p.position.x, p.position.y))));
            }
            return sb.ToString();
        }

        /// <summary>The colours of a graphic's mesh, in vertex order, when a mesh effect (a gradient) works on it.</summary>
        private static string MeshColours(Graphic graphic)
        {
            if (!graphic.GetComponents<BaseMeshEffect>().Any(e => e.enabled)) { return string.Empty; }
            VertexHelper mesh = graphic.BuildMesh();
            List<string> colours = new List<string>();
            UIVertex v = new UIVertex();
            for (int i = 0; i < mesh.currentVertCount; i++)
            {
                mesh.PopulateUIVertex(ref v, i);
                string colour = string.Format("#{0:X2}{1:X2}{2:X2}", v.color.r, v.color.g, v.color.b);
                if (!colours.Contains(colour)) { colours.Add(colour); }
            }
            return " colours " + string.Join(" ", colours);
        }

        private static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + Segment(t); }

        /// <summary>The object's part of a path: its name, ranked as name[n] after earlier siblings of the same name.</summary>
        private static string Segment(Transform t)
        {
            int rank = t.parent == null ? 0 : t.parent.Cast<Transform>().TakeWhile(s => s != t).Count(s => s.name == t.name);
            return rank == 0 ? t.name : t.name + "[" + rank + "]";
        }

        private static void Describe(Transform t, string path, List<string> lines)
        {
            if (!t.gameObject.activeInHierarchy) { return; }
            foreach (Component c in t.GetComponents<Component>())
            {
                if (c is Behaviour b && !b.enabled) { continue; }
                switch (c)
                {
                    case Text text when text.text.Length > 0 && text.color.a > 0:
                        lines.Add("text \"" + text.text.Replace("\n", "\\n") + "\"" + MeshColours(text));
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
                    case UnityEngine.Video.VideoPlayer video when video.isPlaying:
                        lines.Add("video " + path + " " + video.url);
                        break;
                    case UniWebView web when web.IsShown:
                        lines.Add("web page " + web.LoadedUrl + " \"" + System.Text.RegularExpressions.Regex.Replace(web.PageText ?? "", "(\\s*<[^>]*>\\s*)+", " ").Trim() + "\"");
                        break;
                }
            }
            foreach (Transform child in t.Cast<Transform>().ToArray()) { Describe(child, path + "/" + Segment(child), lines); }
        }
    }
}
