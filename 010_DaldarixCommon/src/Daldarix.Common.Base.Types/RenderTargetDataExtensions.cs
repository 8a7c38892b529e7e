using System;
using Daldarix.Common.Interfaces.Raytrace;

namespace Daldarix.Common.Base.Types
{
    /// <summary>
    /// The first canvas and layer form of <see cref="IRenderTargetData.GetData"/>.
    /// </summary>
    public static class RenderTargetDataExtensions
    {
        public static IntPtr GetData(this IRenderTargetData data)
        {
            return data.GetData(0, 0);
        }
    }
}
