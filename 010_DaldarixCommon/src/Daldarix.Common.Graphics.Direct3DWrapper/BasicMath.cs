namespace Daldarix.Common.Graphics.Direct3DWrapper
{
    /// <summary>
    /// Integer helpers for texture sizes.
    /// </summary>
    public static class BasicMath
    {
        /// <summary>
        /// The largest power of two not above the value (1 for values below 2); 800 gives 512.
        /// </summary>
        public static int CalcClosestPowerOfTwoRoundDown(int value)
        {
            int power = 1;
            while (power <= value / 2)
            {
                power *= 2;
            }
            return power;
        }
    }
}
