/*
 * Builds the alpha post-processing canvas around one compose-opacity-shadow filter that writes
 * into the canvas Output. The constructor wires that output, SetAovs wires the opacity and
 * shadow-catcher images as inputs, and SetPostProcessing sets the tile offset and shadow
 * intensity. Run submits the filter after the given semaphore and returns its completion
 * semaphore.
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
    internal class AlphaCanvas : Canvas
    {
        public RprPpComposeOpacityShadowFilter ComposeOpacityShadow { get; }

        public AlphaCanvas(RprPpContext context, CanvasInfo info) : base(context, info)
        {
            // Declares the AOV set this canvas asks for; SetAovs indexes the dictionary by OPACITY
            // and SHADOW_CATCHER, so a dictionary missing either throws KeyNotFoundException.
            Aovs = new HashSet<RenderCore.Aov> { RenderCore.Aov.COLOR, RenderCore.Aov.OPACITY, RenderCore.Aov.SHADOW_CATCHER, RenderCore.Aov.MATTE_PASS };

            ComposeOpacityShadow = new RprPpComposeOpacityShadowFilter(context);

            ComposeOpacityShadow.SetOutput(Output);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ComposeOpacityShadow.Dispose();
            }

            base.Dispose(disposing);
        }

        public override void SetAovs(Dictionary<RenderCore.Aov, (RprFrameBuffer, RprPpImage)> aovs)
        {
            ComposeOpacityShadow.SetInput(aovs[RenderCore.Aov.OPACITY].Item2);
            ComposeOpacityShadow.SetAovShadowCatcher(aovs[RenderCore.Aov.SHADOW_CATCHER].Item2);
        }

        public override void SetPostProcessing(PostProcessing data)
        {
            // Negative tile offsets clamp to 0 before the cast to uint, so an offset of (-16, 32)
            // becomes (0, 32).
            ComposeOpacityShadow.SetTileOffset((uint)MathHelpers.Clamp(data.TileOffset.X, 0, Int32.MaxValue), (uint)MathHelpers.Clamp(data.TileOffset.Y, 0, Int32.MaxValue));
            ComposeOpacityShadow.SetShadowIntensity(data.ShadowIntensity);
        }

        public override RprPpVkSemaphore Run(RprPpVkSemaphore waitSemaphore, int iteration)
        {
            // The iteration number is not used here, so the filter runs on every pass.
            return ComposeOpacityShadow.Run(waitSemaphore);
        }
    }
}
