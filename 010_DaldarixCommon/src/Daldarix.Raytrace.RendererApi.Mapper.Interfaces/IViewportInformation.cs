using Daldarix.Common.Base.Types;

namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
    /// <summary>
    /// The size of the rendered viewport and the tile being rendered.
    /// </summary>
    public interface IViewportInformation
    {
        Int2 CurrentSize { get; }
    }
}
