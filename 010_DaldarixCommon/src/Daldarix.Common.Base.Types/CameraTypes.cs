namespace Daldarix.Common.Base.Types
{
    /// <summary>
    /// The projections a camera can have.
    /// </summary>
    public enum CameraTypes
    {
        Perspective,
        Orthographic,

        /// <summary>
        /// The 360-degree latitude/longitude camera (stereo or not).
        /// </summary>
        SphericalStereoscopic,

        /// <summary>
        /// Another name of <see cref="SphericalStereoscopic"/>: the same 360-degree camera.
        /// </summary>
        LatLng360 = SphericalStereoscopic
    }

    /// <summary>
    /// A camera's stereo mode; any value but <see cref="None"/> renders two eyes.
    /// </summary>
    public enum CameraStereoTypes : uint
    {
        None = 0,

        /// <summary>
        /// The two eyes one above the other, each half the image height.
        /// </summary>
        StereoCrossEyes = 1
    }
}
