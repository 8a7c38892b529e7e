using System;

namespace Daldarix.Common.Base.Types
{
    /// <summary>
    /// An RGBA colour for the graphics device (texture border colours).
    /// </summary>
    [Serializable]
    public struct Color4
    {
        public float Red;
        public float Green;
        public float Blue;
        public float Alpha;

        public Color4(float red, float green, float blue, float alpha)
        {
            Red = red;
            Green = green;
            Blue = blue;
            Alpha = alpha;
        }

        public static Color4 Black { get { return new Color4(0f, 0f, 0f, 1f); } }

        /// <summary>
        /// Packed as RGBA bytes, red in the lowest byte.
        /// </summary>
        public int ToInt()
        {
            return Colors.FloatToByte(Red) | (Colors.FloatToByte(Green) << 8) | (Colors.FloatToByte(Blue) << 16) | (Colors.FloatToByte(Alpha) << 24);
        }
    }
}
