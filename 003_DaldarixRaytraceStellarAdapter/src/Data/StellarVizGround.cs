/*
 * Wraps the Stellar ground plane, which the constructor creates as infinite and hidden.
 * UpdateOptions changes it from environment options. Most entries are applied only when they are
 * both listed in changedList and present in options; the reflection entries are checked for
 * presence first. The visible and faded flags are kept so that visibility and fading are always
 * sent together.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.Stellar.Adapter.Api;
using Daldarix.Raytrace.Stellar.Adapter.Utilities;

namespace Daldarix.Raytrace.Stellar.Adapter.Data;

public class StellarVizGround : StellarVizSceneItemTransformable<StellarGround>
{
    /// <summary>
    /// Starts false, so the constructor's UpdateVisibility hides and fades the ground until
    /// env_enableGroundShadow turns it on.
    /// </summary>
    private bool _visible;
    private bool _faded;

    public StellarVizGround(string name, StellarVizScene scene) : base(name, scene)
    {
        Handle = StellarVizScene.StellarScene.CreateGround();
        UpdateVisibility();
        Handle.SetInfinite(true);
    }

    public override void AttributesChanged() { }


    /// <summary>
    /// The ground ignores the scene transform; its only transform comes from env_rotation.
    /// </summary>
    public override void WorldTransformChanged() { }

    internal unsafe void UpdateOptions(Options options, List<string> changedList)
    {
        //Process options from graphicsModule
        if (changedList.Contains("env_rotation") && options.HasEntry("env_rotation"))
        {
            //Same as any other transform
            //Compensate for ground mesh each time it is set.
            //The transform SetXXXXRotation does some weird axis rotations of its own that need to be accounted for 
            using var m = StellarMatrixStruct.ToStellarMatrixStruct(
                Matrix34.BuildRotationMatrixZ(options.GetFloat("env_rotation"))
                    .Multiply(Matrix34.BuildRotationMatrixX(MathHelpers.DegreesToRadians(-90f)))
                    .Multiply(Matrix34.BuildRotationMatrixY(MathHelpers.DegreesToRadians(-90f)))
                    .ToMatrix44()
                    );
            // The Z rotation uses env_rotation as given, while the two fixed -90 degree turns are
            // converted to radians; the 4x4 struct is disposed after this call.
            Handle.Transform((float*)m.StructPtr);
        }

        if (changedList.Contains("env_enableGroundShadow") && options.HasEntry("env_enableGroundShadow"))
        {
            _visible = options.GetBool("env_enableGroundShadow");
            UpdateVisibility();
        }

        if (changedList.Contains("env_fadedGround") && options.HasEntry("env_fadedGround"))
        {
            _faded = options.GetBool("env_fadedGround");
            // The ground is faded whenever it is hidden or the faded flag is set.
            Handle.SetFaded(!_visible || _faded);
        }

        if (options.HasEntry("env_enableReflection"))
        {
            if (changedList.Contains("env_enableReflection") || changedList.Contains("env_reflectivity"))
            {
                // Reflectivity is scaled by 0.85, so 1.0 becomes 0.85; when reflection is disabled
                // or env_reflectivity is missing, it is set to 0.
                if (options.GetBool("env_enableReflection") && options.HasEntry("env_reflectivity"))
                    Handle.SetReflectivity(options.GetFloat("env_reflectivity") * 0.85f);
                else
                    Handle.SetReflectivity(0);

                UpdateVisibility();
            }
        }

        if (changedList.Contains("env_GroundReflectionRoughness") && options.HasEntry("env_GroundReflectionRoughness"))
        {
            var reflectionRoughness = options.GetFloat("env_GroundReflectionRoughness");
            // Roughness 0 gives glossiness 1, 0.25 gives 0.5, 0.5 gives 0; values above 0.5 go
            // negative, since nothing clamps them here.
            Handle.SetGlossiness(1.0f - reflectionRoughness * 2);
        }

        if (changedList.Contains("env_shadowIntensity") && options.HasEntry("env_shadowIntensity"))
        {
            var shadowIntensity = options.GetFloat("env_shadowIntensity");
            Handle.SetShadowIntensity(shadowIntensity);
        }
    }

    private void UpdateVisibility()
    {
        Handle.SetVisibilty(_visible);
        Handle.SetFaded(!_visible || _faded);
    }
}
