using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Daldarix.Common.Interfaces.RenderOutputSettings
{
    /// <summary>
    /// One group of render output settings; it writes itself to XML and to binary data.
    /// </summary>
    public interface IRenderOutputSubSettings : IRenderOutputSettingsBase, IXmlSerializable, ISerializable
    {
    }

    public interface IRenderOutputAnimationSettings : IRenderOutputSubSettings
    {
    }

    public interface IRenderOutputMediaSettings : IRenderOutputSubSettings
    {
    }

    public interface IRenderOutputOutputSettings : IRenderOutputSubSettings
    {
    }

    public interface IRenderOutputQualitySettings : IRenderOutputSubSettings
    {
    }

    public interface IRenderOutputInteractiveSettings : IRenderOutputSubSettings
    {
    }

    /// <summary>
    /// The reference frame of the output in pixels.
    /// </summary>
    public interface IRenderOutputSizeSettings : IRenderOutputSubSettings
    {
        uint ReferenceWidthPixels { get; set; }
        uint ReferenceHeightPixels { get; set; }
    }
}
