using System;
using System.Runtime.Serialization;

namespace Daldarix.Exchange.Exceptions
{
    /// <summary>
    /// An import failed for a reason to show to the user. Serializable, so it travels as a WCF fault detail.
    /// </summary>
    [Serializable]
    public class LocalizedImportException : Exception
    {
        public LocalizedImportException(string message)
            : base(message)
        {
        }

        protected LocalizedImportException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
