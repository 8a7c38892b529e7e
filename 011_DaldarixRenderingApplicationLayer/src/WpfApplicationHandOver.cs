using System.Windows;
using Daldarix.Common.Image;
using Daldarix.Raytrace.Drawing.Viewer.Drawing;
using Daldarix.Raytrace.Drawing.Viewer.Snapshot;
using Daldarix.Raytrace.Drawing.Viewer.Thumbnail;
using Daldarix.Rendering.ApplicationLayer.Contexts;
using Daldarix.UDrive.DrawingEngine;

namespace Daldarix.Rendering.ApplicationLayer
{
    /// <summary>
    /// Hands the run over to the WPF application, <see cref="Application.Current"/>, on which the viewer
    /// relies. It first creates in the rendering context what needs WPF to exist at all: the drawing
    /// engine, the drawing controller, snapshots and thumbnails. The main window shows the viewport's
    /// draw control, which the drawing controller draws into; the render driver starts when the
    /// application does and shuts down when it exits. WPF types appear only in method bodies of this type
    /// and of FrameQueueing, so that WPF assemblies load when the hand-over comes.
    /// </summary>
    internal static class WpfApplicationHandOver
    {
        internal static int Run(RenderingContext context)
        {
            context.Create<DrawingManager>();
            context.Create<ProjectDrawingManager>();
            context.Create<ProjectThumbnailBuilder>();
            context.Create<VideoDecoderPluginManager>();
            var drawControl = context.Create<DrawControl>();
            var drawingController = context.Create<RenderProjectDrawingController>();
            context.Create<RenderSnapshotManager>();
            context.Create<MaterialThumbnailRenderer>();
            context.Create<IesProfileThumbnailRenderer>();
            context.Create<ImageTranslatorBitmapSource>();
            context.Create<DataModelThumbnailBuilder>();
            context.Create<NodeThumbnailQueue>();
            drawingController.SetControlTarget(drawControl);

            var application = Application.Current ?? new Application();
            application.Startup += (sender, e) => context.RenderDriver.Initialize(false);
            application.Exit += (sender, e) => context.RenderDriver.Shutdown();
            return application.Run(new Window { Title = "Viewport", Content = drawControl });
        }
    }
}
