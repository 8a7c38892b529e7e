namespace Daldarix.Common.Interfaces.RenderOutputSettings
{
    /// <summary>
    /// The settings of one render job: its capture mode and its sub-settings.
    /// </summary>
    public interface IRenderOutputSettings : IRenderOutputSettingsBase
    {
        RenderOutputCaptureMode CaptureMode { get; set; }

        IRenderOutputAnimationSettings AnimationSettings { get; set; }
        IRenderOutputMediaSettings MediaSettings { get; set; }
        IRenderOutputOutputSettings OutputSettings { get; set; }
        IRenderOutputQualitySettings QualitySettings { get; set; }
        IRenderOutputSizeSettings SizeSettings { get; set; }
        IRenderOutputInteractiveSettings InteractiveSettings { get; set; }

        /// <summary>
        /// The sub-settings of the given kind, or null for an unknown kind.
        /// </summary>
        IRenderOutputSubSettings GetSubSettings(RenderOutputSubSettingsType subSettings);
    }
}
