/*
 * Holds a material distilled into plain PBR values and textures: colours as Float3, scalar factors
 * as floats, and one DistillerTextureData for each texture channel. As a struct it is copied on
 * assignment, but its texture members are classes, so every copy shares the same texture objects.
 */
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Interfaces.Raytrace.Data
{
    /// <summary>
    /// A material distilled into plain PBR values and textures.
    /// </summary>
    public struct MDLDistillerData
    {
        public Float3 DiffuseColor { get; set; }
        public Float3 GlossyColor { get; set; }
        public Float3 AttenuationColor { get; set; }
        public Float3 SubSurfaceColor { get; set; }
        public float GlossyWeight { get; set; }
        public float GlossyRoughness { get; set; }
        public float IndexOfRefraction { get; set; }
        public float Metallic { get; set; }
        public float Opacity { get; set; }
        public float ClearCoatAmount { get; set; }
        public float ClearCoatRoughness { get; set; }
        public float Transparency { get; set; }
        public float ColorDensity { get; set; }
        public float Anisotropy { get; set; }
        public float AnisotropyRotation { get; set; }
        public bool ThinWalled { get; set; }
        /// <summary>
        /// In a default instance every texture is null and every number is zero, so readers must
        /// check the textures before use.
        /// </summary>
        public DistillerTextureData DiffuseTextureData { get; set; }
        public DistillerTextureData GlossyTextureData { get; set; }
        public DistillerTextureData RoughnessTextureData { get; set; }
        public DistillerTextureData MetallicTextureData { get; set; }
        public DistillerTextureData AlphaTextureData { get; set; }
        public DistillerTextureData AnisotropyTextureData { get; set; }
        public DistillerTextureData AnisotropyRotationTextureData { get; set; }
        public DistillerTextureData BumpMapTextureData { get; set; }
    }
}
