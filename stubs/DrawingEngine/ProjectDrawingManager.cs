// Stand-in for the host program's raster drawing engine, its project drawing: document drawing
// contexts on the program's device (the engine's visualizers and users are not rebuilt, so they are
// null), strategies built with the program's services, and thumbnails as plain images.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.UDrive.Drawing.Interfaces;
using Daldarix.UDrive.ProjectDrawing.Interfaces;

namespace Daldarix.UDrive.DrawingEngine
{
    public class ProjectDrawingManager : IProjectDrawingManager
    {
        private readonly IServiceProvider services;
        private readonly IDeviceManager deviceManager;

        public ProjectDrawingManager(IServiceProvider services, IDeviceManager deviceManager)
        {
            this.services = services;
            this.deviceManager = deviceManager;
        }

        /// <summary>
        /// The strategy's constructor gets the program's service of each parameter type; the
        /// engine's own objects (parameters typed object) are null.
        /// </summary>
        public T ConstructStrategyInBridgeContext<T>()
        {
            var constructor = typeof(T).GetConstructors().Single();
            var arguments = constructor.GetParameters()
                .Select(parameter => parameter.ParameterType == typeof(object) ? null : services.GetService(parameter.ParameterType))
                .ToArray();
            return (T)constructor.Invoke(arguments);
        }

        public DocumentDrawingContext InitializeDocumentDrawingContextForDrawControl(IDrawControl drawControl)
        {
            return new DocumentDrawingContext { Parent = deviceManager.GetDeviceContextForTarget(drawControl) };
        }

        public BitmapSource DrawCameraThumbnail(IBaseDataModel camera, IAnimationAssetAccessor assetAccessor, Size size, IAnimationCurrents currents, IProgressState progressState)
        {
            return PlainImages.Create((int)size.Width, (int)size.Height);
        }

        public BitmapSource DrawNodeThumbnail(IBaseDataModel dataModel, IAnimationAssetAccessor assetAccessor, Size size, IAnimationCurrents currents, IProgressState progressState)
        {
            return PlainImages.Create((int)size.Width, (int)size.Height);
        }

        public BitmapSource DrawNodeThumbnailWithoutMaterials(IBaseDataModel dataModel, IAssetAccessor assetAccessor, Size size, IProjectCurrents currents, IProgressState progressState)
        {
            return PlainImages.Create((int)size.Width, (int)size.Height);
        }
    }
}
