// Replacement for the maker's library random helpers of ZenleVia.UnityUtils.Common, written from the callers in src/.
using System.Collections.Generic;
using System.Linq;

namespace ZenleVia.UnityUtils.Common
{
    public static class RandomUtils
    {
        /// <summary>
        /// One element picked uniformly with UnityEngine.Random; default when the sequence is empty.
        /// </summary>
        public static T PickRandom<T>(this IEnumerable<T> source)
        {
            IReadOnlyList<T> list = source as IReadOnlyList<T> ?? source.ToList();
            return list.Count == 0 ? default : list[UnityEngine.Random.Range(0, list.Count)];
        }

        /// <summary>
        /// Uniform float in [0, 1).
        /// </summary>
        public static float NextFloat(this System.Random random) => (float)(random.Next(1 << 24) / (double)(1 << 24));
    }
}
