/*
 * Applies gamma correction to its first input. The gamma is kept in a field that is read when the
 * node is built and pushed to the built StellarGammaCorrectionStep when Gamma is set afterwards.
 */
using System;

namespace Daldarix.Raytrace.Stellar.Adapter.Buffer;

public class StellarVizGammaCorrectionStep : StellarVizStep
{
    private float _gamma;

    public float Gamma
    {
        get
        {
            return _gamma;
        }
        set
        {
            // When Step is null or another type, only the field changes.
            _gamma = value;
            (Step as StellarGammaCorrectionStep)?.setGamma(_gamma);
        }
    }

    public StellarVizGammaCorrectionStep(float gamma)
    {
        _gamma = gamma;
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
        return graph.GammaCorrection(base.Inputs[0].Step, _gamma);
    }

    protected override StellarStepType GetStepType()
    {
        return StellarStepType.GAMMA_CORRECTION;
    }
}
