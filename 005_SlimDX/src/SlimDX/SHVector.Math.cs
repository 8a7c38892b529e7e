namespace SlimDX
{
    public partial class SHVector
    {
        /// <summary>
        /// Creates a vector whose elements are the elements of the specified vector multiplied by a scalar.
        /// </summary>
        /// <param name="vector">The source vector.</param>
        /// <param name="scale">The scalar value.</param>
        /// <returns>A vector of the same order that contains each element of vector multiplied by scale.</returns>
        public static SHVector Scale(SHVector vector, float scale)
        {
            // As with Add, the result goes into a new array and the input is not changed.
            var scaled = new float[vector.coefficients.Length];
            for (int i = 0; i < vector.coefficients.Length; i++)
                scaled[i] = vector.coefficients[i] * scale;

            return new SHVector(vector.order, scaled);
        }
    }
}
