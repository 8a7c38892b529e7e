using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Framework;

namespace Daldarix.Common.DataModel.DataModels
{
    /// <summary>
    /// A camera: where it looks from, its projection, stereo, toon and post-processing settings.
    /// </summary>
    public interface ICameraDataModel : IBaseDataModel
    {
        /// <summary>
        /// Camera to world; the camera looks along -c with b up and sits at d.
        /// </summary>
        Matrix34 Transform { get; }

        /// <summary>
        /// Vertical field of view in radians.
        /// </summary>
        float FieldOfView { get; }

        /// <summary>
        /// Width and height of the image, e.g. 16 and 9.
        /// </summary>
        Float2 AspectRatio { get; }

        CameraTypes CameraType { get; }

        CameraStereoTypes StereoMode { get; }

        bool ToonEnabled { get; }

        RenderLayers ToonBaseCanvas { get; }

        Color3F ToonEdgeColor { get; }

        float ToonDetailLevel { get; }

        CameraPostprocessingData PostProcessingData { get; }
    }
}
