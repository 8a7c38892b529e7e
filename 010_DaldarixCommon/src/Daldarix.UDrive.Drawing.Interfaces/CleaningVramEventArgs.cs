using System;

namespace Daldarix.UDrive.Drawing.Interfaces
{
    /// <summary>
    /// Which video memory a device is about to free.
    /// </summary>
    public class CleaningVramEventArgs : EventArgs
    {
        public bool CleanSwapChains { get; }

        public bool CleanRenderTargetData { get; }
    }
}
