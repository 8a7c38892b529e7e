/*
 * Builds a graph buffer source node, which reads no inputs and has no settings.
 */
using System;

namespace Daldarix.Raytrace.Stellar.Adapter.Buffer;

public class StellarVizBufferSource : StellarVizStep
{
    public override bool Equals(object other)
    {
        // Returns true for any argument, so all buffer sources compare equal to one another.
        return true;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    protected override StellarStep CreateStep(StellarRenderGraph graph)
    {
        return graph.BufferSource();
    }

    protected override StellarStepType GetStepType()
    {
        return StellarStepType.BUFFER_SOURCE;
    }
}
