// Stand-in for the Unity engine (UnityEngine): Input read by the game, set by the host; Down/Up last one frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        sealed class Switches<T>
        {
            readonly HashSet<T> held = new HashSet<T>(), down = new HashSet<T>(), up = new HashSet<T>();
            public void Set(T k, bool on) { if (on) { if (held.Add(k)) down.Add(k); } else if (held.Remove(k)) up.Add(k); }
            public bool Held(T k) { return held.Contains(k); }
            public bool Down(T k) { return down.Contains(k); }
            public bool Up(T k) { return up.Contains(k); }
            public void EndFrame() { down.Clear(); up.Clear(); }
        }

        static readonly Switches<KeyCode> keys = new Switches<KeyCode>();
        static readonly Dictionary<string, KeyCode> buttons = new Dictionary<string, KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static Touch[] touches = new Touch[0];

        public static Vector3 mousePosition { get; private set; }
        public static int touchCount { get { return touches.Length; } }

        // Host side.
        public static void SetMousePosition(Vector3 position) { mousePosition = position; }
        public static void SetKey(KeyCode key, bool pressed) { keys.Set(key, pressed); }
        public static void SetMouseButton(int button, bool pressed) { keys.Set(KeyCode.Mouse0 + button, pressed); }
        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }
        public static void SetButton(string buttonName, KeyCode key) { buttons[buttonName] = key; } // the input settings' virtual button and its key

        // Called by the frame loop at the end of each frame: Down/Up and the per-frame mouse axes ("Mouse ...") reset.
        public static void EndFrame()
        {
            keys.EndFrame();
            foreach (string name in new List<string>(axes.Keys))
                if (name.StartsWith("Mouse ", StringComparison.Ordinal)) axes[name] = 0f;
        }

        // Game side.
        public static bool GetKey(KeyCode key) { return keys.Held(key); }
        public static bool GetKeyDown(KeyCode key) { return keys.Down(key); }
        public static bool GetKeyUp(KeyCode key) { return keys.Up(key); }
        public static bool GetKeyDown(string name) { return keys.Down(KeyByName(name)); }
        public static bool GetMouseButton(int button) { return keys.Held(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return keys.Down(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return keys.Up(KeyCode.Mouse0 + button); }
        /// <summary>
        /// An unregistered button name gives false here. Unity throws an ArgumentException for a
        /// button that is not set up in the input settings.
        /// </summary>
        public static bool GetButtonDown(string buttonName) { KeyCode k; return buttons.TryGetValue(buttonName, out k) && keys.Down(k); }
        /// <summary>
        /// Returns the host's value exactly as set, with no sensitivity or gravity smoothing, and
        /// returns 0 for an unknown name. Unity smooths keyboard axes and throws for an axis that
        /// is not set up.
        /// </summary>
        public static float GetAxis(string axisName) { float v; return axes.TryGetValue(axisName, out v) ? v : 0f; }
        /// <summary>
        /// Only the sign is kept here: 0.4 gives 1 and -0.2 gives -1. Unity's GetAxisRaw returns
        /// the unsmoothed value itself, so a mouse delta keeps its size there.
        /// </summary>
        public static float GetAxisRaw(string axisName) { float v = GetAxis(axisName); return v > 0f ? 1f : v < 0f ? -1f : 0f; }
        public static Touch GetTouch(int index) { return touches[index]; }

        // Unity's key names: "a", "1", "space", "left shift", "[1]" (keypad), "up", "f1", "mouse 0"...
        static KeyCode KeyByName(string name)
        {
            string n = name.ToLowerInvariant();
            if (n.Length == 1 && n[0] >= 'a' && n[0] <= 'z') return KeyCode.A + (n[0] - 'a');
            if (n.Length == 1 && n[0] >= '0' && n[0] <= '9') return KeyCode.Alpha0 + (n[0] - '0');
            if (n.Length == 3 && n[0] == '[' && n[2] == ']' && char.IsDigit(n[1])) return KeyCode.Keypad0 + (n[1] - '0');
            switch (n)
            {
                case "up": case "down": case "left": case "right": n += "arrow"; break;
                case "enter": case "[enter]": return KeyCode.KeypadEnter;
                case "ctrl": return KeyCode.LeftControl;
                case "alt": return KeyCode.LeftAlt;
                case "shift": return KeyCode.LeftShift;
            }
            KeyCode k;
            if (Enum.TryParse(n.Replace(" ", "").Replace("ctrl", "control").Replace("cmd", "command"), true, out k) && !char.IsDigit(n[0])) return k;
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }
    }

    public struct Touch
    {
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Delete = 127, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39,
        LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftCurlyBracket = 123, Pipe = 124, RightCurlyBracket = 125, Tilde = 126,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304,
        RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312,
        AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }
}
