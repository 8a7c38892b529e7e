using System;
using System.IO;
using System.Linq;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types.Interfaces;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Plugins;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.PlugIns;
using Daldarix.Licensing;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Rendering.ApplicationLayer.Contexts;

namespace Daldarix.Rendering.ApplicationLayer
{
    /// <summary>
    /// The start of a rendering product. <see cref="Run"/> creates the context manager and the product's
    /// bootstrap context, asks the licence service for a licence and hands the answer to the product
    /// settings, loads the plug-ins, creates the rendering layer from the user settings and hands over
    /// to the WPF application, where the render driver starts.
    /// </summary>
    public abstract class MainApplication
    {
        private static readonly ILog Logger = LogManager.GetLogger();

        /// <summary>
        /// Identifies the product to the licence service.
        /// </summary>
        protected abstract Guid ApplicationGuid { get; }

        /// <summary>
        /// Creates the product's bootstrap context, which provides its IProductSettings and, as an
        /// IMainBootstrapContext, its IPluginPathProvider.
        /// </summary>
        protected abstract IBootstrapBaseContext CreateBootstrapContext(IContextManager contextManager);

        /// <summary>
        /// Runs the application.
        /// </summary>
        /// <param name="args">The command line; "--settings &lt;file&gt;" names the user settings file
        /// (by default <see cref="UserSettings.DefaultPath"/>).</param>
        /// <returns>The exit code.</returns>
        public int Run(string[] args)
        {
            var contextManager = new ContextManager();
            var bootstrapContext = CreateBootstrapContext(contextManager);

            var productSettings = bootstrapContext.Get<IProductSettings>();
            Logger.InfoFormat("Starting {0} {1} ({2}), application {3}", productSettings.PublisherName, productSettings.ProductName, productSettings.ExeName, ApplicationGuid);

            var license = new LicenseService().RequestLicense(ApplicationGuid);
            Logger.Info(license == null
                ? "The licence service refused a licence; the product runs unlicensed."
                : "Licence granted: " + license.LicenseFlavor + (license.IsTrialLicense ? " (trial)" : ""));
            productSettings.SetAcquiredLicense(license);
            LogFeatures(productSettings);

            LoadPlugins(bootstrapContext.Get<IPluginPathProvider>().PluginPath);

            // The rendering layer, once the licence and the plug-ins are in place: the renderer API named by
            // the user settings, the viewport render targets over it, the render driver.
            var userSettingsPath = UserSettingsPath(args);
            Logger.InfoFormat("User settings: {0}{1}", userSettingsPath, File.Exists(userSettingsPath) ? "" : " (not found: the defaults)");
            var userSettings = UserSettings.Load(userSettingsPath);
            var renderingContext = new RenderingContext(bootstrapContext, userSettings);
            LogRenderingLayer(userSettings, renderingContext);

            try
            {
                return HandOverToWpf(renderingContext);
            }
            finally
            {
                renderingContext.Shutdown();
            }
        }

        private static string UserSettingsPath(string[] args)
        {
            var index = Array.IndexOf(args, "--settings");
            return index >= 0 && index + 1 < args.Length ? args[index + 1] : UserSettings.DefaultPath;
        }

        private static void LogRenderingLayer(UserSettings userSettings, RenderingContext renderingContext)
        {
            var rendererApi = renderingContext.RendererApiManager.RendererApi;
            Logger.InfoFormat("Render engine: {0} ({1}), initialised: {2}", userSettings.RenderEngine, rendererApi.GetType().FullName, rendererApi.IsInitialized);
            foreach (var gpu in rendererApi.GetGpus())
            {
                Logger.InfoFormat("GPU {0}: {1}, {2}", gpu.Id, (gpu as GpuDevice)?.Name, rendererApi.IsGpuEnabled(gpu.Id) ? "enabled" : "disabled");
            }
            Logger.InfoFormat("CPU: {0} processors, {1}", rendererApi.GetCpuProcessorCount(), rendererApi.IsCpuEnabled() ? "enabled" : "disabled");
            var target = renderingContext.RenderTargets.NormalModeTarget;
            Logger.InfoFormat("Viewport target: {0} x {1}", target.Width, target.Height);
        }

        private static void LogFeatures(IProductSettings productSettings)
        {
            var featureProductSettings = productSettings as IFeatureProductSettings;
            if (featureProductSettings == null)
                return;

            var featuresOn = typeof(IFeatureSettings).GetProperties()
                .Where(p => (bool)p.GetValue(featureProductSettings.FeatureSettings))
                .Select(p => p.Name)
                .ToList();
            Logger.InfoFormat("Flavour: {0}; features on: {1}", productSettings.ProductFlavour ?? "none",
                featuresOn.Count == 0 ? "none" : string.Join(", ", featuresOn));
        }

        /// <summary>
        /// Loads every X.plugin folder in the plug-in path.
        /// </summary>
        private static void LoadPlugins(string pluginPath)
        {
            if (Directory.Exists(pluginPath))
            {
                foreach (var folder in Directory.GetDirectories(pluginPath, "*.plugin").OrderBy(f => f, StringComparer.Ordinal))
                    PlugInStore.LoadSinglePlugin(folder, true, null);
            }

            var plugins = PlugInStore.GetLoadedPlugins(null).ToList();
            Logger.InfoFormat("{0} plug-in(s) loaded from {1}", plugins.Count, pluginPath);
            foreach (var plugin in plugins)
                Logger.InfoFormat("Plug-in: {0} ({1})", plugin.FriendlyName, plugin.Type.FullName);
        }

        private static int HandOverToWpf(RenderingContext renderingContext)
        {
            try
            {
                return WpfApplicationHandOver.Run(renderingContext);
            }
            catch (FileNotFoundException ex)
            {
                // Mono has no PresentationFramework: the start ends here.
                Logger.Error("The WPF application cannot start in this runtime (" + ex.Message + "); the start ends at the hand-over.");
                return 1;
            }
        }
    }
}
