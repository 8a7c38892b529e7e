/*
 * Turns a DsPbr material's parameters and textures into a MaterialX document with a
 * standard_surface shader, writes it as XML and loads it into a native MaterialX node as a UTF-8
 * buffer. Update builds the document through SurfaceShader, which first clamps the raw parameter
 * values and then asks GetColor3, GetFloat, GetFloatAsColor3 and GetNormal for each input. Each of
 * those tries TryGetTexture and, when it succeeds, gets back a per-parameter node graph that
 * samples the texture; otherwise it falls back to a constant. Images are created once per file
 * name, cached in the shared transaction state's TextureImages and registered with the context as
 * preloaded images. Dispose releases the MatX node.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Xml;
using LANLETRA.ProRender.Common;
using LANLETRA.ProRender.MaterialX;
using LANLETRA.ProRender.MaterialX.Nodes;
using LANLETRA.ProRender.MaterialX.Values;
using LANLETRA.ProRender.RadeonProRender;
using LANLETRA.ProRender.RadeonProRender.MaterialNodes;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace LANLETRA.ProRender.Adapter.Materials
{

    /// <summary>
    /// Holds the context, the shared transaction state and the material name. It owns the MatX
    /// node.
    /// </summary>
    internal class RprDspbrBasedOnMaterialX : Disposable
    {

        private readonly RprContext _context;
        private readonly RprTransactionState _transactionState;
        private readonly string _materialName;

        /// <summary>
        /// Created in the constructor and filled by each Update call. Dispose releases whichever
        /// node is assigned at that time.
        /// </summary>
        public RprMatXNode MatX { get; set; }

        public RprDspbrBasedOnMaterialX(string materialName, RprContext context, RprTransactionState transactionState)
        {
            _materialName = materialName;
            _context = context;
            _transactionState = transactionState;
            MatX = new RprMatXNode(context);
        }

        /// <summary>
        /// Returns false, leaving null graph, null texture and a white tint, in three cases: no
        /// entry for the parameter name, texturing disabled, or the image can't be resolved. The
        /// caller then uses the constant value. Gamma is applied only when the image is first
        /// created for its file name. For example, if a texture is first used for albedo with gamma
        /// 2.2, a later roughness lookup of the same texture reuses that cached image and does not
        /// apply gamma 1.
        /// </summary>
        private bool TryGetTexture(IDictionary<string, TextureData> textures, string dspbrName, MaterialXDocument matxDocument, string imageType, float gamma,
            out MaterialXNodeGraph nodeGraph, out MaterialXNode texture, out Color3F colorTint)
        {
            nodeGraph = null;
            texture = null;
            colorTint = Color3F.White;

            if (!textures.TryGetValue(dspbrName, out var textureData))
            {
                return false;
            }

            // Settings must be a TextureSettings, or this cast throws.
            var settings = (TextureSettings)textureData.Settings;
            var texturingOperations = textureData.Operations as TextureOperations;
            if (!texturingOperations.EnableTexturing)
            {
                return false;
            }

            if (!RprTransactionState.TryGetImage(textureData.Texture, out var image))
            {
                return false;
            }

            // The same string serves as the cache key, the preloaded image name and the File value
            // of the image node, so the image node resolves to the buffer registered below.
            var imageFile = textureData.Texture + ".png";

            RprImage rprImage;
            if (!_transactionState.TextureImages.ContainsKey(imageFile))
            {
                rprImage = ImageExtensions.CreateRprImageForMaterials(_context, image);
                rprImage.SetGamma(gamma);
                _transactionState.TextureImages.Add(imageFile, rprImage);

                _context.MaterialXAddPreloadedImage(imageFile, rprImage);
            }

            // The name includes the texture, the parameter and the image type. Because of that,
            // one texture used by several parameters, or read as both float and color3, gets a
            // separate graph for each use.
            nodeGraph = new MaterialXNodeGraph(matxDocument, "ng_" + textureData.Texture + "_" + dspbrName + "_" + imageType);

            var uvMatrix = texturingOperations.GetUvMatrix().ToMatrix34();

            var sysMatrix = uvMatrix.ToSystemNumericsMatrix4x4();
            MaterialXNode texcoord = new MaterialXTexcoord(nodeGraph, "texcoord_" + dspbrName) { Index = new MaterialXInteger(0) };
            // UVs get transform nodes only when the matrix is not the identity and Decompose
            // succeeds; otherwise the image samples the texcoord directly. Decompose supplies only
            // the translation. The x and y parts of the basis vectors give u' = dot(uv, xb) + tx
            // and v' = dot(uv, yb) + ty. For example, xb (2,0), yb (0,2) and translation (0.5,0)
            // map uv (0.25,0.25) to (1.0,0.5).
            if (sysMatrix != Matrix4x4.Identity && Matrix4x4.Decompose(sysMatrix, out _, out _, out var translation))
            {
                var xbasis = sysMatrix.XBasis();
                var xbasisDotProduct = new MaterialXDotProductVector2(nodeGraph, "u_" + texcoord.Name) { In1 = new MaterialXNodeVector2(texcoord), In2 = new MaterialXUniformVector2(new Vector2(xbasis.X, xbasis.Y)) };

                var ybasis = sysMatrix.YBasis();
                var ybasisDotProduct = new MaterialXDotProductVector2(nodeGraph, "v_" + texcoord.Name) { In1 = new MaterialXNodeVector2(texcoord), In2 = new MaterialXUniformVector2(new Vector2(ybasis.X, ybasis.Y)) };

                var toVec = new MaterialXCombine2(nodeGraph, "rotated_scaled_" + texcoord.Name) { In1 = new MaterialXNodeFloat(xbasisDotProduct), In2 = new MaterialXNodeFloat(ybasisDotProduct) };

                // Reassigning texcoord makes the image node below sample the transformed
                // coordinates instead of the raw ones.
                texcoord = new MaterialXAddVecotor2(nodeGraph, "translated_" + texcoord.Name) { In1 = new MaterialXNodeVector2(toVec), In2 = new MaterialXUniformVector2(new Vector2(translation.X, translation.Y)) };
            }

            // Only GetColor3 applies this tint; the float and normal paths discard it.
            colorTint = new Color3F(texturingOperations.ColorGain.X, texturingOperations.ColorGain.Y, texturingOperations.ColorGain.Z);

            // We scale by the colorTint from the caller

            texture = new MaterialXImage(nodeGraph, "image_" + textureData.Texture + "_" + dspbrName, imageType)
            {
                UAddressMode = settings.RepeatU ? MaterialXAddressMode.Periodic() : MaterialXAddressMode.Clamp(),
                VAddressMode = settings.RepeatV ? MaterialXAddressMode.Periodic() : MaterialXAddressMode.Clamp(),
                File = new MaterialXFile(imageFile),
                Texcoord = new MaterialXNodeVector2(texcoord),
            };

            return true;
        }

        /// <summary>
        /// With a texture, multiplies the sampled color by the ColorGain tint and exposes the
        /// product as the graph output. Without one, it reads the clamped constant. That constant
        /// must be a Color3F stored under the name, or the lookup or cast throws.
        /// </summary>
        private MaterialXColor3 GetColor3(Dictionary<string, object> dspbr, IDictionary<string, TextureData> textures, string dspbrName, MaterialXDocument matxDocument)
        {
            if (TryGetTexture(textures, dspbrName, matxDocument, "color3", gamma: 2.2f,
                out var nodeGraph, out var texture, out var colorTint))
            {
                var colorMultiplier = new MaterialXMultiplyColor3(nodeGraph, "tinted_" + texture.Name) { In1 = new MaterialXNodeColor3(texture), In2 = new MaterialXUniformColor3(colorTint) };

                return new MaterialXNodeGraphColor3(nodeGraph.AddOutput("out_" + colorMultiplier.Name, colorMultiplier));
            }
            else
            {
                return new MaterialXUniformColor3((Color3F)dspbr[dspbrName]);
            }
        }

        /// <summary>
        /// Floats are sampled with gamma 1 and no tint. The fallback constant must be a float
        /// stored under the name.
        /// </summary>
        private MaterialXFloat GetFloat(Dictionary<string, object> dspbr, IDictionary<string, TextureData> textures, string dspbrName, MaterialXDocument matxDocument)
        {
            if (TryGetTexture(textures, dspbrName, matxDocument, "float", 1f, out var nodeGraph, out var texture, out _))
            {
                return new MaterialXNodeGraphFloat(nodeGraph.AddOutput("out_" + texture, texture));
            }
            else
            {
                return new MaterialXUniformFloat((float)dspbr[dspbrName]);
            }
        }

        /// <summary>
        /// Samples the texture as color3 so a scalar parameter can feed a color input. The fallback
        /// copies the scalar into all three channels, for example 0.5 becomes (0.5, 0.5, 0.5).
        /// </summary>
        private MaterialXColor3 GetFloatAsColor3(Dictionary<string, object> dspbr, IDictionary<string, TextureData> textures, string dspbrName, MaterialXDocument matxDocument)
        {
            if (TryGetTexture(textures, dspbrName, matxDocument, "color3", 1f, out var nodeGraph, out var texture, out _))
            {
                return new MaterialXNodeGraphColor3(nodeGraph.AddOutput("out_" + texture, texture));
            }
            else
            {
                return new MaterialXUniformColor3(new Color3F((float)dspbr[dspbrName]));
            }
        }

        /// <summary>
        /// Returns null without a texture, which leaves the shader's normal input empty. A texture
        /// is passed through a normalmap node with scale 1.
        /// </summary>
        private MaterialXNodeGraphVector3 GetNormal(IDictionary<string, TextureData> textures, string dspbrName, MaterialXDocument matxDocument)
        {
            if (TryGetTexture(textures, dspbrName, matxDocument, "vector3", 1f, out var nodeGraph, out var texture, out _))
            {
                var normalMap = new MaterialXNormalMap(nodeGraph, "normal_" + texture.Name) { In = new MaterialXNodeVector3(texture), Scale = new MaterialXUniformFloat(1f) };
                return new MaterialXNodeGraphVector3(nodeGraph.AddOutput("out_" + normalMap.Name, normalMap));
            }
            else
            {
                return null;
            }
        }

        private MaterialXSurfaceShader SurfaceShader(DsPbrMaterial vizMaterial, IDictionary<string, TextureData> textures, MaterialXDocument matxDocument)
        {
            // Remap the weird values to match our desired behavior to match HybridPro
            var dspbr = vizMaterial.MaterialParameterItemList.ToDictionary(x => x.ParameterName, x =>
            {
                // Clamp to zero if very close to zero to match our expectations and avoid weird specular artifacts in DSPBR like using the light instead
                // of environment map for specular reflections on a metallic sphere illuminated by an HDR environment. 
                // Also clamp NaN and +-infinity.
                if (x.ParameterValue is float fValue)
                {
                    // Any float below 0.001 becomes 0, negatives included. For example, 0.0005 and
                    // -2 both give 0, while 0.002 stays. This applies to every float parameter,
                    // ior and emissionValue among them.
                    if (fValue < 0.001f || fValue.IsNanOrInfinity())
                    {
                        return 0f;
                    }
                }
                else if (x.ParameterValue is Color3F cValue)
                {
                    if (cValue.IsNanOrInfinity())
                    {
                        return Color3F.Black;
                    }

                    // Each component is clamped on its own, so (0.5, 0.0004, 0.2) becomes (0.5, 0,
                    // 0.2).
                    if (cValue.Min() < 0.001f)
                    {
                        // Clamp any component below to zero.
                        var tempV = new Color3F
                        {
                            R = cValue.R < 0.001f ? 0 : cValue.R,
                            G = cValue.G < 0.001f ? 0 : cValue.G,
                            B = cValue.B < 0.001f ? 0 : cValue.B,
                        };
                        return tempV;
                    }
                }

                // Values of other types, such as bools and DsPbrEnum, pass through unchanged.
                // ToDictionary throws if two parameters share a name.
                return x.ParameterValue;
            });

            var albedo = GetColor3(dspbr, textures, "albedo", matxDocument);
            var metallic = GetFloat(dspbr, textures, "metallic", matxDocument);
            var roughness = GetFloat(dspbr, textures, "roughness", matxDocument);
            var anisotropy = GetFloat(dspbr, textures, "anisotropy", matxDocument);
            var normalsTrans = GetNormal(textures, "normal", matxDocument);
            var transparency = GetFloat(dspbr, textures, "transparency", matxDocument);
            var cutoutOpacity = GetFloat(dspbr, textures, "cutoutOpacity", matxDocument);
            // cutoutOpacity is requested twice: once as a float for Base and once as color3 for
            // Opacity.
            var cutoutOpacityColor = GetFloatAsColor3(dspbr, textures, "cutoutOpacity", matxDocument);
            var specular = GetFloat(dspbr, textures, "specular", matxDocument);
            var specularTint = GetColor3(dspbr, textures, "specularTint", matxDocument);
            var sheenColorTrans = GetColor3(dspbr, textures, "sheenColor", matxDocument);
            var sheenRoughness = GetFloat(dspbr, textures, "sheenRoughness", matxDocument);
            var clearcoat = GetFloat(dspbr, textures, "clearcoat", matxDocument);
            var clearcoatRoughness = GetFloat(dspbr, textures, "clearcoatRoughness", matxDocument);
            var clearcoatNormal = GetNormal(textures, "clearcoatNormal", matxDocument);
            // The parameters from here on are constants only. Each must exist with exactly the
            // cast type, or this method throws.
            var emissionColor = (Color3F)dspbr["emissionColor"];
            var emissionValue = (float)dspbr["emissionValue"];
            var emissionMode = ((DsPbrEnum)dspbr["emissionMode"]).StrRep;
            var emissionEnergyNormalization = (bool)dspbr["emissionEnergyNormalization"];
            var thinWalled = (bool)dspbr["thinWalled"];
            var ior = (float)dspbr["ior"];
            var attenuationColor = (Color3F)dspbr["attenuationColor"];
            var attenuationDistance = (float)dspbr["attenuationDistance"];
            var subsurfaceColor = (Color3F)dspbr["subsurfaceColor"];
            var subsurfaceAnisotropy = (float)dspbr["subsurfaceAnisotropy"];

            // Divides by the color's luminance so that the emitted luminance follows emissionValue
            // and not the tint. White (1,1,1) gives a dot product of about 1, leaving the value
            // unchanged. Pure red (1,0,0) divides by 0.2126729, so a value of 1 becomes about
            // 4.70. Because the components were clamped to be non-negative, any positive component
            // makes the divisor positive.
            if (emissionEnergyNormalization && (emissionColor.R > 0 || emissionColor.G > 0 || emissionColor.B > 0))
            {
                emissionValue /= Vector3.Dot(new Vector3(emissionColor.R, emissionColor.G, emissionColor.B),
                    new Vector3(0.2126729f, 0.7151522f, 0.072175f));
            }

            // Any other mode throws NotSupportedException with the mode string. That aborts Update
            // before any XML reaches MatX.
            switch (emissionMode)
            {
                case "LUMINOUS_POWER":
                    var surfaceArea = 1f;
                    // With surfaceArea fixed at 1, both branches divide by π; for example, 10
                    // becomes about 3.183.
                    emissionValue = emissionValue / surfaceArea / (float)Math.PI;
                    break;
                case "LUMINOUS_EMITTANCE":
                    emissionValue = emissionValue / (float)Math.PI;
                    break;
                default:
                    throw new NotSupportedException(emissionMode);
            }

            // Roughness drives both the diffuse and the specular roughness. Albedo feeds both the
            // base and the transmission color. Sheen weight is fixed at 1 and coat color at white.
            // Emission and IOR are constants.
            return new MaterialXStandardSurface(matxDocument, "SR_" + _materialName)
            {
                Base = cutoutOpacity,
                BaseColor = albedo,
                Metalness = metallic,
                DiffuseRoughness = roughness,
                SpecularRoughness = roughness,
                SpecularAnisotropy = anisotropy,
                Transmission = transparency,
                TransmissionColor = albedo,
                Opacity = cutoutOpacityColor,
                Specular = specular,
                SpecularColor = specularTint,
                Sheen = new MaterialXUniformFloat(1f),
                SheenColor = sheenColorTrans,
                SheenRoughness = sheenRoughness,
                Coat = clearcoat,
                CoatColor = new MaterialXUniformColor3(Color3F.White),
                CoatRoughness = clearcoatRoughness,
                CoatNormal = clearcoatNormal,
                SpecularIOR = new MaterialXUniformFloat(ior),
                Emission = new MaterialXUniformFloat(emissionValue),
                EmissionColor = new MaterialXUniformColor3(emissionColor),
                Normal = normalsTrans,
            };
        }

        /// <summary>
        /// Builds a fresh document on each call, so a repeated Update replaces the node's content
        /// instead of adding to it.
        /// </summary>
        public unsafe void Update(string materialName, DsPbrMaterial vizMaterial, IDictionary<string, TextureData> textures)
        {
            var matxDocument = new MaterialXDocument("1.38");

            using (var stringWriter = new StringWriter())
            {
                using (var explorerXmlWriter = XmlWriter.Create(stringWriter, new XmlWriterSettings
                {
                    Indent = true,
                    Encoding = Encoding.UTF8,
                }))
                {
                    var surfaceMaterial = new MaterialXSurfaceMaterial(matxDocument, _materialName)
                    {
                        SurfaceShader = SurfaceShader(vizMaterial, textures, matxDocument)
                    };

                    // Writing inside the inner using block disposes the XmlWriter before ToString
                    // runs. Without that, buffered output could be missing from the string.
                    matxDocument.Write(explorerXmlWriter);
                }

                var matxXml = stringWriter.ToString();
                RprLog.Info("Generated materialx for " + _materialName + ":\n" + matxXml);
                // The bytes are pinned so the pointer handed to native code stays valid. It is
                // valid only inside the fixed block, so the buffer must be consumed within
                // SetFileAsBuffer.
                var utf8 = Encoding.UTF8.GetBytes(matxXml);

                fixed (byte* pBuffer = &utf8[0])
                {
                    MatX.SetFileAsBuffer((IntPtr)pBuffer, utf8.Length);
                }
            }

            // Read after loading so that problems found by the loader are reported; blank output
            // is ignored.
            var loaderMessages = _context.MaterialXGetLoaderMessages();
            if (!string.IsNullOrWhiteSpace(loaderMessages))
            {
                RprLog.Warn("MaterialX log message: " + loaderMessages);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // On the finalizer path, disposing is false and the managed MatX node is not touched.
            if (disposing)
            {
                MatX.Dispose();
            }

            base.Dispose(disposing);
        }

    }
}
