using Daldarix.Common.Interfaces.Raytrace;

namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
    /// <summary>
    /// Owns the renderer API the application renders with.
    /// </summary>
    public interface IRendererApiManager
    {
        IRendererApi RendererApi { get; }
    }
}
