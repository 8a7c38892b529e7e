using System;

namespace Daldarix.Common.Base.Diagnostics
{
    /// <summary>
    /// A graphics adapter of the machine as the display driver reports it.
    /// </summary>
    public interface IGpuInfo
    {
        string Description { get; }

        /// <summary>
        /// The adapter's locally unique id, which the graphics APIs report too.
        /// </summary>
        long Luid { get; }

        /// <summary>
        /// The dedicated video memory in bytes.
        /// </summary>
        long DedicatedVideoMemory { get; }

        GpuVendor Vendor { get; }
    }

    /// <summary>
    /// A CUDA-capable adapter.
    /// </summary>
    public interface ICudaGpuInfo : IGpuInfo
    {
        Version CudaComputeCapability { get; }
    }

    /// <summary>
    /// The maker of a rendering device. Names of one maker share a value.
    /// </summary>
    public enum GpuVendor
    {
        Unknown,
        Nvidia,
        NVidia = Nvidia,
        Lanletra,
        Intel,

        /// <summary>
        /// The processor, as a rendering device.
        /// </summary>
        Cpu
    }
}
