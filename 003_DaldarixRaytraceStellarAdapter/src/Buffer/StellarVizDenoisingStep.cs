/*
 * Builds a denoising node from color, albedo and normals inputs, which the constructor places in
 * that order as Inputs 0 to 2. It also takes a denoiser mode and a start pass that defaults to 1.
 */
using System;
using System.Collections.Generic;

namespace Daldarix.Raytrace.Stellar.Adapter.Buffer;

public class StellarVizDenoisingStep : StellarVizStep
{
    private readonly StellarDenoiserMode _mode;

    private readonly int _startPass;

    public StellarVizDenoisingStep(StellarVizStep colorInput, StellarVizStep albedoInput, StellarVizStep normalsInput, StellarDenoiserMode mode, int startPass = 1)
        : base(new StellarVizStep[3] { colorInput, albedoInput, normalsInput })
    {
        _mode = mode;
        _startPass = startPass;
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
        // The mode and start pass are read-only after construction, so changing them needs a new
        // instance.
        return graph.DenoisingStep(base.Inputs[0].Step, base.Inputs[1].Step, base.Inputs[2].Step, _mode, _startPass);
    }

    protected override StellarStepType GetStepType()
    {
        return StellarStepType.DENOISING_STEP;
    }
}
