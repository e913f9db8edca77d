// Stand-in helper for Unity's math ToString (headless engine math): floats printed as Unity 2019's Mono runtime does.
using System;
using System.Globalization;

namespace UnityEngine
{
    internal static class MathFormat
    {
        // Invariant culture, 7 significant digits, halves away from zero, no "-0.0".
        public static string F(float f, string format)
        {
            if (float.IsNaN(f) || float.IsInfinity(f) || MathF.Abs(f) > 7.9e27f)
                return f.ToString(format, CultureInfo.InvariantCulture);
            return ((decimal)f).ToString(format, CultureInfo.InvariantCulture);
        }

        public static string Join(string format, params float[] values)
        {
            string[] parts = new string[values.Length];
            for (int i = 0; i < values.Length; i++) parts[i] = F(values[i], format);
            return string.Join(", ", parts);
        }
    }
}
