namespace Daldarix.Common.Base.Types.Interfaces
{
    /// <summary>
    /// A GPU a renderer can use, by the renderer's own id.
    /// </summary>
    public interface IGpuDevice
    {
        uint Id { get; }

        bool IsEnabled { get; set; }

        /// <summary>
        /// The major CUDA compute capability (0 for a GPU without CUDA).
        /// </summary>
        int CudaComputeCapabilityMajor { get; }
    }

    public class GpuDevice : IGpuDevice
    {
        public uint Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The dedicated memory in bytes.
        /// </summary>
        public long MemorySize { get; set; }

        public bool IsEnabled { get; set; }

        public int CudaComputeCapabilityMajor { get; set; }
    }
}
