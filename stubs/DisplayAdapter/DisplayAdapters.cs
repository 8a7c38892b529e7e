// Stand-in for the display driver's adapter query: the graphics adapters of the machine with
// their locally unique ids, memory, vendor and CUDA compute capability. This machine has no GPU,
// so the query reports one stand-in adapter.
using System;
using System.Collections.Generic;

namespace DisplayAdapter
{
    /// <summary>
    /// A graphics adapter as the display driver describes it.
    /// </summary>
    public sealed class AdapterInfo
    {
        public AdapterInfo(string description, long luid, long dedicatedVideoMemory, int vendorId, Version cudaComputeCapability)
        {
            Description = description;
            Luid = luid;
            DedicatedVideoMemory = dedicatedVideoMemory;
            VendorId = vendorId;
            CudaComputeCapability = cudaComputeCapability;
        }

        public string Description { get; }

        /// <summary>
        /// The locally unique id that every graphics API reports for this adapter.
        /// </summary>
        public long Luid { get; }

        /// <summary>
        /// Dedicated video memory in bytes.
        /// </summary>
        public long DedicatedVideoMemory { get; }

        /// <summary>
        /// The PCI vendor id (see <see cref="DisplayAdapters.NvidiaVendorId"/>).
        /// </summary>
        public int VendorId { get; }

        /// <summary>
        /// The CUDA compute capability; null for an adapter without CUDA.
        /// </summary>
        public Version CudaComputeCapability { get; }
    }

    /// <summary>
    /// The adapter query of the display driver.
    /// </summary>
    public static class DisplayAdapters
    {
        public const int NvidiaVendorId = 0x10DE;

        private static readonly AdapterInfo[] Adapters =
        {
            new AdapterInfo("Stand-in GPU", 0x0000_0001_0000_D3E1L, 8L * 1024 * 1024 * 1024, NvidiaVendorId, new Version(8, 6))
        };

        /// <summary>
        /// The adapters of the machine, in the driver's order.
        /// </summary>
        public static IReadOnlyList<AdapterInfo> Query()
        {
            return Adapters;
        }
    }
}
