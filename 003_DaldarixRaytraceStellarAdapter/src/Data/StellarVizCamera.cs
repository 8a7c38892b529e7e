/*
 * Shared base for the adapter's Stellar cameras. It turns a viz camera's pixel window into a
 * normalized render region for every render layer, and it keeps background colour, backplate and
 * gamma in an AttributeSet. Update stores the viz camera and runs UpdateCamera, which subclasses
 * override to set lens values before calling this base version. UpdateOptions copies changed scene
 * options into the attributes and then redraws the background and backplate at most once each. The
 * transform methods switch between a single transform and motion-blur keyframes depending on the
 * shutter set by SetShutterTime.
 */
using System;
using System.Collections.Generic;

using Daldarix.Raytrace.Stellar.Adapter.Api;
using Daldarix.Raytrace.Stellar.Adapter.Extensions;
using Daldarix.Raytrace.Stellar.Adapter.Utilities;

using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace.Data;
using StellarInterop;
using Camera = Daldarix.Common.Interfaces.Raytrace.Data.Camera;
using System.Linq;

namespace Daldarix.Raytrace.Stellar.Adapter.Data
{
    public abstract class StellarVizCamera<T> : StellarVizSceneItemTransformable<T>, IStellarVizCamera
        where T : StellarCamera
    {
        protected StellarVizCamera(string name, StellarVizContext context, StellarVizScene scene)
            : base(name, scene)
        {
            Attributes = new AttributeSet();
            Context = context;
            // Seeds refract_backplate from the context options so UpdateBackplate has a value
            // before any option change arrives.
            Attributes.AssignAttribute("refract_backplate", context.Options.GetBool("refract_backplate"));
        }

        public StellarCamera CameraHandle => Handle;

        public abstract CameraTypes CameraType { get; }

        public Camera VizCamera { get; set; }

        protected StellarVizContext Context { get; }

        public AttributeSet Attributes { get; }

        public bool MotionBlurEnabled { get; private set; }

        protected virtual void UpdateCamera()
        {
            // The window only updates the context's offsets when its high edges lie inside the
            // resolution. Otherwise the offsets already stored are reused.
            var regionIsSet = VizCamera.WindowYH <= VizCamera.ResolutionY && VizCamera.WindowXH <= VizCamera.ResolutionX;


            if (regionIsSet)
            {
                var windowXL = -VizCamera.WindowXL;
                var windowYL = -VizCamera.WindowYL;

                var windowXH = -(VizCamera.ResolutionY - VizCamera.WindowYH);
                var windowYH = -(VizCamera.ResolutionX - VizCamera.WindowXH);

                Context.RenderRegionOffsets = (windowXH, windowXL, windowYH, windowYL);
            }

            // All-zero offsets mean no region was recorded. Any other value adds one pixel to each
            // extent below.
            var offset = Context.RenderRegionOffsets.Equals((0, 0, 0, 0)) ? 0 : 1;

            // xl and yl are start fractions, while xh and yh are extent fractions (high minus low)
            // rather than end positions. For example, with a resolution of 1000, XL 100, XH 599
            // and offset 1, you get xl = 0.1 and xh = (599 + 1 - 100) / 1000 = 0.5.
            var xl = (float)VizCamera.WindowXL / VizCamera.ResolutionX;
            var yl = (float)VizCamera.WindowYL / VizCamera.ResolutionY;
            var xh = (float)(VizCamera.WindowXH + offset - VizCamera.WindowXL) / VizCamera.ResolutionX;
            var yh = (float)(VizCamera.WindowYH + offset - VizCamera.WindowYL) / VizCamera.ResolutionY;

            // An empty or oversized region returns early, which also skips the gamma check below.
            if (xh <= 0 || yh <= 0 || xh > 1 || yh > 1)
            {
                return;
            }
            
            // Every layer gets the same region. A layer without a render config is skipped.
            for (var i = 0; i < Context.LayerCount; i++)
            {
               Context.StellarRenderConfig(i)?.SetRenderRegion(xl, yl, xh, yh);
            }

            // The background colour depends on gamma, so it is recomputed only when the gamma
            // value actually changes.
            if (Attributes.GetFloat("pp_gammaCorrection") != VizCamera.PostProcessing.GammaCorrection)
            {
                Attributes.AssignAttribute("pp_gammaCorrection", VizCamera.PostProcessing.GammaCorrection);
                UpdateBackgroundColor();
            }
        }

        private void UpdateBackgroundColor()
        {
            // Only the "color" background type sets a solid colour, corrected with the stored
            // gamma. Every other type disables the native background.
            if (Attributes.GetString("stellar_background_type") == "color")
            {
                var backgroundColor = Attributes.GetColor4F("env_backgroundColor");
                var gamma = Attributes.GetFloat("pp_gammaCorrection");
                var correctedBackgroundColor = backgroundColor.Exponentiate(gamma);
                Handle.SetBackground(correctedBackgroundColor.R, correctedBackgroundColor.G, correctedBackgroundColor.B);
            }
            else
            {
                Handle.DisableBackground();
            }
        }

        private void UpdateBackplate()
        {
            var envBackplate = Attributes.GetString("env_backplate");
            float brightness = Attributes.GetFloat("env_brightness");
            var refractBackplate = Attributes.GetBool("refract_backplate");
            var fillBackground = Attributes.GetBool("env_fillBackground");

            // An empty backplate name clears the backplate with no texture, no scaling and a
            // transparent border.
            if (string.IsNullOrEmpty(envBackplate))
            {
                ((StellarCamera)Handle)?.SetBackplate(null, 1, refractBackplate, StellarBackplateScaling.None,
                    StellarBackplateBorder.Transparent);
                return;
            }

            var backplateTexture = StellarVizScene.Textures.Get(envBackplate);

            // An unknown texture name returns early and leaves the current backplate in place.
            if (backplateTexture == null)
            {
                return;
            }

            // HDR textures flagged for use as a backplate are not flipped. Every other texture is
            // flipped with Flip(false, true).
            if (backplateTexture.IsHDR && Attributes.GetBool("env_ishdrfileasbackplate"))
            {
                backplateTexture.Flip(false, false);
            }
            else
            {
                backplateTexture.Flip(false, true);
            }

            var backplate_fn = Attributes.GetString("env_backplate_fn");
            // The border stretches by default. It becomes transparent only when the named
            // backplate shader exists and its clip value is true.
            StellarBackplateBorder border = StellarBackplateBorder.Stretch;
            if (!string.IsNullOrEmpty(backplate_fn))
            {
                var shader = StellarVizScene.Shaders.Get(backplate_fn);
                if (shader != null)
                {
                    border = shader.FunctionData.GetBool("clip")
                        ? StellarBackplateBorder.Transparent
                        : StellarBackplateBorder.Stretch;
                }
            }

            if (!fillBackground)
            {
                // Fit is chosen when the camera is at least as wide as the texture, otherwise
                // Fill. For example, a 16:9 camera (1.78) with a 3:2 texture (1.5) gets Fit.
                var scaling = VizCamera.Aspect >= backplateTexture.AspectRatio
                    ? StellarBackplateScaling.Fit
                    : StellarBackplateScaling.Fill;
                ((StellarCamera)Handle)?.SetBackplate(backplateTexture.Handle, 1, refractBackplate, scaling, border);
            }
            else
            {
                ((StellarCamera)Handle)?.SetBackplateCustomRegion(backplateTexture.Handle, 1, refractBackplate, 0, 1, 0,
                    1, border);
            }
        }

        public void Update(Camera camera)
        {
            VizCamera = camera;
            UpdateCamera();
        }

        public void UpdateOptions(AttributeSet options, List<string> changeList)
        {
            var updateBackground = false;
            // The colour is stored, and the background redrawn, only when the new value differs
            // from the stored one.
            if (changeList.Contains("env_backgroundColor") && options.HasEntry("env_backgroundColor"))
            {
                var envbc = options.GetColor4F("env_backgroundColor");
                if (Attributes.GetColor4F("env_backgroundColor") != envbc)
                {
                    Attributes.AssignAttribute("env_backgroundColor", envbc);
                    updateBackground = true;
                }
            }
            
            if (options.HasEntry("environment_dome_position") && (changeList.Contains("environment_dome_position") || changeList.Contains("iray_background_color")))
            {
                // The background type becomes "color" when the options hold iray_background_color
                // and "env" otherwise. An explicit stellar_background_type change below is checked
                // later and wins.
                Attributes.AssignAttribute("stellar_background_type",
                    !options.HasEntry("iray_background_color") ? "env" : "color");
                updateBackground = true;
            }

            if (changeList.Contains("stellar_background_type") && options.HasEntry("stellar_background_type"))
            {
                Attributes.AssignAttribute("stellar_background_type", options.GetString("stellar_background_type"));
                updateBackground = true;
            }

            if (updateBackground)
            {
                UpdateBackgroundColor();
            }

            var updateBackplate = false;
            // Backplate name and brightness are copied together whenever either one is listed as
            // changed.
            if (options.HasEntry("env_backplate") &&
                (changeList.Contains("env_backplate") || changeList.Contains("env_brightness")))
            {
                Attributes.AssignAttribute("env_backplate", options.GetString("env_backplate"));
                Attributes.AssignAttribute("env_brightness", options.GetFloat("env_brightness"));
                updateBackplate = true;
            }

            if (changeList.Contains("refract_backplate") && options.HasEntry("refract_backplate"))
            {
                Attributes.AssignAttribute("refract_backplate", options.GetBool("refract_backplate"));
                updateBackplate = true;
            }

            if (changeList.Contains("env_fillBackground") && options.HasEntry("env_fillBackground"))
            {
                Attributes.AssignAttribute("env_fillBackground", options.GetBool("env_fillBackground"));
                updateBackplate = true;
            }

            if (changeList.Contains("env_backplate_fn") && options.HasEntry("env_backplate_fn"))
            {
                Attributes.AssignAttribute("env_backplate_fn", options.GetString("env_backplate_fn"));
                updateBackplate = true;
            }

            if ((changeList.Contains("env_ishdrfileasbackplate") && options.HasEntry("env_ishdrfileasbackplate")))
            {
                Attributes.AssignAttribute("env_ishdrfileasbackplate",
                    options.GetBool("env_ishdrfileasbackplate"));
                updateBackplate = true;
            }

            if (updateBackplate)
            {
                UpdateBackplate();
            }
        }

        public void SetShutterTime(float open, float close)
        {
            CameraHandle?.SetShutterTime(open, close);
            // Motion blur counts as on when open and close differ by more than float.Epsilon.
            MotionBlurEnabled = Math.Abs(open - close) > float.Epsilon;
            // WorldTransformChanged runs first and sets a single transform when there is no blur.
            // MotionTransformsChanged then sets the keyframes, or clears them when there is no
            // blur.
            WorldTransformChanged();
            MotionTransformsChanged();
        }

        public override unsafe void WorldTransformChanged()
        {
            if (MotionBlurEnabled && MotionTransforms?.Any() == true)
            {
                return;
            }

            // Clearing the keyframe count before the single Transform call leaves no stale motion
            // keyframes on the native camera.
            Handle.SetKeyframeCount(0);
            using var mat = StellarMatrixStruct.ToStellarMatrixStruct(Position.ToMatrix44());
            ((StellarCamera)Handle)?.Transform((float*) mat.StructPtr);
        }

        public override unsafe void MotionTransformsChanged()
        {
            if (MotionBlurEnabled && MotionTransforms?.Any() == true)
            {
                // One keyframe is written per motion transform, with index i, over the time range
                // from 0 to the parent instance's keyframe time.
                Handle.SetKeyframeCount(MotionTransforms.Count());
                Handle.SetKeyframeTimeRange(0, this.ParentInstance.MotionTransformKeyframeTime());

                for (var i = 0; i < MotionTransforms.Count(); i++)
                {
                    using var mat = StellarMatrixStruct.ToStellarMatrixStruct(MotionTransforms.ElementAt(i).ToMatrix44());
                    Handle.Transform(i, (float*) mat.StructPtr);
                }
            }
            else
            {
                //just use a single transform
                Handle.SetKeyframeCount(0);
            }
        }

        public override void AttributesChanged()
        {
        }

        public static float GetVerticalFovToHorizontalFov(float vfov, float aspectRatio)
        {
            // Both angles are in radians: hfov = 2·atan(tan(vfov/2)·aspect). For example, a vfov
            // of π/2 with aspect 2 gives 2·atan(2) ≈ 2.21.
            return 2 * (float)Math.Atan(Math.Tan(0.5f * vfov) * aspectRatio);
        }

        public static float GetVerticalFovFromFocalLength(float focallength)
        {
            // 0.024 matches the sensor height the perspective camera sets. For example, a focal
            // length of 0.05 gives 2·atan(0.24) ≈ 0.47 radians.
            return 2 * (float)Math.Atan(0.024f / (2 * focallength));
        }

        public static float GetHorizontalFovFromFocalLength(float focalLength, float aspectRatio)
        {
            var vfov = GetVerticalFovFromFocalLength(focalLength);
            return GetVerticalFovToHorizontalFov(vfov, aspectRatio);
        }

        public static int CalculateStereoOffAxisShift(int width, float eyeSeparation, float distanceToZeroParallax,
            float hfov)
        {
            // A distance below 0.000001 returns 0, which avoids dividing by a near-zero value.
            if (distanceToZeroParallax < 0.000001f)
            {
                return 0;
            }

            // The result is truncated toward zero. For example, width 1000, separation 0.06,
            // distance 2 and hfov π/2 give 1000·0.03/(2·1) = 15.
            return (int)(width * eyeSeparation * .5f / (distanceToZeroParallax * Math.Tan(hfov * .5f)));
        }
    }
}
