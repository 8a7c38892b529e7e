using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Base.GeometryMath
{
    /// <summary>
    /// The points p with Dot(Normal, p) + Distance = 0.
    /// </summary>
    public struct Plane
    {
        public Float3 Normal;

        public float Distance;

        public Plane(Float3 normal, float distance)
        {
            Normal = normal;
            Distance = distance;
        }

        /// <summary>
        /// The plane through <paramref name="point"/> facing along <paramref name="normal"/> (normalised).
        /// </summary>
        public static Plane FromNormalAndPoint(Float3 normal, Float3 point)
        {
            Float3 unit = Float3.Normalize(normal);
            return new Plane(unit, -Float3.Dot(unit, point));
        }
    }
}
