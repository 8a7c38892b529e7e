using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Graphics.Material
{
    /// <summary>
    /// The kind of a material and its values as the user edits them; each kind is a subclass.
    /// Colours are gamma-encoded as shown to the user.
    /// </summary>
    public abstract class UserMaterial
    {
        public bool TwoSidedRendering { get; set; }
    }

    public class AnisotropicMaterial : UserMaterial
    {
        public Color3F DiffuseColor { get; set; }
        public Color3F ReflectionColor { get; set; }
        public float Roughness { get; set; }
        public float IndexOfRefraction { get; set; }

        /// <summary>
        /// The stretch of the highlight, 0 (round) to 1.
        /// </summary>
        public float Eccentricity { get; set; }

        public float AnisotropyRotation { get; set; }

        /// <summary>
        /// The colour the material shows most (its diffuse colour).
        /// </summary>
        public Color3F GetPrimaryColoring()
        {
            return DiffuseColor;
        }
    }

    public class BackscatterMaterial : UserMaterial
    {
        public Color3F DiffuseColor { get; set; }
        public Color3F ReflectionColor { get; set; }
        public float Roughness { get; set; }
        public float IndexOfRefraction { get; set; }
        public float Eccentricity { get; set; }
        public float AnisotropyRotation { get; set; }

        /// <summary>
        /// The colour the material shows most (its diffuse colour).
        /// </summary>
        public Color3F GetPrimaryColoring()
        {
            return DiffuseColor;
        }
    }

    /// <summary>
    /// A plain colour that emits light.
    /// </summary>
    public class ColorMaterial : UserMaterial
    {
        public Color4F Color { get; set; }

        public float Intensity { get; set; }

        public EmissiveFacingEnum EmissiveFacing { get; set; }

        /// <summary>
        /// The emitted colour: <see cref="Color"/> scaled by <see cref="Intensity"/>.
        /// </summary>
        public Color4F EmissiveColor
        {
            get { return new Color4F(Color.R * Intensity, Color.G * Intensity, Color.B * Intensity, Color.A); }
        }
    }

    public class EmissiveMaterial : ColorMaterial
    {
    }

    /// <summary>
    /// Which sides of a surface emit light.
    /// </summary>
    public enum EmissiveFacingEnum
    {
        Front,
        Back,
        Both
    }

    public class GenericMaterial : UserMaterial
    {
        public Color3F DiffuseColor { get; set; }
        public Color3F ReflectionColor { get; set; }
        public Color3F SpecularColor { get; set; }
        public Color3F DiffuseTransmission { get; set; }
        public Color3F Transmission { get; set; }
        public Color3F TransparencyColor { get; set; }
        public Color4F EmissiveColor { get; set; }
        public float IndexOfRefraction { get; set; }
        public float Roughness { get; set; }
        public float ColorDensity { get; set; }
    }

    /// <summary>
    /// A material from an AxF measurement file.
    /// </summary>
    public class GenericAxfMaterial : UserMaterial
    {
    }

    /// <summary>
    /// A material from an MDL module: its parameters by name plus the PBR values distilled from it.
    /// </summary>
    public class GenericMdlMaterial : UserMaterial
    {
        public GenericMdlMaterial()
        {
            MaterialParameterItemList = new global::System.Collections.Generic.List<MaterialParameterItem>();
        }

        public global::System.Collections.Generic.List<MaterialParameterItem> MaterialParameterItemList { get; set; }

        public Color3F DiffuseColor { get; set; }
        public Color3F SpecularColor { get; set; }
        public Color3F TransparencyColor { get; set; }
        public Color3F SubSurfaceColor { get; set; }
        public Color3F AttenuationColor { get; set; }
        public float PbrTransparency { get; set; }
        public float PbrSpecular { get; set; }
        public float SpecularRoughness { get; set; }
        public float IndexOfRefraction { get; set; }
        public float PbrMetallic { get; set; }
        public float PbrClearcoatAmount { get; set; }
        public float ClearcoatRoughness { get; set; }
        public float PbrColorDensity { get; set; }

        /// <summary>
        /// Whether the texture parameter of that name perturbs the surface (bump or normal map).
        /// </summary>
        public bool IsTextureParameterBumpTexture(string parameterName)
        {
            var name = parameterName?.ToLowerInvariant() ?? string.Empty;
            return name.Contains("bump") || name.Contains("normal");
        }
    }

    public class GlassMaterial : UserMaterial
    {
        public Color3F GlassColor { get; set; }
        public float IndexOfRefraction { get; set; }
        public float Roughness { get; set; }

        /// <summary>
        /// The distance at which light is tinted by <see cref="GlassColor"/>.
        /// </summary>
        public float ColorDensity { get; set; }
    }

    public class MatteMaterial : UserMaterial
    {
        public Color3F DiffuseColor { get; set; }
    }

    public class MetalMaterial : UserMaterial
    {
        public Color3F ReflectionColor { get; set; }
        public float IndexOfRefraction { get; set; }
        public float Roughness { get; set; }
    }

    /// <summary>
    /// Car paint: a base colour, metal flakes and a clear coat.
    /// </summary>
    public class MetallicPaintMaterial : UserMaterial
    {
        public Color3F BaseColor { get; set; }

        /// <summary>
        /// The base colour.
        /// </summary>
        public Color3F DiffuseColor
        {
            get { return BaseColor; }
            set { BaseColor = value; }
        }

        public Color3F MetalColor { get; set; }
        public Color3F ClearCoatColor { get; set; }
        public float MetalRoughness { get; set; }
        public float MetalCoverage { get; set; }
        public bool EnableFlakes { get; set; }
        public float ClearCoat { get; set; }
        public float ClearcoatRoughness { get; set; }
        public float Roughness { get; set; }
        public float IndexOfRefraction { get; set; }
    }

    public class PaintMaterial : UserMaterial
    {
        public Color3F DiffuseColor { get; set; }
        public Color3F ReflectionColor { get; set; }
        public float Specularity { get; set; }
        public float Roughness { get; set; }
        public float IndexOfRefraction { get; set; }
        public float ClearCoat { get; set; }
    }

    public class PlasticMaterial : UserMaterial
    {
        public Color3F DiffuseColor { get; set; }
        public Color3F SpecularColor { get; set; }
        public Color3F DiffuseTransmission { get; set; }
        public Color3F Transmission { get; set; }
        public float IndexOfRefraction { get; set; }
        public float Roughness { get; set; }
        public float ColorDensity { get; set; }

        /// <summary>
        /// The colour of the light that passes through.
        /// </summary>
        public Color3F GetColoredTransparency()
        {
            return Transmission;
        }
    }

    public class SubsurfaceMaterial : UserMaterial
    {
        public Color3F AbsorptionColor { get; set; }
        public Color3F ReflectionColor { get; set; }
        public Color3F SpecularColor { get; set; }
        public Color3F Transmission { get; set; }
        public float IndexOfRefraction { get; set; }
        public float Roughness { get; set; }
        public float ColorDensity { get; set; }
        public float ScatteringCoefficient { get; set; }

        /// <summary>
        /// The colour the material shows most (its absorption colour).
        /// </summary>
        public Color3F GetPrimaryColoring()
        {
            return AbsorptionColor;
        }
    }

    public class ThinFilmMaterial : UserMaterial
    {
        public Color3F GlassColor { get; set; }
        public Color3F SpecularColor { get; set; }
        public float Roughness { get; set; }
        public float FilmIndexOfRefraction { get; set; }

        /// <summary>
        /// The colour the material shows most (its glass colour).
        /// </summary>
        public Color3F GetPrimaryColoring()
        {
            return GlassColor;
        }
    }

    /// <summary>
    /// Cartoon shading in a few flat steps.
    /// </summary>
    public class ToonMaterial : UserMaterial
    {
        public Color3F DiffuseColor { get; set; }

        /// <summary>
        /// The number of shading steps.
        /// </summary>
        public int Ramp { get; set; }
    }

    /// <summary>
    /// A material of stacked layers, resolved when rendered.
    /// </summary>
    public class MultiLayerRuntimeMaterial : UserMaterial
    {
    }

    /// <summary>
    /// The textures of a material.
    /// </summary>
    public class TextureSet
    {
    }
}
