using System.Windows;
using Daldarix.Common.Interfaces.Raytrace.Drawing;

namespace Daldarix.Rendering.ApplicationLayer
{
    /// <summary>
    /// Hands the run over to the WPF application, <see cref="Application.Current"/>, on which the viewer
    /// relies; the render driver starts when the application does and shuts down when it exits. WPF
    /// types appear only in method bodies of this type and of FrameQueueing, so that WPF assemblies load
    /// when the hand-over comes.
    /// </summary>
    internal static class WpfApplicationHandOver
    {
        internal static int Run(IRenderDriver renderDriver)
        {
            var application = Application.Current ?? new Application();
            application.Startup += (sender, e) => renderDriver.Initialize(false);
            application.Exit += (sender, e) => renderDriver.Shutdown();
            return application.Run();
        }
    }
}
