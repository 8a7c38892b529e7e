namespace Daldarix.Exchange.Imaging.Types
{
    /// <summary>
    /// Pixel layout of an <see cref="ImageBuffer"/>, rows stored top to bottom.
    /// </summary>
    public enum ImageBufferFormat
    {
        /// <summary>Four bytes per pixel: blue, green, red, alpha.</summary>
        BGRA8,

        /// <summary>Four half floats (8 bytes) per pixel: red, green, blue, alpha.</summary>
        BGRA16F,

        /// <summary>An RGB picture held in four bytes per pixel in blue, green, red, alpha order (decoded video frames).</summary>
        RgbBgra,

        /// <summary>Four bytes per pixel: red, green and blue mantissas sharing one exponent byte (Radiance RGBE).</summary>
        RgbRGBE
    }
}
