// Stands in for the Unity engine's Application (and RuntimePlatform): always playing, on a settable
// platform (Application.SetPlatform, a stand-in control; WindowsPlayer by default, so the game takes its
// desktop path), targetFrameRate, Quit (raises EngineLoop.QuitRequested) and logMessageReceived.
namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        OSXWebPlayer = 3,
        WindowsWebPlayer = 5,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        // Every message written through Debug.
        public static event LogCallback logMessageReceived;

        public static bool isPlaying
        {
            get { return true; }
        }

        public static RuntimePlatform platform { get; private set; } = RuntimePlatform.WindowsPlayer;

        public static int targetFrameRate { get; set; } = -1;

        public static void Quit()
        {
            EngineLoop.QuitRequested = true;
        }

        public static void SetPlatform(RuntimePlatform value)
        {
            platform = value;
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback handler = logMessageReceived;
            if (handler != null)
            {
                handler(condition, stackTrace, type);
            }
        }
    }
}
