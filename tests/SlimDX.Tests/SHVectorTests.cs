/*
 * Tests SHVector arithmetic and equality: scaling in both operand orders, pairwise addition, the
 * constructor's length check, and component-wise equality that follows the caller's array.
 */
using System;
using SlimDX;
using Xunit;

namespace SlimDX.Tests
{
    public class SHVectorTests
    {
        [Fact]
        public void ScaleByEitherOperandOrderMultipliesEachCoefficientIntoANewVector()
        {
            var source = new float[] { 1f, -2f, 3f, 0.5f };
            // Order 2 needs 2² = 4 coefficients.
            var vector = new SHVector(2, source);

            var right = vector * 2f;
            var left = 2f * vector;

            Assert.Equal(new[] { 2f, -4f, 6f, 1f }, right.Coefficients);
            Assert.Equal(right, left);
            Assert.Equal(2, right.Order);
            // Scaling leaves the source vector unchanged.
            Assert.Equal(new[] { 1f, -2f, 3f, 0.5f }, vector.Coefficients);
            // The result holds its own array, not the one passed to the constructor.
            Assert.NotSame(source, right.Coefficients);
        }

        [Fact]
        public void AddSumsPairsAndRejectsDifferentOrders()
        {
            var a = new SHVector(2, new float[] { 1f, 2f, 3f, 4f });
            var b = new SHVector(2, new float[] { 0.5f, 0.5f, -3f, 1f });

            Assert.Equal(new[] { 1.5f, 2.5f, 0f, 5f }, (a + b).Coefficients);
            // An order-3 operand against order 2 throws instead of adding.
            Assert.Throws<InvalidOperationException>(() => a + new SHVector(3));
        }

        [Fact]
        public void ConstructorRejectsALengthOtherThanOrderSquared()
        {
            // Order 3 needs 3² = 9 coefficients, so an array of 4 is rejected.
            Assert.Throws<InvalidOperationException>(() => new SHVector(3, new float[4]));
        }

        [Fact]
        public void EqualityIsComponentWiseAndFollowsTheSharedArray()
        {
            var coefficients = new float[] { 1f, 2f, 3f, 4f };
            var a = new SHVector(2, coefficients);
            var b = new SHVector(2, new float[] { 1f, 2f, 3f, 4f });

            Assert.True(a == b);
            Assert.Equal(a.GetHashCode(), b.GetHashCode());

            // The vector a keeps the caller's array, so writing 5 into slot 3 changes a to {1, 2,
            // 3, 5} while b still ends in 4.
            coefficients[3] = 5f;
            Assert.True(a != b);
            Assert.False(a.Equals(null));
        }
    }
}
