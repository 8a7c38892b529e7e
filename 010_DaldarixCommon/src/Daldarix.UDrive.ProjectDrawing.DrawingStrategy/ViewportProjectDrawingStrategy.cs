/*
 * A project drawing strategy for the work viewport, built from the viewport's drawing services and
 * its device's global drawing settings. The inherited Initialize later supplies the currents,
 * selections and asset accessor it draws.
 */
using Daldarix.UDrive.Drawing.Interfaces;

namespace Daldarix.UDrive.ProjectDrawing.DrawingStrategy
{
    /// <summary>
    /// Draws the work viewport with the raster renderer: the scene, its visualizers and the UI
    /// helpers.
    /// </summary>
    public class ViewportProjectDrawingStrategy : ProjectDrawingStrategy
    {
        /// <summary>
        /// Most parameter names match members of DocumentDrawingContext, plus the toolkit and the
        /// global drawing settings.
        /// </summary>
        public ViewportProjectDrawingStrategy(object documentContextProvider, object cameraVisualization, object cameraUser,
                                              IGlobalDrawingSettings globalDrawingSettings, object lightUser, object sceneUser,
                                              object decalUser, object dropTargetVisualizer, object modelVisualization,
                                              object lightVisualization, object animationVisualizer, object toolKit,
                                              object modelSceneIDMapping, object modelGroundShadowIDMapping,
                                              object physicsPathVisualizer, object cutPlaneVisualizer, object cutPlaneUser)
        {
        }
    }
}
