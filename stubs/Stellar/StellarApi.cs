// Stand-in for the Stellar engine binding: engine start-up, backend tests and the CUDA device query. The
// devices are the adapters the display driver reports (one stand-in GPU on this machine).
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Types.Interfaces;
using DisplayAdapter;

namespace Daldarix.Raytrace.Stellar
{
    [System.Flags]
    public enum StellarRendererFlags
    {
        GPUSlow = 1,
        GPUFast = 2
    }

    public static class StellarApi
    {
        public static string RuntimePath { get; private set; }
        public static string CachePath { get; private set; }
        public static string DistributionPath { get; private set; }
        public static string DistributionLogConfig { get; private set; }

        public static void InitializeStellar(string runtimePath, string cachePath)
        {
            RuntimePath = runtimePath;
            CachePath = cachePath;
        }

        public static void InitializeDistribution(string directory, string logConfigPath)
        {
            DistributionPath = directory;
            DistributionLogConfig = logConfigPath;
        }

        /// <summary>
        /// Whether a GPU backend (accurate or fast) can run: it needs a CUDA device.
        /// </summary>
        public static bool BackendsTest(StellarRendererFlags flags) => StellarCudaInfo.GetGPUList().Any();

        /// <summary>
        /// Whether the CPU denoiser library is present; it ships with the engine.
        /// </summary>
        public static bool SupportsIntelOID() => true;
    }

    public static class StellarCudaInfo
    {
        /// <summary>
        /// The minimum major compute capability for realtime GI.
        /// </summary>
        private const int RealtimeGIComputeCapability = 7;

        /// <summary>
        /// The CUDA devices, numbered in the driver's order, all enabled.
        /// </summary>
        public static IEnumerable<IGpuDevice> GetGPUList()
        {
            return DisplayAdapters.Query()
                .Where(adapter => adapter.CudaComputeCapability != null)
                .Select((adapter, index) => (IGpuDevice)new GpuDevice
                {
                    Id = (uint)index,
                    Name = adapter.Description,
                    MemorySize = adapter.DedicatedVideoMemory,
                    IsEnabled = true,
                    CudaComputeCapabilityMajor = adapter.CudaComputeCapability.Major
                })
                .ToList();
        }

        public static bool GetSupportsDenoising() => GetGPUList().Any();

        public static bool GetSupportsRealtimeGI(int id) =>
            GetGPUList().Any(gpu => gpu.Id == id && gpu.CudaComputeCapabilityMajor >= RealtimeGIComputeCapability);

        public static bool GetSupportsWavefrontGI(int id) => GetGPUList().Any(gpu => gpu.Id == id);
    }
}
