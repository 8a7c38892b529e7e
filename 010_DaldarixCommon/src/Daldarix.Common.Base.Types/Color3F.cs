/*
 * An RGB colour value with public float channels mirrored by properties. It converts to Color4F
 * with alpha 1, from gamma-encoded to linear form, and to and from HSV, where GetHSV and FromHSV
 * invert each other for hue in [0, 360) and saturation and value in [0, 1]. Equality compares the
 * channels exactly. Pow maps non-positive channels to 0 before raising them.
 */
using System;

namespace Daldarix.Common.Base.Types
{
    /// <summary>
    /// An RGB colour with float channels (1 = full intensity; light colours may exceed 1).
    /// </summary>
    [Serializable]
    public struct Color3F : IEquatable<Color3F>
    {
        /// <summary>
        /// The display gamma that <see cref="InvGamma"/> removes.
        /// </summary>
        public const float Gamma = 2.2f;

        public float r;
        public float g;
        public float b;

        public Color3F(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
        }

        /// <summary>
        /// A grey with every channel set to <paramref name="value"/>.
        /// </summary>
        public Color3F(float value)
            : this(value, value, value)
        {
        }

        public float R
        {
            get { return r; }
            set { r = value; }
        }

        public float G
        {
            get { return g; }
            set { g = value; }
        }

        public float B
        {
            get { return b; }
            set { b = value; }
        }

        public static Color3F White { get { return new Color3F(1f); } }

        public static Color3F Black { get { return new Color3F(0f); } }

        public float Max()
        {
            return Math.Max(r, Math.Max(g, b));
        }

        public float Min()
        {
            return Math.Min(r, Math.Min(g, b));
        }

        public float Average()
        {
            return (r + g + b) / 3f;
        }

        /// <summary>
        /// The linear colour of a gamma-encoded one: every channel raised to <see cref="Gamma"/>.
        /// </summary>
        public Color3F InvGamma()
        {
            // Through Pow, zero or negative channels become 0 rather than the NaN that Math.Pow
            // gives for a negative base with a fractional exponent.
            return new Color3F(Pow(r, Gamma), Pow(g, Gamma), Pow(b, Gamma));
        }

        public Color4F ToColor4F()
        {
            return new Color4F(r, g, b, 1f);
        }

        /// <summary>
        /// Hue in degrees [0, 360), saturation and value in [0, 1] (value = largest channel).
        /// </summary>
        public void GetHSV(out float h, out float s, out float v)
        {
            var max = Max();
            var min = Min();
            var delta = max - min;
            v = max;
            // Black (max 0) gets saturation 0 instead of dividing by zero.
            s = max > 0f ? delta / max : 0f;
            // A grey, with all channels equal, has no hue and gets 0.
            if (delta <= 0f)
            {
                h = 0f;
                return;
            }

            // The largest channel picks the base sextant (red 0, green 2, blue 4), later times 60
            // degrees; for example (1, 0.5, 0) gives delta 1 and h 0.5, so 30 degrees.
            if (r >= max)
            {
                h = (g - b) / delta;
            }
            else if (g >= max)
            {
                h = 2f + (b - r) / delta;
            }
            else
            {
                h = 4f + (r - g) / delta;
            }

            h *= 60f;
            // Red-dominant colours with blue above green come out negative; (1, 0, 0.5) gives -30,
            // which wraps to 330.
            if (h < 0f)
            {
                h += 360f;
            }
        }

        /// <summary>
        /// The colour of a hue in degrees and a saturation and value in [0, 1]; the inverse of <see cref="GetHSV"/>.
        /// </summary>
        public static Color3F FromHSV(float h, float s, float v)
        {
            // Zero or negative saturation means grey, and the hue is ignored.
            if (s <= 0f)
            {
                return new Color3F(v);
            }

            // The % operator keeps the sign of h, so -30 stays -30 here and the next step turns it
            // into 330.
            h = h % 360f;
            if (h < 0f)
            {
                h += 360f;
            }

            h /= 60f;
            // The sector runs from 0 to 5 with fraction f inside it; p is the lowest channel, q
            // the falling one and t the rising one. For h 30, s 1, v 1: sector 0, f 0.5, t 0.5, p
            // 0, giving (1, 0.5, 0).
            var sector = (int)Math.Floor(h);
            var f = h - sector;
            var p = v * (1f - s);
            var q = v * (1f - s * f);
            var t = v * (1f - s * (1f - f));
            switch (sector)
            {
                case 0: return new Color3F(v, t, p);
                case 1: return new Color3F(q, v, p);
                case 2: return new Color3F(p, v, t);
                case 3: return new Color3F(p, q, v);
                case 4: return new Color3F(t, p, v);
                // Sector 5 (300 to 360 degrees) lands here: red at full, blue falling.
                default: return new Color3F(v, p, q);
            }
        }

        /// <summary>
        /// The colour at <paramref name="t"/> between <paramref name="a"/> (t = 0) and <paramref name="b"/> (t = 1).
        /// </summary>
        public static Color3F Lerp(Color3F a, Color3F b, float t)
        {
            // t is not clamped, so values outside [0, 1] extrapolate past a or b.
            return new Color3F(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t);
        }

        public static Color3F Scale(Color3F color, float factor)
        {
            return color * factor;
        }

        public static Color3F operator *(Color3F color, float factor)
        {
            return new Color3F(color.r * factor, color.g * factor, color.b * factor);
        }

        public static bool operator ==(Color3F left, Color3F right)
        {
            // Exact float comparison; MathHelpers.FloatingEqual is the tolerant alternative for
            // single values.
            return left.r == right.r && left.g == right.g && left.b == right.b;
        }

        public static bool operator !=(Color3F left, Color3F right)
        {
            return !(left == right);
        }

        public bool Equals(Color3F other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Color3F && this == (Color3F)obj;
        }

        public override int GetHashCode()
        {
            // Combines the channel hashes with the multiplier 397 so that the order of the
            // channels affects the result.
            return ((r.GetHashCode() * 397) ^ g.GetHashCode()) * 397 ^ b.GetHashCode();
        }

        public override string ToString()
        {
            // The invariant culture keeps a period as the decimal separator, for example "1 0.5
            // 0", whatever the user's locale.
            return string.Format(global::System.Globalization.CultureInfo.InvariantCulture, "{0} {1} {2}", r, g, b);
        }

        internal static float Pow(float value, float exponent)
        {
            // Non-positive values return 0, avoiding NaN for negative bases; zero to a positive
            // exponent would be 0 anyway.
            return value <= 0f ? 0f : (float)Math.Pow(value, exponent);
        }
    }
}
