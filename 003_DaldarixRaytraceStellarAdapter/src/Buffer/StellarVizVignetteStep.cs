/*
 * Applies vignetting to its first input using a power, a focal length and a sensor height. Each
 * value sits in a field that CreateStep reads when the node is built. Each property setter also
 * forwards its new value to the built StellarVignettingStep, so changes made after building reach
 * the live node too.
 */
using System;

namespace Daldarix.Raytrace.Stellar.Adapter.Buffer;

public class StellarVizVignetteStep : StellarVizStep
{
    private float _power;

    private float _focalLength;

    private float _sensorHeight;

    public float Power
    {
        get
        {
            return _power;
        }
        set
        {
            // If Step is null or some other type, the forward is skipped, and only the field holds
            // the new value until CreateStep reads it.
            _power = value;
            (Step as StellarVignettingStep)?.setPower(_power);
        }
    }

    public float FocalLength
    {
        get
        {
            return _focalLength;
        }
        set
        {
            _focalLength = value;
            (Step as StellarVignettingStep)?.setFocalLength(_focalLength);
        }
    }

    public float SensorHeight
    {
        get
        {
            return _sensorHeight;
        }
        set
        {
            _sensorHeight = value;
            (Step as StellarVignettingStep)?.setSensorHeight(_sensorHeight);
        }
    }

    public StellarVizVignetteStep(float power, float focalLength, float sensorHeight)
    {
        _power = power;
        _focalLength = focalLength;
        _sensorHeight = sensorHeight;
    }

    public override bool Equals(object other)
    {
        return false;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    protected override StellarStepType GetStepType()
    {
        return StellarStepType.VIGNETTING_STEP;
    }

    protected override StellarStep CreateStep(StellarRenderGraph graph)
    {
        return graph.VignettingStep(base.Inputs[0].Step, _power, _focalLength, _sensorHeight);
    }
}
