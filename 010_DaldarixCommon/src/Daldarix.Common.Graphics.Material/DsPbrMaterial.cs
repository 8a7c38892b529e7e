using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Graphics.Material
{
    /// <summary>
    /// A material of the DsPbr model: a definition (its subtype and version) and the values of its
    /// parameters by name.
    /// </summary>
    public class DsPbrMaterial : UserMaterial
    {
        public const string DiffuseMapParameterName = "albedo";
        public const string SpecularMapParameterName = "specularTint";
        public const string SpecularFactorMapParameterName = "specular";
        public const string RoughnessMapParameterName = "roughness";
        public const string MetallicMapParameterName = "metallic";
        public const string TransparencyMapParameterName = "transparency";
        public const string ClearCoatMapParameterName = "clearcoat";
        public const string ClearCoatRoughnessMapParameterName = "clearcoatRoughness";
        public const string AnisotropicMapParameterName = "anisotropy";
        public const string AnisotropicRotationMapParameterName = "anisotropyRotation";
        public const string BumpMapParameterName = "normal";

        public DsPbrMaterial()
        {
            MaterialParameterItemList = new List<MaterialParameterItem>();
        }

        /// <summary>
        /// The id of the definition (e.g. "emissive").
        /// </summary>
        public string MaterialSubType { get; set; }

        public MaterialDefinitionInfo MaterialDefinitionInfo { get; set; }

        public List<MaterialParameterItem> MaterialParameterItemList { get; set; }

        /// <summary>
        /// Whether a texture on that parameter is scaled by a colour gain: true for colour parameters.
        /// </summary>
        public bool CanTextureParameterUseColorGain(string parameterName)
        {
            return MaterialParameterItemList.FirstOrDefault(item => item.ParameterName == parameterName)?.ParameterValue is Color3F;
        }
    }

    /// <summary>
    /// A parameter value of a material: a float, int, bool, <see cref="Color3F"/>, <see cref="Float3"/> or <see cref="DsPbrEnum"/>.
    /// </summary>
    public class MaterialParameterItem
    {
        public string ParameterName { get; set; }

        public object ParameterValue { get; set; }
    }

    /// <summary>
    /// The value of an enum parameter: its number and its name.
    /// </summary>
    public class DsPbrEnum
    {
        public int CurVal { get; set; }

        public string StrRep { get; set; }
    }

    /// <summary>
    /// A parameter a material definition declares: its default value and whether it is uniform
    /// (not texturable).
    /// </summary>
    public class GenericMaterialParameterAttributeEntry
    {
        public object Value { get; set; }

        public bool IsUniform { get; set; }
    }

    /// <summary>
    /// The parameters of a material definition by name.
    /// </summary>
    public class GenericMaterialAttributeSet
    {
        public GenericMaterialAttributeSet()
        {
            Attributes = new Dictionary<string, GenericMaterialParameterAttributeEntry>();
        }

        public Dictionary<string, GenericMaterialParameterAttributeEntry> Attributes { get; }
    }

    /// <summary>
    /// A material definition: its name, version and parameters.
    /// </summary>
    public class MaterialDefinitionInfo
    {
        public MaterialDefinitionInfo()
        {
            GenericMaterialAttributeSet = new GenericMaterialAttributeSet();
        }

        public string MaterialDefinitionName { get; set; }

        public int MajorVersion { get; set; }

        public int MinorVersion { get; set; }

        public GenericMaterialAttributeSet GenericMaterialAttributeSet { get; }
    }

    /// <summary>
    /// How a decal's texture combines with the material under it.
    /// </summary>
    public enum DecalMaterialBlendType
    {
        NoDecal,

        /// <summary>
        /// The decal covers the material where its alpha is set.
        /// </summary>
        Yield
    }
}
