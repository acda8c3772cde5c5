// Stand-in for UnityEngine.Random (Unity engine, not available from a registry).
namespace UnityEngine;

public static class Random
{
    private static System.Random generator = new System.Random();

    public static void InitState(int seed) => generator = new System.Random(seed);

    // Uniform in [0, 1], both ends included.
    public static float value => generator.Next(0, (1 << 24) + 1) / (float)(1 << 24);

    // Inclusive of both ends.
    public static float Range(float minInclusive, float maxInclusive) =>
        minInclusive + (maxInclusive - minInclusive) * value;

    // The upper bound is excluded; an empty range gives min.
    public static int Range(int minInclusive, int maxExclusive) =>
        maxExclusive <= minInclusive ? minInclusive : generator.Next(minInclusive, maxExclusive);
}
