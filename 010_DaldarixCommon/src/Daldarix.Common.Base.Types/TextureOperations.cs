using System;

namespace Daldarix.Common.Base.Types
{
    /// <summary>
    /// How a texture's pixels are placed and turned into material values: the UV tiling and
    /// offset, the colour gain and the switches the renderers read.
    /// </summary>
    [Serializable]
    public class TextureOperations
    {
        public TextureOperations()
        {
            EnableTexturing = true;
            Amplification = 1f;
            ColorGain = Float3.One;
            TileS = 1f;
            TileT = 1f;
        }

        /// <summary>
        /// Whether the texture is used at all.
        /// </summary>
        public bool EnableTexturing { get; set; }

        /// <summary>
        /// Whether the texture is multiplied by the material's own colour.
        /// </summary>
        public bool EnableTextureModulation { get; set; }

        /// <summary>
        /// Whether <see cref="Amplification"/> scales the texture values.
        /// </summary>
        public bool EnableAmplifyOperation { get; set; }

        public bool EnableTransparencyFromAlpha { get; set; }

        /// <summary>
        /// Whether the pixels are RGBE-encoded and get expanded to HDR.
        /// </summary>
        public bool EnableRGBEExpansion { get; set; }

        /// <summary>
        /// Whether red and blue are swapped (BGRA pixel data).
        /// </summary>
        public bool FlipRB { get; set; }

        public float Amplification { get; set; }

        /// <summary>
        /// The factor per colour channel (X red, Y green, Z blue).
        /// </summary>
        public Float3 ColorGain { get; set; }

        /// <summary>
        /// How often the texture repeats along U; negative mirrors it.
        /// </summary>
        public float TileS { get; set; }

        /// <summary>
        /// How often the texture repeats along V; negative mirrors it.
        /// </summary>
        public float TileT { get; set; }

        /// <summary>
        /// The offset added to V after tiling.
        /// </summary>
        public float ShiftT { get; set; }

        /// <summary>
        /// The UV transform (u, v, 1) * UvMatrix: u' = u * TileS, v' = v * TileT + ShiftT.
        /// </summary>
        public Matrix33 UvMatrix
        {
            get { return new Matrix33(new Float3(TileS, 0f, 0f), new Float3(0f, TileT, 0f), new Float3(0f, ShiftT, 1f)); }
        }

        /// <summary>
        /// <see cref="UvMatrix"/> as a 3D transform of (u, v, 0): the axes in the first two rows,
        /// the offset in the translation row.
        /// </summary>
        public Matrix44 GetUvMatrix()
        {
            var uv = UvMatrix;
            return new Matrix44(
                new Float4(uv.a.x, uv.a.y, 0f, 0f),
                new Float4(uv.b.x, uv.b.y, 0f, 0f),
                new Float4(0f, 0f, 1f, 0f),
                new Float4(uv.c.x, uv.c.y, 0f, 1f));
        }
    }
}
