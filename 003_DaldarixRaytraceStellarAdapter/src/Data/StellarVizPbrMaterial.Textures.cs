using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.Raytrace.Data.DsPbr;

namespace Daldarix.Raytrace.Stellar.Adapter.Data
{
    public partial class StellarVizPbrMaterial
    {
        /// <summary>
        /// The texture channels a PBR material binds, each to one PBR parameter.
        /// </summary>
        private static readonly TextureChannel[] PbrTextureChannels =
        {
            TextureChannel.TransparencyMap,
            TextureChannel.DiffuseMap,
            TextureChannel.SpecularMap,
            TextureChannel.Roughness,
            TextureChannel.Metalness,
            TextureChannel.BumpMap
        };

        /// <summary>
        /// Binds every valid texture of the material to its PBR parameter.
        /// </summary>
        private void ApplyTexturesToPbr()
        {
            ApplyTexturesToPbr(null);
        }

        /// <summary>
        /// Binds the valid textures of the material, by channel and by parameter name, to the PBR
        /// parameters they drive, with their wrap modes, UV transforms and lookup scale and offset.
        /// With attributes given, only the parameters they name are bound again.
        /// </summary>
        private void ApplyTexturesToPbr(AttributeSet attributes)
        {
            if (Handle == null)
                return;

            foreach (var channel in PbrTextureChannels)
            {
                if (!ChannelIsValid(channel))
                    continue;

                var textureData = GetTextureData(channel);
                var parameter = PbrParameter(channel, textureData);
                if (attributes != null && !attributes.Attributes.ContainsKey(parameter))
                    continue;

                var textureRef = BindTexture(parameter, textureData);
                if (textureRef == null)
                    continue;

                SetWrapMode(textureRef, channel, textureData);
                UpdateTextureMapping(channel, textureData);
                ApplyTextureShaderParameters(channel, textureData);
            }

            foreach (var parameter in Material?.GenericTextures?.Keys.ToList() ?? new List<string>())
            {
                if ((attributes != null && !attributes.Attributes.ContainsKey(parameter)) || !ChannelIsValid(parameter))
                    continue;

                var textureData = GetTextureData(parameter);
                var textureRef = BindTexture(parameter, textureData);
                if (textureRef == null)
                    continue;

                SetWrapMode(textureRef, parameter);
                UpdateTextureMapping(parameter, textureData);
                ApplyTextureShaderParameters(parameter, textureData, ParameterType(parameter));
            }
        }

        /// <summary>
        /// Binds the texture to the parameter; null when the texture is not loaded.
        /// </summary>
        private StellarTextureRef BindTexture(string parameter, TextureData textureData)
        {
            var texture = StellarVizScene.Textures.Get(textureData.Texture);
            if (texture == null)
            {
                Logger.Warn($"StellarVizPbrMaterial.ApplyTexturesToPbr | Name: {Name} | Texture {textureData.Texture} is not loaded");
                return null;
            }

            var textureRef = StellarVizScene.StellarScene.CreateTextureRef(texture.Handle);
            Handle.UpdateParam(parameter, textureRef);
            return textureRef;
        }

        /// <summary>
        /// The PBR parameter a channel drives, as in ApplyTextureShaderParameters; a decal material
        /// without a diffuse entry uses "albedo", as in TransformChannel.
        /// </summary>
        private string PbrParameter(TextureChannel channel, TextureData textureData)
        {
            switch (channel)
            {
                case TextureChannel.TransparencyMap:
                    return CutoutEntry;
                case TextureChannel.DiffuseMap:
                    return !string.IsNullOrEmpty(DiffuseEntry) ? DiffuseEntry : "albedo";
                case TextureChannel.SpecularMap:
                    return "specularTint";
                case TextureChannel.Roughness:
                    return "roughness";
                case TextureChannel.Metalness:
                    return "metallic";
                case TextureChannel.BumpMap:
                    return !textureData.IsDisplacement ? NormalEntry : DisplacementEntry;
                default:
                    throw new ArgumentOutOfRangeException(nameof(channel), channel, null);
            }
        }

        /// <summary>
        /// The value type of a parameter in the material's definition (the default definition for
        /// other materials); null when the definition does not declare it.
        /// </summary>
        private Type ParameterType(string parameter)
        {
            var definition = (Material?.UserMaterial as DsPbrMaterial)?.MaterialDefinitionInfo
                             ?? DsPbrMaterialDefinitionParser.GetMaterialDefinitionInfo(DsPbrMaterialDefinitionParser.DefaultMaterialId);
            return definition.GenericMaterialAttributeSet.Attributes.TryGetValue(parameter, out var entry)
                ? entry.Value?.GetType()
                : null;
        }
    }
}
