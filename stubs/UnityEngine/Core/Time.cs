// Stands in for the Unity engine's Time: frame and fixed-step clocks, advanced only by EngineLoop.
// realtimeSinceStartup is the loop-advanced unscaled time, so runs are deterministic.
namespace UnityEngine
{
    public static class Time
    {
        internal static double s_Time;
        internal static double s_FixedTime;
        internal static double s_UnscaledTime;
        internal static float s_DeltaTime;
        internal static float s_UnscaledDeltaTime;
        internal static bool s_InFixedStep;
        static float s_FixedDeltaTime = 0.02f;
        static float s_TimeScale = 1f;

        // Inside a fixed step time and deltaTime are the fixed ones, as in the engine.
        public static float time
        {
            get { return (float)CurrentTime; }
        }

        internal static double CurrentTime
        {
            get { return s_InFixedStep ? s_FixedTime : s_Time; }
        }

        public static float deltaTime
        {
            get { return s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime; }
        }

        public static float fixedDeltaTime
        {
            get { return s_FixedDeltaTime; }
            set
            {
                if (value > 0f)
                {
                    s_FixedDeltaTime = value;
                }
            }
        }

        public static float fixedTime
        {
            get { return (float)s_FixedTime; }
        }

        public static float unscaledDeltaTime
        {
            get { return s_UnscaledDeltaTime; }
        }

        public static float realtimeSinceStartup
        {
            get { return (float)s_UnscaledTime; }
        }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value < 0f ? 0f : value; }
        }

        public static int frameCount { get; internal set; }

        // The only level starts at the last EngineLoop.Reset, when the clocks start again.
        public static float timeSinceLevelLoad
        {
            get { return time; }
        }

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            s_UnscaledDeltaTime = dt;
            s_UnscaledTime += dt;
            s_DeltaTime = dt * s_TimeScale;
            s_Time += s_DeltaTime;
        }

        internal static void Reset()
        {
            s_Time = 0;
            s_FixedTime = 0;
            s_UnscaledTime = 0;
            s_DeltaTime = 0f;
            s_UnscaledDeltaTime = 0f;
            s_InFixedStep = false;
            s_FixedDeltaTime = 0.02f;
            s_TimeScale = 1f;
            frameCount = 0;
        }
    }
}
