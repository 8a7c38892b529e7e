namespace Daldarix.Common.Interfaces.Draw
{
    /// <summary>
    /// Pixel format of an offscreen drawing target.
    /// </summary>
    public enum Format
    {
        B8G8R8A8
    }
}
