// Stand-in for the Unity engine's rendering, animation and sound: nothing is drawn or heard.
// Textures know their size, an Animator keeps its parameters (its states end at once for the scripts
// that poll them; the states its controller names play their clip's events and show or hide children),
// an AudioSource records what it plays, a ParticleSystem counts what it emits.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Keeps the values scripts set and read back for Unity's rendering, animation, sound, particle
    /// and text-measuring types, without drawing or playing anything. PNG headers carry an image's
    /// size from EncodeToPNG to LoadImage, the controller's states drive an Animator's children and
    /// clip events, and particles age and spawn each frame through Step.
    /// </summary>
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, ETC_RGB4 = 34 }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, RGB565 = 4 }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }
        public int anisoLevel { get; set; }
    }

    public class Texture2D : Texture
    {
        private Color32[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            _pixels = new Color32[width * height];
        }

        public TextureFormat format { get; private set; }
        /// <summary>
        /// Always true here, and LoadImage's markNonReadable argument is ignored, unlike Unity,
        /// where a texture can be non-readable.
        /// </summary>
        public bool isReadable { get { return true; } }

        /// <summary>Reads the image's size from its PNG or JPEG header; the pixels themselves stay blank.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24) { return false; }
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                Resize(ReadBigEndian(data, 16), ReadBigEndian(data, 20));
                return true;
            }
            if (data[0] == 0xFF && data[1] == 0xD8)
            {
                for (int i = 2; i + 9 < data.Length;)
                {
                    if (data[i] != 0xFF) { return false; }
                    byte marker = data[i + 1];
                    int len = (data[i + 2] << 8) | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xC3)
                    {
                        Resize((data[i + 7] << 8) | data[i + 8], (data[i + 5] << 8) | data[i + 6]);
                        return true;
                    }
                    i += 2 + len;
                }
            }
            return false;
        }

        public bool LoadImage(byte[] data, bool markNonReadable) { return LoadImage(data); }

        private static int ReadBigEndian(byte[] d, int o) { return (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3]; }

        public bool Resize(int w, int h)
        {
            width = w;
            height = h;
            _pixels = new Color32[w * h];
            return true;
        }

        public void SetPixel(int x, int y, Color c) { _pixels[y * width + x] = c; }
        public Color GetPixel(int x, int y) { return _pixels[y * width + x]; }
        public void SetPixels(Color[] colors) { for (int i = 0; i < colors.Length && i < _pixels.Length; i++) { _pixels[i] = colors[i]; } }
        public Color[] GetPixels() { return _pixels.Select(p => (Color)p).ToArray(); }
        public void SetPixels32(Color32[] colors) { Array.Copy(colors, _pixels, Math.Min(colors.Length, _pixels.Length)); }
        public Color32[] GetPixels32() { return (Color32[])_pixels.Clone(); }
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        /// <summary>
        /// Only the size survives, since the pixels are dropped, unlike Unity, which encodes them.
        /// </summary>
        public byte[] EncodeToPNG() { return PlaceholderPng(width, height); }
        /// <summary>
        /// Gives the same PNG header bytes, unlike Unity, which gives a JPEG.
        /// </summary>
        public byte[] EncodeToJPG() { return EncodeToPNG(); }
        /// <summary>
        /// Copies nothing, unlike Unity, which reads the active render target into the texture.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }

        /// <summary>
        /// Each call gives a new 4 by 4 texture whose pixels are all zero, unlike Unity, which
        /// gives a shared white texture.
        /// </summary>
        public static Texture2D whiteTexture { get { return new Texture2D(4, 4) { name = "white" }; } }
        public static Texture2D blackTexture { get { return new Texture2D(4, 4) { name = "black" }; } }

        /// <summary>The header of a PNG of the given size: enough for LoadImage to read the size back.</summary>
        internal static byte[] PlaceholderPng(int w, int h)
        {
            byte[] d = new byte[33];
            byte[] sig = { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R' };
            Array.Copy(sig, d, sig.Length);
            for (int i = 0; i < 4; i++) { d[16 + i] = (byte)(w >> (24 - 8 * i)); d[20 + i] = (byte)(h >> (24 - 8 * i)); }
            d[24] = 8;
            d[25] = 6;
            return d;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }
        public RenderTextureFormat format { get; set; }
        public static RenderTexture active { get; set; }
        public bool Create() { return true; }
        public void Release() { }
        public bool IsCreated() { return true; }
        public void DiscardContents() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        /// <summary>
        /// Sized in pixels and centred at zero whatever the pivot, unlike Unity, where a sprite's
        /// bounds are its rect divided by pixelsPerUnit and offset by the pivot.
        /// </summary>
        public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(rect.width, rect.height, 0)); } }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture != null ? texture.name : "sprite" };
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            Sprite s = Create(texture, rect, pivot);
            s.pixelsPerUnit = pixelsPerUnit;
            return s;
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Never gives null, unlike Unity, which gives null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
        public static int PropertyToID(string name) { return name.GetHashCode(); }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; _values = new Dictionary<string, object>(source._values); }
        public Shader shader { get; set; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get; set; }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;
        public int renderQueue { get; set; }
        public void SetColor(string n, Color c) { _values[n] = c; }
        public Color GetColor(string n) { return _values.TryGetValue(n, out object v) ? (Color)v : Color.white; }
        public void SetFloat(string n, float f) { _values[n] = f; }
        public float GetFloat(string n) { return _values.TryGetValue(n, out object v) ? (float)v : 0f; }
        public void SetInt(string n, int i) { _values[n] = i; }
        public void SetTexture(string n, Texture t) { _values[n] = t; }
        public Texture GetTexture(string n) { return _values.TryGetValue(n, out object v) ? (Texture)v : null; }
        public void SetVector(string n, Vector4 v) { _values[n] = v; }
        /// <summary>
        /// True for any name, unlike Unity, which checks the shader.
        /// </summary>
        public bool HasProperty(string n) { return true; }
        public void EnableKeyword(string k) { }
        public void DisableKeyword(string k) { }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Color32[] colors32 { get; set; } = new Color32[0];
        public Color[] colors { get; set; } = new Color[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int vertexCount { get { return vertices.Length; } }
        /// <summary>
        /// The uv and colors arrays are kept, unlike Unity's Clear, which empties them too.
        /// </summary>
        public void Clear() { vertices = new Vector3[0]; colors32 = new Color32[0]; triangles = new int[0]; }
        public void RecalculateBounds() { }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material material { get; set; } = new Material((Shader)null);
        public Material sharedMaterial { get { return material; } set { material = value; } }
        public Material[] materials { get; set; } = new Material[0];
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; }
        /// <summary>
        /// Only enabled and active count here, unlike Unity, where it means some camera sees the
        /// renderer.
        /// </summary>
        public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
    }

    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; } = new Mesh();
        public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Gives whatever camera is found first, unlike Unity, which looks for the camera tagged
        /// MainCamera.
        /// </summary>
        public static Camera main { get { return FindObjectOfType<Camera>(); } }
        public RenderTexture targetTexture { get; set; }
        public Color backgroundColor { get; set; }
        public CameraClearFlags clearFlags { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public bool orthographic { get; set; }
        public float fieldOfView { get; set; } = 60f;
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        /// <summary>
        /// Points pass through unchanged, unlike Unity, which projects them through the camera.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 p) { return p; }
        public Vector3 ScreenToWorldPoint(Vector3 p) { return p; }
        public Vector3 WorldToViewportPoint(Vector3 p) { return p; }
        public void Render() { }
    }

    // ---- animation ----

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }
    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
        public int nameHash { get { return Animator.StringToHash(name); } }
    }

    public sealed class AnimationEvent
    {
        public string functionName { get; set; }
        public string stringParameter { get; set; }
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public float time { get; set; }
        public SendMessageOptions messageOptions { get; set; }
    }

    public class AnimationClip : Object
    {
        private readonly List<AnimationEvent> _events = new List<AnimationEvent>();
        public float length { get; set; }
        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; }
        public AnimationEvent[] events { get { return _events.ToArray(); } set { _events.Clear(); _events.AddRange(value); } }
        public void AddEvent(AnimationEvent evt) { _events.Add(evt); }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
        /// <summary>The states the editor's controller holds that scripts wait on (none: parameters only).</summary>
        public AnimatorState[] states { get; set; } = new AnimatorState[0];
    }

    /// <summary>
    /// A state of the editor's controller: entered when its trigger is set or its bool is set to
    /// <see cref="value"/> (no parameter: the state the animator starts in when enabled). On entry
    /// it shows and hides the children at the given paths; then its clip's events call the named
    /// methods of the object's scripts at their times (a looping clip raises them on each loop).
    /// </summary>
    public class AnimatorState
    {
        public string name { get; set; }
        public string parameter { get; set; }
        public bool value { get; set; } = true;
        public AnimationClip motion { get; set; }
        public string[] show { get; set; } = new string[0];
        public string[] hide { get; set; } = new string[0];
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime { get { return 1f; } }
        public float length { get { return 0f; } }
        public bool IsName(string name) { return false; }
    }

    /// <summary>
    /// Keeps the parameters it is given; each state ends as soon as it is entered for the scripts
    /// that poll it. A trigger or bool that enters one of its controller's states plays that state
    /// (children shown and hidden at once, the clip's events raised from the next LateUpdate on, at
    /// its speed); being disabled leaves the state, being enabled enters the starting one.
    /// </summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private AnimatorState _state;
        private AnimationEvent[] _events;
        private float _stateTime;
        private int _fired;
        private int _entries;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; } = new RuntimeAnimatorController();
        public AnimatorControllerParameter[] parameters { get; set; } = new AnimatorControllerParameter[0];
        public float speed { get; set; } = 1f;
        public AnimatorUpdateMode updateMode { get; set; }
        public bool isInitialized { get { return true; } }
        public int layerCount { get { return 1; } }
        public static int StringToHash(string name) { return name == null ? 0 : name.GetHashCode(); }
        public void SetTrigger(string name)
        {
            _values[name] = true;
            if (Enter(name, true, true)) { _values.Remove(name); }
        }

        /// <summary>
        /// Stores the value under the number's text and enters no state, unlike Unity, where the
        /// hashed and named overloads act the same; GetBool by name will not see it.
        /// </summary>
        public void SetTrigger(int id) { _values[id.ToString()] = true; }
        public void ResetTrigger(string name) { _values.Remove(name); }

        public void SetBool(string name, bool value)
        {
            _values[name] = value;
            Enter(name, value, false);
        }

        public void SetBool(int id, bool value) { _values[id.ToString()] = value; }
        public bool GetBool(string name) { return _values.TryGetValue(name, out object v) && v is bool b && b; }
        public void SetInteger(string name, int value) { _values[name] = value; }
        public int GetInteger(string name) { return _values.TryGetValue(name, out object v) && v is int i ? i : 0; }
        public void SetFloat(string name, float value) { _values[name] = value; }
        public float GetFloat(string name) { return _values.TryGetValue(name, out object v) && v is float f ? f : 0f; }
        /// <summary>
        /// Does nothing, unlike Unity, which switches to the named state.
        /// </summary>
        public void Play(string stateName) { }
        public void Play(string stateName, int layer) { }
        public void Play(string stateName, int layer, float normalizedTime) { }
        public void Rebind() { }
        public void Update(float deltaTime) { }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }

        /// <summary>Enters the state that the parameter's new value leads to (a bool's only when it is not there already).</summary>
        private bool Enter(string parameter, bool value, bool trigger)
        {
            AnimatorState state = runtimeAnimatorController?.states.FirstOrDefault(s => s.parameter == parameter && s.value == value);
            if (state == null || (!trigger && state == _state)) { return false; }
            _state = state;
            _events = state.motion?.events.OrderBy(e => e.time).ToArray();
            _stateTime = 0f;
            _fired = 0;
            _entries++;
            foreach (string path in state.show) { transform.Find(path)?.gameObject.SetActive(true); }
            foreach (string path in state.hide) { transform.Find(path)?.gameObject.SetActive(false); }
            return true;
        }

        private void OnEnable()
        {
            if (runtimeAnimatorController != null && runtimeAnimatorController.states.Any(s => s.parameter == null)) { Enter(null, true, true); }
        }

        private void OnDisable()
        {
            _state = null;
            _entries++;
        }

        private void LateUpdate()
        {
            AnimationClip clip = _state?.motion;
            if (clip == null || speed <= 0f) { return; }
            int entry = _entries;
            _stateTime += Time.deltaTime * speed;
            while (entry == _entries && _fired < _events.Length && _events[_fired].time <= _stateTime) { Raise(_events[_fired++]); }
            if (entry == _entries && clip.wrapMode == WrapMode.Loop && clip.length > 0f && _stateTime >= clip.length)
            {
                _stateTime -= clip.length;
                _fired = 0;
            }
        }

        /// <summary>Calls the event's method on each script of the object, with the parameter its signature takes.</summary>
        private void Raise(AnimationEvent e)
        {
            bool received = false;
            foreach (MonoBehaviour mb in gameObject.GetComponents<MonoBehaviour>())
            {
                System.Reflection.MethodInfo m = EngineLoop.FindMethod(mb.GetType(), e.functionName);
                if (m == null) { continue; }
                received = true;
                Type p = m.GetParameters().Select(x => x.ParameterType).FirstOrDefault();
                object arg = p == null ? null : p == typeof(string) ? e.stringParameter : p == typeof(float) ? e.floatParameter
                    : p == typeof(int) ? e.intParameter : p.IsEnum ? Enum.ToObject(p, e.intParameter) : (object)e;
                EngineLoop.CallMessage(mb, e.functionName, arg);
            }
            if (!received) { Debug.LogError("AnimationEvent '" + e.functionName + "' on animator " + name + " has no receiver"); }
        }
    }

    public class Animation : Behaviour
    {
        public AnimationClip clip { get; set; }
        public bool isPlaying { get { return false; } }
        public bool Play() { return true; }
        public bool Play(string animation) { return true; }
        public void Stop() { }
    }

    // ---- sound ----

    public class AudioClip : Object
    {
        public float length { get; set; }
        public int samples { get; set; }
        public int channels { get; set; } = 1;
        public int frequency { get; set; } = 44100;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, length = (float)lengthSamples / frequency };
        }
    }

    /// <summary>Plays nothing; logs and keeps each clip it is asked to play (the stand-in for the speaker).</summary>
    public class AudioSource : Behaviour
    {
        public static readonly List<string> Played = new List<string>();
        /// <summary>Raised with each clip's name as it plays: the Player prints it, the stand-in for the speaker.</summary>
        public static event Action<string> ClipPlayed;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public int priority { get; set; } = 128;
        public float time { get; set; }
        public float spatialBlend { get; set; }
        public bool isPlaying { get; private set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        public void Play()
        {
            // Stays true until Stop or Pause, unlike Unity, where it turns false once a clip that
            // does not loop ends.
            isPlaying = clip != null;
            Record(clip);
        }

        /// <summary>
        /// The delay is ignored and the clip plays at once, unlike Unity.
        /// </summary>
        public void Play(ulong delay) { Play(); }
        public void PlayDelayed(float delay) { Play(); }
        public void PlayOneShot(AudioClip c) { Record(c); }
        public void PlayOneShot(AudioClip c, float volumeScale) { Record(c); }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
        public void UnPause() { isPlaying = clip != null; }

        private void Record(AudioClip c)
        {
            if (c == null) { return; }
            Played.Add(c.name);
            Debug.Log("AudioSource: play " + c.name);
            ClipPlayed?.Invoke(c.name);
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    // ---- particles ----

    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }

    /// <summary>
    /// Draws nothing: emits particles at its rate during its duration and ages them each frame, so
    /// scripts can read and move them.
    /// </summary>
    public class ParticleSystem : Behaviour
    {
        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float remainingLifetime { get; set; }
            public float startLifetime { get; set; }
            public Color32 startColor { get; set; }
            public float startSize { get; set; }
            public uint randomSeed { get; set; }
        }

        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            public float constant { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public MinMaxCurve(float constant) : this() { this.constant = constant; constantMin = constant; constantMax = constant; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public class MainModule
        {
            public MinMaxCurve startLifetime { get; set; } = 5f;
            public MinMaxCurve startSpeed { get; set; } = 5f;
            public MinMaxCurve startSize { get; set; } = 1f;
            public float duration { get; set; } = 5f;
            public bool loop { get; set; }
            public int maxParticles { get; set; } = 1000;
            public float simulationSpeed { get; set; } = 1f;
        }

        public struct EmissionModule
        {
            internal ParticleSystem System;
            public bool enabled { get { return System._emissionEnabled; } set { System._emissionEnabled = value; } }
            public MinMaxCurve rateOverTime { get { return System._rate; } set { System._rate = value; } }
        }

        private readonly List<Particle> _particles = new List<Particle>();
        private bool _emissionEnabled = true;
        private MinMaxCurve _rate = 10f;
        private float _emitted;
        private uint _nextSeed;

        public MainModule main { get; } = new MainModule();
        public EmissionModule emission { get { return new EmissionModule { System = this }; } }
        public float startLifetime { get { return main.startLifetime.constant; } set { main.startLifetime = value; } }
        public bool isPlaying { get; private set; }
        public bool isStopped { get { return !isPlaying; } }
        public bool isEmitting { get { return isPlaying && time < main.duration; } }
        public int particleCount { get { return _particles.Count; } }
        public float time { get; set; }
        public void Play() { Play(true); }
        /// <summary>
        /// Restarts from time zero even after Pause, unlike Unity, where Play resumes a paused
        /// system.
        /// </summary>
        public void Play(bool withChildren) { isPlaying = true; time = 0; _emitted = 0; }
        public void Stop() { isPlaying = false; }
        public void Stop(bool withChildren) { isPlaying = false; }
        public void Pause() { isPlaying = false; }
        public void Clear() { _particles.Clear(); }
        public void Clear(bool withChildren) { _particles.Clear(); }
        public bool IsAlive() { return isPlaying || _particles.Count > 0; }
        public void Simulate(float t) { Step(t); }

        public void Emit(int count)
        {
            for (int i = 0; i < count && _particles.Count < main.maxParticles; i++)
            {
                float life = main.startLifetime.constant;
                // Particles start at the transform's position with zero velocity, so startSpeed
                // goes unused, unlike Unity, which launches them.
                _particles.Add(new Particle { position = transform.position, remainingLifetime = life, startLifetime = life, startSize = main.startSize.constant, startColor = Color.white, randomSeed = _nextSeed++ });
            }
        }

        private void Update() { Step(Time.deltaTime * main.simulationSpeed); }

        private void Step(float dt)
        {
            for (int i = _particles.Count - 1; i >= 0; i--)
            {
                Particle p = _particles[i];
                p.remainingLifetime -= dt;
                if (p.remainingLifetime <= 0) { _particles.RemoveAt(i); } else { _particles[i] = p; }
            }
            if (!isPlaying) { return; }
            time += dt;
            if (_emissionEnabled && (time <= main.duration || main.loop))
            {
                _emitted += _rate.constant * dt;
                int whole = (int)_emitted;
                _emitted -= whole;
                Emit(whole);
            }
            if (time > main.duration && !main.loop && _particles.Count == 0) { isPlaying = false; }
        }

        public int GetParticles(Particle[] particles)
        {
            int n = Math.Min(particles.Length, _particles.Count);
            _particles.CopyTo(0, particles, 0, n);
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            _particles.Clear();
            _particles.AddRange(particles.Take(size));
        }
    }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class GUIContent
    {
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    /// <summary>Measures text as the Text stand-in lays it out: each character half the font size wide.</summary>
    public class GUIStyle
    {
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public GUIStyleState normal { get; } = new GUIStyleState();

        public Vector2 CalcSize(GUIContent content)
        {
            string t = content.text ?? string.Empty;
            return new Vector2(t.Length * fontSize * 0.5f, fontSize);
        }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public static class GUI
    {
        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class Font : Object
    {
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) { return new Font { name = fontname }; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }

    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _values = new Dictionary<string, float>();
        /// <summary>
        /// Always true, unlike Unity, which gives false for a name that is not an exposed
        /// parameter.
        /// </summary>
        public bool SetFloat(string name, float value) { _values[name] = value; return true; }
        public bool GetFloat(string name, out float value) { return _values.TryGetValue(name, out value); }
        /// <summary>
        /// Always one group named after the path, unlike Unity, which gives the groups that match,
        /// possibly none.
        /// </summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath) { return new[] { new AudioMixerGroup { name = subPath } }; }
    }
}
