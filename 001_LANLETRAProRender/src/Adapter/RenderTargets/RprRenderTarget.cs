/*
 * Implements IRenderTarget over layers of post-processing canvases. Changes to canvas kinds, size,
 * stereo or toon settings are recorded, mark the target for rebuild and cancel the context's
 * renderers. RebuildLayers then creates one Layer per view (two in stereo), each holding one
 * canvas per selected kind, and RebuildAovs sizes their AOV buffers. Post-processing parameters
 * fan out to every canvas, and RunPostProcessing chains a layer's canvases through semaphores.
 * GetData copies canvas outputs into a lazily created RprRenderTargetBuffer for CPU reads, and
 * Lock serializes disposal against that copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LANLETRA.ProRender.Common;
using LANLETRA.ProRender.RprPp;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Raytrace;
using SharpDX.Direct3D11;
using System.Numerics;
using RenderCore = FireRender.LANLETRA.RenderEngine.Core;
using Color3F = Daldarix.Common.Base.Types.Color3F;
using Int2 = Daldarix.Common.Base.Types.Int2;

namespace LANLETRA.ProRender.Adapter.RenderTargets
{
    internal class RprRenderTarget : Disposable, IRenderTarget
    {
        #region Fields
        
        private readonly RprApiContext _context;

        private readonly RprApi _api;

        /// <summary>
        /// Passed to every Layer each time its AOVs are rebuilt.
        /// </summary>
        private readonly bool _useResolveBuffers;

        /// <summary>
        /// Created on the first GetData call, so a target that is never read on the CPU allocates
        /// no copy buffers.
        /// </summary>
        private readonly Lazy<RprRenderTargetBuffer> _targetBuffer;
        

        private bool _stereo;

        private bool _toonEnabled;

        private Color3F _toonEdgeColor;
        #endregion


        #region Properties
        
        /// <summary>
        /// Getting reads the canvas at ActiveCanvasIndex; setting replaces the whole list with that
        /// one canvas and triggers a rebuild.
        /// </summary>
        public RenderLayers ActiveCanvas { get => _canvases[ActiveCanvasIndex]; set => SetSingleCanvas(value); }

        public int ActiveCanvasIndex { get; set; }

        /// <summary>
        /// Fixed at 1 and assignments are dropped, so the descaled sizes always equal Width and
        /// Height.
        /// </summary>
        public int Descaling { get => 1; set { } }

        public int DescaledWidth => Width / Descaling;

        public int DescaledHeight => Height / Descaling;

        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>
        /// Changes only when the API supports toon shading and the value differs; otherwise the
        /// assignment is dropped and no rebuild happens.
        /// </summary>
        public bool ToonEnabled { get { return _toonEnabled; } set { if(_api.CanEnableToonShading && _toonEnabled != value){ _toonEnabled = value; MarkNeedToRebuild(); } } }

        public Color3F ToonEdgeColor { get { return _toonEdgeColor; } set { if (_api.CanEnableToonShading && _toonEdgeColor != value) { _toonEdgeColor = value; MarkNeedToRebuild(); } } }

        /// <summary>
        /// Unlike the two toon properties above, this one and ToonBaseCanvas only store their value
        /// and never mark a rebuild.
        /// </summary>
        public float ToonDetailLevel { get; set; }

        public RenderLayers ToonBaseCanvas { get; set; }

        public bool Stereo { get { return _stereo; } set { if (_stereo != value) { _stereo = value; MarkNeedToRebuild(); } } }

        public Int2 TileSize { get; set; }
        
        public int LayerCount => Layers.Count;

        internal List<Layer> Layers { get; private set; } = new List<Layer>();

        public int CanvasCount => _canvases.Count;

        /// <summary>
        /// Starts with the beauty pass, so a new target has one canvas.
        /// </summary>
        private List<RenderLayers> _canvases = new List<RenderLayers> { RenderLayers.BeautyPass };

        public bool NeedToRebuild { get; set; }

        public bool IsHdr { get; }

        internal object Lock { get; } = new object();

        /// <summary>
        /// Always reads null, and assignments are discarded.
        /// </summary>
        public CameraPostprocessingData PostProcessing { get => null; set { } }

        #endregion

        #region Denoiser

        public bool DenoiserInitialized { get; set; }

        public int DenoiserStartPass { get; set; }
        public bool DenoiserEnabled { get; set; }

        public void UpdateDenoiserEnabled()
        {
            // NOP
        }
        #endregion

        public RprRenderTarget(RenderTargetOptions options, RprApiContext context, RprApi api, bool useResolveBuffers)
        {
            _context = context;
            _api = api;
            _useResolveBuffers = useResolveBuffers;

            // HDR is fixed at construction and is passed to every canvas built later.
            IsHdr = options.Type == RenderTargetType.Hdr;

            _targetBuffer = new Lazy<RprRenderTargetBuffer>(() => new RprRenderTargetBuffer(_context.RprPp));
        }

        protected override void Dispose(bool disposing)
        {
            // Taken so that disposal cannot free layers while StoreFromRenderTarget is copying
            // from them under the same lock.
            lock (Lock)
            {
                if (disposing)
                {
                    FreeLayers();

                    _targetBuffer.DisposeCreatedValue();
                }

                base.Dispose(disposing);
            }
        }

        public void DisposeTarget()
        {
            Dispose();
        }

        public void MarkNeedToRebuild()
        {
            NeedToRebuild = true;

            // Cancels each renderer registered under this context's name; when no entry exists,
            // only the flag is set.
            if (_api.Renderers.TryGetValue(_context.Name, out List<RprRenderer> rs))
                foreach (RprRenderer r in rs)
                    r.Cancel(true, false);
        }

        public void SetSingleCanvas(RenderLayers renderCanvases)
        {
            _canvases.Clear();

            _canvases.Add(renderCanvases);

            MarkNeedToRebuild();
        }

        public void SetMultiCanvases(RenderLayers renderCanvases)
        {
            _canvases.Clear();

            // Keeps each defined member except None whose bits are all set in the argument, in
            // ascending value order, with Distinct dropping aliases that share a value; for
            // example, BeautyPass | Alpha yields both members.
            _canvases = Enum.GetValues(typeof(RenderLayers)).Cast<RenderLayers>().Distinct().Where(rc => rc != RenderLayers.None && renderCanvases.HasFlag(rc)).ToList();

            // When no member matches, a single None canvas keeps the list non-empty, and
            // RebuildLayers builds a BeautyCanvas for it.
            if(_canvases.IsEmpty())
            {
                _canvases.Add(RenderLayers.None);
            }

            MarkNeedToRebuild();
        }

        public void SetSize(int width, int height)
        {
            // Non-positive or unchanged sizes return early, so they trigger no rebuild.
            if (width <= 0 || height <= 0 || (width == Width && height == Height))
                return;

            Width = width;
            Height = height;
            MarkNeedToRebuild();
        }

        public void RebuildLayers(Int2 tileSize)
        {
            FreeLayers();

            // Stereo doubles the layers
            for (int i = Stereo?2:1, j = 0; j < i; ++j)
            {
                var layer = new Layer(_context);
                Layers.Add(layer);

                // The canvases are used to control the formats and step the post processing
                for (int k = 0; k < CanvasCount; k++)
                {
                    // Every canvas gets the target's full size and HDR flag, and index k within a
                    // layer matches _canvases[k].
                    var info = new CanvasInfo(Width, Height, IsHdr);
                    // Only Alpha has its own canvas type; every other kind, including None, uses
                    // the beauty chain.
                    switch (_canvases[k])
                    {
                        case RenderLayers.Alpha:
                            layer.Canvases.Add(new AlphaCanvas(_context.RprPp, info));
                            break;
                        default:
                            layer.Canvases.Add(new BeautyCanvas(_context.RprPp, info));
                            break;
                    }
                }
            }

            // AOVs are rebuilt for the new layers straight away, with the same tile size.
            RebuildAovs(tileSize);
        }
        
        public void RebuildAovs(Int2 tileSize)
        {
            TileSize = tileSize;

            foreach (var l in Layers)
            {
                l.RebuildAovs(tileSize, _useResolveBuffers);
            }
        }

        public void ClearBuffers()
        {
            // Clears the frame-buffer half of every AOV pair across all layers; the
            // post-processing images are not cleared here.
            foreach (var aovBuffer in Layers.SelectMany(l => l.AOVs.Values.Select(aov => aov.Item1)))
            {
                aovBuffer.Clear();
            }
        }

        public void UpdatePostProcessing(PostProcessing data)
        {
            foreach (var l in Layers)
            {
                foreach (var c in l.Canvases)
                {
                    c.SetPostProcessing(data);
                }
            }
        }

        /// <summary>
        /// Also called from RebuildLayers and Dispose, so both of those paths mark a rebuild and
        /// cancel renderers as well.
        /// </summary>
        public void FreeLayers()
        {
            foreach (var lyr in Layers)
            {
                lyr.Dispose();
            }

            Layers.Clear();

            MarkNeedToRebuild();
        }

        /// <summary>
        /// Canvases run in list order, each one waiting on the semaphore of the canvas before it,
        /// and the last semaphore is returned.
        /// </summary>
        public RprPpVkSemaphore RunPostProcessing(int layerIndex, int iteration, RprPpVkSemaphore aovsReady = null)
        {
            var sem = aovsReady;

            foreach (var c in Layers[layerIndex].Canvases)
            {
                sem = c.Run(sem, iteration);
            }

            return sem;
        }

        /// <summary>
        /// Every canvas has the same number of layers, so the index is not used.
        /// </summary>
        public int GetLayerCount(int canvasIndex) => LayerCount;

        /// <summary>
        /// These format queries read layer 0, so they need at least one built layer.
        /// </summary>
        public int GetBytesPerComponent(int canvasIndex) => Layers[0].Canvases[canvasIndex].Info.BytesPerComponent;

        public int GetComponentsPerPixel(int canvasIndex) => Layers[0].Canvases[canvasIndex].Info.ComponentsPerPixel;

        public PixelFormats GetPixelFormat(int canvasIndex) => Layers[0].Canvases[canvasIndex].Info.PixelFormat;

        public RenderLayers Canvas(int canvasIndex) => _canvases[canvasIndex];

        public IntPtr GetData(int canvasIndex, int layerIndex)
        {
            // Copies all canvases of all layers on every call, then returns the mapped pointer for
            // the requested one.
            _targetBuffer.Value.StoreFromRenderTarget(this);

            return _targetBuffer.Value.GetData(canvasIndex, layerIndex);
        }

        public void UpdateToon(bool enabled, RenderLayers baseCanvas, Color3F edgeColor, float detailLevel)
        {
            ToonEnabled = enabled;
            ToonEdgeColor = edgeColor;
            ToonBaseCanvas = baseCanvas;
            ToonDetailLevel = detailLevel;
        }

        public Texture2D GetGpuData(int canvasIndex, int layerIndex) => null;

        public ulong GetMutexAcquire(int canvasIndex, int layerIndex)
        {
            throw new NotSupportedException();
        }

        public object GetMutexLockObject()
        {
            throw new NotSupportedException();
        }

        public void SetMutexAcquire(ulong acquire, int canvasIndex, int layerIndex)
        {
            throw new NotSupportedException();
        }
    }
}
