using System.Collections.Generic;
using Daldarix.Common.Graphics.Material;

namespace Daldarix.Common.Interfaces.Raytrace.Data
{
    /// <summary>
    /// A material: its user material (the kind and its values) and its textures by channel or by
    /// parameter name.
    /// </summary>
    public class Material : AttributeSet
    {
        public UserMaterial UserMaterial { get; set; }

        public IDictionary<TextureChannel, TextureData> Textures { get; set; }

        public IDictionary<string, TextureData> GenericTextures { get; set; }
    }

    /// <summary>
    /// A texture used by a material: the texture's name and how it is applied.
    /// </summary>
    public class TextureData
    {
        public string Texture { get; set; }

        /// <summary>
        /// A <see cref="Base.Types.TextureOperations"/>.
        /// </summary>
        public object Operations { get; set; }

        /// <summary>
        /// A <see cref="Base.Types.TextureSettings"/>.
        /// </summary>
        public object Settings { get; set; }

        public bool IsDisplacement { get; set; }

        public bool IsHeightMap { get; set; }

        public bool IsVectorMap { get; set; }
    }

    /// <summary>
    /// The role of a material texture. Names of one role share a value.
    /// </summary>
    public enum TextureChannel
    {
        Diffuse,
        DiffuseMap = Diffuse,
        Albedo = Diffuse,
        Color = Diffuse,

        Cutout,
        TransparencyMap = Cutout,
        Opacity = Cutout,

        Normal,
        NormalMap = Normal,
        BumpMap = Normal,

        Specular,
        SpecularMap = Specular,
        Reflective = Specular,
        Reflection = Specular,

        Metallic,
        Metalness = Metallic,

        AnisotropyRotation,
        Rotation = AnisotropyRotation,
        SpecularDirection = AnisotropyRotation,

        Roughness,
        Emission,
        Translucency,
        FresnelReflectance
    }

    /// <summary>
    /// A texture produced by the distiller: pixels of PixelSize bytes each.
    /// </summary>
    public class DistillerTextureData
    {
        public int Width { get; set; }

        public int Height { get; set; }

        public int PixelSize { get; set; }

        public byte[] PixelData { get; set; }
    }
}
