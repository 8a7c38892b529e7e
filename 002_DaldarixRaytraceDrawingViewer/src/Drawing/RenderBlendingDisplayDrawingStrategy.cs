using Daldarix.Raytrace.Drawing.Viewer.Interfaces;
using Daldarix.UDrive.Drawing.Interfaces;
using Daldarix.UDrive.ProjectDrawing.DrawingStrategy;

namespace Daldarix.Raytrace.Drawing.Viewer.Drawing
{
    /// <summary>
    /// Draws the raster viewport and the ray-traced image of the assigned render targets blended
    /// together, the ray-traced image taking the given share.
    /// </summary>
    public class RenderBlendingDisplayDrawingStrategy : ProjectDrawingStrategy
    {
        public RenderBlendingDisplayDrawingStrategy(object documentContextProvider, object sceneUser, object lightUser,
                                                    object modelVisualization, object modelSceneIDMapping,
                                                    object modelGroundShadowIDMapping, object toolKit,
                                                    object lightVisualization, object cameraUser,
                                                    IGlobalDrawingSettings globalDrawingSettings,
                                                    object cameraVisualization, object backgroundUser,
                                                    IRenderDrawingToolkit renderDrawingToolkit, object decalUser,
                                                    object animationVisualizer, object physicsPathVisualizer,
                                                    object postProcessingPassGenerator, object cutPlaneUser,
                                                    object cutPlaneVisualizer)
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
            AnimationVisualizer = animationVisualizer;
            PhysicsPathVisualizer = physicsPathVisualizer;
            PostProcessingPassGenerator = postProcessingPassGenerator;
            CutPlaneUser = cutPlaneUser;
            CutPlaneVisualizer = cutPlaneVisualizer;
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
        public object AnimationVisualizer { get; }
        public object PhysicsPathVisualizer { get; }
        public object PostProcessingPassGenerator { get; }
        public object CutPlaneUser { get; }
        public object CutPlaneVisualizer { get; }

        public IRenderTargets RenderTargets { get; private set; }

        /// <summary>
        /// 0 shows only the raster image, 1 only the ray-traced one.
        /// </summary>
        public float RayTracedShare { get; private set; }

        public void AssignRenderTextures(IRenderTargets renderTargets, float rayTracedShare)
        {
            RenderTargets = renderTargets;
            RayTracedShare = rayTracedShare;
        }
    }
}
