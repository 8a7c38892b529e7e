using System;

namespace Daldarix.Common.Graphics.Geometry
{
    /// <summary>
    /// Angles used when generating shapes.
    /// </summary>
    public static class NumericConstants
    {
        /// <summary>
        /// A full turn in radians.
        /// </summary>
        public const float RadAngle360Degrees = (float)(2.0 * Math.PI);
    }
}
