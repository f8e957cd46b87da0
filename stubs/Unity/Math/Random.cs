// Stand-in for UnityEngine's Random (part of the Unity engine, which can't run here).
namespace UnityEngine
{
    /// <summary>Global pseudo-random numbers (not Unity's sequence).</summary>
    public static class Random
    {
        private static System.Random rng = new System.Random();

        /// <summary>Reseeds the generator.</summary>
        public static void InitState(int seed)
        {
            rng = new System.Random(seed);
        }

        /// <summary>A float in [0,1] inclusive.</summary>
        public static float value => (float)(rng.Next(0, 0x1000001) / (double)0x1000000);

        /// <summary>An int in [min, max) (max excluded); min when max &lt;= min.</summary>
        public static int Range(int minInclusive, int maxExclusive) =>
            maxExclusive <= minInclusive ? minInclusive : rng.Next(minInclusive, maxExclusive);

        /// <summary>A float in [min, max] (both included).</summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
    }
}
