using Daldarix.Common.Interfaces.Drawing;

namespace Daldarix.Common.Interfaces.Raytrace.Data
{
    /// <summary>
    /// A camera: image size and window (the rendered tile), projection, depth of field and the
    /// post-processing of its image. Lengths are in metres.
    /// </summary>
    public class Camera : AttributeSet
    {
        public int ResolutionX { get; set; }

        public int ResolutionY { get; set; }

        /// <summary>
        /// The rendered pixel window (inclusive); the whole image when it spans the resolution.
        /// </summary>
        public int WindowXL { get; set; }

        public int WindowXH { get; set; }

        public int WindowYL { get; set; }

        public int WindowYH { get; set; }

        /// <summary>
        /// The image width divided by its height.
        /// </summary>
        public double Aspect { get; set; }

        public double ClipMin { get; set; }

        public double ClipMax { get; set; }

        public bool Orthographic { get; set; }

        /// <summary>
        /// Half the visible height of an orthographic camera.
        /// </summary>
        public double OrthoHeight { get; set; }

        public double FocalLength { get; set; }

        /// <summary>
        /// The height of the film.
        /// </summary>
        public double Aperture { get; set; }

        /// <summary>
        /// The lens shift in pixels.
        /// </summary>
        public float OffsetX { get; set; }

        public float OffsetY { get; set; }

        public bool EnableDepthOfField { get; set; }

        public float DepthOfFieldDistance { get; set; }

        public float ApertureRadius { get; set; }

        public bool EnableBokeh { get; set; }

        public int BladeCount { get; set; }

        public float BladeAngle { get; set; }

        public bool BackplateLensEffectsEnabled { get; set; }

        public bool BackplateTonemappingEnabled { get; set; }

        public CameraPostprocessingData PostProcessing { get; set; }
    }

    /// <summary>
    /// A light; its emission comes from its material (a light shader graph).
    /// </summary>
    public class Light : AttributeSet
    {
        public enum LightShapes
        {
            Sphere,
            Rectangle,
            Disk,
            Cylinder,
            Round
        }

        public enum LightTypes
        {
            Point,
            Area,
            Mdl
        }

        public LightShapes LightShape { get; set; }

        public LightTypes LightType { get; set; }

        /// <summary>
        /// The radius of a sphere, disk or cylinder light.
        /// </summary>
        public double AreaSize { get; set; }

        /// <summary>
        /// The size of a rectangle light along X (a cylinder's length).
        /// </summary>
        public double x { get; set; }

        /// <summary>
        /// The size of a rectangle light along Y.
        /// </summary>
        public double y { get; set; }
    }
}
