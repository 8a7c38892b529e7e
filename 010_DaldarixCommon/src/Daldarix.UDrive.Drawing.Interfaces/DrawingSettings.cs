/*
 * Per-frame toggles for overlays and image options. Manipulators, selections and world axes start
 * on; cameras, lights, animation and physics paths, white balance and supersampling start off
 * until set.
 */
namespace Daldarix.UDrive.Drawing.Interfaces
{
    /// <summary>
    /// What one frame shows besides the scene.
    /// </summary>
    public class DrawingSettings
    {
        public bool ShowManipulators { get; set; } = true;

        public bool ShowSelections { get; set; } = true;

        public bool ShowWorldAxes { get; set; } = true;

        public bool ShowCameras { get; set; }

        public bool ShowLights { get; set; }

        public bool ShowAnimationPath { get; set; }

        public bool ShowPhysicsPath { get; set; }

        public bool EnableWhiteBalance { get; set; }

        public bool SuperSamplingOn { get; set; }
    }
}
