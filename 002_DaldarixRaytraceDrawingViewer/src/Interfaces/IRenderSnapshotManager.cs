using System.Windows;
using System.Windows.Media.Imaging;
using Daldarix.Common.Interfaces.Progress;

namespace Daldarix.Raytrace.Drawing.Viewer.Interfaces
{
    /// <summary>
    /// Still images of the rendered view or of the work viewport.
    /// </summary>
    public interface IRenderSnapshotManager
    {
        BitmapImage CompositedSnapshot(IProgressState progressState);

        BitmapImage Snapshot(IProgressState progressState);

        BitmapImage DrawingSnapshot(IProgressState progressState, Size resolution);
    }
}
