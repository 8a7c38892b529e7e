/*
 * Stores a 3D vector in three mutable float fields and supplies the vector algebra the matrix
 * types build on: length, normalising, scaling, negation, dot and cross products, sums,
 * differences and distance. Each returns a new value except the instance Normalize, which rewrites
 * this vector. The operators forward to the named methods, so both spellings give the same
 * results. Equality is exact per component, and ToString writes the components independent of
 * culture.
 */
using System;

namespace Daldarix.Common.Base.Types
{
    /// <summary>
    /// A 3D point, direction or scale (right-handed, Y up).
    /// </summary>
    [Serializable]
    public struct Float3 : IEquatable<Float3>
    {
        /// <summary>
        /// Reading and writing these fields is the same as using the X, Y and Z properties.
        /// </summary>
        public float x;
        public float y;
        public float z;

        public Float3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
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

        public float Z
        {
            get { return z; }
            set { z = value; }
        }

        public static Float3 Origin { get { return new Float3(0f, 0f, 0f); } }

        public static Float3 One { get { return new Float3(1f, 1f, 1f); } }

        public static Float3 XAxis { get { return new Float3(1f, 0f, 0f); } }

        public static Float3 YAxis { get { return new Float3(0f, 1f, 0f); } }

        public static Float3 ZAxis { get { return new Float3(0f, 0f, 1f); } }

        public static Float3 NegYAxis { get { return new Float3(0f, -1f, 0f); } }

        public static Float3 NegZAxis { get { return new Float3(0f, 0f, -1f); } }

        public float Length()
        {
            // The square root of x² + y² + z², taken in double and narrowed back to float; (3, 4,
            // 0) gives 5.
            return (float)Math.Sqrt(x * x + y * y + z * z);
        }

        /// <summary>
        /// Scales this vector to unit length in place; a zero vector stays zero.
        /// </summary>
        public void Normalize()
        {
            var length = Length();
            // This check keeps a zero vector from dividing zero by zero, which would turn every
            // component into NaN.
            if (length > 0f)
            {
                x /= length;
                y /= length;
                z /= length;
            }
        }

        public Float3 Scale(float factor)
        {
            return new Float3(x * factor, y * factor, z * factor);
        }

        public Float3 Negate()
        {
            return new Float3(-x, -y, -z);
        }

        public static Float3 Normalize(Float3 value)
        {
            // value is a copy of the caller's vector, so normalising it here leaves the argument
            // untouched.
            value.Normalize();
            return value;
        }

        public static float Dot(Float3 a, Float3 b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z;
        }

        public static Float3 Cross(Float3 a, Float3 b)
        {
            // Right-handed: Cross(XAxis, YAxis) gives (0, 0, 1), which is ZAxis, and swapping the
            // arguments negates the result.
            return new Float3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }

        public static Float3 Add(Float3 a, Float3 b)
        {
            return new Float3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Float3 Subtract(Float3 a, Float3 b)
        {
            return new Float3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static float Distance(Float3 a, Float3 b)
        {
            // The length of a - b, so swapping the arguments gives the same distance.
            return Subtract(a, b).Length();
        }

        public static Float3 operator +(Float3 a, Float3 b)
        {
            return Add(a, b);
        }

        public static Float3 operator -(Float3 a, Float3 b)
        {
            return Subtract(a, b);
        }

        /// <summary>
        /// Unary minus; the binary operator above subtracts.
        /// </summary>
        public static Float3 operator -(Float3 value)
        {
            return value.Negate();
        }

        public static Float3 operator *(Float3 value, float factor)
        {
            return value.Scale(factor);
        }

        public static bool operator ==(Float3 left, Float3 right)
        {
            // Exact float comparison of all three components, with no tolerance.
            return left.x == right.x && left.y == right.y && left.z == right.z;
        }

        public static bool operator !=(Float3 left, Float3 right)
        {
            return !(left == right);
        }

        public bool Equals(Float3 other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Float3 && this == (Float3)obj;
        }

        public override int GetHashCode()
        {
            // The same multiply-by-397 and XOR mix as the other value types, in x, y, z order.
            return ((x.GetHashCode() * 397) ^ y.GetHashCode()) * 397 ^ z.GetHashCode();
        }

        public override string ToString()
        {
            // Space-separated components in the invariant culture, so (1.5, 2, 3) prints as "1.5 2
            // 3" whatever the current culture is.
            return string.Format(global::System.Globalization.CultureInfo.InvariantCulture, "{0} {1} {2}", x, y, z);
        }
    }
}
