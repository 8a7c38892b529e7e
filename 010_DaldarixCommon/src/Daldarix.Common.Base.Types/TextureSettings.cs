using System;

namespace Daldarix.Common.Base.Types
{
    /// <summary>
    /// How a texture is sampled: addressing outside [0, 1], border colour, filtering.
    /// </summary>
    [Serializable]
    public class TextureSettings
    {
        public TextureSettings()
        {
            AddressU = TextureAddress.Wrap;
            AddressV = TextureAddress.Wrap;
            AddressW = TextureAddress.Wrap;
            BorderColor = Color4.Black;
            Filter = TextureFilter.MinMagMipLinear;
        }

        public TextureAddress AddressU { get; set; }

        public TextureAddress AddressV { get; set; }

        public TextureAddress AddressW { get; set; }

        public Color4 BorderColor { get; set; }

        public TextureFilter Filter { get; set; }

        public float MipBias { get; set; }

        /// <summary>
        /// Whether the texture repeats along U.
        /// </summary>
        public bool RepeatU
        {
            get { return AddressU == TextureAddress.Wrap || AddressU == TextureAddress.Mirror; }
        }

        /// <summary>
        /// Whether the texture repeats along V.
        /// </summary>
        public bool RepeatV
        {
            get { return AddressV == TextureAddress.Wrap || AddressV == TextureAddress.Mirror; }
        }
    }

    /// <summary>
    /// Texture addressing outside [0, 1] (the values of the Direct3D 11 address modes).
    /// </summary>
    public enum TextureAddress
    {
        Wrap = 1,
        Mirror = 2,
        Clamp = 3,
        Border = 4
    }

    /// <summary>
    /// Texture filtering (the values of the Direct3D 11 filters).
    /// </summary>
    public enum TextureFilter
    {
        MinMagMipPoint = 0,
        MinMagMipLinear = 0x15,
        Anisotropic = 0x55
    }
}
