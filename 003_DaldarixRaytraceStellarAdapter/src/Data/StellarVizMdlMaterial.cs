/*
 * Builds and updates a renderer material from an MDL shader graph and pushes textures and
 * attribute values into it. CreateMaterial looks up the shader graph by name and builds a material
 * graph from the last two "::" tokens of its declaration. It then swaps constant parameters for
 * texture slots, creates the renderer handle from that graph, and writes textures and attribute
 * values into the handle. Modify repeats the texture and attribute writes for a changed attribute
 * set. Many methods have two forms: one keyed by a fixed TextureChannel and one keyed by a generic
 * MDL parameter name. They share the ShaderGraph, MaterialGraph and Handle state, which
 * CreateMaterial must set before any of them run. Each method handles both the material's own
 * textures and a hooked (decal) material's textures, which go to slots with the Blend prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.Stellar.Adapter.Api;
using SharpDX;
using Material = Daldarix.Common.Interfaces.Raytrace.Data.Material;

namespace Daldarix.Raytrace.Stellar.Adapter.Data
{
	public partial class StellarVizMdlMaterial : StellarVizMaterial
	{
		/// <summary>
		/// True only when a shader graph with a declaration source file exists and that file name
		/// does not contain "_nd". A null graph or null file name makes the comparison null ==
		/// false, which yields false.
		/// </summary>
		protected bool DisplacementEnabled => ShaderGraph?.DeclSourceFile?.Contains("_nd") == false;

		/// <summary>
		/// DiffuseEntry and SpecularEntry come from the base class; an empty or null name means the
		/// graph has no such parameter, so the diffuse or specular texture steps are skipped.
		/// </summary>
		protected bool HasDiffuseEntry => !String.IsNullOrEmpty(DiffuseEntry);

		protected bool HasSpecularEntry => !String.IsNullOrEmpty(SpecularEntry);

		/// <summary>
		/// Names of the MDL parameters that the cutout, displacement and bump textures replace, and
		/// that ApplyAttributesToMdl checks keys against.
		/// </summary>
		protected override string CutoutEntry => "cutout_opacity";

		protected override string DisplacementEntry => "displace";

		protected override string NormalEntry => "bump";

		/// <summary>
		/// Maps each channel to its texture slot name in the material graph. The Normal entry holds
		/// two slots joined by '/': index 0 is the bump slot and index 1 is the displacement slot.
		/// Emission and Translucency have no entry, so indexing with them throws; ChannelIsValid
		/// rejects both before any lookup would happen.
		/// </summary>
		protected Dictionary<TextureChannel, String> TextureChannelToSlotsMapping { get; } = new Dictionary<TextureChannel, string>
																						   {

																							   { TextureChannel.Cutout, "cutout_opacity_texture" },
																							   { TextureChannel.Diffuse, "diffuse_texture" },
																							   { TextureChannel.Specular, "specular_texture" },
																							   { TextureChannel.Normal, "bump_texture/displace_texture" },
																							   { TextureChannel.AnisotropyRotation, "anisotropy_rotation_texture" }
																						   };

		public StellarVizMdlMaterial( String name, StellarVizScene scene, Material material )
			: base( name, scene, material )
		{
		}

		/// <summary>
		/// The order matters. The texture slots must be substituted into MaterialGraph before the
		/// handle is created from it, and the handle must exist before textures and attribute
		/// values are written into it. The base class runs last.
		/// </summary>
		protected override void CreateMaterial()
		{
			ShaderGraph = StellarVizScene.ShaderGraphs.Get( Name );

			// Splitting drops empty pieces, so "::a::m" gives ["a", "m"]. The last two tokens are
			// read as the module and the material name, and a declaration with fewer than two
			// tokens throws an index error here.
			String[] tokens = ShaderGraph.ShaderGraphDecl.Split( new[] { "::" }, StringSplitOptions.RemoveEmptyEntries );
			using( Logger.Scope( $"StellarVizMaterial.CreateMdlMaterial(MaterialGraph) | Name: {Name}, mdlFilePath: {tokens[tokens.Length - 2]}, " ) )
			{
				MaterialGraph = StellarVizScene.CreateMaterialGraphs(tokens[tokens.Length - 2], tokens[tokens.Length - 1]);
				AddTextureSlotsToMaterialGraph();

				// Handle is the renderer material that every later UpdateParam, SetWrapMode and UV
				// call writes to.
				Handle = StellarVizScene.StellarScene.CreateMaterial( MaterialGraph );

				// Null means no attribute set: the initial texture pass. The shader graph itself
				// then supplies the default attribute values.
				ApplyTexturestoMdl(null);
				ApplyAttributesToMdl( ShaderGraph );
			}

			base.CreateMaterial();
		}

		/// <summary>
		/// Textures go first so that ApplyAttributesToMdl can skip values whose parameters are now
		/// driven by a texture.
		/// </summary>
		protected override void Modify( AttributeSet attributes )
		{
			ApplyTexturestoMdl( attributes );
			ApplyAttributesToMdl( attributes );
			base.Modify( attributes );
		}

		/// <summary>
		/// Rewrites MaterialGraph so that each parameter with a usable texture reads from a texture
		/// slot instead of a constant. Each Substitute call returns a new graph, which replaces the
		/// field. Both the own and the hooked material count, and the hooked one decides the decal
		/// blend type.
		/// </summary>
		private void AddTextureSlotsToMaterialGraph()
		{
			// Textures of the hooked material. An empty dictionary stands in when there is no
			// hooked material, so the Any() check below needs no null check.
			IDictionary<TextureChannel, TextureData> textureMappings = HookedMaterial?.Material?.Textures ?? new Dictionary<TextureChannel, TextureData>();

			Object userMaterial = Material?.UserMaterial;
			// For a decal, the generic parameter list comes from the hooked material's user
			// material when one exists, and otherwise from the material's own.
			if (IsDecalMaterial)
			{
				if (HookedMaterial?.Material != null)
				{
					userMaterial = HookedMaterial.Material.UserMaterial;
				}
			}

			List<MaterialParameterItem> parameters = ( userMaterial as GenericMdlMaterial )?.MaterialParameterItemList ?? new List<MaterialParameterItem>();

			// By && and || precedence, this returns when there is no texture source and no generic
			// parameter at all, or when the scene holds no textures at all.
			if( Material?.Textures == null && !textureMappings.Any() && !parameters.Any() ||
				StellarVizScene.Textures.Items.Any() == false )
			{
				return;
			}

			Boolean displacementChannelCheck = false;

			// cutout
			if( ShaderGraph.Attributes.ContainsKey( CutoutEntry ) && ( ContainsTexture( TextureChannel.Cutout ) || ContainsHookedMaterialTexture( TextureChannel.Cutout ) ) )
			{
				// Only done when the graph declares the cutout parameter and either the own or the
				// hooked material has a cutout texture that passes the lookup-shader filter.
				MaterialGraph = MaterialGraph.SubstituteParamWithTexture( CutoutEntry, TextureChannelToSlotsMapping[TextureChannel.Cutout], false, DetermineBlendType(TextureChannel.Cutout) );
			}

			// diffuse texture
			if( HasDiffuseEntry )
			{
				if( ContainsTexture( TextureChannel.Diffuse ) || ContainsHookedMaterialTexture( TextureChannel.Diffuse ) )
				{
					MaterialGraph = MaterialGraph.SubstituteParamWithTexture( DiffuseEntry, TextureChannelToSlotsMapping[TextureChannel.Diffuse], false, DetermineBlendType(TextureChannel.Diffuse) );
				}
			}

			// specular texture
			if( HasSpecularEntry )
			{
				if( ContainsTexture( TextureChannel.Specular ) || ContainsHookedMaterialTexture( TextureChannel.Specular ) )
				{
					MaterialGraph = MaterialGraph.SubstituteParamWithTexture( SpecularEntry, TextureChannelToSlotsMapping[TextureChannel.Specular], false, DetermineBlendType(TextureChannel.Specular) );
				}
			}

			// normal/displacement texture
			TextureData textureData = GetTextureData( TextureChannel.Normal );

			TextureData hookedTextureData = GetHookedMaterialTextureData( TextureChannel.Normal );

			// The overridden getters return null when no lookup shader exists, so a normal texture
			// without one is treated as absent here.
			if( textureData != null || ( hookedTextureData != null ) )
			{
				// IsDisplacement wins. Otherwise IsHeightMap true sets isNormalMap and IsHeightMap
				// false sets isHeightMap, so exactly one flag is set per texture.
				Boolean isDisplacement = false;
				Boolean isNormalMap = false;
				Boolean isHeightMap = false;

				if( textureData != null )
				{
					isDisplacement = textureData.IsDisplacement;
					isNormalMap = !textureData.IsDisplacement && textureData.IsHeightMap;
					isHeightMap = !textureData.IsDisplacement && !textureData.IsHeightMap;
				}

				if( hookedTextureData != null )
				{
					// The own and hooked flags are ORed. A displacement texture on one side and a
					// height map on the other therefore set both flags, and both substitutions
					// below run.
					isDisplacement = isDisplacement || hookedTextureData.IsDisplacement;
					isNormalMap = isNormalMap || (!hookedTextureData.IsDisplacement && hookedTextureData.IsHeightMap);
					isHeightMap = isHeightMap || (!hookedTextureData.IsDisplacement && !hookedTextureData.IsHeightMap);
				}

				// Yields ["bump_texture", "displace_texture"].
				String[] normalMapChannels = TextureChannelToSlotsMapping[TextureChannel.Normal].Split( '/' );

				// When displacement is disabled for this shader, a displacement texture adds no
				// slot at all.
				if( isDisplacement && DisplacementEnabled )
				{
					MaterialGraph = MaterialGraph.SubstituteParamWithTexture( DisplacementEntry, normalMapChannels[1], displacementChannelCheck, DetermineBlendType(TextureChannel.Normal) );
				}

				// The second argument tells the bump substitution whether the source is a height
				// map (isHeightMap) rather than a normal map.
				if( isHeightMap || isNormalMap ) // no displacement data, look for bump map!
				{
					MaterialGraph = MaterialGraph.SubstituteBumpWithTexture( normalMapChannels[0], isHeightMap, DetermineBlendType(TextureChannel.Normal) );
				}
			}

			// anisotropy rotation
			if( ShaderGraph.Attributes.ContainsKey( "anisotropy_rotation" ) )
			{
				if( ContainsTexture( TextureChannel.AnisotropyRotation ) || ContainsHookedMaterialTexture( TextureChannel.AnisotropyRotation ) )
				{
					MaterialGraph = MaterialGraph.SubstituteParamWithTexture( "anisotropy_rotation", TextureChannelToSlotsMapping[TextureChannel.AnisotropyRotation], false, DetermineBlendType(TextureChannel.AnisotropyRotation) );
				}
			}

			// Generic Parameters
			if (userMaterial is GenericMdlMaterial mdlMaterial)
			{
				// Only parameters named in the generic MDL material's list are considered, and
				// each still needs a texture from the own or the hooked material.
				foreach (var paramName in mdlMaterial.MaterialParameterItemList.Select(item => item.ParameterName))
				{
					// Parameters missing from the material definition's generic attribute set are
					// logged and skipped.
					if (!ParameterIsSupported(paramName))
					{
						Logger.Info($"StellarVizMaterial.AddTextureSlotsToMaterialGraph | Name: {Name} | Ignoring {paramName} as it is not supported");
						continue;
					}

					if (ContainsTexture(paramName) || ContainsHookedMaterialTexture(paramName))
					{
						// Throws if the shader graph lacks an attribute for this parameter name.
						// The value's type only decides the add_factor flag below.
						object parameterValue = ShaderGraph.Attributes[paramName].Value;
						if (mdlMaterial.IsTextureParameterBumpTexture(paramName))
						{
							MaterialGraph = MaterialGraph.SubstituteGenericBumpWithTexture(paramName, paramName + "_texture", true);
						}
						else
						{
							// add _factor and _uv_factor if no MDL-Function attribute is given
							bool add_factor = parameterValue is float || parameterValue is int;
							// Numeric constants (float or int) get the extra factor inputs. Any
							// other value type, such as a color, does not.
							MaterialGraph = MaterialGraph.SubstituteGenericParamWithTexture(paramName, paramName + "_texture", add_factor);
						}
					}	
				}
			}
		}

		/// <summary>
		/// Binds one channel's texture into Handle, then updates its UV mapping and lookup
		/// parameters. With isBlendChannel true, the slot name gets the Blend prefix and the blend
		/// UV mapping is used. The slot name stays empty when a displacement texture meets a shader
		/// with displacement disabled, and then nothing after the binding step runs.
		/// </summary>
		private void FillTextureSlot( TextureChannel channel, TextureData textureData, Boolean isBlendChannel = false )
		{
			// For example, the diffuse blend slot is Blend + "diffuse_texture".
			String prefixBlend = (isBlendChannel ? Blend : "");

			String textureSlot = "";

			if( channel == TextureChannel.Normal )
			{
				// Same classification as in AddTextureSlotsToMaterialGraph, applied to this single
				// texture.
				Boolean isNormalMap = !textureData.IsDisplacement && textureData.IsHeightMap;
				Boolean isHeightMap = !textureData.IsDisplacement && !textureData.IsHeightMap;

				String[] normalMapChannels = TextureChannelToSlotsMapping[TextureChannel.Normal].Split( '/' );

				StellarVizTexture stellarTexture = StellarVizScene.Textures.Get( textureData.Texture );

				if( isHeightMap || isNormalMap ) // no displacement data, look for bump map!
				{
					textureSlot = prefixBlend + normalMapChannels[0];

					StellarTextureRef textureRef;
					// A height map is bound through its derived normal texture, which is created
					// on first use. A normal map is bound directly.
					if( isHeightMap )
					{
						//Create normal texture as RT is different for each display type
						if( stellarTexture.NormalTexture == null )
						{
							stellarTexture.UpdateNormalTexture();
						}

						textureRef = StellarVizScene.StellarScene.CreateTextureRef( stellarTexture.NormalTexture.Handle );
					}
					else
					{
						textureRef = StellarVizScene.StellarScene.CreateTextureRef( stellarTexture.Handle );
					}

					Handle.UpdateParam( textureSlot, textureRef );

					// set wrap mode for decals
					if( IsDecalMaterial && !isBlendChannel )
					{
						// Decals use wrap mode 1 on both axes. The switch in
						// ApplyTextureShaderParameters produces code 1 for border.
						Handle.SetWrapMode( textureSlot, 1, 1 );
					}
				}
				else if( DisplacementEnabled ) // displacement data
				{
					// The displacement slot is used only when the shader allows displacement.
					textureSlot = prefixBlend + normalMapChannels[1];

					StellarTextureRef textureRef = StellarVizScene.StellarScene.CreateTextureRef( stellarTexture.Handle );

					Handle.UpdateParam( textureSlot, textureRef );
				}
			}
			else
			{
				textureSlot = prefixBlend + TextureChannelToSlotsMapping[channel];

				StellarVizTexture stellarTexture = StellarVizScene.Textures.Get( textureData.Texture );

				StellarTextureRef textureRef = StellarVizScene.StellarScene.CreateTextureRef( stellarTexture.Handle );

				Handle.UpdateParam( textureSlot, textureRef );
			}

			// An empty slot means nothing was bound, so the mapping and lookup parameters are left
			// alone.
			if( !String.IsNullOrEmpty( textureSlot ) )
			{
				if( isBlendChannel )
				{
					UpdateBlendTextureMapping( channel, textureData );
				}
				else
				{
					UpdateTextureMapping( channel, textureData );
				}

				ApplyTextureShaderParameters( channel, textureData, textureSlot );

				// set wrap mode for decals
				if( IsDecalMaterial && !isBlendChannel )
				{
					// Runs after ApplyTextureShaderParameters, which sets its own wrap mode, so
					// the decal's 1, 1 replaces it.
					Handle.SetWrapMode( textureSlot, 1, 1 );
				}
			}
		}

		/// <summary>
		/// Binds a texture to a named parameter, with no UV, lookup or wrap handling.
		/// </summary>
		private void FillSimpleTextureSlot( string parameter, StellarVizTexture texture ) {
			StellarTextureRef textureRef = StellarVizScene.StellarScene.CreateTextureRef(texture.Handle);
			Handle.UpdateParam(parameter, textureRef);
		}

		/// <summary>
		/// Copies the texture lookup shader's settings into the handle's parameters for
		/// textureSlot. Normal non-displacement textures get a factor and tangent flips. All others
		/// get color scale, color offset and mono source. Every texture gets a wrap mode. Nothing
		/// happens when no lookup shader is found.
		/// </summary>
		private void ApplyTextureShaderParameters( TextureChannel channel, TextureData textureData, String textureSlot, Boolean overrideWithSpecular = false,
		                                           TextureOperations ops = null)
		{
			StellarVizShader shader = FindTextureLookupShader( channel, textureData );

			if( shader != null )
			{
				// diffuse, specular, cutout, bump (normal)
				// "_texture" attribute is already set in the MaterialGraph

				Boolean isDisplacement = textureData.IsDisplacement;
				// isDisplacement excludes the other two flags. With IsHeightMap true the texture
				// counts as a normal map, and with it false as a height map.
				Boolean isNormalMap = !textureData.IsDisplacement && textureData.IsHeightMap;
				Boolean isHeightMap = !textureData.IsDisplacement && !textureData.IsHeightMap;

				if( channel == TextureChannel.Normal && !isDisplacement )
				{
					if( shader.FunctionData.HasEntry( "factor" ) )
					{
						Single factor = shader.FunctionData.GetFloat( "factor" );

						// Normal maps get the factor negated. A factor of 0.8 becomes -0.8 for a
						// normal map and stays 0.8 for a height map.
						Handle.UpdateParam( $"{textureSlot}_factor", isNormalMap ? -factor : factor );
					}

					if (isHeightMap)
					{
						if (shader.FunctionData.HasEntry("flip_tangent_u"))
						{
							Boolean flipTangentU = shader.FunctionData.GetBool("flip_tangent_u");

							Handle.UpdateParam(textureSlot + "_flip_tangent_u", flipTangentU);
						}

						if (shader.FunctionData.HasEntry("flip_tangent_v"))
						{
							Boolean flipTangentV = shader.FunctionData.GetBool("flip_tangent_v");

							Handle.UpdateParam(textureSlot + "_flip_tangent_v", flipTangentV);
						}
					}
				}
				else
				{
					if( shader.FunctionData.HasEntry( "color_scale" ) )
					{
						Color3F colorScale = shader.FunctionData.GetColor3F( "color_scale" );
                        // Applies only when the caller passes ops and asks for the override. The
                        // scale becomes the specular attribute color times Amplification, or white
                        // times Amplification when modulation is off. With Amplification 2 and
                        // modulation off, the scale is (2, 2, 2).
                        if (overrideWithSpecular && ops != null)
                        {
                            if (ops.EnableTextureModulation)
                            {
                                colorScale = ShaderGraph.GetAttributeAsColor(SpecularEntry) * ops.Amplification;
                            }
                            else
                            {
                                colorScale = Color3F.White * ops.Amplification;
                            }
                        }
                        
						// StellarFloat3 is disposable, and the using block releases it right after
						// the handle update.
						using( var value = new StellarFloat3( colorScale.R, colorScale.G, colorScale.B ) )
                        {
                            Handle.UpdateColorScale(textureSlot, value, true);
						}
					}

					if( shader.FunctionData.HasEntry( "color_offset" ) )
					{
						Color3F colorOffset = shader.FunctionData.GetColor3F( "color_offset" );

						using( var value = new StellarFloat3( colorOffset.R, colorOffset.G, colorOffset.B ) )
						{
						Handle.UpdateColorOffset( textureSlot, value, true );
						}
					}

					if( shader.FunctionData.HasEntry( "mono_source" ) )
					{
						// The mono source code goes through unchanged.
						Int32 source = shader.FunctionData.GetInt( "mono_source" );

						Handle.UpdateMonoSource( textureSlot, source );
					}
				}

				// wrap modes
				Int32 wrap_u = 2;
				// Both axes default to 2, the same code the switch gives for repeat, so a missing
				// entry means repeat.
				Int32 wrap_v = 2;

				if( shader.FunctionData.HasEntry( "wrap_u" ) )
				{
					Int32 mode = shader.FunctionData.GetInt( "wrap_u" );
					// Shader mode codes are mapped to handle codes: clip 0→0, repeat 1→2 (the
					// default), mirror 2→3 and border 3→1. For example, a wrap_u of 2 sends 3 to
					// SetWrapMode.
					switch( mode )
					{
						case 0: // clip
							wrap_u = 0;
							break;
						case 1: // repeat
							break;
						case 2: // mirror
							wrap_u = 3;
							break;
						case 3: // border
							wrap_u = 1;
							break;
						default:
							// Any code outside 0 to 3 aborts the whole parameter update with an
							// exception.
							throw new Exception( "Invalid wrap mode" );
					}
				}

				if( shader.FunctionData.HasEntry( "wrap_v" ) )
				{
					Int32 mode = shader.FunctionData.GetInt( "wrap_v" );
					switch( mode )
					{
						case 0: // clip
							wrap_v = 0;
							break;
						case 1: // repeat
							break;
						case 2: // mirror
							wrap_v = 3;
							break;
						case 3: // border
							wrap_v = 1;
							break;
						default:
							throw new Exception( "Invalid wrap mode" );
					}
				}

				// Always called once a lookup shader exists, so the slot's wrap mode is reset each
				// time parameters are applied.
				Handle.SetWrapMode( textureSlot, wrap_u, wrap_v );
			}
		}

		/// <summary>
		/// Generic-parameter version. The lookup shader is found by parameter name, and a
		/// Float3-typed parameter takes the bump-style path (factor and tangent flips) unless the
		/// texture is a displacement.
		/// </summary>
		private void ApplyTextureShaderParameters( String textureSlot, TextureData textureData, Type parameterType)
		{
			// handle generic textures
			StellarVizShader shader = FindTextureLookupShader(textureSlot);

			if (shader != null)
			{
				// The slot must carry the same "_texture" suffix that the generic substitutions in
				// AddTextureSlotsToMaterialGraph gave it.
				textureSlot = textureSlot + "_texture"; // in the MaterialGraph, the "_texture" suffix is added to the name of the shader

				Boolean isDisplacement = textureData.IsDisplacement;
				Boolean isNormalMap = !textureData.IsDisplacement && textureData.IsHeightMap;
				Boolean isHeightMap = !textureData.IsDisplacement && !textureData.IsHeightMap;

				if (parameterType == typeof(Float3) && !isDisplacement)
				{
					if (shader.FunctionData.HasEntry("factor"))
					{
						Single factor = shader.FunctionData.GetFloat("factor");

						// Same sign rule as the channel version: normal maps get the negated
						// factor.
						Handle.UpdateParam($"{textureSlot}_factor", isNormalMap ? -factor : factor);
					}

					if (isHeightMap)
					{
						if (shader.FunctionData.HasEntry("flip_tangent_u"))
						{
							Boolean flipTangentU = shader.FunctionData.GetBool("flip_tangent_u");

							Handle.UpdateParam(textureSlot + "_flip_tangent_u", flipTangentU);
						}

						if (shader.FunctionData.HasEntry("flip_tangent_v"))
						{
							Boolean flipTangentV = shader.FunctionData.GetBool("flip_tangent_v");

							Handle.UpdateParam(textureSlot + "_flip_tangent_v", flipTangentV);
						}
					}
				}
				else
				{
					// Non-Float3 parameters, and displacement textures of any type, get color
					// scale, offset and mono source. The specular override is not available here.
					if (shader.FunctionData.HasEntry("color_scale"))
					{
						Color3F colorScale = shader.FunctionData.GetColor3F("color_scale");

						using (StellarFloat3 value = new StellarFloat3(colorScale.R, colorScale.G, colorScale.B))
						{
							Handle.UpdateColorScale(textureSlot, value, true);
						}
					}

					if (shader.FunctionData.HasEntry("color_offset"))
					{
						Color3F colorOffset = shader.FunctionData.GetColor3F("color_offset");

						using (StellarFloat3 value = new StellarFloat3(colorOffset.R, colorOffset.G, colorOffset.B))
						{
							Handle.UpdateColorOffset(textureSlot, value, true);
						}
					}

					if (shader.FunctionData.HasEntry("mono_source"))
					{
						Int32 source = shader.FunctionData.GetInt("mono_source");

						Handle.UpdateMonoSource(textureSlot, source);
					}
				}

				// wrap modes
				Int32 wrap_u = 2;
				// Same defaults and mode mapping as the channel version: clip 0→0, repeat 1→2,
				// mirror 2→3, border 3→1.
				Int32 wrap_v = 2;

				if (shader.FunctionData.HasEntry("wrap_u"))
				{
					Int32 mode = shader.FunctionData.GetInt("wrap_u");
					switch (mode)
					{
						case 0: // clip
							wrap_u = 0;
							break;
						case 1: // repeat
							break;
						case 2: // mirror
							wrap_u = 3;
							break;
						case 3: // border
							wrap_u = 1;
							break;
						default:
							throw new Exception("Invalid wrap mode");
					}
				}

				if (shader.FunctionData.HasEntry("wrap_v"))
				{
					Int32 mode = shader.FunctionData.GetInt("wrap_v");
					switch (mode)
					{
						case 0: // clip
							wrap_v = 0;
							break;
						case 1: // repeat
							break;
						case 2: // mirror
							wrap_v = 3;
							break;
						case 3: // border
							wrap_v = 1;
							break;
						default:
							throw new Exception("Invalid wrap mode");
					}
				}

				Handle.SetWrapMode(textureSlot, wrap_u, wrap_v);
			}

		}

		/// <summary>
		/// Writes each attribute value into Handle by key, skipping any key that is unsupported or
		/// already driven by a texture. Skipping matters because a constant written after the
		/// texture binding would replace the texture's samples.
		/// </summary>
		private void ApplyAttributesToMdl(AttributeSet attributes)
		{
			foreach( String key in attributes.Attributes.Keys )
			{
				// skip any unsupported parameters
				if( Array.IndexOf( UnsupportedParameters, key ) != -1 )
				{
					// Keys listed in the base UnsupportedParameters array are warned about and
					// never written.
					Logger.Warn($"StellarVizMaterial.CreateMaterial | Name: {Name} | Unsupported MDL parameter: {key}");
					continue;
				}

				// Keys that the material definition's generic attribute set does not list are
				// logged at info level and skipped.
				if (!ParameterIsSupported(key))
				{
					Logger.Info($"StellarVizMaterial.ApplyAttributesToMdl | Name: {Name} | Ignoring {key} as it is not supported");
					continue;
				}

				// absorbdistance is written only when a Material exists, its user material is not
				// a ThinFilmMaterial, and it is not a UserMaterial with TwoSidedRendering false.
				if (key == "absorbdistance")
				{
					if (Material == null)
					{
						continue; // ignore it for tests
					}

					if (Material.UserMaterial is ThinFilmMaterial)
					{
						// do not set it for ThinFilm as it breaks its consistency
						Logger.Debug($"StellarVizMaterial.ApplyAttributesToMdl | Name: {Name} | Ignoring {key}");
						continue;
					}

					if (Material.UserMaterial is UserMaterial {TwoSidedRendering: false})
					{
						Logger.Debug($"StellarVizMaterial.ApplyAttributesToMdl | Name: {Name} | Ignoring {key}");
						continue;
					}
				}

				// Diffuse, specular and cutout constants are skipped whenever a texture for that
				// channel exists on either the own or the hooked material.
				if (HasDiffuseEntry && key == DiffuseEntry && (ContainsTexture( TextureChannel.Diffuse ) || ContainsHookedMaterialTexture( TextureChannel.Diffuse )))
				{
					continue;
				}

				if (HasSpecularEntry && key == SpecularEntry && (ContainsTexture( TextureChannel.Specular ) || ContainsHookedMaterialTexture( TextureChannel.Specular )))
				{
					continue;
				}

				if( key == CutoutEntry && (ContainsTexture( TextureChannel.Cutout ) || ContainsHookedMaterialTexture( TextureChannel.Cutout )))
				{
					continue;
				}

				// The normal texture state is recomputed for each key. Like the other getters, it
				// yields null when no lookup shader exists.
				TextureData textureData = GetTextureData( TextureChannel.Normal );

				TextureData hookedTextureData = GetHookedMaterialTextureData( TextureChannel.Normal );

				if( textureData != null || (hookedTextureData != null))
				{
					Boolean isDisplacement = false;
					Boolean isNormalMap = false;
					Boolean isHeightMap = false;

					if( textureData != null )
					{
						isDisplacement = textureData.IsDisplacement;
						isNormalMap    = !textureData.IsDisplacement && textureData.IsHeightMap;
						isHeightMap    = !textureData.IsDisplacement && !textureData.IsHeightMap;
					}

					if( hookedTextureData != null )
					{
						isDisplacement = isDisplacement || hookedTextureData.IsDisplacement;
						isNormalMap = isNormalMap || (!hookedTextureData.IsDisplacement && hookedTextureData.IsHeightMap);
						isHeightMap = isHeightMap || (!hookedTextureData.IsDisplacement && !hookedTextureData.IsHeightMap);
					}

					// Bump is skipped for normal maps, displace for displacement, and the "normal"
					// key for height maps.
					if ((key == NormalEntry && isNormalMap) || 
						(key == DisplacementEntry && isDisplacement) ||
						(key == "normal" && isHeightMap))
					{
						// if we have a bump texture do not set it as the samples overwrite it otherwise
						// normals do the same
						continue;
					}
				}

				if (attributes.Attributes.ContainsKey("anisotropy_rotation") && key == "anisotropy_rotation" &&
					(ContainsTexture(TextureChannel.AnisotropyRotation) || ContainsHookedMaterialTexture(TextureChannel.AnisotropyRotation)))
				{
					continue;
				}

				// Generic parameters bound to a texture by name are skipped as well.
				if (ContainsTexture(key) || ContainsHookedMaterialTexture(key))
				{
					continue;
				}

				object value = attributes.Attributes[key].Value;
				// The value's runtime type selects the handle overload. Vectors are wrapped in the
				// matching StellarFloat type and colors in StellarSpectrum.
				switch( value )
				{
					case bool newValue:
						Handle.UpdateParam( key, newValue );
						break;
					case float newValue:
						Handle.UpdateParam( key, newValue );
						break;
					case int newValue:
						Handle.UpdateParam( key, newValue );
						break;
					case Float2 newValue:
						Handle.UpdateParam( key, new StellarFloat2( newValue.X, newValue.Y ) );
						break;
					case Float3 newValue:
						Handle.UpdateParam( key, new StellarFloat3( newValue.X, newValue.Y, newValue.Z ) );
						break;
					case Float4 newValue:
						Handle.UpdateParam( key, new StellarFloat4( newValue.X, newValue.Y, newValue.Z, newValue.W ) );
						break;
					case Color3F newValue:
							// Only the red, green and blue components are passed.
							Handle.UpdateParam(key, new StellarSpectrum(newValue.R, newValue.G, newValue.B));
							break;
					case Color4F newValue:
						// Alpha is dropped, and a log line records that.
						Logger.Info( $"StellarVizMaterial.ApplyAttributesToMdl | Name: {Name} | Ignoring Color4F Alpha Channel" );
						Handle.UpdateParam( key, new StellarSpectrum( newValue.R, newValue.G, newValue.B ) ) ;
						break;
					default:
						// Any other value type is logged as an error and that key is not written,
						// but the loop goes on.
						Logger.Error($"StellarVizMaterial.ApplyAttributesToMdl | {String.Format("Unsupported MDL parameter type: {0}", attributes.Attributes[key].Value.GetType())}");
						break;
				}
			}
		}

		/// <summary>
		/// Yield means the hooked (decal) material has a texture for this channel, and for cutout,
		/// diffuse, specular and anisotropy the graph also declares the matching parameter. NoDecal
		/// is returned otherwise.
		/// </summary>
		private DecalMaterialBlendType DetermineBlendType(TextureChannel channel)
		{
			DecalMaterialBlendType decalBlendType = DecalMaterialBlendType.NoDecal;
			switch (channel)
			{
				case TextureChannel.Cutout:
					if (ShaderGraph.Attributes.ContainsKey(CutoutEntry) &&
						ContainsHookedMaterialTexture(TextureChannel.Cutout))
					{
						decalBlendType = DecalMaterialBlendType.Yield;
					}

					break;
				case TextureChannel.Diffuse:
					if (HasDiffuseEntry && ContainsHookedMaterialTexture(TextureChannel.Diffuse))
					{
						decalBlendType = DecalMaterialBlendType.Yield;
					}

					break;
				case TextureChannel.Specular:
					if (HasSpecularEntry && ContainsHookedMaterialTexture(TextureChannel.Specular))
					{
						decalBlendType = DecalMaterialBlendType.Yield;
					}

					break;
				case TextureChannel.Normal:
					if (ContainsHookedMaterialTexture(TextureChannel.Normal))
					{
						decalBlendType = DecalMaterialBlendType.Yield;
					}

					break;
				case TextureChannel.AnisotropyRotation:
					if (ShaderGraph.Attributes.ContainsKey("anisotropy_rotation") &&
						ContainsHookedMaterialTexture(TextureChannel.AnisotropyRotation))
					{
						decalBlendType = DecalMaterialBlendType.Yield;
					}
					break;
				default:
					// Emission, Translucency and any other channel throw here, so callers must
					// filter them out first.
					throw new ArgumentOutOfRangeException(nameof(channel), channel, null);
			}

			return decalBlendType;
		}

		/// <summary>
		/// Generic form: Yield when the graph declares the parameter and the hooked material has a
		/// texture for it.
		/// </summary>
		private DecalMaterialBlendType DetermineBlendType(string parameter)
		{
			if (ShaderGraph.Attributes.ContainsKey(parameter) &&
				ContainsHookedMaterialTexture(parameter))
			{
				return DecalMaterialBlendType.Yield;
			}
			return DecalMaterialBlendType.NoDecal;
		}

		/// <summary>
		/// Looks up the module info for this shader's material graph and checks that the material
		/// definition named by the declaration lists paramName. It returns true when no module info
		/// or no matching definition is found, and false only when a definition exists without the
		/// name. The material graph is rebuilt on each call.
		/// </summary>
		private Boolean ParameterIsSupported(string paramName)
		{
			// skip unsupported attributes - can happen with generic materials
			String[] tokens = ShaderGraph.ShaderGraphDecl.Split(new[] { "::" }, StringSplitOptions.RemoveEmptyEntries);
			var materialGraph = StellarVizScene.CreateMaterialGraphs(tokens[tokens.Length - 2], tokens[tokens.Length - 1]);

			string matDefName = "";
			// The tokens are joined with a "::" after each one, and then the trailing colons are
			// trimmed. ["a", "m"] becomes "a::m::", which becomes "a::m".
			tokens.ForEach(split => matDefName += split + "::");
			// remove the trailing separator again
			matDefName = matDefName.TrimEnd(':').TrimEnd(':');

			if (StellarVizContext.MdlEntryToModuleInfo.TryGetValue(materialGraph, out var moduleInfo))
			{
				var materialDefinition = moduleInfo.MaterialDefinitionList.FirstOrDefault(inf => inf.MaterialDefinitionName == matDefName);

				if (materialDefinition != null)
				{
					// there might be no generic material attributes e.g //TranslucentObjMaterial
					if (!materialDefinition.GenericMaterialAttributeSet.Attributes.ContainsKey(paramName))
					{
						return false;
					}
				}
			}
			// A lookup that finds nothing counts as supported.
			return true;
		}

		/// <summary>
		/// Drops textures that have no lookup shader, so callers treat the channel as untextured
		/// and the previous texture stays in use.
		/// </summary>
		protected override TextureData GetTextureData( TextureChannel channel )
		{
			TextureData textureData = base.GetTextureData( channel );

			if( textureData != null && FindTextureLookupShader( channel, textureData ) == null )
			{
				// set to null if we have no ColorLookup for this texture.
				// this is done that the old texture is used instead.
				textureData = null;
			}

			return textureData;
		}

		/// <summary>
		/// Same lookup-shader filter, applied to the hooked material's texture.
		/// </summary>
		protected override TextureData GetHookedMaterialTextureData( TextureChannel channel )
		{
			TextureData textureData = base.GetHookedMaterialTextureData( channel );

			if( textureData != null && FindTextureLookupShader( channel, textureData ) == null )
			{
				// set to null if we have no ColorLookup for this texture.
				// this is done that the old texture is used instead.
				textureData = null;
			}

			return textureData;
		}

		/// <summary>
		/// Same lookup-shader filter for a generic parameter name.
		/// </summary>
		protected override TextureData GetTextureData(string parameter)
		{
			TextureData textureData = base.GetTextureData(parameter);

			if (textureData != null && FindTextureLookupShader(parameter) == null)
			{
				// set to null if we have no ColorLookup for this texture.
				// this is done that the old texture is used instead.
				textureData = null;
			}

			return textureData;
		}

		/// <summary>
		/// Same filter for a hooked generic texture.
		/// </summary>
		protected override TextureData GetHookedMaterialTextureData(string parameter)
		{
			TextureData textureData = base.GetHookedMaterialTextureData(parameter);

			if (textureData != null && FindTextureLookupShader(parameter) == null)
			{
				textureData = null;
			}

			return textureData;
		}

		/// <summary>
		/// Decals skip cutout, diffuse and specular because their mapping is already set elsewhere.
		/// For other channels the UV matrix from the texture's operations is transposed before use,
		/// and the cast fails if Operations is not a TextureOperations.
		/// </summary>
		protected override void UpdateTextureMapping( TextureChannel channel, TextureData textureData )
		{
			if (IsDecalMaterial)
			{
				if (channel == TextureChannel.Cutout || channel == TextureChannel.Diffuse || channel == TextureChannel.Specular)
				{
					//Texture mapping has been already defined by the Decal VO 
					return;
				}
			}

			var ops = (TextureOperations)textureData.Operations;
			UpdateTextureUVMatrix( channel, ops.UvMatrix.Transpose(), false, textureData );
		}

		/// <summary>
		/// Blend textures of a decal are skipped entirely. Otherwise they use the identity UV
		/// matrix, not the texture's own.
		/// </summary>
		protected override void UpdateBlendTextureMapping(TextureChannel channel, TextureData textureData)
		{
			if (IsDecalMaterial)
			{
				//Texture mapping has been already defined by the Decal VO 
				return;
			}
			UpdateBlendTextureUVMatrix(channel, Matrix33.Identity, false, textureData);
		}

		/// <summary>
		/// The generic form applies the transposed UV matrix even for decals.
		/// </summary>
		protected override void UpdateTextureMapping(string parameter, TextureData textureData)
		{
			var ops = (TextureOperations)textureData.Operations;
			UpdateTextureUVMatrix(parameter, ops.UvMatrix.Transpose(), false, textureData);
		}

		protected override void UpdateBlendTextureMapping(string parameter, TextureData textureData)
		{
			if (IsDecalMaterial)
			{
				//Texture mapping has been already defined by the Decal VO 
				return;
			}
			UpdateBlendTextureUVMatrix(parameter, Matrix33.Identity, false, textureData);
		}

		/// <summary>
		/// True only when the material's own texture may be bound to this channel. The graph must
		/// have the parameter, the texture must exist, and no decal texture may yield the slot.
		/// </summary>
		protected override Boolean ChannelIsValid( TextureChannel channel )
		{
			// Without a texture collection or a shader graph, no channel is valid.
			if(Material?.Textures == null)
			{
				return false;
			}

			if( ShaderGraph == null )
			{
				return false;
			}

			switch( channel )
			{
				case TextureChannel.Cutout:
					// A yielding decal texture takes the slot, so the own texture is rejected even
					// when it exists.
					if(DetermineBlendType(TextureChannel.Cutout) == DecalMaterialBlendType.Yield)
					{
						return false;
					}

					if( ShaderGraph.Attributes.ContainsKey( CutoutEntry ) && 
						ContainsTexture( TextureChannel.Cutout ))
					{
						return true;
					}
					break;
				case TextureChannel.Diffuse:
					if(DetermineBlendType(TextureChannel.Diffuse) == DecalMaterialBlendType.Yield)
					{
						return false;
					}

					if( !ContainsTexture( TextureChannel.Diffuse ) )
					{
						return false;
					}

					if( HasDiffuseEntry )
					{
						return true;
					}
					break;
				case TextureChannel.Specular:
					if(DetermineBlendType(TextureChannel.Specular) == DecalMaterialBlendType.Yield)
					{
						return false;
					}

					if( !ContainsTexture( TextureChannel.Specular ) )
					{
						return false;
					}

					if( HasSpecularEntry )
					{
						return true;
					}
					break;
				case TextureChannel.Normal:
					if(DetermineBlendType(TextureChannel.Normal) == DecalMaterialBlendType.Yield)
					{
						return false;
					}

					// A normal texture is valid when displacement is enabled, or when it is not a
					// displacement texture. A displacement texture on a shader with displacement
					// disabled is rejected.
					TextureData textureData = GetTextureData( TextureChannel.Normal );

					if( textureData != null )
					{
						if( DisplacementEnabled )
						{
							return true;
						}

						return !textureData.IsDisplacement;
					}
					break;
				case TextureChannel.AnisotropyRotation:
					if(DetermineBlendType(TextureChannel.AnisotropyRotation) == DecalMaterialBlendType.Yield)
					{
						return false;
					}

					if( ShaderGraph.Attributes.ContainsKey( "anisotropy_rotation" ) &&
						ContainsTexture( TextureChannel.AnisotropyRotation ) )
					{
						return true;
					}
					break;
				// Emission and Translucency are never bound for MDL materials.
				case TextureChannel.Emission:
					return false; // not needed
				case TextureChannel.Translucency:
					return false; // not needed
				default:
					throw new ArgumentOutOfRangeException(nameof(channel), channel, null);
			}

			return false;
		}

		/// <summary>
		/// Generic form: needs the generic texture collection, a graph attribute with this name, a
		/// texture for it, and no yielding decal texture.
		/// </summary>
		protected override Boolean ChannelIsValid(string parameter)
		{
			if (Material?.GenericTextures == null)
			{
				return false;
			}

			if (ShaderGraph == null)
			{
				return false;
			}

			if (DetermineBlendType(parameter) == DecalMaterialBlendType.Yield)
			{
				return false;
			}

			if (!ContainsTexture(parameter))
			{
				return false;
			}

			if (ShaderGraph.Attributes.ContainsKey(parameter))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// True when the hooked material's texture may be bound to the blend slot. These are the
		/// same parameter checks as ChannelIsValid, but based on the hooked textures and with no
		/// yield test.
		/// </summary>
		protected override Boolean BlendChannelIsValid( TextureChannel channel )
		{
			if(Material?.Textures == null)
			{
				return false;
			}

			if( ShaderGraph == null )
			{
				return false;
			}

			switch( channel )
			{
				case TextureChannel.Cutout:
					if( ShaderGraph.Attributes.ContainsKey( CutoutEntry ) &&
						ContainsHookedMaterialTexture( TextureChannel.Cutout ))
					{
						return true;
					}
					break;
				case TextureChannel.Diffuse:
					if( HasDiffuseEntry &&
						ContainsHookedMaterialTexture( TextureChannel.Diffuse ) )
					{
						return true;
					}
					break;
				case TextureChannel.Specular:
					if( HasSpecularEntry &&
						ContainsHookedMaterialTexture( TextureChannel.Specular ) )
					{
						return true;
					}
					break;
				case TextureChannel.Normal:
					// The displacement rule matches ChannelIsValid, applied to the hooked normal
					// texture.
					TextureData textureData = GetHookedMaterialTextureData( TextureChannel.Normal );

					if( textureData != null )
					{
						if( DisplacementEnabled )
						{
							return true;
						}

						return !textureData.IsDisplacement;
					}
					break;
				case TextureChannel.AnisotropyRotation:
					if( ShaderGraph.Attributes.ContainsKey( "anisotropy_rotation" ) &&
						ContainsHookedMaterialTexture( TextureChannel.AnisotropyRotation ) )
					{
						return true;
					}
					break;
				case TextureChannel.Emission:
					return false;
				case TextureChannel.Translucency:
					return false;
				default:
					throw new ArgumentOutOfRangeException(nameof(channel), channel, null);
			}

			return false;
		}

		/// <summary>
		/// Generic blend form: the graph must declare the parameter and the hooked material must
		/// have a texture for it.
		/// </summary>
		protected override Boolean BlendChannelIsValid(string parameter)
		{
			if (Material?.GenericTextures == null)
			{
				return false;
			}

			if (ShaderGraph == null)
			{
				return false;
			}

			if (ShaderGraph.Attributes.ContainsKey(parameter) &&
				ContainsHookedMaterialTexture(parameter))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Writes the UV matrix rows to the channel's slot. For Normal, the slot depends only on
		/// IsDisplacement, using the passed data or else the own texture's data: "displace_texture"
		/// if true, "bump_texture" if false.
		/// </summary>
		protected override void TransformChannel( TextureChannel channel, StellarFloat3 uvX, StellarFloat3 uvY, StellarFloat3 uvZ, TextureData textureData = null)
		{
			String textureSlot;

			if( channel == TextureChannel.Normal )
			{
				textureData = textureData ?? GetTextureData( TextureChannel.Normal );

				if( textureData.IsDisplacement )
				{
					textureSlot = TextureChannelToSlotsMapping[TextureChannel.Normal].Split( '/' )[1];
				}
				else
				{
					textureSlot = TextureChannelToSlotsMapping[TextureChannel.Normal].Split( '/' )[0];
				}
			}
			else
			{
				textureSlot = TextureChannelToSlotsMapping[channel];
			}

			// A null translation is passed because the texture lookup nodes have no translation
			// input.
			Handle.UpdateTextureUVMatrix( textureSlot, uvX, uvY, uvZ, null, true ); // the texture_get nodes have no translation channel
		}

		/// <summary>
		/// Same slot choice as TransformChannel, but based on the hooked texture's data and with
		/// the Blend prefix.
		/// </summary>
		protected override void TransformBlendChannel( TextureChannel channel, StellarFloat3 uvX, StellarFloat3 uvY, StellarFloat3 uvZ, TextureData textureData = null)
		{
			String textureSlot;

			if( channel == TextureChannel.Normal )
			{
				textureData = textureData ?? GetHookedMaterialTextureData( TextureChannel.Normal );

				if( textureData.IsDisplacement )
				{
					textureSlot = Blend + TextureChannelToSlotsMapping[TextureChannel.Normal].Split( '/' )[1];
				}
				else
				{
					textureSlot = Blend + TextureChannelToSlotsMapping[TextureChannel.Normal].Split( '/' )[0];
				}
			}
			else
			{
				textureSlot = Blend + TextureChannelToSlotsMapping[channel];
			}

			Handle.UpdateTextureUVMatrix( textureSlot, uvX, uvY, uvZ, null, true ); // the texture_get nodes have no translation channel
		}

		/// <summary>
		/// Generic parameters use their name directly as the slot, without the "_texture" suffix.
		/// </summary>
		protected override void TransformChannel(string parameter, StellarFloat3 uvX, StellarFloat3 uvY, StellarFloat3 uvZ, TextureData textureData = null)
		{
			Handle.UpdateTextureUVMatrix(parameter, uvX, uvY, uvZ, null, true); // the texture_get nodes have no translation channel
		}

		/// <summary>
		/// The generic blend slot is Blend followed by the parameter name.
		/// </summary>
		protected override void TransformBlendChannel(string parameter, StellarFloat3 uvX, StellarFloat3 uvY, StellarFloat3 uvZ, TextureData textureData = null)
		{
			Handle.UpdateTextureUVMatrix(Blend + parameter, uvX, uvY, uvZ, null, true); // the texture_get nodes have no translation channel
		}
	}
}
