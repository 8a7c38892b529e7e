// Stand-in for the Stellar engine binding: lights, the environment (image-based light and artistic sky)
// and the ground. Each keeps what is set on it; the environment lights give the colour that the
// stand-in renderer shows where nothing else covers the frame.
using Daldarix.Common.Base.Types;

namespace Daldarix.Raytrace.Stellar
{
    public enum StellarLightKind
    {
        Directional,
        Spot,
        Point,
        AreaRectangle,
        AreaDisk,
        AreaCylinder,
        AreaSphere,
        AreaSpot
    }

    public class StellarLight : StellarSceneObject
    {
        internal StellarLight(StellarScene scene, StellarLightKind kind, StellarSpectrum spectrum, StellarEmission emission)
            : base(scene)
        {
            Kind = kind;
            Spectrum = spectrum;
            Emission = emission;
        }

        public StellarLightKind Kind { get; }
        public StellarSpectrum Spectrum { get; }
        public StellarEmission Emission { get; }

        /// <summary>
        /// The IES profile file of a point light, or null.
        /// </summary>
        public string IesProfile { get; internal set; }

        public bool Hidden { get; private set; }
        public bool VisibleToCamera { get; private set; } = true;
        public Float3 Scale { get; private set; } = Float3.One;
        public Float3 Rotation { get; private set; }

        public void Show()
        {
            Hidden = false;
        }

        public void Hide()
        {
            Hidden = true;
        }

        public void SetVisibilityToCamera(bool visible)
        {
            VisibleToCamera = visible;
        }

        /// <summary>
        /// Orients the light by scale and rotation angles (radians about X, Y, Z).
        /// </summary>
        public void Transform(Float3 scale, Float3 rotation)
        {
            Scale = scale;
            Rotation = rotation;
        }
    }

    public class StellarAreaLight : StellarLight
    {
        internal StellarAreaLight(StellarScene scene, StellarLightKind kind, StellarSpectrum spectrum, StellarEmission emission)
            : base(scene, kind, spectrum, emission)
        {
        }

        public float Radius { get; internal set; }
        public float InnerAngle { get; internal set; }
        public float OuterAngle { get; internal set; }
        public bool IsMatte { get; private set; }

        public void SetMatte(bool matte)
        {
            IsMatte = matte;
        }
    }

    /// <summary>
    /// Base of the two environment lights.
    /// </summary>
    public abstract class StellarEnvironmentLight : StellarSceneObject
    {
        protected StellarEnvironmentLight(StellarScene scene) : base(scene)
        {
        }

        public bool Hidden { get; private set; }
        public bool VisibleToCamera { get; private set; } = true;
        public bool VisibleToRefraction { get; private set; } = true;

        public void Show()
        {
            Hidden = false;
        }

        public void Hide()
        {
            Hidden = true;
        }

        public bool IsHidden() => Hidden;

        public void SetVisibilityToCamera(bool visible)
        {
            VisibleToCamera = visible;
        }

        public void SetVisibilityToRefraction(bool visible)
        {
            VisibleToRefraction = visible;
        }

        /// <summary>
        /// The linear colour the environment shows the camera, or null when it shows nothing.
        /// </summary>
        public abstract Color3F? Radiance();
    }

    public class StellarHdriLight : StellarEnvironmentLight
    {
        internal StellarHdriLight(StellarScene scene) : base(scene)
        {
        }

        public StellarSphereSampler Texture { get; private set; }
        public float Brightness { get; private set; } = 1f;
        public float Height { get; private set; }
        public float Radius { get; private set; }
        public bool GroundFlattened { get; private set; }

        public void SetTexture(StellarSphereSampler sampler)
        {
            Texture = sampler;
        }

        public void SetBrightness(float brightness)
        {
            Brightness = brightness;
        }

        public void SetHeight(float height)
        {
            Height = height;
        }

        public void SetRadius(float radius)
        {
            Radius = radius;
        }

        public void FlattenGround(bool flatten)
        {
            GroundFlattened = flatten;
        }

        /// <summary>
        /// The mean colour of the environment image times the brightness.
        /// </summary>
        public override Color3F? Radiance()
        {
            if (Texture?.Texture == null)
            {
                return null;
            }

            return Texture.Texture.AverageColor().ToColor3F() * Brightness;
        }
    }

    public class StellarArtisticSkyLight : StellarEnvironmentLight
    {
        internal StellarArtisticSkyLight(StellarScene scene) : base(scene)
        {
        }

        public float Multiplier { get; private set; } = 1f;
        public float Haze { get; private set; }
        public float RedBlueShift { get; private set; }
        public float Saturation { get; private set; } = 1f;
        public float HorizonHeight { get; private set; }
        public float HorizonBlur { get; private set; }
        public float SunDiskIntensity { get; private set; } = 1f;
        public float SunDiskScale { get; private set; } = 1f;
        public float SunGlowIntensity { get; private set; } = 1f;
        public Color3F RGBUnitConversion { get; private set; } = Color3F.White;
        public Color3F GroundColor { get; private set; }
        public Color3F NightColor { get; private set; }
        public Float3 SunDirection { get; private set; } = new Float3(0f, 0f, -1f);
        public bool PhysicallyScaledSun { get; private set; }

        public void SetMultiplier(float value) => Multiplier = value;
        public void SetHaze(float value) => Haze = value;
        public void SetRedBlueShift(float value) => RedBlueShift = value;
        public void SetSaturation(float value) => Saturation = value;
        public void SetHorizonHeight(float value) => HorizonHeight = value;
        public void SetHorizonBlur(float value) => HorizonBlur = value;
        public void SetSunDiskIntensity(float value) => SunDiskIntensity = value;
        public void SetSunDiskScale(float value) => SunDiskScale = value;
        public void SetSunGlowIntensity(float value) => SunGlowIntensity = value;
        public void SetRGBUnitConversion(Color3F value) => RGBUnitConversion = value;
        public void SetGroundColor(Color3F value) => GroundColor = value;
        public void SetNightColor(Color3F value) => NightColor = value;
        public void SetSunDirection(Float3 value) => SunDirection = value;
        public void SetPhysicallyScaledSun(bool value) => PhysicallyScaledSun = value;

        /// <summary>
        /// By day the unit conversion colour times the multiplier, by night the night colour. The
        /// sun direction is the way its light travels (+Z up), so the sun is up while it points down.
        /// </summary>
        public override Color3F? Radiance()
        {
            return SunDirection.Z < 0f ? RGBUnitConversion * Multiplier : NightColor;
        }
    }

    public class StellarGround : StellarSceneObject
    {
        internal StellarGround(StellarScene scene) : base(scene)
        {
        }

        public bool Infinite { get; private set; }
        public bool Visible { get; private set; }
        public bool Faded { get; private set; }
        public float Reflectivity { get; private set; }
        public float Glossiness { get; private set; }
        public float ShadowIntensity { get; private set; }

        public void SetInfinite(bool infinite) => Infinite = infinite;
        public void SetVisibilty(bool visible) => Visible = visible;
        public void SetFaded(bool faded) => Faded = faded;
        public void SetReflectivity(float value) => Reflectivity = value;
        public void SetGlossiness(float value) => Glossiness = value;
        public void SetShadowIntensity(float value) => ShadowIntensity = value;
    }
}
