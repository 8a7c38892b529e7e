using System;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Interfaces.Raytrace.Data
{
    /// <summary>
    /// The renderer options of a scene: its attributes (environment, post-processing, sampling
    /// keys) and the section planes that cut the scene.
    /// </summary>
    public class Options : AttributeSet
    {
        /// <summary>
        /// Whether <see cref="SectionPlanes"/> replaces the section planes in force; otherwise they stay.
        /// </summary>
        public bool EstablishSectionPlanes { get; set; }

        public SectionPlane[] SectionPlanes { get; set; }

        /// <summary>
        /// The width in pixels of the pixel reconstruction filter.
        /// </summary>
        public float FilterSize { get; set; }

        /// <summary>
        /// A plane through Origin that removes what lies on the side Normal points to.
        /// </summary>
        public class SectionPlane : IEquatable<SectionPlane>
        {
            public Float3 Origin { get; set; }

            public Float3 Normal { get; set; }

            public static bool operator ==(SectionPlane left, SectionPlane right)
            {
                return ReferenceEquals(left, right) || (!ReferenceEquals(left, null) && left.Equals(right));
            }

            public static bool operator !=(SectionPlane left, SectionPlane right)
            {
                return !(left == right);
            }

            public bool Equals(SectionPlane other)
            {
                return !ReferenceEquals(other, null) && Origin == other.Origin && Normal == other.Normal;
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as SectionPlane);
            }

            public override int GetHashCode()
            {
                return (Origin.GetHashCode() * 397) ^ Normal.GetHashCode();
            }
        }
    }
}
