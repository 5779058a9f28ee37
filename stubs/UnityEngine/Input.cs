// Stand-in for the Unity engine's Input: touches, keys and the accelerometer are fed by the Player
// program (its `tap`, `key` and `accel` commands) instead of a phone's sensors.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Menu = 319 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }
    public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
        public int tapCount;
    }

    public static class Input
    {
        private static readonly List<KeyCode> s_pendingKeys = new List<KeyCode>();
        private static readonly List<KeyCode> s_keysThisFrame = new List<KeyCode>();
        private static readonly List<Touch> s_pendingTouches = new List<Touch>();
        private static Touch[] s_touches = new Touch[0];

        public static Vector3 acceleration { get; set; } = new Vector3(0f, 0f, -1f);
        public static bool multiTouchEnabled { get; set; } = true;
        public static DeviceOrientation deviceOrientation { get; set; } = DeviceOrientation.Portrait;
        public static Touch[] touches { get { return s_touches; } }
        public static int touchCount { get { return s_touches.Length; } }
        public static Vector3 mousePosition { get; set; }
        public static bool anyKeyDown { get { return s_keysThisFrame.Count > 0 || s_touches.Length > 0; } }

        public static Touch GetTouch(int index) { return s_touches[index]; }

        /// <summary>The Player presses a key: it reads as down during the next frame.</summary>
        public static void PressKey(KeyCode key) { s_pendingKeys.Add(key); }

        /// <summary>The Player touches the screen: the touch is seen during the next frame.</summary>
        public static void AddTouch(Vector2 position, TouchPhase phase) { s_pendingTouches.Add(new Touch { position = position, phase = phase, tapCount = 1 }); }

        internal static void BeginFrame()
        {
            s_keysThisFrame.Clear();
            s_keysThisFrame.AddRange(s_pendingKeys);
            s_pendingKeys.Clear();
            s_touches = s_pendingTouches.ToArray();
            s_pendingTouches.Clear();
        }

        public static bool GetKeyDown(KeyCode key) { return s_keysThisFrame.Contains(key); }
        /// <summary>
        /// Reports true on the frame the key was fed in, exactly like GetKeyDown and GetKey; in
        /// Unity GetKeyUp is true only on the frame the key is released, and GetKey on every frame
        /// it is held.
        /// </summary>
        public static bool GetKeyUp(KeyCode key) { return s_keysThisFrame.Contains(key); }
        public static bool GetKey(KeyCode key) { return s_keysThisFrame.Contains(key); }
        /// <summary>
        /// These three always give false here, so mouse buttons are never seen; Unity reports real
        /// button presses.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetMouseButtonUp(int button) { return false; }
        public static bool GetMouseButton(int button) { return false; }
    }

    public class TouchScreenKeyboard
    {
        public string text { get; set; }
        public bool active { get; set; }
        public static bool hideInput { get; set; }
        public static bool isSupported { get { return true; } }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default, bool autocorrection = true)
        {
            return new TouchScreenKeyboard { text = text, active = true };
        }
    }
}
