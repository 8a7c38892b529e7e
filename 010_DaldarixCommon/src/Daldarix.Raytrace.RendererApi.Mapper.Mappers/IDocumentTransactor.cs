namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    /// <summary>
    /// The transactor that carries document changes to the renderer.
    /// </summary>
    public interface IDocumentTransactor
    {
    }
}
