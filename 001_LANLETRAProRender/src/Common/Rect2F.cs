/*
 * Axis-aligned 2D rectangle stored as its Min and Max corners, with derived size and value
 * equality.
 */
using System.Numerics;

namespace LANLETRA.ProRender.Common
{
    struct Rect2F
    {
        public Vector2 Min { get; set; }
        public Vector2 Max { get; set; }

        /// <summary>
        /// Not normalized: Width or Height is negative when Max lies below Min.
        /// </summary>
        public Vector2 Size => Max - Min;
        public float Width => Size.X;
        public float Height => Size.Y;

        public Rect2F(Vector2 min, Vector2 max)
        {
            Min = min;
            Max = max;
        }

        public static bool operator ==(Rect2F a, Rect2F b) => a.Min == b.Min && a.Max == b.Max;
        public static bool operator !=(Rect2F a, Rect2F b) => !(a == b);

        /// <summary>
        /// Only a boxed Rect2F can match; null or any other type returns false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Rect2F)
            {
                var other = (Rect2F)obj;
                return this == other;
            }
            return false;
        }

        /// <summary>
        /// Multiply-xor combine of both corners; unchecked lets overflow wrap.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = 47;
            unchecked
            {
                hash = hash * 53 ^ Min.GetHashCode();
                hash = hash * 53 ^ Max.GetHashCode();
            }
            return hash;
        }
    }
}
