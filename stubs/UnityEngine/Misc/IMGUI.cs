// Stand-in for the Unity engine (UnityEngine): immediate-mode GUI used by debug windows. Nothing is drawn; controls hand
// back what they were given (a toggle its value, a field its text, a slider its value clamped to the range) and a button
// is pressed (a toggle flipped) only when the host says so through GUI.PressNextButton(label).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent("");
        public string text { get; set; } = "";
        public string tooltip { get; set; } = "";
        public GUIContent() { }
        public GUIContent(string text) { this.text = text ?? ""; }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
        public Texture2D background { get; set; }
    }

    public class GUIStyle
    {
        public string name { get; set; } = "";
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public Font font { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; } = true;
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public RectOffset padding { get; set; } = new RectOffset();
        public RectOffset margin { get; set; } = new RectOffset();
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            name = other.name; fontSize = other.fontSize; fontStyle = other.fontStyle; font = other.font; alignment = other.alignment;
            wordWrap = other.wordWrap; richText = other.richText;
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
            margin = new RectOffset(other.margin.left, other.margin.right, other.margin.top, other.margin.bottom);
        }

        // Rough text metrics: half the font size per character, 1.2 times it per line.
        float Size { get { return fontSize > 0 ? fontSize : 13f; } }
        public Vector2 CalcSize(GUIContent content)
        {
            string[] lines = (content != null ? content.text : "").Split('\n');
            int longest = 0;
            foreach (string l in lines) longest = Math.Max(longest, l.Length);
            return new Vector2(longest * Size * 0.5f + padding.horizontal, lines.Length * Size * 1.2f + padding.vertical);
        }
    }

    public class GUISkin : ScriptableObject
    {
        public GUIStyle label { get; set; } = new GUIStyle { name = "label", wordWrap = true };
        public GUIStyle button { get; set; } = new GUIStyle { name = "button", alignment = TextAnchor.MiddleCenter };
        public GUIStyle box { get; set; } = new GUIStyle { name = "box", alignment = TextAnchor.UpperCenter };
        public GUIStyle window { get; set; } = new GUIStyle { name = "window" };
        public GUIStyle textField { get; set; } = new GUIStyle { name = "textfield" };
        public GUIStyle textArea { get; set; } = new GUIStyle { name = "textarea", wordWrap = true };
        public GUIStyle toggle { get; set; } = new GUIStyle { name = "toggle" };
    }

    public sealed class GUILayoutOption
    {
        internal readonly string type;
        internal readonly object value;
        internal GUILayoutOption(string type, object value) { this.type = type; this.value = value; }
    }

    public static class GUI
    {
        static GUISkin skinValue, defaultSkin;
        static readonly List<string> pressed = new List<string>();
        public static GUISkin skin { get { return skinValue ?? (defaultSkin ?? (defaultSkin = ScriptableObject.CreateInstance<GUISkin>())); } set { skinValue = value; } }
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static bool changed { get; set; }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        // Host hook: the next button (or toggle) drawn with this label reports a click.
        public static void PressNextButton(string label) { pressed.Add(label); }
        internal static bool Clicked(string label)
        {
            if (!enabled || !pressed.Remove(label)) return false;
            changed = true;
            return true;
        }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Box(Rect position, string text) { }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) { return new GUILayoutOption("width", width); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption("height", height); }
        public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption("expandWidth", expand); }

        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
        public static void Box(string text, params GUILayoutOption[] options) { }
        public static void Box(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { }
        public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Clicked(text); }
        /// <summary>
        /// Always returns the value unchanged, even if the host pressed this label. Only the
        /// GUIContent overload below reads GUI.PressNextButton, whereas in Unity a click flips
        /// either form.
        /// </summary>
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return value; }
        public static bool Toggle(bool value, GUIContent content, params GUILayoutOption[] options) { return GUI.Clicked(content.text) ? !value : value; }
        public static string TextField(string text, params GUILayoutOption[] options) { return text; }
        public static string TextArea(string text, params GUILayoutOption[] options) { return text; }
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            return Mathf.Clamp(value, Math.Min(leftValue, rightValue), Math.Max(leftValue, rightValue));
        }
        public static void Space(float pixels) { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
    }

    public static class GUILayoutUtility
    {
        static Rect last;
        /// <summary>
        /// Always places the rect at the origin with the style's rough size. Unity returns the rect
        /// that its layout pass reserves.
        /// </summary>
        public static Rect GetRect(GUIContent content, GUIStyle style) { Vector2 s = style.CalcSize(content); return last = new Rect(0f, 0f, s.x, s.y); }
    }

    public static class GUIUtility
    {
        public static int hotControl { get; set; }
        /// <summary>
        /// A plain string in this stub. Unity reads and writes the operating system clipboard.
        /// </summary>
        public static string systemCopyBuffer { get; set; } = "";
    }
}
