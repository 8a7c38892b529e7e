using System;
using System.Runtime.InteropServices;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.Stellar.Adapter.Utilities;

namespace Daldarix.Raytrace.Stellar.Adapter.Data;

/// <summary>
/// Non-area lights: the emission is made in the given unit, luminance by default, with no area
/// factor.
/// </summary>
public abstract class StellarVizSimpleLight : StellarVizLight<StellarLight>
{
    protected StellarVizSimpleLight(string name, StellarVizScene scene, Light light,
        StellarVizShaderGraphs shaderGraphs) :
        this(name, scene, light, 1.0f, shaderGraphs, StellarLightUnit.Luminance)
    {
    }

    protected StellarVizSimpleLight(string name, StellarVizScene scene, Light light, float intensityScale,
        StellarVizShaderGraphs shaderGraphs, StellarLightUnit unit) :
        base(name, scene, light, intensityScale, shaderGraphs)
    {
        Emission = this.StellarVizScene.StellarScene.CreateEmission(Intensity, unit);
    }

    protected override void Show()
    {
        Handle.Show();
    }

    protected override void Hide()
    {
        Handle.Hide();
    }

    protected override void ResetVisibilityToCamera()
    {
        Handle.SetVisibilityToCamera(Visible);
    }
}

// ---------------------------------------------------------------------------------------------------------------------
// Directional Light

public class StellarVizDirectionalLight : StellarVizSimpleLight
{
    protected StellarSpectrum SpectrumIntensity { get; }

    public StellarVizDirectionalLight(string name, StellarVizScene scene, Light light,
        StellarVizShaderGraphs shaderGraphs): base(name, scene, light, shaderGraphs)
    {
        // The directional light's spectrum is the colour multiplied by intensity, so intensity
        // appears both here and in the emission.
        var scaled = Color3F.Scale(Color, Intensity);
        SpectrumIntensity = this.StellarVizScene.StellarScene.CreateSpectrum(scaled.R, scaled.G, scaled.B);
        Handle = this.StellarVizScene.StellarScene.CreateDirectionalLight(SpectrumIntensity, Emission);
    }

    public override void WorldTransformChanged()
    {
        // Only scale and rotation are used; translation is discarded because a directional light
        // has only a direction.
        Matrix34.Decompose(Position, out Float3 scale, out Float3 _, out Float3 rot);
        //Stellar has the following axis orientations:
        //   +X: Points to the right of the machine
        //   +Y: Points from nose to the tail of the machine
        //   +Z: Points up
        //
        //Stellar rotations are performed in the following axis ordering:
        //   X: Rotates in the yz plane
        //   Y: Rotates in the xz plane
        //   Z: Rotates in the xy plane
        var stellarRotation = new Float3(
            -rot.X,
            (float) (rot.Y + Math.PI),
            0); //StellarRotation works opposite direction from Cascade's direction vector

        //this lets us support negative degree rotations and rotations greater than 360
        if (stellarRotation.Y > Math.PI * 2)
        {
            stellarRotation = new Float3(
                stellarRotation.X,
                (float) (stellarRotation.Y - Math.PI * 2f),
                stellarRotation.Z);
        }

        Handle.Transform(scale, stellarRotation);
    }
}

// ---------------------------------------------------------------------------------------------------------------------
// Spot Light

public class StellarVizSpotLight : StellarVizSimpleLight
{
    public StellarVizSpotLight(string name, StellarVizScene scene, Light light,
        StellarVizShaderGraphs shaderGraphs) : base(name, scene, light, shaderGraphs)
    {
        Handle = this.StellarVizScene.StellarScene.CreateSpotLight(Spectrum, Emission);
    }

    public override void WorldTransformChanged()
    {
        // A spot light takes the flipped position without scaling; the cone shape comes from the
        // engine light itself.
        var emissionPos = CreatePositionWithEmissionFlipped();

        using (var argsPosition = StellarMatrixStruct.ToStellarMatrixStruct(emissionPos.ToMatrix44()))
        {
            unsafe
            {
                Handle.Transform((float*)(void*)(IntPtr)argsPosition.StructPtr);
            }
        }
    }
}
