namespace Daldarix.Common.Interfaces.RenderOutputSettings
{
    /// <summary>
    /// What a render job captures; the name is stored in settings files. Animation is the
    /// default of new settings.
    /// </summary>
    public enum RenderOutputCaptureMode
    {
        Animation
    }

    /// <summary>
    /// The kinds of sub-settings a render output settings object holds.
    /// </summary>
    public enum RenderOutputSubSettingsType
    {
        Media,
        Size,
        Quality,
        Output,
        Animation,
        Interactive
    }
}
