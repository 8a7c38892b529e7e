using System;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Base.GeometryMath
{
    /// <summary>
    /// A box along the axes from Min to Max. Accumulation starts inverted (Min above Max) so the
    /// first union takes the other box as it is.
    /// </summary>
    public class AxisAlignedBoundingBox
    {
        public AxisAlignedBoundingBox()
        {
        }

        public AxisAlignedBoundingBox(Float3 min, Float3 max)
        {
            Min = min;
            Max = max;
        }

        public Float3 Min { get; set; }

        public Float3 Max { get; set; }

        public void SetAccumulationStartValues()
        {
            Min = new Float3(float.MaxValue, float.MaxValue, float.MaxValue);
            Max = new Float3(float.MinValue, float.MinValue, float.MinValue);
        }

        /// <summary>
        /// True when the box holds nothing (some Min above its Max).
        /// </summary>
        public bool IsInverted()
        {
            return Min.x > Max.x || Min.y > Max.y || Min.z > Max.z;
        }

        /// <summary>
        /// Grows this box to enclose the other; an inverted other box adds nothing.
        /// </summary>
        public void Union(AxisAlignedBoundingBox other)
        {
            if (other.IsInverted())
            {
                return;
            }
            Min = new Float3(Math.Min(Min.x, other.Min.x), Math.Min(Min.y, other.Min.y), Math.Min(Min.z, other.Min.z));
            Max = new Float3(Math.Max(Max.x, other.Max.x), Math.Max(Max.y, other.Max.y), Math.Max(Max.z, other.Max.z));
        }

        /// <summary>
        /// A copy of this box.
        /// </summary>
        public AxisAlignedBoundingBox GetBoundingBox()
        {
            return new AxisAlignedBoundingBox(Min, Max);
        }

        /// <summary>
        /// The sphere around the box's centre through its corners.
        /// </summary>
        public BoundingSphere GetBoundingSphere()
        {
            Float3 center = (Min + Max) * 0.5f;
            return new BoundingSphere(center, Float3.Distance(center, Max));
        }
    }
}
