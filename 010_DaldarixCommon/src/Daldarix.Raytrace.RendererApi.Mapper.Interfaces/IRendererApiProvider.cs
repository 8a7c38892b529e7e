using Daldarix.Common.Interfaces.Raytrace;

namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
    /// <summary>
    /// Gives the renderer API the application renders with, and which engine it is.
    /// </summary>
    public interface IRendererApiProvider
    {
        IRendererApi RendererApi { get; }

        bool IsInitialized { get; }

        bool EnableProRender { get; }

        bool EnableStellar { get; }
    }
}
