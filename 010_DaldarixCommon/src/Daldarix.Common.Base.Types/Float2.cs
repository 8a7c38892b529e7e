/*
 * Holds a mutable pair of floats with exact value equality and a hash consistent with it; X and Y
 * wrap the public fields x and y.
 */
using System;

namespace Daldarix.Common.Base.Types
{
    /// <summary>
    /// A pair of floats: a 2D point, a UV coordinate or an aspect ratio.
    /// </summary>
    [Serializable]
    public struct Float2 : IEquatable<Float2>
    {
        public float x;
        public float y;

        public Float2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public float X
        {
            get { return x; }
            set { x = value; }
        }

        public float Y
        {
            get { return y; }
            set { y = value; }
        }

        public static Float2 Origin
        {
            get { return new Float2(0f, 0f); }
        }

        public static bool operator ==(Float2 left, Float2 right)
        {
            // Exact comparison of both components, with no tolerance.
            return left.x == right.x && left.y == right.y;
        }

        public static bool operator !=(Float2 left, Float2 right)
        {
            return !(left == right);
        }

        public bool Equals(Float2 other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            // Null or a boxed value of any other type gives false.
            return obj is Float2 && this == (Float2)obj;
        }

        public override int GetHashCode()
        {
            // The hash of x times 397, XORed with the hash of y, so the two components do not
            // contribute symmetrically.
            return (x.GetHashCode() * 397) ^ y.GetHashCode();
        }
    }
}
