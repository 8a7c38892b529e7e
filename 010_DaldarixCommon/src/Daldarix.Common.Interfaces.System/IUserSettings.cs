using System.Collections.Specialized;
using System.ComponentModel;
using Daldarix.Common.Interfaces.Framework;

namespace Daldarix.Common.Interfaces.System
{
    /// <summary>
    /// The user's rendering preferences: engine and method, viewport display, denoiser, cluster
    /// connection and the Stellar engine's tuning. Changes raise PropertyChanged with the property name.
    /// </summary>
    public interface IUserSettings : INotifyPropertyChanged
    {
        RenderEngine RenderEngine { get; set; }

        RenderingMethodEnum RendererSelection { get; set; }

        RenderLayers RenderLayer { get; set; }

        DisplayMethodEnum DisplayMethod { get; set; }

        InteractivityAccelerationModes InteractivityAccelerationMode { get; set; }

        int InteractiveFramerate { get; set; }

        /// <summary>
        /// Seconds after a view change at which the rendered image starts to blend in.
        /// </summary>
        float DisplayBlendStartTime { get; set; }

        /// <summary>
        /// Seconds after a view change at which only the rendered image shows.
        /// </summary>
        float DisplayBlendEndTime { get; set; }

        int UpscalingMode { get; set; }

        bool DenoiserEnabled { get; set; }

        int DenoiserPassCount { get; set; }

        /// <summary>
        /// The least video memory, in bytes, a GPU needs to run the denoiser.
        /// </summary>
        long MinimumGraphicsMemoryForDenoiser { get; set; }

        bool FastModeAutoCameraMotionBlur { get; set; }

        string ClusterAddress { get; set; }

        string ClusterUsername { get; set; }

        string BoostAddress { get; set; }

        ClusterTransmissionModes ClusterTransmissionMode { get; set; }

        ClusterTransmissionFormats ClusterTransmissionFormat { get; set; }

        int ClusterBitrate { get; set; }

        int ClusterFrameRate { get; set; }

        /// <summary>
        /// The accepted streaming delay in seconds.
        /// </summary>
        float ClusterLatency { get; set; }

        /// <summary>
        /// The names of the Stellar render flags to set.
        /// </summary>
        StringCollection StellarRenderOptions { get; set; }

        float StellarBrightness { get; set; }
        float StellarClampColorValue { get; set; }
        string StellarClampColorMethod { get; set; }
        float StellarClampColorHeuristicValue { get; set; }
        float StellarClampColorHeuristicMultiplier { get; set; }
        int StellarRayTerminationStartDepth { get; set; }
        int StellarRayTerminationMaxBounces { get; set; }
        float StellarGlossyThreshold { get; set; }
        float StellarReconstructionFilterRadius { get; set; }
        float StellarReconstructionFilterAlpha { get; set; }
        bool StellarReconstructionGauss { get; set; }
        int StellarFinalGatheringPhotonPaths { get; set; }
        int StellarFinalGatheringMaxBounces { get; set; }
        float StellarFinalGatheringRadius { get; set; }
        int StellarCausticMapPhotonPaths { get; set; }
        int StellarCausticMapMaxBounces { get; set; }
        float StellarCausticMapRadius { get; set; }
        string StellarLightSamplingMode { get; set; }
        float StellarLightSamplingMeshlightRatio { get; set; }
        float StellarAmbientOcclusionMaxDistance { get; set; }
        int StellarAmbientOcclusionSamples { get; set; }
        int StellarBaseSeed { get; set; }
        float StellarBakingOffset { get; set; }
        float StellarVoxelAmbientOcclusionDarkness { get; set; }
        float StellarVoxelAmbientOcclusionEdgeIntensity { get; set; }
        float StellarVoxelAmbientOcclusionEdgeDepthThreshold { get; set; }
        bool StellarRoundEdgesEnabled { get; set; }
        int StellarAntialiasingMultisampling { get; set; }
        float StellarWhittedRayTerminationContributionThreshold { get; set; }
        int StellarWhittedRayTerminationMaxBounces { get; set; }
        float StellarWhittedSpecularThreshold { get; set; }
        int StellarPixelSubsampling { get; set; }
        string StellarPixelSubsamplingRenderTechnique { get; set; }
        bool StellarProgressiveIBLEnabled { get; set; }
        int StellarProgressiveIBLSamples { get; set; }
        string StellarProgressiveIBLRenderTechnique { get; set; }

        /// <summary>
        /// "r g b a" floats; null for none.
        /// </summary>
        string StellarHighlightBackfacesColor { get; set; }
    }
}
