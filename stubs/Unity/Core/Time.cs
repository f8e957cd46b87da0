// Stand-in for UnityEngine.Time (part of the Unity engine, which can't run here).
namespace UnityEngine
{
    /// <summary>The frame clock, advanced by EngineLoop.Step.</summary>
    public static class Time
    {
        /// <summary>Seconds the current frame covers.</summary>
        public static float deltaTime { get; private set; }

        /// <summary>Seconds since the start (sum of deltaTime).</summary>
        public static float time => (float)timeAsDouble;

        public static double timeAsDouble { get; private set; }

        /// <summary>Frames stepped so far (1 during the first frame).</summary>
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            deltaTime = dt;
            timeAsDouble += dt;
            frameCount++;
        }

        internal static void Reset()
        {
            deltaTime = 0f;
            timeAsDouble = 0;
            frameCount = 0;
        }
    }
}
