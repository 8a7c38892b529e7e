/*
 * Applies a toon effect using three inputs plus a step count and an ambient level. Both settings
 * are kept in fields that are read at build time and forwarded to the built StellarToonStep when
 * changed later.
 */
using System;

namespace Daldarix.Raytrace.Stellar.Adapter.Buffer;

public class StellarVizToonStep : StellarVizStep
{
    private int _steps;

    private float _ambient;

    public float Ambient
    {
        get
        {
            return _ambient;
        }
        set
        {
            _ambient = value;
            (Step as StellarToonStep)?.setAmbient(_ambient);
        }
    }

    public int Steps
    {
        get
        {
            return _steps;
        }
        set
        {
            _steps = value;
            (Step as StellarToonStep)?.setSteps(_steps);
        }
    }

    public StellarVizToonStep(int steps, float ambient)
    {
        _steps = steps;
        _ambient = ambient;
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
        // Inputs[2] comes after the two settings in the argument list, not next to the other two
        // inputs, so keep this order if the call changes.
        return graph.ToonStep(base.Inputs[0].Step, base.Inputs[1].Step, _steps, _ambient, base.Inputs[2].Step);
    }

    protected override StellarStepType GetStepType()
    {
        return StellarStepType.TOON_STEP;
    }
}
