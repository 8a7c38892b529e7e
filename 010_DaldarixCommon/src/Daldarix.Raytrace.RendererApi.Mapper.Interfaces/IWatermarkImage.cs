using Daldarix.Exchange.Imaging.Types;

namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
    /// <summary>
    /// The watermark stamped on rendered images; null when none is required.
    /// </summary>
    public interface IWatermarkImage
    {
        Image Watermark { get; }
    }
}
