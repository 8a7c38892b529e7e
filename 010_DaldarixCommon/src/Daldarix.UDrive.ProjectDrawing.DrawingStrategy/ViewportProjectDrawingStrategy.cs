using Daldarix.UDrive.Drawing.Interfaces;

namespace Daldarix.UDrive.ProjectDrawing.DrawingStrategy
{
    /// <summary>
    /// Draws the work viewport with the raster renderer: the scene, its visualizers and the UI
    /// helpers.
    /// </summary>
    public class ViewportProjectDrawingStrategy : ProjectDrawingStrategy
    {
        public ViewportProjectDrawingStrategy(object documentContextProvider, object cameraVisualization, object cameraUser,
                                              IGlobalDrawingSettings globalDrawingSettings, object lightUser, object sceneUser,
                                              object decalUser, object dropTargetVisualizer, object modelVisualization,
                                              object lightVisualization, object animationVisualizer, object toolKit,
                                              object modelSceneIDMapping, object modelGroundShadowIDMapping,
                                              object physicsPathVisualizer, object cutPlaneVisualizer, object cutPlaneUser)
        {
            DocumentContextProvider = documentContextProvider;
            CameraVisualization = cameraVisualization;
            CameraUser = cameraUser;
            GlobalDrawingSettings = globalDrawingSettings;
            LightUser = lightUser;
            SceneUser = sceneUser;
            DecalUser = decalUser;
            DropTargetVisualizer = dropTargetVisualizer;
            ModelVisualization = modelVisualization;
            LightVisualization = lightVisualization;
            AnimationVisualizer = animationVisualizer;
            ToolKit = toolKit;
            ModelSceneIDMapping = modelSceneIDMapping;
            ModelGroundShadowIDMapping = modelGroundShadowIDMapping;
            PhysicsPathVisualizer = physicsPathVisualizer;
            CutPlaneVisualizer = cutPlaneVisualizer;
            CutPlaneUser = cutPlaneUser;
        }

        public object DocumentContextProvider { get; }
        public object CameraVisualization { get; }
        public object CameraUser { get; }
        public IGlobalDrawingSettings GlobalDrawingSettings { get; }
        public object LightUser { get; }
        public object SceneUser { get; }
        public object DecalUser { get; }
        public object DropTargetVisualizer { get; }
        public object ModelVisualization { get; }
        public object LightVisualization { get; }
        public object AnimationVisualizer { get; }
        public object ToolKit { get; }
        public object ModelSceneIDMapping { get; }
        public object ModelGroundShadowIDMapping { get; }
        public object PhysicsPathVisualizer { get; }
        public object CutPlaneVisualizer { get; }
        public object CutPlaneUser { get; }
    }
}
