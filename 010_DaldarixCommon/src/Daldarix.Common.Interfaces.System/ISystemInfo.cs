using System.Collections.Generic;
using Daldarix.Common.Base.Diagnostics;

namespace Daldarix.Common.Interfaces.System
{
    /// <summary>
    /// The machine the program runs on: its graphics adapters and processor.
    /// </summary>
    public interface ISystemInfo
    {
        IEnumerable<IGpuInfo> GpuInfoList { get; }

        /// <summary>
        /// The largest dedicated video memory of the adapters, in bytes.
        /// </summary>
        long MaxGpuMemory { get; }

        bool HasCudaGpus { get; }

        bool SupportsAvx2 { get; }
    }
}
