namespace Daldarix.Common.Interfaces.System
{
    /// <summary>
    /// How a renderer renders. The user's choice (Fast, Accurate, Cluster) shares its value with the
    /// renderers' own names of that method.
    /// </summary>
    public enum RenderingMethodEnum
    {
        None = 0,

        /// <summary>
        /// Interactive preview rendering.
        /// </summary>
        Fast = 1,
        RealtimePreview = Fast,
        RM_INTERACTIVE = Fast,

        /// <summary>
        /// Progressive path tracing.
        /// </summary>
        Accurate = 2,
        GpuPathTracing = Accurate,
        RM_PROGRESSIVE = Accurate,

        /// <summary>
        /// Rendering on a render cluster.
        /// </summary>
        Cluster = 3,
        Distributed = Cluster,

        AccurateWithLightCache = 4,
        CpuPathTracing = 5,
        Realtime = 6,
        RM_BATCHED = 7,
        RM_DENOISER_CHECK = 8
    }

    /// <summary>
    /// How the viewport shows rendering.
    /// </summary>
    public enum DisplayMethodEnum
    {
        Continuous,
        Manual,
        WaitMode,
        Raster,
        HardwareAccelerated,
        Realtime,

        /// <summary>
        /// Until a number of samples per pixel is reached.
        /// </summary>
        Spp
    }

    /// <summary>
    /// How the viewport stays interactive while the view changes.
    /// </summary>
    public enum InteractivityAccelerationModes
    {
        None,
        Downscaling
    }

    /// <summary>
    /// How cluster frames are streamed to the viewport.
    /// </summary>
    public enum ClusterTransmissionModes
    {
        Video,
        Image
    }

    /// <summary>
    /// The encoding of streamed cluster frames.
    /// </summary>
    public enum ClusterTransmissionFormats
    {
        H264,
        Jpeg
    }
}
