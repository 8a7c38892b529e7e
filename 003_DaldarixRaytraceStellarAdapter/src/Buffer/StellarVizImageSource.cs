/*
 * Builds a source node that renders the image for one technique and light path. It reads no
 * inputs, and its settings are fixed at construction.
 */
using System;

namespace Daldarix.Raytrace.Stellar.Adapter.Buffer;

public class StellarVizImageSource : StellarVizStep
{
    private readonly StellarRenderTechnique _technique;

    private readonly StellarLightPath _lightPath;

    public StellarVizImageSource(StellarRenderTechnique technique, StellarLightPath lightPath)
    {
        _technique = technique;
        _lightPath = lightPath;
    }

    public override bool Equals(object other)
    {
        if (other is StellarVizImageSource stellarVizImageSource)
        {
            // Two image sources are equal when technique and light path match; another type or
            // null gives false.
            return _technique == stellarVizImageSource._technique && _lightPath == stellarVizImageSource._lightPath;
        }

        return false;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    protected override StellarStep CreateStep(StellarRenderGraph graph)
    {
        return graph.ImageSource(_technique, _lightPath);
    }

    protected override StellarStepType GetStepType()
    {
        return StellarStepType.IMAGE_SOURCE;
    }
}
