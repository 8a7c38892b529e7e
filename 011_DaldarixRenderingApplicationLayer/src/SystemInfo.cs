/*
 * Reports the machine's graphics adapters and whether the processor has AVX2, each computed once
 * on first use through Lazy and then cached. Each adapter from the query becomes an immutable
 * GpuInfo, or a CudaGpuInfo when it carries a CUDA compute capability, and its vendor id becomes a
 * GpuVendor. AVX2 comes from /proc/cpuinfo where that file exists, and otherwise from the Windows
 * processor feature query.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.System;
using DisplayAdapter;

namespace Daldarix.Rendering.ApplicationLayer
{
    /// <summary>
    /// The machine's graphics adapters, as the display driver reports them, and its processor.
    /// </summary>
    public class SystemInfo : ISystemInfo
    {
        /// <summary>
        /// VendorOf recognises only these three ids; any other id maps to GpuVendor.Unknown.
        /// </summary>
        private const int NvidiaVendorId = 0x10DE;
        private const int LanletraVendorId = 0x1002;
        private const int IntelVendorId = 0x8086;

        // IsProcessorFeaturePresent's id for AVX2.
        private const int ProcessorFeatureAvx2 = 40;

        /// <summary>
        /// Lazy with a factory runs the factory once, even under concurrent access. If the adapter
        /// query throws, that exception is cached and rethrown on every later access.
        /// </summary>
        private readonly Lazy<List<IGpuInfo>> _gpuInfoList;
        private readonly Lazy<bool> _supportsAvx2;

        public SystemInfo()
        {
            _gpuInfoList = new Lazy<List<IGpuInfo>>(() => DisplayAdapters.Query().Select(ToGpuInfo).ToList());
            _supportsAvx2 = new Lazy<bool>(DetectAvx2);
        }

        public IEnumerable<IGpuInfo> GpuInfoList
        {
            get { return _gpuInfoList.Value; }
        }

        public long MaxGpuMemory
        {
            // DefaultIfEmpty(0L) makes a machine with no adapters report 0 instead of Max
            // throwing. With adapters reporting 8192 and 2048, the result is 8192.
            get { return _gpuInfoList.Value.Select(gpu => gpu.DedicatedVideoMemory).DefaultIfEmpty(0L).Max(); }
        }

        public bool HasCudaGpus
        {
            get { return _gpuInfoList.Value.OfType<ICudaGpuInfo>().Any(); }
        }

        public bool SupportsAvx2
        {
            get { return _supportsAvx2.Value; }
        }

        private static IGpuInfo ToGpuInfo(AdapterInfo adapter)
        {
            var vendor = VendorOf(adapter.VendorId);
            // A non-null compute capability is what makes HasCudaGpus true for this adapter.
            if (adapter.CudaComputeCapability != null)
            {
                return new CudaGpuInfo(adapter.Description, adapter.Luid, adapter.DedicatedVideoMemory, vendor, adapter.CudaComputeCapability);
            }

            return new GpuInfo(adapter.Description, adapter.Luid, adapter.DedicatedVideoMemory, vendor);
        }

        private static GpuVendor VendorOf(int vendorId)
        {
            switch (vendorId)
            {
                case NvidiaVendorId: return GpuVendor.Nvidia;
                case LanletraVendorId: return GpuVendor.Lanletra;
                case IntelVendorId: return GpuVendor.Intel;
                default: return GpuVendor.Unknown;
            }
        }

        /// <summary>
        /// The processor flags on Linux, the processor feature query on Windows.
        /// </summary>
        private static bool DetectAvx2()
        {
            const string cpuInfo = "/proc/cpuinfo";
            if (File.Exists(cpuInfo))
            {
                // Any flags line counts, and a token must equal "avx2" exactly. For example,
                // "flags\t: fpu avx2 bmi2" splits on spaces and tabs into tokens that include
                // "avx2", so the result is true.
                return File.ReadLines(cpuInfo)
                    .Where(line => line.StartsWith("flags", StringComparison.Ordinal))
                    .Any(line => line.Split(' ', '\t').Contains("avx2"));
            }

            // Where the native library or its entry point is missing, the call throws instead of
            // returning, and AVX2 is then reported absent.
            try
            {
                return IsProcessorFeaturePresent(ProcessorFeatureAvx2);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                return false;
            }
        }

        [DllImport("kernel32.dll")]
        private static extern bool IsProcessorFeaturePresent(int processorFeature);

        private class GpuInfo : IGpuInfo
        {
            public GpuInfo(string description, long luid, long dedicatedVideoMemory, GpuVendor vendor)
            {
                Description = description;
                Luid = luid;
                DedicatedVideoMemory = dedicatedVideoMemory;
                Vendor = vendor;
            }

            public string Description { get; }

            public long Luid { get; }

            public long DedicatedVideoMemory { get; }

            public GpuVendor Vendor { get; }
        }

        private class CudaGpuInfo : GpuInfo, ICudaGpuInfo
        {
            public CudaGpuInfo(string description, long luid, long dedicatedVideoMemory, GpuVendor vendor, Version cudaComputeCapability)
                : base(description, luid, dedicatedVideoMemory, vendor)
            {
                CudaComputeCapability = cudaComputeCapability;
            }

            public Version CudaComputeCapability { get; }
        }
    }
}
