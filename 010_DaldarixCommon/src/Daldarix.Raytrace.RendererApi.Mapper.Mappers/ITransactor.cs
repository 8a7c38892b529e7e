using System;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    /// <summary>
    /// Hands out renderer transactions and tells when one has been committed.
    /// </summary>
    public interface ITransactor
    {
        event EventHandler TransactionComplete;
    }
}
