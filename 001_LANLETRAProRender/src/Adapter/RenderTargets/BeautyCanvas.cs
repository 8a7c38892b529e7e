/*
 * Runs the beauty-pass post-processing chain for one canvas. It composes color with the shadow,
 * reflection, matte and background AOVs, then optionally denoises, optionally applies bloom, and
 * finally tone maps into the canvas Output. When Output is not 32-bit float RGBA, an intermediate
 * float image with the same description carries data through compose, denoiser and bloom, and only
 * tone mapping writes Output. SetAovs binds the AOV images and SetPostProcessing stores parameters
 * and enable flags. Run chains the filters with semaphores so that each one waits on the previous
 * one.
 */
using System;
using System.Collections.Generic;
using LANLETRA.ProRender.RadeonProRender;
using LANLETRA.ProRender.RprPp;
using LANLETRA.ProRender.RprPp.Filters;
using Daldarix.Common.Base.Maths;
using RenderCore = FireRender.LANLETRA.RenderEngine.Core.Rpr;

namespace LANLETRA.ProRender.Adapter.RenderTargets
{
    internal class BeautyCanvas : Canvas
    {
        #region Fields

        /// <summary>
        /// Set by SetPostProcessing; it decides whether Run includes the bloom step.
        /// </summary>
        bool _bloomEnabled;

        /// <summary>
        /// First iteration at which Run denoises; int.MaxValue keeps the denoiser off for every
        /// iteration below int.MaxValue.
        /// </summary>
        int _denoiserStartIteration = int.MaxValue;

        /// <summary>
        /// Float RGBA intermediate image, null when Output already has that format; the "?? Output"
        /// fallbacks then make the filters work in place on Output.
        /// </summary>
        readonly RprPpImage _tmpHdrOuput;

        #endregion


        #region Properties

        public RprPpComposeColorShadowReflectionFilter ComposeColorShadowReflection { get; }

        public RprPpDenoiserFilter Denoiser { get; }

        public RprPpBloomFilter Bloom { get; }

        public RprPpToneMapFilter ToneMap { get; }

        #endregion


        public BeautyCanvas(RprPpContext context, CanvasInfo info) : base(context, info)
        {
            Aovs = new HashSet<RenderCore.Aov> { RenderCore.Aov.COLOR, RenderCore.Aov.OPACITY,  RenderCore.Aov.SHADOW_CATCHER, RenderCore.Aov.REFLECTION_CATCHER, RenderCore.Aov.MATTE_PASS, RenderCore.Aov.BACKGROUND, RenderCore.Aov.DIFFUSE_ALBEDO, RenderCore.Aov.CAMERA_NORMAL };

            // Only a non-float output gets an intermediate image; its description is copied from
            // Output with just the format changed, so the size matches.
            if (Output.Description.format != RprPp.RprPp.ImageFormat.R32G32B32A32_SFLOAT)
            {
                var description = Output.Description;
                description.format = RprPp.RprPp.ImageFormat.R32G32B32A32_SFLOAT;
                _tmpHdrOuput = RprPpImage.Create(context, description);
            }

            // Creating filters
            ComposeColorShadowReflection = new RprPpComposeColorShadowReflectionFilter(context);
            Denoiser = new RprPpDenoiserFilter(context);
            Bloom = new RprPpBloomFilter(context);
            ToneMap = new RprPpToneMapFilter(context);

            // Compose, denoiser and bloom all read and write the same image in place; ToneMap
            // alone reads that image and writes Output.
            ComposeColorShadowReflection.SetOutput(_tmpHdrOuput ?? Output);
            Denoiser.SetInput(_tmpHdrOuput ?? Output);
            Denoiser.SetOutput(_tmpHdrOuput ?? Output);
            Bloom.SetInput(_tmpHdrOuput ?? Output);
            Bloom.SetOutput(_tmpHdrOuput ?? Output);
            ToneMap.SetInput(_tmpHdrOuput ?? Output);
            ToneMap.SetOutput(Output);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ComposeColorShadowReflection.Dispose();
                Denoiser.Dispose();
                Bloom.Dispose();
                ToneMap.Dispose();

                // Null-conditional because the intermediate image exists only for non-float
                // outputs.
                _tmpHdrOuput?.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Each of the eight AOVs declared in the constructor is read here, so the dictionary must
        /// contain all of them.
        /// </summary>
        public override void SetAovs(Dictionary<RenderCore.Aov, (RprFrameBuffer, RprPpImage)> aovs)
        {
            ComposeColorShadowReflection.SetInput(aovs[RenderCore.Aov.COLOR].Item2);
            ComposeColorShadowReflection.SetAovOpacity(aovs[RenderCore.Aov.OPACITY].Item2);
            ComposeColorShadowReflection.SetAovShadowCatcher(aovs[RenderCore.Aov.SHADOW_CATCHER].Item2);
            ComposeColorShadowReflection.SetAovReflectionCatcher(aovs[RenderCore.Aov.REFLECTION_CATCHER].Item2);
            ComposeColorShadowReflection.SetAovMattePass(aovs[RenderCore.Aov.MATTE_PASS].Item2);
            ComposeColorShadowReflection.SetAovBackground(aovs[RenderCore.Aov.BACKGROUND].Item2);
            // The denoiser also takes the albedo and camera-normal AOV images alongside its main
            // input.
            Denoiser.SetAovAlbedo(aovs[RenderCore.Aov.DIFFUSE_ALBEDO].Item2);
            Denoiser.SetAovNormal(aovs[RenderCore.Aov.CAMERA_NORMAL].Item2);
        }

        public override void SetPostProcessing(PostProcessing data)
        {
            // Tone Map
            ToneMap.SetAperture(data.ToneMap.Aperture);
            ToneMap.SetBurnHighlights(data.ToneMap.BurnHighlights);
            ToneMap.SetCameraShutter(data.ToneMap.CameraShutter);
            ToneMap.SetCm2Factor(data.ToneMap.Cm2Factor);
            ToneMap.SetCrushBlacks(data.ToneMap.CrushBlacks);
            ToneMap.SetFilmIso(data.ToneMap.FilmIso);
            ToneMap.SetFNumber(data.ToneMap.FNumber);
            ToneMap.SetFocalLength(data.ToneMap.FocalLength);
            ToneMap.SetSaturation(data.ToneMap.Saturation);
            ToneMap.SetVignetting(data.ToneMap.Vignetting);
            ToneMap.SetWhitepoint(data.ToneMap.Whitepoint);
            ToneMap.SetGamma(data.ToneMap.Gamma);

            // Bloom
            _bloomEnabled = data.Bloom.Enabled;
            Bloom.SetIntensity(data.Bloom.Intensity);
            Bloom.SetRadius(data.Bloom.Radius);
            Bloom.SetThreshold(data.Bloom.Threshold);

            // Negative tile offsets clamp to 0 before the uint cast, as in the alpha canvas.
            ComposeColorShadowReflection.SetTileOffset((uint)MathHelpers.Clamp(data.TileOffset.X, 0, Int32.MaxValue), (uint)MathHelpers.Clamp(data.TileOffset.Y, 0, Int32.MaxValue));
            ComposeColorShadowReflection.SetShadowIntensity(data.ShadowIntensity);

            // With a color present, weight 1 applies it; without one, weight 0 turns the effect
            // off and leaves the previously set color in place.
            if (data.NotRefractiveBackgroundColor.HasValue)
            {
                var background = data.NotRefractiveBackgroundColor.Value.ToColor3F();
                ComposeColorShadowReflection.SetNotRefractiveBackgroundColor(background.R, background.G, background.B);
                ComposeColorShadowReflection.SetNotRefractiveBackgroundColorWeight(1f);
            }
            else
            {
                ComposeColorShadowReflection.SetNotRefractiveBackgroundColorWeight(0f);
            }

            // For example, Enabled with StartIteration 10 denoises on iteration 10 and later only,
            // while a disabled denoiser maps to int.MaxValue.
            _denoiserStartIteration = data.Denoiser.Enabled ? data.Denoiser.StartIteration : Int32.MaxValue;
        }

        public override RprPpVkSemaphore Run(RprPpVkSemaphore waitSemaphore, int iteration)
        {
            // Each step passes its semaphore to the next, so the semaphore returned at the end
            // signals completion of the whole chain.
            var sem = ComposeColorShadowReflection.Run(waitSemaphore);

            if (_denoiserStartIteration <= iteration)
            {
                sem = Denoiser.Run(sem);
            }

            if (_bloomEnabled)
            {
                sem = Bloom.Run(sem);
            }

            // Tone mapping runs on every pass because it is the only step that writes Output.
            sem = ToneMap.Run(sem);

            return sem;
        }
    }
}
