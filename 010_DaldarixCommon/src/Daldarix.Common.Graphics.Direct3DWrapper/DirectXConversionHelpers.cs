using Daldarix.Common.Base.Types;
using SharpDX.Direct3D11;

namespace Daldarix.Common.Graphics.Direct3DWrapper
{
    /// <summary>
    /// Texture settings as Direct3D 11 values (the enums share their values).
    /// </summary>
    public static class DirectXConversionHelpers
    {
        public static TextureAddressMode ToSharpDX(TextureAddress address)
        {
            return (TextureAddressMode)(int)address;
        }

        public static Filter ToSharpDX(TextureFilter filter)
        {
            return (Filter)(int)filter;
        }
    }
}
