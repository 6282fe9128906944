// Stand-in for UnityEngine.Random (Unity engine): one seeded generator (seed 0 by default, or UNITY_STANDIN_SEED) so runs repeat.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static readonly System.Random s_Random = new System.Random(
            int.TryParse(Environment.GetEnvironmentVariable("UNITY_STANDIN_SEED"), out int seed) ? seed : 0);

        // Inclusive of both 0 and 1, like Unity's.
        public static float value => s_Random.Next(0, (1 << 24) + 1) / (float)(1 << 24);

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        // Max is exclusive; an empty or reversed range gives min.
        public static int Range(int minInclusive, int maxExclusive) =>
            maxExclusive <= minInclusive ? minInclusive : s_Random.Next(minInclusive, maxExclusive);
    }
}
