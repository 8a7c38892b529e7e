using System;

namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
    /// <summary>
    /// Collects scene updates to send to the renderer in one batch, before the next frame.
    /// </summary>
    public interface IDelayedBatchOperator
    {
        /// <summary>
        /// Raised when an update is added.
        /// </summary>
        event EventHandler InvocationAdded;

        /// <summary>
        /// Runs the collected updates and empties the batch.
        /// </summary>
        void ExecuteInvocations();
    }
}
