namespace Daldarix.UDrive.Drawing.Interfaces
{
    /// <summary>
    /// The part-splitting tool's state in the viewport.
    /// </summary>
    public interface IPartSplittingViewportData
    {
        bool Enabled { get; }
    }
}
