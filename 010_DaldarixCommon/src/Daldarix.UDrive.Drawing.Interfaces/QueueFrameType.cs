namespace Daldarix.UDrive.Drawing.Interfaces
{
    /// <summary>
    /// Why a frame was queued; some draw controllers redraw an unchanged image only for these.
    /// </summary>
    public enum QueueFrameType
    {
        InitialDraw,
        SelectionChanged,
        SelectionChangedWithVisibleObjects
    }
}
