// Stand-in for the engine (UnityEngine): immediate-mode GUI. There is no real layout or drawing:
// GUILayout records what it is asked to draw, in order, and answers the clicks and slider moves that
// the host queued through EngineHost.
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public enum FontStyle
    {
        Normal,
        Bold
    }

    public enum TextAnchor
    {
        UpperLeft,
        MiddleRight = 5
    }

    public enum EventType
    {
        MouseDown,
        ScrollWheel = 6,
        Used = 12
    }

    public class Event
    {
        /// <summary>
        /// The engine never sets this here, so it stays null unless code assigns it, while Unity
        /// supplies the current event during OnGUI.
        /// </summary>
        public static Event current { get; set; }
        public Vector2 mousePosition;
        public bool isMouse;
        public EventType type;

        public void Use()
        {
            type = EventType.Used;
        }
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(),
            focused = new GUIStyleState(), onNormal = new GUIStyleState(), onActive = new GUIStyleState(),
            onFocused = new GUIStyleState();
        public RectOffset border = new RectOffset(), padding = new RectOffset();
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool wordWrap;
        public float fixedHeight;

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            normal = Copy(other.normal);
            hover = Copy(other.hover);
            active = Copy(other.active);
            focused = Copy(other.focused);
            onNormal = Copy(other.onNormal);
            onActive = Copy(other.onActive);
            onFocused = Copy(other.onFocused);
            border = new RectOffset(other.border.left, other.border.right, other.border.top, other.border.bottom);
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            fixedHeight = other.fixedHeight;
        }

        static GUIStyleState Copy(GUIStyleState state)
        {
            return new GUIStyleState { background = state.background, textColor = state.textColor };
        }
    }

    public class GUISkin : Object
    {
        public GUIStyle label = new GUIStyle(), button = new GUIStyle(), window = new GUIStyle(), box = new GUIStyle();

        // A copy has styles of its own, so changing it leaves the original as it was.
        internal override Object Copy(System.Action<GameObject> place)
        {
            GUISkin copy = (GUISkin)base.Copy(place);
            copy.label = new GUIStyle(label);
            copy.button = new GUIStyle(button);
            copy.window = new GUIStyle(window);
            copy.box = new GUIStyle(box);
            return copy;
        }
    }

    public class GUILayoutOption
    {
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static GUISkin skin { get; set; } = new GUISkin();

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
        {
            // The window function is called once, directly, and the rect comes back unchanged;
            // Unity runs it through its own GUI events.
            func(id);
            return clientRect;
        }

        /// <summary>
        /// Does nothing here, so windows never move; in Unity this lets the user drag the window by
        /// that area.
        /// </summary>
        public static void DragWindow(Rect position)
        {
        }
    }

    public static class GUILayout
    {
        // What the current draw has recorded, and how many sliders it has drawn.
        internal static readonly List<string> drawn = new List<string>();
        internal static int sliders;
        internal static string clicked;
        internal static readonly Dictionary<int, float> moved = new Dictionary<int, float>();

        public static void BeginHorizontal() { }
        public static void EndHorizontal() { }
        public static void BeginVertical(GUIStyle style) { }
        public static void EndVertical() { }
        public static void EndScrollView() { }
        public static void FlexibleSpace() { }
        public static void Space(float pixels) { }

        public static Vector2 BeginScrollView(Vector2 scrollPosition)
        {
            return scrollPosition;
        }

        public static GUILayoutOption Width(float width)
        {
            return new GUILayoutOption();
        }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            drawn.Add("label: " + text);
        }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            drawn.Add("button: " + text);
            // True for every button whose text matches the queued click, with no mouse event
            // involved, unlike Unity, which reports a click on that one button only.
            return text == clicked;
        }

        public static float HorizontalSlider(float value, float leftValue, float rightValue)
        {
            sliders++;
            drawn.Add(string.Format(CultureInfo.InvariantCulture, "slider {0}: {1:0.###} ({2:0.###}-{3:0.###})", sliders, value, leftValue, rightValue));
            float next;
            return moved.TryGetValue(sliders, out next) ? next : value;
        }
    }
}
