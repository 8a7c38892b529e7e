using System;
using SharpDX.Direct3D11;

namespace Daldarix.UDrive.Drawing.Interfaces
{
    /// <summary>
    /// A Direct3D 11 device with its immediate context, its drawing settings and the helpers
    /// that live with it.
    /// </summary>
    public interface IDeviceContext
    {
        Device Device { get; }

        DeviceContext ImmediateContext { get; }

        IGlobalDrawingSettings GlobalDrawingSettings { get; }

        event EventHandler DeviceLostEvent;

        event EventHandler DeviceDisposingEvent;

        event EventHandler<CleaningVramEventArgs> CleaningVram;
    }
}
