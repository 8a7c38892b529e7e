/*
 * Holds an RGBA colour in four public float channels and gives value equality, a hash that agrees
 * with it, channel-wise power and scaling, and a drop to the three-channel Color3F. Each operation
 * returns a new value; only the property setters write the fields in place.
 */
using System;

namespace Daldarix.Common.Base.Types
{
    /// <summary>
    /// An RGBA colour with float channels; alpha 1 is opaque.
    /// </summary>
    [Serializable]
    public struct Color4F : IEquatable<Color4F>
    {
        /// <summary>
        /// The fields and the R, G, B, A properties read and write the same storage, and nothing
        /// clamps a channel to [0, 1].
        /// </summary>
        public float r;
        public float g;
        public float b;
        public float a;

        public Color4F(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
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

        public float A
        {
            get { return a; }
            set { a = value; }
        }

        public static Color4F White { get { return new Color4F(1f, 1f, 1f, 1f); } }

        public static Color4F Black { get { return new Color4F(0f, 0f, 0f, 1f); } }

        /// <summary>
        /// The linear colour of a gamma-encoded one (see <see cref="Color3F.InvGamma"/>); alpha stays.
        /// </summary>
        public Color4F InvGamma()
        {
            return Exponentiate(Color3F.Gamma);
        }

        /// <summary>
        /// Every colour channel raised to <paramref name="exponent"/>; alpha stays.
        /// </summary>
        public Color4F Exponentiate(float exponent)
        {
            // Alpha is passed through unchanged, so only r, g and b go through Color3F.Pow.
            return new Color4F(Color3F.Pow(r, exponent), Color3F.Pow(g, exponent), Color3F.Pow(b, exponent), a);
        }

        public Color3F ToColor3F()
        {
            // Alpha is dropped.
            return new Color3F(r, g, b);
        }

        /// <summary>
        /// Unlike Exponentiate, this scales alpha as well: (1, 0.5, 0, 1) * 0.5 gives (0.5, 0.25,
        /// 0, 0.5).
        /// </summary>
        public static Color4F operator *(Color4F color, float factor)
        {
            return new Color4F(color.r * factor, color.g * factor, color.b * factor, color.a * factor);
        }

        public static bool operator ==(Color4F left, Color4F right)
        {
            // Exact float comparison on all four channels, with no tolerance.
            return left.r == right.r && left.g == right.g && left.b == right.b && left.a == right.a;
        }

        public static bool operator !=(Color4F left, Color4F right)
        {
            return !(left == right);
        }

        public bool Equals(Color4F other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            // Null or a boxed value of any other type gives false.
            return obj is Color4F && this == (Color4F)obj;
        }

        public override int GetHashCode()
        {
            // Mixes the channel hashes by repeated multiply-by-397 and XOR, so equal colours hash
            // alike and the channel order affects the result.
            return (((r.GetHashCode() * 397) ^ g.GetHashCode()) * 397 ^ b.GetHashCode()) * 397 ^ a.GetHashCode();
        }
    }
}
