using System;
using System.Text;

namespace SlimDX
{
    /// <summary>
    /// Represents an order 2-6 (4, 9, 16, 25, 36) spherical harmonic vector.
    /// </summary>
    [Serializable]
    public partial class SHVector : IEquatable<SHVector>
    {
        /// <summary>
        /// The array passed to the constructor is stored as is, and Coefficients returns that same
        /// array, so changes made by the caller or through the indexer change this vector, its
        /// equality and its hash code.
        /// </summary>
        float[] coefficients;
        int order;

        /// <summary>
        /// Constructs a new SHVector using the specified order with the specified coefficients.
        /// The length of the coefficients array must equal the order squared.
        /// </summary>
        /// <param name="order">The order.</param>
        /// <param name="coefficients">The coefficients.</param>
        /// <exception cref="InvalidOperationException">The length of the coefficients array must equal the order squared.</exception>
        public SHVector(int order, float[] coefficients)
        {
            // Fields are set before the length check, so a null coefficients array fails at the
            // check with a NullReferenceException rather than the InvalidOperationException.
            this.coefficients = coefficients;
            this.order = order;

            if ((order * order) != coefficients.Length)
                throw new InvalidOperationException("The number of coefficients must be equal to the order squared.");
        }

        /// <summary>
        /// Constructs an empty SHVector that alloates an array of the size order squared.
        /// </summary>
        /// <param name="order">The order.</param>
        public SHVector(int order)
        {
            // Order 3 allocates 9 coefficients. Order 0 gives an empty array, and a negative order
            // makes the allocation throw.
            this.coefficients = new float[order * order];
            this.order = order;
        }

        /// <summary>
        /// Gets the SH coefficients.
        /// </summary>
        public float[] Coefficients
        {
            get { return coefficients; }
        }

        /// <summary>
        /// Gets the order of SH vector.
        /// </summary>
        public int Order
        {
            get { return order; }
        }

        /// <summary>
        /// Gets the degree of the SHVector.
        /// </summary>
        public int Degree
        {
            // For example, order 3 has degree 2.
            get { return order - 1; }
        }
        
        /// <summary>
        /// Gets or sets the <see cref="System.Single"/> at the specified index.
        /// </summary>
        public float this[int index]
        {
            // Valid indices run from 0 to order squared minus 1. Any other index throws
            // IndexOutOfRangeException.
            get { return coefficients[index]; }
            set { coefficients[index] = value; }
        }

        /// <summary>
        /// Creates a vector whose elements are the sum of each of the pairs of elements of two specified vectors.
        /// </summary>
        /// <param name="left">The first source vector.</param>
        /// <param name="right">The second source vector.</param>
        /// <returns>A vector that contains the sum of each pair of elements from left and right.</returns>
        public static SHVector Add(SHVector left, SHVector right)
        {
            // Only the orders are compared. Both constructors tie the length to order squared, so
            // equal orders give arrays of equal length. The sum goes into a new array and neither
            // input is changed.
            if (left.order != right.order)
                throw new InvalidOperationException("The order of each vector must be identical.");

            var sum = new float[left.coefficients.Length];
            for (int i = 0; i < left.coefficients.Length; i++)
                sum[i] = left.coefficients[i] + right.coefficients[i];

            return new SHVector(left.order, sum);
        }

        /// <summary>
        /// Creates a vector whose elements are the sum of each of the pairs of elements of two specified vectors.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>A vector that contains the sum of each pair of elements from left and right.</returns>
        public static SHVector operator +(SHVector left, SHVector right)
        {
            return Add(left, right);
        }

        /// <summary>
        /// Implements the operator *.
        /// </summary>
        /// <param name="scale">The scale.</param>
        /// <param name="vector">The vector.</param>
        /// <returns>The result of the operator.</returns>
        public static SHVector operator *(float scale, SHVector vector)
        {
            return Scale(vector, scale);
        }

        /// <summary>
        /// Implements the operator *.
        /// </summary>
        /// <param name="vector">The vector.</param>
        /// <param name="scale">The scale.</param>
        /// <returns>The result of the operator.</returns>
        public static SHVector operator *(SHVector vector, float scale)
        {
            return Scale(vector, scale);
        }

        /// <summary>
        /// Determines whether the specified <see cref="SHVector"/> instances are considered equal.
        /// </summary>
        /// <param name="left">The first vector to compare.</param>
        /// <param name="right">The second vector to compare.</param>
        /// <returns><c>true</c> if <paramref name="left"/> is the same instance as <paramref name="right"/> 
        /// or if both are equal component-wise; otherwise <c>false</c>.</returns>
        public static bool operator ==(SHVector left, SHVector right)
        {
            // ReferenceEquals avoids calling this operator again. Two nulls compare equal.
            if (ReferenceEquals(left, null))
                return ReferenceEquals(right, null);

            return left.Equals(right);
        }

        /// <summary>
        /// Determines whether the specified <see cref="SHVector"/> instances are not considered equal.
        /// </summary>
        /// <param name="left">The first vector to compare.</param>
        /// <param name="right">The second vector to compare.</param>
        /// <returns><c>false</c> if <paramref name="left"/> is the same instance as <paramref name="right"/> 
        /// or if both are equal component-wise; otherwise <c>true</c>.</returns>
        public static bool operator !=(SHVector left, SHVector right)
        {
            // Defined through == so that the two operators always give opposite results.
            return !(left == right);
        }
        
        /// <summary>
        /// Determines whether the specified instance is equal to this instance.
        /// </summary>
        /// <param name="value1">The instance to compare. to this instance.</param>
        /// <param name="value2">The instance to compare to this instance.</param>
        /// <returns><c>true</c> if the specified object is a <see cref="SHVector"/> and is equal to this instance; otherwise, <c>false</c>.</returns>
        public static bool Equals(SHVector value1, SHVector value2)
        {
            // A null value1 throws NullReferenceException.
            return value1.Equals(value2);
        }
        
        /// <summary>
        /// Determines whether the specified instance is equal to this instance.
        /// </summary>
        /// <param name="other">The instance to compare to this instance.</param>
        /// <returns><c>true</c> if the specified object is a <see cref="SHVector"/> and is equal to this instance; otherwise, <c>false</c>.</returns>
        public virtual bool Equals(SHVector other)
        {
            // This == resolves to the overloaded operator. For a null other it returns true
            // directly, so the method returns false.
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;
            
            // Equal orders imply equal lengths, so both arrays can be read with the same index.
            // Coefficients are compared with float !=, so a NaN coefficient never matches, even in
            // a copy.
            if (other.order != order)
                return false;

            for (int h = 0; h < coefficients.Length; h++)
                if (other.coefficients[h] != coefficients[h])
                    return false;

            return true;
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare with this instance.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            
            // Only the exact runtime type matches, so an instance of a derived type is never equal
            // through this overload.
            if (obj.GetType() != GetType())
                return false;
            
            return Equals((SHVector)obj);
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            var result = new StringBuilder();
            // Floats are formatted with the current culture. For example, order 2 gives "Order:2"
            // followed by four space-separated values.
            result.AppendFormat("Order:{0}",order);

            foreach (var coeff in coefficients)
                result.AppendFormat(" {0}", coeff);

            var value = result.ToString();
            GC.KeepAlive(this);
            return value;
        }
        
        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            int num = 0;

            // The hash is the sum of the coefficient hashes. It ignores the order and element
            // positions, so swapped coefficients hash alike and an empty vector hashes to 0. It
            // changes whenever the array is changed.
            foreach (var coeff in coefficients)
                num += coeff.GetHashCode();


            return num;
        }
    }
}
