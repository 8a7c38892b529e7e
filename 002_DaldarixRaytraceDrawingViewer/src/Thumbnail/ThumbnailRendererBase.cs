/*
 * Base for renderers that raytrace a small square thumbnail. The constructor reserves unique names
 * for the scene, object, camera, groups and options, and these are reused for every render by this
 * instance. A derived class builds the scene and sets SceneRenderer and RenderTarget before
 * DoRenderThumbnail runs. DoRenderThumbnail renders, strips the material on the UI dispatcher, and
 * copies the output into a buffer. It then converts that buffer to a bitmap through the GPU under
 * a keyed mutex, or through system memory if no GPU surface exists. Both paths end in
 * ShutdownScene, which disposes the renderer and target, so the scene must be rebuilt before the
 * next render.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.System;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Raytrace.Drawing.Viewer.Drawing;
using Daldarix.Raytrace.Drawing.Viewer.Interfaces;
using Daldarix.Raytrace.Drawing.Viewer.Render;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.UDrive.Drawing;
using Daldarix.UDrive.Drawing.Interfaces;
using Daldarix.UDrive.Drawing.Low;
using SharpDX.DXGI;

namespace Daldarix.Raytrace.Drawing.Viewer.Thumbnail
{
    public abstract class ThumbnailRendererBase : IThumbnailRenderer
    {
        /// <summary>
        /// Taken only by the public Shutdown; DoRenderThumbnail calls ShutdownScene directly
        /// without it.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Edge length in pixels of the system-memory bitmap; with 4 bytes per Bgra32 pixel each
        /// row is 512 bytes.
        /// </summary>
        private const int ThumbnailResolution = 128;
        public ThumbnailRendererBase(IRendererApiProvider rendererApiProvider, ICurrentViewportContextProvider currentViewportContextProvider,
                                     IUniqueNamer uniqueNamer)
        {
            RendererApiProvider = rendererApiProvider;
            UniqueNamer = uniqueNamer;
            CurrentViewportContextProvider = currentViewportContextProvider;
            ObjectName = uniqueNamer.MakeUnique("thumbnail_object");
            ObjectInstanceName = uniqueNamer.MakeUnique("thumbnail_object_instance");
            CameraName = uniqueNamer.MakeUnique("thumbnail_camera");
            CameraInstanceName = uniqueNamer.MakeUnique("thumbnail_camera_instance");
            SceneName = uniqueNamer.MakeUnique("thumbnail_scene");
            OptionsName = uniqueNamer.MakeUnique("thumbnail_options");
            RootGroupName = uniqueNamer.MakeUnique("thumbnail_rootgroup");
            GroupName = uniqueNamer.MakeUnique("thumbnail_group");
        }

        private static ILog _log = LogManager.GetLogger();

        public abstract BitmapSource RenderThumbnail(Common.DataModel.DataModels.IBaseDataModel dataModel, bool allowMapperCreation);

        public IRendererApiProvider RendererApiProvider { get; set; }
        public ICurrentViewportContextProvider CurrentViewportContextProvider { get; set; }
        public IUniqueNamer UniqueNamer { get; set; }

        public IRenderer SceneRenderer { get; set; }
        public IRenderTarget RenderTarget { get; set; }

        public string ObjectName { get; set; }
        public string ObjectInstanceName { get; set; }
        public string CameraName { get; set; }
        public string CameraInstanceName { get; set; }
        public string SceneName { get; set; }
        public string OptionsName { get; set; }
        public string RootGroupName { get; set; }
        public string GroupName { get; set; }
        public IMaterialMapUpdater MaterialUpdater { get; set; }

        public void Shutdown()
        {
            lock (_lock)
            {
                ShutdownScene();
            }
        }

        /// <summary>
        /// Both virtual methods throw unless a derived class overrides them.
        /// </summary>
        public virtual void ConstructScene()
        {
            throw new NotImplementedException("Should be providing override in derived class");
        }
        public virtual void RenderThumbnail()
        {
            throw new NotImplementedException("Should be providing override in derived class");
        }
        /// <summary>
        /// Nulling each reference after disposal makes repeated calls harmless; the renderer API
        /// still frees memory for SceneName on every call.
        /// </summary>
        protected virtual void ShutdownScene()
        {
            if (RenderTarget != null)
            {
                RenderTarget.Dispose();
                RenderTarget = null;
            }

            if (SceneRenderer != null)
            {
                SceneRenderer.Dispose();
                SceneRenderer = null;
            }

            RendererApiProvider.RendererApi.CleanMemory(SceneName);
        }

        /// <summary>
        /// Since &amp;&amp; binds tighter than ||, this is true when the method supports denoising
        /// and either the CPU is enabled with a CPU denoiser or the GPU denoiser fits the user's
        /// minimum graphics memory setting; with CPU disabled, only the GPU check decides.
        /// </summary>
        protected bool SupportsDenoiser(RenderingMethodEnum method)
        {
            return RendererApiProvider.RendererApi.SupportsDenoiser(method) && 
                   (RendererApiProvider.RendererApi.IsCpuEnabled() && RendererApiProvider.RendererApi.SupportsCpuDenoiser() || 
                    RendererApiProvider.RendererApi.SupportsGpuDenoiser(CurrentViewportContextProvider.FindVisibleViewportViewContext()
                       .Get<IUserSettings>().MinimumGraphicsMemoryForDenoiser));
        }

        /// <summary>
        /// Returns null when no viewport is visible or the visible context has no render view
        /// manager.
        /// </summary>
        public IEnvironmentMapper FindCurrentEnvironmentMapper()
        {
            var visibleContext = CurrentViewportContextProvider.FindVisibleViewportViewContext();
            if (visibleContext == null)
                return null;
            var renderViewManager = visibleContext.GetService<IRenderViewManager>();
            return renderViewManager == null ? null : renderViewManager.ViewportEnvironment;
        }

        public BitmapSource DoRenderThumbnail()
        {
            var raytracer = RendererApiProvider.RendererApi;

            // Stops every other render on the shared API before the thumbnail render takes it
            // over.
            RendererApiProvider.RendererApi.CancelAllRenders(false);

            // The pass count comes from the renderer API details, and the render is scoped in the
            // log.
            using (_log.Scope("Rendering material thumbnail"))
                SceneRenderer.Render(RenderTarget, true, RendererApiProvider.RendererApi.Details.ThumbnailRenderPasses);

            // Invoke blocks until the UI thread has deleted the material attribute and let the
            // optional updater destroy its data, all in one committed transaction.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Remove the material
                using (var transaction = raytracer.CreateTransaction(SceneName))
                {
                    transaction.DeleteAttribute(ObjectInstanceName, "material");
                    MaterialUpdater?.Destroy(transaction);
                    transaction.Commit();
                }
            });

            // Copy output to buffer
            var buffer = raytracer.CreateRenderTargetBuffer(SceneName);
            // Captures the render target's output before ShutdownScene disposes the target.
            buffer.StoreFromRenderTarget(RenderTarget);

            // Try to use GPU render target to generate a bitmap source
            var surface = buffer.GetGpuData();
            // Stays null if there is no GPU surface, which sends control to the system-memory
            // path.
            BitmapSource img = null;
            if (surface != null)
            {
                // The device context comes from the first shell base context found among the
                // visible viewport's ancestors.
                var device = CurrentViewportContextProvider.FindVisibleViewportViewContext()
                                                .FindAllAncestorsInclusive<IShellBaseContext>()
                                                .First().Get<IDeviceManager>().GetDeviceContextForTarget();
                // The lock orders access to the buffer within this process, and the keyed mutex
                // orders it with the GPU side.
                lock (buffer.GetMutexLockObject())
                {
                    // Acquires on the buffer's key and releases on key plus one; if the key is 4,
                    // release passes 5 to the next waiter.
                    var mutexValue = (long)buffer.GetMutexAcquire();
                    using (var keyedMutex = surface.QueryInterface<KeyedMutex>())
                    {
                        keyedMutex.Acquire(mutexValue, int.MaxValue);
                        try
                        {
                            img = device.Get<SurfaceToBitmap>().ConvertGPUSurfaceToBitmapImage(surface);
                        }
                        finally
                        {
                            // Runs even if conversion throws, so the mutex is always handed on.
                            keyedMutex.Release(++mutexValue);
                        }
                    }
                }
            }

            // GPU path succeeded, so clean up and return without touching system memory.
            if (img != null)
            {
                buffer.Dispose();
                ShutdownScene();
                return img;
            }

            // If not, bounce through system memory and flip r and b channels
            var data = ImageOutputHelper.ConvertIntPtrToBytesAndFlipRB(buffer);
            // The pixel bytes are already copied out, so the buffer can go before the bitmap is
            // built.
            buffer.Dispose();

            ShutdownScene();

            // Build the bitmap
            img = BitmapSource.Create(ThumbnailResolution, ThumbnailResolution, 72, 72,
                System.Windows.Media.PixelFormats.Bgra32, null, data, 4 * ThumbnailResolution);
            // Freezing makes the bitmap immutable, so it can be used from threads other than the
            // one that created it.
            img.Freeze();
            return img;
        }
    }
}
