using System.Windows;

namespace Daldarix.Rendering.ApplicationLayer
{
    /// <summary>
    /// Hands the run over to the WPF application, <see cref="Application.Current"/>, on which the viewer
    /// relies. The only type here that names WPF, so that WPF assemblies load when the hand-over comes.
    /// </summary>
    internal static class WpfApplicationHandOver
    {
        internal static int Run()
        {
            var application = Application.Current ?? new Application();
            return application.Run();
        }
    }
}
