/*
 * Fills the material graph's texture slots, first by texture channel, then by the MDL parameters
 * of the user material. Each channel or parameter binds the material's own texture, and, when a
 * blend channel is valid, the hooked material's texture as well. An attribute set limits rebinding
 * to the entries it names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace Daldarix.Raytrace.Stellar.Adapter.Data
{
	public partial class StellarVizMdlMaterial
	{
		/// <summary>
		/// Binds the textures of the material to the texture slots AddTextureSlotsToMaterialGraph put
		/// into the material graph, and the textures of the hooked material to the blend slots. With
		/// attributes given, only the entries they name are bound again.
		/// </summary>
		private void ApplyTexturestoMdl( AttributeSet attributes )
		{
			foreach( TextureChannel channel in TextureChannelToSlotsMapping.Keys )
			{
				// With attributes, a channel is skipped unless one of its graph entries is among
				// them; null entries never match. For example, a change to "normal" rebinds the
				// Normal channel.
				if( attributes != null && !ChannelEntries( channel ).Any( entry => entry != null && attributes.Attributes.ContainsKey( entry ) ) )
				{
					continue;
				}

				if( ChannelIsValid( channel ) )
				{
					FillTextureSlot( channel, GetTextureData( channel ) );
				}

				if( BlendChannelIsValid( channel ) )
				{
					FillTextureSlot( channel, GetHookedMaterialTextureData( channel ), true );
				}
			}

			Object userMaterial = Material?.UserMaterial;
			// A decal attached to a material reads its MDL parameters from the hooked material's
			// user material rather than its own.
			if( IsDecalMaterial && HookedMaterial?.Material != null )
			{
				userMaterial = HookedMaterial.Material.UserMaterial;
			}

			if( !( userMaterial is GenericMdlMaterial mdlMaterial ) )
			{
				return;
			}

			foreach( String parameter in mdlMaterial.MaterialParameterItemList.Select( item => item.ParameterName ) )
			{
				if( ( attributes != null && !attributes.Attributes.ContainsKey( parameter ) ) || !ParameterIsSupported( parameter ) )
				{
					continue;
				}

				// Bump texture parameters are taken as Float3; the others take the type of their
				// current shader graph value, or null when that value is null.
				Type parameterType = mdlMaterial.IsTextureParameterBumpTexture( parameter )
					? typeof( Float3 )
					: ShaderGraph.Attributes[parameter].Value?.GetType();

				if( ChannelIsValid( parameter ) )
				{
					TextureData textureData = GetTextureData( parameter );
					StellarVizTexture texture = StellarVizScene.Textures.Get( textureData.Texture );
					// A texture not loaded in the scene leaves the slot, its mapping and its
					// shader parameters untouched.
					if( texture != null )
					{
						FillSimpleTextureSlot( parameter + "_texture", texture );
						UpdateTextureMapping( parameter, textureData );
						ApplyTextureShaderParameters( parameter, textureData, parameterType );
					}
				}

				if( BlendChannelIsValid( parameter ) )
				{
					TextureData textureData = GetHookedMaterialTextureData( parameter );
					StellarVizTexture texture = StellarVizScene.Textures.Get( textureData.Texture );
					if( texture != null )
					{
						// Blend slots carry the Blend prefix before the parameter name, so a
						// parameter "p" fills Blend + "p_texture".
						FillSimpleTextureSlot( Blend + parameter + "_texture", texture );
						UpdateBlendTextureMapping( parameter, textureData );
					}
				}
			}
		}

		/// <summary>
		/// The material graph entries a channel's texture replaces.
		/// </summary>
		private IEnumerable<String> ChannelEntries( TextureChannel channel )
		{
			switch( channel )
			{
				case TextureChannel.Cutout:
					return new[] { CutoutEntry };
				case TextureChannel.Diffuse:
					return new[] { DiffuseEntry };
				case TextureChannel.Specular:
					return new[] { SpecularEntry };
				case TextureChannel.Normal:
					return new[] { NormalEntry, DisplacementEntry, "normal" };
				// Every other channel drives the anisotropy rotation entry.
				default:
					return new[] { "anisotropy_rotation" };
			}
		}
	}
}
