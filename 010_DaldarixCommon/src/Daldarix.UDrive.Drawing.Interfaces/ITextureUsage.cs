namespace Daldarix.UDrive.Drawing.Interfaces
{
    /// <summary>
    /// A texture that drawing code binds to a shader slot, built on the device when first used.
    /// </summary>
    public interface ITextureUsage
    {
    }
}
