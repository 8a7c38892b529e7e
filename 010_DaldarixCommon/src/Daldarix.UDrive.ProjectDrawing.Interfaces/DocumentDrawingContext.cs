namespace Daldarix.UDrive.ProjectDrawing.Interfaces
{
    /// <summary>
    /// The drawing services of one document view, handed to the drawing strategies; Parent is the
    /// device adapter context they draw with.
    /// </summary>
    public class DocumentDrawingContext
    {
        public object Parent { get; set; }

        public object DocumentContextProvider { get; set; }

        public object SceneUser { get; set; }

        public object LightUser { get; set; }

        public object CameraUser { get; set; }

        public object DecalUser { get; set; }

        public object BackgroundUser { get; set; }

        public object CutPlaneUser { get; set; }

        public object ModelVisualization { get; set; }

        public object LightVisualization { get; set; }

        public object CameraVisualization { get; set; }

        public object AnimationVisualizer { get; set; }

        public object PhysicsPathVisualizer { get; set; }

        public object CutPlaneVisualizer { get; set; }

        public object DropTargetVisualizer { get; set; }

        public object ModelSceneIDMapping { get; set; }

        public object ModelGroundShadowIDMapping { get; set; }
    }
}
