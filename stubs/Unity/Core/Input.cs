// Stand-in for UnityEngine.Input, KeyCode and Cursor: the stand-in player feeds keys, mouse
// buttons, the mouse position and axes through EngineHost; a press lasts one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        static readonly HashSet<KeyCode> s_ReleaseNext = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; internal set; }

        public static bool GetKey(KeyCode key) => s_Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        /// <summary>An axis the host set this frame; else the default Horizontal and Vertical axes of held keys (arrows, WASD).</summary>
        public static float GetAxis(string axisName)
        {
            if (s_Axes.TryGetValue(axisName, out float v)) return v;
            float Keys(KeyCode plus, KeyCode plusAlt, KeyCode minus, KeyCode minusAlt)
                => (GetKey(plus) || GetKey(plusAlt) ? 1f : 0f) - (GetKey(minus) || GetKey(minusAlt) ? 1f : 0f);
            // The key axes return the raw values -1, 0 or 1 at once, and an unknown axis gives 0
            // in this stub, unlike Unity, which smooths the value by the axis's sensitivity and
            // gravity and throws for an axis that is not set up.
            return axisName switch
            {
                "Horizontal" => Keys(KeyCode.RightArrow, KeyCode.D, KeyCode.LeftArrow, KeyCode.A),
                "Vertical" => Keys(KeyCode.UpArrow, KeyCode.W, KeyCode.DownArrow, KeyCode.S),
                _ => 0f,
            };
        }
        /// <summary>The frame a button of the project's input settings went down: "Chat" is bound to Return.</summary>
        public static bool GetButtonDown(string buttonName) => buttonName == "Chat" && GetKeyDown(KeyCode.Return);

        internal static void Press(KeyCode key) { s_Held.Add(key); s_Down.Add(key); s_ReleaseNext.Add(key); }
        internal static void Hold(KeyCode key, bool held)
        {
            if (held && s_Held.Add(key)) s_Down.Add(key);
            if (!held && s_Held.Remove(key)) s_Up.Add(key);
            s_ReleaseNext.Remove(key);
        }
        internal static void SetAxis(string name, float value) => s_Axes[name] = value;

        internal static void EndFrame()
        {
            s_Down.Clear(); s_Up.Clear(); s_Axes.Clear();
            foreach (KeyCode k in s_ReleaseNext) if (s_Held.Remove(k)) s_Up.Add(k);
            s_ReleaseNext.Clear();
        }

        internal static void ResetInput() { s_Held.Clear(); s_Down.Clear(); s_Up.Clear(); s_Axes.Clear(); s_ReleaseNext.Clear(); mousePosition = Vector3.zero; }
    }

    public enum CursorMode { Auto, ForceSoftware }

    public static class Cursor
    {
        public static Texture2D current { get; private set; }
        /// <summary>
        /// The hotspot and cursor mode are ignored in this stub; only the texture is recorded in
        /// current, which Unity's Cursor does not expose.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) => current = texture;
    }
}
