namespace Daldarix.Common.Base.Types
{
    /// <summary>
    /// Conversions between float colour channels and bytes.
    /// </summary>
    public static class Colors
    {
        /// <summary>
        /// A channel in [0, 1] as a byte, rounded; values outside are clamped.
        /// </summary>
        public static byte FloatToByte(float value)
        {
            if (!(value > 0f))
            {
                return 0;
            }

            if (value >= 1f)
            {
                return 255;
            }

            return (byte)(value * 255f + 0.5f);
        }
    }
}
