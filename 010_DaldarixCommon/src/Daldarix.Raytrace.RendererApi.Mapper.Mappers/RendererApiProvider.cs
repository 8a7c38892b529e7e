using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    /// <summary>
    /// Hands the renderer API the application created to the code that renders with it; the
    /// engine flags follow the API's kind.
    /// </summary>
    public class RendererApiProvider : IRendererApiProvider, IRendererApiManager
    {
        public RendererApiProvider(IRendererApi rendererApi)
        {
            RendererApi = rendererApi;
        }

        public IRendererApi RendererApi { get; }

        public bool IsInitialized
        {
            get { return RendererApi.IsInitialized; }
        }

        public bool EnableProRender
        {
            get { return RendererApi is IRprApi; }
        }

        public bool EnableStellar
        {
            get { return RendererApi is IStellarApi; }
        }
    }
}
