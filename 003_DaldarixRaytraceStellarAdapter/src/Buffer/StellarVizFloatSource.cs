/*
 * Builds a constant source node holding four float components and a channel count. Each component
 * setter, and SetValue, writes the fields and then pushes all four components to the built
 * StellarFloatSource, if there is one. The channel count is given only at construction. Two
 * instances are equal when all five values match.
 */
using System;

namespace Daldarix.Raytrace.Stellar.Adapter.Buffer;

public class StellarVizFloatSource : StellarVizStep
{
    private float _x;

    private float _y;

    private float _z;

    private float _w;

    /// <summary>
    /// Passed only to FloatSource at build time; UpdateValue never sends it.
    /// </summary>
    private readonly int _channels;

    public float X
    {
        get
        {
            return _x;
        }
        set
        {
            _x = value;
            UpdateValue();
        }
    }

    public float Y
    {
        get
        {
            return _y;
        }
        set
        {
            _y = value;
            UpdateValue();
        }
    }

    public float Z
    {
        get
        {
            return _z;
        }
        set
        {
            _z = value;
            UpdateValue();
        }
    }

    public float W
    {
        get
        {
            return _w;
        }
        set
        {
            _w = value;
            UpdateValue();
        }
    }

    public StellarVizFloatSource(float x, float y, float z, float w, int channels)
    {
        _x = x;
        _y = y;
        _z = z;
        _w = w;
        _channels = channels;
    }

    /// <summary>
    /// Defaults to all zeros with 4 channels.
    /// </summary>
    public StellarVizFloatSource()
        : this(0f, 0f, 0f, 0f, 4)
    {
    }

    private void UpdateValue()
    {
        (Step as StellarFloatSource)?.setValue(_x, _y, _z, _w);
    }

    /// <summary>
    /// Sets all four components with one forwarding call, instead of the four calls that the X, Y,
    /// Z and W setters would make.
    /// </summary>
    public void SetValue(float x, float y, float z, float w)
    {
        _x = x;
        _y = y;
        _z = z;
        _w = w;
        UpdateValue();
    }

    public override bool Equals(object other)
    {
        if (other is StellarVizFloatSource stellarVizFloatSource)
        {
            // Uses float ==, so a NaN component makes the result false, and 0f equals -0f.
            return _x == stellarVizFloatSource._x && _y == stellarVizFloatSource._y && _z == stellarVizFloatSource._z && _w == stellarVizFloatSource._w && _channels == stellarVizFloatSource._channels;
        }

        return false;
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    protected override StellarStep CreateStep(StellarRenderGraph graph)
    {
        return graph.FloatSource(_x, _y, _z, _w, _channels);
    }

    protected override StellarStepType GetStepType()
    {
        return StellarStepType.FLOAT_SOURCE;
    }
}
