/*
 * Tests how RenderTargets, built over a renderer API provider, follows the resolution settings,
 * the current camera, stereo mode, descaling, offline output settings and tile bounds, and that
 * ViewportTransactor reports only committed transactions. The constructor initializes and
 * configures the renderer API before wrapping it. It then registers the copied-target provider in
 * a small context, builds the targets and subscribes to PropertyChanged before calling
 * InitializeTargets. Event names collect in changes, which tests clear just before the step they
 * check. Since xUnit creates a fresh instance for each test and calls Dispose afterwards, each
 * test gets its own renderer API.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Raytrace.Drawing.Viewer.Interfaces;
using Daldarix.Raytrace.Drawing.Viewer.View;
using Daldarix.Raytrace.RendererApi.Mapper.Mappers;
using Daldarix.Rendering.ApplicationLayer;
using Daldarix.UDrive.Drawing.Manage;
using LANLETRA.ProRender.Adapter;
using Xunit;

namespace Daldarix.Raytrace.Drawing.Viewer.Tests
{
    /// <summary>
    /// The viewport targets and transactor over the ProRender renderer API (its stand-in GPU).
    /// </summary>
    public class RenderTargetsTests : IDisposable
    {
        /// <summary>
        /// The baseline 640 x 480 size that the tests change and expect the targets to follow.
        /// </summary>
        private readonly ResolutionSettings resolution = new ResolutionSettings(new Int2(640, 480));
        private readonly CameraModel camera = new CameraModel();
        private readonly ProjectCurrents currents = new ProjectCurrents();
        private readonly RendererApiProvider api;
        private readonly RenderTargets targets;
        /// <summary>
        /// Property names in the order RenderTargets raised them, so tests can assert both which
        /// events fired and their order.
        /// </summary>
        private readonly List<string> changes = new List<string>();

        public RenderTargetsTests()
        {
            // Initialize runs before Configure, and both run before the provider wraps the API.
            var proRender = RprApi.HybridPro(new DeviceManager(), new SystemInfo());
            proRender.Initialize();
            proRender.Configure(new Configuration());
            api = new RendererApiProvider(proRender);
            // The camera is made current before the targets are built, and the stereo test later
            // mutates this same instance.
            currents.CurrentCamera = camera;
            var context = new Context();
            // RenderTargets can look this provider up through the context; Context.Get throws
            // KeyNotFoundException for a type that is not registered.
            context.Items[typeof(ICopiedRenderTargetProvider)] = new CopiedRenderTargetProvider(api);
            targets = new RenderTargets(context, resolution, currents, api);
            // Subscribing before InitializeTargets means events raised during initialization are
            // recorded too.
            targets.PropertyChanged += (s, e) => changes.Add(e.PropertyName);
            targets.InitializeTargets();
        }

        public void Dispose()
        {
            // Runs after every test, because xUnit disposes the per-test class instance.
            api.RendererApi.Dispose();
        }

        [Fact]
        public void TargetFollowsTheResolutionSettings()
        {
            Assert.True(targets.IsInitialized);
            Assert.Equal(640, targets.NormalModeTarget.Width);
            Assert.Equal(480, targets.NormalModeTarget.Height);
            // CanvasCount is one past the last canvas index, so the test expects this lookup to
            // give null rather than throw.
            Assert.Null(targets.GetTextureAsset(targets.CanvasCount, 0));

            changes.Clear();
            // Changing the setting alone resizes the target; the test expects exactly CurrentSize
            // and then CurrentPixelDimensions, in that order.
            resolution.Resolution = new Int2(800, 600);
            Assert.Equal(new Int2(800, 600), new Int2(targets.NormalModeTarget.Width, targets.NormalModeTarget.Height));
            Assert.Equal(new[] { "CurrentSize", "CurrentPixelDimensions" }, changes);

            targets.Shutdown();
            // After Shutdown the normal-mode target is released and reads as null.
            Assert.Null(targets.NormalModeTarget);
        }

        [Fact]
        public void SwitchingTheCameraTakesItsToonSettings()
        {
            // Assigning a different camera is enough for the target to copy that camera's toon
            // detail level and base canvas.
            currents.CurrentCamera = new CameraModel { ToonDetailLevel = 3f, ToonBaseCanvas = RenderLayers.Shadow };
            Assert.Equal(3f, targets.NormalModeTarget.ToonDetailLevel);
            Assert.Equal(RenderLayers.Shadow, targets.NormalModeTarget.ToonBaseCanvas);
        }

        [Fact]
        public void CrossEyeStereoHalvesTheHeightRoundingDown()
        {
            // 601 is odd, so halving the height shows the rounding.
            resolution.Resolution = new Int2(800, 601);
            camera.StereoMode = CameraStereoTypes.StereoCrossEyes;
            // Setting StereoMode on the camera raises nothing by itself, so the currents event is
            // raised by hand to make the targets re-read the camera.
            currents.RaiseCurrentsChanged("CurrentCamera");
            Assert.True(targets.NormalModeTarget.Stereo);
            // Cross-eye stereo keeps the width and halves the height with integer division: 601 /
            // 2 gives 300.
            Assert.Equal(new Int2(800, 300), targets.CurrentSize);
            Assert.Equal(300, targets.NormalModeTarget.Height);

            camera.StereoMode = CameraStereoTypes.None;
            currents.RaiseCurrentsChanged("CurrentCamera");
            Assert.False(targets.NormalModeTarget.Stereo);
            // With stereo off, the full 601-pixel height returns.
            Assert.Equal(601, targets.NormalModeTarget.Height);
        }

        [Fact]
        public void DescalingIsAtLeastOneAndReportsTheTargetsDescaledSize()
        {
            // ProRender renders at full size (it does not downscale), so its descaled size stays 640x480.
            changes.Clear();
            targets.Descaling = 4;
            // Assigning the same value a second time raises no event, so changes ends up with a
            // single entry.
            targets.Descaling = 4;
            Assert.Equal(4, targets.Descaling);
            Assert.Equal(new[] { "CurrentPixelDimensions" }, changes);
            // CurrentPixelDimensions reports the target's descaled size, not the descaling factor
            // applied to the resolution.
            Assert.Equal(new Int2(targets.NormalModeTarget.DescaledWidth, targets.NormalModeTarget.DescaledHeight), targets.CurrentPixelDimensions);
            // Values below one are raised to one.
            targets.Descaling = 0;
            Assert.Equal(1, targets.Descaling);
        }

        [Fact]
        public void OfflineSizeComesFromTheOutputSettingsAndTileBoundsAreKept()
        {
            var output = new Daldarix.RenderOutputSettings.Settings.RenderOutputSettings();
            output.SizeSettings.ReferenceWidthPixels = 1920;
            output.SizeSettings.ReferenceHeightPixels = 1080;
            // Offline mode takes its size from the output settings' reference frame, 1920 x 1080,
            // instead of the resolution settings.
            targets.SetOffline(true, output);
            Assert.Equal(new Int2(1920, 1080), targets.CurrentPixelDimensions);
            targets.SetCameraAspectRatio(new Float2(1, 1));
            // A 1:1 aspect fits into the 1920 x 1080 frame with height as the limiting side,
            // giving 1080 x 1080.
            Assert.Equal(new Int2(1080, 1080), targets.CurrentPixelDimensions);
            // Leaving offline mode with null settings returns to the 640 x 480 resolution
            // settings.
            targets.SetOffline(false, null);
            Assert.Equal(new Int2(640, 480), targets.CurrentPixelDimensions);

            changes.Clear();
            targets.SetTileBounds(new Int2(10, 20), new Int2(300, 400));
            Assert.Equal(new Int2(10, 20), targets.TileBoundMin);
            Assert.Equal(new Int2(300, 400), targets.TileBoundMax);
            // Both bounds raise an event, and TileBoundMax is reported before TileBoundMin.
            Assert.Equal(new[] { "TileBoundMax", "TileBoundMin" }, changes);
        }

        [Fact]
        public void ViewportTransactorReportsCommittedTransactionsOnly()
        {
            var transactor = new ViewportTransactor(api);
            int completed = 0;
            transactor.TransactionComplete += (s, e) => completed++;
            var options = new Options();
            options.AssignAttribute("progressive_rendering_max_samples", 8);
            // The test expects that leaving the using block without Cancel completes the
            // transaction and raises TransactionComplete once.
            using (ITransactionApi transaction = transactor.PushNonBroadcastTransaction())
            {
                transaction.DeclareOptions("viewport_options", options);
            }
            Assert.Equal(1, completed);

            using (ITransactionApi transaction = transactor.PushNonBroadcastTransaction())
            {
                transaction.ModifyOptions("viewport_options", options);
                // After Cancel, disposing the transaction raises no completion, so the count stays
                // at 1.
                transaction.Cancel();
            }
            Assert.Equal(1, completed);
        }

        /// <summary>
        /// Minimal IContext: Get throws for an unregistered type, GetService returns default for
        /// one, and there are no ancestors.
        /// </summary>
        private class Context : IContext
        {
            public readonly Dictionary<Type, object> Items = new Dictionary<Type, object>();
            public T Get<T>() => (T)Items[typeof(T)];
            public T GetService<T>() => Items.TryGetValue(typeof(T), out var item) ? (T)item : default(T);
            public IEnumerable<T> FindAllAncestorsInclusive<T>() { yield break; }
        }
    }
}
