// Stand-in for Unity's Time: runs by the engine's fixed frame step, never by the wall clock.
namespace UnityEngine
{
    public static class Time
    {
        internal static double scaledTime, realTime;
        internal static bool inFixedStep;
        static float frameDelta;

        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;

        /// <summary>
        /// Ignores inFixedStep; Unity returns fixedTime when this is read inside FixedUpdate.
        /// </summary>
        public static float time { get { return (float)scaledTime; } }
        public static float realtimeSinceStartup { get { return (float)realTime; } }
        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : frameDelta * timeScale; } }
        public static float unscaledDeltaTime { get { return frameDelta; } }
        public static int frameCount { get; private set; }

        internal static void BeginFrame(float step)
        {
            frameCount++;
            frameDelta = step;
            scaledTime += step * timeScale;
            realTime += step;
        }

        internal static void Reset()
        {
            scaledTime = realTime = 0;
            frameCount = 0;
            frameDelta = 0f;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
