/*
 * Builds a mix node from the steps of its first three inputs, passed in index order. It has no
 * settings of its own and needs at least three inputs.
 */
using System;

namespace Daldarix.Raytrace.Stellar.Adapter.Buffer;

public class StellarVizMixStep : StellarVizStep
{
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
        return graph.MixStep(base.Inputs[0].Step, base.Inputs[1].Step, base.Inputs[2].Step);
    }

    protected override StellarStepType GetStepType()
    {
        return StellarStepType.MIX_STEP;
    }
}
