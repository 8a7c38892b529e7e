namespace Daldarix.Common.Interfaces.Raytrace
{
    /// <summary>
    /// How a render target is created.
    /// </summary>
    public class RenderTargetOptions
    {
        public RenderTargetType Type { get; set; }

        /// <summary>
        /// A low dynamic range target (8 bits per channel).
        /// </summary>
        public static RenderTargetOptions Default
        {
            get { return new RenderTargetOptions { Type = RenderTargetType.Ldr }; }
        }
    }

    public enum RenderTargetType
    {
        /// <summary>
        /// Display-ready pixels, one byte per channel.
        /// </summary>
        Ldr,

        /// <summary>
        /// Linear floating-point pixels.
        /// </summary>
        Hdr
    }

    /// <summary>
    /// The axis along which a camera's field of view follows its focal length.
    /// </summary>
    public enum CameraFov
    {
        Horizontal,
        VERTICAL
    }
}
