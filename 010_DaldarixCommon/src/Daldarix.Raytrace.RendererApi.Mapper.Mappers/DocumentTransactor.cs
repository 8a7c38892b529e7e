using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    /// <summary>
    /// The transactor of document changes; its completed transactions tell the viewport that the
    /// scene changed.
    /// </summary>
    public class DocumentTransactor : Transactor, IDocumentTransactor
    {
        public DocumentTransactor(IRendererApiProvider rendererApiProvider)
            : base(rendererApiProvider)
        {
        }
    }
}
