/*
 * Holds the devices and engine options a renderer uses and compares them by value. Equals checks
 * the CPU settings, the shaders path, the GPU devices in order and the options in order.
 * GetHashCode draws only on the CPU load, the two flags and each GPU's id and enabled state. Clone
 * makes new GpuDevice objects but shares any other device implementation.
 */
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Types.Interfaces;

namespace Daldarix.Common.Interfaces.Raytrace.Data
{
    /// <summary>
    /// The devices a renderer API uses and its engine options; compared by value.
    /// </summary>
    public class Configuration
    {
        public Configuration()
        {
            // By default the renderer may use the whole CPU, and the GPU list starts empty rather
            // than null.
            CpuLoad = 1f;
            GpuDevices = new List<IGpuDevice>();
        }

        /// <summary>
        /// The share of the CPU the renderer may use, 0 to 1.
        /// </summary>
        public float CpuLoad { get; set; }

        public bool CpuEnabled { get; set; }

        /// <summary>
        /// Whether the renderer looks for GPUs itself (replacing <see cref="GpuDevices"/>).
        /// </summary>
        public bool GpuDetectionEnabled { get; set; }

        public List<IGpuDevice> GpuDevices { get; set; }

        /// <summary>
        /// Where the renderer finds its shaders.
        /// </summary>
        public string ShadersPath { get; set; }

        /// <summary>
        /// Engine options by name; may be null.
        /// </summary>
        public IEnumerable<KeyValuePair<string, object>> RendererOptions { get; set; }

        /// <summary>
        /// A copy with its own GPU list and devices.
        /// </summary>
        public Configuration Clone()
        {
            // The option pairs are copied into a new list, but their object values are the same
            // references. A null device list stays null.
            return new Configuration
            {
                CpuLoad = CpuLoad,
                CpuEnabled = CpuEnabled,
                GpuDetectionEnabled = GpuDetectionEnabled,
                GpuDevices = GpuDevices?.Select(CloneDevice).ToList(),
                ShadersPath = ShadersPath,
                RendererOptions = RendererOptions?.ToList()
            };
        }

        public override bool Equals(object obj)
        {
            var other = obj as Configuration;
            if (other == null)
            {
                return false;
            }

            // CpuLoad is compared with exact float equality, so 0.5f and 0.50001f differ.
            return CpuLoad == other.CpuLoad
                && CpuEnabled == other.CpuEnabled
                && GpuDetectionEnabled == other.GpuDetectionEnabled
                && ShadersPath == other.ShadersPath
                && SameDevices(GpuDevices, other.GpuDevices)
                && SameOptions(RendererOptions, other.RendererOptions);
        }

        public override int GetHashCode()
        {
            // With both flags set, the start is CpuLoad's hash ^ 1 ^ 2; the shaders path and
            // options are left out.
            var hash = CpuLoad.GetHashCode() ^ (CpuEnabled ? 1 : 0) ^ (GpuDetectionEnabled ? 2 : 0);
            foreach (var gpu in GpuDevices ?? Enumerable.Empty<IGpuDevice>())
            {
                // Multiplying by 397 at each step makes the same devices in another order hash
                // differently.
                hash = (hash * 397) ^ (int)gpu.Id ^ (gpu.IsEnabled ? 0x1000 : 0);
            }

            return hash;
        }

        private static IGpuDevice CloneDevice(IGpuDevice device)
        {
            var gpu = device as GpuDevice;
            if (gpu == null)
            {
                // A device of another type is shared with the clone, not copied.
                return device;
            }

            return new GpuDevice
            {
                Id = gpu.Id,
                Name = gpu.Name,
                MemorySize = gpu.MemorySize,
                IsEnabled = gpu.IsEnabled,
                CudaComputeCapabilityMajor = gpu.CudaComputeCapabilityMajor
            };
        }

        private static bool SameDevices(List<IGpuDevice> a, List<IGpuDevice> b)
        {
            if (a == null || b == null)
            {
                // Two null lists are equal; one null and one list are not.
                return a == b;
            }

            // Only Id and IsEnabled are compared, position by position, so devices differing in
            // name or memory count as the same.
            return a.Count == b.Count && a.Zip(b, (x, y) => x.Id == y.Id && x.IsEnabled == y.IsEnabled).All(same => same);
        }

        private static bool SameOptions(IEnumerable<KeyValuePair<string, object>> a, IEnumerable<KeyValuePair<string, object>> b)
        {
            if (a == null || b == null)
            {
                return a == b;
            }

            // Pairs are compared in order, so the same options in another order are unequal.
            return a.SequenceEqual(b);
        }
    }
}
