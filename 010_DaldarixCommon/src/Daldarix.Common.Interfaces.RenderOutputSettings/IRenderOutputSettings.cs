namespace Daldarix.Common.Interfaces.RenderOutputSettings
{
    /// <summary>
    /// The settings of one render job: its capture mode and its sub-settings.
    /// </summary>
    public interface IRenderOutputSettings : IRenderOutputSettingsBase
    {
        IRenderOutputSizeSettings SizeSettings { get; set; }
    }
}
