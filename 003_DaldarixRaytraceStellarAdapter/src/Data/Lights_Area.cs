/*
 * Area lights turn the base intensity into an emission scaled by the light's area. Each one
 * creates its engine handle from Spectrum and that emission and marks it matte. On every world
 * transform change it builds a scaled matrix and hands it to the engine as a raw float pointer.
 * Sizes come from AreaSize, used as a radius, and from the light data's x and y. The matrix axes
 * A, B and C are scaled to those dimensions.
 */
using System;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.Stellar.Adapter.Utilities;

namespace Daldarix.Raytrace.Stellar.Adapter.Data;

public abstract class StellarVizAreaLight : StellarVizLight<StellarAreaLight>
{
    protected StellarVizAreaLight(string name, StellarVizScene scene, Light light,
        StellarVizShaderGraphs shaderGraphs)
        : base(name, scene, light, shaderGraphs)
    {
    }

    /// <summary>
    /// This default passes Position unscaled, and each shape class here overrides it. StructPtr is
    /// only valid while argsTransform lives, so it is disposed after Transform returns.
    /// </summary>
    public override void WorldTransformChanged()
    {
        var argsTransform = StellarMatrixStruct.ToStellarMatrixStruct(Position.ToMatrix44());
        unsafe
        {
            Handle.Transform(
                (float*)(void*)(IntPtr)argsTransform.StructPtr);
        }

        argsTransform.Dispose();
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
        // Pushes the stored Visible flag; the base setters call this only while the light is
        // enabled.
        Handle.SetVisibilityToCamera(Visible);
    }

    /// <summary>
    /// Each constructor calls this last, after Handle is assigned, since it goes through Handle.
    /// </summary>
    protected virtual void SetMatteLight()
    {
        Handle.SetMatte(true);
    }
}

// ---------------------------------------------------------------------------------------------------------------------
// Cylinder Area

public class StellarVizAreaLightCylinder : StellarVizAreaLight
{
    private float _radius = 0.01f;

    public StellarVizAreaLightCylinder(string name, StellarVizScene scene, Light light,
        StellarVizShaderGraphs shaderGraphs) :
        base(name, scene, light, shaderGraphs)
    {
        // intensity = lightIntensity (Watts per surface) * Area (m2)
        var intensity = Intensity * GetLightArea();
        Emission = this.StellarVizScene.StellarScene.CreateEmission(intensity);
        // _radius is read back by WorldTransformChanged to size the cylinder.
        _radius = (float)light.AreaSize;
        Handle =
            this.StellarVizScene.StellarScene.CreateAreaLightCylinder(Spectrum, Emission);
        SetMatteLight();
    }

    public override void WorldTransformChanged()
    {
        var emissionPos = CreatePositionWithEmissionFlipped();

        var p = Position;
        // Position is turned a quarter turn about its own B axis and then normalized before the
        // axes receive the cylinder's sizes.
        var localRotation = p.RotateOrientation(Position.B, (float)(Math.PI / 2));
        localRotation.Normalize();

        // x,y are not important since they rotate around the cylinder
        // scale x and y by 2x radius to represent the cylinder diameter
        localRotation.A = localRotation.A.Scale(_radius * 2f);
        localRotation.B = localRotation.B.Scale(_radius * 2f);
        // C carries the length, LightData.x times 2, the same length GetLightArea uses. AreaSize
        // 0.05 and x 1 give A and B a factor of 0.1 and C a factor of 2.0.
        localRotation.C = localRotation.C.Scale(((float)LightData.x) * 2.0f);

        // The using block disposes the struct only after Transform returns, so the pointer stays
        // valid during the call.
        using (var argsTransform = StellarMatrixStruct.ToStellarMatrixStruct(localRotation.ToMatrix44()))
        {
            unsafe
            {
                Handle.Transform(
                    (float*)(void*)(IntPtr)argsTransform.StructPtr);
            }
        }
    }
}

// ---------------------------------------------------------------------------------------------------------------------
// Disk Area

public class StellarVizAreaLightDisk : StellarVizAreaLight
{
    private float _radius = 0.01f;

    public StellarVizAreaLightDisk(string name, StellarVizScene scene, Light light,
        StellarVizShaderGraphs shaderGraphs) :
        base(name, scene, light, shaderGraphs)
    {
        // intensity = lightIntensity (Watts per surface) * Area (m2)
        var intensity = Intensity * GetLightArea();
        // Example: Intensity 100 with AreaSize 0.1 gives an area of about 0.0314 and an emission
        // of about 3.14.
        Emission = this.StellarVizScene.StellarScene.CreateEmission(intensity);
        _radius = (float)light.AreaSize;

        Handle =
            this.StellarVizScene.StellarScene.CreateAreaLightDisk(Spectrum, Emission);
        SetMatteLight();
    }

    public override void WorldTransformChanged()
    {
        var emissionPos = CreatePositionWithEmissionFlipped();

        // scale x,y,z by 2x radius to represent the circle diameter
        var d = (_radius * 2f);
        // The axes are normalized first, so all three end up with the same factor d; AreaSize 0.25
        // gives d = 0.5.
        emissionPos.Normalize();
        emissionPos.A = emissionPos.A.Scale(d);
        emissionPos.B = emissionPos.B.Scale(d);
        emissionPos.C = emissionPos.C.Scale(d);

        using (var argsTransform = StellarMatrixStruct.ToStellarMatrixStruct(emissionPos.ToMatrix44()))
        {
            unsafe
            {
                Handle.Transform(
                    (float*)(void*)(IntPtr)argsTransform.StructPtr);
            }
        }
    }
}

// ---------------------------------------------------------------------------------------------------------------------
// Rectangle Area

public class StellarVizAreaLightRectangle : StellarVizAreaLight
{
    public StellarVizAreaLightRectangle(string name, StellarVizScene scene, Light light,
        StellarVizShaderGraphs shaderGraphs) :
        base(name, scene, light, shaderGraphs)
    {
        // intensity = lightIntensity (Watts per surface) * Area (m2)
        var intensity = Intensity * GetLightArea();
        // The area here is x times y, so Intensity 10 on a 2 by 0.5 rectangle gives emission 10.
        Emission = this.StellarVizScene.StellarScene.CreateEmission(intensity);
        Handle = this.StellarVizScene.StellarScene.CreateAreaLightRectangle(Spectrum, Emission);
        SetMatteLight();
    }

    public override void WorldTransformChanged()
    {
        var emissionPos = CreatePositionWithEmissionFlipped();
        emissionPos.Normalize();
        // C is only normalized, not scaled. With x 2 and y 1, A gets factor 2 and B gets factor 1.
        emissionPos.A = emissionPos.A.Scale((float)LightData.x);
        emissionPos.B = emissionPos.B.Scale((float)LightData.y);

        using (var argsTransform = StellarMatrixStruct.ToStellarMatrixStruct(emissionPos.ToMatrix44()))
        {
            unsafe
            {
                Handle.Transform(
                    (float*)(void*)(IntPtr)argsTransform.StructPtr);
            }
        }
    }
}

// ---------------------------------------------------------------------------------------------------------------------
// Sphere Area

public class StellarVizAreaLightSphere : StellarVizAreaLight
{
    private float _radius = 0.01f;

    public StellarVizAreaLightSphere(string name, StellarVizScene scene, Light light,
        StellarVizShaderGraphs shaderGraphs) :
        base(name, scene, light, shaderGraphs)
    {
        // intensity = lightIntensity (Watts per surface) * Area (m2)
        var intensity = Intensity * GetLightArea() * (float)Math.PI;
        // The extra pi factor in the line above works out as follows: Intensity 10 with AreaSize
        // 0.5 gives an area of about 0.785, times pi about 2.467, and an emission of about 24.67.
        Emission = this.StellarVizScene.StellarScene.CreateEmission(intensity);
        _radius = (float)light.AreaSize;
        // The radius is also given to the engine when the sphere is created, not only through the
        // transform.
        Handle = this.StellarVizScene.StellarScene.CreateAreaLightSphere(Spectrum, Emission,
            _radius);
        SetMatteLight();
    }

    public override void WorldTransformChanged()
    {
        // set position
        var emissionPos = new Matrix34(Position);

        // scale x,y,z by 2x radius to represent the circle diameter
        var d = (_radius * 2f);
        // Unlike the other shapes, the sphere starts from a plain copy of Position, not from the
        // flipped one.
        emissionPos.Normalize();
        emissionPos.A = emissionPos.A.Scale(d);
        emissionPos.B = emissionPos.B.Scale(d);
        emissionPos.C = emissionPos.C.Scale(d);

        using (var argsTransform = StellarMatrixStruct.ToStellarMatrixStruct(emissionPos.ToMatrix44()))
        {
            unsafe
            {
                Handle.Transform(
                    (float*)(void*)(IntPtr)argsTransform.StructPtr);
            }
        }
    }
}

// ---------------------------------------------------------------------------------------------------------------------
// Spot Area

public class StellarVizAreaLightSpot : StellarVizAreaLight
{
    private float _radius = 0.01f;

    public StellarVizAreaLightSpot(string name, StellarVizScene scene, Light light,
        StellarVizShaderGraphs shaderGraphs) :
        base(name, scene, light, shaderGraphs)
    {
        // The shader-graph spread becomes inner and half of it becomes outer. innerAngle is 2 pi
        // (1 − cos outer) / (4 pi), the share of a full sphere covered by a cone with half-angle
        // outer.
        var inner = GetSpotlightSpreadFromShaderGraph();
        var outer = inner / 2;
        // Example: spread 1.0 gives outer 0.5, cos about 0.8776, and innerAngle about 0.0612.
        var innerAngle = 2f * (float)Math.PI * (1 - (float)Math.Cos(outer)) / (4 * (float)Math.PI);

        // intensity = lightIntensity (Watts per surface) * Area (m2)
        var intensity =
            Intensity *
            GetLightArea() /
            (float)Math.PI /
            innerAngle;
        // Continuing the example with Intensity 10 and AreaSize 0.1 (area about 0.0314): 10 ×
        // 0.0314 / pi ≈ 0.1, divided by 0.0612 ≈ 1.63, divided by 10 ≈ 0.163. A spread of 0 makes
        // innerAngle 0, so the division gives infinity, or NaN when Intensity is also 0 as it is
        // without a shader graph.
        intensity /= 10.0f;
        Emission = this.StellarVizScene.StellarScene.CreateEmission(intensity);
        _radius = (float)light.AreaSize;
        // inner and outer are passed in that order, the full spread first and the half spread
        // second.
        Handle = this.StellarVizScene.StellarScene.CreateAreaLightSpot(Spectrum, Emission, inner,
            outer);
        SetMatteLight();
    }

    public override void WorldTransformChanged()
    {
        var emissionPos = CreatePositionWithEmissionFlipped();

        // scale x,y,z by 2x radius to represent the circle diameter
        var d = (_radius * 2f);
        // As with the disk, the flipped position gets the diameter on all three axes.
        emissionPos.Normalize();
        emissionPos.A = emissionPos.A.Scale(d);
        emissionPos.B = emissionPos.B.Scale(d);
        emissionPos.C = emissionPos.C.Scale(d);

        using (var argsTransform = StellarMatrixStruct.ToStellarMatrixStruct(emissionPos.ToMatrix44()))
        {
            unsafe
            {
                Handle.Transform(
                    (float*)(void*)(IntPtr)argsTransform.StructPtr);
            }
        }
    }
}
