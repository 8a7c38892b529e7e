using System;
using System.Collections.Generic;
using Boost.Connection;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.Interfaces.Raytrace.Drawing;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Raytrace.Drawing.Viewer.View;
using Daldarix.Raytrace.RendererApi.Mapper.Mappers;
using Daldarix.UDrive.Drawing.Manage;

namespace Daldarix.Rendering.ApplicationLayer.Contexts
{
    /// <summary>
    /// The rendering layer of the application and the context its objects are asked of: the renderer API
    /// the user settings name, the viewport render targets initialised over it and the render driver,
    /// each with what it needs. It serves its objects by every type they implement; what it does not
    /// serve is asked of its parent context.
    /// </summary>
    public sealed class RenderingContext : IContext
    {
        private readonly IContext parent;
        private readonly List<object> objects = new List<object>();
        private readonly DeviceManager deviceManager = new DeviceManager();

        public RenderingContext(IContext parent, UserSettings userSettings)
        {
            this.parent = parent;

            var systemInfo = new SystemInfo();
            RendererApiManager = new RendererApiManager(userSettings, systemInfo, deviceManager);
            var resolutionSettings = new ResolutionSettings(RendererApiManager.RendererApi.RecommendedResolution);
            var projectCurrents = new ProjectCurrents();
            RenderTargets = new RenderTargets(this, resolutionSettings, projectCurrents, RendererApiManager);
            objects.AddRange(new object[]
            {
                userSettings, systemInfo, deviceManager, RendererApiManager, resolutionSettings, projectCurrents, RenderTargets,
                new CopiedRenderTargetProvider(RendererApiManager)
            });
            // Asks this context for the copied render target provider.
            RenderTargets.InitializeTargets();

            var viewportTransactor = new ViewportTransactor(RendererApiManager);
            var documentTransactor = new DocumentTransactor(RendererApiManager);
            var frameQueueing = new FrameQueueing();
            var statistics = new Statistics();
            var viewManager = new RenderViewManager(viewportTransactor, userSettings, RenderTargets);
            var delayedBatchOperator = new DelayedBatchOperator();
            var boostConnectionManager = new BoostConnectionManager();
            var progressManager = new ProgressManager();
            RenderDriver = new RenderDriver(RendererApiManager, RenderTargets, frameQueueing, statistics, viewManager, delayedBatchOperator,
                viewportTransactor, documentTransactor, userSettings, boostConnectionManager, progressManager);
            objects.AddRange(new object[]
            {
                viewportTransactor, documentTransactor, frameQueueing, statistics, viewManager, delayedBatchOperator, boostConnectionManager,
                progressManager, RenderDriver
            });
        }

        public RendererApiManager RendererApiManager { get; }

        public RenderTargets RenderTargets { get; }

        /// <summary>
        /// Created here; it starts in the WPF application (it needs the WPF dispatcher).
        /// </summary>
        public IRenderDriver RenderDriver { get; }

        public T Get<T>()
        {
            var value = GetService<T>();
            if (value == null)
            {
                throw new InvalidOperationException("No object is registered to " + typeof(T).FullName + " in this context or its ancestors.");
            }
            return value;
        }

        public T GetService<T>()
        {
            foreach (var item in objects)
            {
                if (item is T)
                {
                    return (T)item;
                }
            }
            return parent == null ? default(T) : parent.GetService<T>();
        }

        public IEnumerable<T> FindAllAncestorsInclusive<T>()
        {
            if (this is T)
            {
                yield return (T)(object)this;
            }
            if (parent != null)
            {
                foreach (var ancestor in parent.FindAllAncestorsInclusive<T>())
                {
                    yield return ancestor;
                }
            }
        }

        /// <summary>
        /// Releases the viewport targets, the renderer API and the graphics device, once the render
        /// driver has shut down (or never started).
        /// </summary>
        public void Shutdown()
        {
            RenderTargets.Shutdown();
            RendererApiManager.RendererApi.Dispose();
            deviceManager.Dispose();
        }
    }
}
