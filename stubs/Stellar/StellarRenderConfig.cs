// Stand-in for the Stellar engine binding: render configurations (camera, flags, upscaling, region) and
// the scene-wide render options.
using System;
using Daldarix.Common.Base.Types;

namespace Daldarix.Raytrace.Stellar
{
    [Flags]
    public enum StellarRenderFlags
    {
        None = 0,
        AdvancedCaustics = 1 << 0,
        EnvironmentImageFiltersApplyToGeo = 1 << 1,
        EnvironmentImageApplyFilters = 1 << 2
    }

    public enum StellarRenderTechnique
    {
        DefaultRaytracing,
        Realtime,
        Wavefront,
        FastMode,
        Denoiser,
        suPhotonMapping,
        AO,
        WhittedRaytracing,
        Rasterizer
    }

    /// <summary>
    /// Upscaling of realtime frames: from None up to UltraHigh in rising order; Default lets the
    /// engine choose.
    /// </summary>
    public enum StellarUpscaling
    {
        None = 0,
        StellarUpscaling_none = None,
        Low = 1,
        Normal = 2,
        High = 3,
        UltraHigh = 4,
        Default = 5
    }

    public enum StellarClampingMethod
    {
        Luminance,
        Component
    }

    public enum StellarLightSamplingMode
    {
        Equal,
        Power
    }

    /// <summary>
    /// Scene-wide render options, one per Stellar user setting.
    /// </summary>
    public class StellarRenderConfigOptions
    {
        public float Brightness { get; set; }
        public float ClampColorValue { get; set; }
        public StellarClampingMethod ClampColorMethod { get; set; }
        public float ClampColorHeuristicValue { get; set; }
        public float ClampColorHeuristicMultiplier { get; set; }
        public int RayTerminationStartDepth { get; set; }
        public int RayTerminationMaxBounces { get; set; }
        public float GlossyThreshold { get; set; }
        public float ReconstructionFilterRadius { get; set; }
        public float ReconstructionFilterAlpha { get; set; }
        public bool ReconstructionGauss { get; set; }
        public int FinalGatheringPhotonPaths { get; set; }
        public int FinalGatheringMaxBounces { get; set; }
        public float FinalGatheringRadius { get; set; }
        public int CausticMapPhotonPaths { get; set; }
        public int CausticMapMaxBounces { get; set; }
        public float CausticMapRadius { get; set; }
        public StellarLightSamplingMode LightSamplingMode { get; set; }
        public float LightSamplingMeshlightRatio { get; set; }
        public float AmbientOcclusionMaxDistance { get; set; }
        public int AmbientOcclusionSamples { get; set; }
        public int BaseSeed { get; set; }
        public float BakingOffset { get; set; }
        public float VoxelAmbientOcclusionDarkness { get; set; }
        public float VoxelAmbientOcclusionEdgeIntensity { get; set; }
        public float VoxelAmbientOcclusionEdgeDepthThreshold { get; set; }
        public bool RoundEdgesEnabled { get; set; }
        public int AntialiasingMultisampling { get; set; }
        public float WhittedRayTerminationContributionThreshold { get; set; }
        public int WhittedRayTerminationMaxBounces { get; set; }
        public float WhittedSpecularThreshold { get; set; }
        public int PixelSubsampling { get; set; }
        public StellarRenderTechnique PixelSubsamplingRenderTechnique { get; set; }
        public bool ProgressiveIBLEnabled { get; set; }
        public int ProgressiveIBLSamples { get; set; }
        public StellarRenderTechnique ProgressiveIBLRenderTechnique { get; set; }
        public Color4F HighlightBackfacesColor { get; set; }
    }

    /// <summary>
    /// What one render layer is rendered with: its camera, flags, upscaling and region.
    /// </summary>
    public class StellarRenderConfig : IDisposable
    {
        internal StellarRenderConfig(StellarScene scene, StellarCamera camera)
        {
            Scene = scene;
            Camera = camera;
            Flags = scene.RenderFlags;
        }

        public StellarScene Scene { get; }
        public StellarCamera Camera { get; private set; }
        public StellarRenderFlags Flags { get; private set; }
        public StellarUpscaling Upscaling { get; private set; } = StellarUpscaling.Default;
        public float MotionBlurStrength { get; private set; }

        /// <summary>
        /// The rendered part of the frame: origin and size as fractions of the resolution.
        /// </summary>
        public (float X, float Y, float Width, float Height) RenderRegion { get; private set; } = (0f, 0f, 1f, 1f);

        public bool Disposed { get; private set; }

        public void SetCamera(StellarCamera camera)
        {
            Camera = camera;
        }

        public void SetFlag(StellarRenderFlags flag, bool enabled)
        {
            Flags = enabled ? Flags | flag : Flags & ~flag;
        }

        public void SetUpscalingFactor(StellarUpscaling upscaling)
        {
            Upscaling = upscaling;
        }

        public void SetMotionBlurStrength(float strength)
        {
            MotionBlurStrength = strength;
        }

        public void SetRenderRegion(float x, float y, float width, float height)
        {
            RenderRegion = (x, y, width, height);
        }

        public void Dispose()
        {
            Disposed = true;
        }
    }
}
