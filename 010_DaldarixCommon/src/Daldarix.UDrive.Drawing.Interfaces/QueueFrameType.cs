namespace Daldarix.UDrive.Drawing.Interfaces
{
    /// <summary>
    /// Why a frame was queued; for every reason but Normal a draw controller redraws even an unchanged image.
    /// </summary>
    public enum QueueFrameType
    {
        InitialDraw,
        SelectionChanged,
        SelectionChangedWithVisibleObjects,

        /// <summary>
        /// A new frame may be there to show.
        /// </summary>
        Normal
    }
}
