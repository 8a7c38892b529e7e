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
        }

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

        /// <summary>
        /// The ray-traced textures are bound over the raster scene the drawing engine draws.
        /// </summary>
        public override void Draw(BaseFrameContext frameContext)
        {
            RenderDisplayDrawingStrategy.ActivateRenderTextures(RenderTargets, frameContext.DeviceContext);
        }
    }
}
