// Stands in for the Unity engine's immediate-mode GUI: color, Box and Button. Nothing is drawn; a release
// of Input's left mouse button makes the first GUI.Button whose rect holds it (GUI coordinates: y down
// from the top) answer true once, in the OnGUI pass of that frame.
namespace UnityEngine
{
    public static class GUI
    {
        static bool s_HasClick;
        static Vector2 s_Click;

        public static Color color { get; set; } = Color.white;

        // A box takes no clicks, and nothing is drawn without a screen.
        public static void Box(Rect position, string text)
        {
        }

        public static bool Button(Rect position, string text)
        {
            if (s_HasClick && position.Contains(s_Click))
            {
                s_HasClick = false;
                return true;
            }
            return false;
        }

        internal static void BeginPass()
        {
            s_HasClick = false;
            if (Input.GetMouseButtonUp(0))
            {
                s_HasClick = true;
                s_Click = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
            }
        }

        internal static void EndPass()
        {
            s_HasClick = false;
        }

        internal static void Reset()
        {
            s_HasClick = false;
            color = Color.white;
        }
    }
}
