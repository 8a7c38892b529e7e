// Stand-in for the Stellar engine binding: materials. A material keeps its parameters by name (values,
// texturable parameters, bound textures) and the texture lookup settings of each field.
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Types;

namespace Daldarix.Raytrace.Stellar
{
    public enum StellarMaterialType
    {
        Pbr,
        Mdl,
        AxF,
        ShadowCatcher,
        AdvancedLegacy,
        Lambert,
        Metal,
        Studio
    }

    /// <summary>
    /// How a texture field is looked up: scale and offset of its values, wrap modes and UV transform.
    /// </summary>
    public class StellarTextureFieldSettings
    {
        public Float3? ColorScale { get; internal set; }
        public Float3? ColorOffset { get; internal set; }
        public Float3? NormalScale { get; internal set; }
        public Float3? NormalOffset { get; internal set; }
        public float? ValueScale { get; internal set; }
        public float? ValueOffset { get; internal set; }
        public int? MonoSource { get; internal set; }
        public (int U, int V)? Wrap { get; internal set; }
        public (float U, float V)? SampleSize { get; internal set; }

        /// <summary>
        /// The UV transform rows; Z is the translation, absent where the field has none.
        /// </summary>
        public (Float3 X, Float3 Y, Float3? Z, Float3? Scale)? UVMatrix { get; internal set; }
    }

    public class StellarMaterial : IDisposable
    {
        private readonly Dictionary<string, object> _params = new Dictionary<string, object>();
        private readonly Dictionary<string, StellarTextureFieldSettings> _fields = new Dictionary<string, StellarTextureFieldSettings>();
        private readonly HashSet<string> _textureFields;

        internal StellarMaterial(StellarMaterialType type, IEnumerable<string> textureFields = null)
        {
            MaterialType = type;
            _textureFields = new HashSet<string>(textureFields ?? Enumerable.Empty<string>());
        }

        public StellarMaterialType MaterialType { get; }

        public IReadOnlyDictionary<string, object> Params => _params;

        public IReadOnlyDictionary<string, StellarTextureFieldSettings> TextureFields => _fields;

        public StellarFloat2 TextureScale { get; private set; }
        public float TextureRotation { get; private set; }
        public bool Disposed { get; private set; }

        public StellarMaterialType GetMaterialType() => MaterialType;

        /// <summary>
        /// Stores a value; a texture given for a texturable parameter is bound to that parameter.
        /// </summary>
        protected internal void SetParam(string name, object value)
        {
            if (value is StellarTextureRef textureRef && _params.TryGetValue(name, out var current) && current is StellarTexturableParam param)
            {
                param.TextureRef = textureRef;
                return;
            }

            _params[name] = value;
        }

        public void UpdateParam(string name, float value) => SetParam(name, value);
        public void UpdateParam(string name, bool value) => SetParam(name, value);
        public void UpdateParam(string name, int value) => SetParam(name, value);
        public void UpdateParam(string name, StellarFloat2 value) => SetParam(name, value);
        public void UpdateParam(string name, StellarFloat3 value) => SetParam(name, value);
        public void UpdateParam(string name, StellarFloat4 value) => SetParam(name, value);
        public void UpdateParam(string name, StellarSpectrum value) => SetParam(name, value);
        public void UpdateParam(string name, StellarSpectrumParam value) => SetParam(name, value);
        public void UpdateParam(string name, StellarFloatParam value) => SetParam(name, value);
        public void UpdateParam(string name, StellarTextureRef value) => SetParam(name, value);

        private StellarTextureFieldSettings Field(string name)
        {
            if (!_fields.TryGetValue(name, out var settings))
            {
                settings = new StellarTextureFieldSettings();
                _fields[name] = settings;
            }

            return settings;
        }

        public void UpdateColorScale(string name, StellarFloat3 value) => Field(name).ColorScale = value.ToFloat3();

        /// <summary>
        /// The flag marks a texture slot of a material graph rather than a parameter.
        /// </summary>
        public void UpdateColorScale(string name, StellarFloat3 value, bool textureSlot) => UpdateColorScale(name, value);

        public void UpdateColorOffset(string name, StellarFloat3 value) => Field(name).ColorOffset = value.ToFloat3();

        public void UpdateColorOffset(string name, StellarFloat3 value, bool textureSlot) => UpdateColorOffset(name, value);

        public void UpdateNormalScale(string name, StellarFloat3 value) => Field(name).NormalScale = value.ToFloat3();

        public void UpdateNormalOffset(string name, StellarFloat3 value) => Field(name).NormalOffset = value.ToFloat3();

        public void UpdateValueScale(string name, float value) => Field(name).ValueScale = value;

        public void UpdateValueOffset(string name, float value) => Field(name).ValueOffset = value;

        public void UpdateMonoSource(string name, int source) => Field(name).MonoSource = source;

        public void SetWrapMode(string name, int wrapU, int wrapV) => Field(name).Wrap = (wrapU, wrapV);

        public void UpdateTextureUVMatrix(string name, StellarFloat3 x, StellarFloat3 y, StellarFloat3 z, StellarFloat3 scale)
        {
            Field(name).UVMatrix = (x.ToFloat3(), y.ToFloat3(), z?.ToFloat3(), scale?.ToFloat3());
        }

        /// <summary>
        /// With noTranslation set the field has no translation, so the third row is dropped.
        /// </summary>
        public void UpdateTextureUVMatrix(string name, StellarFloat3 x, StellarFloat3 y, StellarFloat3 z, StellarFloat3 scale, bool noTranslation)
        {
            Field(name).UVMatrix = (x.ToFloat3(), y.ToFloat3(), noTranslation ? null : z?.ToFloat3(), scale?.ToFloat3());
        }

        public void UpdateTextureScale(StellarFloat2 scale) => TextureScale = scale;

        public void UpdateTextureRotate(float rotation) => TextureRotation = rotation;

        public void UpdateTextureWrap(string name, int wrapU, int wrapV) => SetWrapMode(name, wrapU, wrapV);

        public void UpdateTextureSampleSize(string name, StellarFloat2 size) => Field(name).SampleSize = (size.X, size.Y);

        /// <summary>
        /// Whether the field can take a texture.
        /// </summary>
        public bool HasTextureField(string name)
        {
            return name != null && (_textureFields.Contains(name) || (_params.TryGetValue(name, out var value) && value is StellarTexturableParam));
        }

        public bool HasField(string name) => name != null && _params.ContainsKey(name);

        public bool IsSpectrumParam(string name) => Param(name) is StellarSpectrumParam;

        public bool IsFloatParam(string name) => Param(name) is StellarFloatParam;

        public StellarSpectrumParam GetParamAsSpectrumParam(string name) => (StellarSpectrumParam)Param(name);

        public StellarFloatParam GetParamAsFloatParam(string name) => (StellarFloatParam)Param(name);

        /// <summary>
        /// The normal input of the field; a plain (untextured) sampler for a field set as a value.
        /// </summary>
        public StellarNormalSampler GetParamAsNormalSampler(string name) => Param(name) as StellarNormalSampler ?? new StellarNormalSampler();

        public Float3 GetParamAsCol(string name)
        {
            switch (Param(name))
            {
                case StellarSpectrum spectrum:
                    return new Float3(spectrum.R, spectrum.G, spectrum.B);
                case StellarSpectrumParam param:
                    return param.GetScalar();
                case StellarFloat3 value:
                    return value.ToFloat3();
                case Float3 value:
                    return value;
                default:
                    throw new InvalidCastException($"{name} is not a colour");
            }
        }

        public float GetParamAsFloat(string name)
        {
            switch (Param(name))
            {
                case StellarFloatParam param:
                    return param.GetScalar();
                case float value:
                    return value;
                case int value:
                    return value;
                default:
                    throw new InvalidCastException($"{name} is not a float");
            }
        }

        public bool GetParamAsBool(string name) => (bool)Param(name);

        public int GetParamAsInt(string name) => Convert.ToInt32(Param(name));

        private object Param(string name)
        {
            if (!_params.TryGetValue(name, out var value))
            {
                throw new KeyNotFoundException($"the material has no field {name}");
            }

            return value;
        }

        public void Dispose()
        {
            Disposed = true;
        }
    }

    /// <summary>
    /// The engine's physically based material; each setter fills the field of the same name as the
    /// DS PBR parameters.
    /// </summary>
    public class StellarPBRMaterial : StellarMaterial
    {
        internal StellarPBRMaterial(int majorVersion) : base(StellarMaterialType.Pbr)
        {
        }

        public void SetAlbedo(StellarSpectrumParam albedo) => SetParam("albedo", albedo);

        public void SetSpecularTint(StellarSpectrumParam tint) => SetParam("specularTint", tint);

        public void SetEmission(StellarSpectrumParam color, float value)
        {
            SetParam("emissionColor", color);
            SetParam("emissionValue", value);
        }

        public void SetSpecular(StellarFloatParam specular) => SetParam("specular", specular);

        public void SetMetallic(StellarFloatParam metallic) => SetParam("metallic", metallic);

        public void SetRoughness(StellarFloatParam roughness) => SetParam("roughness", roughness);

        public void SetTransparency(StellarFloatParam transparency) => SetParam("transparency", transparency);

        public void SetCutoutOpacity(StellarFloatParam opacity) => SetParam("cutoutOpacity", opacity);

        public void SetCoating(StellarFloatParam amount, StellarFloatParam roughness, StellarNormalSampler normal)
        {
            SetParam("clearcoat", amount);
            SetParam("clearcoatRoughness", roughness);
            SetParam("clearcoatNormal", normal);
        }

        public void MakeThinWalled() => SetParam("thinWalled", true);

        public void MakeVolume() => SetParam("thinWalled", false);

        public void SetIOR(float ior) => SetParam("ior", ior);

        public void SetAttenuation(StellarSpectrum color, float distance)
        {
            SetParam("attenuationColor", color);
            SetParam("attenuationDistance", distance);
        }

        public void SetFlakes(StellarFloatParam coverage, StellarSpectrumParam color, StellarFloatParam size, StellarFloatParam roughness)
        {
            SetParam("flakeCoverage", coverage);
            SetParam("flakeColor", color);
            SetParam("flakeSize", size);
            SetParam("flakeRoughness", roughness);
        }

        public void SetSheen(StellarSpectrumParam color, StellarFloatParam amount)
        {
            SetParam("sheenColor", color);
            SetParam("sheen", amount);
        }

        public void SetSubsurfaceColor(StellarSpectrum color) => SetParam("subsurfaceColor", color);
    }
}
