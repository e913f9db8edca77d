// Stand-in for Unity's UnityEngine.Time (headless engine): simulated time advanced by UnityStub.Engine.Step.
namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's Time, this stub has no unscaledTime, unscaledDeltaTime or
    /// realtimeSinceStartup.
    /// </summary>
    public static class Time
    {
        static float scale = 1f;

        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }
        public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }

        public static float timeScale
        {
            get { return scale; }
            set { scale = value < 0 ? 0 : value; }
        }

        internal static float levelLoadTime;
        internal static float fixedTime;

        internal static void Reset()
        {
            time = deltaTime = levelLoadTime = fixedTime = 0f;
            frameCount = 0;
            scale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
