namespace Daldarix.Common.Interfaces.System
{
    // The member names are stored in render output settings files.

    /// <summary>
    /// Where a render job runs; Local (this machine) is the default of new settings.
    /// </summary>
    public enum RenderLocation
    {
        Local
    }

    /// <summary>
    /// The application that runs a render job; Default is the value of new settings.
    /// </summary>
    public enum RenderApplication
    {
        Default
    }

    /// <summary>
    /// How a frame is split into tiles; Space is the default and the behaviour of older data.
    /// </summary>
    public enum TilingStrategy
    {
        Space
    }
}
