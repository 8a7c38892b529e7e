using System.Windows.Media.Imaging;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Raytrace.Drawing.Viewer.Interfaces
{
    /// <summary>
    /// Renders preview images of scene items in a scene of its own.
    /// </summary>
    public interface IThumbnailRenderer
    {
        /// <summary>
        /// Null when the item is not of the renderer's kind or no renderer is ready.
        /// </summary>
        BitmapSource RenderThumbnail(IBaseDataModel dataModel, bool allowMapperCreation);

        void ConstructScene();

        void Shutdown();
    }
}
