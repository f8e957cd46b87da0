// Stand-in for UnityEngine's Color and ColorUtility (part of the Unity engine, which can't run here).
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>An RGBA colour with float components in [0,1].</summary>
    [Serializable]
    public struct Color : IEquatable<Color>
    {
        /// <summary>
        /// Plain RGBA colours with component-wise interpolation, plus conversion of a colour to an
        /// upper-case hex string with each channel clamped to [0,1] and rounded to a byte.
        /// </summary>
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public Color(float r, float g, float b) : this(r, g, b, 1f) { }

        public static Color red => new Color(1f, 0f, 0f);
        public static Color green => new Color(0f, 1f, 0f);
        public static Color white => new Color(1f, 1f, 1f);
        public static Color yellow => new Color(1f, 0.92156863f, 0.015686275f);
        public static Color cyan => new Color(0f, 1f, 1f);
        public static Color magenta => new Color(1f, 0f, 1f);
        public static Color aliceBlue => new Color(0.9411765f, 0.972549f, 1f);
        public static Color yellowGreen => new Color(0.6039216f, 0.8039216f, 0.19607843f);

        /// <summary>Component-wise interpolation, t clamped to [0,1].</summary>
        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        public bool Equals(Color other) => r.Equals(other.r) && g.Equals(other.g) && b.Equals(other.b) && a.Equals(other.a);
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(r, g, b, a);

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    /// <summary>Colour to/from HTML hex strings.</summary>
    public static class ColorUtility
    {
        private static int Byte(float f) => (int)MathF.Round(Mathf.Clamp01(f) * 255f);

        /// <summary>"RRGGBB" in upper-case hex.</summary>
        public static string ToHtmlStringRGB(Color c) => $"{Byte(c.r):X2}{Byte(c.g):X2}{Byte(c.b):X2}";
    }
}
