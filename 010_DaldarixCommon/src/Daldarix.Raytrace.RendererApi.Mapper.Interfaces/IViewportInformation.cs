using Daldarix.Common.Base.Types;

namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
    /// <summary>
    /// The size of the rendered viewport and the tile being rendered.
    /// </summary>
    public interface IViewportInformation
    {
        Int2 CurrentSize { get; }

        /// <summary>
        /// The pixels actually rendered (descaled, or the output size when rendering offline).
        /// </summary>
        Int2 CurrentPixelDimensions { get; }

        Int2 TileBoundMin { get; }

        Int2 TileBoundMax { get; }
    }
}
