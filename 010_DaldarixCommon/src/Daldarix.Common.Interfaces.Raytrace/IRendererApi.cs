using System;
using System.Collections.Generic;
using System.Threading;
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
        bool IsInitialized { get; }

        Int2 RecommendedResolution { get; }

        /// <summary>
        /// Held by a renderer while it renders, so callers can wait for a frame to end.
        /// </summary>
        Mutex RendererMutex { get; }

        RendererApiDetails Details { get; }

        /// <summary>
        /// Null when the renderer has no cluster rendering.
        /// </summary>
        IClusterManager ClusterManager { get; }

        /// <summary>
        /// Raised when the renderer must be created anew (e.g. after a device change).
        /// </summary>
        event EventHandler RendererRecreatingRequested;

        void Initialize();

        void Configure(Configuration configuration);

        void CancelAllRenders(bool quickStop);

        IRenderer CreateRenderer(string scene, RenderingMethodEnum renderingMethod, bool batchedScheduling, string contextId = null);

        IRenderTarget CreateRenderTarget(RenderTargetOptions options, string contextId = null);

        IRenderTargetBuffer CreateRenderTargetBuffer(string contextId = null);

        ITransactionApi CreateTransaction(string contextId = null);

        int GetCpuProcessorCount();

        bool IsCpuEnabled();

        bool IsGpuEnabled(uint id);

        List<IGpuDevice> GetGpus();

        bool SupportsDownscaling();

        bool SupportsRenderCancelling();

        bool SupportsBlendAccelerationMode();

        bool SupportsGpuAccurate();

        bool SupportsGpuFast();

        bool SupportsGpuDenoiser(long minimumGraphicsMemory);

        bool SupportsCpuDenoiser();

        bool SupportsDenoiser(RenderingMethodEnum renderingMethod);

        bool SupportsAccurateRenderModeWithActiveConfiguration();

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
