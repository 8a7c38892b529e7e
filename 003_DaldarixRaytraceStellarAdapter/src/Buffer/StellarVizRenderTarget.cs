/*
 * Keeps a set of render graphs for one output target and rebuilds them when size, canvases or
 * context settings change. The graphs are held in six downscale levels, and each level has one
 * graph per layer. The constructor copies settings from the context, builds the graphs and then
 * subscribes to context and user-settings change events. Each event handler either rebuilds
 * everything, recreates only the buffers, or pushes new values into the existing graphs. Readers
 * pick a level through Descaling. GetData copies a canvas into a side buffer and returns a pointer
 * to it.
 */
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Raytrace.Stellar.Adapter.Api;
using Daldarix.Raytrace.Stellar.Adapter.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.Raytrace.Stellar.Adapter.Buffer
{
    public class StellarVizRenderTarget : IRenderTarget
    {
        /// <summary>
        /// Key is the integer divisor of the level (1 to 6). Each value holds one graph per layer,
        /// built at width / key by height / key. The entry for key 1, layer 0 is used as the
        /// full-size reference when checking for a resize.
        /// </summary>
        Dictionary<int, List<StellarVizRenderGraph>> _renderGraphs;

        StellarVizContext _context;
        IUserSettings _userSettings;
        StellarVizRenderTargetBuffer _buffer;

        bool _disposedValue;
        bool _affectGeometryOnlyEnabled;

        private static readonly ILog Log = LogManager.GetLogger("Stellar");

        const float MAGIC_FACTOR_BLOOM_INTENSITY = 0.61f;
        const float MAGIC_FACTOR_BLOOM_RADIUS = 0.13f;
        const float MAGIC_FACTOR_BLOOM_THRESHOLD = 1.22f;


        public RenderTargetType Type { get; }

        public int Width { get; set; }
        public int Height { get; set; }

        public bool IsHdr => Type == RenderTargetType.Hdr;

        public enum GraphRebuildType
        {
            FullRebuild,
            RebuildBuffersOnly
        }

        /// <summary>
        /// Minimum width and height each upscaling mode needs. SetStellarUpscalingForResolution
        /// steps down to a lower mode while the size falls below these values. A mode with no entry
        /// here is accepted whatever the size.
        /// </summary>
        readonly Dictionary<StellarUpscaling, (int width, int height)> _upscalingResolutionThresholds = new Dictionary<StellarUpscaling, (int width, int height)>
        {
            { StellarUpscaling.UltraHigh, (576, 578) },
            { StellarUpscaling.High, (384, 385) },
            { StellarUpscaling.Normal, (326, 328) },
            { StellarUpscaling.Low, (288, 289) }
        };

        ///  Constructor 
        public StellarVizRenderTarget(RenderTargetType type, StellarVizContext context, IUserSettings userSettings)
        {
            Type = type;
            _context = context;
            _userSettings = userSettings;

            RenderRegionOffsets = _context.RenderRegionOffsets;
            DenoiserEnabled = _context.DenoiserEnabled;
            DenoiserStartPass = _context.DenoiserStartPass;
            BackplateTextureName = _context.Scene.CurrentCamera(0)?.Attributes.GetString("env_backplate");
            BackplateFillBackground = _context.Scene.CurrentCamera(0)?.Attributes.GetBool("env_fillBackground") ?? false;
            // PostProcessing here is still the default instance, because the context's clone is
            // assigned a few lines below, so the context's settings are read directly when present.
            AffectGeometryOnlyEnabled = (_context.CameraPostProcessingData ?? PostProcessing).Enabled
                && !string.IsNullOrEmpty(BackplateTextureName)
                && !_context.Scene.CurrentCamera(0).VizCamera.BackplateLensEffectsEnabled;
            // Only the context's settings are cloned and bloom-scaled. Without them, the default
            // instance from the field initializer is kept unscaled. For example, a BloomIntensity
            // of 2.0 becomes 1.22.
            if (_context.CameraPostProcessingData != null)
            {
                _postprocessingData = (CameraPostprocessingData)_context.CameraPostProcessingData.Clone();
                _postprocessingData.BloomIntensity *= MAGIC_FACTOR_BLOOM_INTENSITY;
                _postprocessingData.BloomRadius *= MAGIC_FACTOR_BLOOM_RADIUS;
                _postprocessingData.BloomThreshold *= MAGIC_FACTOR_BLOOM_THRESHOLD;
            }

            _buffer = new StellarVizRenderTargetBuffer();

            _renderGraphs = new Dictionary<int, List<StellarVizRenderGraph>>();

            Stereo = _context.StereoEnabled;
            // Width and Height are still 0 here, so this build does nothing unless render region
            // offsets make the padded size non-zero. SetSize later triggers the real build.
            UpdateRenderGraph(GraphRebuildType.FullRebuild);

            Canvases = new List<RenderLayers>();
            SetSingleCanvas(RenderLayers.Color);

            // A gamma of zero or less is not pushed into the graphs at construction.
            if (_context.GammaCorrection > 0.0f)
            {
                UpdateGamma(_context.GammaCorrection);
            }

            // Both subscriptions are removed again in Dispose(bool). A target that is never
            // disposed stays referenced by the context and the settings.
            _context.PropertyChanged += ContextPropertyChanged;
            _userSettings.PropertyChanged += UserSettingsPropertyChanged;

        }

        /// <summary>
        /// Recomputes the upscaling mode for the current size whenever the user changes it. This
        /// does not depend on the render technique and does not rebuild any graph.
        /// </summary>
        private void UserSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IUserSettings.UpscalingMode))
            {
                SetStellarUpscalingForResolution(new Int2(Width, Height));
            }
        }

        /// <summary>
        /// The _disposedValue flag makes any later call do nothing. Graphs, the buffer and both
        /// event handlers are released only when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    DisposeTarget();

                    _buffer?.Dispose();


                    _context.PropertyChanged -= ContextPropertyChanged;
                    _userSettings.PropertyChanged -= UserSettingsPropertyChanged;
                }
                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes every graph at every level and empties the dictionary. Null entries are
        /// skipped. After this, indexing a level throws until the next full rebuild.
        /// </summary>
        public void DisposeTarget()
        {
            if (_renderGraphs == null)
            {
                return;
            }

            _renderGraphs.ForEach(renderGraph =>
            {
                renderGraph.Value.ForEach(r => r?.Dispose());
            });

            _renderGraphs.Clear();
        }

        ///  Sets size 
        public void SetSize(int width, int height)
        {

            // A zero dimension is ignored, so the last non-zero size and its graphs are kept.
            if (width == 0 || height == 0)
            {
                return;
            }

            if (Width == width && Height == height)
            {
                return;
            }

            Width = width;
            Height = height;

            // Upscaling is recomputed only in FastMode, and before the rebuild, so the context
            // already holds the new mode when the graphs are rebuilt.
            if (_context.RenderTechnique == StellarRenderTechnique.FastMode)
            {
                SetStellarUpscalingForResolution(new Int2(width, height));
            }

            // Existing graphs only get new buffers. The first sizing builds the graphs from
            // scratch.
            UpdateRenderGraph(_renderGraphs.Any() ? GraphRebuildType.RebuildBuffersOnly : GraphRebuildType.FullRebuild);

        }

        ///  Updates render graph 
        private void UpdateRenderGraph(GraphRebuildType rebuildType)
        {
            int width = Width;
            int height = Height;

            // Any non-zero offset enlarges the graph size by both offsets plus one. For example,
            // Width 800 with Left 10 and Right 20 gives 831. Negative offsets can shrink it, and
            // the result is clamped at 0.
            if (RenderRegionOffsets != (0, 0, 0, 0))
            {
                width += RenderRegionOffsets.Right + RenderRegionOffsets.Left + 1;
                height += RenderRegionOffsets.Top + RenderRegionOffsets.Bottom + 1;
                width = Math.Max(0, width);
                height = Math.Max(0, height);
            }

            if ((width == 0) || (height == 0))
            {
                return;
            }

            // If the padded size differs from the level-1 graph and any graph reports that it
            // cannot just swap buffers on resize, the request is raised to a full rebuild.
            if (_renderGraphs.Count > 0
                && (_renderGraphs[1][0].Width != width || _renderGraphs[1][0].Height != height))
            {
                if (_renderGraphs.Any(graph => graph.Value.Any(g => g.NeedsRebuildOnResize())))
                {
                    rebuildType = GraphRebuildType.FullRebuild;
                }
            }

            switch (rebuildType)
            {
                case GraphRebuildType.FullRebuild:
                    
                    DisposeTarget();

                    // Level i uses integer division. For example, 1920x1080 at level 3 gives
                    // 640x360 graphs, and at level 6 gives 320x180.
                    for (var i = 1; i <= 6; i++)
                    {
                        List<StellarVizRenderGraph> renderGraphList = new List<StellarVizRenderGraph>();
                        _renderGraphs.Add(i, renderGraphList);
                        for (var j = 0; j < GetLayerCount(); j++)
                        {
                            renderGraphList.Add(new StellarVizRenderGraph(_context, this,  width / i, height / i, Canvases));

                        }
                    }

                    break;

                case GraphRebuildType.RebuildBuffersOnly:

                    // Each graph first frees its buffers and bindings and then recreates them at
                    // its level's divisor. The graph objects themselves stay in place.
                    _renderGraphs.ForEach(renderGraph =>
                    {
                        renderGraph.Value.ForEach(r => r.DisposeBuffersAndBindings());
                        renderGraph.Value.ForEach(r => r.CreateBuffersAndBind(width / renderGraph.Key, height / renderGraph.Key));
                    });
                    break;      
            }
        }

        ///  Gets components per pixel 
        public int GetComponentsPerPixel(int canvasIndex)
        {
            return GetPixelFormat(canvasIndex).GetChannelCount();
        }

        ///  Gets bytes per component 
        public int GetBytesPerComponent(int canvasIndex)
        {
            return GetPixelFormat(canvasIndex).GetByteCountPerChannel();
        }

        ///  Gets pixel format 
        public PixelFormats GetPixelFormat(int canvasIndex)
        {
            return Canvas(canvasIndex).ToPixelFormat(IsHdr);
        }

        ///  Gets data 
        public IntPtr GetData(int canvasIndex, int layerIndex)
        {            
            Log.Debug("StellarVizRenderTarget.GetData");
            // Records the requested canvas as active before copying, so a later
            // UpdatePostProcessing checks this canvas.
            ActiveCanvasIndex = canvasIndex;

            _buffer.StoreFromRenderTarget(this, canvasIndex, layerIndex);

            return _buffer.GetData(canvasIndex, layerIndex);
        }

        public bool AffectGeometryOnlyEnabled
        {
            get => _affectGeometryOnlyEnabled;

            set
            {
                _affectGeometryOnlyEnabled = value;
                // Every assignment is passed on to the context, even when the value is unchanged.
                _context.UpdateApplyFiltersToGeoOnly(_affectGeometryOnlyEnabled);
            }
        }

        public string BackplateTextureName { get; private set; }

        public bool BackplateFillBackground { get; private set; }

        public bool DenoiserEnabled { get; set; }

        public int DenoiserStartPass { get; set; }

        public void UpdateDenoiserEnabled()
        {
            UpdateRenderGraph(GraphRebuildType.FullRebuild);
        }

        /// <summary>
        /// Integer division. For example, a Width of 1000 with Descaling 3 gives 333.
        /// </summary>
        public int DescaledWidth => Width / Descaling;
        public int DescaledHeight => Height / Descaling;

        /// <summary>
        /// Chooses which level of _renderGraphs the accessors below read. Only the values 1 to 6
        /// match a key after a full rebuild; any other value makes the dictionary indexer throw.
        /// </summary>
        public int Descaling
        {
            get => _descaling;
            set => _descaling = value;
        }
        int _descaling = 1;

        public StellarRenderGraph StellarRenderGraph(int layerIndex)
        {
               return _renderGraphs[Descaling][layerIndex].Handle;
        }

        public StellarBufferBindings StellarBufferBindings(int layerIndex)
        {
            return _renderGraphs[Descaling][layerIndex].StellarBufferBindings;
        }

        public StellarSharedBuffer StellarSharedBuffer(RenderLayers renderLayer, int layerIndex)
        {
            // Returns null when layerIndex is past the last graph at this level, instead of
            // throwing.
            if (_renderGraphs[Descaling].Count - 1 < layerIndex)
            {
                return null;
            }

            return _renderGraphs[Descaling][layerIndex].StellarSharedBuffer(renderLayer);
        }

        /// <summary>
        /// Works like StellarSharedBuffer but takes the level directly, ignoring Descaling.
        /// </summary>
        public StellarSharedBuffer StellarSharedBufferAtDownscale(int downscaleLevel, RenderLayers renderLayer, int layerIndex)
        {
            if (_renderGraphs[downscaleLevel].Count - 1 < layerIndex)
            {
                return null;
            }

            return _renderGraphs[downscaleLevel][layerIndex].StellarSharedBuffer(renderLayer);
        }

        public CameraPostprocessingData PostProcessing
        {
            get => _postprocessingData;
            set
            {
                // A null value becomes a default instance. A non-null value is cloned, so the
                // bloom scaling in UpdatePostProcessing never touches the caller's object.
                UpdatePostProcessing((CameraPostprocessingData)(value?.Clone() ?? new CameraPostprocessingData()));
            }
        }

        /// <summary>
        /// These factors are applied in UpdatePostProcessing. The vignette ones are read back
        /// through each graph's RenderTarget.
        /// </summary>
        public float MagicExposureConstant { get; } = 1.0f;
        public float MagicVignetteFocalLength { get; } = 0.09115f;
        public float MagicVignetteScale { get; } = 1.25f;
        public float MagicVignetteSensorHeight { get; } = 0.024f;
        public float MagicSaturationMultiplier { get; } = 1.3f;

        CameraPostprocessingData _postprocessingData = new CameraPostprocessingData();

        internal void UpdateGamma(float gamma)
        {
            _renderGraphs.ForEach(renderGraph =>
            {
                renderGraph.Value.ForEach(r => r.SetGamma(gamma));
            });
        }

        public void UpdatePostProcessing(CameraPostprocessingData postProcessing)
        {
            // Backplate state is read fresh from camera 0. The result for affect-geometry-only
            // uses the same rule as the constructor.
            var backplateTextureName = _context.Scene.CurrentCamera(0)?.Attributes.GetString("env_backplate");

            var backplateFillsBackground = _context.Scene.CurrentCamera(0)?.Attributes.GetBool("env_fillBackground") ?? false;

            var affectGeometryOnlyEnabled = postProcessing.Enabled
                && !string.IsNullOrEmpty(backplateTextureName)
                && !_context.Scene.CurrentCamera(0).VizCamera.BackplateLensEffectsEnabled;

            // This compares against the stored values before they are overwritten below, so the
            // statement order matters. A change in enabled state, the bloom switch, or the
            // affect-geometry-only result forces a full rebuild. So does a backplate name or fill
            // change while that mode is on.
            var affectGeometryOnlyChanged = (PostProcessing.Enabled != postProcessing.Enabled
                || PostProcessing.EnableBloomFilter != postProcessing.EnableBloomFilter
                || AffectGeometryOnlyEnabled != affectGeometryOnlyEnabled
                || (affectGeometryOnlyEnabled && backplateFillsBackground != BackplateFillBackground)
                || (affectGeometryOnlyEnabled && BackplateTextureName != backplateTextureName));


            _postprocessingData = postProcessing;

            AffectGeometryOnlyEnabled = affectGeometryOnlyEnabled;
            BackplateTextureName = backplateTextureName;
            BackplateFillBackground = backplateFillsBackground;

            // The stored object is scaled in place. Through the PostProcessing setter this is a
            // fresh clone, so each assignment scales the values once.
            _postprocessingData.BloomIntensity *= MAGIC_FACTOR_BLOOM_INTENSITY;
            _postprocessingData.BloomRadius *= MAGIC_FACTOR_BLOOM_RADIUS;
            _postprocessingData.BloomThreshold *= MAGIC_FACTOR_BLOOM_THRESHOLD;

            // A structural change rebuilds the graphs. Otherwise new values are pushed into the
            // existing graphs, but only when the active canvas is Color.
            if (affectGeometryOnlyChanged)
            {
                UpdateRenderGraph(GraphRebuildType.FullRebuild);
            }
            else if (Canvases[ActiveCanvasIndex] == RenderLayers.Color)
            {
                if (PostProcessing.Enabled)
                {
                    // For example, Cm2Factor 2 and Brightness 0.5 give an exposure of 1.0, because
                    // MagicExposureConstant is 1.
                    var newBrightness = PostProcessing.Cm2Factor * PostProcessing.Brightness * MagicExposureConstant;
                    PostProcessing.WhitePoint.GetHSV(out float h, out float s, out float v);
                    // The white point's saturation is divided by 1.3, while the overall saturation
                    // below is multiplied by 1.3.
                    var whitePointDeSaturated = Color3F.FromHSV(h, s / MagicSaturationMultiplier, v);

                    _renderGraphs.ForEach(renderGraph =>
                    {
                        renderGraph.Value.ForEach(r =>
                        {
                            // Graphs whose render target has no active canvas are left unchanged.
                            if (r.RenderTarget.ActiveCanvas != RenderLayers.None)
                            {
                                r.SetExposureBrightness(newBrightness);
                                r.SetPhotographicTonemappingWhitePoint(whitePointDeSaturated.R, whitePointDeSaturated.G, whitePointDeSaturated.B);
                                r.SetPhotographicTonemappingSaturation(PostProcessing.Saturation * MagicSaturationMultiplier);
                                r.SetPhotographicTonemappingBurnHighlights(PostProcessing.BurnHighlights);
                                r.SetPhotographicTonemappingCrushBlacks(PostProcessing.CrushBlacks);
                                r.SetVignettingPower(PostProcessing.Vignette * r.RenderTarget.MagicVignetteScale);

                                var camera = _context.Scene.CurrentCamera(0);
                                // Without camera 0, the focal length keeps its previous value, but
                                // the other vignette settings are still applied.
                                if (camera != null)
                                {
                                    r.SetVignettingFocalLength((float)camera.VizCamera.FocalLength);
                                }
                                r.SetVignettingSensorHeight(r.RenderTarget.MagicVignetteSensorHeight);
                            }
                        });
                    });
                }

                // The bloom values here are the already scaled ones from the steps above.
                if (PostProcessing.EnableBloomFilter)
                {
                    _renderGraphs.ForEach(renderGraph => { renderGraph.Value.ForEach(r => r.SetBloomIntensity(PostProcessing.BloomIntensity)); });
                    _renderGraphs.ForEach(renderGraph => { renderGraph.Value.ForEach(r => r.SetBloomRadius(PostProcessing.BloomRadius)); });
                    _renderGraphs.ForEach(renderGraph => { renderGraph.Value.ForEach(r => r.SetBloomThreshold(PostProcessing.BloomThreshold)); });
                }
            }
            
        }

        public List<RenderLayers> Canvases { get; set; }

        RenderLayers _activeCanvas;
        public RenderLayers ActiveCanvas
        {
            get => _activeCanvas;
            set
            {
                _activeCanvas = value;
                // Any assignment collapses Canvases to this single layer and forces a full
                // rebuild.
                SetSingleCanvas(_activeCanvas);
            }
        }

        public int ActiveCanvasIndex { get; set; } = 0;

        public RenderLayers Canvas(int canvasIndex)
        {
            // An empty list falls back to Color. With a non-empty list, an index out of range
            // throws.
            return Canvases.Count > 0 ? Canvases[canvasIndex] : RenderLayers.Color;
        }

        public int CanvasCount => Math.Max(1, Canvases.Count);

        /// <summary>
        /// Every canvas reports the context's layer count, which also sets how many graphs each
        /// level holds.
        /// </summary>
        public int GetLayerCount(int canvasIndex = 0)
        {
            return _context.LayerCount;
        }

        public void SetSingleCanvas(RenderLayers renderLayer)
        {
            Canvases.Clear();
            Canvases.Add(renderLayer);
            // Resetting the index keeps it inside the new one-element list.
            ActiveCanvasIndex = 0;

            UpdateRenderGraph(GraphRebuildType.FullRebuild);
        }

        public void SetMultiCanvases(RenderLayers renderLayers)
        {
            Canvases.Clear();

            // The flag value is split into single layers, and layers the graph cannot render are
            // dropped. The list is replaced with a new instance.
            Canvases = renderLayers.GetFlags().Except(StellarVizRenderGraph.UnsupportedCanvases).ToList();

            UpdateRenderGraph(GraphRebuildType.FullRebuild);
        }

        /// <summary>
        /// Reads and writes go straight to the context. Toon changes reach the graphs through
        /// ContextPropertyChanged.
        /// </summary>
        public bool Stereo
        {
            get => _context.StereoEnabled;
            set
            {
                _context.StereoEnabled = value;
            }
        }

        public bool ToonEnabled
        {
            get => _context.ToonEnabled;
            set
            {
                _context.ToonEnabled = value;
            }
        }

        public RenderLayers ToonBaseCanvas
        {
            get => _context.ToonBaseCanvas;
            set => _context.ToonBaseCanvas = value;
        }

        public Color3F ToonEdgeColor
        {
            get => _context.ToonEdgeColor;
            set => _context.ToonEdgeColor = value;
        }

        public float ToonDetailLevel
        {
            get => _context.ToonDetailLevel;
            set => _context.ToonDetailLevel = value;
        }

        public void UpdateToon()
        {
            UpdateToon(ToonEnabled, ToonBaseCanvas, ToonEdgeColor, ToonDetailLevel);
        }

        /// <summary>
        /// The arguments are not read here. The rebuilt graphs take their values from the context.
        /// </summary>
        public void UpdateToon(bool enabled, RenderLayers baseCanvas, Color3F edgeColor, float detailLevel)
        {
            UpdateRenderGraph(GraphRebuildType.FullRebuild);
        }

        public void UpdateToonEdgeColorOnly()
        {
            // The edge colour is sent with a fourth component of 0 to every graph at every level.
            _renderGraphs.ForEach(renderGraph => { renderGraph.Value.ForEach(r => r.SetOutlineEdgeColor(ToonEdgeColor.R, ToonEdgeColor.G, ToonEdgeColor.B, 0f)); });
        }

        public void UpdateToonDetailLevelOnly()
        {
            // Math.Round uses banker's rounding, so a detail level of 2.5 gives 2 steps and 3.5
            // gives 4.
            _renderGraphs.ForEach(renderGraph => { renderGraph.Value.ForEach(r => r.SetToonSteps((int)Math.Round(ToonDetailLevel))); });
        }

        public (int Top, int Left, int Right, int Bottom) RenderRegionOffsets { get; private set; }

        /// <summary>
        /// Setting changes that alter the graph structure trigger a full rebuild. Detail level,
        /// edge colour and gamma are pushed into the existing graphs instead. Post-processing is
        /// sent through the cloning setter.
        /// </summary>
        void ContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(_context.RenderRegionOffsets)))
            {
                RenderRegionOffsets = _context.RenderRegionOffsets;
                UpdateRenderGraph(GraphRebuildType.FullRebuild);
            }
            else if (e.PropertyName.Equals(nameof(_context.ToonDetailLevel)))
            {
                UpdateToonDetailLevelOnly();
            }
            else if (e.PropertyName.Equals(nameof(_context.ToonEdgeColor)))
            {
                UpdateToonEdgeColorOnly();
            }
            else if (e.PropertyName.Equals(nameof(_context.ToonBaseCanvas)))
            {
                UpdateRenderGraph(GraphRebuildType.FullRebuild);
            }
            else if (e.PropertyName.Equals(nameof(_context.ToonEnabled)))
            {
                UpdateRenderGraph(GraphRebuildType.FullRebuild);
            }
            else if (e.PropertyName.Equals(nameof(_context.DenoiserEnabled)))
            {
                DenoiserEnabled = _context.DenoiserEnabled;
                UpdateRenderGraph(GraphRebuildType.FullRebuild);
            }
            else if (e.PropertyName.Equals(nameof(_context.DenoiserStartPass)))
            {
                DenoiserStartPass = _context.DenoiserStartPass;

                // The start pass is always copied, but it causes a rebuild only while the denoiser
                // is on.
                if (DenoiserEnabled)
                {
                    UpdateRenderGraph(GraphRebuildType.FullRebuild);
                }
            }
            else if (e.PropertyName.Equals(nameof(_context.CameraPostProcessingData)))
            {
                PostProcessing = _context.CameraPostProcessingData;
            }
            else if (e.PropertyName.Equals(nameof(_context.GammaCorrection)))
            {
                UpdateGamma(_context.GammaCorrection);
            }
            else if (e.PropertyName.Equals(nameof(_context.LayerCount)))
            {
                UpdateRenderGraph(GraphRebuildType.FullRebuild);
            }
            else if (e.PropertyName.Equals(nameof(_context.RenderTechnique)))
            {
                // The upscaling mode is set before the rebuild, as in SetSize.
                if (_context.RenderTechnique == StellarRenderTechnique.FastMode)
                {
                    SetStellarUpscalingForResolution(new Int2(Width, Height));
                }

                UpdateRenderGraph(GraphRebuildType.FullRebuild);
            }
            else if (e.PropertyName.Equals(nameof(_context.BatchedScheduling)))
            {
                UpdateRenderGraph(GraphRebuildType.FullRebuild);
            }
        }

        /// <summary>
        /// Starts from the user's mode and moves to the next lower enum value until the size meets
        /// that mode's threshold, the mode has no entry, or None is reached. For example, UltraHigh
        /// at 600x600 stays UltraHigh, because 600 ≥ 576 and 600 ≥ 578.
        /// </summary>
        private void SetStellarUpscalingForResolution(Int2 size)
        {
            var retVal = (StellarUpscaling)_userSettings.UpscalingMode;
            while (retVal != StellarUpscaling.None)
            {
                if (!_upscalingResolutionThresholds.TryGetValue(retVal, out var resolutionThreshold)
                    || (size.X >= resolutionThreshold.width
                    && size.Y >= resolutionThreshold.height))
                {
                    break;
                }
                retVal--;
            }
            _context.FastModeUpscaling = retVal;

        }
    }
}
