// Stand-in for the GPUs the post-processing library enumerates: the adapters that stubs/DisplayAdapter
// reports (this machine has one stand-in GPU), with the same name and LUID.
using System;
using System.Linq;
using DisplayAdapter;

namespace ProRender.StandIn
{
    internal sealed class StandInGpu
    {
        /// <summary>
        /// Hardware ray tracing comes with CUDA compute capability 7.5 and later.
        /// </summary>
        private static readonly Version HardwareRayTracingCapability = new Version(7, 5);

        public string Name { get; private set; }
        public long Luid { get; private set; }
        public long Uuid { get; private set; }
        public bool SupportsHardwareRayTracing { get; private set; }
        public bool SupportsGpuDenoiser { get; private set; }

        public static StandInGpu[] Devices { get; } = DisplayAdapters.Query().Select(adapter => new StandInGpu
        {
            Name = adapter.Description,
            Luid = adapter.Luid,
            Uuid = adapter.Luid,
            SupportsHardwareRayTracing = adapter.CudaComputeCapability != null && adapter.CudaComputeCapability >= HardwareRayTracingCapability,
            SupportsGpuDenoiser = true,
        }).ToArray();
    }
}
