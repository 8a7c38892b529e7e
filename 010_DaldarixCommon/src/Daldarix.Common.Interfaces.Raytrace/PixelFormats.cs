namespace Daldarix.Common.Interfaces.Raytrace
{
    /// <summary>
    /// The pixel layout of a render target canvas. Names of one layout share a value.
    /// </summary>
    public enum PixelFormats
    {
        /// <summary>
        /// RGBA, one byte per channel.
        /// </summary>
        Rgba_Fm = 1,
        Rgba8 = Rgba_Fm,
        integer4ch32bit = Rgba_Fm,

        /// <summary>
        /// RGBA, one byte per channel, linear (no display gamma).
        /// </summary>
        Rgba_Int8_Linear = 2,

        /// <summary>
        /// RGBA, a half float per channel.
        /// </summary>
        Rgba_16F = 3,

        /// <summary>
        /// RGBA, a float per channel (the HDR layout of the renderers).
        /// </summary>
        Rgba_32F = 4,
        R32G32B32A32_Float = Rgba_32F,
        RgbaHalfFloat = Rgba_32F,

        /// <summary>
        /// One float: the distance from the camera.
        /// </summary>
        Depth_Fm = 5,

        /// <summary>
        /// One float.
        /// </summary>
        Scalar_Fm = 6,

        /// <summary>
        /// Three floats.
        /// </summary>
        Vector3_Fm = 7,

        /// <summary>
        /// Three floats of a unit vector (normals).
        /// </summary>
        Unit3_Fm = 8,

        /// <summary>
        /// One 32-bit integer: an object id.
        /// </summary>
        ObjectId1_Int32 = 9
    }
}
