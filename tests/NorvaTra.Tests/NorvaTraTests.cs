/*
 * Tests the product's start-up and its settings objects. Two tests run the program's entry point
 * through RunStart and search the captured Console.Error text for its licence, flavour, plug-in
 * and render-engine lines. The other tests build NorvaTraProductSettings directly from a
 * TestPluginPaths and a TestLicense to check how flavour, trial and platform flags turn features
 * on. State shared on disk includes the empty queue executables written into the test base
 * directory and the plug-in folders that AddPlugin writes. A missing folder also matters:
 * MissingFolder is a random temp path that no code here creates.
 */
using System;
using System.IO;
using Daldarix.Common.AppFramework.ProductSettings;
using Daldarix.Common.Interfaces.Licensing;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Plugins;
using Daldarix.Common.Interfaces.System;
using Daldarix.ObjectPanarchy.Panarchy;
using Xunit;

namespace NorvaTra.Tests
{
    public class NorvaTraTests
    {
        [Fact]
        public void StartRunsWithTheRefusedLicenceUpToTheWpfHandOver()
        {
            // No settings file: the default engine, Stellar.
            var log = RunStart("--settings", Path.Combine(MissingFolder, "UserSettings.txt"));

            // Each Contains matches anywhere in the log, so these checks do not fix the order of
            // the lines; only the second test checks order.
            Assert.Contains("application b6263ca6-a89d-4bb1-afa4-6f679db87e3b", log);
            Assert.Contains("refused a licence", log);
            Assert.Contains("Flavour: none; features on: none", log);
            // The plug-in folder expected here is Plugins under the test base directory, not a
            // folder derived from the settings path.
            Assert.Contains("plug-in(s) loaded from " + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins"), log);
            Assert.Contains("Render engine: Stellar (Daldarix.Raytrace.Stellar.Adapter.Api.StellarVizApi), initialised: True", log);
            Assert.Contains("PresentationFramework", log);
        }

        [Fact]
        public void SettingsFileChoosesTheRenderEngineOfTheStart()
        {
            // GetTempFileName creates an empty file and returns its path; the finally block
            // deletes it even when an assertion fails.
            var settings = Path.GetTempFileName();
            File.WriteAllText(settings, "RenderEngine = ProRender\n");
            try
            {
                var log = RunStart("--settings", settings);

                // The run is expected to pick the ProRender adapter named by the single
                // RenderEngine line in the settings file written above.
                Assert.Contains("Render engine: ProRender (LANLETRA.ProRender.Adapter.HybridPro.HybridProApi), initialised: True", log);
                // The pattern \d+ accepts any GPU index, so the test does not depend on how many
                // adapters are listed.
                Assert.Matches(@"GPU \d+: Stand-in GPU, enabled", log);
                // The rendering layer stands before the hand-over.
                Assert.InRange(log.IndexOf("Viewport target: 960 x 540"), 0, log.IndexOf("PresentationFramework"));
            }
            finally
            {
                File.Delete(settings);
            }
        }

        /// <summary>
        /// Runs the program's start, which ends at the WPF hand-over under Mono, and answers its log.
        /// </summary>
        private static string RunStart(params string[] args)
        {
            var log = new StringWriter();
            var error = Console.Error;
            // Every write to Console.Error during the run goes into the StringWriter; the finally
            // block restores the real stream even if Invoke throws, so later tests and the runner
            // still see errors.
            Console.SetError(log);
            try
            {
                // The args array is wrapped in a one-element object[] because string[] converts to
                // object[], and Invoke would otherwise treat each string as a separate parameter;
                // the returned exit code is expected to be 1.
                Assert.Equal(1, (int)typeof(NorvaTraProductSettings).Assembly.EntryPoint.Invoke(null, new object[] { args }));
            }
            finally
            {
                Console.SetError(error);
            }
            return log.ToString();
        }

        [Fact]
        public void BootstrapContextServesOneProductSettingsForEachProvidedTypeAndFallsBackOnItsParent()
        {
            var contextManager = new ContextManager();
            // The bootstrap context comes from PromoteDefault; later contexts promoted from the
            // same manager are expected to find it as their parent.
            var bootstrap = contextManager.PromoteDefault<ISWVizBootstrapContext>();

            var productSettings = bootstrap.NorvaTraProductSettings;
            // The same settings instance must answer for all three settings interfaces, so code
            // asking through any of them shares one object.
            Assert.Same(productSettings, bootstrap.Get<IProductSettings>());
            Assert.Same(productSettings, bootstrap.Get<IRenderingProductSettings>());
            Assert.Same(productSettings, bootstrap.Get<IComposerProductSettings>());
            Assert.Same(bootstrap.PluginPathProvider, bootstrap.Get<IPluginPathProvider>());
            // GetService answers null for a type with no registration, while Get on the next line
            // throws InvalidOperationException for the same type.
            Assert.Null(bootstrap.GetService<ILicense>());
            Assert.Throws<InvalidOperationException>(() => bootstrap.Get<ILicense>());

            // The shell is promoted after the bootstrap, so a lookup it cannot serve itself falls
            // back to the bootstrap.
            var shell = contextManager.PromoteDefault<IShellBaseContext>();
            Assert.Same(productSettings, shell.Get<IComposerProductSettings>());
            // The ancestor list runs from the shell outward and holds exactly the shell and the
            // bootstrap.
            Assert.Equal(new IContext[] { shell, bootstrap }, shell.FindAllAncestorsInclusive<IContext>());
            Assert.Same(bootstrap, Assert.Single(shell.FindAllAncestorsInclusive<IBootstrapBaseContext>()));
        }

        [Fact]
        public void LicenceFlavourDecidesFlavourFeaturesTrialAndRelatedProducts()
        {
            // The queue products count as installed when their programs lie beside this one.
            var queueFiles = new[] { RelatedProductsHelper.QueueServiceExeName, RelatedProductsHelper.QueueClientExeName };
            // Empty files are enough because the test only compares executable names; the finally
            // block deletes them again.
            foreach (var name in queueFiles)
                File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".exe"), "");
            try
            {
                var pro = NewSettings(MissingFolder);
                // Before any licence is set, the rendering settings do not report a trial.
                Assert.False(pro.RenderingSettings.IsTrial);
                pro.SetAcquiredLicense(new TestLicense(LicenseFlavor.Daldarix_Pro, true, false));
                Assert.Equal("Professional", pro.ProductFlavour);
                // The trial flag of the licence drives both InTrialMode and
                // RenderingSettings.IsTrial.
                Assert.True(pro.InTrialMode);
                Assert.True(pro.RenderingSettings.IsTrial);
                var features = pro.FeatureSettings;
                Assert.True(features.SupportsPowerboostRendering && features.SupportsPhysics && features.SupportsAutomobileModes);
                Assert.True(features.SupportsDrive && features.SupportsWheelBuilding && features.SupportsClusterRendering && features.SupportsCameraMatching);
                // The related products are expected in service-then-client order, matched by
                // ExeName.
                Assert.Equal(queueFiles, pro.RelatedProducts.ConvertAll(p => p.ExeName));

                var standard = NewSettings(MissingFolder);
                standard.SetAcquiredLicense(new TestLicense(LicenseFlavor.Daldarix_Standard, false, false));
                Assert.Equal("Standard", standard.ProductFlavour);
                Assert.False(standard.RenderingSettings.IsTrial);
                Assert.False(standard.FeatureSettings.SupportsPowerboostRendering || standard.FeatureSettings.SupportsDrive);
                // A Standard licence lists no related products, even though the queue executables
                // exist.
                Assert.Empty(standard.RelatedProducts);

                var other = NewSettings(MissingFolder);
                // This flavour is neither named case used above; after the ArgumentException,
                // License still holds the licence while ProductFlavour stays null.
                var license = new TestLicense((LicenseFlavor)2, false, false);
                Assert.Throws<ArgumentException>(() => other.SetAcquiredLicense(license));
                Assert.Same(license, other.License);
                Assert.Null(other.ProductFlavour);
            }
            finally
            {
                foreach (var name in queueFiles)
                    File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".exe"));
            }
        }

        [Fact]
        public void PlatformLicenceNeedsBothPlatformPlugins()
        {
            // The plug-in store is process-wide, so the steps run in this order: none, the browser, both.
            var folder = Path.Combine(Path.GetTempPath(), "NorvaTra.Tests." + Guid.NewGuid().ToString("N"));
            // A fresh folder per run keeps the plug-ins added below out of other tests; the
            // finally block removes it recursively.
            Directory.CreateDirectory(folder);
            try
            {
                CheckPlatformPlugins(folder);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        private static void CheckPlatformPlugins(string folder)
        {
            // Pro flavour, not a trial, with the platform flag set.
            var platform = new TestLicense(LicenseFlavor.Daldarix_Pro, false, true);

            // With no plug-ins, the rejection message names the CEF Wrapper.
            var error = Assert.Throws<ArgumentException>(() => NewSettings(folder).SetAcquiredLicense(platform));
            Assert.Contains("CEF Wrapper", error.Message);

            AddPlugin(folder, "DsCefWrapper.plugin", "DsCefWrapper.dll");
            // With only the browser plug-in present, the message no longer mentions CEF and ends
            // with a .dll name.
            error = Assert.Throws<ArgumentException>(() => NewSettings(folder).SetAcquiredLicense(platform));
            Assert.DoesNotContain("CEF", error.Message);
            Assert.EndsWith(".dll.", error.Message);

            AddPlugin(folder, "PlatformConnector.plugin", "Daldarix.PlatformConnector.dll");
            // With both plug-ins present, the Pro platform licence is accepted and turns on
            // platform, cluster and powerboost features.
            var pro = NewSettings(folder);
            pro.SetAcquiredLicense(platform);
            Assert.True(pro.FeatureSettings.SupportsPlatform && pro.FeatureSettings.SupportsClusterRendering && pro.FeatureSettings.SupportsPowerboostRendering);

            var standard = NewSettings(folder);
            standard.SetAcquiredLicense(new TestLicense(LicenseFlavor.Daldarix_Standard, false, true));
            Assert.True(standard.FeatureSettings.SupportsPlatform);
            // Standard gets the platform feature but not the cluster or powerboost features that
            // Pro adds.
            Assert.False(standard.FeatureSettings.SupportsClusterRendering || standard.FeatureSettings.SupportsPowerboostRendering);
        }

        private static NorvaTraProductSettings NewSettings(string pluginPath)
        {
            // Each call builds a fresh settings object, so licences set in one check never carry
            // over to the next.
            return new NorvaTraProductSettings(new TestPluginPaths(pluginPath));
        }

        /// <summary>
        /// A plug-in path with no plug-ins.
        /// </summary>
        private static readonly string MissingFolder = Path.Combine(Path.GetTempPath(), "NorvaTra.Tests." + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Writes a plug-in folder whose descriptor names the stand-in assembly beside the tests.
        /// </summary>
        private static void AddPlugin(string pluginPath, string folderName, string assemblyName)
        {
            // CreateDirectory also succeeds when the folder already exists, and FullName gives the
            // absolute path used for the descriptor.
            var folder = Directory.CreateDirectory(Path.Combine(pluginPath, folderName)).FullName;
            var assembly = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assemblyName);
            // The descriptor is an XML element whose Name is the folder name and whose Assembly
            // holds an absolute path in the test base directory.
            File.WriteAllText(Path.Combine(folder, "plugin.bplugin"), "<Plugin Name=\"" + folderName + "\"><Assembly>" + assembly + "</Assembly></Plugin>");
        }

        private sealed class TestPluginPaths : IPluginPathProvider
        {
            public TestPluginPaths(string pluginPath)
            {
                PluginPath = pluginPath;
            }

            public string PluginPath { get; private set; }
            /// <summary>
            /// This path is derived from PluginPath and matches the PlatformConnector.plugin folder
            /// that CheckPlatformPlugins creates.
            /// </summary>
            public string PlatformConnectorPluginPath { get { return Path.Combine(PluginPath, "PlatformConnector.plugin"); } }
        }

        /// <summary>
        /// An immutable licence whose three values are fixed at construction.
        /// </summary>
        private sealed class TestLicense : ILicense
        {
            public TestLicense(LicenseFlavor flavor, bool isTrial, bool is3DxWorks)
            {
                LicenseFlavor = flavor;
                IsTrialLicense = isTrial;
                Is3DxWorks = is3DxWorks;
            }

            public bool IsTrialLicense { get; private set; }
            public LicenseFlavor LicenseFlavor { get; private set; }
            public bool Is3DxWorks { get; private set; }
        }
    }
}
