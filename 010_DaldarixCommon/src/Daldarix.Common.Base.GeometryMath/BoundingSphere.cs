/*
 * Public centre and radius fields; AxisAlignedBoundingBox.GetBoundingSphere fills them with a
 * box's centre and the distance to its Max corner.
 */
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Base.GeometryMath
{
    /// <summary>
    /// A sphere enclosing some geometry.
    /// </summary>
    public struct BoundingSphere
    {
        public Float3 Center;

        public float Radius;

        public BoundingSphere(Float3 center, float radius)
        {
            Center = center;
            Radius = radius;
        }
    }
}
