using System;
using System.Collections.Generic;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.Raytrace.Stellar.Adapter.Api
{
    /// <summary>
    /// What Stellar needs of a device: the CPU renderer needs AVX2, the GPU renderers a CUDA device
    /// (OptiX runs from compute capability 5.0; realtime GI needs 7.5).
    /// </summary>
    public class StellarRequirements : AllRequirements
    {
        private static readonly Version MinimumCudaComputeCapability = new Version(5, 0);
        private static readonly Version MinimumRealtimeGIComputeCapability = new Version(7, 5);

        protected override IEnumerable<RequirementEntry> CreateGpuRequirements(IGpuInfo gpu, ISystemInfo systemInfo)
        {
            var computeCapability = (gpu as ICudaGpuInfo)?.CudaComputeCapability;
            yield return new RequirementEntry(RequirementType.Cpu, 1, systemInfo.SupportsAvx2 ? 1 : 0);
            yield return new RequirementEntry(RequirementType.Cuda, MinimumCudaComputeCapability, computeCapability);
            yield return new RequirementEntry(RequirementType.CudaRealtimeGI, MinimumRealtimeGIComputeCapability, computeCapability);
        }
    }
}
