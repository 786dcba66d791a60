// Stands in for the Unity engine's Input (and KeyCode): axes, buttons, keys, mouse and accelerometer as
// the start program or a test sets them (stand-in controls), nothing pressed by default. A button, key or
// mouse button set down is down (and held) during the next frame and reported up the frame after.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        KeypadEnter = 271,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276
    }

    public static class Input
    {
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        static readonly Press<string> s_Buttons = new Press<string>();
        static readonly Press<KeyCode> s_Keys = new Press<KeyCode>();
        static readonly Press<int> s_Mouse = new Press<int>();
        static Vector3 s_MousePosition;
        static Vector3 s_Acceleration;

        // Presses set between frames, down in the next one and up in the one after.
        sealed class Press<T>
        {
            internal HashSet<T> Pending = new HashSet<T>();
            internal HashSet<T> Down = new HashSet<T>();
            internal HashSet<T> Up = new HashSet<T>();

            internal void BeginFrame()
            {
                Up = Down;
                Up.ExceptWith(Pending);
                Down = Pending;
                Pending = new HashSet<T>();
            }

            internal void Clear()
            {
                Pending.Clear();
                Down.Clear();
                Up.Clear();
            }
        }

        // ---------- engine API ----------

        public static float GetAxis(string axisName)
        {
            float v;
            return s_Axes.TryGetValue(axisName, out v) ? v : 0f;
        }

        public static bool GetButtonDown(string buttonName)
        {
            return s_Buttons.Down.Contains(buttonName);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_Keys.Down.Contains(key);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return s_Mouse.Down.Contains(button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return s_Mouse.Up.Contains(button);
        }

        public static Vector3 mousePosition
        {
            get { return s_MousePosition; }
        }

        public static Vector3 acceleration
        {
            get { return s_Acceleration; }
        }

        // ---------- stand-in controls ----------

        public static void SetAxis(string axisName, float value)
        {
            s_Axes[axisName] = value;
        }

        public static void SetButtonDown(string buttonName)
        {
            s_Buttons.Pending.Add(buttonName);
        }

        public static void SetKeyDown(KeyCode key)
        {
            s_Keys.Pending.Add(key);
        }

        public static void SetMouseButtonDown(int button)
        {
            s_Mouse.Pending.Add(button);
        }

        public static void SetMousePosition(Vector3 position)
        {
            s_MousePosition = position;
        }

        public static void SetAcceleration(Vector3 value)
        {
            s_Acceleration = value;
        }

        public static void ResetAll()
        {
            s_Axes.Clear();
            s_Buttons.Clear();
            s_Keys.Clear();
            s_Mouse.Clear();
            s_MousePosition = Vector3.zero;
            s_Acceleration = Vector3.zero;
        }

        internal static void BeginFrame()
        {
            s_Buttons.BeginFrame();
            s_Keys.BeginFrame();
            s_Mouse.BeginFrame();
        }
    }
}
