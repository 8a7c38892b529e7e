/*
 * Applies photographic tonemapping to its first input using a white point, saturation, highlight
 * burn and black crush. Each value lives in a field that CreateStep reads when the node is built.
 * Each property setter stores the new value and, if Step is already a
 * StellarPhotographicTonemappingStep, forwards it at once, so settings can still change after the
 * node exists.
 */
using System;
using Daldarix.Common.Base.Types;

namespace Daldarix.Raytrace.Stellar.Adapter.Buffer;

public class StellarVizPhotographicTonemappingStep : StellarVizStep
{
    /// <summary>
    /// Kept as one Color3F but sent to the graph as three separate floats R, G and B, both at build
    /// time and in the WhiteColor setter.
    /// </summary>
    private Color3F _whiteColor;

    private float _saturation;

    private float _burnHighlights;

    private float _crushBlacks;

    public Color3F WhiteColor
    {
        get
        {
            return _whiteColor;
        }
        set
        {
            // The whole colour is replaced, and all three channels are forwarded together through
            // setWhitePoint.
            _whiteColor = value;
            (Step as StellarPhotographicTonemappingStep)?.setWhitePoint(_whiteColor.R, _whiteColor.G, _whiteColor.B);
        }
    }

    public float Saturation
    {
        get
        {
            return _saturation;
        }
        set
        {
            _saturation = value;
            (Step as StellarPhotographicTonemappingStep)?.setSaturation(_saturation);
        }
    }

    public float BurnHighlights
    {
        get
        {
            return _burnHighlights;
        }
        set
        {
            _burnHighlights = value;
            (Step as StellarPhotographicTonemappingStep)?.setBurnHightlights(_burnHighlights);
        }
    }

    public float CrushBlacks
    {
        get
        {
            return _crushBlacks;
        }
        set
        {
            _crushBlacks = value;
            (Step as StellarPhotographicTonemappingStep)?.setCrushBlacks(_crushBlacks);
        }
    }

    public StellarVizPhotographicTonemappingStep(Color3F color, float saturation, float burnHighlights, float crushBlacks)
    {
        _whiteColor = color;
        _saturation = saturation;
        _burnHighlights = burnHighlights;
        _crushBlacks = crushBlacks;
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
        return graph.PhotographicTonemappingStep(base.Inputs[0].Step, _whiteColor.R, _whiteColor.G, _whiteColor.B, _saturation, _burnHighlights, _crushBlacks);
    }

    protected override StellarStepType GetStepType()
    {
        return StellarStepType.PHOTOGRAPHIC_TONEMAPPING_STEP;
    }
}
