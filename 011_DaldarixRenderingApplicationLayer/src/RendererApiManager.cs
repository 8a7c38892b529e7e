using System;
using System.IO;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.System;
using Daldarix.Raytrace.RendererApi.Mapper.Mappers;
using Daldarix.Raytrace.Stellar.Adapter.Api;
using Daldarix.UDrive.Drawing.Interfaces;
using LANLETRA.ProRender.Adapter;

namespace Daldarix.Rendering.ApplicationLayer
{
    /// <summary>
    /// Owns the renderer API the application renders with: the one the user settings' render engine
    /// names, created over the system's GPUs and device manager, initialised and configured with the
    /// engine's devices from the user settings.
    /// </summary>
    public class RendererApiManager : RendererApiProvider
    {
        public RendererApiManager(UserSettings userSettings, ISystemInfo systemInfo, IDeviceManager deviceManager)
            : base(CreateRendererApi(userSettings, systemInfo, deviceManager))
        {
            RendererApi.Initialize();
            RendererApi.Configure(CreateConfiguration(userSettings));
        }

        private static IRendererApi CreateRendererApi(UserSettings userSettings, ISystemInfo systemInfo, IDeviceManager deviceManager)
        {
            switch (userSettings.RenderEngine)
            {
                case RenderEngine.ProRender:
                    return RprApi.HybridPro(deviceManager, systemInfo);
                case RenderEngine.Stellar:
                    return new StellarVizApi(systemInfo, userSettings, deviceManager);
                default:
                    throw new NotSupportedException("The application has no renderer for the render engine " + userSettings.RenderEngine + ".");
            }
        }

        /// <summary>
        /// ProRender picks its GPUs itself. Stellar looks for the GPUs, applies the user's GPU and CPU
        /// choice over them and finds its shaders beside its assembly.
        /// </summary>
        private Configuration CreateConfiguration(UserSettings userSettings)
        {
            if (!EnableStellar)
            {
                return new Configuration();
            }

            return new Configuration
            {
                CpuEnabled = userSettings.StellarRenderIsCpuEnabled,
                GpuDetectionEnabled = true,
                GpuDevices = userSettings.StellarGpuDevices.FromStringCollection(),
                ShadersPath = Path.Combine(Path.GetDirectoryName(RendererApi.GetType().Assembly.Location), "msl_shaders")
            };
        }
    }
}
