// Stand-in for UnityEngine.Mathf (Unity engine, not available from a registry).
using System;

namespace UnityEngine;

public static class Mathf
{
    public const float PI = MathF.PI;
    public const float Infinity = float.PositiveInfinity;
    public const float Epsilon = float.Epsilon;
    public const float Deg2Rad = PI / 180f;
    public const float Rad2Deg = 180f / PI;

    public static float Abs(float f) => MathF.Abs(f);
    public static int Abs(int value) => Math.Abs(value);

    public static float Min(float a, float b) => a < b ? a : b;
    public static int Min(int a, int b) => a < b ? a : b;
    public static float Max(float a, float b) => a > b ? a : b;
    public static int Max(int a, int b) => a > b ? a : b;

    public static float Min(params float[] values)
    {
        if (values.Length == 0)
            return 0f;
        float min = values[0];
        for (int i = 1; i < values.Length; i++)
            if (values[i] < min)
                min = values[i];
        return min;
    }

    public static float Max(params float[] values)
    {
        if (values.Length == 0)
            return 0f;
        float max = values[0];
        for (int i = 1; i < values.Length; i++)
            if (values[i] > max)
                max = values[i];
        return max;
    }

    public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
    public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
    public static float Clamp01(float value) => Clamp(value, 0f, 1f);

    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

    public static float SmoothStep(float from, float to, float t)
    {
        t = Clamp01(t);
        t = t * t * (3f - 2f * t);
        return from + (to - from) * t;
    }

    public static float Floor(float f) => MathF.Floor(f);
    public static float Ceil(float f) => MathF.Ceiling(f);
    public static float Round(float f) => MathF.Round(f);
    public static int FloorToInt(float f) => (int)MathF.Floor(f);
    public static int CeilToInt(float f) => (int)MathF.Ceiling(f);
    public static int RoundToInt(float f) => (int)MathF.Round(f);

    public static float Repeat(float t, float length) => Clamp(t - Floor(t / length) * length, 0f, length);

    public static float PingPong(float t, float length)
    {
        t = Repeat(t, length * 2f);
        return length - Abs(t - length);
    }

    public static float DeltaAngle(float current, float target)
    {
        float delta = Repeat(target - current, 360f);
        return delta > 180f ? delta - 360f : delta;
    }

    // 2D gradient noise, in [0, 1]. Equal inputs always give equal output.
    public static float PerlinNoise(float x, float y)
    {
        // The result is clamped to [0, 1] in this stub, while Unity's PerlinNoise can return
        // values slightly below 0 or above 1.
        int x0 = FloorToInt(x);
        int y0 = FloorToInt(y);
        float fx = x - x0;
        float fy = y - y0;

        float n00 = Gradient(x0, y0, fx, fy);
        float n10 = Gradient(x0 + 1, y0, fx - 1f, fy);
        float n01 = Gradient(x0, y0 + 1, fx, fy - 1f);
        float n11 = Gradient(x0 + 1, y0 + 1, fx - 1f, fy - 1f);

        float u = Fade(fx);
        float v = Fade(fy);
        float n = Lerp(Lerp(n00, n10, u), Lerp(n01, n11, u), v);

        // With unit gradients n lies in [-sqrt(1/2), sqrt(1/2)].
        return Clamp01(0.5f + n * 0.70710678f);
    }

    private static float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);

    // Dot product of the offset (dx, dy) with a pseudo-random unit gradient picked for the lattice point.
    private static float Gradient(int ix, int iy, float dx, float dy)
    {
        uint h = unchecked((uint)ix * 0x8DA6B343u ^ (uint)iy * 0xD8163841u);
        h ^= h >> 15;
        h = unchecked(h * 0x2C1B3C6Du);
        h ^= h >> 12;
        h = unchecked(h * 0x297A2D39u);
        h ^= h >> 15;
        float angle = (h & 0xFFFF) * (2f * PI / 65536f);
        return MathF.Cos(angle) * dx + MathF.Sin(angle) * dy;
    }
}
