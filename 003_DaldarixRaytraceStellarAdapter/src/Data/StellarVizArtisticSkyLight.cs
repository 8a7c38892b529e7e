/*
 * Keeps a sun-and-sky environment light in the Stellar scene in step with scene options. The
 * constructor creates the native light and hides it at once. UpdateOptions takes the full option
 * set plus the names of the keys that changed. It shows or hides the light from the environment
 * function's declaration and stops early when the light is hidden. Otherwise it applies rotation
 * and the visibility flags, then hands the function to UpdateEnvironment to push its sky
 * parameters. Visible and IsVisibleToRefraction persist between calls, so each visibility step
 * builds on values left by earlier steps and calls.
 */
using System.Collections.Generic;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.Stellar.Adapter.Utilities;

namespace Daldarix.Raytrace.Stellar.Adapter.Data
{
    public class StellarVizArtisticSkyLight : StellarVizLight<StellarArtisticSkyLight>
    {
        public StellarVizArtisticSkyLight(string name, StellarVizScene scene, Light light, StellarVizShaderGraphs shaderGraphs)
            : base(name, scene, light, shaderGraphs)
        {
            // Handle must be assigned before Hide, because Hide calls straight into it.
            Handle = StellarVizScene.StellarScene.CreateArtisticSkyLight();
            Hide();
        }

        /// <summary>
        /// Showing also turns refraction visibility on, so the later option steps start from a
        /// fully visible state.
        /// </summary>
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
        /// Camera visibility is taken only from Visible, which the matte, backplate and
        /// background-color steps in UpdateOptions change without touching the camera flag
        /// themselves.
        /// </summary>
        protected override void ResetVisibilityToCamera()
        {
            Handle.SetVisibilityToCamera(Visible);
        }

        /// <summary>
        /// Left empty: the sky's orientation comes only from env_rotation in UpdateOptions, not
        /// from a world transform.
        /// </summary>
        public override void WorldTransformChanged()
        {            
        }

        /// <summary>
        /// Only keys named in changedList are acted on. If environment_function is absent, nothing
        /// changes. If it changed but no shader of that name exists, function stays null and the
        /// shown or hidden state is kept.
        /// </summary>
        public unsafe void UpdateOptions(Options options, List<string> changedList)
        {
            Function function = null;
            if (options.HasEntry("environment_function"))
            {
                if (changedList.Contains("environment_function"))
                {
                    string functionName = options.GetString("environment_function");
                    StellarVizShader shader = StellarVizScene.Shaders.Get(functionName);
                    if (shader != null)
                    {
                        function = shader.FunctionData;
                        // The choice is a substring test on the function declaration. Any other
                        // environment function hides this light.
                        if (shader.FunctionData.FunctionDecl.Contains("mdl::base::sun_and_sky"))
                        {
                            Show();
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

            // While hidden, all later steps are skipped. Changes made during that time are not
            // stored here and take effect only if their keys appear in a later changedList.
            if (Handle.IsHidden())
            {
                return;
            }

            if (changedList.Contains("env_rotation") && options.HasEntry("env_rotation"))
            {
                // The env_rotation value goes in unchanged. The fixed -90° about X and -180° about
                // Y are converted to radians and applied after it, in the order Z, then X, then Y.
                Matrix34 rotZ = Matrix34.BuildRotationMatrixZ(options.GetFloat("env_rotation"));
                Matrix34 rotX = Matrix34.BuildRotationMatrixX(MathHelpers.DegreesToRadians(-90.0f));
                Matrix34 rotY = Matrix34.BuildRotationMatrixY(MathHelpers.DegreesToRadians(-180.0f));
                Matrix34 worldMatrix = rotZ.Multiply(rotX).Multiply(rotY);
                
                Matrix44 mat = worldMatrix.ToMatrix44();
                // The native matrix struct is disposed at the end of the block, so its pointer is
                // used only inside it.
                using (var matrix = StellarMatrixStruct.ToStellarMatrixStruct(mat))
                {
                    Handle.Transform((float*)matrix.StructPtr);
                } 
            }

            if (changedList.Contains("iray_background_color") && options.HasEntry("iray_background_color"))
            {
                // A background color hides the sky from the camera but leaves refraction to the
                // separately kept IsVisibleToRefraction flag.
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
                // This ORs into the value set by env_matte in the same call. For example,
                // env_matte true sets Visible to false, and a non-empty env_backplate then sets it
                // back to true.
                Visible |= !string.IsNullOrEmpty(options.GetString("env_backplate"));
                Handle.SetVisibilityToRefraction(Visible || IsVisibleToRefraction);
            }

            if (changedList.Contains("refract_backplate") && options.HasEntry("refract_backplate"))
            {
                // A true refract_backplate turns this flag off, so refraction then follows Visible
                // alone.
                IsVisibleToRefraction = !options.GetBool("refract_backplate");
                Handle.SetVisibilityToRefraction(Visible || IsVisibleToRefraction);
            }

            // function is non-null only when environment_function itself changed and its shader
            // was found. Sky parameters are therefore pushed only on a function change.
            if (function != null)
            {
                UpdateEnvironment(function);
            }        
        }

        /// <summary>
        /// Each parameter is sent only if the function defines it. Missing ones keep whatever value
        /// the native light already holds.
        /// </summary>
        private void UpdateEnvironment(Function function)
        {
            if (function.HasEntry("multiplier"))
            {
                Handle.SetMultiplier(function.GetFloat("multiplier"));
            }
            if (function.HasEntry("rgb_unit_conversion"))
            {
                Handle.SetRGBUnitConversion(function.GetColor3F("rgb_unit_conversion"));
            }
            if (function.HasEntry("haze"))
            {
                Handle.SetHaze(function.GetFloat("haze"));
            }
            if (function.HasEntry("redblueshift"))
            {
                Handle.SetRedBlueShift(function.GetFloat("redblueshift"));
            }
            if (function.HasEntry("saturation"))
            {
                Handle.SetSaturation(function.GetFloat("saturation"));
            }
            if (function.HasEntry("horizon_height"))
            {
                Handle.SetHorizonHeight(function.GetFloat("horizon_height"));
            }
            if (function.HasEntry("horizon_blur"))
            {
                Handle.SetHorizonBlur(function.GetFloat("horizon_blur"));
            }
            if (function.HasEntry("ground_color"))
            {
                Handle.SetGroundColor(function.GetColor3F("ground_color"));
            }
            if (function.HasEntry("night_color"))
            {
                Handle.SetNightColor(function.GetColor3F("night_color"));
            }
            if (function.HasEntry("sun_direction"))
            {
                Float3 sunDir = function.GetFloat3("sun_direction");
                // The axes are remapped from (x, y, z) to (x, -z, -y). For example, (0, 1, 0)
                // becomes (0, 0, -1).
                float tmp = sunDir.Y;
                sunDir.Y = -sunDir.Z;
                sunDir.Z = -tmp;
                Handle.SetSunDirection(sunDir);
            }
            if (function.HasEntry("sun_disk_intensity"))
            {
                Handle.SetSunDiskIntensity(function.GetFloat("sun_disk_intensity"));
            }
            if (function.HasEntry("sun_disk_scale"))
            {
                Handle.SetSunDiskScale(function.GetFloat("sun_disk_scale"));
            }
            if (function.HasEntry("sun_glow_intensity"))
            {
                Handle.SetSunGlowIntensity(function.GetFloat("sun_glow_intensity"));
            }
            if (function.HasEntry("physically_scaled_sun"))
            {
                Handle.SetPhysicallyScaledSun(function.GetBool("physically_scaled_sun"));
            }
        }
    }
}
