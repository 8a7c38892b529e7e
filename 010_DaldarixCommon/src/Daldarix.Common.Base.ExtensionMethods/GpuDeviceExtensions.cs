using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using Daldarix.Common.Base.Types.Interfaces;

namespace Daldarix.Common.Base.ExtensionMethods
{
    /// <summary>
    /// GPU device lists, and their form in the user settings: one string per device, "id:enabled"
    /// (for example "0:True").
    /// </summary>
    public static class GpuDeviceExtensions
    {
        /// <summary>
        /// A copy of the list with copies of its devices; null stays null.
        /// </summary>
        public static List<IGpuDevice> DeepClone(this List<IGpuDevice> devices)
        {
            return devices?.Select(device => device is GpuDevice gpu
                ? new GpuDevice
                {
                    Id = gpu.Id,
                    Name = gpu.Name,
                    MemorySize = gpu.MemorySize,
                    IsEnabled = gpu.IsEnabled,
                    CudaComputeCapabilityMajor = gpu.CudaComputeCapabilityMajor
                }
                : device).ToList();
        }

        /// <summary>
        /// Whether both lists hold the same devices (by id) in the same order and enabled alike; two
        /// null lists are equal.
        /// </summary>
        public static bool AreEqual(this List<IGpuDevice> devices, List<IGpuDevice> other)
        {
            if (devices == null || other == null)
            {
                return devices == other;
            }

            return devices.Count == other.Count
                && devices.Zip(other, (a, b) => a.Id == b.Id && a.IsEnabled == b.IsEnabled).All(same => same);
        }

        /// <summary>
        /// The device with the id, or null.
        /// </summary>
        public static IGpuDevice FindGpuById(this List<IGpuDevice> devices, uint id)
        {
            return devices?.FirstOrDefault(device => device.Id == id);
        }

        /// <summary>
        /// The devices stored in the user settings; an empty list for a null collection.
        /// </summary>
        public static List<IGpuDevice> FromStringCollection(this StringCollection strings)
        {
            var devices = new List<IGpuDevice>();
            if (strings == null)
            {
                return devices;
            }

            foreach (var text in strings)
            {
                var parts = text.Split(':');
                devices.Add(new GpuDevice
                {
                    Id = uint.Parse(parts[0], CultureInfo.InvariantCulture),
                    IsEnabled = bool.Parse(parts[1])
                });
            }

            return devices;
        }

        public static IEnumerable<IGpuDevice> EnabledGpus(this IEnumerable<IGpuDevice> devices)
        {
            return devices.Where(device => device.IsEnabled);
        }
    }
}
