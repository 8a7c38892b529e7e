// Stand-in for the Stellar engine binding: material creation, MDL material graphs and AxF files, and the
// distiller that reduces an MDL or AxF material to the engine's PBR material.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Raytrace;

namespace Daldarix.Raytrace.Stellar
{
    public partial class StellarScene
    {
        /// <summary>
        /// The materials of every module read so far, by module ("::a::b").
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, List<StellarMdlParameter>>> Modules =
            new Dictionary<string, Dictionary<string, List<StellarMdlParameter>>>();

        /// <summary>
        /// The texture slots each parsed AxF file holds, by file.
        /// </summary>
        private static readonly Dictionary<string, List<string>> AxFSlots = new Dictionary<string, List<string>>();

        public StellarPBRMaterial CreatePBRMaterial() => CreatePBRMaterial(1);

        public StellarPBRMaterial CreatePBRMaterial(int majorVersion) => Keep(new StellarPBRMaterial(majorVersion));

        public StellarMaterial CreateShadowCatcherMaterial() => Keep(new StellarMaterial(StellarMaterialType.ShadowCatcher));

        /// <summary>
        /// A material from an AxF file; its texture fields are the slots ParseAxF found in the file.
        /// </summary>
        public StellarMaterial CreateAxF(string axfFile)
        {
            if (!File.Exists(axfFile))
            {
                throw new FileNotFoundException("AxF file not found", axfFile);
            }

            AxFSlots.TryGetValue(Path.GetFullPath(axfFile), out var slots);
            return Keep(new StellarMaterial(StellarMaterialType.AxF, slots));
        }

        /// <summary>
        /// A material with the graph's parameters at their defaults and its texture slots.
        /// </summary>
        public StellarMaterial CreateMaterial(StellarMaterialGraph graph)
        {
            var material = Keep(new StellarMaterial(StellarMaterialType.Mdl, graph.TextureSlots));
            foreach (var parameter in graph.Parameters.Where(p => p.DefaultValue != null))
            {
                material.SetParam(parameter.Name, EngineValue(parameter.DefaultValue));
            }

            return material;
        }

        /// <summary>
        /// The graph of one material given by its full name ("::module::material").
        /// </summary>
        public StellarMaterialGraph CreateMaterialGraph(string materialPath)
        {
            var separator = materialPath.LastIndexOf("::", StringComparison.Ordinal);
            var module = materialPath.Substring(0, separator);
            var material = materialPath.Substring(separator + 2);
            var materials = ReadModule(module, null);
            if (!materials.TryGetValue(material, out var parameters))
            {
                throw new KeyNotFoundException($"MDL module {module} has no material {material}");
            }

            return new StellarMaterialGraph(module, material, parameters);
        }

        /// <summary>
        /// The graphs of every material of the module, keyed by full name; describes the materials in
        /// moduleInfo. Texture resources of the module are not loaded, so textures stays as it is.
        /// </summary>
        public Dictionary<string, StellarMaterialGraph> CreateMaterialGraphs(string module, List<string> searchPaths,
            IMdlModuleInfo moduleInfo, Dictionary<string, StellarTexture> textures)
        {
            var graphs = new Dictionary<string, StellarMaterialGraph>();
            foreach (var material in ReadModule(module, searchPaths))
            {
                var graph = new StellarMaterialGraph(module, material.Key, material.Value);
                graphs[graph.FullName] = graph;
                moduleInfo?.MaterialDefinitionList.Add(Definition(graph.FullName.TrimStart(':'), material.Value));
            }

            return graphs;
        }

        /// <summary>
        /// Describes an AxF file as a module with one material, named after the file, whose
        /// parameters are the given texture slots the file holds.
        /// </summary>
        public IMdlModuleInfo ParseAxF(string axfFile, List<string> textureSlots, List<string> searchPaths)
        {
            var content = Encoding.ASCII.GetString(File.ReadAllBytes(axfFile));
            var slots = textureSlots.Where(slot => content.Contains(slot)).ToList();
            AxFSlots[Path.GetFullPath(axfFile)] = slots;

            var moduleInfo = new MdlModuleInfo();
            var definition = new MaterialDefinitionInfo { MaterialDefinitionName = Path.GetFileNameWithoutExtension(axfFile) };
            foreach (var slot in slots)
            {
                definition.GenericMaterialAttributeSet.Attributes[slot] = new GenericMaterialParameterAttributeEntry { IsUniform = false };
            }

            moduleInfo.MaterialDefinitionList.Add(definition);
            return moduleInfo;
        }

        /// <summary>
        /// A PBR material standing for the AxF file (its average look is not read), or null when the
        /// file does not exist.
        /// </summary>
        public StellarMaterial DistillAxFMaterial(string axfFile)
        {
            return File.Exists(axfFile) ? Distill(new List<StellarMdlParameter>()) : null;
        }

        /// <summary>
        /// The PBR material that approximates the MDL material, or null when the module or material
        /// cannot be found. The texture size is not used: no textures are baked.
        /// </summary>
        public StellarMaterial DistillMdlMaterial(string module, string material, List<string> searchPaths, int textureSize)
        {
            Dictionary<string, List<StellarMdlParameter>> materials;
            try
            {
                materials = ReadModule(module, searchPaths);
            }
            catch (FileNotFoundException)
            {
                return null;
            }

            return materials.TryGetValue(material, out var parameters) ? Distill(parameters) : null;
        }

        /// <summary>
        /// Maps the material's parameters by name onto the PBR fields: a colour named like a colour,
        /// tint or albedo gives the albedo (else the first colour), names with "rough" and "metal" the
        /// roughness and metallic values, "ior" the index of refraction; other fields keep the PBR
        /// defaults.
        /// </summary>
        private StellarPBRMaterial Distill(List<StellarMdlParameter> parameters)
        {
            var colors = parameters.Where(p => p.DefaultValue is Color3F).ToList();
            var albedo = (Color3F?)(colors.FirstOrDefault(p => p.Name.Contains("color") || p.Name.Contains("tint") || p.Name.Contains("albedo"))
                                    ?? colors.FirstOrDefault())?.DefaultValue ?? new Color3F(0.8f);
            float Number(string part, float fallback)
            {
                var value = parameters.FirstOrDefault(p => p.Name.Contains(part) && (p.DefaultValue is float || p.DefaultValue is bool))?.DefaultValue;
                return value is bool flag ? (flag ? 1f : 0f) : value as float? ?? fallback;
            }

            var pbr = CreatePBRMaterial();
            pbr.SetAlbedo(CreateSpectrumParam(albedo.R, albedo.G, albedo.B));
            pbr.SetSpecularTint(CreateSpectrumParam(1f, 1f, 1f));
            pbr.SetSpecular(CreateFloatParam(1f));
            pbr.SetRoughness(CreateFloatParam(Number("rough", 0.5f)));
            pbr.SetMetallic(CreateFloatParam(Number("metal", 0f)));
            pbr.SetTransparency(CreateFloatParam(0f));
            pbr.SetCoating(CreateFloatParam(0f), CreateFloatParam(0f), CreateNormalSampler());
            pbr.SetIOR(Number("ior", 1.5f));
            pbr.MakeVolume();
            pbr.SetParam("normal", CreateNormalSampler());
            return pbr;
        }

        private static Dictionary<string, List<StellarMdlParameter>> ReadModule(string module, IEnumerable<string> searchPaths)
        {
            lock (Modules)
            {
                if (Modules.TryGetValue(module, out var materials))
                {
                    return materials;
                }

                var file = StellarMdlReader.FindModule(module, searchPaths);
                if (file == null)
                {
                    throw new FileNotFoundException($"MDL module {module} not found in the shader search paths");
                }

                materials = StellarMdlReader.Read(file);
                Modules[module] = materials;
                return materials;
            }
        }

        private static MaterialDefinitionInfo Definition(string name, IEnumerable<StellarMdlParameter> parameters)
        {
            var definition = new MaterialDefinitionInfo { MaterialDefinitionName = name, MajorVersion = 1 };
            foreach (var parameter in parameters)
            {
                definition.GenericMaterialAttributeSet.Attributes[parameter.Name] =
                    new GenericMaterialParameterAttributeEntry { Value = parameter.DefaultValue, IsUniform = parameter.IsUniform };
            }

            return definition;
        }

        /// <summary>
        /// A parameter default in the form the engine stores it.
        /// </summary>
        private static object EngineValue(object value)
        {
            switch (value)
            {
                case Color3F color:
                    return new StellarSpectrum(color.R, color.G, color.B);
                case Float3 vector:
                    return new StellarFloat3(vector.X, vector.Y, vector.Z);
                default:
                    return value;
            }
        }
    }
}
