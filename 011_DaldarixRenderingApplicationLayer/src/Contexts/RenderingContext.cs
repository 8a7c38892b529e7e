using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Boost.Connection;
using Daldarix.Common.Base;
using Daldarix.Common.DataModel.Asset;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.Image;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Raytrace.Drawing;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Raytrace.Drawing.Viewer.Drawing;
using Daldarix.Raytrace.Drawing.Viewer.Render;
using Daldarix.Raytrace.Drawing.Viewer.View;
using Daldarix.Raytrace.RendererApi.Mapper.Mappers;
using Daldarix.UDrive.Drawing.Manage;
using Microsoft.Practices.ObjectBuilder;

namespace Daldarix.Rendering.ApplicationLayer.Contexts
{
    /// <summary>
    /// The rendering layer of the application and the context its objects are asked of: the renderer API
    /// the user settings name, the viewport render targets initialised over it, the render driver, the
    /// project document, the output composer and the view complexity analyzer, each with what it needs.
    /// It serves its objects, itself included, by every type they implement; what it does not serve is
    /// asked of its parent context. It is also the shell context of the main window and the context of the
    /// one viewport, which is always visible.
    /// </summary>
    public sealed class RenderingContext : IShellBaseContext, IServiceProvider, ICurrentViewportContextProvider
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
                this, userSettings, systemInfo, deviceManager, deviceManager.GlobalDrawingSettings, RendererApiManager, resolutionSettings,
                projectCurrents, RenderTargets, new CopiedRenderTargetProvider(RendererApiManager)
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

            // The project document, whose models the viewport shows, and what the viewport's drawing,
            // composing and thumbnails need beside it.
            Document = new ProjectDocument();
            projectCurrents.CurrentModelSet = Document.ModelSet;
            objects.AddRange(new object[]
            {
                Document, new AnimationSelections(), new ProjectAssetAccessor(Path.Combine(PathSettings.FolderPaths.LocalAppDataViz, "AssetStore")),
                new InterfaceEditingState(), new PartSplittingViewportData(),
                new IdleManager(), new UniqueNamer(), new ImageManager(), new WatermarkImage()
            });
            Create<ProjectAssetAcquisitionManager>();
            Create<ModelHelpers>();
            Create<MaterialMapUpdater>();
            Create<RenderOutputComposer>();
            Create<RenderDrawingToolkit>();
            Create<ViewComplexityHeuristicAnalyzer>();
        }

        public RendererApiManager RendererApiManager { get; }

        public RenderTargets RenderTargets { get; }

        /// <summary>
        /// Created here; it starts in the WPF application (it needs the WPF dispatcher).
        /// </summary>
        public IRenderDriver RenderDriver { get; }

        public ProjectDocument Document { get; }

        /// <summary>
        /// Creates an object as the application's container would and serves it from then on: each
        /// constructor parameter is what this context serves of its type, and an IBuilderAware object
        /// is told that it has been built up.
        /// </summary>
        public T Create<T>()
        {
            var constructor = typeof(T).GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            var item = (T)constructor.Invoke(constructor.GetParameters().Select(parameter => GetService(parameter.ParameterType)).ToArray());
            objects.Add(item);
            (item as IBuilderAware)?.OnBuiltUp(null);
            return item;
        }

        public IContext FindVisibleViewportViewContext()
        {
            return this;
        }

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
            return (T)GetService(typeof(T));
        }

        public object GetService(Type serviceType)
        {
            return objects.FirstOrDefault(serviceType.IsInstanceOfType) ?? (parent == null ? null
                : typeof(IContext).GetMethod(nameof(IContext.GetService)).MakeGenericMethod(serviceType).Invoke(parent, null));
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
        /// Tears down what was built up, then releases the viewport targets, the renderer API and the
        /// graphics device, once the render driver has shut down (or never started).
        /// </summary>
        public void Shutdown()
        {
            foreach (var item in objects.OfType<IBuilderAware>())
            {
                item.OnTearingDown();
            }
            RenderTargets.Shutdown();
            RendererApiManager.RendererApi.Dispose();
            deviceManager.Dispose();
        }
    }
}
