using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.System;
using Daldarix.Raytrace.Drawing.Viewer.Interfaces;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;

namespace Daldarix.Rendering.ApplicationLayer
{
    /// <summary>
    /// The renderer scene of the viewport. It declares the scene when created: empty options, an empty
    /// root group and a camera whose window covers the viewport's size, so that a renderer has a view
    /// to render. No environment is declared.
    /// </summary>
    public class RenderViewManager : IRenderViewManager
    {
        private const string CameraName = "viewport_camera";
        private const string CameraInstanceName = "viewport_camera_instance";
        private const string RootGroupName = "viewport_root";

        private readonly UserSettings userSettings;

        public RenderViewManager(IViewportTransactor viewportTransactor, UserSettings userSettings, IViewportInformation viewport)
        {
            this.userSettings = userSettings;

            var size = viewport.CurrentSize;
            using (ITransactionApi transaction = viewportTransactor.PushNonBroadcastTransaction())
            {
                // The camera and its instance first: the options and the scene read the camera.
                transaction.DeclareCamera(CameraName, new Camera
                {
                    ResolutionX = size.X,
                    ResolutionY = size.Y,
                    WindowXH = size.X - 1,
                    WindowYH = size.Y - 1,
                    Aspect = (double)size.X / size.Y,
                    FocalLength = 0.05,
                    PostProcessing = new CameraPostprocessingData()
                });
                transaction.DeclareInstance(CameraInstanceName, new Instance { Attached = CameraName });
                transaction.DeclareGroup(RootGroupName, new Group());
                transaction.DeclareOptions(OptionsName, new Options());
                transaction.DeclareScene(SceneName, new Scene { CameraInstance = CameraInstanceName, RootGroup = RootGroupName, Options = OptionsName });
            }
        }

        public string SceneName
        {
            get { return "viewport_scene"; }
        }

        public string OptionsName
        {
            get { return "viewport_options"; }
        }

        /// <summary>
        /// Null: the viewport scene has no environment.
        /// </summary>
        public IEnvironmentMapper ViewportEnvironment
        {
            get { return null; }
        }

        public int GetSampleCount()
        {
            return userSettings.RendererSelection == RenderingMethodEnum.Fast
                ? userSettings.FastRenderingSampleCount
                : userSettings.AccurateRenderingSampleCount;
        }
    }
}
