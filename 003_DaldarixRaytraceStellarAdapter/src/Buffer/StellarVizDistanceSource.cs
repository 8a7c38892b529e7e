/*
 * Builds a source node that renders distance for a given mode and technique, optionally over
 * opaque geometry only. It reads no inputs.
 */
using System;

namespace Daldarix.Raytrace.Stellar.Adapter.Buffer;

public class StellarVizDistanceSource : StellarVizStep
{
    private readonly StellarDistanceMode _mode;

    private readonly StellarRenderTechnique _technique;

    private readonly bool _opaqueOnly;

    public StellarVizDistanceSource(StellarDistanceMode mode, StellarRenderTechnique technique, bool opaqueOnly)
    {
        _mode = mode;
        _technique = technique;
        _opaqueOnly = opaqueOnly;
    }

    public override bool Equals(object other)
    {
        // Two distance sources are equal when mode, technique and the opaque-only flag all match;
        // any other type, or null, gives false.
        if (other is StellarVizDistanceSource stellarVizDistanceSource)
        {
            return _mode == stellarVizDistanceSource._mode && _technique == stellarVizDistanceSource._technique && _opaqueOnly == stellarVizDistanceSource._opaqueOnly;
        }

        return false;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    protected override StellarStep CreateStep(StellarRenderGraph graph)
    {
        return graph.RenderDistance(_mode, _technique, _opaqueOnly);
    }

    protected override StellarStepType GetStepType()
    {
        return StellarStepType.RENDER_DISTANCE;
    }
}
