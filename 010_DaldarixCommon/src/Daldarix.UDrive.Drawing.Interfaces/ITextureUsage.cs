using Daldarix.Common.Base.Types;

namespace Daldarix.UDrive.Drawing.Interfaces
{
    /// <summary>
    /// A texture that drawing code binds to a shader slot, built on the device when first used.
    /// </summary>
    public interface ITextureUsage
    {
        TextureOperations TextureOperations { get; }

        TextureSettings TextureSettings { get; }

        bool IsUsableTexture();

        void BuildTexture(IDeviceContext deviceContext);

        void ActivateTexture(IDeviceContext deviceContext, int textureslot, int samplerslot);
    }
}
