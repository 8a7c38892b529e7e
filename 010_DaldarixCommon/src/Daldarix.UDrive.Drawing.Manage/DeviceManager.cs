using System;
using System.Collections.Generic;
using Daldarix.UDrive.Drawing.Interfaces;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;

namespace Daldarix.UDrive.Drawing.Manage
{
    /// <summary>
    /// The program's Direct3D 11 device on the default adapter, created when first asked for; every
    /// drawing target shares it. Its assembly also carries the drawing resources (the default
    /// environment Daldarix.UDrive.Drawing.Resources.Environments.PaletteEnv_base.dds).
    /// </summary>
    public class DeviceManager : IDeviceManager, IDisposable
    {
        private readonly Lazy<DeviceAdapterContext> _context;

        public DeviceManager()
        {
            _context = new Lazy<DeviceAdapterContext>(() => new DeviceAdapterContext(GlobalDrawingSettings));
        }

        /// <summary>
        /// The drawing settings of the device, to be had before the device is created.
        /// </summary>
        public IGlobalDrawingSettings GlobalDrawingSettings { get; } = new DrawingSettings();

        public IDeviceAdapterContext GetDeviceContextForTarget(object target = null)
        {
            return _context.Value;
        }

        public void Dispose()
        {
            if (_context.IsValueCreated)
            {
                _context.Value.Dispose();
            }
        }

        /// <summary>
        /// The device with its immediate context, drawing settings and helpers. The drawing toolkit
        /// and post-processing passes belong to the viewport drawing, which sets up none here.
        /// </summary>
        private sealed class DeviceAdapterContext : IDeviceAdapterContext, IDeviceContext, IDisposable
        {
            private readonly Dictionary<Type, object> _helpers = new Dictionary<Type, object>();

            public DeviceAdapterContext(IGlobalDrawingSettings globalDrawingSettings)
            {
                GlobalDrawingSettings = globalDrawingSettings;
                Device = new Device(DriverType.Hardware, DeviceCreationFlags.BgraSupport);
            }

            public event EventHandler DeviceLostEvent;

            public event EventHandler DeviceDisposingEvent;

            public event EventHandler<CleaningVramEventArgs> CleaningVram;

            public IDeviceContext DeviceContext
            {
                get { return this; }
            }

            public object ToolKit
            {
                get { return null; }
            }

            public object PostProcessingPassGenerator
            {
                get { return null; }
            }

            public Device Device { get; }

            public DeviceContext ImmediateContext
            {
                get { return Device.ImmediateContext; }
            }

            public IGlobalDrawingSettings GlobalDrawingSettings { get; }

            /// <summary>
            /// One helper of each type per device, created with its parameterless constructor.
            /// </summary>
            public T Get<T>()
            {
                lock (_helpers)
                {
                    if (!_helpers.TryGetValue(typeof(T), out var helper))
                    {
                        helper = Activator.CreateInstance<T>();
                        _helpers[typeof(T)] = helper;
                    }

                    return (T)helper;
                }
            }

            public void Dispose()
            {
                DeviceDisposingEvent?.Invoke(this, EventArgs.Empty);
                Device.Dispose();
            }
        }

        /// <summary>
        /// The drawing defaults: no post-move accumulation, no texture size rounding.
        /// </summary>
        private sealed class DrawingSettings : IGlobalDrawingSettings
        {
            public bool EnableBandingRemovalNoise { get; set; }

            public bool EnableImageMemoryConservationMode { get; set; }

            public bool ForcePow2Textures
            {
                get { return false; }
            }

            public bool EnablePostMoveAccumulation
            {
                get { return false; }
            }

            public int PostMoveAccumulationFramesPerDraw
            {
                get { return 1; }
            }

            public int PostMoveAccumulationFrameCount
            {
                get { return 0; }
            }

            public float PostMoveAccumulationTimeDelay
            {
                get { return 0f; }
            }
        }
    }
}
