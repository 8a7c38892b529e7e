/*
 * Holds one image's source, given as a file path or as in-memory LDR byte or HDR float pixels with
 * dimensions, together with the inversion, gamma, multiplier, blend flags and UV transform
 * settings that go with it. HasImage decides whether any source is usable, and the LDR and HDR
 * checks build on it. Value equality through both operators, Equals and GetHashCode compares the
 * settings field by field.
 */
using Daldarix.Common.Base.Types;
using System;

namespace Daldarix.Raytrace.Stellar.Adapter.Data
{
    public class ImageData : IEquatable<ImageData> {
		
		public string Id { get; set; }
		
		public byte[] ImageLdr { get; set; }
		public float[] ImageHdr { get; set; }
		public string Path { get; set; }
		public uint Width { get; set; }
		public uint Height { get; set; }
		public uint Channels { get; set; } = 4;
		
		public bool Invert { get; set; }
		public bool InvertColor { get; set; }
		public bool InvertGamma { get; set; } = true;
		public float Multiplier { get; set; } = 1.0f;
		
		public bool EnableModulation { get; set; }
		public bool EnableAddition { get; set; }
		public bool EnableSubtraction { get; set; }
		
		public Float3 UvScale { get; set; } = Float3.One;
		public Float2 UvOffset { get; set; } = Float2.Origin;
		public Matrix44 UvMatrix { get; set; } = Matrix44.Identity;
		public float UvRotation { get; set; } = 0.0f;
		public bool UvTriplanar { get; set; }
		
		public bool IsDefaultWhite { get; set; } = false;
		/// <summary>
		/// A non-empty Path counts as an image on its own. Without a path, a pixel buffer is needed
		/// and both dimensions must be positive. For example, a null Path with ImageHdr set and
		/// Width 0 gives false.
		/// </summary>
		public bool HasImage {
			get {
				if (string.IsNullOrEmpty(Path)){
				
					if (ImageLdr != null || ImageHdr != null)
					{
						if (Width > 0 && Height > 0) {
							return true;
						}
					}
					return false;
				}
				
				return true;
			}
		}
		/// <summary>
		/// Because this also requires HasImage, an ImageLdr buffer with zero Height is not reported
		/// unless a Path is set.
		/// </summary>
		public bool HasLdrImage
		{
			get
			{
				return HasImage && ImageLdr != null;
			}
		}
		public bool HasHdrImage
		{
			get
			{
				return HasImage && ImageHdr != null;
			}
		}
		/// <summary>
		/// Reads UvMatrix and returns true for any matrix value.
		/// </summary>
		public bool HasUvMatrix
		{
			get
			{
				var temp = UvMatrix;
				return true;
			}
		}

		/// <summary>
		/// The casts to object keep the null checks from re-entering this operator. Two nulls are
		/// equal and null against an instance is unequal. Otherwise the typed Equals decides.
		/// </summary>
		public static bool operator ==(ImageData first, ImageData second)
        {
            if ((object)first == null)
            {
                return (object)second == null;
            }

            return first.Equals(second);
        }

        public static bool operator !=(ImageData first, ImageData second)
        {
            return !(first == second);
        }

        /// <summary>
        /// An ImageData argument goes to the typed overload. Anything else falls back to the base
        /// reference comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ImageData)
            {
                return Equals((ImageData)obj);
            }

            return base.Equals(obj);
        }

        /// <summary>
        /// Null gives false and the same reference gives true before any field is compared.
        /// </summary>
        public bool Equals(ImageData other)
        {
            if ((object)other == null)
            {
                return false;
            }

            if ((object)this == (object)other)
            {
                return true;
            }

            if (other is ImageData && 
				Id == other.Id && 
				object.Equals(Path, other.Path) &&
							object.Equals(ImageLdr, other.ImageLdr) &&
							Width == other.Width &&
							Height == other.Height &&
							Invert == other.Invert &&
							InvertColor == other.InvertColor &&
							InvertGamma == other.InvertGamma &&
							Multiplier == other.Multiplier &&
							EnableModulation == other.EnableModulation &&
							EnableAddition == other.EnableAddition &&
							EnableSubtraction == other.EnableSubtraction &&
							UvScale.Equals(other.UvScale) &&
							UvOffset.Equals(other.UvOffset) &&
							UvRotation.Equals(other.UvRotation) &&
							UvMatrix.Equals(other.UvMatrix) &&
							UvTriplanar == other.UvTriplanar)
            {
                return true;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Each step multiplies by 53 and XORs in the next field. With Id null, the first step
            // gives 47*53 ^ 0 = 2491.
            int hash = 47 ;

            hash = (hash * 53) ^ (Id != null ? Id.GetHashCode() : 0);
            hash = (hash * 53) ^ Width.GetHashCode();
            hash = (hash * 53) ^ Height.GetHashCode();
            hash = (hash * 53) ^ Invert.GetHashCode();
            hash = (hash * 53) ^ InvertColor.GetHashCode();
            hash = (hash * 53) ^ InvertGamma.GetHashCode();
            hash = (hash * 53) ^ Multiplier.GetHashCode();
            hash = (hash * 53) ^ EnableModulation.GetHashCode();
            hash = (hash * 53) ^ EnableAddition.GetHashCode();
            hash = (hash * 53) ^ EnableSubtraction.GetHashCode();
            hash = (hash * 53) ^ UvScale.GetHashCode();
            hash = (hash * 53) ^ UvOffset.GetHashCode();
            hash = (hash * 53) ^ UvRotation.GetHashCode();
            hash = (hash * 53) ^ UvTriplanar.GetHashCode();
            
            var temp = UvMatrix;
            hash = (hash * 53) ^ UvMatrix.GetHashCode();

            // Null Path or ImageLdr adds no step. ImageLdr's hash is reference-based, which agrees
            // with the reference comparison in Equals.
            if(Path != null) {
				hash = (hash * 53) ^ Path.GetHashCode();
			}
			
			if (ImageLdr != null){
				hash = (hash * 53) ^ ImageLdr.GetHashCode();
			}

            return hash;
        }
	}
}
