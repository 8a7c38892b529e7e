using System;

namespace Daldarix.UDrive.Drawing.Interfaces
{
    /// <summary>
    /// Which video memory a device is about to free.
    /// </summary>
    public class CleaningVramEventArgs : EventArgs
    {
        public CleaningVramEventArgs(bool cleanSwapChains, bool cleanRenderTargetData)
        {
            CleanSwapChains = cleanSwapChains;
            CleanRenderTargetData = cleanRenderTargetData;
        }

        public bool CleanSwapChains { get; }

        public bool CleanRenderTargetData { get; }
    }
}
