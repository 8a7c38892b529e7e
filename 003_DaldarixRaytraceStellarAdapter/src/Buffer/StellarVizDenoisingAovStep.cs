/*
 * Builds a denoising node from four inputs: color, albedo, normals and an extra AOV buffer. It
 * also takes the pass at which denoising starts, and that value is fixed at construction.
 */
using System;
using System.Collections.Generic;

namespace Daldarix.Raytrace.Stellar.Adapter.Buffer;

public class StellarVizDenoisingAovStep : StellarVizStep
{
    private readonly int _startPass;

    /// <summary>
    /// The array order sets Inputs indices 0 to 3, and CreateStep passes them to the graph in that
    /// same order. startPass defaults to 1.
    /// </summary>
    public StellarVizDenoisingAovStep(StellarVizStep colorInput, StellarVizStep albedoInput, StellarVizStep normalsInput, StellarVizStep aovInput, int startPass = 1)
        : base(new StellarVizStep[4] { colorInput, albedoInput, normalsInput, aovInput })
    {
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
        return graph.DenoisingAovStep(base.Inputs[0].Step, base.Inputs[1].Step, base.Inputs[2].Step, base.Inputs[3].Step, _startPass);
    }

    protected override StellarStepType GetStepType()
    {
        // Reports the same step type as StellarVizDenoisingStep.
        return StellarStepType.DENOISING_STEP;
    }
}
