/*
 * Builds and owns a native Stellar render graph that turns rendered image data into one output
 * buffer per requested render layer, and offers setters that retune post-processing steps after
 * the graph is built. Each supported layer gets a nested canvas that names its steps, wires them
 * from sources to a buffer sink, and then adds them to the graph by walking back from the sink so
 * that inputs are added before the steps that read them. All canvases share the outer graph's
 * handle, buffer bindings, size and SourceSteps table, so the handle and bindings must exist
 * before any canvas is constructed. A resize recreates only the output buffers and bindings, and
 * NeedsRebuildOnResize reports when a canvas built the old size into its steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Asset;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LocalizationResources;
using Daldarix.Raytrace.Stellar.Adapter.Api;
using Daldarix.Raytrace.Stellar.Adapter.Data;
using Daldarix.Raytrace.Stellar.Adapter.Extensions;

namespace Daldarix.Raytrace.Stellar.Adapter.Buffer;

public class StellarVizRenderGraph : StellarVizItem<StellarRenderGraph>
{
    /// <summary>
    /// Layers listed here as unsupported: CreateCanvas returns null for NONE and throws for the
    /// other two, because its switch has no case for them.
    /// </summary>
    public static List<RenderLayers> UnsupportedCanvases { get; } = new()
    {
        RenderLayers.NONE,
        RenderLayers.CRYPTOMATTE,
        RenderLayers.EMISSION,
    };

    /// <summary>
    /// Current output size in pixels. Canvases read these when they allocate their output buffers,
    /// and CreateBuffersAndBind overwrites them.
    /// </summary>
    internal int Width;

    internal int Height;
    /// <summary>
    /// Requested layers in order. A layer's position in this list is the index of its canvas in
    /// _renderGraphCanvases, which is how StellarSharedBuffer and GetCanvasIndex find it.
    /// </summary>
    private List<RenderLayers> _canvases;

    /// <summary>
    /// Holds one canvas per entry of _canvases, aligned by index. The entry is null for
    /// RenderLayers.NONE, so readers use null-conditional access.
    /// </summary>
    private List<IRenderGraphCanvas> _renderGraphCanvases;

    private StellarVizContext _context;

    /// <summary>
    /// Replaced by Update and by CreateBuffersAndBind. Canvases register their input and output
    /// buffers here when they bind.
    /// </summary>
    public StellarBufferBindings StellarBufferBindings { get; private set; }

    public StellarVizRenderTarget RenderTarget { get; }

    public StellarRenderTechnique RenderTechnique => _context.RenderTechnique;

    /// <summary>
    /// Source steps shared by all canvases of this graph, keyed by step name. AddStep fills it for
    /// every name ending in "source", so a later canvas can reuse an equal source instead of adding
    /// a second one.
    /// </summary>
    public readonly Dictionary<string, List<StellarVizStep>> SourceSteps = new();

    /// <summary>
    /// Uses the beauty layer alone when no list is given. _context must be assigned before Update,
    /// because building each canvas reads the context's config, scene and render technique.
    /// </summary>
    public StellarVizRenderGraph(StellarVizContext context, StellarVizRenderTarget target, int width, int height, List<RenderLayers> canvases = null) : base($"{context.Id}_RenderGraph")
    {
        RenderTarget = target;
        Width = width;
        Height = height;
        _canvases = canvases ?? [RenderLayers.LAYER_BEAUTY];
        _context = context;
        Update();
    }

    /// <summary>
    /// Releases the buffers and bindings first, then disposable canvases (the image-source ones,
    /// which hold a backplate buffer), then the native graph handle. The flag is set even when
    /// disposing is false, so a second call returns at once.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if(Disposed)
        {
            return;
        }

        if(disposing)
        {
            DisposeBuffersAndBindings();
            _renderGraphCanvases?.OfType<IDisposable>().ToList().ForEach(canvas => canvas.Dispose());
            Handle.Dispose();
        }

        Disposed = true;
    }

    /// <summary>
    /// True when any canvas reports it. Only image-source canvases that inserted a backplate resize
    /// step can return true, because that step's padding was computed from the size at build time.
    /// </summary>
    public bool NeedsRebuildOnResize()
    {
        return _renderGraphCanvases.Exists(canvas => canvas?.NeedsRebuildOnResize() ?? false);
    }

    /// <summary>
    /// Releases the current bindings and every canvas's output buffer but keeps the graph and its
    /// steps, so CreateBuffersAndBind can reallocate them at a new size.
    /// </summary>
    public void DisposeBuffersAndBindings()
    {
        StellarBufferBindings.Dispose();
        foreach(var renderLayer in _canvases)
        {
            StellarSharedBuffer(renderLayer)?.Dispose();
        }
    }

    /// <summary>
    /// Finds the canvas by the layer's position in _canvases. A layer that is not in the list gives
    /// IndexOf −1, for which ElementAtOrDefault returns null. A repeated layer always resolves to
    /// its first position.
    /// </summary>
    public StellarSharedBuffer StellarSharedBuffer(RenderLayers renderLayer)
    {
        return _renderGraphCanvases?.ElementAtOrDefault(_canvases.IndexOf(renderLayer))?.OutputBuffer;
    }

    /// <summary>
    /// Stores the new size before building the bindings and buffers, because each canvas reads
    /// Width and Height from this graph when it allocates. Steps are not rebuilt, so input buffers
    /// such as the backplate image are rebound unchanged.
    /// </summary>
    public void CreateBuffersAndBind(int width, int height)
    {
        Width = width;
        Height = height;
        StellarBufferBindings = new StellarBufferBindings(Width, Height);
        foreach(var renderLayer in _canvases)
        {
            _renderGraphCanvases?.ElementAtOrDefault(_canvases.IndexOf(renderLayer))?.CreateBufferAndBind(_context.ConfigData);
        }
    }

    /// <summary>
    /// Returns −1 when the layer was not requested.
    /// </summary>
    public int GetCanvasIndex(RenderLayers layer)
    {
        return _canvases.IndexOf(layer);
    }

    /// <summary>
    /// Order matters here. Each canvas built by CreateCanvas adds its steps to Handle and binds its
    /// buffers to StellarBufferBindings inside its constructor, so both must be replaced before the
    /// Select runs.
    /// </summary>
    private void Update()
    {
        Handle = new StellarRenderGraph();
        StellarBufferBindings = new StellarBufferBindings(Width, Height);
        _renderGraphCanvases?.Clear();
        _renderGraphCanvases = _canvases.Select(CreateCanvas).ToList();
    }

    /// <summary>
    /// Maps a layer to the canvas type that produces it. NONE yields a null entry that later
    /// lookups skip, and any layer without a case throws.
    /// </summary>
    private IRenderGraphCanvas CreateCanvas(RenderLayers renderLayer)
    {
        switch(renderLayer)
        {
            case RenderLayers.NONE:
                return null;
            case RenderLayers.LAYER_BEAUTY:
            case RenderLayers.TRANSPARENCY_LAYER:
            case RenderLayers.REFRACTIONS:
            case RenderLayers.REFLECTIONS:
            case RenderLayers.DIRECT_ILLUMINATION:
            case RenderLayers.INDIRECT_ILLUMINATION:
            case RenderLayers.LAYER_AO:
            case RenderLayers.SHADOWS:
                return new CanvasFromImageSource(this, renderLayer, _context);

            case RenderLayers.LAYER_DEPTH:
                return new CanvasFromFromDistance(this, renderLayer, _context);

            case RenderLayers.MATTE_OBJECTS:
            case RenderLayers.MOTIONVECTOR:
            case RenderLayers.LAYER_NORMALS:
                return new CanvasFromRenderFragmentProperty(this, renderLayer, _context);
            default:
                throw new Exception("Unsupported RenderLayer");
        }
    }

    /// <summary>
    /// Runs the action on every image-source canvas. Other canvas types and null entries are
    /// filtered out by OfType.
    /// </summary>
    private void CanvasFromImageSourceTask(Action<CanvasFromImageSource> task)
    {
        _renderGraphCanvases.OfType<CanvasFromImageSource>().ToList().ForEach(task);
    }

    /// <summary>
    /// Changes the live bloom step in place. Only beauty-layer canvases built with the bloom filter
    /// enabled have this step, and every other canvas is skipped, so the call has no effect when no
    /// such canvas exists.
    /// </summary>
    public void SetBloomIntensity(float intensity)
    {
        CanvasFromImageSourceTask(canvas =>
        {
            if(canvas.ArtisticBloomStep != null)
            {
                canvas.ArtisticBloomStep.Intensity = intensity;
            }
        });
    }

    public void SetBloomRadius(float radius)
    {
        CanvasFromImageSourceTask(canvas =>
        {
            if(canvas.ArtisticBloomStep != null)
            {
                canvas.ArtisticBloomStep.Radius = radius;
            }
        });
    }

    public void SetBloomThreshold(float threshold)
    {
        CanvasFromImageSourceTask(canvas =>
        {
            if(canvas.ArtisticBloomStep != null)
            {
                canvas.ArtisticBloomStep.Threshold = threshold;
            }
        });
    }

    /// <summary>
    /// At build time the exposure step received Cm2Factor × Brightness × MagicExposureConstant.
    /// This setter writes its argument to Brightness unchanged, without those factors.
    /// </summary>
    public void SetExposureBrightness(float brightness)
    {
        CanvasFromImageSourceTask(canvas =>
        {
            if(canvas.ExposureStep != null)
            {
                canvas.ExposureStep.Brightness = brightness;
            }
        });
    }

    public void SetGamma(float gamma)
    {
        CanvasFromImageSourceTask(canvas =>
        {
            if(canvas.GammaCorrectionStep != null)
            {
                canvas.GammaCorrectionStep.Gamma = gamma;
            }
        });
    }

    /// <summary>
    /// Updates the edge-color source that feeds the toon mix. That source exists only when toon
    /// rendering was enabled for the beauty layer.
    /// </summary>
    public void SetOutlineEdgeColor(float r, float g, float b, float w)
    {
        CanvasFromImageSourceTask(canvas =>
        {
            canvas.OutlineEdgeColor?.SetValue(r, g, b, w);
        });
    }

    /// <summary>
    /// Writes the white point directly as RGB. At build time the white point's HSV saturation was
    /// first divided by MagicSaturationMultiplier, and this setter does not do that.
    /// </summary>
    public void SetPhotographicTonemappingWhitePoint(float r, float g, float b)
    {
        CanvasFromImageSourceTask(canvas =>
        {
            if(canvas.PhotographicTonemappingStep != null)
            {
                canvas.PhotographicTonemappingStep.WhiteColor = new Color3F(r, g, b);
            }
        });
    }

    /// <summary>
    /// Passes the value through unchanged, whereas the build-time saturation was multiplied by
    /// MagicSaturationMultiplier.
    /// </summary>
    public void SetPhotographicTonemappingSaturation(float saturation)
    {
        CanvasFromImageSourceTask(canvas =>
        {
            if(canvas.PhotographicTonemappingStep != null)
            {
                canvas.PhotographicTonemappingStep.Saturation = saturation;
            }
        });
    }

    public void SetPhotographicTonemappingBurnHighlights(float burnHighlights)
    {
        CanvasFromImageSourceTask(canvas =>
        {
            if(canvas.PhotographicTonemappingStep != null)
            {
                canvas.PhotographicTonemappingStep.BurnHighlights = burnHighlights;
            }
        });
    }

    public void SetPhotographicTonemappingCrushBlacks(float crushBlacks)
    {
        CanvasFromImageSourceTask(canvas =>
        {
            if(canvas.PhotographicTonemappingStep != null)
            {
                canvas.PhotographicTonemappingStep.CrushBlacks = crushBlacks;
            }
        });
    }

    /// <summary>
    /// The toon step exists only when toon rendering is on and its base canvas is SHADOWS, so this
    /// setter and SetToonSteps affect nothing in any other case.
    /// </summary>
    public void SetToonAmbient(float ambient)
    {
        CanvasFromImageSourceTask(canvas =>
        {
            if(canvas.ToonStep != null)
            {
                canvas.ToonStep.Ambient = ambient;
            }
        });
    }

    public void SetToonSteps(int steps)
    {
        CanvasFromImageSourceTask(canvas =>
        {
            if(canvas.ToonStep != null)
            {
                canvas.ToonStep.Steps = steps;
            }
        });
    }

    /// <summary>
    /// The vignette setters affect only the beauty layer's vignette step. That step exists only
    /// when post-processing was enabled at build time.
    /// </summary>
    public void SetVignettingPower(float power)
    {
        CanvasFromImageSourceTask(canvas =>
        {
            if(canvas.VignettingStep != null)
            {
                canvas.VignettingStep.Power = power;
            }
        });
    }

    public void SetVignettingFocalLength(float focalLength)
    {
        CanvasFromImageSourceTask(canvas =>
        {
            if(canvas.VignettingStep != null)
            {
                canvas.VignettingStep.FocalLength = focalLength;
            }
        });
    }

    public void SetVignettingSensorHeight(float sensorHeight)
    {
        CanvasFromImageSourceTask(canvas =>
        {
            if(canvas.VignettingStep != null)
            {
                canvas.VignettingStep.SensorHeight = sensorHeight;
            }
        });
    }

    /// <summary>
    /// Pairs a shared buffer with the step it feeds or drains, and is kept until the canvas binds.
    /// </summary>
    private class BufferBinding
    {
        public StellarSharedBuffer Buffer { get; set; }

        public StellarVizStep Step { get; set; }
    }

    /// <summary>
    /// The view of a canvas that the outer graph uses, which lets it keep canvases of every type in
    /// one list.
    /// </summary>
    private interface IRenderGraphCanvas
    {
        StellarSharedBuffer OutputBuffer { get; }
        bool NeedsRebuildOnResize();
        void CreateBufferAndBind(StellarVizConfig config);
    }

    /// <summary>
    /// Named-step builder shared by all canvases. A subclass adds steps by name and links them with
    /// the Bind methods, then calls CreateGraph once; that call adds everything reachable from the
    /// sink to the native graph and binds the buffers.
    /// </summary>
    private abstract class ARenderGraphCanvas : IRenderGraphCanvas
    {
        /// <summary>
        /// Buffers fed into buffer-source steps. They are kept so that every later
        /// CreateBufferAndBind rebinds them.
        /// </summary>
        private readonly List<BufferBinding> _inputs = [];

        /// <summary>
        /// Each canvas ends in its own buffer sink step. Its input is whatever BindStepToSink set
        /// last.
        /// </summary>
        private readonly BufferBinding _output = new()
        {
            Step = new StellarVizBufferSinkStep()
        };

        /// <summary>
        /// Maps names to steps. Names must be unique per canvas, because AddStep uses
        /// Dictionary.Add, which throws on a repeated key.
        /// </summary>
        private readonly Dictionary<string, StellarVizStep> _steps = [];

        protected readonly StellarVizRenderGraph RenderGraph;

        protected readonly RenderLayers RenderLayer;

        public abstract bool NeedsRebuildOnResize();

        public StellarSharedBuffer OutputBuffer => _output.Buffer;

        protected ARenderGraphCanvas(StellarVizRenderGraph renderGraph, RenderLayers renderLayer)
        {
            RenderGraph = renderGraph;
            RenderLayer = renderLayer;
        }

        /// <summary>
        /// Returns null for an unknown name instead of throwing, and the Bind methods pass that
        /// null on.
        /// </summary>
        public StellarVizStep GetStep(string stepName)
        {
            _ = _steps.TryGetValue(stepName, out var step);
            return step;
        }

        /// <summary>
        /// Allocates the output buffer at the graph's current size, with channel count and format
        /// taken from the layer and the target's HDR flag; the last argument is the negation of the
        /// CPU flag. The casts require every input step to wrap a StellarBufferSource and the sink
        /// to wrap a StellarBufferSink, so this works only after CreateGraph has given each step
        /// its native Step.
        /// </summary>
        public void CreateBufferAndBind(StellarVizConfig config)
        {
            _output.Buffer = new StellarSharedBuffer(RenderGraph.Width,
                RenderGraph.Height,
                RenderLayer.ToPixelFormat(RenderGraph.RenderTarget.IsHdr).GetChannelCount(),
                RenderLayer.ToStellarBufferFormat(RenderGraph.RenderTarget.IsHdr),
                !config.IsCpuEnabled);
            foreach(var input in _inputs)
            {
                RenderGraph.StellarBufferBindings.Input((StellarBufferSource)input.Step.Step, input.Buffer);
            }

            RenderGraph.StellarBufferBindings.Output((StellarBufferSink)_output.Step.Step, _output.Buffer);
        }

        protected void AddInputBuffer(StellarSharedBuffer buffer, StellarVizStep inputStep)
        {
            _inputs.Add(new BufferBinding
            {
                Buffer = buffer,
                Step = inputStep
            });
        }

        /// <summary>
        /// Resolves the name at call time, so the step must already have been added.
        /// </summary>
        protected void AddInputBuffer(StellarSharedBuffer buffer, string inputStep)
        {
            _inputs.Add(new BufferBinding
            {
                Buffer = buffer,
                Step = GetStep(inputStep)
            });
        }

        /// <summary>
        /// Names ending in "source", in any case, go through the graph-wide SourceSteps table. If
        /// that name already lists a step that IndexOf finds equal, the existing instance is stored
        /// instead of the new one. When that instance already has its native Step, AddStepToGraph
        /// skips it and the unconnected-step check in CreateGraph passes for it.
        /// </summary>
        protected void AddStep(string name, StellarVizStep step)
        {
            if(name.EndsWith("source", StringComparison.InvariantCultureIgnoreCase))
            {
                if(RenderGraph.SourceSteps.TryGetValue(name, out var sourceSteps))
                {
                    var index = sourceSteps.IndexOf(step);
                    if(index > -1)
                    {
                        step = sourceSteps[index];
                    }
                    else
                    {
                        sourceSteps.Add(step);
                    }
                }
                else
                {
                    RenderGraph.SourceSteps[name] = [step];
                }
            }

            // The step is stored under its local name in either case. A repeated name throws
            // ArgumentException.
            _steps.Add(name, step);
        }

        protected void ClearSteps()
        {
            _steps.Clear();
        }

        /// <summary>
        /// Walks back from the sink, then requires every named step to have a native Step, so a
        /// named step that nothing reachable from the sink consumes throws here. Steps wired only
        /// through Inputs, such as those in PrepareMatteObjectsMaskingSteps, are added by the walk
        /// without ever being named.
        /// </summary>
        protected void CreateGraph(StellarVizConfig config)
        {
            AddStepToGraph(_output.Step);
            foreach(var pair in _steps)
            {
                if(pair.Value.Step == null)
                {
                    throw new Exception(
                        $"{pair.Key} was added to the render graph, but was not connected to any other steps");
                }
            }

            CreateBufferAndBind(config);
        }

        protected void BindStepToSink(StellarVizStep step)
        {
            _output.Step.SetInput(step);
        }

        protected void BindStepToSink(string step)
        {
            _output.Step.SetInput(GetStep(step));
        }

        /// <summary>
        /// Sets input slot inputIndex of the step named step to the step named input. An unknown
        /// step name fails with a null reference, and an unknown input name sets the slot to null.
        /// </summary>
        protected void BindStepToStep(string input, string step, int inputIndex = 0)
        {
            GetStep(step).SetInput(GetStep(input), inputIndex);
        }

        /// <summary>
        /// Depth-first walk that adds inputs before the step that reads them. Steps that already
        /// have a native Step are skipped, so shared sources and steps reached by two paths are
        /// added once. It recurses only when the step reports that its inputs are not ready.
        /// </summary>
        private void AddStepToGraph(StellarVizStep step)
        {
            if(step == null || step.Step != null)
            {
                return;
            }

            if(!step.InputsAreReady())
            {
                foreach(var input in step.Inputs)
                {
                    AddStepToGraph(input);
                }
            }

            step.AddToRenderGraph(RenderGraph.Handle);
        }

        /// <summary>
        /// Mixes a default float source (slot 0) with the named step (slot 1). The mix factor is
        /// the ENV_MASK property's alpha, spread to rgb with alpha 1 by the "aaa1" swizzle. Only
        /// the mix is named, as "finalMix", so a canvas can call this once, and the returned name
        /// is the new end of the chain.
        /// </summary>
        protected string PrepareMatteObjectsMaskingSteps(string inputStep)
        {
            StellarVizStep fragSource = new StellarVizFragmentPropertySource(StellarFragmentProperty.ENV_MASK, RenderGraph.RenderTechnique);
            StellarVizStep swizzlingStep = new StellarVizSwizzlingStep("aaa1");
            swizzlingStep.Inputs[0] = fragSource;
            StellarVizStep zeroFloat = new StellarVizFloatSource();
            StellarVizStep mixStep = new StellarVizMixStep();
            mixStep.Inputs[0] = zeroFloat;
            mixStep.Inputs[1] = GetStep(inputStep);
            mixStep.Inputs[2] = swizzlingStep;
            inputStep = "finalMix";
            AddStep(inputStep, mixStep);
            return inputStep;
        }
    }

    /// <summary>
    /// Sends the alpha-weighted distance straight to the sink, with no other steps.
    /// </summary>
    private class CanvasFromFromDistance : ARenderGraphCanvas
    {
        public CanvasFromFromDistance(StellarVizRenderGraph renderGraph, RenderLayers renderLayer,
            StellarVizContext context) : base(renderGraph, renderLayer)
        {
            SetDistanceSource();
            CreateGraph(context.ConfigData);
        }

        public override bool NeedsRebuildOnResize()
        {
            return false;
        }

        private void SetDistanceSource()
        {
            AddStep("DistanceSource",
                new StellarVizDistanceSource(StellarDistanceMode.ALPHA_WEIGHTED, RenderGraph.RenderTechnique, false));
            BindStepToSink("DistanceSource");
        }
    }

    /// <summary>
    /// Outputs a single fragment property chosen from the layer, and matte objects additionally
    /// pass through the mask.
    /// </summary>
    private class CanvasFromRenderFragmentProperty : ARenderGraphCanvas
    {
        public CanvasFromRenderFragmentProperty(StellarVizRenderGraph renderGraph, RenderLayers renderLayer,
            StellarVizContext context) : base(renderGraph, renderLayer)
        {
            SetRenderFragmentProperty();
            CreateGraph(context.ConfigData);
        }

        public override bool NeedsRebuildOnResize()
        {
            return false;
        }

        private void SetRenderFragmentProperty()
        {
            var property = RenderLayer.ToFragmentProperty();
            AddStep("fragSource", new StellarVizFragmentPropertySource(property, RenderGraph.RenderTechnique));
            var nextStep = "fragSource";
            switch(RenderLayer)
            {
                case RenderLayers.MATTE_OBJECTS:
                    nextStep = PrepareMatteObjectsMaskingSteps(nextStep);
                    break;
            }

            BindStepToSink(nextStep);
        }
    }

    /// <summary>
    /// Builds the image-based chain. Which steps it appends depends on the layer and on the render
    /// target's denoiser, toon and post-processing flags. Each Add…Steps method takes the name of
    /// the current end of the chain and returns the new one.
    /// </summary>
    private class CanvasFromImageSource : ARenderGraphCanvas, IDisposable
    {
        protected StellarVizContext _context;
        private StellarSharedBuffer _backplateImageBuffer;
        private string _backplateImageName;
        /// <summary>
        /// Width-to-height ratio of the loaded backplate image, used to fit it in
        /// AddPostGeometryOnlySteps.
        /// </summary>
        private double _backplateImageAspect;

        private const string IMAGE_SOURCE = "ImageSource";
        private const string DENOISING_STEP = "DenoisingStep";
        private const string TOON_MIX_STEP = "ToonMixStep";
        private const string ARTISTIC_BLOOM_STEP = "ArtisticBloomStep";
        private const string VIGNETTE_STEP = "VignetteStep";
        private const string GAMMA_STEP = "GammaStep";
        private const string ALPHA_SWIZZLE_STEP = "AlphaSwizzlingStep";
        private const string AO_SWIZZLE_STEP = "AOSwizzlingStep";
        private const string ALBEDO_SOURCE = "AlbedoSource";
        private const string SAMPLED_ALBEDO_SOURCE = "SampledAlbedoSource";
        private const string NORMALS_SOURCE = "NormalsSource";
        private const string SAMPLED_NORMALS_SOURCE = "SampledNormalsSource";
        private const string INSTANCE_ID_SOURCE = "InstanceIdSource";
        private const string DISTANCE_SOURCE = "DistanceSource";
        private const string TOON_OUTLINE_STEP = "ToonOutline";
        private const string TOON_OUTLINE_COLOR_SOURCE = "ToonOutlineColorSource";
        private const string TOON_SWIZZLING_STEP = "ToonSwizzlingStep";
        private const string TOON_STEP = "ToonStep";
        private const string EXPOSURE_STEP = "ExposureStep";
        private const string PHOTOGRAPHIC_TONEMAPPING_STEP = "PhotographicTonemappingStep";
        private const string BACKPLATE_IMAGE_SOURCE = "BackplateImageSource";
        private const string BACKPLATE_SCALE_STEP = "BackplateScaleStep";
        private const string BACKPLATE_COLORSPACE_STEP = "BackplateColorSpaceStep";
        private const string BACKPLATE_MIX_STEP = "BackplateMixStep";
        private const string GET_ALPHA_STEP = "GetAlpha";
        private const string STRAIGHT_ALPHA_STEP = "StraightAlpha";
        private const string BACKPLATE_RESIZE = "BackplateResize";
        private const string CONVERSION_STEP = "ConversionStep";

        /// <summary>
        /// Each property looks its step up by name. It is null when the step was never added, which
        /// is what the outer setters test for, and a step of another type under that name would
        /// throw on the cast.
        /// </summary>
        public StellarVizArtisticBloomStep ArtisticBloomStep => (StellarVizArtisticBloomStep)GetStep(ARTISTIC_BLOOM_STEP);
        public StellarVizExposureStep ExposureStep => (StellarVizExposureStep)GetStep(EXPOSURE_STEP);
        public StellarVizFloatSource OutlineEdgeColor => (StellarVizFloatSource)GetStep(TOON_OUTLINE_COLOR_SOURCE);
        public StellarVizGammaCorrectionStep GammaCorrectionStep => (StellarVizGammaCorrectionStep)GetStep(GAMMA_STEP);
        public StellarVizPhotographicTonemappingStep PhotographicTonemappingStep => (StellarVizPhotographicTonemappingStep)GetStep(PHOTOGRAPHIC_TONEMAPPING_STEP);
        public StellarVizToonStep ToonStep => (StellarVizToonStep)GetStep(TOON_STEP);
        public StellarVizVignetteStep VignettingStep => (StellarVizVignetteStep)GetStep(VIGNETTE_STEP);
        
        public CanvasFromImageSource(StellarVizRenderGraph renderGraph, RenderLayers renderLayer,
            StellarVizContext context) : base(renderGraph, renderLayer)
        {
            _context = context;
            _backplateImageBuffer = null;
            _backplateImageName = null;
            UpdateRenderGraphCanvas();
            CreateGraph(context.ConfigData);
        }

        /// <summary>
        /// For the beauty layer the chain runs: sources, denoise, toon, bloom, then with
        /// post-processing on straight alpha, exposure, tonemapping, vignette and backplate mix,
        /// and finally gamma. Other layers get only the denoise step and their own layer-specific
        /// tail. Every chain ends in a NONE conversion step before the sink.
        /// </summary>
        private void UpdateRenderGraphCanvas()
        {
            var enableBackground = false;
            if(RenderLayer == RenderLayers.LAYER_BEAUTY)
            {
                var camera = _context.Scene.CurrentCamera(0);
                // The `is var` pattern always matches, so bpName is null when there is no camera,
                // and the empty check then guarantees that camera is not null on the right. The
                // backplate is used only when backplate lens effects are off.
                if(camera?.Attributes.GetString("env_backplate") is var bpName && !string.IsNullOrEmpty(bpName) && !camera.VizCamera.BackplateLensEffectsEnabled)
                {
                    enableBackground = true;
                    UpdateBackplateBuffer(bpName);
                }
            }
            var nextStep = CreateSources();
            if(RenderGraph.RenderTarget.DenoiserEnabled)
            {
                nextStep = AddDenoisingSteps(nextStep);
            }

            if(RenderLayer == RenderLayers.LAYER_BEAUTY)
            {
                if(RenderGraph.RenderTarget.ToonEnabled)
                {
                    nextStep = AddToonSteps(nextStep);
                }

                if(RenderGraph.RenderTarget.PostProcessing.EnableBloomFilter)
                {
                    nextStep = AddBloomSteps(nextStep);
                }

                // A backplate named by the camera is loaded above even when post-processing is
                // off, but it is composited only when post-processing is on. Straight alpha is
                // applied before exposure, and the mix comes after vignette.
                if(RenderGraph.RenderTarget.PostProcessing.Enabled)
                {
                    if(enableBackground)
                    {
                        nextStep = AddPreGeometryOnlySteps(nextStep);
                    }

                    nextStep = AddPostProcessingSteps(nextStep);
                    if(enableBackground)
                    {
                        nextStep = AddPostGeometryOnlySteps(nextStep);
                    }
                }
                nextStep = AddGammaSteps(nextStep);
            }

            if(RenderLayer == RenderLayers.TRANSPARENCY_LAYER)
            {
                nextStep = AddAlphaSwizzlingSteps(nextStep);
            }

            if(RenderLayer == RenderLayers.LAYER_AO)
            {
                nextStep = AddAoSwizzlingSteps(nextStep);
            }

            // Both math steps compute x−1 from the incoming value x (−1 + x, and x − 1 when SUB
            // takes its first operand minus its second), so their product is (x−1)² per colour
            // channel. For example, x = 1 gives 0, x = 0 gives 1 and x = 0.25 gives 0.5625. The
            // replace-alpha step then takes its alpha from the incoming step, and the result is
            // masked the same way as matte objects.
            if(RenderLayer == RenderLayers.SHADOWS)
            {
                StellarVizStep getAlpha = GetStep(nextStep);
                StellarVizStep minusOne = new StellarVizFloatSource(-1, -1, -1, 0, 4);
                StellarVizStep one = new StellarVizFloatSource(1, 1, 1, 0, 4);
                StellarVizStep firstAdd = new StellarVizMath2Step(minusOne, getAlpha, StellarMathOp2.ADD);
                StellarVizStep secondSub =
                    new StellarVizMath2Step(getAlpha, one, StellarMathOp2.SUB);
                StellarVizStep multStep = new StellarVizMath2Step(firstAdd, secondSub, StellarMathOp2.MULT);
                StellarVizStep replaceAlpha = new StellarVizReplaceAlphaStep(multStep, getAlpha);

                nextStep = "replaceAlpha";
                AddStep(nextStep, replaceAlpha);
                nextStep = PrepareMatteObjectsMaskingSteps(nextStep);
            }

            nextStep = AddConversionStep(nextStep, StellarConversionMode.NONE);
            BindStepToSink(GetStep(nextStep));
        }

        /// <summary>
        /// Reloads only when the name differs from the last one loaded, compared ordinally, and
        /// disposes the previous buffer first. The image comes from the static texture store on
        /// StellarVizContext.
        /// </summary>
        private void UpdateBackplateBuffer(string bpName)
        {
            if(_backplateImageName != null && bpName.Equals(_backplateImageName, StringComparison.Ordinal))
            {
                return;
            }

            _backplateImageName = bpName;
            _backplateImageBuffer?.Dispose();
            var image = StellarVizContext.Textures.Get(_backplateImageName);
            _backplateImageAspect = image.AspectRatio;
            _backplateImageBuffer = new StellarSharedBuffer(image.Handle, !_context.ConfigData.IsCpuEnabled);
        }

        /// <summary>
        /// Adds the image source plus the auxiliary sources that later steps look up by name. The
        /// AO layer reads the AO technique instead of the context's. With the denoiser on, the
        /// batched CPU path adds sampled ENV_ALBEDO and ENV_NORMALS sources, and every other case
        /// adds the ALBEDO_SOURCE and NORMALS_SOURCE names, which toon rendering reuses when they
        /// already exist.
        /// </summary>
        private string CreateSources()
        {
            var technique = RenderLayer == RenderLayers.LAYER_AO ? StellarRenderTechnique.AO : _context.RenderTechnique;
            AddStep(IMAGE_SOURCE,
                new StellarVizImageSource(technique, RenderLayer.ToLightPath()));
            if(RenderGraph.RenderTarget.DenoiserEnabled)
            {
                if(_context.ConfigData.IsCpuEnabled && _context.BatchedScheduling)
                {
                    AddStep(SAMPLED_ALBEDO_SOURCE,
                        new StellarVizFragmentPropertySource(StellarFragmentProperty.ENV_ALBEDO,
                            _context.RenderTechnique));
                    AddStep(SAMPLED_NORMALS_SOURCE,
                        new StellarVizFragmentPropertySource(StellarFragmentProperty.ENV_NORMALS,
                            _context.RenderTechnique));
                }
                else
                {
                    AddStep(ALBEDO_SOURCE,
                        new StellarVizFragmentPropertySource(StellarFragmentProperty.ENV_MASK,
                            _context.RenderTechnique));
                    AddStep(NORMALS_SOURCE,
                        new StellarVizFragmentPropertySource(StellarFragmentProperty.ENV_REFLACTIONHITATTR,
                            _context.RenderTechnique));
                }
            }

            if(RenderGraph.RenderTarget.ToonEnabled)
            {
                // ALBEDO_SOURCE is needed by the toon step, which is built only for a SHADOWS base
                // canvas. NORMALS_SOURCE is needed by the outline step in every toon case,
                // including the batched CPU denoise case, where only the sampled names were added.
                if(GetStep(ALBEDO_SOURCE) == null && RenderGraph.RenderTarget.ToonEnabled && RenderGraph.RenderTarget.ToonBaseCanvas == RenderLayers.SHADOWS)
                {
                    AddStep(ALBEDO_SOURCE,
                        new StellarVizFragmentPropertySource(StellarFragmentProperty.ENV_MASK,
                            _context.RenderTechnique));
                }

                if(GetStep(NORMALS_SOURCE) == null)
                {
                    AddStep(NORMALS_SOURCE,
                        new StellarVizFragmentPropertySource(StellarFragmentProperty.ENV_REFLACTIONHITATTR,
                            _context.RenderTechnique));
                }
            }

            if(RenderGraph.RenderTarget.ToonEnabled)
            {
                AddStep(INSTANCE_ID_SOURCE,
                    new StellarVizFragmentPropertySource(
                        StellarFragmentProperty.ENV_OBJECTID,
                        _context.RenderTechnique));
            }

            if(RenderGraph.RenderTarget.ToonEnabled)
            {
                AddStep(DISTANCE_SOURCE,
                    new StellarVizDistanceSource(StellarDistanceMode.ALPHA_WEIGHTED, _context.RenderTechnique, false));
            }

            return IMAGE_SOURCE;
        }

        /// <summary>
        /// Converts the start pass to zero-based, so DenoiserStartPass 1 gives startBounce 0. The
        /// batched CPU path reads the sampled sources and uses the blocked auto mode. Otherwise a
        /// CPU config uses the auto mode and any other config uses the plain RGB filter.
        /// </summary>
        private string AddDenoisingSteps(string inputStep)
        {
            var startBounce = RenderGraph.RenderTarget.DenoiserStartPass - 1;
            if(_context.BatchedScheduling && _context.ConfigData.IsCpuEnabled)
            {
                AddStep(DENOISING_STEP,
                    new StellarVizDenoisingStep(GetStep(inputStep),
                        GetStep(SAMPLED_ALBEDO_SOURCE),
                        GetStep(SAMPLED_NORMALS_SOURCE),
                        StellarDenoiserMode.DENOISER_MODE_FILTER_RGB_AUTO_BLOCKED, startBounce));
            }
            else
            {
                AddStep(DENOISING_STEP,
                    new StellarVizDenoisingStep(GetStep(inputStep),
                        GetStep(ALBEDO_SOURCE),
                        GetStep(NORMALS_SOURCE),
                        _context.ConfigData.IsCpuEnabled
                            ? StellarDenoiserMode.DENOISER_MODE_FILTER_RGB_AUTO
                            : StellarDenoiserMode.DENOISER_MODE_FILTER_RGB, startBounce));
            }


            return DENOISING_STEP;
        }

        /// <summary>
        /// Edge detection reads distance, instance id and normals in slots 0 to 2. Its red channel,
        /// spread to rgb with zero alpha by "rrr0", drives the mix between the incoming image (slot
        /// 0) and the edge color (slot 1). For a SHADOWS base, the toon step is built from albedo,
        /// normals and the incoming image and then replaces the mix's slot 0. Math.Round rounds
        /// halves to even, so a detail level of 2.5 is passed as 2.
        /// </summary>
        private string AddToonSteps(string inputStep)
        {
            AddStep(TOON_OUTLINE_STEP,
                new StellarVizOutlinesStep(StellarEdgeDetectionAlgorithm.CANNY, 0.05f, 0.85f, 1));
            BindStepToStep(DISTANCE_SOURCE, TOON_OUTLINE_STEP);
            BindStepToStep(INSTANCE_ID_SOURCE, TOON_OUTLINE_STEP, 1);
            BindStepToStep(NORMALS_SOURCE, TOON_OUTLINE_STEP, 2);
            AddStep(TOON_OUTLINE_COLOR_SOURCE,
                new StellarVizFloatSource(RenderGraph.RenderTarget.ToonEdgeColor.R,
                    RenderGraph.RenderTarget.ToonEdgeColor.G,
                    RenderGraph.RenderTarget.ToonEdgeColor.B, 0, 4));
            AddStep(TOON_SWIZZLING_STEP,
                new StellarVizSwizzlingStep("rrr0"));
            BindStepToStep(TOON_OUTLINE_STEP, TOON_SWIZZLING_STEP);
            AddStep(TOON_MIX_STEP,
                new StellarVizMixStep());
            BindStepToStep(inputStep, TOON_MIX_STEP);
            BindStepToStep(TOON_OUTLINE_COLOR_SOURCE, TOON_MIX_STEP, 1);
            BindStepToStep(TOON_SWIZZLING_STEP, TOON_MIX_STEP, 2);
            if(RenderGraph.RenderTarget.ToonBaseCanvas == RenderLayers.SHADOWS)
            {
                AddStep(TOON_STEP,
                    new StellarVizToonStep((int)Math.Round(RenderGraph.RenderTarget.ToonDetailLevel), 0.1f));
                BindStepToStep(ALBEDO_SOURCE, TOON_STEP);
                BindStepToStep(NORMALS_SOURCE, TOON_STEP, 1);
                BindStepToStep(inputStep, TOON_STEP, 2);
                BindStepToStep(TOON_STEP, TOON_MIX_STEP);
            }

            return TOON_MIX_STEP;
        }

        /// <summary>
        /// Created from the post-processing threshold, radius and intensity. These can later be
        /// changed through the SetBloom methods.
        /// </summary>
        private string AddBloomSteps(string inputStep)
        {
            AddStep(ARTISTIC_BLOOM_STEP,
                new StellarVizArtisticBloomStep(RenderGraph.RenderTarget.PostProcessing.BloomThreshold,
                    RenderGraph.RenderTarget.PostProcessing.BloomRadius,
                    RenderGraph.RenderTarget.PostProcessing.BloomIntensity));
            BindStepToStep(inputStep, ARTISTIC_BLOOM_STEP);
            return ARTISTIC_BLOOM_STEP;
        }

        /// <summary>
        /// Exposure is Cm2Factor × Brightness × MagicExposureConstant. The white point's HSV
        /// saturation is divided by MagicSaturationMultiplier while the tonemapping saturation is
        /// multiplied by it: with a multiplier of 2, a saturation of 0.5 becomes 1.0 and a white
        /// saturation of 0.4 becomes 0.2. The vignette uses the camera's focal length, or the
        /// target's fallback when there is no camera.
        /// </summary>
        private string AddPostProcessingSteps(string inputStep)
        {
            var exposure = RenderGraph.RenderTarget.PostProcessing.Cm2Factor * RenderGraph.RenderTarget.PostProcessing.Brightness * RenderGraph.RenderTarget.MagicExposureConstant;
            AddStep(EXPOSURE_STEP,
                new StellarVizExposureStep(exposure));
            BindStepToStep(inputStep, EXPOSURE_STEP);

            RenderGraph.RenderTarget.PostProcessing.WhitePoint.GetHSV(out var whiteHue, out var whiteSat, out var whiteVal);
            var whiteColor = Color3F.FromHSV(whiteHue, whiteSat / RenderGraph.RenderTarget.MagicSaturationMultiplier, whiteVal);

            AddStep(PHOTOGRAPHIC_TONEMAPPING_STEP,
                new StellarVizPhotographicTonemappingStep(whiteColor,
                    RenderGraph.RenderTarget.PostProcessing.Saturation * RenderGraph.RenderTarget.MagicSaturationMultiplier,
                    RenderGraph.RenderTarget.PostProcessing.BurnHighlights,
                    RenderGraph.RenderTarget.PostProcessing.CrushBlacks));
            BindStepToStep(EXPOSURE_STEP, PHOTOGRAPHIC_TONEMAPPING_STEP);

            var camera = _context.Scene.CurrentCamera(0);
            var cameraFocalLength = camera != null ? camera.VizCamera.FocalLength : RenderGraph.RenderTarget.MagicVignetteFocalLength;
            var cameraSensorHeight = RenderGraph.RenderTarget.MagicVignetteSensorHeight;

            AddStep(VIGNETTE_STEP,
                new StellarVizVignetteStep(RenderGraph.RenderTarget.PostProcessing.Vignette * RenderGraph.RenderTarget.MagicVignetteScale, (float)cameraFocalLength, cameraSensorHeight));
            BindStepToStep(PHOTOGRAPHIC_TONEMAPPING_STEP, VIGNETTE_STEP);

            return VIGNETTE_STEP;
        }

        /// <summary>
        /// Runs only when a backplate will be composited after post-processing.
        /// </summary>
        private string AddPreGeometryOnlySteps(string inputStep)
        {
            AddStep(STRAIGHT_ALPHA_STEP, new StellarVizStraightAlphaStep());
            BindStepToStep(inputStep, STRAIGHT_ALPHA_STEP);
            return STRAIGHT_ALPHA_STEP;
        }

        /// <summary>
        /// Scales the backplate buffer to the output, converts it from sRGB to linear, and mixes it
        /// (slot 0) with the processed image (slot 1). The mix factor is the alpha of the toon mix,
        /// or without toon that of the image source, spread by "aaa1". This is reached only when
        /// UpdateRenderGraphCanvas found a camera that names a backplate.
        /// </summary>
        private string AddPostGeometryOnlySteps(string inputStep)
        {
            AddStep(BACKPLATE_MIX_STEP, new StellarVizMixStep());
            AddStep(BACKPLATE_IMAGE_SOURCE, new StellarVizBufferSource());
            AddStep(BACKPLATE_COLORSPACE_STEP, new StellarVizColorSpacesRGBtoLinearsRGBConversionStep());
            var camera = _context.Scene.CurrentCamera(0);
            // Fill mode uses a scale step with zero amounts. Otherwise the image keeps its aspect
            // ratio, and the leftover width or height is split between the two sides.
            if(camera.Attributes.GetBool("env_fillBackground"))
            {
                AddStep(BACKPLATE_SCALE_STEP, new StellarVizScaleStep(0, 0));
                BindStepToStep(BACKPLATE_IMAGE_SOURCE, BACKPLATE_SCALE_STEP);
                BindStepToStep(BACKPLATE_SCALE_STEP, BACKPLATE_COLORSPACE_STEP);
            }
            else
            {
                if(camera.VizCamera.Aspect >= _backplateImageAspect)
                {
                    // Side-padding case. For example, a 1920×1080 output with a 4:3 image gives
                    // xShrink = 1920 − 1.333…×1080 = 480, split 240 left and 240 right, while an
                    // odd 481 would split 240 and 241. The cast truncates, and the amounts use the
                    // build-time size, which is why NeedsRebuildOnResize checks for
                    // BACKPLATE_RESIZE.
                    var xShrink = (int)(RenderGraph.Width - _backplateImageAspect * RenderGraph.Height);
                    var xLeft = xShrink / 2;
                    AddStep(BACKPLATE_SCALE_STEP, new StellarVizScaleStep(-xShrink, 0));
                    AddStep(BACKPLATE_RESIZE, new StellarVizResizeStep(xLeft, 0, xShrink - xLeft, 0));
                }
                else
                {
                    // Top-and-bottom case. For example, a 1000×1000 output with a 2:1 image gives
                    // yShrink = 1000 − 1000/2 = 500, split 250 top and 250 bottom.
                    var yShrink = (int)(RenderGraph.Height - RenderGraph.Width / _backplateImageAspect);
                    var yLeft = yShrink / 2;
                    AddStep(BACKPLATE_SCALE_STEP, new StellarVizScaleStep(0, -yShrink));
                    AddStep(BACKPLATE_RESIZE, new StellarVizResizeStep(0, yLeft, 0, yShrink - yLeft));
                }

                BindStepToStep(BACKPLATE_IMAGE_SOURCE, BACKPLATE_SCALE_STEP);
                BindStepToStep(BACKPLATE_SCALE_STEP, BACKPLATE_RESIZE);
                BindStepToStep(BACKPLATE_RESIZE, BACKPLATE_COLORSPACE_STEP);
            }

            BindStepToStep(BACKPLATE_COLORSPACE_STEP, BACKPLATE_MIX_STEP);
            BindStepToStep(inputStep, BACKPLATE_MIX_STEP, 1);
            AddStep(GET_ALPHA_STEP, new StellarVizSwizzlingStep("aaa1"));
            // Without toon, the mask alpha is the image source's own, read before any denoising or
            // post-processing rather than from inputStep.
            BindStepToStep(RenderGraph.RenderTarget.ToonEnabled ? TOON_MIX_STEP : IMAGE_SOURCE, GET_ALPHA_STEP);
            BindStepToStep(GET_ALPHA_STEP, BACKPLATE_MIX_STEP, 2);
            // Registers the backplate buffer as the input of the buffer source step.
            // CreateBufferAndBind rebinds it on every call without reloading it.
            AddInputBuffer(_backplateImageBuffer, BACKPLATE_IMAGE_SOURCE);
            return BACKPLATE_MIX_STEP;
        }

        private string AddGammaSteps(string inputStep)
        {
            AddStep(GAMMA_STEP, new StellarVizGammaCorrectionStep(RenderGraph.RenderTarget.PostProcessing.GammaCorrection));
            BindStepToStep(inputStep, GAMMA_STEP);
            return GAMMA_STEP;
        }

        /// <summary>
        /// Transparency layer: copies the alpha channel into all four channels.
        /// </summary>
        private string AddAlphaSwizzlingSteps(string inputStep)
        {
            AddStep(ALPHA_SWIZZLE_STEP, new StellarVizSwizzlingStep("aaaa"));
            BindStepToStep(inputStep, ALPHA_SWIZZLE_STEP);
            return ALPHA_SWIZZLE_STEP;
        }

        /// <summary>
        /// AO layer: copies the red channel into all four channels.
        /// </summary>
        private string AddAoSwizzlingSteps(string inputStep)
        {
            AddStep(AO_SWIZZLE_STEP, new StellarVizSwizzlingStep("rrrr"));
            BindStepToStep(inputStep, AO_SWIZZLE_STEP);
            return AO_SWIZZLE_STEP;
        }

        /// <summary>
        /// Every image-source chain ends here, and the only caller passes
        /// StellarConversionMode.NONE.
        /// </summary>
        private string AddConversionStep(string inputStep, StellarConversionMode mode)
        {
            AddStep(CONVERSION_STEP, new StellarVizConversionStep(mode));
            BindStepToStep(inputStep, CONVERSION_STEP);
            return CONVERSION_STEP;
        }

        /// <summary>
        /// Frees only the backplate buffer. The output buffer is freed by the outer graph's
        /// DisposeBuffersAndBindings.
        /// </summary>
        public void Dispose()
        {
            _backplateImageBuffer?.Dispose();
        }

        /// <summary>
        /// True only when a backplate with padding was built, because that padding depends on the
        /// size at build time.
        /// </summary>
        public override bool NeedsRebuildOnResize()
        {
            return GetStep(BACKPLATE_RESIZE) != null;
        }
    }
}
