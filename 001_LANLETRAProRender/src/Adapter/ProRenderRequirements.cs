using System;
using System.Collections.Generic;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.System;

namespace LANLETRA.ProRender.Adapter
{
    /// <summary>
    /// What ProRender needs of a GPU: an NVIDIA device needs compute capability 6.0 (the threshold
    /// RprApi also applies when it filters devices).
    /// </summary>
    internal class ProRenderRequirements : AllRequirements
    {
        private static readonly Version MinimumCudaComputeCapability = new Version(6, 0);

        protected override IEnumerable<RequirementEntry> CreateGpuRequirements(IGpuInfo gpu, ISystemInfo systemInfo)
        {
            yield return new RequirementEntry(RequirementType.NvidiaComputeCapability, MinimumCudaComputeCapability, (gpu as ICudaGpuInfo)?.CudaComputeCapability);
        }
    }
}
