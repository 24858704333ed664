// Stand-in for UnityEngine.Time (Unity engine): simulated frame time, advanced by StandIn.Engine.Step.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        internal static Stopwatch s_Clock = Stopwatch.StartNew();
        static float s_TimeScale = 1f;

        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float realtimeSinceStartup => (float)s_Clock.Elapsed.TotalSeconds;

        public static float timeScale
        {
            get => s_TimeScale;
            // Negatives become 0 and there is no cap, whereas Unity rejects values outside 0 to
            // 100 with an error.
            set => s_TimeScale = value < 0f ? 0f : value;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = 0f;
            frameCount = 0;
            s_TimeScale = 1f;
            fixedDeltaTime = 0.02f;
            s_Clock.Restart();
        }
    }
}
