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
        }

        /// <summary>
        /// The targets whose texture assets are drawn.
        /// </summary>
        public IRenderTargets RenderTargets { get; private set; }

        public void AssignRenderTargets(IRenderTargets renderTargets)
        {
            RenderTargets = renderTargets;
        }

        public override void Draw(BaseFrameContext frameContext)
        {
            ActivateRenderTextures(RenderTargets, frameContext.DeviceContext);
        }

        /// <summary>
        /// Brings the texture of each canvas and layer of the targets up to their latest copied
        /// frame and binds it, once usable, to its shader slot (in canvas then layer order).
        /// </summary>
        internal static void ActivateRenderTextures(IRenderTargets renderTargets, IDeviceContext deviceContext)
        {
            var slot = 0;
            for (var canvas = 0; canvas < renderTargets.CanvasCount; canvas++)
            {
                for (var layer = 0; layer < renderTargets.LayerCount(canvas); layer++, slot++)
                {
                    var texture = renderTargets.GetTextureAsset(canvas, layer);
                    texture.BuildTexture(deviceContext);
                    if (texture.IsUsableTexture())
                    {
                        texture.ActivateTexture(deviceContext, slot, slot);
                    }
                }
            }
        }
    }
}
