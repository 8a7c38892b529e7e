namespace Daldarix.UDrive.Drawing.Interfaces
{
    /// <summary>
    /// What a frame draws and how; the drawing manager runs it.
    /// </summary>
    public interface IDrawingStrategy
    {
        /// <summary>
        /// Draws the frame with the device context the drawing manager set on it.
        /// </summary>
        void Draw(BaseFrameContext frameContext);
    }
}
