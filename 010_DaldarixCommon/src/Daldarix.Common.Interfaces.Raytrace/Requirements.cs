using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.Common.Interfaces.Raytrace
{
    /// <summary>
    /// What a renderer's requirement is about. Each renderer lists its own kinds.
    /// </summary>
    public enum RequirementType
    {
        // ProRender
        NvidiaComputeCapability,
        NvidiaForceCudaUnified,
        NvidiaDriverActiveCudaContext,
        NvidiaDriverDiscardVidMemory,
        NvidiaSmallerPatchSimT,
        NvidiaShaderCount,
        NvidiaWaveCount,
        NvidiaWaveWidth,
        RadeonDriverVersion,
        RadeonForceCudaUnified,
        RadeonMaxTextureDimension,
        DirectX11FeatureLevel,
        SystemMemoryMb,
        RenderingDriver,
        CudaComputeCapability,

        // Stellar
        Cpu,
        Cuda,
        CudaRealtimeGI,
        OptiXVersion,
        OptiXK40,
        RadeonVersion,
        SyclVersion,
        SYCLDeviceHasNativeFP16,
        DX11,
        CuTexIntrinsic,
        OpenCLVersion,
        OpenCLLanletraProVersion,
        KnownBadDriver,
        AssetUploadServiceVersion,
        RadeonAdrenalinVersion
    }

    /// <summary>
    /// How well a device meets a requirement.
    /// </summary>
    public enum CapabilityLevel
    {
        NotSupported,
        Unsupported = NotSupported,

        /// <summary>
        /// Not met, but the renderer works without it.
        /// </summary>
        OptionalSupported,
        Supported
    }

    /// <summary>
    /// One requirement of a renderer for one device: the value it needs and the value the device has
    /// (an int, a <see cref="Version"/> or a bool).
    /// </summary>
    public class RequirementEntry
    {
        public RequirementEntry(RequirementType type, object requiredValue, object actualValue)
        {
            Type = type;
            RequiredValue = requiredValue;
            RequiredValueStr = requiredValue?.ToString();
            ActualValue = actualValue;
        }

        public RequirementType Type { get; }

        public object RequiredValue { get; set; }

        /// <summary>
        /// The required value as shown to the user.
        /// </summary>
        public string RequiredValueStr { get; set; }

        /// <summary>
        /// The device's value; null when unknown.
        /// </summary>
        public object ActualValue { get; set; }
    }

    /// <summary>
    /// Compares a requirement entry's actual value with its required value.
    /// </summary>
    public static class RequirementChecker
    {
        /// <summary>
        /// Supported when the actual number is at least the required one.
        /// </summary>
        public static CapabilityLevel CheckInt32(RequirementEntry entry)
        {
            if (entry.ActualValue == null || entry.RequiredValue == null)
            {
                return CapabilityLevel.NotSupported;
            }

            return Convert.ToInt32(entry.ActualValue) >= Convert.ToInt32(entry.RequiredValue) ? CapabilityLevel.Supported : CapabilityLevel.NotSupported;
        }

        /// <summary>
        /// Supported when the actual version is at least the required one.
        /// </summary>
        public static CapabilityLevel CheckVersion(RequirementEntry entry)
        {
            var actual = entry.ActualValue as Version ?? (entry.ActualValue is string a && Version.TryParse(a, out var av) ? av : null);
            var required = entry.RequiredValue as Version ?? (entry.RequiredValue is string r && Version.TryParse(r, out var rv) ? rv : null);
            if (actual == null || required == null)
            {
                return CapabilityLevel.NotSupported;
            }

            return actual.CompareTo(required) >= 0 ? CapabilityLevel.Supported : CapabilityLevel.NotSupported;
        }

        /// <summary>
        /// Supported when the actual flag equals the required one.
        /// </summary>
        public static CapabilityLevel CheckBoolean(RequirementEntry entry)
        {
            if (entry.ActualValue is bool actual && entry.RequiredValue is bool required)
            {
                return actual == required ? CapabilityLevel.Supported : CapabilityLevel.NotSupported;
            }

            return CapabilityLevel.NotSupported;
        }
    }

    /// <summary>
    /// A renderer's requirements for every GPU of the machine. A renderer derives from it and lists
    /// its entries for one GPU; <see cref="Create{T}"/> fills them for the GPUs the system reports.
    /// </summary>
    public abstract class AllRequirements
    {
        protected AllRequirements()
        {
            GpuRequirements = new Dictionary<IGpuInfo, List<RequirementEntry>>();
        }

        public Dictionary<IGpuInfo, List<RequirementEntry>> GpuRequirements { get; }

        public static T Create<T>(ISystemInfo systemInfo) where T : AllRequirements, new()
        {
            var requirements = new T();
            foreach (var gpu in systemInfo?.GpuInfoList ?? Enumerable.Empty<IGpuInfo>())
            {
                requirements.GpuRequirements[gpu] = requirements.CreateGpuRequirements(gpu, systemInfo).ToList();
            }

            return requirements;
        }

        /// <summary>
        /// The renderer's requirement entries for <paramref name="gpu"/>, with the values the GPU and
        /// the system have.
        /// </summary>
        protected abstract IEnumerable<RequirementEntry> CreateGpuRequirements(IGpuInfo gpu, ISystemInfo systemInfo);
    }
}
