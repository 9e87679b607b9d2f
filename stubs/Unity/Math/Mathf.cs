// Stand-in for UnityEngine's Mathf and Random: float maths with Unity's formulas, and a
// System.Random behind Random.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;
        public static readonly float Epsilon = float.Epsilon;

        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Exp(float power) => (float)Math.Exp(power);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static float Abs(float f) => Math.Abs(f);
        public static int Abs(int value) => Math.Abs(value);
        public static float Sign(float f) => f >= 0f ? 1f : -1f;
        public static float Round(float f) => (float)Math.Round(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);

        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Min(params float[] values)
        {
            if (values.Length == 0) return 0f;
            float m = values[0];
            for (int i = 1; i < values.Length; i++) if (values[i] < m) m = values[i];
            return m;
        }
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;

        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);

        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float MoveTowards(float current, float target, float maxDelta) =>
            Math.Abs(target - current) <= maxDelta ? target : current + Sign(target - current) * maxDelta;
        public static float Repeat(float t, float length) => Clamp(t - (float)Math.Floor(t / length) * length, 0f, length);

        public static bool Approximately(float a, float b) =>
            Math.Abs(b - a) < Math.Max(1E-06f * Math.Max(Math.Abs(a), Math.Abs(b)), Epsilon * 8f);

        /// <summary>2D gradient noise in about 0..1 (0.5 on whole-number points), smooth like Unity's.</summary>
        public static float PerlinNoise(float x, float y)
        {
            // The values come from this stub's own hashed gradients, so they differ from Unity's
            // at the same point, and the result is clamped to 0..1, whereas Unity's can land
            // slightly below 0 or above 1.
            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
            float fx = x - x0, fy = y - y0;
            float u = Fade(fx), v = Fade(fy);
            float n0 = LerpUnclamped(Grad(x0, y0, fx, fy), Grad(x0 + 1, y0, fx - 1f, fy), u);
            float n1 = LerpUnclamped(Grad(x0, y0 + 1, fx, fy - 1f), Grad(x0 + 1, y0 + 1, fx - 1f, fy - 1f), u);
            return Clamp01(0.5f + 0.5f * LerpUnclamped(n0, n1, v));
        }

        static float LerpUnclamped(float a, float b, float t) => a + (b - a) * t;
        static float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);

        static float Grad(int ix, int iy, float dx, float dy)
        {
            uint h = unchecked((uint)(ix * 374761393 + iy * 668265263));
            h = unchecked((h ^ (h >> 13)) * 1274126177u);
            h ^= h >> 16;
            switch (h & 7)
            {
                case 0: return dx + dy;
                case 1: return dx - dy;
                case 2: return -dx + dy;
                case 3: return -dx - dy;
                case 4: return dx;
                case 5: return -dx;
                case 6: return dy;
                default: return -dy;
            }
        }
    }

    public static class Random
    {
        static readonly System.Random _rng = new System.Random();

        /// <summary>Between 0 and 1, both included.</summary>
        public static float value => (float)(_rng.Next(0, 16777217) / 16777216.0);

        /// <summary>Float range: max included.</summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        /// <summary>Int range: max excluded (min when the range is empty).</summary>
        public static int Range(int minInclusive, int maxExclusive) =>
            maxExclusive > minInclusive ? _rng.Next(minInclusive, maxExclusive) : minInclusive;

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    var p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (p.sqrMagnitude <= 1f) return p;
                }
            }
        }
    }
}
