// Stand-in for UnityEngine (Unity engine), written for this project: the shared random number source.
namespace UnityEngine
{
    public static class Random
    {
        static readonly System.Random rng = new System.Random();

        // int form: max exclusive (returns min when max <= min); float form: both ends inclusive.
        public static int Range(int minInclusive, int maxExclusive) =>
            maxExclusive <= minInclusive ? minInclusive : rng.Next(minInclusive, maxExclusive);
        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (maxInclusive - minInclusive) * value;
        public static float value => (float)(rng.Next(0, 16777217) / 16777216.0);
    }
}
