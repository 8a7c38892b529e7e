using System;
using System.Collections.Generic;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    /// <summary>
    /// Collects scene updates from any thread and runs them, in order, when the renderer asks.
    /// </summary>
    public class DelayedBatchOperator : IDelayedBatchOperator
    {
        private readonly List<Action> invocations = new List<Action>();

        public event EventHandler InvocationAdded;

        public void ExecuteInvocations()
        {
            Action[] batch;
            lock (invocations)
            {
                batch = invocations.ToArray();
                invocations.Clear();
            }
            foreach (Action invocation in batch)
            {
                invocation();
            }
        }
    }
}
