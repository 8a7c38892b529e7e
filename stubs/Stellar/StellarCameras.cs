// Stand-in for the Stellar engine binding: cameras, their background colour and backplate.
using Daldarix.Common.Base.Types;

namespace Daldarix.Raytrace.Stellar
{
    public enum StellarBackplateScaling
    {
        None,
        Fit,
        Fill
    }

    public enum StellarBackplateBorder
    {
        Transparent,
        Stretch
    }

    public abstract class StellarCamera : StellarSceneObject
    {
        protected StellarCamera(StellarScene scene) : base(scene)
        {
        }

        /// <summary>
        /// The colour shown instead of the environment, or null when disabled.
        /// </summary>
        public Color3F? Background { get; private set; }

        public StellarTexture Backplate { get; private set; }
        public int BackplateBrightness { get; private set; }
        public bool BackplateRefracted { get; private set; }
        public StellarBackplateScaling BackplateScaling { get; private set; }
        public StellarBackplateBorder BackplateBorder { get; private set; }

        /// <summary>
        /// The part of the frame the backplate covers (x0, x1, y0, y1 as fractions).
        /// </summary>
        public (float X0, float X1, float Y0, float Y1) BackplateRegion { get; private set; } = (0f, 1f, 0f, 1f);

        public float ShutterOpen { get; private set; }
        public float ShutterClose { get; private set; }

        public void SetBackground(float r, float g, float b)
        {
            Background = new Color3F(r, g, b);
        }

        public void DisableBackground()
        {
            Background = null;
        }

        /// <summary>
        /// Sets or (with a null texture) clears the backplate, shown at the given brightness.
        /// </summary>
        public void SetBackplate(StellarTexture texture, int brightness, bool refract, StellarBackplateScaling scaling,
            StellarBackplateBorder border)
        {
            Backplate = texture;
            BackplateBrightness = brightness;
            BackplateRefracted = refract;
            BackplateScaling = scaling;
            BackplateBorder = border;
            BackplateRegion = (0f, 1f, 0f, 1f);
        }

        public void SetBackplateCustomRegion(StellarTexture texture, int brightness, bool refract, float x0, float x1, float y0,
            float y1, StellarBackplateBorder border)
        {
            Backplate = texture;
            BackplateBrightness = brightness;
            BackplateRefracted = refract;
            BackplateScaling = StellarBackplateScaling.None;
            BackplateBorder = border;
            BackplateRegion = (x0, x1, y0, y1);
        }

        public void SetShutterTime(float open, float close)
        {
            ShutterOpen = open;
            ShutterClose = close;
        }
    }

    public class StellarThinLensCamera : StellarCamera
    {
        internal StellarThinLensCamera(StellarScene scene) : base(scene)
        {
        }

        public float SensorWidth { get; private set; }
        public float SensorHeight { get; private set; }
        public float FocalLength { get; private set; }
        public float ApertureRadius { get; private set; }
        public int BladeCount { get; private set; }
        public float BladeAngle { get; private set; }
        public float FocusDistance { get; private set; }
        public float LensShiftX { get; private set; }
        public float LensShiftY { get; private set; }

        public void SetSensorSize(float width, float height)
        {
            SensorWidth = width;
            SensorHeight = height;
        }

        public void SetFocalLength(float focalLength) => FocalLength = focalLength;

        public void SetApertureRadius(float radius, int blades, float angle)
        {
            ApertureRadius = radius;
            BladeCount = blades;
            BladeAngle = angle;
        }

        public void SetDOF(float focusDistance) => FocusDistance = focusDistance;

        public void ShiftLens(float x, float y)
        {
            LensShiftX = x;
            LensShiftY = y;
        }
    }

    public class StellarOrthoCamera : StellarCamera
    {
        internal StellarOrthoCamera(StellarScene scene) : base(scene)
        {
        }

        public float SensorWidth { get; private set; }
        public float SensorHeight { get; private set; }
        public float ApertureRadius { get; private set; }
        public float FocusDistance { get; private set; }
        public float LensShiftX { get; private set; }
        public float LensShiftY { get; private set; }

        public void SetSensorSize(float width, float height)
        {
            SensorWidth = width;
            SensorHeight = height;
        }

        public void SetApertureRadius(float radius) => ApertureRadius = radius;

        public void SetDOF(float focusDistance) => FocusDistance = focusDistance;

        public void ShiftLens(float x, float y)
        {
            LensShiftX = x;
            LensShiftY = y;
        }
    }

    /// <summary>
    /// A 360 degree latitude-longitude camera.
    /// </summary>
    public class StellarLatLonCamera : StellarCamera
    {
        internal StellarLatLonCamera(StellarScene scene) : base(scene)
        {
        }

        public bool Stereo { get; private set; }

        public void SetStereo(bool stereo) => Stereo = stereo;
    }
}
