/*
 * Builds a swizzling node over its first input, using a mask string fixed at construction.
 */
using System;

namespace Daldarix.Raytrace.Stellar.Adapter.Buffer;

public class StellarVizSwizzlingStep : StellarVizStep
{
    private readonly string _mask;

    public StellarVizSwizzlingStep(string mask)
    {
        _mask = mask;
    }

    public override bool Equals(object other)
    {
        return false;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    protected override StellarStep CreateStep(StellarRenderGraph graph)
    {
        // The mask is passed through unchanged; this class neither reads nor validates it.
        return graph.SwizzlingStep(base.Inputs[0].Step, _mask);
    }

    protected override StellarStepType GetStepType()
    {
        return StellarStepType.SWIZZLING;
    }
}
