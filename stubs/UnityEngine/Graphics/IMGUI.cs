// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUIStyle, GUISkin, GUIUtility) and Gizmos
// (Unity engine). Nothing is drawn or laid out: windows run their contents at once, labels and spaces do
// nothing, a text field returns its text and a slider its (clamped) value. Button and Toggle answer a click
// that a test queues with GUI.SimulateClick(label); GUI.ShownWindows names the windows the last GUI pass drew.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public sealed class GUILayoutOption { }

    public class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { fontStyle = other.fontStyle; }

        public FontStyle fontStyle { get; set; }
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle label { get; set; } = new GUIStyle();
    }

    public static class GUIUtility
    {
        // The system clipboard; the stand-in keeps it in the process.
        public static string systemCopyBuffer { get; set; } = "";
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        static readonly List<string> s_Clicks = new List<string>();
        static readonly Dictionary<string, int> s_Windows = new Dictionary<string, int>(); // title, frame last drawn
        static GUISkin s_Skin;

        static GUI() => EngineLoop.ResetHandlers += () => { s_Clicks.Clear(); s_Windows.Clear(); enabled = true; color = contentColor = Color.white; };

        public static bool enabled { get; set; } = true;
        public static Color color { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;

        public static GUISkin skin
        {
            get { if (!s_Skin) s_Skin = ScriptableObject.CreateInstance<GUISkin>(); return s_Skin; }
            set => s_Skin = value;
        }

        // Stand-in hook: the next enabled Button or Toggle drawn with this label is clicked.
        public static void SimulateClick(string label) => s_Clicks.Add(label);

        internal static bool Clicked(string label) => enabled && s_Clicks.Remove(label);

        // Stand-in hook: the titles of the windows drawn in this frame's GUI pass.
        public static IEnumerable<string> ShownWindows => s_Windows.Where(w => w.Value == Time.frameCount).Select(w => w.Key);

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            s_Windows[text] = Time.frameCount;
            func(id);
            return clientRect;
        }

        public static void DragWindow() { }
        public static void DrawTexture(Rect position, Texture image) { }

        public abstract class Scope : IDisposable
        {
            public void Dispose() { }
        }
    }

    public static class GUILayout
    {
        static readonly GUILayoutOption s_Option = new GUILayoutOption();

        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
        public static bool Button(string text, params GUILayoutOption[] options) => GUI.Clicked(text);
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => GUI.Clicked(text) ? !value : value;
        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) => Toggle(value, text);
        public static string TextField(string text, params GUILayoutOption[] options) => text;
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) =>
            Mathf.Clamp(value, Mathf.Min(leftValue, rightValue), Mathf.Max(leftValue, rightValue));
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static GUILayoutOption ExpandWidth(bool expand) => s_Option;

        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options) => GUI.Window(id, screenRect, func, text);

        public class HorizontalScope : GUI.Scope { public HorizontalScope(params GUILayoutOption[] options) { } }
        public class VerticalScope : GUI.Scope { public VerticalScope(params GUILayoutOption[] options) { } }

        public class ScrollViewScope : GUI.Scope
        {
            public ScrollViewScope(Vector2 scrollPosition, params GUILayoutOption[] options) { this.scrollPosition = scrollPosition; }
            public Vector2 scrollPosition { get; set; }
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
