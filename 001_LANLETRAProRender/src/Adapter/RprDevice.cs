/*
 * Describes the GPUs available to the renderer and tracks which of them are enabled. Each
 * RprDevice holds one GPU's info, its creation flag, its post-processing device id and whether it
 * supports hardware ray tracing. RprDevices numbers the devices from 1 in list order and keeps the
 * enabled ids in a separate set. AsGpuDevices combines the two into device descriptions that carry
 * each GPU's enabled state.
 */
using static FireRender.LANLETRA.RenderEngine.Core.Rpr;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Base.Types.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace LANLETRA.ProRender.Adapter
{
    /// <summary>
    /// Encapsulates capabilities of LANLETRA Rpr device
    /// </summary>
    internal class RprDevice
    {
        public IGpuInfo GpuInfo { get; }

        public CreationFlags Flag { get; }

        public uint RprPpDeviceId { get; }

        public bool SupportHardwareRayTracing { get; set; }

        public RprDevice(IGpuInfo gpuInfo, CreationFlags flag, uint rprppDeviceId, bool supportHardwareRayTracing)
        {
            GpuInfo = gpuInfo;
            Flag = flag;
            RprPpDeviceId = rprppDeviceId;
            SupportHardwareRayTracing = supportHardwareRayTracing;
        }

        public IGpuDevice AsGpuDevice(uint id, bool enabled)
        {
            // Memory size and name come from GpuInfo, while the id and enabled state come from the
            // caller, because a device does not store its own position or whether it is enabled.
            return new GpuDevice
            {
                Id = id,
                MemorySize = GpuInfo.DedicatedVideoMemory,
                Name = GpuInfo.Description,
                IsEnabled = enabled
            };
        }
    }

    /// <summary>
    /// Encapsulates RPR GPU 
    /// </summary>
    internal class RprDevices
    {
        public List<uint> GPUIds { get; }

        public List<RprDevice> GPUs { get; }
        
        /// <summary>
        /// A new dictionary is built on every read, so changing the returned dictionary does not
        /// change which GPUs are enabled.
        /// </summary>
        public Dictionary<uint, RprDevice> EnabledGPUs => _enabledGPUs.ToDictionary(id => id, id => GetGPUById(id));

        /// <summary>
        /// Stored as a set, so enabling an id twice keeps a single entry.
        /// </summary>
        private readonly HashSet<uint> _enabledGPUs = new HashSet<uint>();

        public RprDevices(List<RprDevice> gpus)
        {
            GPUs = gpus;
            // Ids are 1-based: three GPUs get ids 1, 2 and 3, and id n refers to GPUs[n - 1].
            GPUIds = Enumerable.Range(1, gpus.Count).Select(x => (uint)x).ToList();
        }

        public bool HasGPU(uint id)
        {
            return GPUIds.Contains(id);
        }

        public RprDevice GetGPUById(uint id)
        {
            // Turns the 1-based id back into a list index; for id 0 or an id above the count, the
            // list indexer throws ArgumentOutOfRangeException.
            return GPUs[(int)id - 1];
        }

        public bool IsGpuEnabled(uint id)
        {
            return _enabledGPUs.Contains(id);
        }

        public void EnableGPU(uint id)
        {
            // The id is not checked against GPUIds here.
            _enabledGPUs.Add(id);
        }

        public void EnableGPUs(IEnumerable<uint> ids)
        {
            _enabledGPUs.UnionWith(ids);
        }

        public void EnableAllGPUs()
        {
            // Ids that are already enabled stay enabled.
            _enabledGPUs.UnionWith(GPUIds);
        }

        public void DisableGPU(uint id)
        {
            _enabledGPUs.Remove(id);
        }

        public void DisableAllDevices()
        {
            _enabledGPUs.Clear();
        }

        public List<IGpuDevice> AsGpuDevices()
        {
            List<IGpuDevice> devices = new List<IGpuDevice>();

            // Walks the ids in order, so the result lists GPUs in the same order as GPUs.
            foreach (uint gpuId in GPUIds)
            {
                RprDevice gpu = GetGPUById(gpuId);
                devices.Add(gpu.AsGpuDevice(gpuId, IsGpuEnabled(gpuId)));
            }

            return devices;
        }
    }
}
