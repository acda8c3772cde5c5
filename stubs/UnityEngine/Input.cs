// Stand-in for Unity's Input, KeyCode and the OnGUI Event (Unity engine, not available from a registry).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8 }

    public class Event
    {
        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
        public static Event current { get; internal set; }
    }

    /// <summary>What the host set for one frame: axes, held and newly pressed buttons and keys.</summary>
    internal sealed class FrameInput
    {
        internal readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal readonly HashSet<string> buttons = new HashSet<string>(), buttonsDown = new HashSet<string>();
        internal readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>();
        internal readonly List<Event> events = new List<Event>();
    }

    public static class Input
    {
        internal static FrameInput next = new FrameInput();
        static FrameInput current = new FrameInput();

        internal static void BeginFrame() { current = next; next = new FrameInput(); }
        internal static List<Event> TakeEvents() { var e = current.events.ToList(); current.events.Clear(); return e; }
        internal static void ResetInput() { next = new FrameInput(); current = new FrameInput(); }

        /// <summary>
        /// An axis name the host never set reads as 0 in this stub, unlike Unity, which throws an
        /// ArgumentException for an axis that is not set up in its input settings.
        /// </summary>
        public static float GetAxis(string axisName) => current.axes.TryGetValue(axisName, out var v) ? v : 0f;
        /// <summary>
        /// An unknown button name gives false here, where Unity throws an ArgumentException.
        /// </summary>
        public static bool GetButton(string buttonName) => current.buttons.Contains(buttonName);
        public static bool GetButtonDown(string buttonName) => current.buttonsDown.Contains(buttonName);
        public static bool GetKey(KeyCode key) => current.keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => current.keysDown.Contains(key);
        public static bool anyKeyDown => current.keysDown.Count > 0 || current.buttonsDown.Count > 0;
    }
}
