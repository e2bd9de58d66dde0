// Stand-in for UnityEngine's immediate-mode GUI (UnityEngine.IMGUIModule): styles keep their state, nothing is drawn; GUILayout.Click lets the caller press a button.
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public string name;
        public TextAnchor alignment;
        public int fontSize;
        public float fixedWidth;
        public float fixedHeight;
        public GUIStyleState normal = new GUIStyleState();

        public GUIStyle() { name = ""; }
        public GUIStyle(string styleName) { name = styleName; }
    }

    public class GUISkin
    {
        public Font font;
    }

    public static class GUI
    {
        public static GUISkin skin { get; set; } = new GUISkin();
    }

    public static class GUILayout
    {
        static readonly HashSet<string> s_Clicks = new HashSet<string>();

        // The next GUILayout.Button with this text reports a click.
        public static void Click(string text) { s_Clicks.Add(text); }

        public static bool Button(string text, GUIStyle style) { return s_Clicks.Remove(text); }
        public static void Label(string text, GUIStyle style) { }
        public static void Space(float pixels) { }
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginVertical() { }
        public static void EndVertical() { }
        public static void BeginHorizontal() { }
        public static void EndHorizontal() { }
    }
}
