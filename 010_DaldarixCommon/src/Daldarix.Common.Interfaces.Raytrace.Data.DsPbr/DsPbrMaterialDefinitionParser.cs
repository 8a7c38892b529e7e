/*
 * Builds the DsPbr material definitions from their text form. The static dictionary is filled when
 * the type is first used, by parsing the core parameter text once for each id, and lookups hand
 * back those parsed objects. Parse splits the text into lines and words and checks whether the
 * last word is the uniform marker. It passes the type and the remaining value words to ParseValue,
 * which converts each number with the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;

namespace Daldarix.Common.Interfaces.Raytrace.Data.DsPbr
{
    /// <summary>
    /// The DsPbr material definitions the renderers know, parsed from their text form: one
    /// parameter a line, "name type default [uniform]", with the types float, bool, color (r g b),
    /// float3 (x y z) and enum (number name).
    /// </summary>
    public static class DsPbrMaterialDefinitionParser
    {
        public const int CurrentMajorVersion = 1;
        public const int CurrentMinorVersion = 0;

        public const string DefaultMaterialId = "default";

        private const string CoreParameters = @"
albedo color 0.8 0.8 0.8
metallic float 0
roughness float 0.5
anisotropy float 0
anisotropyRotation float 0
normal float3 0 0 1
displacement float 0
specular float 1
specularTint color 1 1 1
sheenColor color 0 0 0
sheenRoughness float 0.3
translucency float 0
translucencyColor color 1 1 1
transparency float 0
cutoutOpacity float 1
flakeCoverage float 0
flakeColor color 1 1 1
flakeSize float 0.02
flakeRoughness float 0.2
flipFlop float 0
flipFlopColor color 1 1 1
clearcoat float 0
clearcoatRoughness float 0
clearcoatNormal float3 0 0 1
ior float 1.5 uniform
thinWalled bool false uniform
attenuationColor color 1 1 1
attenuationDistance float 1
subsurfaceColor color 1 1 1
subsurfaceAnisotropy float 0
emissionColor color 1 1 1
emissionValue float 0
emissionMode enum 1 LUMINOUS_EMITTANCE uniform
emissionEnergyNormalization bool true uniform";

        /// <summary>
        /// Both ids are parsed from the same core text, but each comes from its own Parse call, so
        /// they are distinct objects.
        /// </summary>
        private static readonly Dictionary<string, MaterialDefinitionInfo> Definitions = new Dictionary<string, MaterialDefinitionInfo>
        {
            { DefaultMaterialId, Parse(DefaultMaterialId, CoreParameters) },
            { "emissive", Parse("emissive", CoreParameters) }
        };

        /// <summary>
        /// The ids of the known definitions, the default one first.
        /// </summary>
        public static IEnumerable<string> MaterialIds
        {
            get { return Definitions.Keys; }
        }

        /// <summary>
        /// The definition of that id, or null when it is unknown.
        /// </summary>
        public static MaterialDefinitionInfo GetMaterialDefinitionInfo(string materialId)
        {
            // A null id returns null without reaching the dictionary, whose TryGetValue throws on
            // a null key.
            return materialId != null && Definitions.TryGetValue(materialId, out var info) ? info : null;
        }

        /// <summary>
        /// A definition of the current version from its text form.
        /// </summary>
        public static MaterialDefinitionInfo Parse(string materialId, string definition)
        {
            var info = new MaterialDefinitionInfo
            {
                MaterialDefinitionName = materialId,
                MajorVersion = CurrentMajorVersion,
                MinorVersion = CurrentMinorVersion
            };
            // Splitting on both '\r' and '\n' while dropping empty entries means CRLF text, and
            // the blank first line of CoreParameters, leave no empty lines behind.
            var lines = definition.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in lines)
            {
                var words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                // A line needs a name, a type and at least one value; shorter lines are skipped
                // without an error.
                if (words.Length < 3)
                {
                    continue;
                }

                // Only a last word of exactly "uniform" sets the flag, and that word is then left
                // out of the values: "ior float 1.5 uniform" has 4 words, so Take(4 - 3) passes
                // just {"1.5"}.
                var uniform = words[words.Length - 1] == "uniform";
                info.GenericMaterialAttributeSet.Attributes[words[0]] = new GenericMaterialParameterAttributeEntry
                {
                    Value = ParseValue(words[1], words.Skip(2).Take(words.Length - (uniform ? 3 : 2)).ToArray(), line),
                    IsUniform = uniform
                };
            }

            return info;
        }

        /// <summary>
        /// Reads only as many values as the type needs and ignores any extra words. Too few values
        /// throw IndexOutOfRangeException, and an unknown type throws a FormatException that quotes
        /// the whole line.
        /// </summary>
        private static object ParseValue(string type, string[] values, string line)
        {
            switch (type)
            {
                case "float":
                    return Number(values[0]);
                case "bool":
                    // bool.Parse accepts "true" or "false" in any letter case and throws on
                    // anything else.
                    return bool.Parse(values[0]);
                case "color":
                    return new Color3F(Number(values[0]), Number(values[1]), Number(values[2]));
                case "float3":
                    return new Float3(Number(values[0]), Number(values[1]), Number(values[2]));
                // The first word is the enum's number and the second its name: "emissionMode enum
                // 1 LUMINOUS_EMITTANCE uniform" gives CurVal 1 and StrRep "LUMINOUS_EMITTANCE".
                case "enum":
                    return new DsPbrEnum { CurVal = int.Parse(values[0], CultureInfo.InvariantCulture), StrRep = values[1] };
                default:
                    throw new FormatException("Unknown parameter type in: " + line);
            }
        }

        /// <summary>
        /// The invariant culture keeps '.' as the decimal separator, so "0.8" parses as 0.8
        /// whatever the machine's locale.
        /// </summary>
        private static float Number(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
