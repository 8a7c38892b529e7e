namespace Daldarix.UDrive.Drawing.Interfaces
{
    /// <summary>
    /// What a frame draws and how; the drawing manager runs it.
    /// </summary>
    public interface IDrawingStrategy
    {
    }
}
