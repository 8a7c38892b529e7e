using System.Windows;
using System.Windows.Media.Imaging;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.UDrive.Drawing.Interfaces;

namespace Daldarix.UDrive.ProjectDrawing.Interfaces
{
    /// <summary>
    /// Draws the project: sets up views for draw controls, builds drawing strategies and draws
    /// thumbnails of scene items.
    /// </summary>
    public interface IProjectDrawingManager
    {
        /// <summary>
        /// A drawing strategy of the given type, built with the services of the shared drawing
        /// context.
        /// </summary>
        T ConstructStrategyInBridgeContext<T>();

        DocumentDrawingContext InitializeDocumentDrawingContextForDrawControl(IDrawControl drawControl);

        BitmapSource DrawCameraThumbnail(IBaseDataModel camera, IAnimationAssetAccessor assetAccessor, Size size, IAnimationCurrents currents, IProgressState progressState);

        BitmapSource DrawNodeThumbnail(IBaseDataModel dataModel, IAnimationAssetAccessor assetAccessor, Size size, IAnimationCurrents currents, IProgressState progressState);

        BitmapSource DrawNodeThumbnailWithoutMaterials(IBaseDataModel dataModel, IAssetAccessor assetAccessor, Size size, IProjectCurrents currents, IProgressState progressState);
    }
}
