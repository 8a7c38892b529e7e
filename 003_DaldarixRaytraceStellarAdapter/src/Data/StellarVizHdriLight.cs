/*
 * Keeps a spherical HDRI environment light in the Stellar scene in step with scene options. The
 * constructor creates the native light hidden. UpdateOptions shows it only when the environment
 * function's declaration contains "mdl::base::environment_spherical". When env_hdri is set, it
 * also binds the texture through a sphere sampler. After that it returns early if hidden;
 * otherwise it applies brightness, height, ground flattening, radius, rotation and the same
 * visibility rules as the sky light. Visible and IsVisibleToRefraction carry over between calls.
 */
using System.Collections.Generic;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.Stellar.Adapter.Utilities;

namespace Daldarix.Raytrace.Stellar.Adapter.Data
{
    public class StellarVizHdriLight : StellarVizLight<StellarHdriLight>
    {
        public StellarVizHdriLight(string name, StellarVizScene scene, Light light, StellarVizShaderGraphs shaderGraphs)
            : base(name, scene, light, shaderGraphs)
        {
            // Handle is assigned before Hide because Hide calls into it.
            Handle = StellarVizScene.StellarScene.CreateHdriLight();
            Hide();
        }

        protected override void Show()
        {
            Handle.Show();
            Visible = true;
            Handle.SetVisibilityToRefraction(true);
        }

        protected override void Hide()
        {
            Handle.Hide();
            Visible = false;
            Handle.SetVisibilityToRefraction(false);
        }

        /// <summary>
        /// Camera visibility follows Visible, which the option steps below change without setting
        /// the camera flag themselves.
        /// </summary>
        protected override void ResetVisibilityToCamera()
        {
            Handle.SetVisibilityToCamera(Visible);
        }

        public unsafe void UpdateOptions(Options options, List<string> changedList)
        {
            if (options.HasEntry("environment_function"))
            {
                // A change to env_hdri alone also re-runs the shader check, so a new texture is
                // picked up even when the function is unchanged.
                if (changedList.Contains("environment_function") ||
                    changedList.Contains("env_hdri"))
                {
                    string functionName = options.GetString("environment_function");
                    StellarVizShader shader = StellarVizScene.Shaders.Get(functionName);
                    if (shader != null)
                    {
                        if (shader.FunctionData.FunctionDecl.Contains("mdl::base::environment_spherical"))
                        {
                            Show();
                            
                            // A missing or empty env_hdri, or a name with no loaded texture,
                            // leaves the currently bound texture in place.
                            string textureName = options.HasEntry("env_hdri") ? 
                                options.GetString("env_hdri") : "";
                            if (!string.IsNullOrEmpty(textureName))
                            {
                                var texture = StellarVizScene.Textures.Get(textureName);
                                if (texture != null)
                                {
                                    // The texture is converted before it is sampled. Each rebind
                                    // creates a new sphere sampler from the texture's handle.
                                    texture.ConvertToSphere();
                                    StellarSphereSampler sphereSampler = StellarVizScene.StellarScene.CreateSphereSampler(texture.Handle);
                                    Handle.SetTexture(sphereSampler);
                                }
                            }
                        }
                        else
                        {
                            Hide();
                        }
                    }
                }
            }
            else
            {
                return;
            }

            // While hidden, none of the settings below are applied. They take effect only if their
            // keys show up again in a later changedList.
            if (Handle.IsHidden())
            {
                return;
            }

            if (changedList.Contains("env_brightness") && options.HasEntry("env_brightness"))
            {
                Handle.SetBrightness(options.GetFloat("env_brightness"));
            }

            if (changedList.Contains("env_height") && options.HasEntry("env_height"))
            {
                Handle.SetHeight(options.GetFloat("env_height"));
            }
            if (changedList.Contains("env_flatten") && options.HasEntry("env_flatten"))
            {
                Handle.FlattenGround(options.GetBool("env_flatten"));
            }
            if (changedList.Contains("env_radius") && options.HasEntry("env_radius"))
            {
                Handle.SetRadius(options.GetFloat("env_radius"));
            }
            
            if (changedList.Contains("env_rotation") && options.HasEntry("env_rotation"))
            {
                Matrix34 rotZ = Matrix34.BuildRotationMatrixZ(options.GetFloat("env_rotation"));
                Matrix34 rotX = Matrix34.BuildRotationMatrixX(MathHelpers.DegreesToRadians(-90.0f));
                // The fixed Y rotation here is -90°, unlike the -180° used for the sun-and-sky
                // light. The Z-then-X-then-Y order is the same.
                Matrix34 rotY = Matrix34.BuildRotationMatrixY(MathHelpers.DegreesToRadians(-90.0f));
                Matrix34 worldMatrix = rotZ.Multiply(rotX).Multiply(rotY);
                
                Matrix44 mat = worldMatrix.ToMatrix44();
                // The matrix struct is disposed after Transform, so the pointer is valid only
                // inside this block.
                using (var matrix = StellarMatrixStruct.ToStellarMatrixStruct(mat))
                {
                    Handle.Transform((float*)matrix.StructPtr);
                } 
            }

            if (changedList.Contains("iray_background_color") && options.HasEntry("iray_background_color"))
            {
                Visible = false;
                Handle.SetVisibilityToRefraction(IsVisibleToRefraction);
            }

            if (changedList.Contains("env_matte") && options.HasEntry("env_matte"))
            {
                Visible = !options.GetBool("env_matte");
                Handle.SetVisibilityToRefraction(Visible || IsVisibleToRefraction);
            }

            if (changedList.Contains("env_backplate") && options.HasEntry("env_backplate"))
            {
                // This ORs into the value env_matte may have just set. A non-empty backplate
                // therefore makes the light visible even when env_matte is true in the same call.
                Visible |= !string.IsNullOrEmpty(options.GetString("env_backplate"));
                Handle.SetVisibilityToRefraction(Visible || IsVisibleToRefraction);
            }

            if (changedList.Contains("refract_backplate") && options.HasEntry("refract_backplate"))
            {
                // A true refract_backplate clears this flag, leaving refraction visibility to
                // Visible alone.
                IsVisibleToRefraction = !options.GetBool("refract_backplate");
                Handle.SetVisibilityToRefraction(Visible || IsVisibleToRefraction);
            }
        }

        /// <summary>
        /// Left empty: placement comes from the env_* options rather than the world transform.
        /// </summary>
        public override void WorldTransformChanged()
        {
            
        }
    }
}
