/*
 * Builds a source node that renders one fragment property with a given technique. It reads no
 * inputs, and its two settings are fixed at construction.
 */
using System;

namespace Daldarix.Raytrace.Stellar.Adapter.Buffer;

public class StellarVizFragmentPropertySource : StellarVizStep
{
    private readonly StellarFragmentProperty _property;

    private readonly StellarRenderTechnique _technique;

    public StellarVizFragmentPropertySource(StellarFragmentProperty property, StellarRenderTechnique technique)
    {
        _property = property;
        _technique = technique;
    }

    public override bool Equals(object other)
    {
        if (other is StellarVizFragmentPropertySource stellarVizFragmentPropertySource)
        {
            // Equal when technique and property both match, so a separate instance with the same
            // settings compares equal; another type or null gives false.
            return _technique == stellarVizFragmentPropertySource._technique && _property == stellarVizFragmentPropertySource._property;
        }

        return false;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    protected override StellarStep CreateStep(StellarRenderGraph graph)
    {
        return graph.RenderFragment(_property, _technique);
    }

    protected override StellarStepType GetStepType()
    {
        return StellarStepType.RENDER_FRAGMENT;
    }
}
