// Stands in for the Unity engine's Screen: the size of the game's screen, 1280x720 unless SetResolution
// changes it (there is no window, so fullscreen has no effect).
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; private set; } = 1280;

        public static int height { get; private set; } = 720;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }

        internal static void Reset()
        {
            SetResolution(1280, 720, false);
        }
    }
}
