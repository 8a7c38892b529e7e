/*
 * Holds the Stellar renderer's device settings (device type, thread count and the configuration's
 * GPU list) and converts them into a StellarDeviceConfig struct that carries GPU ids through an
 * unmanaged pointer. Enabling or disabling a GPU through SetGpuState also moves DeviceType between
 * Cpu and Mixed, so the type keeps pace with the GPU selection. Equality and hashing compare
 * device type, thread count and Configuration by value. Clone deep-copies the GPU list, so
 * toggling GPUs on a clone does not change the original.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Base.Types.Interfaces;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace Daldarix.Raytrace.Stellar.Adapter.Api
{
    public class StellarVizConfig
    {
        public Configuration Configuration { get; set; }
        
        public StellarDeviceType DeviceType { get; set; }

        public bool IsCpuEnabled => DeviceType == StellarDeviceType.Cpu;

        public float ThreadCount { get; set; }

        /// <summary>
        /// Only the first GPU with a matching id is toggled, and an unknown id changes no GPU.
        /// Afterwards a Cpu type with any enabled GPU becomes Mixed, and a non-Cpu type with no
        /// enabled GPU falls back to Cpu. Other combinations, such as Mixed with GPUs still
        /// enabled, keep their type.
        /// </summary>
        public void SetGpuState(uint id, bool enable)
        {
            foreach (var gpu in Configuration.GpuDevices.Cast<GpuDevice>().Where(gpu => gpu.Id == id))
            {
                gpu.IsEnabled = enable;
                break;
            }
            
            var hasEnabledGpu = EnabledGpus.Any();
            if (hasEnabledGpu && IsCpuEnabled)
                DeviceType = StellarDeviceType.Mixed;
            else if (!hasEnabledGpu && !IsCpuEnabled)
                DeviceType = StellarDeviceType.Cpu;
        }

        public IGpuDevice GetGpu(uint id)
        {
            return Configuration.GpuDevices.FindGpuById(id);
        }

        public List<IGpuDevice> GetGpus()
        {
            return Configuration.GpuDevices;
        }

        public bool GetGpuState(uint id)
        {
            return GetGpu(id)?.IsEnabled ?? false;
        }

        /// <summary>
        /// Both yield null rather than an empty sequence when GpuDevices is null; GetManagedConfig
        /// turns that into an empty array.
        /// </summary>
        public IEnumerable<IGpuDevice> EnabledGpus => Configuration.GpuDevices?.Where(g => g.IsEnabled);

        public IEnumerable<uint> EnabledGpuIds => EnabledGpus?.Select(g => g.Id);

        public int GetNumberOfGpus()
        {
            return Configuration.GpuDevices?.Count() ?? 0;
        }

        /// <summary>
        /// Returns 0 only when there is no GPU list; an index outside the list throws from
        /// ElementAt.
        /// </summary>
        public uint GetGpuIdByIndex(int index)
        {
            return Configuration.GpuDevices?.ElementAt(index).Id ?? 0;
        }

        public unsafe StellarDeviceConfig GetManagedConfig()
        {
            var ret = new StellarDeviceConfig();
            
            var gpuIds = EnabledGpuIds?.Select(id => (int)id).ToArray() ?? [];
            
            ret.Type = DeviceType;
            ret.GpuCount = gpuIds.Length;

            // Counts strictly between 0 and 1 are raised to 1. Other values are rounded by
            // Convert.ToInt32 to the nearest integer with ties to even, so 2.5 gives 2 and 0 stays
            // 0.
            ret.ThreadCount = ThreadCount is > 0 and < 1 ? 1 : Convert.ToInt32(ThreadCount);
            if (ret.GpuCount > 0)
            {
                // Four bytes per int id. The block is not freed here, so it stays with whoever
                // receives the returned struct. With no enabled GPUs, GpuIDs keeps its default.
                var unmanagedArrayPointer = Marshal.AllocHGlobal(4 * ret.GpuCount);
                Marshal.Copy(gpuIds, 0, unmanagedArrayPointer, ret.GpuCount);
                ret.GpuIDs = (int*)unmanagedArrayPointer;
            }

            return ret;
        }
        
        public bool ValueEquals(StellarVizConfig other)
        {
            if (ReferenceEquals(this, other))
                return true;
 
            if (other is null)
                return false;
 
            if (DeviceType != other.DeviceType)
                return false;
 
            if (!MathHelpers.FloatingEqual(ThreadCount, other.ThreadCount))
                return false;

            if (!Equals(Configuration, other.Configuration))
                return false;

            return true;
        }
 
        public static bool operator ==(StellarVizConfig c1, StellarVizConfig c2)
        {
            if (ReferenceEquals(c1, c2))
                return true;
            
            if (c1 is null || c2 is null)
                return false;
 
            return c1.ValueEquals(c2);
        }
        
        public static bool operator !=(StellarVizConfig c1, StellarVizConfig c2) => !(c1 == c2);
        
        public override bool Equals(object obj) => obj is StellarVizConfig other && ValueEquals(other);
 
        /// <summary>
        /// Mixes the same three values that ValueEquals compares, so equal configs hash alike as
        /// long as Configuration's hash agrees with its Equals.
        /// </summary>
        public override int GetHashCode() => (((unchecked(17 * 23) + DeviceType.GetHashCode()) * 23 + ThreadCount.GetHashCode()) * 23 + Configuration.GetHashCode());

        public StellarVizConfig Clone()
        {
            var clone = (StellarVizConfig)MemberwiseClone();
            clone.Configuration = Configuration.Clone();
            // The GPU devices are deep-cloned separately so that SetGpuState on the clone does not
            // flip the original's devices.
            clone.Configuration.GpuDevices = Configuration.GpuDevices.DeepClone();
            return clone;
        }
    }
}
