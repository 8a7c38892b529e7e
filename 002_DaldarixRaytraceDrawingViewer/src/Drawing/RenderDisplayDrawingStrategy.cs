using Daldarix.Raytrace.Drawing.Viewer.Interfaces;
using Daldarix.UDrive.Drawing.Interfaces;
using Daldarix.UDrive.ProjectDrawing.DrawingStrategy;

namespace Daldarix.Raytrace.Drawing.Viewer.Drawing
{
    /// <summary>
    /// Draws the ray-traced image of the assigned render targets as the viewport, with the UI
    /// drawn over it using the render drawing toolkit.
    /// </summary>
    public class RenderDisplayDrawingStrategy : ProjectDrawingStrategy
    {
        public RenderDisplayDrawingStrategy(object documentContextProvider, object sceneUser, object lightUser,
                                            object modelVisualization, object modelSceneIDMapping,
                                            object modelGroundShadowIDMapping, object toolKit,
                                            object lightVisualization, object cameraUser,
                                            IGlobalDrawingSettings globalDrawingSettings,
                                            object cameraVisualization, object backgroundUser,
                                            IRenderDrawingToolkit renderDrawingToolkit, object decalUser,
                                            object cutPlaneVisualizer, object cutPlaneUser)
        {
            DocumentContextProvider = documentContextProvider;
            SceneUser = sceneUser;
            LightUser = lightUser;
            ModelVisualization = modelVisualization;
            ModelSceneIDMapping = modelSceneIDMapping;
            ModelGroundShadowIDMapping = modelGroundShadowIDMapping;
            ToolKit = toolKit;
            LightVisualization = lightVisualization;
            CameraUser = cameraUser;
            GlobalDrawingSettings = globalDrawingSettings;
            CameraVisualization = cameraVisualization;
            BackgroundUser = backgroundUser;
            RenderDrawingToolkit = renderDrawingToolkit;
            DecalUser = decalUser;
            CutPlaneVisualizer = cutPlaneVisualizer;
            CutPlaneUser = cutPlaneUser;
        }

        public object DocumentContextProvider { get; }
        public object SceneUser { get; }
        public object LightUser { get; }
        public object ModelVisualization { get; }
        public object ModelSceneIDMapping { get; }
        public object ModelGroundShadowIDMapping { get; }
        public object ToolKit { get; }
        public object LightVisualization { get; }
        public object CameraUser { get; }
        public IGlobalDrawingSettings GlobalDrawingSettings { get; }
        public object CameraVisualization { get; }
        public object BackgroundUser { get; }
        public IRenderDrawingToolkit RenderDrawingToolkit { get; }
        public object DecalUser { get; }
        public object CutPlaneVisualizer { get; }
        public object CutPlaneUser { get; }

        /// <summary>
        /// The targets whose texture assets are drawn.
        /// </summary>
        public IRenderTargets RenderTargets { get; private set; }

        public void AssignRenderTargets(IRenderTargets renderTargets)
        {
            RenderTargets = renderTargets;
        }
    }
}
