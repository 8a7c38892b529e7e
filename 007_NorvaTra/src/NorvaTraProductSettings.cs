/*
 * Supplies product identity, license state, related products and the SKU, feature and rendering
 * settings objects to the framework. The constructor builds defaults for an unlicensed, non-trial
 * product. SetAcquiredLicense then picks the flavour, turns on feature groups in the shared
 * NorvaTraFeatureSettings, loads the connector and CEF application plugins, and replaces the SKU
 * and rendering settings. RelatedProducts is built once, on first read, and depends on whether the
 * product was marked Standard at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Daldarix.Common.AppFramework.ProductSettings;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.Licensing;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Plugins;
using Daldarix.Common.Interfaces.DsCefWrapper;
using Daldarix.Rendering.ApplicationLayer;
using System.IO;
using Daldarix.Common.PlugIns;
using Daldarix.Exchange._3DExperience;

namespace NorvaTra
{
    public class NorvaTraProductSettings : IComposerProductSettings
    {
        private readonly IPluginPathProvider _pluginPathProvider;
        private bool _isStandard;

        /// <summary>
        /// The feature settings get a reference to this instance, and the rendering settings start
        /// with trial off until a license replaces them.
        /// </summary>
        public NorvaTraProductSettings(IPluginPathProvider pluginPathProvider)
        {
            _pluginPathProvider = pluginPathProvider;
            _isStandard = false;
            _skuSettings = new NorvaTraSkuSettings();
            _featureSettings = new NorvaTraFeatureSettings(false, this);
            _renderingSettings = new RenderingSettings(false, 0);
        }

        #region Implementation of IProductSettings

        public string PublisherName { get { return ProductVersionUtil.PublisherName; } }
        public string ProductName { get { return ProductVersionUtil.ProductName; } }
        public string ProductFlavour { get; private set; }
        public ILicense License { get; private set; }

        private List<IProductSettings> _relatedProducts;
        public List<IProductSettings> RelatedProducts
        {
            get
            {
                // Built on first read and then cached, so a read before a Standard license is set
                // keeps the queue entries for good.
                if (_relatedProducts == null)
                {
                    _relatedProducts = new List<IProductSettings>();

                    if (!_isStandard)
                    {
                        // QueueService should exist for every flavour except for STD
                        if (RelatedProductsHelper.CheckAndAddQueueService(_relatedProducts))
                        {
                            // The queue client is added only when CheckAndAddQueueService returns
                            // true.
                            RelatedProductsHelper.CheckAndAddQueueClient(_relatedProducts);
                        }
                    }
                }
                return _relatedProducts;
            }
        }

        public bool InTrialMode { get; private set; }

        /// <summary>
        /// Returns a unique product executable name
        /// </summary>
        public string ExeName
        {
            get { return Assembly.GetExecutingAssembly().GetName().Name; }
        }

        /// <summary>
        /// Sets the acquired license levels
        /// </summary>
        /// <param name="acquiredLicenses"></param>
        public void SetAcquiredLicense(ILicense acquiredLicenses)
        {
            License = acquiredLicenses;
            // A null license leaves trial mode off and skips everything below.
            InTrialMode = License != null && License.IsTrialLicense;

            if (License != null)
            {
                // Only Pro and Standard are accepted. Pro turns on the power boost and drive
                // groups, while Standard only sets the flag that later leaves out queue products.
                // Any other flavour throws before a plugin is loaded.
                switch (License.LicenseFlavor)
                {
                    case LicenseFlavor.Daldarix_Pro:
                        ProductFlavour = ProductVersionUtil.ProductFlavorPro;
                        _featureSettings.SwitchOnPowerBoostFeatures();
                        _featureSettings.SwitchOnDriveLicenseFeatures();
                        break;
                    case LicenseFlavor.Daldarix_Standard:
                        ProductFlavour = ProductVersionUtil.ProductFlavorStd;
                        _isStandard = true;
                        break;
                    default:
                        throw new ArgumentException("Did not provide a valid license flavour! Valid flavours are: Professional, Standard.");
                }

                var cplugType = typeof(IPowerByConnectorPlugin);
                // cefRes is true when any plugin of the connector type is loaded after this call,
                // including one loaded earlier.
                PlugInStore.LoadSinglePlugin(_pluginPathProvider.PlatformConnectorPluginPath, true, cplugType);
                var cefRes = PlugInStore.GetLoadedPlugins(cplugType).Any();
                Log.Info(cefRes ? "Successfully loaded Connector Plugin." : "Failed to load Connector Plugin.");

                var cefApp = PlugInStore.GetLoadedPlugins(typeof(ICefApplication)).FirstOrDefault();

                // When no CEF application is loaded yet, each *.bplugin in the DsCefWrapper.plugin
                // folder is tried in turn until one gives a loaded ICefApplication.
                if (cefApp == null)
                {
                    var cefLoc = Path.Combine(_pluginPathProvider.PluginPath, @"DsCefWrapper.plugin");
                    if (Directory.Exists(cefLoc))
                    {
                        var cefDi = new DirectoryInfo(cefLoc);
                        foreach (var f in cefDi.GetFiles("*.bplugin"))
                        {
                            PlugInStore.LoadSinglePlugin(f.FullName, true, typeof(ICefApplication));
                            cefApp = PlugInStore.GetLoadedPlugins(typeof(ICefApplication)).FirstOrDefault();

                            // Just use the first
                            if (cefApp != null)
                            {
                                break;
                            }
                        }
                    }

                    // Platform features need both plugins, so a missing CEF application counts as
                    // a failed load even when the connector loaded.
                    if (cefApp == null)
                    {
                        cefRes = false;
                    }
                }

                if (cefRes)
                {
                    // Passing false for Standard turns off cluster and power boost rendering; Pro
                    // keeps both on.
                    _featureSettings.SwitchOnPlatformFeatures(License.LicenseFlavor != LicenseFlavor.Daldarix_Standard);
                }
                else if(License.Is3DxWorks)
                {
                    // Only a 3DxWorks license makes a plugin failure fatal, and the message
                    // depends on whether the CEF application is missing; otherwise the failure is
                    // only logged.
                    if (cefApp == null)
                    {
                        throw new ArgumentException("Unable to use CEF Wrapper");
                    }

                    throw new ArgumentException("Unable to load PlatformVisualizeAddin.dll.");
                }

                // These replace the constructor defaults, and the rendering settings now carry the
                // trial state.
                _skuSettings = new NorvaTraSkuSettings();
                _renderingSettings = new RenderingSettings(InTrialMode, 0);
            }
        }

        private IRenderingSettings _renderingSettings;
        public IRenderingSettings RenderingSettings { get { return _renderingSettings; } }

        public string DefaultContentFolderName { get { return "SOLIDWORKS Visualize Content"; } }

        #endregion

        #region Implementation of ISkuProductSettings

        private ISkuSettings _skuSettings;
        public ISkuSettings SkuSettings { get { return _skuSettings; } }

        #endregion

        #region Implementation of IFeatureProductSettings

        /// <summary>
        /// Kept as the concrete type so SetAcquiredLicense can call the switch methods; the same
        /// instance is exposed as FeatureSettings and is changed in place.
        /// </summary>
        private NorvaTraFeatureSettings _featureSettings;
        public IFeatureSettings FeatureSettings { get { return _featureSettings; } }

        #endregion
    }
}
