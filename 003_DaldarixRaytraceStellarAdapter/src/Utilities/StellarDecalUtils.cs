using Daldarix.Common.Base.Types;

namespace Daldarix.Raytrace.Stellar.Adapter.Utilities
{
    /// <summary>
    /// Placement and texture mapping of decal projectors. The projection type is the one of the
    /// coordinate shader: 0 planar, any other value a curved (cylindrical or spherical) projection.
    /// </summary>
    public static class StellarDecalUtils
    {
        private const int PlanarProjection = 0;

        /// <summary>
        /// The UV matrix that maps projected coordinates onto the texture, in the engine's form (the
        /// transposed form of TextureOperations.UvMatrix: u' = A . (u, v, 1), v' = B . (u, v, 1)). A
        /// planar projection spans [-1, 1] and is scaled onto [0, 1]; curved projections already give
        /// [0, 1]. A mirrored projector transform mirrors U, and projector-generated UVs (on shapes)
        /// run upwards, so V is flipped for them.
        /// </summary>
        public static Matrix33 CalculateUVTransformMatrix(int projectionType, Matrix44 transform, bool isProjector)
        {
            var signU = Matrix44.ToMatrix34(transform).Determinant() < 0 ? -1f : 1f;
            var signV = isProjector ? -1f : 1f;
            if (projectionType == PlanarProjection)
            {
                return new Matrix33(new Float3(0.5f * signU, 0f, 0.5f), new Float3(0f, 0.5f * signV, 0.5f), new Float3(0f, 0f, 1f));
            }

            return new Matrix33(new Float3(signU, 0f, signU < 0 ? 1f : 0f), new Float3(0f, signV, signV < 0 ? 1f : 0f),
                new Float3(0f, 0f, 1f));
        }

        /// <summary>
        /// The engine transform of a decal projector: the projector's shader transform placed at the
        /// given world position, with the engine's local axes (x, y, z) read as ours (x, z, y), as for
        /// the decal bounds. Every projection type is placed the same way.
        /// </summary>
        public static Matrix34 CalculateDecalProjectorTransforms(int projectionType, Matrix34 position, Matrix44 transform)
        {
            var engineAxes = new Matrix34(new Float3(1f, 0f, 0f), new Float3(0f, 0f, 1f), new Float3(0f, 1f, 0f), Float3.Origin);
            return engineAxes * Matrix44.ToMatrix34(transform) * position;
        }
    }
}
