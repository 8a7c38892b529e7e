using System;

namespace Daldarix.UDrive.Drawing.Interfaces
{
    /// <summary>
    /// Raised when the frame queue draws its controls.
    /// </summary>
    public class FrameDrawArgs : EventArgs
    {
    }
}
