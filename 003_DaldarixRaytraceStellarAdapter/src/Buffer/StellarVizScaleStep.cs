/*
 * Builds a scale node that resizes its first input to a width and height fixed at construction.
 * This class does no checks on those values and passes them to the graph as given.
 */
using System;

namespace Daldarix.Raytrace.Stellar.Adapter.Buffer;

public class StellarVizScaleStep : StellarVizStep
{
    private readonly int _width;

    private readonly int _height;

    public StellarVizScaleStep(int width, int height)
    {
        _width = width;
        _height = height;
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
        return graph.ScaleStep(base.Inputs[0].Step, _width, _height);
    }

    protected override StellarStepType GetStepType()
    {
        return StellarStepType.SCALE_STEP;
    }
}
