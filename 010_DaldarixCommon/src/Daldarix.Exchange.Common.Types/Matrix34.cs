using System.Runtime.Serialization;

namespace Daldarix.Exchange.Common.Types
{
    /// <summary>
    /// A 3x4 transformation matrix (rotation and scale in the first three columns, translation in the fourth),
    /// as importers hand it over the wire.
    /// </summary>
    [DataContract]
    public struct Matrix34
    {
        [DataMember] public double M11;
        [DataMember] public double M12;
        [DataMember] public double M13;
        [DataMember] public double M14;
        [DataMember] public double M21;
        [DataMember] public double M22;
        [DataMember] public double M23;
        [DataMember] public double M24;
        [DataMember] public double M31;
        [DataMember] public double M32;
        [DataMember] public double M33;
        [DataMember] public double M34;

        /// <summary>
        /// The matrix that leaves every point where it is.
        /// </summary>
        public static Matrix34 Identity
        {
            get { return new Matrix34 { M11 = 1, M22 = 1, M33 = 1 }; }
        }
    }
}
