/*
 * Checks that SystemInfo reports the display adapters found by
 * DisplayAdapter.DisplayAdapters.Query, and that UserSettings.Load reads a "key = value" file,
 * keeps defaults for missing files or bad values, and raises change events only on real changes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.System;
using Xunit;

namespace Daldarix.Rendering.ApplicationLayer.Tests
{
    public class RenderingServicesTests
    {
        [Fact]
        public void SystemInfoReportsTheDisplayAdaptersWithVendorAndCudaCapability()
        {
            var info = new SystemInfo();
            var adapters = DisplayAdapter.DisplayAdapters.Query();

            // The test expects exactly one adapter, reported as a CUDA-capable GPU whose fields
            // mirror the first queried adapter.
            var gpu = Assert.IsAssignableFrom<ICudaGpuInfo>(Assert.Single(info.GpuInfoList));
            Assert.Equal(adapters[0].Luid, gpu.Luid);
            Assert.Equal(adapters[0].Description, gpu.Description);
            Assert.Equal(GpuVendor.Nvidia, gpu.Vendor);
            Assert.Equal(adapters[0].CudaComputeCapability, gpu.CudaComputeCapability);
            // The maximum GPU memory is that adapter's dedicated video memory.
            Assert.Equal(adapters[0].DedicatedVideoMemory, info.MaxGpuMemory);
            Assert.True(info.HasCudaGpus);
        }

        [Fact]
        public void UserSettingsComeFromTheFileOrTheDefaults()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // A random, not-yet-existing path yields the defaults, where the engine is Stellar.
            Assert.Equal(RenderEngine.Stellar, UserSettings.Load(path).RenderEngine);

            File.WriteAllLines(path, new[]
            {
                "# engine and method",
                "RenderEngine = ProRender",
                "RendererSelection = accurate",
                "RenderLayer = Reflection",
                "ClusterLatency = 0.25",
                "StellarGpuDevices = 0:true; 1:false",
                "StellarRenderIsCpuEnabled = false",
                "DenoiserPassCount = many",
                "NoSuchSetting = 1"
            });
            try
            {
                var settings = UserSettings.Load(path);
                Assert.Equal(RenderEngine.ProRender, settings.RenderEngine);
                Assert.Equal(RenderingMethodEnum.Accurate, settings.RendererSelection);
                Assert.Equal(RenderLayers.Reflection, settings.RenderLayer);
                Assert.Equal(0.25f, settings.ClusterLatency);
                Assert.Equal(new[] { "0:true", "1:false" }, settings.StellarGpuDevices.Cast<string>());
                Assert.False(settings.StellarRenderIsCpuEnabled);
                // An invalid value keeps the default.
                Assert.Equal(new UserSettings().DenoiserPassCount, settings.DenoiserPassCount);


                var changed = new List<string>();
                settings.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
                settings.RendererSelection = RenderingMethodEnum.Fast;
                // Setting the same value again raises no second event.
                settings.RendererSelection = RenderingMethodEnum.Fast;
                Assert.Equal(new[] { "RendererSelection" }, changed);
            }
            finally
            {
                // Runs even when an assertion fails, so the temporary file does not stay behind.
                File.Delete(path);
            }
        }
    }
}
