namespace Daldarix.UDrive.Drawing.Interfaces
{
    /// <summary>
    /// Hands out the graphics device the program draws with.
    /// </summary>
    public interface IDeviceManager
    {
        /// <summary>
        /// The device context for a drawing target; null asks for the program's default device.
        /// </summary>
        IDeviceAdapterContext GetDeviceContextForTarget(object target = null);
    }

    /// <summary>
    /// A graphics adapter's device context with the drawing helpers that live with it.
    /// </summary>
    public interface IDeviceAdapterContext
    {
        IDeviceContext DeviceContext { get; }

        /// <summary>
        /// The drawing toolkit of the device.
        /// </summary>
        object ToolKit { get; }

        /// <summary>
        /// Builds the post-processing passes of the device.
        /// </summary>
        object PostProcessingPassGenerator { get; }

        /// <summary>
        /// The device's helper of the given type (for example SurfaceToBitmap).
        /// </summary>
        T Get<T>();
    }
}
