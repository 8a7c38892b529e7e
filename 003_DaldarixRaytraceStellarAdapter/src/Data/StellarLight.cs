/*
 * Defines two enums: one telling plain lights from area lights, and one listing light shapes, each
 * with a localized display name.
 */
using Daldarix.Common.Base.Types;
using Daldarix.LocalizationResources;

namespace Daldarix.Raytrace.Stellar.Adapter.Data
{
    /// <summary>
    /// Members get the values 0 and 1 in declaration order, so reordering them changes any stored
    /// numeric value.
    /// </summary>
    public enum StellarLightType
    {
        StellarLight,
        StellarAreaLight,
    }

    public enum StellarVizLightType
    {
        /// <summary>
        /// Each attribute pairs a key equal to the member name with the ResStrings resource type.
        /// </summary>
        [LocalizedReadable("Directional", typeof(ResStrings))]
        Directional,
        [LocalizedReadable("Spot", typeof(ResStrings))]
        Spot,
        [LocalizedReadable("Rectangle", typeof(ResStrings))]
        Rectangle,
        [LocalizedReadable("Disc", typeof(ResStrings))]
        Disc,
        [LocalizedReadable("Cylinder", typeof(ResStrings))]
        Cylinder,
        [LocalizedReadable("Sphere", typeof(ResStrings))]
        Sphere,
        /// <summary>
        /// Ies is the last of seven members, with value 6.
        /// </summary>
        [LocalizedReadable("Ies", typeof(ResStrings))]
        Ies
    }
}
