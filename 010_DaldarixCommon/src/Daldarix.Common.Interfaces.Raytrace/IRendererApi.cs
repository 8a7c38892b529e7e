using System;
using System.Collections.Generic;
using System.Threading;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Base.Types.Interfaces;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.Common.Interfaces.Raytrace
{
    /// <summary>
    /// A ray-tracing renderer: its devices and capabilities, and the factory of the transactions
    /// that declare a scene, the targets it renders into and the renderers. Objects belong to a
    /// context id (null is the main context); CleanMemory releases one context.
    /// </summary>
    public interface IRendererApi : IDisposable
    {
        string Name { get; }

        bool IsInitialized { get; }

        Int2 RecommendedResolution { get; }

        /// <summary>
        /// Held by a renderer while it renders, so callers can wait for a frame to end.
        /// </summary>
        Mutex RendererMutex { get; }

        IEnumerable<RenderingMethodEnum> AvailableRenderModes { get; }

        RendererApiDetails Details { get; }

        /// <summary>
        /// Null when the renderer imports no MDL.
        /// </summary>
        IMdlImporter MdlImporter { get; }

        /// <summary>
        /// Null when the renderer has no cluster rendering.
        /// </summary>
        IClusterManager ClusterManager { get; }

        RendererApiDriverWarningDetails WarningDetails { get; }

        RendererNoCpuWarningDetails NoCpuWarningDetails { get; }

        RendererLogger RendererLogger { get; }

        /// <summary>
        /// Raised when the renderer must be created anew (e.g. after a device change).
        /// </summary>
        event EventHandler RendererRecreatingRequested;

        void AddResourcePath(string resourceSearchPath);

        string AddShaderPath(string shaderSearchPath);

        void Initialize();

        void Configure(Configuration configuration);

        void CancelAllRenders(bool quickStop);

        IRenderer CreateRenderer(string scene, RenderingMethodEnum renderingMethod, bool batchedScheduling, string contextId = null);

        IRenderTarget CreateRenderTarget(RenderTargetOptions options, string contextId = null);

        IRenderTargetBuffer CreateRenderTargetBuffer(string contextId = null);

        ITileSplitter CreateTileSplitter();

        ITransactionApi CreateTransaction(string contextId = null);

        void EnableCpu(bool enable);

        void SetCpuLoad(float limit);

        float GetCpuLoad();

        int GetCpuProcessorCount();

        bool IsCpuEnabled();

        void EnableGpu(uint id, bool enable);

        bool IsGpuEnabled(uint id);

        uint GetGpuIdByIndex(int index);

        int GetNumberOfGpus();

        IGpuDevice GetGpu(uint id);

        List<IGpuDevice> GetGpus();

        void SetGpus(List<IGpuDevice> gpus);

        long GetPhysicalMemory();

        ILog Logger();

        void LoadShaders();

        void Start(bool blocking);

        bool SupportsDownscaling();

        bool SupportsRenderCancelling();

        bool SupportsBlendAccelerationMode();

        bool SupportsStereoRendering(RenderingMethodEnum method);

        bool SupportsToonRendering(RenderingMethodEnum method);

        bool SupportsGpuAccurate();

        bool SupportsGpuFast();

        bool SupportsGpuDenoiser(long minimumGraphicsMemory);

        bool SupportsCpuAccurate();

        bool SupportsCpuFast();

        bool SupportsCpuDenoiser();

        bool SupportsDenoiser(RenderingMethodEnum renderingMethod);

        bool IsDenoiserEnabledByDefault(RenderingMethodEnum renderingMethod);

        bool SupportsFastRenderModeWithActiveUserSettings();

        bool SupportsAccurateRenderModeWithActiveUserSettings();

        bool SupportsAccurateRenderModeWithActiveConfiguration();

        bool ShowRequirementEntry(IGpuInfo gpuInfo, RequirementEntry entry, RenderingMethodEnum renderMode);

        CapabilityLevel SupportsRequirementEntry(IGpuInfo gpuInfo, RequirementEntry entry, RenderingMethodEnum renderMode);

        void CleanMemory(string contextId);
    }

    /// <summary>
    /// The ProRender renderer API.
    /// </summary>
    public interface IRprApi : IRendererApi
    {
    }

    /// <summary>
    /// The Stellar renderer API.
    /// </summary>
    public interface IStellarApi : IRendererApi
    {
    }
}
