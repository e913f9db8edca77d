// Stand-in for Unity's UnityEngine.Random (headless engine math) on System.Random; InitState makes it repeatable.
using System;

namespace UnityEngine
{
    public static class Random
    {
        const int Steps = 1 << 24;
        static System.Random generator = new System.Random();

        public static void InitState(int seed) { generator = new System.Random(seed); }

        // A float in [0, 1], both ends included as in Unity.
        public static float value => generator.Next(Steps + 1) / (float)Steps;

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        // The upper bound is left out; equal bounds give min; reversed bounds give (max, min].
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return minInclusive + (int)(NextUInt() % (uint)(maxExclusive - minInclusive));
            if (minInclusive > maxExclusive) return minInclusive - (int)(NextUInt() % (uint)(minInclusive - maxExclusive));
            return minInclusive;
        }

        static uint NextUInt()
        {
            return (uint)generator.NextInt64(0, 1L << 32);
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = value * 2f * MathF.PI;
                float radius = MathF.Sqrt(value);
                return new Vector2(MathF.Cos(angle) * radius, MathF.Sin(angle) * radius);
            }
        }
    }
}
