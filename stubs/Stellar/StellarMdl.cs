// Stand-in for the Stellar engine binding: MDL modules and material graphs. A module is read from its
// .mdl file in the shader search paths; each exported material becomes a graph holding the material's
// parameters and their defaults. Textures named in a module are not loaded.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;

namespace Daldarix.Raytrace.Stellar
{
    /// <summary>
    /// A parameter of an MDL material: its type, default value (null for textures) and whether it
    /// is uniform.
    /// </summary>
    public class StellarMdlParameter
    {
        public StellarMdlParameter(string name, string type, object defaultValue, bool uniform)
        {
            Name = name;
            DefaultValue = defaultValue;
            IsUniform = uniform;
        }

        public string Name { get; }
        public object DefaultValue { get; }
        public bool IsUniform { get; }
    }

    /// <summary>
    /// The graph of one MDL material: the material and its parameters, plus the texture slots that
    /// replace some of them.
    /// </summary>
    public class StellarMaterialGraph
    {
        private readonly List<string> _textureSlots;

        internal StellarMaterialGraph(string module, string material, IReadOnlyList<StellarMdlParameter> parameters)
            : this(module, material, parameters, new List<string>(), new Dictionary<string, DecalMaterialBlendType>())
        {
        }

        private StellarMaterialGraph(string module, string material, IReadOnlyList<StellarMdlParameter> parameters,
            List<string> textureSlots, Dictionary<string, DecalMaterialBlendType> blendTypes)
        {
            Module = module;
            Material = material;
            Parameters = parameters;
            _textureSlots = textureSlots;
            BlendTypes = blendTypes;
        }

        /// <summary>
        /// The module, for example "::base::metals".
        /// </summary>
        public string Module { get; }

        public string Material { get; }

        public string FullName => Module + "::" + Material;

        public IReadOnlyList<StellarMdlParameter> Parameters { get; }

        public IReadOnlyList<string> TextureSlots => _textureSlots;

        /// <summary>
        /// How each texture slot blends with a hooked (decal) material.
        /// </summary>
        public IReadOnlyDictionary<string, DecalMaterialBlendType> BlendTypes { get; }

        private StellarMaterialGraph WithSlot(string slot, DecalMaterialBlendType blendType)
        {
            var slots = new List<string>(_textureSlots);
            if (!slots.Contains(slot))
            {
                slots.Add(slot);
            }

            var blendTypes = new Dictionary<string, DecalMaterialBlendType>(BlendTypes.ToDictionary(p => p.Key, p => p.Value))
            {
                [slot] = blendType
            };
            if (blendType == DecalMaterialBlendType.Yield && !slots.Contains("blend_" + slot))
            {
                slots.Add("blend_" + slot);
            }

            return new StellarMaterialGraph(Module, Material, Parameters, slots, blendTypes);
        }

        public StellarMaterialGraph SubstituteParamWithTexture(string parameter, string textureSlot, bool checkChannel, DecalMaterialBlendType blendType) =>
            WithSlot(textureSlot, blendType);

        public StellarMaterialGraph SubstituteBumpWithTexture(string textureSlot, bool isHeightMap, DecalMaterialBlendType blendType) =>
            WithSlot(textureSlot, blendType);

        public StellarMaterialGraph SubstituteGenericBumpWithTexture(string parameter, string textureSlot, bool checkChannel) =>
            WithSlot(textureSlot, DecalMaterialBlendType.NoDecal);

        public StellarMaterialGraph SubstituteGenericParamWithTexture(string parameter, string textureSlot, bool addFactor) =>
            WithSlot(textureSlot, DecalMaterialBlendType.NoDecal);
    }

    /// <summary>
    /// Reads the exported materials of MDL modules.
    /// </summary>
    internal static class StellarMdlReader
    {
        private static readonly Regex MaterialStart = new Regex(@"export\s+material\s+(\w+)\s*\(", RegexOptions.Compiled);
        private static readonly Regex Annotation = new Regex(@"\[\[.*?\]\]", RegexOptions.Singleline | RegexOptions.Compiled);
        private static readonly Regex Parameter = new Regex(@"^(uniform\s+|varying\s+)?([\w:]+)\s+(\w+)\s*=\s*(.+)$", RegexOptions.Singleline | RegexOptions.Compiled);

        /// <summary>
        /// The file of a module ("::a::b" is a/b.mdl) in the first search path that has it, or null.
        /// </summary>
        internal static string FindModule(string module, IEnumerable<string> searchPaths)
        {
            var relative = Path.Combine(module.Split(new[] { "::" }, StringSplitOptions.RemoveEmptyEntries)) + ".mdl";
            return searchPaths?.Select(path => Path.Combine(path, relative)).FirstOrDefault(File.Exists);
        }

        /// <summary>
        /// The exported materials of the module file with their parameters.
        /// </summary>
        internal static Dictionary<string, List<StellarMdlParameter>> Read(string file)
        {
            var text = Annotation.Replace(File.ReadAllText(file), string.Empty);
            var materials = new Dictionary<string, List<StellarMdlParameter>>();
            foreach (Match match in MaterialStart.Matches(text))
            {
                var parameterList = Enclosed(text, match.Index + match.Length);
                materials[match.Groups[1].Value] = SplitTopLevel(parameterList)
                    .Select(ReadParameter)
                    .Where(parameter => parameter != null)
                    .ToList();
            }

            return materials;
        }

        /// <summary>
        /// The text up to the parenthesis that closes the one opened just before start.
        /// </summary>
        private static string Enclosed(string text, int start)
        {
            var depth = 1;
            for (var i = start; i < text.Length; i++)
            {
                if (text[i] == '(')
                {
                    depth++;
                }
                else if (text[i] == ')' && --depth == 0)
                {
                    return text.Substring(start, i - start);
                }
            }

            throw new FormatException("unbalanced parentheses in an MDL material declaration");
        }

        private static IEnumerable<string> SplitTopLevel(string text)
        {
            var depth = 0;
            var start = 0;
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] == '(')
                {
                    depth++;
                }
                else if (text[i] == ')')
                {
                    depth--;
                }
                else if (text[i] == ',' && depth == 0)
                {
                    yield return text.Substring(start, i - start).Trim();
                    start = i + 1;
                }
            }

            var last = text.Substring(start).Trim();
            if (last.Length > 0)
            {
                yield return last;
            }
        }

        private static StellarMdlParameter ReadParameter(string declaration)
        {
            var match = Parameter.Match(declaration);
            if (!match.Success)
            {
                return null;
            }

            var type = match.Groups[2].Value;
            return new StellarMdlParameter(match.Groups[3].Value, type, Value(type, match.Groups[4].Value.Trim()),
                match.Groups[1].Value.Trim() == "uniform");
        }

        /// <summary>
        /// The default value: a float, int, bool, Color3F or Float3; null for textures and for values
        /// that are not literals.
        /// </summary>
        private static object Value(string type, string expression)
        {
            var numbers = Regex.Matches(expression, @"-?\d+(\.\d+)?([eE]-?\d+)?")
                .Cast<Match>()
                .Select(m => float.Parse(m.Value, CultureInfo.InvariantCulture))
                .ToArray();
            switch (type)
            {
                case "float":
                    return numbers.Length == 1 ? numbers[0] : (object)null;
                case "int":
                    return numbers.Length == 1 ? (int)numbers[0] : (object)null;
                case "bool":
                    return expression == "true" ? true : expression == "false" ? false : (object)null;
                case "color":
                    return numbers.Length == 1 ? new Color3F(numbers[0]) : numbers.Length == 3 ? new Color3F(numbers[0], numbers[1], numbers[2]) : (object)null;
                case "float3":
                    return numbers.Length == 1 ? new Float3(numbers[0], numbers[0], numbers[0]) : numbers.Length == 3 ? new Float3(numbers[0], numbers[1], numbers[2]) : (object)null;
                default:
                    return null;
            }
        }
    }
}
