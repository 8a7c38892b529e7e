/*
 * Builds a straight alpha node from the step of its first input. It has no settings, and Equals
 * returns false for every argument, itself included.
 */
using System;

namespace Daldarix.Raytrace.Stellar.Adapter.Buffer;

public class StellarVizStraightAlphaStep : StellarVizStep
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
        return graph.StraightAlpha(base.Inputs[0].Step);
    }

    protected override StellarStepType GetStepType()
    {
        return StellarStepType.STRAIGHT_ALPHA;
    }
}
