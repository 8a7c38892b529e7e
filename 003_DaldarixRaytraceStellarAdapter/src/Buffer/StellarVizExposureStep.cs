/*
 * Applies an exposure adjustment to its first input. The brightness is kept in a field that is
 * read at build time and pushed to the built StellarExposureStep when Brightness changes later.
 */
using System;

namespace Daldarix.Raytrace.Stellar.Adapter.Buffer;

public class StellarVizExposureStep : StellarVizStep
{
    private float _brightness;

    public float Brightness
    {
        get
        {
            return _brightness;
        }
        set
        {
            // If the node isn't built yet, only the field changes, and CreateStep picks the value
            // up later.
            _brightness = value;
            (Step as StellarExposureStep)?.setBrightness(_brightness);
        }
    }

    public StellarVizExposureStep(float brightness)
    {
        _brightness = brightness;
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
        return graph.ExposureStep(base.Inputs[0].Step, _brightness);
    }

    protected override StellarStepType GetStepType()
    {
        return StellarStepType.EXPOSURE_STEP;
    }
}
