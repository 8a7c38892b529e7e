/*
 * Holds per-layer render resources: a Layer owns AOV framebuffers, each paired with an RprPp image
 * wrapping its Vulkan image, and a list of Canvas objects that use them. RebuildAovs recreates
 * those pairs for the AOVs the canvases request and hands the dictionary to each canvas. Each
 * Canvas owns an Output image sized from its CanvasInfo. Its Run method takes a semaphore to wait
 * on and returns one.
 */
using LANLETRA.ProRender.Common;
using LANLETRA.ProRender.RadeonProRender;
using LANLETRA.ProRender.RprPp;
using Daldarix.Common.Base.Types;
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;
using System;
using System.Collections.Generic;

namespace LANLETRA.ProRender.Adapter.RenderTargets
{
    class Layer : Disposable
    {
        private readonly RprApiContext _context;
        /// <summary>
        /// Keyed by AOV, so canvases requesting the same AOV share one framebuffer and image pair.
        /// </summary>
        public Dictionary<Aov, (RprFrameBuffer fb, RprPpImage ri)> AOVs { get; } = new Dictionary<Aov, (RprFrameBuffer fb, RprPpImage ri)>();

        public List<Canvas> Canvases { get; set; } = new List<Canvas>();

        public Layer(RprApiContext context)
        {
            _context = context;
        }

        public void RebuildAovs(Int2 size, bool useResolveBuffers)
        {
            // Existing pairs are freed first, so every rebuild allocates fresh ones at the new
            // size.
            FreeAovs();
            var fbFormat = new FramebufferFormat
            {
                NumComponents = 4,
                Type = 3
            };
            var fbDesc = new FrameBufferDesc
            {
                FbWidth = (uint)size.X,
                FbHeight = (uint)size.Y
            };

            var rprppDescription = new RprPp.RprPp.ImageDescription
            {
                width = (uint)size.X,
                height = (uint)size.Y,
                format = RprPp.RprPp.ImageFormat.R32G32B32A32_SFLOAT
            };

            // Gather and materialize the needed AOVs.
            foreach (var canvas in Canvases)
            {
                foreach (var aov in canvas.Aovs)
                {
                    // Pairs are created only for AOVs not yet present, so two canvases asking for
                    // one AOV get a single pair.
                    if (!AOVs.ContainsKey(aov))
                    {
                        var rprFrameBuffer = new RprFrameBuffer(_context.Rpr, fbFormat, fbDesc, useResolveBuffers);
                        // Wraps the framebuffer's Vulkan image at the same size as 32-bit float
                        // RGBA.
                        var rprppFrameBuffer = RprPpImage.CreateFromVkSampledImage(_context.RprPp, rprFrameBuffer.GetVkImage(), rprppDescription);
                        AOVs.Add(aov, (rprFrameBuffer, rprppFrameBuffer));
                    }
                }

                // Each canvas receives the whole dictionary so far, including AOVs added for
                // earlier canvases.
                canvas.SetAovs(AOVs);
            }
        }

        private void FreeAovs()
        {
            foreach (var (rprFb, rprppFb) in AOVs.Values)
            {
                rprFb.Dispose();
                rprppFb.Dispose();
            }

            AOVs.Clear();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Canvases are disposed before the AOV pairs they were given are freed.
                foreach (var canvas in Canvases)
                {
                    canvas.Dispose();
                }
                FreeAovs();
                Canvases.Clear();
            }

            base.Dispose(disposing);
        }
    }

    abstract class Canvas : Disposable
    {
        public CanvasInfo Info { get; }
        public RprPpImage Output { get; }
        public HashSet<Aov> Aovs { get; protected set; }
        public Canvas(RprPpContext context, CanvasInfo info)
        {
            Info = info;
            // Created from the description in info and disposed together with the canvas.
            Output = RprPpImage.Create(context, info.RprPpDescription);
        }

        public abstract void SetAovs(Dictionary<Aov, (RprFrameBuffer fb, RprPpImage ri)> aovs);
        public abstract void SetPostProcessing(PostProcessing data);
        public abstract RprPpVkSemaphore Run(RprPpVkSemaphore waitSemaphore, int iteration);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Output.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
