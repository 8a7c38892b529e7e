/*
 * Wraps one artistic bloom node of a StellarRenderGraph. Its three settings live in fields that
 * CreateStep reads when it builds the node from the first input's step, and each property setter
 * also pushes its value to the node once that node exists.
 */
using System;

namespace Daldarix.Raytrace.Stellar.Adapter.Buffer;

public class StellarVizArtisticBloomStep : StellarVizStep
{
    private float _threshold;

    private float _radius;

    private float _intensity;

    public float Threshold
    {
        get
        {
            return _threshold;
        }
        set
        {
            // The field is written first because CreateStep reads it. If Step is null or not a
            // StellarArtisticBloomStep, the forwarding call is skipped, so a value set before the
            // node exists still reaches it when it is built.
            _threshold = value;
            (Step as StellarArtisticBloomStep)?.setThreshold(_threshold);
        }
    }

    public float Radius
    {
        get
        {
            return _radius;
        }
        set
        {
            _radius = value;
            (Step as StellarArtisticBloomStep)?.setRadius(_radius);
        }
    }

    public float Intensity
    {
        get
        {
            return _intensity;
        }
        set
        {
            _intensity = value;
            (Step as StellarArtisticBloomStep)?.setIntensity(_intensity);
        }
    }

    public StellarVizArtisticBloomStep(float threshold, float radius, float intensity)
    {
        _threshold = threshold;
        _radius = radius;
        _intensity = intensity;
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
        // Only Inputs[0] is read, so at least one input is needed before the node can be built.
        return graph.ArtisticBloomStep(base.Inputs[0].Step, _threshold, _radius, _intensity);
    }

    protected override StellarStepType GetStepType()
    {
        return StellarStepType.ARTISTIC_BLOOM_STEP;
    }
}
