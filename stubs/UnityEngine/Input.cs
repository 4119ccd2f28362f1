// Stand-in for the Unity engine (UnityEngine.Input, Touch, TouchPhase, KeyCode...): not the engine; holds what the player
// or a test sets (nothing pressed by default). "Down"/"Up" states last for the frame after they were set.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }
    public enum TouchType { Direct = 0, Indirect = 1, Stylus = 2 }
    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }
    public enum IMECompositionMode { Auto, On, Off }

    /// <summary>
    /// Unity's Touch also carries deltaPosition, deltaTime, pressure, radius and type; none of
    /// these exist here.
    /// </summary>
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly List<Touch> s_Touches = new List<Touch>();
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_NextDown = new HashSet<KeyCode>(), s_NextUp = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();

        /// <summary>
        /// Both mousePosition and mouseScrollDelta can be set here, while in Unity both are
        /// read-only and come from the device.
        /// </summary>
        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }
        public static string inputString { get; set; } = "";

        public static int touchCount { get { return s_Touches.Count; } }
        public static Touch GetTouch(int index) { return s_Touches[index]; }
        public static Touch[] touches { get { return s_Touches.ToArray(); } }

        public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }
        static bool TryKey(string name, out KeyCode k) { return Enum.TryParse(name.Replace(" ", ""), true, out k); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
        /// <summary>
        /// An axis that was never set gives 0 here, unlike Unity, which throws an ArgumentException
        /// for an axis that is not set up in the Input Manager.
        /// </summary>
        public static float GetAxis(string name) { float v; return s_Axes.TryGetValue(name, out v) ? v : 0f; }

        // ---- stand-in only: what the player or a test sets ----
        public static void SetTouches(params Touch[] touches) { s_Touches.Clear(); s_Touches.AddRange(touches); }
        // Presses a key (or mouse button as KeyCode.Mouse0+n): held from now, "down" during the next frame.
        public static void PressKey(KeyCode key) { if (s_Held.Add(key)) s_NextDown.Add(key); }
        public static void ReleaseKey(KeyCode key) { if (s_Held.Remove(key)) s_NextUp.Add(key); }
        public static void PressMouse(int button, Vector3 position) { mousePosition = position; PressKey(KeyCode.Mouse0 + button); }
        public static void ReleaseMouse(int button, Vector3 position) { mousePosition = position; ReleaseKey(KeyCode.Mouse0 + button); }
        // A finger on the screen, as the device's touch: the mouse (button 0) and touch 0, which begins in the next frame,
        // stays, moves, and ends in the frame after it is lifted.
        public static void PressFinger(Vector3 position) { PressMouse(0, position); SetFinger(position, TouchPhase.Began); }
        public static void MoveFinger(Vector3 position) { mousePosition = position; if (s_NextFinger.HasValue || s_Touches.Count > 0) SetFinger(position, s_NextFinger ?? TouchPhase.Moved); }
        public static void ReleaseFinger(Vector3 position) { ReleaseMouse(0, position); SetFinger(position, TouchPhase.Ended); }
        static TouchPhase? s_NextFinger;
        static Vector2 s_FingerPosition;
        static void SetFinger(Vector3 position, TouchPhase phase) { s_FingerPosition = position; s_NextFinger = phase; }

        internal static void BeginFrame()
        {
            s_Down.Clear(); s_Up.Clear();
            s_Down.UnionWith(s_NextDown); s_Up.UnionWith(s_NextUp);
            s_NextDown.Clear(); s_NextUp.Clear();
            if (s_NextFinger.HasValue) SetTouches(new Touch { fingerId = 0, position = s_FingerPosition, rawPosition = s_FingerPosition, tapCount = 1, phase = s_NextFinger.Value });
            else if (s_Touches.Count == 1 && s_Touches[0].fingerId == 0 && s_Touches[0].phase == TouchPhase.Ended) s_Touches.Clear();
            else if (s_Touches.Count == 1 && s_Touches[0].fingerId == 0 && s_Touches[0].phase != TouchPhase.Stationary) { var t = s_Touches[0]; t.phase = TouchPhase.Stationary; s_Touches[0] = t; }
            s_NextFinger = null;
        }
        internal static void Reset()
        {
            s_Touches.Clear(); s_NextFinger = null; s_Held.Clear(); s_Down.Clear(); s_Up.Clear(); s_NextDown.Clear(); s_NextUp.Clear(); s_Axes.Clear();
            mousePosition = Vector3.zero; mouseScrollDelta = Vector2.zero; inputString = "";
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Delete = 127, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadPeriod, KeypadDivide,
        KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Exclaim = 33, DoubleQuote, Hash, Dollar, Percent, Ampersand, Quote, LeftParen, RightParen, Asterisk, Plus, Comma, Minus, Period, Slash,
        Colon = 58, Semicolon, Less, Equals, Greater, Question, At,
        LeftBracket = 91, Backslash, RightBracket, Caret, Underscore, BackQuote,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312,
        AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3
    }
}
